/*
 * Drives the new-project wizard page. It fills two observable lists, recent configs and recent
 * geodesies, and keeps the user's picks in a shared NewProjectSettings that also builds the target
 * path. Configs come from the template folder plus the Config folders of recent projects. Each
 * config gets commands that call back here to copy it into the template folder or delete it from
 * there, and the list is then rebuilt. Project name validation is exposed through IDataErrorInfo,
 * and picking a non-system entry in the geodesy list opens a reference system selector.
 */
using Alvetro.MGeodesy.Definitions;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Alvetro.Utils.WPF;
using Alvetro.Utils;

namespace NaviModel.Wizards
{
    public class NewProjectViewModel : IWizardView, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Config marks itself as a template when its path starts with this folder, so saving and
        /// removing templates rely on files living under here.
        /// </summary>
        public static string TemplatesDir = Path.Combine(EUtil.GetProgramDataFolder(), "ConfigTemplates");

        public ObservableCollection<Config> RecentConfigs { get; } = new();
        public ObservableCollection<AlvetroReferenceSystem> RecentGeodesies { get; } = new();

        public ICommand BrowseConfigCommand { get; set; }
        public ICommand NewConfigCommand { get; set; }


        public bool HasHWConfig => DataModel.CheckProgramFeature(false, DataModel.programFeatures.ProjectHasHWConfig);

        private string projectName;

        public string ProjectName
        {
            get => projectName;
            set
            {
                // The raw text stays here for the bound field and for Validate's character checks,
                // while the settings receive a trimmed copy that FullPath is built from.
                projectName = value;

                ProjectSettings.ProjectName = value.Trim();
            }
        }

