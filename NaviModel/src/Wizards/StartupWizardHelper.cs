using System.Windows;

namespace NaviModel.Wizards
{
    public static class StartupWizardHelper
    {
        /// <summary>
        /// If result is with the new,temp,shortcut commands then result(as string) gives the project to open
        /// returns src project
        /// </summary>
        public static string ShowWizard()
        {
            return open(new RecentViewModel());
        }

        /// <summary>
        /// returns a the new project to be opened
        /// </summary>
        public static string ShowCreateWizard()
        {
            return open(new NewProjectViewModel());
        }

        /// <summary>
        /// Returns null whenever the dialog does not return true, including cancel and close.
        /// Otherwise it returns the wizard's ProjectToLoad.
        /// </summary>
        static string open(IWizardView mm)
        {
            StartupWizard wizard = new StartupWizard(mm);
            if (wizard.ShowDialog() is not true)
            {
                return null;
            }
            return wizard.ProjectToLoad;
        }
    }
}
