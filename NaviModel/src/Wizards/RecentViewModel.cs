/*
 * Lists recent projects for the wizard's start page, building one RecentProject entry per path
 * returned by RecentMenu, and exposes program feature flags that decide which start actions are
 * offered. Each entry fills its Changed text on a background task, so the list appears at once and
 * the timestamps arrive later through PropertyChanged.
 */
using Alvetro.Utils.WPF;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO;
using System.Collections.ObjectModel;

namespace NaviModel.Wizards
{
    public class RecentViewModel : INotifyPropertyChanged, IWizardView
    {
        public ObservableCollection<RecentProject> RecentProjects { get; } = new ();
        public RecentViewModel()
        {
            UpdateRecentProjects();
        }

        public bool HasNewProject => DataModel.CheckProgramFeature(false, DataModel.programFeatures.NewProjectWizard);
        public bool HasConnectProject => DataModel.CheckProgramFeature(false, DataModel.programFeatures.ConnectWizard);
        public bool HasTempProject => DataModel.CheckProgramFeature(false, DataModel.programFeatures.TempProjectWizard);

        void UpdateRecentProjects()
        {
            // Entries keep the order RecentMenu returns; the list is filled once, from the
            // constructor.
            var r = RecentMenu.GetRecent(RecentMenu.RecentMenuTypes.RecentProjects);
            foreach (string x in r)
            {
                var f = new RecentProject(x);
                RecentProjects.Add(f);
            }
        }

        public class RecentProject:INotifyPropertyChanged
        {
            public string Name { get; set; }
            public string FullPath;
            string _Changed = string.Empty;
            public string Changed
            {
                get => _Changed;
                set
                {
                    _Changed = value;
                    OnPropertyChanged();
                }
            }
            public string Folder { get; set; }
            /// <summary>
            /// Name and Folder are derived at once through EUtil helpers, while Changed starts
            /// empty and is set later by gg on a thread-pool task, raising PropertyChanged from
            /// that thread.
            /// </summary>
            public RecentProject(string path)
            {
                FullPath = path;
                Name = Alvetro.Utils.EUtil.GetProjectName(path);
                Folder = Path.GetDirectoryName(Alvetro.Utils.EUtil.GetProjectPath(path));

                Task.Run(gg);
             }

            void gg()
            {
                Changed = getChangedTime(FullPath);
            }

            /// <summary>
            /// Returns "Unavailable" when the path is neither an existing file nor a directory,
            /// "Unknown format" when no ProjectStyle matches it, and otherwise the last write time
            /// of the file named by GetNMPfullpath, formatted with the current culture.
            /// </summary>
            static string getChangedTime(string path)
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    return "Unavailable";
                }

                var ps = NaviModel.ProjectStyles.ProjectStyle.fromExistingPath(path);
                if (ps == null)
                {
                    return "Unknown format";
                }
                var fil = new FileInfo(ps.GetNMPfullpath());
                return fil.LastWriteTime.ToString();
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
