namespace Alvetro.Common.DTM.Points.Helpers
{
    /// <summary>
    /// Optional raw point information. 
    /// </summary>
    public class rawPointInfo
    {
        /// <summary>
        /// Data buffer index (set by data keeper)
        /// </summary>
        public uint headIndex = uint.MaxValue;

        /// <summary>
        /// Time stamp of scan (used by import).
        /// </summary>
        public uint scanTime_ms = uint.MaxValue;
    }
}
