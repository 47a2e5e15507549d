// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack shell dialogs):
// the members the program calls, done with the WinForms folder and file dialogs.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>Open dialog for a file, or for a folder when IsFolderPicker is set.</summary>
    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            return show(null);
        }

        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            return show(ownerWindowHandle == IntPtr.Zero ? null : new Owner(ownerWindowHandle));
        }

        private CommonFileDialogResult show(IWin32Window owner)
        {
            if (IsFolderPicker)
            {
                using (var d = new FolderBrowserDialog() { SelectedPath = InitialDirectory ?? "" })
                {
                    if (d.ShowDialog(owner) != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = d.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var d = new OpenFileDialog() { InitialDirectory = InitialDirectory ?? "" })
            {
                if (d.ShowDialog(owner) != DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = d.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }

        private class Owner : IWin32Window
        {
            public Owner(IntPtr h) { Handle = h; }
            public IntPtr Handle { get; }
        }
    }
}
