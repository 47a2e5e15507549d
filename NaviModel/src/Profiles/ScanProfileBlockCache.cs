/*
 * Caches multibeam scan data per file block, per head and per scan time, then finds scan timing
 * and the scan geometry of each scan. Points come in through GetSingleBlockCache and
 * ProcessBlockDataPoint, which group them by head and scan time and record the DTM tiles each scan
 * touches. PostProcessing must run after all points are fed. It gives each block its NaviEdit
 * start, end and block id, then works out the longest and shortest scan interval per head. Later,
 * GetPointsInScan re-reads a scan's points from the database tiles and fits the scan plane lazily
 * on first use.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using static NaviModel.RawPointEater;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Profiles
{
    [Serializable]
    public class ScanProfileBlockCache
    {
        #region Fields 
        /// <summary>
        /// Keyed by the NaviModel file block id; every value's own GetFileBlockId equals its key.
        /// </summary>
        private ConcurrentDictionary<int, ScanProfileSingleFileBlockCache> m_oScanProfileFileBlockCachesDictionary;

        #endregion

        #region Constructors 
        public ScanProfileBlockCache()
        {
            m_oScanProfileFileBlockCachesDictionary = new ConcurrentDictionary<int, ScanProfileSingleFileBlockCache>();
        }

        #endregion

        #region Methods 
        /// <summary>
        /// Negative ids return null. Otherwise the per-block cache is created on first request and
        /// stored, so later calls with the same id get the same instance.
        /// </summary>
        public ScanProfileSingleFileBlockCache GetSingleBlockCache(int iFileBlockId)
        {
            if (iFileBlockId <= -1)
                return null;
            if (!m_oScanProfileFileBlockCachesDictionary.TryGetValue(iFileBlockId, out ScanProfileSingleFileBlockCache o))
            {
                o = new ScanProfileSingleFileBlockCache(iFileBlockId);
                m_oScanProfileFileBlockCachesDictionary.TryAdd(iFileBlockId, o);
            }
            return o;
        }

        public int NumberOfFileBlocksInCache => m_oScanProfileFileBlockCachesDictionary.Count;
        /// <summary>
        /// Returns a snapshot list of the keys; changes to the cache afterwards do not show up in
        /// it.
        /// </summary>
        public List<int> GetFileBlockList() => new List<int>(m_oScanProfileFileBlockCachesDictionary.Keys);

        /// <summary>
        /// Empties each block's per-head scan lists before dropping the blocks themselves.
        /// </summary>
        internal void Clear()
        {
            foreach (var item in m_oScanProfileFileBlockCachesDictionary)
            {
                item.Value.Clear();
            }
            m_oScanProfileFileBlockCachesDictionary.Clear();
        }

        /// <summary>
        /// Fetch NaviEdit block time and post-process each file block
        /// </summary>
        /// <param name="navimodelDbSurvey"> the working survey </param>
        /// <returns> false if NaviEdit is not reachable </returns>
        internal bool PostProcessing(DBSurvey navimodelDbSurvey, out string sErrorString)
        {
            // Stays empty unless NaviEdit cannot be opened. A block whose NaviEdit path is missing
            // is only logged and skipped, so it keeps the start MaxValue and end MinValue and
            // never gets its scan intervals computed.
            sErrorString = string.Empty;
            foreach (var kvp in m_oScanProfileFileBlockCachesDictionary)
            {
                NaviModelBaseDB nmdb = navimodelDbSurvey.tree.db;
                var sNEBlockStartTime = nmdb.getNEBlockStartTime(kvp.Value.GetFileBlockId);
                var sNEBlockEndTime = nmdb.getNEBlockEndTime(kvp.Value.GetFileBlockId);
                var sNaviEditPath = nmdb.getNaviEditPathForBlock(kvp.Value.GetFileBlockId);
                int iTemp = -1;
                if (sNaviEditPath == null)
                {
                    ECrashLog.sLogMessage("NE path could not be found for block ID " + kvp.Value.GetFileBlockId);
                    continue;
                }
                // The text after the last '@' is taken as the NaviEdit block id; for "x@12" that
                // gives 12. If it does not parse, the id stays -1.
                string[] sSplittedStr = sNaviEditPath.Split('@');
                int iCount = sSplittedStr.Length;
                if (iCount > 0 && int.TryParse(sSplittedStr.Last(), out int _tempBlockId))
                    iTemp = _tempBlockId;
                // Times stored in the NaviModel database are preferred. NaviEdit is opened only
                // when either time string fails to parse.
                if (DateTime.TryParse(sNEBlockStartTime, out DateTime oStart) && DateTime.TryParse(sNEBlockEndTime, out DateTime oEnd))
                {
                    kvp.Value.SetBlockStartAndEndTime(oStart, oEnd);
                    kvp.Value.SetBlockId(iTemp);
                }
                else
                {
                    if (sNaviEditPath != null)
                    {

                        // The block is opened here only to read its times and its own ID, which
                        // replaces the id parsed from the path.
                        try
                        {
                            NaviEditBlock oNEBlock = NEDBAccess.openBlock(sNaviEditPath, false);
                            var start = oNEBlock.StartTime;
                            var end = oNEBlock.EndTime;
                            kvp.Value.SetBlockStartAndEndTime(start, end);
                            //Block id from NaviModelDB and NaviEdit.db4 are different. Use the one in NaviEdit
                            kvp.Value.SetBlockId(oNEBlock.ID);
                        }
                        catch (Exception o)
                        {
                            // Returning here leaves the remaining blocks without times, ids or
                            // post-processing.
                            sErrorString = "Unable to connect to NaviEdit. Please make sure to provide access to the database. " + o.Message;
                            return false;
                        }
                    }
                }
                // Runs only for blocks whose times were set by one of the two branches above.
                kvp.Value.PostProcessing(navimodelDbSurvey);
            }
            return true;
        }

        /// <summary>
        /// Returns the id of a block whose NaviEdit time range contains the selected time, checked
        /// in dictionary order. If no block contains it, a time before every start picks the
        /// earliest-starting block, and a time after every end picks the latest-ending one. A time
        /// that falls in a gap between blocks gives -1. With no blocks at all, any time other than
        /// DateTime.MaxValue returns int.MaxValue.
        /// </summary>
        internal int FindFirstBlock(DateTime m_SelectedScanTime, int m_iMasterHeadId)
        {
            DateTime oMinStart = DateTime.MaxValue;
            int iMinStartBlockId = int.MaxValue;
            DateTime oMaxEnd = DateTime.MinValue;
            int iMaxEndBlockId = int.MinValue;
            foreach (KeyValuePair<int, ScanProfileSingleFileBlockCache> kvp in m_oScanProfileFileBlockCachesDictionary)
            {
                if (kvp.Value.GetFileBlockStartTime < oMinStart)
                {
                    oMinStart = kvp.Value.GetFileBlockStartTime;
                    iMinStartBlockId = kvp.Value.GetFileBlockId;
                }
                if (kvp.Value.GetFileBlockEndTime > oMaxEnd)
                {
                    oMaxEnd = kvp.Value.GetFileBlockEndTime;
                    iMaxEndBlockId = kvp.Value.GetFileBlockId;
                }

                // Both ends are inclusive, so a time equal to a block's start or end matches that
                // block.
                if (kvp.Value.GetFileBlockStartTime <= m_SelectedScanTime && kvp.Value.GetFileBlockEndTime >= m_SelectedScanTime)
                {
                    return kvp.Value.GetFileBlockId;
                }
            }

            if (m_SelectedScanTime < oMinStart)
            {
                return iMinStartBlockId;
            }
            else if (m_SelectedScanTime > oMaxEnd)
            {
                return iMaxEndBlockId;
            }

            return -1;
        }
        #endregion
    }

    /// <summary>
    /// Holds one block's scans for a fixed number of heads, each as a list sorted by scan time in
    /// milliseconds, plus the NaviEdit block id and time range set during post-processing.
    /// </summary>
    [Serializable]
    public class ScanProfileSingleFileBlockCache
    {
        #region Fields 
        /// <summary>
        /// Fixes how many per-head lists are created. Head numbers from 0 to 3 are stored, and
        /// anything higher is rejected or read as empty.
        /// </summary>
        private const int m_iMaxHeadNumbers = 4;

        /// <summary>
        /// Stays -1 until SetBlockId is called from the outer PostProcessing.
        /// </summary>
        private int m_NEBlockID = -1;
        private DateTime m_NEStartTime = DateTime.MaxValue;
        private DateTime m_NEEndTime = DateTime.MinValue;

        //Each item in the list represents data for a specific physical head on NaviModel
        private List<SortedList<int, ScanProfileBlockCacheItem>> headCacheList;
        /// <summary>
        /// Per head, Item1 is the longest and Item2 the shortest interval between consecutive scan
        /// times. Both stay -1 until PostProcessing runs.
        /// </summary>
        private List<Tuple<int, int>> vMaxMinScanTimeMsList;


        private int m_iFileBlockId = -1;

        /// <summary>
        /// Holds the item that received the most recent point.
        /// </summary>
        private ScanProfileBlockCacheItem m_iCurrentScanTimeCacheItem;

        #endregion
        #region Constructors 
        public ScanProfileSingleFileBlockCache(int iFileBlockId)
        {
            this.m_iFileBlockId = iFileBlockId;

            headCacheList = new List<SortedList<int, ScanProfileBlockCacheItem>>();
            vMaxMinScanTimeMsList = new List<Tuple<int, int>>();
            for (int i = 0; i < m_iMaxHeadNumbers; i++)
            {
                headCacheList.Add(new SortedList<int, ScanProfileBlockCacheItem>());
                vMaxMinScanTimeMsList.Add(new Tuple<int, int>(-1, -1));
            }
        }
        #endregion
        #region Properties 
        public int GetFileBlockId => m_iFileBlockId;
        /// <summary>
        /// Heads at or above the limit report 0 scans instead of failing.
        /// </summary>
        public int GetNumberOfScansForHead(int iHeadNumberId)
        {
            if (iHeadNumberId >= m_iMaxHeadNumbers)
                return 0;
            return headCacheList[iHeadNumberId].Count;
        }

        /// <summary>
        /// Returns the cache's own sorted list, not a copy. For a head at or above the limit, it
        /// returns a new empty list and the out tuple is (-1, -1).
        /// </summary>
        public SortedList<int, ScanProfileBlockCacheItem> GetScansForHead(int iHeadNumberId, out Tuple<int, int> dMaxMinScanDurationMs)
        {
            dMaxMinScanDurationMs = new Tuple<int, int>(-1, -1);
            if (iHeadNumberId >= m_iMaxHeadNumbers)
                return new SortedList<int, ScanProfileBlockCacheItem>();
            dMaxMinScanDurationMs = vMaxMinScanTimeMsList[iHeadNumberId];
            return headCacheList[iHeadNumberId];
        }

        /// <summary>
        /// Can be different from MultibeamScans.StartDateTime! 
        /// </summary>
        public DateTime GetFileBlockStartTime => m_NEStartTime;
        /// <summary>
        /// Can be different from MultibeamScans.StartDateTime! 
        /// </summary>
        public DateTime GetFileBlockEndTime => m_NEEndTime;

        public int GetFileNEBlockId => m_NEBlockID;


        /// <summary>
        /// Groups a point into its head's list by scan time, truncated to int milliseconds. A later
        /// point with the same head and scan time joins the existing item, whatever its scan
        /// number.
        /// </summary>
        public void ProcessBlockDataPoint(Tuple<DatabaseRecord, fullData, rawPointInfo> point, DtmMap map)
        {

            int iHeadNumber = point.Item2.headNumber;
            // Head -1 or a head beyond the list count is logged and the point is dropped.
            if (headCacheList.Count <= iHeadNumber || iHeadNumber == -1)
            {
                ECrashLog.sLogMessage("Somethings wrong scan cache head index " + iHeadNumber + " is less than headCacheList with count " + headCacheList.Count);
                return;
            }

            // The scan number and head stored in a new item come from the first point seen at that
            // scan time.
            if (!headCacheList[iHeadNumber].TryGetValue((int)point.Item3.scanTime_ms, out ScanProfileBlockCacheItem scanTimeCacheItem))
            {
                scanTimeCacheItem = new ScanProfileBlockCacheItem((int)point.Item3.scanTime_ms, point.Item2.scanNumber, point.Item2.headNumber);
                headCacheList[iHeadNumber].Add((int)point.Item3.scanTime_ms, scanTimeCacheItem);
            }
            m_iCurrentScanTimeCacheItem = scanTimeCacheItem;
            m_iCurrentScanTimeCacheItem.ProcessScanBeam(point, map);
        }
        #endregion

        #region Methods 

        /// <summary>
        /// Only the scan lists are emptied; NaviEdit times, ids and the interval tuples keep their
        /// values.
        /// </summary>
        internal void Clear()
        {
            for (int i = 0; i < m_iMaxHeadNumbers; i++)
            {
                headCacheList[i].Clear();
            }
        }
        #region Public methods
        /// <summary>
        /// Is different from the individual timestamps!
        /// </summary>
        internal void SetBlockStartAndEndTime(DateTime startDateTime, DateTime endDateTime)
        {
            this.m_NEStartTime = startDateTime;
            this.m_NEEndTime = endDateTime;
        }

        /// <summary>
        /// The survey argument is not read; the intervals come only from the cached scan-time keys.
        /// </summary>
        internal void PostProcessing(DBSurvey m_oSurveyRef)
        {
            int iHeadNumberId = 0;
            foreach (var headCachelist in headCacheList)
            {
                // Scan durations are the differences between consecutive sorted scan times. For
                // example, keys 100, 150, 220 and 300 give the differences 50, 70 and 80 checked
                // here, so the result is max 80, min 50.
                int iTotalNumberOfScansForHead = headCachelist.Count - 1;
                // With fewer than two scans the loop below does not run, so that head gets
                // (int.MinValue, int.MaxValue) instead of (-1, -1).
                int dHighestScanTime = int.MinValue;
                int dLowestScanTime = int.MaxValue;
                for (int i = 1; i <= iTotalNumberOfScansForHead; i++)
                {
                    int dScanTime = headCachelist.Keys[i] - headCachelist.Keys[i - 1];
                    dHighestScanTime = Math.Max(dHighestScanTime, dScanTime);
                    dLowestScanTime = Math.Min(dLowestScanTime, dScanTime);
                }
                vMaxMinScanTimeMsList[iHeadNumberId] = new Tuple<int, int>(dHighestScanTime, dLowestScanTime);
                iHeadNumberId++;
            }
        }

        public int MaxNumberOfHeads => m_iMaxHeadNumbers;

        public void SetBlockId(int iNeBlockId)
        {
            this.m_NEBlockID = iNeBlockId;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Stands for one scan of one head: its relative time, scan number, the DTM tiles its points
    /// lie in, and a plane and bounding box computed lazily from those points.
    /// </summary>
    [Serializable]
    public class ScanProfileBlockCacheItem
    {
        private DtmMap m_vCurrentMap;
        private EPlane m_oScanPlane;
        private EBoundingBox m_oScanBoundingBox;
        private int m_iScanTime = -1;
        private int m_iScanNumber = -1;
        private int m_iHeadNumber = -1;
        private List<DtmMap> m_vMapList = new List<DtmMap>();
        public ScanProfileBlockCacheItem(int iScanTime, int iScanNumber, int iHeadNumber)
        {
            m_iScanTime = iScanTime;
            m_iScanNumber = iScanNumber;
            m_iHeadNumber = iHeadNumber;
        }

        /// <summary>
        /// Returns null until GetPointsInScan has built the bounding box through RecalcScanPlane.
        /// </summary>
        public EVector3D GetScanCenterPosition()
        {
            if (m_oScanBoundingBox == null)
                return null;
            else
                return m_oScanBoundingBox.Center;
        }

        public EPlane GetScanPlane()
        {
            return m_oScanPlane;
        }
        /// <summary>
        /// Only needed to calc some kind of positioning of the ship in the central position of the pipes 
        /// </summary>
        /// <param name="vPointsInMapList"></param>
        /// <param name="bUseAllData">Also use the rejected points</param>
        private void RecalcScanPlane(List<Tuple<DatabaseRecord, fullData, rawPointInfo>> vPointsInMapList, bool bUseAllData = true)
        {
            // Fills both the point list for plane fitting and a bounding box of the same points
            // with their real depths.
            EBoundingBox oTmpBoundingbox = new EBoundingBox();
            List<EVector3D> points_for_plane_fitting = new List<EVector3D>();
            int iCount = 0;
            foreach (Tuple<DatabaseRecord, fullData, rawPointInfo> item in vPointsInMapList)
            {
                if (bUseAllData || !item.Item1.IsRejected)
                {
                    // The fitting points get depths of alternately +9999999 and -9999999, counted
                    // over the points actually used. This pulls the least-squares plane close to
                    // vertical, so it follows the beams' east/north line instead of the seabed.
                    double depth = 9999999.0;
                    if (iCount % 2 == 0)
                        depth *= -1;
                    var point = new EVector3D(item.Item1.E_cm, item.Item1.N_cm, depth);
                    points_for_plane_fitting.Add(point);

                    //For Bounding Box
                    oTmpBoundingbox.Add(point.x, point.y, item.Item1.depth_cm);
                    iCount++;
                }
            }

            // If the fit gives a null plane, the scan plane stays null. GetPointsInScan will then
            // try the fit again on every call.
            EPlane oPlane = new EPlane(points_for_plane_fitting, EPlane.FitMethod.LeastSquareSVD);
            m_oScanBoundingBox = oTmpBoundingbox;
            var oCenterPoint = m_oScanBoundingBox.Center;
            if (oPlane.IsNull)
                oPlane = null;
            else
            {
                // Moves the plane's reference point to the bounding-box centre projected onto the
                // plane, so the plane is anchored at the middle of the scan.
                var projectedPointOnPlane = oPlane.OrtogonalProjectionOntoPlane(oCenterPoint);
                oPlane.m_P.set(projectedPointOnPlane);
            }
            m_oScanPlane = oPlane;
        }

        public int ScanTime => m_iScanTime;
        public int ScanNumber => m_iScanNumber;
        public int HeadNumber => m_iHeadNumber;

        public List<DtmMap> GetMapList()
        {
            return m_vMapList;
        }

        /// <summary>
        /// Treats the scan time as milliseconds after the reference; a scan time of 1500 gives the
        /// reference plus 1.5 seconds.
        /// </summary>
        public DateTime GetAbsoluteDateTime(DateTime referenceDateTime)
        {
            return referenceDateTime.AddMilliseconds(m_iScanTime);
        }

        #region Public methods
        /// <summary>
        /// Only the map is used, to record each distinct tile once. Keeping the current map skips
        /// the list search while consecutive beams stay in the same tile.
        /// </summary>
        internal void ProcessScanBeam(Tuple<DatabaseRecord, fullData, rawPointInfo> point, DtmMap map)
        {
            if (m_vCurrentMap == null)
            {
                m_vCurrentMap = map;
                m_vMapList.Add(m_vCurrentMap);
            }

            // CompareTo returns 0 only when all three map entries match, so the list holds maps
            // that differ in at least one entry.
            if (m_vCurrentMap.CompareTo(map) != 0)
            {
                bool bMapExist = false;
                foreach (DtmMap oDtmMap in m_vMapList)
                {
                    if (oDtmMap.CompareTo(map) == 0)
                    {
                        m_vCurrentMap = oDtmMap;
                        bMapExist = true;
                        break;
                    }
                }

                if (!bMapExist)
                {
                    m_vCurrentMap = map;
                    m_vMapList.Add(m_vCurrentMap);
                }
            }
        }

        /// <summary>
        /// Re-reads every point in the recorded tiles and keeps those that match this scan. A match
        /// needs the file block id, the head, the scan time in milliseconds and the scan number.
        /// </summary>
        public List<Tuple<DatabaseRecord, fullData, rawPointInfo>> GetPointsInScan(NaviModelBaseDB nmdb, int iFileBlockID, int iHeadId)
        {
            List<Tuple<DatabaseRecord, fullData, rawPointInfo>> neededPointsInScan = new List<Tuple<DatabaseRecord, fullData, rawPointInfo>>();
            foreach (DtmMap oMap in m_vMapList)
            {
                foreach (DatabaseRecord point in nmdb.iteratePointsInTile(oMap.m_vMap[0], oMap.m_vMap[1]))
                {

                    rawPointExporter.CreateFullData(point, nmdb, out fullData rawFulldata);
                    rawPointInfo rawpointinfo = nmdb.getRawPointInfo(point);
                    var dbRecord = new Tuple<DatabaseRecord, fullData, rawPointInfo>(point, rawFulldata, rawpointinfo);
                    // Points without full data are skipped before any of their fields are
                    // compared.
                    if (dbRecord.Item2 == null || dbRecord.Item2 == null || dbRecord.Item2.fileid != iFileBlockID || iHeadId != dbRecord.Item2.headNumber || m_iScanTime != (long)dbRecord.Item3.scanTime_ms || m_iScanNumber != dbRecord.Item2.scanNumber)
                    {
                        continue;
                    }
                    else
                    {
                        neededPointsInScan.Add(dbRecord);
                    }
                }
            }

            // Sorting by beam index puts the scan's points in beam order across the swath.
            neededPointsInScan.Sort((x, y) => x.Item1.beamIndex.CompareTo(y.Item1.beamIndex));

            // Only the first call with a fitted plane stores it; later calls return points without
            // changing the plane. Rejected points are left out of the fit.
            if (m_oScanPlane == null)
            {
                RecalcScanPlane(neededPointsInScan, false);
            }
            
            return neededPointsInScan;
        }
        #endregion
    }
    /// <summary>
    /// Identifies a DTM tile by three integers. GetPointsInScan passes only the first two to the
    /// tile iterator.
    /// </summary>
    [Serializable]
    public class DtmMap : IComparable<DtmMap>
    {
        public int[] m_vMap;
        public DtmMap(int[] map)
        {
            // Copies only the first three entries, so the caller's array must have at least three,
            // and later changes to it do not reach this map.
            m_vMap = new int[] { map[0], map[1],map[2]};
        }

        /// <summary>
        /// Orders by entry 0, then entry 1, then entry 2. For {1,2,3} against {1,5,0}, entry 0
        /// ties, so the result is 2.CompareTo(5), which is negative.
        /// </summary>
        public int CompareTo(DtmMap other)
        {
            if (this.m_vMap[0] == other.m_vMap[0] && this.m_vMap[1] == other.m_vMap[1])
            {
                return this.m_vMap[2].CompareTo(other.m_vMap[2]);
            }
            else if(this.m_vMap[0] != other.m_vMap[0])
            {
                return this.m_vMap[0].CompareTo(other.m_vMap[0]);
            }
            else
            {
                return this.m_vMap[1].CompareTo(other.m_vMap[1]);
            }
        }
    }
}
