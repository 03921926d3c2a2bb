/*
 * A small fixed dialog shows a status line and, if wanted, a progress bar while other work runs.
 * Callers update the text and progress through SetText and SetProgress as that work goes on.
 */
using System.Drawing;
using System.Windows.Forms;

namespace eValidatorWorkstation
{
    /// <summary>
    /// Small borderless box with a text and, when ShowProgress is set, a progress bar, shown while
    /// something runs (a download, the configuration update).
    /// </summary>
    public class Wait : Form
    {
        private readonly Label _label;
        private readonly ProgressBar _progress;

        public Wait()
        {
            _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_please_wait", "Please wait ...") };
            // Hidden until ShowProgress is set to true.
            _progress = new ProgressBar { Dock = DockStyle.Bottom, Height = 18, Visible = false };
            Controls.Add(_label);
            Controls.Add(_progress);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            // Without a control box the user cannot close the box from its title bar.
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 90);
            Text = "ZALVAVIA eValidator";
        }

        public bool ShowProgress
        {
            get { return _progress.Visible; }
            set { _progress.Visible = value; }
        }

        public void SetText(string text)
        {
            _label.Text = text;
            // Refresh repaints the label at once, so the new text shows even while the calling
            // thread stays busy.
            _label.Refresh();
        }

        public void SetProgress(int current)
        {
            // The value is clamped into range, which ProgressBar.Value would otherwise reject with
            // an exception. With Maximum 100, an input of 150 gives 100 and an input of -5 gives
            // the minimum (0 by default).
            _progress.Value = System.Math.Max(_progress.Minimum, System.Math.Min(current, _progress.Maximum));
        }

        public void SetProgress(int max, int current)
        {
            // Maximum is set first so that the clamp uses the new upper bound.
            _progress.Maximum = max;
            SetProgress(current);
        }
    }
}
