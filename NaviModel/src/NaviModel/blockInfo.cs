namespace NaviModel
{
    /// <summary>
    /// A block of the survey database (nmid) that was read from an external source, with the path
    /// it is written back to.
    /// </summary>
    public class blockInfo
    {
        public int nmid;
        public string externalPath;
    }
}
