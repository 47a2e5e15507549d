namespace NaviModel.Wizards
{
    /// <summary>A page the start-up wizard shows (RecentViewModel, NewProjectViewModel); the wizard builds its view from the page's type.</summary>
    public interface IWizardView
    {
    }
}
