namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Axis bits for an axis mask, e.g. X | Z.
    /// </summary>
    public enum EAxis
    {
        X = 1,
        Y = 2,
        Z = 4,
    }
}
