namespace NaviModel
{
    /// <summary>
    /// The systems whose objects are read from one stream: the system's number is put in front
    /// of an object's id to make its GUID, so ids from different systems never meet (a single
    /// digit; the value is this program's own).
    /// </summary>
    public enum Systems
    {
        AIS = 1
    }
}
