using System.Windows.Forms;

namespace eValidator.SharedLib.WinForms.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// This method calculates the height of the control based upon the top margin, the height of the control,
        /// and the bottom margin. This method's purpose is to mitigate the complexity of calculating a control's height
        /// when the margin has been increased to something other than the default.
        /// </summary>
        public static int GetTotalHeight(this Control control)
        {
            // For example, margins of 3 and 5 around a 20-pixel control give 28.
            return control.Margin.Top + control.Height + control.Margin.Bottom;
        }

        /// <summary>
        /// This method ensures that the form's size fits within the screen's maximum working area.
        /// It sets the size and location of the form such that it doesn't exceed the working area.
        /// </summary>
        public static void EnsureWindowHeightFitsInScreen(this Form form)
        {
            // Only height is fitted; width and horizontal position stay as they are.
            int windowHeightMax = Screen.FromControl(form).WorkingArea.Height;

            if (form.Size.Height > windowHeightMax)
            {
                // Moving to the top keeps the resized window fully inside the working area.
                form.Location = new System.Drawing.Point(form.Location.X, 0);
                form.Height = windowHeightMax;
            }
        }
    }
}
