namespace Alvetro.Dredging.Calibration
{
    /// <summary>
    /// Handedness of the excavator's vector hierarchy (the frame the calibration works in).
    /// </summary>
    public enum CoordinateSystem
    {
        RightHanded,
        LeftHanded,
    }
}