        /// <summary>
        /// A character class of every invalid file-name and path character, escaped so none is read
        /// as a regex metacharacter; one match anywhere in the name fails validation.
        /// </summary>
        Regex illegalPathChars = new(
    "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars())) + "]",
    RegexOptions.Compiled);

        public string Error { get; } = "";

        public NewProjectViewModel()
        {
            BrowseConfigCommand = new RelayCommand(OnBrowseConfig);
            NewConfigCommand = new RelayCommand(OnNewConfig);
            // The lists are filled before the settings exist so the first geodesy and first config
            // can be preselected; SelectedFolder must be set before FullPath is read below, or
            // FullPath would be null.
            UpdateRecentGeodesies();
            UpdateRecentConfigs();

            ProjectSettings = new NewProjectSettings();
            ProjectSettings.SelectedGeodesy = RecentGeodesies.FirstOrDefault();
            ProjectSettings.SelectedConfig = RecentConfigs.FirstOrDefault();
            ProjectSettings.SelectedFolder = EUtil.GetProgramDocumentsFolder();
            // The default path is made unique, and its file name without extension becomes the
            // starting ProjectName, which flows into the settings through the setter.
            var uniqueDirectory = EUtil.GetUniqueDirectory(ProjectSettings.FullPath);
            ProjectName = Path.GetFileNameWithoutExtension(uniqueDirectory);
        }

        void OnNewConfig()
        {
        }

        void OnBrowseConfig()
        {

            var ff = EUtil.showOpenFileDialog("c:\\ALVETRO", "recentConfigPath", "NaviSuite Config (*.nsp;*.npp)|*.nsp;*.npp|NaviPac Config (*.npp)|*.npp");
            if (ff != null)
            {
                // A config already listed under the same path is reselected rather than added
                // twice; a different path with the same setup is still added, since only
                // UpdateRecentConfigs checks SameSetup.
                var fr = RecentConfigs.FirstOrDefault(x => x.Path == ff);
                if (fr != null)
                {
                    ProjectSettings.SelectedConfig = fr;
                }
                else
                {
                    var conf = createRecentConfig(ff);
                    RecentConfigs.Add(conf);
                    ProjectSettings.SelectedConfig = conf;
                }
            }
        }

        void UpdateRecentGeodesies()
        {
            // With no recent geodesies the list holds just the default one, giving the
            // constructor's FirstOrDefault something to preselect.
            RecentGeodesies.Clear();
            var def = RecentGeodesy.GetDefaultGeodesy();

            var recent = RecentGeodesy.GetRecentGeodesies();
            if (recent == null || recent.Count == 0)
            {
                RecentGeodesies.Add(def);
                return;
            }

            foreach (var x in recent)
            {
                RecentGeodesies.Add(x);
            }

        }

        void UpdateRecentConfigs()
        {
            RecentConfigs.Clear();

            if (Directory.Exists(TemplatesDir))
            {
                // Template files are added without any duplicate check, .npp files before .nsp
                // files.
                foreach (var x in Directory.EnumerateFiles(TemplatesDir, "*.npp").Concat(Directory.EnumerateFiles(TemplatesDir, "*.nsp")))
                {
                    RecentConfigs.Add(createRecentConfig(x));
                }
            }

            // The stored recent projects text is split on '|', and for each project file that
            // still exists the Config folder beside it is scanned.
            var recnt = Alvetro.Utils.Recent.getString("Recent Projects", "");

            if (recnt != null)
            {
                var rr = recnt.Split('|');
                foreach (var x in rr)
                {
                    if (File.Exists(x))
                    {
                        var dir = Path.Combine(Path.GetDirectoryName(x), "Config");
                        if (Directory.Exists(dir))
                        {
                            foreach (var ff in Directory.EnumerateFiles(dir, "*.npp").Concat(Directory.EnumerateFiles(dir, "*.nsp")))
                            {
                                var conf = createRecentConfig(ff);
                                // A project config is skipped when any listed entry has the same
                                // setup, which Config decides by comparing its XML text with the
                                // Geodesy element removed; a project config identical to a
                                // template is therefore not shown twice.
                                if (RecentConfigs.All(x => !x.SameSetup(conf)))
                                    RecentConfigs.Add(conf);
                            }

                        }
                    }
                }
            }
        }

        Config createRecentConfig(string path)
        {
            // Both commands can always execute and receive the Config as their parameter, which
            // the handlers below test with a type pattern.
            return new Config(path)
            {
                SaveAsTemplateCommand = new RelayCommand(SaveConfigAsTemplate, _ => true),
                RemoveFromListCommand = new RelayCommand(RemoveConfigFromList, _ => true)
            };
        }

        void RemoveConfigFromList(object o)
        {
            if (o is Config conf)
            {
                // Only template entries are acted on, and only by deleting their file.
                if (conf.IsTemplate)
                {
                    // The selected path is captured before the rebuild because UpdateRecentConfigs
                    // creates new Config objects; afterwards the selection is matched by path,
                    // falling back to the first entry or null.
                    var selectedPath = ProjectSettings.SelectedConfig?.Path;
                    File.Delete(conf.Path);
                    UpdateRecentConfigs();
                    ProjectSettings.SelectedConfig = RecentConfigs.FirstOrDefault(x => x.Path == selectedPath) ?? RecentConfigs.FirstOrDefault();
                }
            }


        }

        void SaveConfigAsTemplate(object o)
        {
            if (o is Config conf)
            {
                ///Save the current config as a config in the template folder
                var path = conf.Path;
                var name = Path.GetFileName(path);
                Directory.CreateDirectory(TemplatesDir);
                var newPath = Path.Combine(TemplatesDir,  name);

                // A unique name is chosen before copying so an existing template with the same
                // file name is kept; the rebuild then lists the copy as a template.
                newPath = EUtil.getUniqueFilename(newPath);
                File.Copy(path, newPath);
                UpdateRecentConfigs();
            }
        }

        #region IWizardView
        public object SelectedReferenceSystem
        {
            get => ProjectSettings.SelectedGeodesy;
            set
            {
                // A real reference system is stored directly; any other value, such as a
                // non-system entry in the bound list, starts the selector dialog instead.
                if (value is AlvetroReferenceSystem sys)
                {
                    ProjectSettings.SelectedGeodesy = sys;
                    OnPropertyChanged(nameof(SelectedReferenceSystem));
                }
                else
                {
                    var old = ProjectSettings.SelectedGeodesy;
                    // Defer the handling of the close to under the current event has finished.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        var ss = SelroNor.WPF.GeodesyGUI.ReferenceSystemSelectorHelper.SelectReferenceSystem(System.Windows.Application.Current.MainWindow, ProjectSettings.SelectedGeodesy, true, true);
                        if (ss != null)
                        {
                            ProjectSettings.SelectedGeodesy = ss;
                            OnPropertyChanged(nameof(SelectedReferenceSystem));
                            // A newly chosen system is added to the recent list only when not
                            // already listed.
                            if (!RecentGeodesies.Contains(ss))
                            {
                                RecentGeodesies.Add(ss);
                            }
                        }
                        else
                        {
                            // On cancel the selection is set to null and then back to the previous
                            // system, each with a notification, so a bound selector showing the
                            // non-system entry reads the old value again.
                            ProjectSettings.SelectedGeodesy = null;
                            OnPropertyChanged(nameof(SelectedReferenceSystem));
                            ProjectSettings.SelectedGeodesy = old;
                            OnPropertyChanged(nameof(SelectedReferenceSystem));
                        }
                    });
                }
            }
        }

        public NewProjectSettings ProjectSettings { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        public string this[string columnName] => Validate(columnName);
        /// <summary>
        /// Only ProjectName is checked and every other property reports no error; the checks run in
        /// order: illegal characters, empty or whitespace, then an existing file or directory at
        /// the full target path.
        /// </summary>
        string Validate(string propertyName)
        {
            if (propertyName == nameof(ProjectName))
            {
                var fp = ProjectSettings.FullPath;
                var name = ProjectName;

                if (illegalPathChars.IsMatch(name))
                    return "Illegal characters in name";

                if (string.IsNullOrWhiteSpace(name))
                    return "Project name cannot be empty";

                if (Directory.Exists(fp) || File.Exists(fp))
                {
                    return "Project already exist";
                }
            }
            return null;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
