// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack, not served): the
// Vista-style common file dialog, which is not supported here; callers check IsPlatformSupported
// and fall back to the WinForms dialogs.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public abstract class CommonFileDialog
    {
        /// <summary>
        /// Always false: the Windows shell dialog is not available.
        /// </summary>
        public static bool IsPlatformSupported => false;

        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        public bool EnsureReadOnly { get; set; }

        public bool RestoreDirectory { get; set; }

        public ShellObject FileAsShellObject { get; protected set; }

        public CommonFileDialogResult ShowDialog()
        {
            throw new PlatformNotSupportedException("The common file dialog needs the Windows shell.");
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
    }

    public class ShellObject
    {
        public string ParsingName { get; set; }
    }
}
