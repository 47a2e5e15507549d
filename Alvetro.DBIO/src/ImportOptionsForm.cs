using System.Reflection;
using System.Windows.Forms;
using SelroNor;

namespace Alvetro.DBIO
{
    /// <summary>
    /// The import options dialog: edits a copy of the options, which becomes `options` on OK and is kept as the most
    /// recent options.
    /// </summary>
    public class ImportOptionsForm
    {
        public ImportOptions options;

        public ImportOptionsForm(ImportOptions options, bool cstogridEnable, bool cstogridValue)
        {
            this.options = (ImportOptions)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(options, null);
        }

        public DialogResult ShowDialog()
        {
            if (!new AutoForm(options, "Import options").ShowDialog())
                return DialogResult.Cancel;
            options.saveRecent();
            return DialogResult.OK;
        }
    }
}
