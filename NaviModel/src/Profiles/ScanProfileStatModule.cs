/*
 * Gathers statistics over a stream of point tuples. ProcessPointTuple is called once per tuple: it
 * tallies tuples whose raw data or point info is missing and tracks the smallest and largest scan
 * time among complete ones. Clear resets everything so the module can start over.
 */
using static NaviModel.RawPointEater;
using System;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.Profiles
{
    public class ScanProfileStatModule
    {
        private int m_iRawPointIsNullCounter = 0;
        private int m_iRawPointInfoIsNullCounter = 0;

        private int m_iPointCount = 0;

        /// <summary>
        /// These start at opposite extremes so the first complete tuple sets both; until one
        /// arrives, MinScanTimeInt exceeds MaxScanTimeInt.
        /// </summary>
        private int m_iScanMinTime = int.MaxValue;
        private int m_iScanMaxTime = int.MinValue;


        public ScanProfileStatModule()
        {
            
        }

        public void ProcessPointTuple(Tuple<Alvetro.Common.BasicStructure.DatabaseRecord, fullData, Alvetro.Common.DTM.Points.Helpers.rawPointInfo> point)
        {
            // This count is taken before any check, so a tuple with a null record is counted here
            // but in neither null counter.
            m_iPointCount++;
            if (point.Item1 == null)
                return;
            // Checks run in order and stop at the first null, so a tuple missing both raw data and
            // info adds only to RawPointIgnored.
            if (point.Item2 == null)
            {
                m_iRawPointIsNullCounter++;
                return;
            }

            if (point.Item3 == null)
            {
                m_iRawPointInfoIsNullCounter++;
                return;
            }

            int iScanTime = (int)point.Item3.scanTime_ms;
            m_iScanMaxTime = Math.Max(m_iScanMaxTime, iScanTime);
            m_iScanMinTime = Math.Min(m_iScanMinTime, iScanTime);

        }

        public int MaxScanTimeInt { get { return m_iScanMaxTime; } }
        public int MinScanTimeInt { get { return m_iScanMinTime; } }

        public int RawPointIgnored { get { return m_iRawPointIsNullCounter; } }

        public int RawPointInfoIgnored { get { return m_iRawPointInfoIsNullCounter; } }

        /// <summary>
        /// Restores the constructor's starting values, including the inverted min/max pair.
        /// </summary>
        internal void Clear()
        {
            m_iScanMinTime = int.MaxValue;
            m_iScanMaxTime = int.MinValue;
            m_iRawPointIsNullCounter = 0;
            m_iRawPointInfoIsNullCounter = 0;
            m_iPointCount = 0;
        }
    }
}
