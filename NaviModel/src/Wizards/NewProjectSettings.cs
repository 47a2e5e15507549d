/*
 * Holds the choices made in the new-project wizard (name, target folder, geodesy and config) and
 * raises PropertyChanged for each, so bound views refresh. FullPath is recomputed on every read
 * from ProjectName, SelectedFolder and ProjectExtension, which is why the name and folder setters
 * also announce FullPath.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace NaviModel.Wizards
{
    public class NewProjectSettings : System.ComponentModel.INotifyPropertyChanged
    {
        private string _projectName = "Untitled";
        private string _selectedLocation;
        private Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem _geodesy;
        private Config _config;

        public IProjectSetting? ExtraControls { get; set; }
        public IProjectSetting? LargeControl { get; set; }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                // The comparison uses the untrimmed input while the stored value is trimmed, so
                // setting "Site " when "Site" is stored passes and re-raises both notifications.
                if (_projectName == value)
                    return;
                _projectName = value.Trim();
                OnPropertyChanged(nameof(ProjectName));
                OnPropertyChanged(nameof(FullPath));
            }
        }

        public string ProjectExtension { get; }
        public NewProjectSettings()
        {
            // Read once at construction; FullPath appends it unchanged.
            ProjectExtension = GlobalSingleton.RenriNixApplication.GetProjectExtension();
        }

        public string? FullPath
        {
            get
            {
                // Returns null until both a name and a folder are set.
                if (string.IsNullOrEmpty(ProjectName) || string.IsNullOrEmpty(_selectedLocation))
                    return null;

                // Name and folder each go through the EUtil legalizing helpers before joining, so
                // name "Survey" in folder "D:\Jobs" gives the legalized folder combined with
                // "Survey" plus ProjectExtension.
                string fn = Alvetro.Utils.EUtil.GetLegalFileName(ProjectName);
                var path = Path.Combine(Alvetro.Utils.EUtil.GetLegalDirectoryPath(_selectedLocation), fn.Trim() + ProjectExtension);
                return path;
            }
        }

        public string SelectedFolder
        {
            get => _selectedLocation;
            set
            {
                _selectedLocation = value;
                OnPropertyChanged(nameof(SelectedFolder));
                OnPropertyChanged(nameof(FullPath));
            }
        }

        public Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem SelectedGeodesy
        {
            get => _geodesy;
            set
            {
                _geodesy = value;
                OnPropertyChanged(nameof(SelectedGeodesy));
            }
        }

        public Config SelectedConfig
        {
            get => _config;
            set
            {
                _config = value;
                OnPropertyChanged(nameof(SelectedConfig));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
