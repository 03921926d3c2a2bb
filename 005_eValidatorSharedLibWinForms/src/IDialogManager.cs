using System.Windows.Forms;

namespace eValidator.SharedLib.WinForms
{
    /// <summary>
    /// Contract for modal messages, yes/no prompts and a wait box with optional progress, letting
    /// shared code report to the user without depending on a concrete form.
    /// </summary>
    public interface IDialogManager
    {
        /// <summary>
        ///    Show message box
        /// </summary>
        /// <param name="text">Text on the message box</param>
        /// <param name="icon">Icon to display on the message box</param>
        void ShowMessage(string text, MessageBoxIcon icon);

        /// <summary>
        ///     Show message box
        /// </summary>
        /// <param name="text">Text on the message box</param>
        /// <param name="icon">Icon to display on the message box</param>
        /// <param name="isThreeState">Is three-state dialog</param>
        /// <returns>Message prompt result</returns>
        DialogResult ShowMessagePrompt(string text, bool isThreeState = false, MessageBoxIcon icon = MessageBoxIcon.Question);

        /// <summary>
        ///     Show/hide wait box
        /// </summary>
        /// <param name="text">Text on the wait box</param>
        /// <param name="showProgress">Set true to display progress</param>
        /// <param name="isShow">Set true to show</param>
        void ShowWait(string text, bool showProgress, bool isShow);

        /// <summary>
        ///     Set text of the wait progress box
        /// </summary>
        /// <param name="text">Text on the wait box</param>
        void SetWaitText(string text);

        /// <summary>
        ///     Set current progress state
        /// </summary>
        /// <param name="max">Maximum progress</param>
        /// <param name="current">Current progress</param>
        /// <param name="text">Text to display on the wait box</param>
        void SetWaitProgress(int max, int current, string text = null);
    }
}
