using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Utils;
using AzureStorage;
using NaviModel.ActionItems;

namespace NaviModel
{
    /// <summary>
    /// The project's link to an Azure blob storage account (given by its connection string): its action
    /// loads a blob the user picks (container, then blob) into the project as if the file were dropped.
    /// The connection string is kept for the session only, not in the project file.
    /// </summary>
    public class AzureConnection : ENMSelectable
    {
        private BlobReader reader;

        public AzureConnection(string connectionString)
        {
            EModel.Name = "Azure storage";
            EstablishedConnection(connectionString);
        }

        public static string s_GetTypeName() => "AzureConnection";

        public override string GetTypeName() => s_GetTypeName();

        /// <summary>Uses the account given by connectionString from now on.</summary>
        public void EstablishedConnection(string connectionString)
        {
            reader = new BlobReader(connectionString);
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add(new ActionItem("Load blob...", DataModel.programFeatures.General, onLoadBlob));
        }

        private void onLoadBlob()
        {
            var errors = new List<string>();
            string container = pick("Container", reader.GetBlobContainerNames(errors));
            string blob = container == null ? null : pick("Blob", reader.GetBlobItemNames(container, errors));
            string file = blob == null ? null : reader.DownloadBlobToFile(container, blob, DataModel.getTempFolder(), errors);
            if (errors.Any())
                EMessageBox.ShowError(string.Join("\n", errors), "Azure storage");
            if (file != null && File.Exists(file))
                GlobalSingleton.DataModel.OnDragDrop(file, true);
        }

        private static string pick(string caption, List<string> names)
        {
            if (names == null || names.Count == 0)
                return null;
            int i = EUtil.listSelectSimple(new List<string> { caption }, names.Select(n => new List<string> { n }).ToList(), caption);
            return i < 0 ? null : names[i];
        }
    }
}
