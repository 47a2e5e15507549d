using System;
using System.IO;
using Alvetro.Utils;
using NaviModel.ProjectStyles;

namespace NaviModel.Wizards
{
    /// <summary>
    /// The start-up wizard. This part makes the projects the program starts with when no wizard
    /// page is shown: a temporary project, or a new project at a path given on the command line.
    /// </summary>
    public partial class StartupWizard
    {
        /// <summary>A new, empty project in a fresh folder under the temp folder; the path of its project file.</summary>
        public static string CreateTempProject()
        {
            string folder = Path.Combine(EUtil.getTempFolder("TempProjects"), "Temp " + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + GlobalSingleton.RenriNixApplication.GetProjectExtension());
            return CreateNewDefaultProject(folder);
        }

        /// <summary>
        /// A new, empty project (no geodesy, no configuration) at path (the project file's path: its
        /// extension is the project file's), in the project layout the
        /// user chose last; the path of its project file, or null (error shown) when it cannot be made.
        /// </summary>
        public static string CreateNewDefaultProject(string path)
        {
            ProjectStyle project = ProjectStyle.createNewProject(path, null, null, out string error);
            if (project == null)
            {
                EMessageBox.ShowError(error, "New project");
                return null;
            }
            return project.GetNMPfullpath();
        }
    }
}
