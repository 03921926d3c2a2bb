/*
 * Owner-draws each ComboBox entry as the Folder icon in a 20-pixel strip followed by the item's
 * text. OnDrawItem runs only when DrawMode is one of the owner-draw modes.
 */
using System.Drawing;
using System.Windows.Forms;
using eValidatorWorkstation.Properties;

namespace eValidatorWorkstation
{
    class DropDownControl : ComboBox
    {
        public DropDownControl()
            : base()
        {

        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();

            // A negative index means there is no item, so only the background is drawn.
            if (e.Index < 0)
                return;

            Rectangle bounds = e.Bounds;
            bounds.Width = 20;

            using (SolidBrush brush = new SolidBrush(e.ForeColor))
            {
                e.Graphics.DrawIcon(Resources.Folder, bounds);
            }

            bounds = e.Bounds;
            // X is set to an absolute 22 rather than offset from e.Bounds.X.
            bounds.X = 22;
            bounds.Width -= 22;

            using (SolidBrush brush = new SolidBrush(e.ForeColor))
            {
                e.Graphics.DrawString(this.Items[e.Index].ToString(), e.Font, brush, bounds);
            }
        }
    }
}
