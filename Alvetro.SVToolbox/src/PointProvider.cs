/*
 * Obsolete point source that reads records from a list of point databases, clipped to a selected
 * polygon. GetPoints(dbIndex) walks the chosen database's points inside the polygon, and
 * GetAllPoints walks all of them. Both flatten the database's lists of records into one lazy
 * sequence.
 */
using System;
using System.Collections.Generic;
using Alvetro.SVToolbox.GST;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVToolbox
{
    [Obsolete("No longer supported - use PointProviderV2")]
    public class PointProvider : IPointProvider
    {
        private List<IPointDB> _pointDbList = new List<IPointDB>();
        private EPolygon2D _areaSelected = new EPolygon2D();
        private List<IOverlapItem> _overlapItemList = new List<IOverlapItem>();

        public PointProvider(List<IPointDB> pointDbList, EPolygon2D areaSelected)
        {
            _pointDbList.AddRange(pointDbList);
            _areaSelected = areaSelected;
        }

        /// <summary>
        /// Leaves _pointDbList empty, so enumerating GetPoints or GetAllPoints on this instance
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public PointProvider(List<IOverlapItem> overlapItemList)
        {
            _overlapItemList.AddRange(overlapItemList);
        }

        public EPolygon2D AreaSelected { get { return _areaSelected; } }

        #region IPointProvider Members

        /// <summary>
        /// Counts overlap items, not the databases that GetPoints reads, so it is 0 for an instance
        /// built from databases.
        /// </summary>
        public int DbCount { get { return _overlapItemList.Count; } }

        /// <summary>
        /// Nothing runs, including the list index, until enumeration begins.
        /// </summary>
        public IEnumerable<DatabaseRecord> GetPoints(int dbIndex, progressCallback callback)
        {
            foreach (List<DatabaseRecord> list in _pointDbList[dbIndex].iteratePointsInPolygon(_areaSelected, callback))
            {
                foreach (DatabaseRecord record in list)
                    yield return record;
            }
        }

        public IEnumerable<DatabaseRecord> GetPoints(int recordsFromDbIdx, int overlappingDbIdx, progressCallback callback)
        {
            // This has no yield, so it throws when called, not on enumeration;
            // GSTOverlapStatistics calls this overload.
            throw new NotSupportedException();
        }

        public IEnumerable<DatabaseRecord> GetAllPoints(int dbIndex, progressCallback callback)
        {
            foreach (List<DatabaseRecord> list in _pointDbList[dbIndex].iteratePoints(callback))
            {
                foreach (DatabaseRecord record in list)
                    yield return record;
            }
        }

        #endregion
    }
}
