using eValidator.SharedLib.WinForms;

namespace eValidatorWorkstation
{
    /// <summary>
    /// The main window as its dialogs and its presenter see it.
    /// </summary>
    public interface IMainForm : IDialogManager
    {
        /// <summary>
        /// Applies the current font size to the window.
        /// </summary>
        void SetFont();

        /// <summary>
        /// Shows the loaded profile: its items, settings and the status line.
        /// </summary>
        void ShowProfile();

        void ShowProgress(double percent, string text);

        /// <summary>
        /// The validation run ended (aborted or not); its results and report are in the presenter.
        /// </summary>
        void ShowResults(bool isAborted);
    }
}
