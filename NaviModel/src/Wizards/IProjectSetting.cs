namespace NaviModel.Wizards
{
    /// <summary>A setting a new project's wizard shows beside the name, folder and geodesy (e.g. the hardware config).</summary>
    public interface IProjectSetting
    {
    }
}
