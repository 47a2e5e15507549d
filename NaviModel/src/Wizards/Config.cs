using Alvetro.Utils.WPF;
using System;
using System.Windows.Input;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace NaviModel.Wizards
{
    /// <summary>
    /// One config file offered in the wizard. Its XML is kept for comparing setups.
    /// </summary>
    public class Config : System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string xml;
        public bool IsTemplate { get; set; }
        public ICommand SaveAsTemplateCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand RemoveFromListCommand { get; set; }
        public Config(string path)
        {
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
            Path = path;
            IsTemplate = path.StartsWith(NewProjectViewModel.TemplatesDir);
            ///Load the file as xml and remove the Geodesy element
            /// so we don't need to compare the geodesy
            /// when determing the unike configs
            try
            {
                var doc = XDocument.Load(path);
                doc?.Root?.Element("Geodesy")?.Remove();
                xml = doc.ToString();
            }
            catch (System.Xml.XmlException)
            {
                xml = File.ReadAllText(path);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Simple test to compare that the setups are the same, ignoring the geodesy
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool SameSetup(Config other)
        {
            // Exact string equality: configs that differ only in formatting or attribute order
            // count as different setups.
            if (xml == other.xml)
                return true;
            return false;
        }
    }

    public class ProjectConfigSetting : IProjectSetting
    {
        public ProjectConfigSetting()
        {

        }

    }

}
