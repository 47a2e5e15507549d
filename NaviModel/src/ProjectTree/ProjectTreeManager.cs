/*
 * Shared base for the project-tree managers: it names the node after its folder, marks itself for
 * deletion once its last child is gone, and links the node to the current project style's data
 * folder for its name when that folder exists.
 */
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.MissionPlan.GeoFenceManagement;
using NaviModel.ProjectStyles;
using OpenTK.Graphics.OpenGL;

namespace NaviModel.ProjectTree
{
    public abstract class ProjectTreeManager : ENMSelectable
    {
        public string managerName = "";

        public ProjectTreeManager(string folderName) : base(folderName)
        {
            managerName = folderName;
        }

        public override bool deleteWhenLastChildIsDeleted()
        {
            return true;
        }

        protected override string getFileOrFolderAssociated()
        {
            ProjectStyle iCurrentStyle = GlobalSingleton.DataModel?.ProjectStyle;
            // No data model or no style means the node has no associated folder.
            if (iCurrentStyle == null)
                return null;

            var folder = iCurrentStyle.GetDataFolderPath(EModel.Name);

            if (Directory.Exists(folder))
                return folder;
            return null;
        }
    }
}
