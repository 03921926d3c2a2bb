/*
 * Static helpers that show a modal file or folder picker and return the chosen path, or an empty
 * string when the user cancels. GetFile uses the classic OpenFileDialog. GetFolder uses the
 * Windows API Code Pack's CommonOpenFileDialog in folder mode where the platform supports it, and
 * otherwise falls back to FolderBrowserDialog.
 */
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace ZALVAVIA.Automator
{
    public class ExtendedFolderBrowser
    {
        public ExtendedFolderBrowser()
        {
        }

        /// <summary>
        /// A null or empty initialDirectory leaves the dialog at its default starting folder.
        /// </summary>
        public static string GetFile(string initialDirectory, string title)
        {
            //Initialize open file dialog
            //to select source location
            OpenFileDialog opdSource = new OpenFileDialog();

            //Setting properties of folder browser dialog
            if (!string.IsNullOrEmpty(initialDirectory))
                opdSource.InitialDirectory = initialDirectory;
            opdSource.Title = title;
            // RestoreDirectory makes the dialog restore the process's current directory after it
            // closes.
            opdSource.RestoreDirectory = true;

            if (opdSource.ShowDialog() == DialogResult.OK)
            {
                return opdSource.FileName;
            }
            return "";
        }
        
        /// <summary>
        /// isRestore affects only the CommonOpenFileDialog path; the FolderBrowserDialog fallback
        /// ignores it.
        /// </summary>
        public static string GetFolder(string initialDirectory, string title, bool isRestore=true)
        {
            // IsPlatformSupported is false where the newer common dialogs are unavailable, and
            // only the older tree-style browser can then be shown.
            if (CommonFileDialog.IsPlatformSupported)
            {
                CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                if (!string.IsNullOrEmpty(initialDirectory))
                    dlg.InitialDirectory = initialDirectory;
                dlg.EnsureReadOnly = true;
                dlg.Title = title;
                dlg.IsFolderPicker = true;
                dlg.RestoreDirectory = isRestore;
                if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    try
                    {
                        // Returns the shell parsing name of the chosen item; any exception while
                        // reading it gives an empty result.
                        return dlg.FileAsShellObject.ParsingName;
                    }
                    catch
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {

                //Initialize folder browser dialog
                //to select source location
                FolderBrowserDialog fbdSource = new FolderBrowserDialog();

                //Setting properties of folder browser dialog
                if (!string.IsNullOrEmpty(initialDirectory)) 
                    fbdSource.SelectedPath = initialDirectory;
                // FolderBrowserDialog has no title setting, so the title is placed in Description,
                // the text shown above the folder tree.
                fbdSource.Description = title;

                if (fbdSource.ShowDialog() == DialogResult.OK)
                {
                    return fbdSource.SelectedPath;
                }
                else
                {
                    return "";
                }
            }
        }

    }
}
