using System.IO;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>Folder-side file dialogs.</summary>
    public static class EDirectory
    {
        /// <summary>Asks for one or more files in initialDir (filter as OpenFileDialog's, "" for all); null when cancelled.</summary>
        public static string[] OpenFileDialogManySelect(string filter, string initialDir, string caption)
        {
            using (var d = new OpenFileDialog { Filter = filter, Multiselect = true, Title = caption })
            {
                if (initialDir != null && Directory.Exists(initialDir)) d.InitialDirectory = initialDir;
                return d.ShowDialog() == DialogResult.OK ? d.FileNames : null;
            }
        }
    }
}
