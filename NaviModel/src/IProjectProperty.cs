namespace NaviModel
{
    /// <summary>
    /// Base contract for every project property: whether it is valid and whether it is enabled.
    /// </summary>
    public interface IProjectProperty
    {
        bool isValid();
        bool isEnabled();
    }
}
