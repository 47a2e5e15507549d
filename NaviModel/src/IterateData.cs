/*
 * Holds running totals and extents of a point set: a count, source file names, a deleted count and
 * min/max easting, northing and height in hundredths of a metre, which getBounds turns into
 * metres.
 */
using System.Collections.Generic;

namespace NaviModel
{
    public class IterateData
    {
        public ulong nCount = 0;
        public List<string> vFileNames = new List<string>();
        /// <summary>
        /// Each minimum starts at int.MaxValue and each maximum at int.MinValue, so the first
        /// compared value replaces both; until then getBounds gives inverted bounds.
        /// </summary>
        public int nMinE = int.MaxValue;
        public int nMaxE = int.MinValue;
        public int nMinN = int.MaxValue;
        public int nMaxN = int.MinValue;
        public int nMinZ = int.MaxValue;
        public int nMaxZ = int.MinValue;
        public ulong nDeleted = 0;

        internal VolumeReportGenerator.minmax getBounds()
        {
            VolumeReportGenerator.minmax mm = new VolumeReportGenerator.minmax();
            // Scales by 0.01, so a stored 12345 becomes 123.45 m.
            mm.dMinE_m = nMinE * 0.01;
            mm.dMaxE_m = nMaxE * 0.01;
            mm.dMinN_m = nMinN * 0.01;
            mm.dMaxN_m = nMaxN * 0.01;
            mm.dMinZ_m = nMinZ * 0.01;
            mm.dMaxZ_m = nMaxZ * 0.01;
            return mm;
        }
    };
}
