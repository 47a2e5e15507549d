/*
 * Dialog hosts for the Absolute Ocean commands. Each class holds the values an AutoForm edits by
 * reference in ExposeGui, and the caller reads them through getters after ShowDialog returns true.
 * One host picks a survey, one edits the login credentials, and one collects files to upload.
 */
using System.Collections.Generic;

namespace NaviModel.AbsoluteOcean
{
    public class AbsoluteOcean_UI
    {
        public AbsoluteOcean_UI()
        {
        }

        /// <summary>
        /// selectedProject indexes the sorted projectNames, not m_projects; GetSelectedProject maps
        /// it back by name.
        /// </summary>
        public class SelectProjectUI : SelroNor.AutoForm.Host
        {
            private List<ObvoRix.Models.Domain.SurveyDomain> m_projects;
            private int selectedProject = -1;
            System.Collections.Generic.List<string> projectNames = new List<string>();
            public SelectProjectUI(string recentProject, List<ObvoRix.Models.Domain.SurveyDomain> projects)
            {
                // build project name list
                m_projects = projects;
                foreach (var item in m_projects)
                {
                    projectNames.Add(item.Name);
                }
                projectNames.Sort();
                // IndexOf returns -1 when the recent name is not in the list, which leaves no
                // preselection.
                selectedProject = projectNames.IndexOf(recentProject);
            }

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Combo("Available Projects", ref selectedProject, projectNames);
            }

            public ObvoRix.Models.Domain.SurveyDomain GetSelectedProject()
            {
                if (selectedProject < 0 || selectedProject >= projectNames.Count)
                {
                    return null;
                }
                // When survey names repeat, Find returns the first survey with the matching name.
                return m_projects.Find(x => x.Name == projectNames[selectedProject]);
            }
        }
        public class AOConfigurationUI : SelroNor.AutoForm.Host
        {
            private bool persistSettings = false;
            private bool showPassword = false;
            private string userName = string.Empty;
            private string password = string.Empty;

            /// <summary>
            /// Prefills from the shared connection so the dialog shows the current credentials;
            /// without a connection the fields start empty and persistence is off.
            /// </summary>
            public AOConfigurationUI()
            {
                var dmModel = AbsoluteOcean_DataModel.GetAbsoluteOcean();
                if (dmModel != null)
                {
                    userName = dmModel.GetUserName();
                    password = dmModel.GetUserPassword();
                    persistSettings = dmModel.GetPersistSettings();
                }
                else
                {
                    userName = string.Empty;
                    password = string.Empty;
                    persistSettings = false;
                }
            }
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.String("E-Mail address for access", ref userName);
                // The Show/Hide button flips showPassword, so the next ExposeGui draws the
                // password as plain text or masked.
                if (showPassword)
                {
                    v.String("Password", ref password).button("Hide", _ => { ChangeVisibility(); });
                }
                else
                {
                    v.Password("Password", ref password).button("Show", _ => { ChangeVisibility(); });
                }
                v.Separator("");
                v.Check("Retain settings when application is closed", ref persistSettings);
            }
            public void ChangeVisibility()
            {
                showPassword = !showPassword;
            }
            public bool GetConfigurationPersist()
            {
                return persistSettings;
            }
            public string GetConfigurationUserName()
            {
                return userName;
            }
            public string GetConfigurationPassword()
            {
                return password;
            }
        }

        public class UploadFilesUI : SelroNor.AutoForm.Host
        {
            int folderPointer = 0;
            System.Collections.Generic.List<string> filePaths = new List<string>();
            System.Collections.Generic.List<string> folderList = new List<string>();
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Files("File(s) to upload", filePaths, "All files (*.*)|*.*|GeoTIFF Image files (*.tif,*.tiff)|*.tif;*.tiff|Point Cloud (*.xyz)|*.xyz");
                // The folder combo appears only when folderList has entries.
                if(folderList != null && folderList.Count > 0)
                {
                    v.Combo("Project folder", ref folderPointer, folderList);
                }
            }
            public System.Collections.Generic.List<string> GetSelectedFiles()
            {
                // Returns the list instance that the Files control fills, not a copy.
                return filePaths;
            }
        }
    }
}
