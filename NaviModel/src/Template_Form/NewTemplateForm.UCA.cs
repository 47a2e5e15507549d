using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GDAL;
using ZenbeDex;
using Alvetro.Utils;
using Alvetro.Common.Model;
using NaviModel.Properties;
using Alvetro.Common.ESerializer;
using PhotogrammetryUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Template_Form
{
    /// <summary>
    /// Form to let the user select which template-project to use to create a new project.<br />
    /// Prompts the user to select the new project save name and extracts all needed data from the template project to the new project
    /// </summary>
    public class UcaTemplateForm : TemplateForm
    {
        public UcaTemplateForm(Func<FileInfo, int> GetSortIndexForTemplate) : base(GetSortIndexForTemplate)
        {
            this.Text = "Choose dredger setup";
        }

        /// <summary>
        /// Returns the acitve/inactive image stored in the template-project.<br />
        /// If no image is found the default dummy-image is returned.
        /// </summary>
        protected override Image GetImage(string projectPath, IMAGE_STATES imageState)
        {
            string path;
            if (imageState == IMAGE_STATES.ACTIVE)
            {
                // The active and inactive images live side by side under the template's
                // TemplateFiles folder, so a template without that folder falls back to the
                // built-in resource.
                path = projectPath + "\\TemplateFiles\\Active.png";
            }
            else
            {
                path = projectPath + "\\TemplateFiles\\Inactive.png";
            }
            Image img = global::NaviModel.Properties.Resources.UcaStandardSetup;
            if (File.Exists(path))
            {
                // An unreadable or invalid image file keeps the built-in resource instead of
                // failing the whole template list.
                try
                {
                    // Image.FromFile keeps the file locked while the image is alive, so the
                    // template folder stays locked while the image is in use.
                    img = Image.FromFile(path);
                }
                catch (Exception)
                {
                }
            }
            return img;
        }

        /// <summary>
        /// Returns the content of the description file stored in the template-project.<br />
        /// If no file is found the default dummy-description list is returned.
        /// </summary>
        protected override List<string> GetDescription(string projectPath)
        {
            string path = projectPath + "\\TemplateFiles\\Description.txt";
            // A template without a description file still shows one line, so the list entry is
            // never blank.
            List<string> desc = new List<string>(){"Dredger Setup"};
            if (File.Exists(path))
            {
                desc = File.ReadAllLines(path).ToList();
            }
            return desc;
        }

        /// <summary>
        /// Returns all project directories inside the specified directory.
        /// </summary>
        public override IEnumerable<FileInfo> GetTemplateProjects(string directory)
        {
            string projectExtension = GlobalSingleton.RenriNixApplication.GetProjectExtension();
            // The pattern selects directories named with the application's project extension;
            // project templates are folders, not files.
            System.Collections.Generic.IEnumerable<FileInfo> fis = Directory.GetDirectories(directory, "*" + projectExtension).Where((string dirName) =>
            {
                // Only directories ending exactly in ".uca" pass, whatever extension the
                // application reports; the match is case-sensitive.
                if (dirName.EndsWith(".uca"))
                {
                    return true;
                }
                return false;
            }).Select((string projectFile) => new FileInfo(projectFile));
            return fis;
        }

        /// <summary>
        /// Copies a directory to a new location, optionally including its subdirectories.
        /// </summary>
        private static bool DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overwrite)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            // A missing source folder returns false instead of throwing, and nothing is created at
            // the destination.
            if (!dir.Exists)
            {
                return false;
            }

            // The subdirectory list is read before the destination is created, so copying into a
            // folder inside the source does not recurse into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory if it doesn't exist.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            foreach (FileInfo file in dir.GetFiles())
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // With overwrite false, an existing file of the same name makes CopyTo throw and
                // stops the copy part-way.
                file.CopyTo(temppath, overwrite);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Each level passes the same flags down, so overwrite and recursion apply to
                    // the whole tree.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs, overwrite);
                }
            }
            return true;
        }

        /// <summary>
        /// If the user picks a project name, a new project is created from the template-project and its template files are removed.
        /// The new project is then loaded into the software.
        /// </summary>
        protected override bool LoadSetup(string projectPath)
        {
            // The chooser closes before the save dialog opens, so cancelling the dialog leaves no
            // form on screen.
            this.Close();
            string projectExtension = GlobalSingleton.RenriNixApplication.GetProjectExtension();
            string initial_directory = EUtil.GetProgramDocumentsFolder();
            string projectID = "RecentProjectFolder";
            string str = SelroNor.WPF.WpfUtils.SaveFileDialog(GlobalSingleton.MF, projectID, initial_directory, projectExtension, "Create project", "Project name");
            // A null name means the user cancelled; no project is created and false is returned.
            if (str == null)
            {
                //User abort
                return false;
            }
            try
            {
                // A failure is logged and nothing is opened; a partly created project folder is
                // left as it is.
                GlobalSingleton.CreateProjectFromTemplate(projectPath, str);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("Failed to create project from template: " + e.Message);
                return false;
            }
            
            // TemplateFiles holds only the chooser's images and description, so it is removed
            // before the new project is opened.
            if (Directory.Exists(str + "\\TemplateFiles"))
            {
                Directory.Delete(str + "\\TemplateFiles", true);
            }
            GlobalSingleton.DataModel.OpenProject(str);

            return true;
        }


        ///<summary>
        /// Clean up any resources being used.
        ///</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "UcaTemplateForm";
        }

        #endregion
    }
}
