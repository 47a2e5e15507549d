/*
 * Carries one scan's point records, with its scan count and ping metadata, between filters. The
 * DoFilter methods of DepthFilter, FlipZFilter and ScaleFilter change its records in place and
 * return this same instance.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace Alvetro.DBIO.Filtering
{
	public class ScanToFilter
	{
		public ScanToFilter()
		{
		}

		public ScanToFilter(List<DatabaseRecord> dbRawPoints, uint scanCount)
		{
            this.DbRawPoints = dbRawPoints;
			this.ScanCount = scanCount;
		}

        #region properties
        public List<DatabaseRecord> DbRawPoints { get; set; }

        public uint ScanCount { get; set; }

		public uint PingNbr { get; set; }

		public byte SensorSeqNbr { get; set; }

		public int NbrOfBeams { get; set; }

		public int AbsTime_tv_sec { get; set; }

		public int AbsTime_tv_usec { get; set; }

		public List<ushort> BeamIdxs { get; set; }

		public bool IsSurface { get; set; }

        #endregion properties
    }
}
