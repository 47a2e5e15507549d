namespace NaviModel
{
    /// <summary>
    /// Internal contract that adds project properties to an index and looks one up by id.
    /// </summary>
    internal interface IProjectPropertyOwner
    {
        void getProjectProperties(ProjectPropertyIndex v);
        IProjectProperty getProperty(string id);
    }
}
