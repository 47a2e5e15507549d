/*
 * Builds and holds a per-survey cache of scan profiles. A background command walks the survey's
 * tile maps and reads every database point. It feeds each point to a statistics module and groups
 * the valid points into per-file blocks, ordered by source id and then by scan time. After block
 * post-processing it builds, for every file block, a position track in metres plus one index entry
 * per master-head scan, each paired with the closest slave-head scan in time. A caller-owned flat
 * list is regenerated from these block lists as clones and sorted by time, distance or KP. A
 * polyline rebuilt in that sorted order serves nearest-scan lookup, and the selection helpers mark
 * scans every N scans or every delta of time, KP or distance. The lookups and reindexing only have
 * data after Initialize's background work finishes or after LoadFromPersistedCache succeeds, which
 * reads the three block structures from files sharing one prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaviModel;
using static NaviModel.RawPointEater;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using Alvetro.Common.BasicStructure;
using System.Threading.Tasks;
using System.IO.Compression;
using CaltaTec;
using System.Globalization;
using System.Text;
using Alvetro.Common.ESerializer;
using NaviModel.Runline;

namespace NaviModel.Profiles
{    
    public class ScanProfileCache
    {
        /// <summary>
        /// Shared by every label below; it always formats with the invariant culture and keeps
        /// milliseconds, so labels of scans only a few milliseconds apart still differ.
        /// </summary>
        public static string TimeFormatString = "yyyy/MM/dd HH:mm:ss.fff";

        /// <summary>
        /// One entry per master-head scan, tying a file block, the scan indices of the master and
        /// paired slave heads, their flip flags, and time, KP and distance values together. It is
        /// serializable because the per-block lists of these entries are written to disk with
        /// BinaryFormatter.
        /// </summary>
        [global::System.Serializable]
        public class CacheIndexType : ICloneable
        {
            /// <summary>
            /// Renumbered 1, 2, 3… in the current list order by GetCacheIndexListEveryNthScan, so
            /// the number follows whichever sort was last applied rather than staying fixed to the
            /// scan.
            /// </summary>
            public uint iScanNumber;

            /// <summary>
            /// Always set together with bSelected by the selection helpers; when true, every label
            /// gets the " &lt;-" tag appended.
            /// </summary>
            public bool bPreSelected;

            public bool bSelected;

            /// <summary>
            /// File block id, used as the key into m_vPositionTrackBlockList,
            /// m_vCacheIndexBlockList and the block cache.
            /// </summary>
            public int iBlockId;

            /// <summary>
            /// Copied from the block cache's GetFileNEBlockId; in this class it only appears in the
            /// labels, padded to four digits.
            /// </summary>
            public int iNeBlockId;

            /// <summary>
            /// Position of the master scan in the block's time-keyed master scan list, read back
            /// with ElementAt by the second GetFullScan.
            /// </summary>
            public int iScanIndexForMasterInBlock;

            /// <summary>
            /// Index of this scan's centre position in its block's position track; at build time it
            /// equals the entry's own position in the block's index list.
            /// </summary>
            public int iPositionIndexInTrack;

            /// <summary>
            /// Block start time plus the master scan's relative time in milliseconds.
            /// </summary>
            public DateTime AbsTime;

            /// <summary>
            /// Milliseconds since the start of the earliest file block; as an int it spans about
            /// 24.8 days of survey time.
            /// </summary>
            public int iTimeMs;

            /// <summary>
            /// NaN when first generated; only the runline overload of RegenerateGlobalIndexList
            /// fills in a KP value.
            /// </summary>
            public double dKPAlongTrack;

            /// <summary>
            /// Running sum of distances between consecutive track positions, in metres because
            /// tracks are stored in metres.
            /// </summary>
            public double dDistAlongTrack;

            /// <summary>
            /// Taken from GetFullScan's flip list for the master slot; the second GetFullScan hands
            /// it back unchanged.
            /// </summary>
            public bool bFlipMaster;

            /// <summary>
            /// -1 when no slave scan fell within the sync tolerance; GetFullScan then returns an
            /// empty point list for that slot.
            /// </summary>
            public int iScanIndexForSlaveInBlock;

            public bool bFlipSlave;

            protected const string sSelectedTag = " <-";

            /// <summary>
            /// Example: scan 42 in NE block 7 gives "Scan: 00042 Time: … Block: 0007", plus "
            /// &lt;-" when pre-selected.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("Scan: " + iScanNumber.ToString("00000") + " Time: " + AbsTime.ToString(TimeFormatString, CultureInfo.InvariantCulture) + " Block: " + iNeBlockId.ToString("D4"));

                if (bPreSelected) 
                {
                    sb.Append(sSelectedTag);
                }

                return sb.ToString();
            }

            public string Label
            {
                get 
                {
                    return this.ToString();
                }
            }

            /// <summary>
            /// Same text as ToString without the scan number, so it does not change when
            /// renumbering reorders the list.
            /// </summary>
            public string LabelTime
            {
                get
                {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("Time: " + AbsTime.ToString(TimeFormatString, CultureInfo.InvariantCulture) + " Block: " + iNeBlockId.ToString("D4"));

                    if (bPreSelected)
                    {
                        sb.Append(sSelectedTag);
                    }

                    return sb.ToString();
                }
            }

            /// <summary>
            /// Prefixes the KP formatted by EUtil with five decimals; a NaN KP falls through to a
            /// fixed "KP " text so the label layout stays the same.
            /// </summary>
            public string LabelKp
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    
                    if (!Double.IsNaN(dKPAlongTrack))
                    {
                        sb.Append(EUtil.FormatWithKPUnit(dKPAlongTrack, 5, true) + " ");
                    }
                    else
                    {
                        // Formatting NaN ignores the "F5" pattern and yields the current culture's
                        // NaN symbol.
                        sb.Append("KP " + Double.NaN.ToString("F5") + " ");
                    }

                    sb.Append("Time: " + AbsTime.ToString(TimeFormatString, CultureInfo.InvariantCulture) + " Block: " + iNeBlockId.ToString("D4"));

                    if (bPreSelected)
                    {
                        sb.Append(sSelectedTag);
                    }

                    return sb.ToString();
                }
            }

            /// <summary>
            /// KP text and selection tag only, without time or block.
            /// </summary>
            public string LabelKpOnly
            {
                get
                {
                    StringBuilder sb = new StringBuilder();

                    if (!Double.IsNaN(dKPAlongTrack))
                    {
                        sb.Append(EUtil.FormatWithKPUnit(dKPAlongTrack, 5, true) + " ");
                    }
                    else
                    {
                        sb.Append("KP " + Double.NaN.ToString("F5") + " ");
                    }

                    if (bPreSelected)
                    {
                        sb.Append(sSelectedTag);
                    }

                    return sb.ToString();
                }
            }

            /// <summary>
            /// "000000.00" pads to six integer digits, so 123.4 m prints as "000123.40", using the
            /// current culture's decimal separator.
            /// </summary>
            public string LabelDist
            {
                get
                {
                    StringBuilder sb = new StringBuilder();

                    if (!Double.IsNaN(dDistAlongTrack))
                    {
                        sb.Append("Dist: " + dDistAlongTrack.ToString("000000.00") + " ");
                    }
                    else
                    {
                        // As with KP, NaN prints as the culture's NaN symbol rather than a padded
                        // number.
                        sb.Append("Dist: " + Double.NaN.ToString("000000.00") + " ");
                    }

                    sb.Append("Time: " + AbsTime.ToString(TimeFormatString, CultureInfo.InvariantCulture) + " Block: " + iNeBlockId.ToString("D4"));

                    if (bPreSelected)
                    {
                        sb.Append(sSelectedTag);
                    }

                    return sb.ToString();
                }
            }

            public bool Selected 
            {
                get
                {
                    return this.bSelected;
                }
                set
                {
                    this.bSelected = value;
                }
                
            }

            public bool PreSelected
            {
                get
                {
                    return this.bPreSelected;
                }
                set
                {
                    this.bPreSelected = value;
                }
            }

            /// <summary>
            /// Field-by-field copy. The regeneration methods rely on it so the caller's flat list
            /// never shares objects with the block lists, and selection flags set on the flat list
            /// do not leak back.
            /// </summary>
            public object Clone()
            {
                CacheIndexType newIndex = new CacheIndexType();

                newIndex.iScanNumber = iScanNumber;
                newIndex.bPreSelected = bPreSelected;
                newIndex.bSelected = bSelected;
                newIndex.iBlockId = iBlockId;
                newIndex.iNeBlockId = iNeBlockId;
                newIndex.iScanIndexForMasterInBlock = iScanIndexForMasterInBlock;
                newIndex.iPositionIndexInTrack = iPositionIndexInTrack;
                newIndex.iTimeMs = iTimeMs;
                // Rebuilt from Ticks, so the copy keeps the instant while its DateTimeKind is
                // Unspecified.
                newIndex.AbsTime = new DateTime(AbsTime.Ticks);
                newIndex.dKPAlongTrack = dKPAlongTrack;
                newIndex.dDistAlongTrack = dDistAlongTrack;
                newIndex.bFlipMaster = bFlipMaster;
                newIndex.iScanIndexForSlaveInBlock = iScanIndexForSlaveInBlock;
                newIndex.bFlipSlave = bFlipSlave;

                return newIndex;
            }
        }

        /// <summary>
        /// Rebuilt from the caller's sorted list on every reindex, so point i normally corresponds
        /// to list entry i; GetCacheIndxListIndexClosestTo relies on that.
        /// </summary>
        private CaltaTec.EPolyline3D m_vCacheIndexPolyLine = new CaltaTec.EPolyline3D();

        /// <summary>
        /// Keyed by file block id; each list holds one centre position per master scan, in metres,
        /// in master-scan time order.
        /// </summary>
        private SortedList<int, List<EVector3D>> m_vPositionTrackBlockList = new SortedList<int, List<EVector3D>>();

        /// <summary>
        /// Per-block index entries in the same order as the position track. The flat lists handed
        /// to callers are always regenerated from these as clones.
        /// </summary>
        private SortedList<int, List<CacheIndexType>> m_vCacheIndexBlockList = new SortedList<int, List<CacheIndexType>>();

        /// <summary>
        /// Records the order the flat list was last put in; a ReIndex call asking for the same
        /// order without forceUpdate only applies bSelectAll and returns.
        /// </summary>
        private IndexSortType m_vCacheIndexBlockListCurrentSortMethod = IndexSortType.Time;

        public enum IndexSortType
        {
            Distance,
            Time,
            Kp,
        }
        
        /// <summary>
        /// Replaces the caller's list with fresh clones, keeping the KP values the entries already
        /// carry, then sorts ascending by KP. Because Double.CompareTo ranks NaN below every
        /// number, entries without a KP sort first.
        /// </summary>
        public void ReIndexByKp(ref List<CacheIndexType> vIndexCacheList, EDigitizedLine digiLine, bool forceUpdate = false, bool bSelectAll = false)
        {
            // Skipping here keeps the existing list object and its sort; only the select-all flag
            // is applied.
            if( forceUpdate == false 
                && this.m_vCacheIndexBlockListCurrentSortMethod == IndexSortType.Kp)
            {
                SelectAll(vIndexCacheList, bSelectAll);
                return; //No need: Already sorted by the method we want & not forced.
            }
            // Assigns a new list object through ref, so the caller's variable points to it and any
            // other holder of the old list keeps the old contents.
            vIndexCacheList = RegenerateGlobalIndexList(digiLine);

            lock (vIndexCacheList)
            {
                // List.Sort is not stable, so entries with equal KP may swap relative order
                // between calls.
                vIndexCacheList.Sort((CacheIndexType a, CacheIndexType b) => a.dKPAlongTrack.CompareTo(b.dKPAlongTrack));
            }

            m_vCacheIndexBlockListCurrentSortMethod = IndexSortType.Kp;

            // Rebuilt after sorting so polyline point indices follow the new list order.
            UpdatePolyline3DFromSortedCacheIndexList(vIndexCacheList, this.m_vPositionTrackBlockList);
            SelectAll(vIndexCacheList, bSelectAll);
        }

        /// <summary>
        /// The runline overload recomputes KP and distance for every entry before sorting by KP, so
        /// it gives real KP order even when the stored values are NaN.
        /// </summary>
        public void ReIndexByKp(ref List<CacheIndexType> vIndexCacheList, NMRunline runLine, bool forceUpdate = false, bool bSelectAll = false)
        {
            if (forceUpdate == false
                && this.m_vCacheIndexBlockListCurrentSortMethod == IndexSortType.Kp)
            {
                SelectAll(vIndexCacheList, bSelectAll);
                return; //No need: Already sorted by the method we want & not forced.
            }
            vIndexCacheList = RegenerateGlobalIndexList(runLine);

            lock (vIndexCacheList)
            {
                vIndexCacheList.Sort((CacheIndexType a, CacheIndexType b) => a.dKPAlongTrack.CompareTo(b.dKPAlongTrack));
            }

            m_vCacheIndexBlockListCurrentSortMethod = IndexSortType.Kp;

            UpdatePolyline3DFromSortedCacheIndexList(vIndexCacheList, this.m_vPositionTrackBlockList);
            SelectAll(vIndexCacheList, bSelectAll);
        }

        /// <summary>
        /// Clones every entry in block-id order with selection flags cleared.
        /// </summary>
        private List<CacheIndexType> RegenerateGlobalIndexList(ETouchTree m_ETouchTreeEDigitizedLine)
        {
            List<CacheIndexType> vGlobalCacheIndexList = new List<CacheIndexType>();

            foreach (KeyValuePair<int,List<CacheIndexType>> cacheIndexList in m_vCacheIndexBlockList)
            {
                List<CacheIndexType> vLocalIndexList = cacheIndexList.Value;

                List<EVector3D> vLocalPositionTrackList;
                // Both block lists receive the same keys when generated, so the lookup finds a
                // track for each index block; the result is indexed without a check.
                m_vPositionTrackBlockList.TryGetValue(cacheIndexList.Key, out vLocalPositionTrackList);

                foreach (CacheIndexType localIdx in vLocalIndexList)
                {
                    CacheIndexType cacheIdx = (CacheIndexType)localIdx.Clone();

                    EVector3D posTrack = vLocalPositionTrackList[cacheIdx.iPositionIndexInTrack];

                    cacheIdx.bSelected = false;
                    cacheIdx.bPreSelected = false;
                    vGlobalCacheIndexList.Add(cacheIdx);
                }
            }

            return vGlobalCacheIndexList;
        }

        /// <summary>
        /// In-place variant: it clears and refills the caller's own list object under its lock, so
        /// every holder of that reference sees the new contents. Time and distance reindexing use
        /// it.
        /// </summary>
        private void RegenerateGlobalIndexList(ref List<CacheIndexType> vIndexCacheList)
        {
            lock (vIndexCacheList)
            {
                vIndexCacheList.Clear();

                foreach (KeyValuePair<int, List<CacheIndexType>> indexBlockList in m_vCacheIndexBlockList)
                {
                    foreach (CacheIndexType idx in indexBlockList.Value)
                    {
                        CacheIndexType cacheIdx = (CacheIndexType)idx.Clone();

                        cacheIdx.bSelected = false;
                        cacheIdx.bPreSelected = false;
                        vIndexCacheList.Add(cacheIdx);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes KP from the runline and a running distance in block-id order. Example:
        /// positions (0,0,0), (3,4,0), (3,4,12) get distances 0, 5 and 17. The first entry measures
        /// against itself, so it always starts at 0.
        /// </summary>
        private List<CacheIndexType> RegenerateGlobalIndexList(NMRunline runline)
        {
            List<CacheIndexType> vGlobalCacheIndexList = new List<CacheIndexType>();

            EVector3D lastPos = new EVector3D();
            bool is_first = true;
            double dDistAlongTrack = 0;

            // Iteration follows SortedList key order, meaning ascending block id, and distance
            // carries on from one block into the next.
            foreach (KeyValuePair<int, List<CacheIndexType>> cacheIndexList in m_vCacheIndexBlockList)
            {
                List<CacheIndexType> vLocalIndexList = cacheIndexList.Value;

                List<EVector3D> vLocalPositionTrackList;
                m_vPositionTrackBlockList.TryGetValue(cacheIndexList.Key, out vLocalPositionTrackList);

                foreach (CacheIndexType localIdx in vLocalIndexList)
                {
                    CacheIndexType cacheIdx = (CacheIndexType)localIdx.Clone();

                    EVector3D posTrack = vLocalPositionTrackList[cacheIdx.iPositionIndexInTrack];

                    if (is_first)
                    {
                        lastPos.set(posTrack);
                        is_first = false;
                    }

                    dDistAlongTrack += posTrack.Distance(lastPos);

                    // KP comes only from the runline's projection of the track position, which is
                    // in metres.
                    cacheIdx.dKPAlongTrack = runline.PositionToKp(posTrack);
                    cacheIdx.dDistAlongTrack = dDistAlongTrack;

                    cacheIdx.bSelected = false;
                    cacheIdx.bPreSelected = false;
                    vGlobalCacheIndexList.Add(cacheIdx);

                    // Advanced after each entry so every step measures from the previous scan,
                    // whatever block it was in.
                    lastPos.set(posTrack);
                }
            }

            return vGlobalCacheIndexList;
        }

        /// <summary>
        /// Clones every entry with selection flags cleared; the KP and distance values stay as they
        /// were stored.
        /// </summary>
        private List<CacheIndexType> RegenerateGlobalIndexList(EDigitizedLine digiline)
        {
            List<CacheIndexType> vGlobalCacheIndexList = new List<CacheIndexType>();

            foreach (KeyValuePair<int, List<CacheIndexType>> cacheIndexList in m_vCacheIndexBlockList)
            {
                List<CacheIndexType> vLocalIndexList = cacheIndexList.Value;

                List<EVector3D> vLocalPositionTrackList;
                m_vPositionTrackBlockList.TryGetValue(cacheIndexList.Key, out vLocalPositionTrackList);

                foreach (CacheIndexType localIdx in vLocalIndexList)
                {
                    CacheIndexType cacheIdx = (CacheIndexType) localIdx.Clone();

                    EVector3D posTrack = vLocalPositionTrackList[cacheIdx.iPositionIndexInTrack];

                    cacheIdx.bSelected = false;
                    cacheIdx.bPreSelected = false;
                    vGlobalCacheIndexList.Add(cacheIdx);
                }
            }

            return vGlobalCacheIndexList;
        }

        /// <summary>
        /// Marks every entry of a re-indexed list as selected when the caller asks for all scans.
        /// </summary>
        private static void SelectAll(List<CacheIndexType> vIndexCacheList, bool bSelectAll)
        {
            // A false flag leaves existing selection flags as they are rather than clearing them.
            if (!bSelectAll) return;
            lock (vIndexCacheList)
            {
                foreach (CacheIndexType idx in vIndexCacheList) idx.bSelected = true;
            }
        }

        /// <summary>
        /// Refills the caller's list in place from the block lists and sorts by iTimeMs, so scans
        /// from all blocks interleave on one survey-wide time axis.
        /// </summary>
        public void ReIndexByTime(ref List<CacheIndexType> vIndexCacheList, bool forceUpdate = false, bool bSelectAll = false)
        {
            if( forceUpdate == false 
                && this.m_vCacheIndexBlockListCurrentSortMethod == IndexSortType.Time)
            {
                SelectAll(vIndexCacheList, bSelectAll);
                return; //No need: Already sorted by the method we want & not forced.
            }
            // Because the refill is in place, the list object passed to Initialize is the one that
            // receives the entries after construction.
            RegenerateGlobalIndexList(ref vIndexCacheList);

            lock (vIndexCacheList)
            {
                // Sorting by milliseconds since the earliest block start orders scans from
                // different files correctly even when their blocks overlap in time.
                vIndexCacheList.Sort((CacheIndexType a, CacheIndexType b) => a.iTimeMs.CompareTo(b.iTimeMs));
            }

            m_vCacheIndexBlockListCurrentSortMethod = IndexSortType.Time;

            // Polyline order now matches time order, so nearest-point lookups return time-sorted
            // indices.
            UpdatePolyline3DFromSortedCacheIndexList(vIndexCacheList, this.m_vPositionTrackBlockList);
            SelectAll(vIndexCacheList, bSelectAll);
        }

        /// <summary>
        /// Concatenates every block's full track in block-id order, regardless of any sorted list,
        /// and replaces the polyline with it.
        /// </summary>
        private void UpdatePolyline3DFromSortedCacheIndexList()
        {
            List<EVector3D> vList = new List<EVector3D>();

            foreach (KeyValuePair<int, List<CacheIndexType>> cacheIndexList in m_vCacheIndexBlockList)
            {
                List<EVector3D> vLocalPositionTrackList;
                if (m_vPositionTrackBlockList.TryGetValue(cacheIndexList.Key, out vLocalPositionTrackList))
                {
                    if (vLocalPositionTrackList.Count > 0)
                    {
                        vList.AddRange(vLocalPositionTrackList);
                    }
                }
            }
            // A new polyline object replaces the old one rather than mutating it, so a reference
            // obtained earlier from GetCacheIndexListSelectPolyline keeps its old points.
            CaltaTec.EPolyline3D newLine = new CaltaTec.EPolyline3D(vList, 1.0);

            this.m_vCacheIndexPolyLine = newLine;
        }

        /// <summary>
        /// Walks the sorted list and takes each entry's track position. An entry whose block has no
        /// track adds no point, so from that entry on polyline indices no longer match list
        /// indices.
        /// </summary>
        private void UpdatePolyline3DFromSortedCacheIndexList(List<CacheIndexType> vIndexCacheList, SortedList<int, List<EVector3D>> vPositionTrackBlockList)
        {
            List<EVector3D> vList = new List<EVector3D>();

            foreach (CacheIndexType idxCache in vIndexCacheList)
            {
                int iBlockId = idxCache.iBlockId;
                int iIndeInTrack = idxCache.iPositionIndexInTrack;

                List<EVector3D> vLocalPositionTrackList;
                if (vPositionTrackBlockList.TryGetValue(iBlockId, out vLocalPositionTrackList))
                {
                    // A copy, so the polyline does not share vector objects with the stored track.
                    EVector3D eDisPos = new EVector3D(vLocalPositionTrackList[iIndeInTrack]);
                    vList.Add(eDisPos);
                }
            }
            CaltaTec.EPolyline3D newLine = new CaltaTec.EPolyline3D(vList, 1.0);

            this.m_vCacheIndexPolyLine = newLine;
        }

        /// <summary>
        /// Sorts by the dDistAlongTrack stored at generation, which accumulates in block start-time
        /// order, so this order normally matches time order across blocks.
        /// </summary>
        public void ReIndexByDistance(ref List<CacheIndexType> vIndexCacheList, bool forceUpdate = false, bool bSelectAll = false)
        {
            if (forceUpdate == false
                && this.m_vCacheIndexBlockListCurrentSortMethod == IndexSortType.Distance)
            {
                SelectAll(vIndexCacheList, bSelectAll);
                return; //No need: Already sorted by the method we want & not forced.
            }
            RegenerateGlobalIndexList(ref vIndexCacheList);

            lock (vIndexCacheList)
            {
                vIndexCacheList.Sort((CacheIndexType a, CacheIndexType b) => a.dDistAlongTrack.CompareTo(b.dDistAlongTrack));
            }

            m_vCacheIndexBlockListCurrentSortMethod = IndexSortType.Distance;

            UpdatePolyline3DFromSortedCacheIndexList(vIndexCacheList, this.m_vPositionTrackBlockList);
            SelectAll(vIndexCacheList, bSelectAll);
        }

        /// <summary>
        /// Never returns null: with no polyline it returns a new empty one, otherwise the live
        /// instance that the next reindex replaces.
        /// </summary>
        public EPolyline3D GetCacheIndexListSelectPolyline()
        {
            if (this.m_vCacheIndexPolyLine == null)
            {
                return new EPolyline3D();
            }

            return this.m_vCacheIndexPolyLine;
        }

        /// <summary>
        /// Returns the index of the polyline point nearest the given position, which matches an
        /// index into the caller's last-sorted list; -1 when there is no polyline or it has no
        /// points.
        /// </summary>
        public int GetCacheIndxListIndexClosestTo(EVector3D PositionInCm)
        {
            if (m_vCacheIndexPolyLine == null)
            {
                return -1;
            }
            if (m_vCacheIndexPolyLine.m_vPoints.Count <= 0)
            {
                return -1;
            }
            int iPointIndex = m_vCacheIndexPolyLine.m_TouchTree.FindNearestPoint(PositionInCm);
            return iPointIndex;
        }

        /// <summary>
        /// Dispatches on alignment: Scan selects every Nth scan and Time every N milliseconds. Any
        /// other alignment leaves all flags unchanged.
        /// </summary>
        public void GetCacheIndxListSelect(
                ref List<CacheIndexType> vIndexCacheList,
                int everyDeltaScanSelected,
                ScanProfile.ScanAlignmentTypes scanAlignment,
                ScanProfile.ScanRangeTypes scanRange,
                long iRangeBegin,
                long iRangeEnd
            )
        {
            if (scanAlignment == ScanProfile.ScanAlignmentTypes.Scan)
            {
                GetCacheIndexListEveryNthScan(ref vIndexCacheList, everyDeltaScanSelected, scanRange, iRangeBegin, iRangeEnd);
            }

            if (scanAlignment == ScanProfile.ScanAlignmentTypes.Time)
            {
                GetCacheIndexListEveryDeltaTimeScan(ref vIndexCacheList, everyDeltaScanSelected, scanRange, iRangeBegin, iRangeEnd);
            }
        }

        /// <summary>
        /// Numbers the entries 1..n in current order and then lets SelectorFilter choose on those
        /// numbers. A user-defined range is therefore given in the same 1-based scan numbers,
        /// counted in the active sort.
        /// </summary>
        private void GetCacheIndexListEveryNthScan(
            ref List<CacheIndexType> vIndexCacheList, 
            int everyNthScanselected, 
            ScanProfile.ScanRangeTypes scanRange,
            long iRangeBegin,
            long iRangeEnd)
        {
            lock(vIndexCacheList)
            {
                uint iCount = 0;
                foreach (CacheIndexType idxCache in vIndexCacheList)
                {
                    // Pre-increment makes the first entry 1, not 0.
                    idxCache.iScanNumber = ++iCount;
                }

                //Select everyNthScanselected-th scan
                if (vIndexCacheList.Count > 0)
                {
                    // Locking the same object again on the same thread does not block, because
                    // Monitor locks are re-entrant.
                    lock(vIndexCacheList)
                    {
                        List<SelectorItem<long>> vListToBeFiltered = new List<SelectorItem<long>>();

                        int iIndex = 0;
                        foreach (CacheIndexType idxCache in vIndexCacheList)
                        {
                            SelectorItem<long> eItem = new SelectorItem<long>();

                            eItem.Index = iIndex;
                            eItem.Selected = false;
                            eItem.Value = idxCache.iScanNumber;

                            vListToBeFiltered.Add(eItem);
                            iIndex++;
                        }

                        SelectorFilter eFilter = new SelectorFilter(vListToBeFiltered);
                        if (scanRange == ScanProfile.ScanRangeTypes.UserDefined)
                        {
                            eFilter.DoSelect(everyNthScanselected, iRangeBegin, iRangeEnd);
                        }
                        else
                        {
                            // The full long range means every scan number is inside the range when
                            // it is not user-defined.
                            eFilter.DoSelect(everyNthScanselected, long.MinValue, long.MaxValue);
                        }

                        // Results are read back index-for-index against vIndexCacheList, which
                        // relies on the filter keeping each item's place in the list it was given.
                        vListToBeFiltered = eFilter.GetSelectorListLong();

                        iIndex = 0;
                        foreach (CacheIndexType idxCache in vIndexCacheList)
                        {
                            bool bSelected = vListToBeFiltered[iIndex].Selected;

                            idxCache.Selected = bSelected;
                            // Both flags take the filter's verdict, so this overwrites any earlier
                            // selection, including one made by SelectAll.
                            idxCache.PreSelected = bSelected;

                            iIndex++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects on each entry's AbsTime in ticks. The interval is given in milliseconds and
        /// scaled by 10,000 ticks per millisecond, so 500 ms becomes 5,000,000 ticks.
        /// </summary>
        private void GetCacheIndexListEveryDeltaTimeScan(
            ref List<CacheIndexType> vIndexCacheList,
            int everyDeltaTimeScanSelected,
            ScanProfile.ScanRangeTypes scanRange,
            long iRangeBegin,
            long iRangeEnd)
        {
            //Select everyDeltaTimeScanSelected-th scan

            if (vIndexCacheList.Count <= 0)
            {
                // An empty list returns before any filter is built, leaving nothing to change.
                return;
            }

            lock (vIndexCacheList)
            {
                List<SelectorItem<long>> vListToBeFiltered = new List<SelectorItem<long>>();

                int iIndex = 0;
                foreach (CacheIndexType idxCache in vIndexCacheList)
                {
                    SelectorItem<long> eItem = new SelectorItem<long>();

                    eItem.Index = iIndex;
                    eItem.Selected = false;
                    eItem.Value = idxCache.AbsTime.Ticks;

                    vListToBeFiltered.Add(eItem);
                    iIndex++;
                }

                SelectorFilter eFilter = new SelectorFilter(vListToBeFiltered);

                if (scanRange == ScanProfile.ScanRangeTypes.UserDefined)
                {
                    // Only the interval is scaled; iRangeBegin and iRangeEnd go to the filter
                    // unchanged, so a user-defined range must already be in DateTime ticks.
                    eFilter.DoSelect(everyDeltaTimeScanSelected * 10000L, iRangeBegin, iRangeEnd);
                }
                else
                {
                    eFilter.DoSelect(everyDeltaTimeScanSelected * 10000L, long.MinValue, long.MaxValue);
                }

                vListToBeFiltered = eFilter.GetSelectorListLong();

                iIndex = 0;
                foreach (CacheIndexType idxCache in vIndexCacheList)
                {
                    bool bSelected = vListToBeFiltered[iIndex].Selected;

                    idxCache.Selected = bSelected;
                    idxCache.PreSelected = bSelected;

                    iIndex++;
                }
            }
        }

        /// <summary>
        /// Double overload: KP selects on dKPAlongTrack and Distance on dDistAlongTrack. Other
        /// alignments leave the flags unchanged.
        /// </summary>
        public void GetCacheIndxListSelect(
                    ref List<CacheIndexType> vIndexCacheList, 
                    double dEveryKpOrDistScanSelected,                    
                    ScanProfile.ScanAlignmentTypes scanAlignment,
                    ScanProfile.ScanRangeTypes scanRange,
                    double dRangeBegin,
                    double dRangeEnd
                    )
        {
            if (scanAlignment == ScanProfile.ScanAlignmentTypes.KP)
            {
                GetCacheIndxListSelectEveryKp(ref vIndexCacheList, dEveryKpOrDistScanSelected, scanRange, dRangeBegin, dRangeEnd);
            }

            if (scanAlignment == ScanProfile.ScanAlignmentTypes.Distance)
            {
                GetCacheIndxListSelectEveryDist(ref vIndexCacheList, dEveryKpOrDistScanSelected, scanRange, dRangeBegin, dRangeEnd);
            }
        }

        /// <summary>
        /// Target after scanCount steps of deltaVal from startVal, for example start 100.0, three
        /// steps of 0.5 gives 101.5.
        /// </summary>
        private static double GetNextTargetValue(double startVal, int scanCount, double deltaVal)
        {
            return startVal + scanCount * deltaVal;
        }

        /// <summary>
        /// Feeds each entry's KP to the filter as-is, NaN included. Without a user-defined range
        /// the bounds are double.MinValue and double.MaxValue, which cover every finite KP.
        /// </summary>
        private void GetCacheIndxListSelectEveryKp(
            ref List<CacheIndexType> vIndexCacheList, 
            double dEveryKpScanSelected,
            ScanProfile.ScanRangeTypes scanRange,
            double dRangeBegin,
            double dRangeEnd            
            )
        {
            lock (vIndexCacheList)
            {
                List<SelectorItem<double>> vListToBeFiltered = new List<SelectorItem<double>>();

                int iIndex = 0;
                foreach (CacheIndexType idxCache in vIndexCacheList)
                {
                    SelectorItem<double> eItem = new SelectorItem<double>();

                    eItem.Index = iIndex;
                    eItem.Selected = false;
                    eItem.Value = idxCache.dKPAlongTrack;

                    vListToBeFiltered.Add(eItem);
                    iIndex++;
                }

                SelectorFilter eFilter = new SelectorFilter(vListToBeFiltered);

                if (scanRange == ScanProfile.ScanRangeTypes.UserDefined)
                {
                    eFilter.DoSelect(dEveryKpScanSelected, dRangeBegin, dRangeEnd);
                }
                else
                {
                    eFilter.DoSelect(dEveryKpScanSelected, double.MinValue, double.MaxValue);
                }

                // Same index-for-index read-back as the other selectors: both flags of entry i
                // take the verdict of filter item i.
                vListToBeFiltered = eFilter.GetSelectorListDouble();

                iIndex = 0;
                foreach (CacheIndexType idxCache in vIndexCacheList)
                {
                    bool bSelected = vListToBeFiltered[iIndex].Selected;

                    idxCache.Selected = bSelected;
                    idxCache.PreSelected = bSelected;

                    iIndex++;
                }
            }
        }

        /// <summary>
        /// Same procedure as the KP selector, applied to the accumulated distance in metres.
        /// </summary>
        private void GetCacheIndxListSelectEveryDist(
            ref List<CacheIndexType> vIndexCacheList,
            double dEveryDistScanSelected,
            ScanProfile.ScanRangeTypes scanRange,
            double dRangeBegin,
            double dRangeEnd
            )
        {
            lock (vIndexCacheList)
            {
                List<SelectorItem<double>> vListToBeFiltered = new List<SelectorItem<double>>();

                int iIndex = 0;
                foreach (CacheIndexType idxCache in vIndexCacheList)
                {
                    SelectorItem<double> eItem = new SelectorItem<double>();

                    eItem.Index = iIndex;
                    eItem.Selected = false;
                    eItem.Value = idxCache.dDistAlongTrack;

                    vListToBeFiltered.Add(eItem);
                    iIndex++;
                }

                SelectorFilter eFilter = new SelectorFilter(vListToBeFiltered);

                if (scanRange == ScanProfile.ScanRangeTypes.UserDefined)
                {
                    eFilter.DoSelect(dEveryDistScanSelected, dRangeBegin, dRangeEnd);
                }
                else
                {
                    eFilter.DoSelect(dEveryDistScanSelected, double.MinValue, double.MaxValue);
                }

                vListToBeFiltered = eFilter.GetSelectorListDouble();

                iIndex = 0;
                foreach (CacheIndexType idxCache in vIndexCacheList)
                {
                    bool bSelected = vListToBeFiltered[iIndex].Selected;

                    idxCache.Selected = bSelected;
                    idxCache.PreSelected = bSelected;

                    iIndex++;
                }
            }
        }

        /// <summary>
        /// Level passed both to getMapsOfCurrentGeometryMode and to tile2en, so tile ids and the
        /// east/north values computed for them refer to the same level.
        /// </summary>
        private const int CacheMapLevel = 32;
        /// <summary>
        /// Set by Initialize or LoadFromPersistedCache; it is read for file names, the survey name
        /// and master-head rebuilds.
        /// </summary>
        private DBSurvey m_oSurveyRef;

        /// <summary>
        /// Fed every point read during construction, before validity filtering.
        /// </summary>
        private ScanProfileStatModule m_oStatModule;
        /// <summary>
        /// Holds the per-file-block scan data; LoadFromPersistedCache replaces the whole object.
        /// </summary>
        private ScanProfileBlockCache m_oScanBlockCache;

        /// <summary>
        /// Progress fraction is m_dProgressCurrent / m_dProgressTotal, where the total is the
        /// number of master-head scans across all blocks.
        /// </summary>
        double m_dProgressTotal;
        double m_dProgressCurrent;
        /// <summary>
        /// Starts at 0 by field default, so head 0 is master and head 1 its slave until
        /// SetMasterHead changes it.
        /// </summary>
        int m_iMasterHeadId;
        /// <summary>
        /// Moves Initialized → CreationInProgress → Created or Failure; SetMasterHead and
        /// Initialize move it back to CreationInProgress.
        /// </summary>
        private ScanProfileCacheStates m_eCacheState;

        public ScanProfileCache()
        {
            m_oStatModule = new ScanProfileStatModule();
            m_oScanBlockCache = new ScanProfileBlockCache();
            m_eCacheState = ScanProfileCacheStates.Initialized;
        }

        /// <summary>
        /// IsCacheConstructed and CacheConstructionFailure are just tests against these values.
        /// </summary>
        public enum ScanProfileCacheStates
        {
            Initialized,
            CreationInProgress,
            Created,
            Failure,
        }

        /// <summary>
        /// Returns immediately after queuing the build as a background command. The caller's list
        /// is filled later, so callers should wait for IsCacheConstructed or the OnCacheConstructed
        /// notification before using the lookups.
        /// </summary>
        public void Initialize(DBSurvey survey, ref List<CacheIndexType> vIndexCacheList)
        {
            m_eCacheState = ScanProfileCacheStates.CreationInProgress;

            m_oSurveyRef = survey;

            // Both modules are emptied before queuing, so points from a previous survey cannot mix
            // into the new build.
            m_oStatModule.Clear();
            m_oScanBlockCache.Clear();

            // The tuple carries the caller's own list object, which ReIndexByTime later refills in
            // place.
            Tuple<DBSurvey, List<CacheIndexType> > oTuple = new Tuple<DBSurvey,List<CacheIndexType> >(m_oSurveyRef, vIndexCacheList);

            GlobalSingleton.CmdManager.Add("Constructing Scan Profile Cache", new simpleCommand(wGenerateCache), oTuple);
        }

        public bool IsCacheConstructed 
        {
            get { return this.m_eCacheState == ScanProfileCacheStates.Created; }
        }

        public bool CacheConstructionFailure
        {
            get { return this.m_eCacheState == ScanProfileCacheStates.Failure; }
        }

        public ScanProfileCacheStates CacheStatus 
        {
            get { return this.m_eCacheState; }
        }

        /// <summary>
        /// Background build. It reads the points of each tile map, filters them and distributes
        /// them to file blocks, then post-processes the blocks. After that it builds the position
        /// tracks and index lists, fills the caller's list in time order and finally marks the
        /// cache Created and notifies the data model.
        /// </summary>
        private void wGenerateCache(object obj, progressCallback progress)
        {
            Tuple<DBSurvey, List<CacheIndexType> > oTuple = (Tuple<DBSurvey, List<CacheIndexType>>)obj;
            
            DBSurvey survey = oTuple.Item1;
            List< CacheIndexType > vIndexCacheList = oTuple.Item2;

            // A missing survey or list returns without touching m_eCacheState, so the state stays
            // CreationInProgress.
            if (survey == null)
            {
                return;
            }

            if (vIndexCacheList == null)
            {
                return;
            }

            NaviModelBaseDB naviBaseDB = survey.tree.db as NaviModelBaseDB;
            //the maps are sorted in the morton order. We also want to use this order to save ram. we have to remember we pick
            // the maps not one to one but by an interval.
            List<int[]> maps = survey.getMapsOfCurrentGeometryMode(CacheMapLevel);

            // Lets the missing-head-number warning appear at most once per build.
            bool alert = true;

            for (int iMapCounter = 0; iMapCounter < maps.Count; iMapCounter++)
            {
                #region tileselect
                // Reports after each tile: with four maps the fractions are 0.25, 0.5, 0.75 and
                // 1.0.
                progress((double)(iMapCounter + 1) / maps.Count, "Constructing cache from tile maps.");

                IEnumerable<DatabaseRecord> points = naviBaseDB.iteratePointsInTile(maps[iMapCounter][0], maps[iMapCounter][1]);

                long eMin, nMin;
                naviBaseDB.tile2en(maps[iMapCounter][0], maps[iMapCounter][1], CacheMapLevel, out eMin, out nMin);

                // Passed with every point of this tile to the block cache, so the block knows
                // which map the point came from.
                DtmMap checkMap = new DtmMap(maps[iMapCounter]);
                List<Tuple<DatabaseRecord, fullData, rawPointInfo>> selectedAndValid = new List<Tuple<DatabaseRecord, fullData, rawPointInfo>>();
                foreach (DatabaseRecord point in points)
                {
                    fullData raw;
                    rawPointExporter.CreateFullData(point, naviBaseDB, out raw);
                    rawPointInfo rawInfo = naviBaseDB.getRawPointInfo(point);

                    Tuple<DatabaseRecord, fullData, rawPointInfo> record = new Tuple<DatabaseRecord, fullData, rawPointInfo>(point, raw, rawInfo);
                    // Statistics see every point, including those dropped just below.
                    m_oStatModule.ProcessPointTuple(record);

                    // Keeps points that have both a record and raw point info. A point whose full
                    // data has head number -1 is dropped, while one with no full data at all is
                    // kept.
                    if (record.Item1 != null && record.Item3 != null)
                    {
                        if (record.Item2 != null)
                        {
                            if (record.Item2.headNumber == -1)
                            {
                                if (alert)
                                {
                                    GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                                    {
                                        EMessageBox.ShowWarning(
                                            "No valid headnumber for NaviModel db point. Try to reload DTM points from NaviEdit.", 
                                            "NaviModel database missing headnumber"); 
                                    }));
                                    // Further points with head number -1 are still dropped, just
                                    // without another warning.
                                    alert = false;
                                }
                            }
                            else
                            {
                                selectedAndValid.Add(record);
                            }
                        }
                        else
                        {
                            selectedAndValid.Add(record);
                        }
                    }
                } 
                #endregion

                #region sort

                // order by sourceId and then by scanTime
                selectedAndValid.Sort((x, y) =>
                {
                    int res = x.Item1.sourceID.CompareTo(y.Item1.sourceID);
                    if (res != 0)
                    {
                        return res;
                    }
                    return x.Item3.scanTime_ms.CompareTo(y.Item3.scanTime_ms);
                });

                int iCurId = -1;
                foreach (Tuple<DatabaseRecord, fullData, rawPointInfo> pointInfo in selectedAndValid)
                {
                    ScanProfileSingleFileBlockCache scanBlock;

                    // The record's sourceID serves as the file block id; both branches fetch that
                    // block's cache.
                    if (iCurId != pointInfo.Item1.sourceID)
                    {
                        iCurId = pointInfo.Item1.sourceID;
                        scanBlock = m_oScanBlockCache.GetSingleBlockCache(iCurId);
                    }
                    else
                    {
                        scanBlock = m_oScanBlockCache.GetSingleBlockCache(iCurId);
                    }

                    scanBlock.ProcessBlockDataPoint(pointInfo, checkMap);
                } 
                #endregion
            }

            string sErrorMsg = string.Empty;
            // On post-processing failure the state becomes Failure, the message is logged, and the
            // index lists and caller's list are left as they were.
            if( m_oScanBlockCache.PostProcessing(survey, out sErrorMsg) == false)
            {
                m_eCacheState = ScanProfileCacheStates.Failure;
                GlobalSingleton.LogMessage(sErrorMsg);
                return;
            }
            
            // Uses the current master head, so a head chosen earlier with SetMasterHead is kept.
            wGeneratePositionTrackAndCacheIndexLists(m_oScanBlockCache, m_iMasterHeadId, 
                m_oSurveyRef, this.m_vPositionTrackBlockList, this.m_vCacheIndexBlockList, 
                progress);

            // Generation has just set the sort method to Time, so without forceUpdate
            // ReIndexByTime would return early and the caller's list would stay empty.
            ReIndexByTime(ref vIndexCacheList, true);

            // Set only after the caller's list is filled, so a poll of IsCacheConstructed never
            // sees an empty list.
            m_eCacheState = ScanProfileCacheStates.Created;

            // The notification is sent from a separate task through MF_Invoke, so the background
            // command does not wait on the handlers.
            new TaskFactory().StartNew(()=>
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.DataModel.Notify(ENMSelectable.NotificationType.OnCacheConstructed, this);
                }));
            });
        }

        /// <summary>
        /// Recreates one empty track and one empty index list per file block and totals master
        /// scans for progress. It orders the blocks by start time and fills each block's lists in
        /// parallel with GetFullScan. A final sequential pass in start-time order then assigns the
        /// running distance, which continues across blocks.
        /// </summary>
        private void wGeneratePositionTrackAndCacheIndexLists(
            ScanProfileBlockCache scanBlockCache, 
            int iMasterHead, 
            DBSurvey survey,
            SortedList<int, List<EVector3D>> vPositionTrackBlockList, 
            SortedList<int, List<CacheIndexType>> vCacheIndexBlockList,
            progressCallback progress)
        {
            List<int> vFileBlockIndexList = m_oScanBlockCache.GetFileBlockList();

            // Old tracks and entries are discarded so a rebuild after a master-head change starts
            // empty.
            if (vPositionTrackBlockList.Count > 0)
            {
                vPositionTrackBlockList.Clear();
            }

            if (m_vCacheIndexBlockList.Count > 0)
            {
                m_vCacheIndexBlockList.Clear();
            }

            m_dProgressTotal = 0;

            int iNumberOfUniqueScanTimes = 0;
            foreach (int iFileBlockIndex in vFileBlockIndexList)
            {
                // Every block gets both lists before the parallel loop, so the loop only looks
                // lists up and never adds keys.
                vPositionTrackBlockList.Add(iFileBlockIndex, new List<EVector3D>());
                m_vCacheIndexBlockList.Add(iFileBlockIndex, new List<CacheIndexType>());

                ScanProfileSingleFileBlockCache fileBlockCache = scanBlockCache.GetSingleBlockCache(iFileBlockIndex);
                iNumberOfUniqueScanTimes += fileBlockCache.GetNumberOfScansForHead(iMasterHead);
            }

            m_dProgressTotal = iNumberOfUniqueScanTimes;
            m_dProgressCurrent = 0;

            // Keyed by block start time, so GetByIndex(0) is the earliest block and iteration
            // follows survey time.
            SortedList blockProcessingList = GetBlockProcessingSequence(scanBlockCache);

            // With no blocks both lists stay empty and the sort method is left as it was.
            if (blockProcessingList.Count <= 0)
            {
                return;
            }

            // The earliest block start serves as time zero for every entry's iTimeMs.
            DateTime surveyStartTime = (DateTime)blockProcessingList.GetKey(0);
            
            int iCount = blockProcessingList.Count;
            progress(m_dProgressCurrent / m_dProgressTotal, "Position Track and Index Cache generation.");

            // Each iteration writes only to its own block's lists, which already exist. A block
            // whose start time duplicated another's is not in the sequence, so its lists stay
            // empty.
            Parallel.For(0, iCount, (i) =>
            {
                List<EVector3D> vLocalPositionTrackList;
                List<CacheIndexType> vLocalIndexList;

                int iFileBlockIndex = (int)blockProcessingList.GetByIndex((int)i);

                if (!vPositionTrackBlockList.TryGetValue(iFileBlockIndex, out vLocalPositionTrackList))
                {
                    vLocalPositionTrackList = new List<EVector3D>();
                }
                // Clears leftovers so a block never carries positions from an earlier build.
                if (vLocalPositionTrackList.Count > 0) 
                {
                    vLocalPositionTrackList.Clear();
                }

                if (!vCacheIndexBlockList.TryGetValue(iFileBlockIndex, out vLocalIndexList))
                {
                    vLocalIndexList = new List<CacheIndexType>();
                }

                if (vLocalIndexList.Count > 0)
                {
                    vLocalIndexList.Clear();
                }

                DateTime fileBlockStartTime = (DateTime)blockProcessingList.GetKey((int)i);

                TimeSpan tsElapsedSinceFirstCacheToScanStart = fileBlockStartTime.Subtract(surveyStartTime);
                // Example: a block starting 90.5 s after the first block gets a 90,500 ms offset.
                int iFileBlockDataStartTimeMs = (int) tsElapsedSinceFirstCacheToScanStart.TotalMilliseconds;

                
                ScanProfileSingleFileBlockCache fileBlockCache = scanBlockCache.GetSingleBlockCache(iFileBlockIndex);

                int iSlaveHead = GetSlaveHeadFromMaster(iMasterHead);
                // The lower head id always fills slot 0 of GetFullScan's lists. For master 3 the
                // slave is 2, so the master's data sits in slot 1 and the slave's in slot 0.
                int iMasterIdx = iMasterHead < iSlaveHead ? 0 : 1;
                int iSlaveIdx = 1 - iMasterIdx;
                Tuple<int, int> searchRangeForHead;
                SortedList<int, ScanProfileBlockCacheItem> vMasterHeads = fileBlockCache.GetScansForHead(iMasterHead, out searchRangeForHead);

                int iMasterListCount = vMasterHeads.Count;
                for (int iIndexInMasterList = 0; iIndexInMasterList < iMasterListCount; iIndexInMasterList++)
                {
                    // The master scans' relative time in milliseconds from the block start; the
                    // absolute time passed to GetFullScan is built from it.
                    int iRelativeTimeOfMasterScanMs = vMasterHeads.ElementAt(iIndexInMasterList).Value.ScanTime;

                    ScanProfileCacheResult oScanResult = GetFullScan(fileBlockStartTime.AddMilliseconds(iRelativeTimeOfMasterScanMs), iIndexInMasterList, survey, iFileBlockIndex, iMasterHead, iSlaveHead);

                    //We have already scaled the positions at the lowest level of cache
                    //This position contains the interpolation of the Master-Slave position if available.
                    EVector3D newPosition = new EVector3D(oScanResult.m_ScanProfileCenterPosition);
                    // GetFullScan returns the centre in centimetres; the track stores metres, and
                    // distances along the track are therefore metres too.
                    newPosition *= 0.01; //Store in Meters!
                    vLocalPositionTrackList.Add(newPosition);

                    //Set Index information:
                    CacheIndexType idxCache = new CacheIndexType();
                    idxCache.bSelected = false;
                    idxCache.bPreSelected = false;
                    idxCache.iBlockId = iFileBlockIndex;
                    idxCache.iNeBlockId = fileBlockCache.GetFileNEBlockId;
                    idxCache.iScanIndexForMasterInBlock = oScanResult.m_vScanCacheIndexList[iMasterIdx];
                    idxCache.bFlipMaster = oScanResult.m_vScanCacheDoFlipList[iMasterIdx];
                    idxCache.iScanIndexForSlaveInBlock = oScanResult.m_vScanCacheIndexList[iSlaveIdx];
                    idxCache.bFlipSlave = oScanResult.m_vScanCacheDoFlipList[iSlaveIdx];
                    // Example: block offset 90,500 ms plus a master scan 250 ms into the block
                    // gives 90,750 ms.
                    idxCache.iTimeMs = iFileBlockDataStartTimeMs + iRelativeTimeOfMasterScanMs;
                    idxCache.AbsTime = fileBlockStartTime.AddMilliseconds(iRelativeTimeOfMasterScanMs);
                    // Taken right after the add, so entry k points at track position k in this
                    // block.
                    idxCache.iPositionIndexInTrack = vLocalPositionTrackList.Count() - 1;
                    // Filled by the sequential distance pass below; KP stays NaN until a runline
                    // reindex.
                    idxCache.dDistAlongTrack = double.NaN;
                    idxCache.dKPAlongTrack = double.NaN;
                    vLocalIndexList.Add(idxCache);

                    m_dProgressCurrent++;
                    progress(m_dProgressCurrent / m_dProgressTotal, "Position Track and Index Cache generation.");
                }
            });

            int iBlocksInSurvey = blockProcessingList.Count;
            // -1 marks "no start point yet"; the first block with positions sets the start point
            // so its first scan gets distance 0.
            double dAccumulatedDistance = -1; // special case is required for the first block.
            EVector3D vDistancePoint = new EVector3D();

            // Sequential and in start-time order, so the distance continues across blocks.
            // Example: block A ends at (10,0,0) and block B starts at (10,0,5), so B's first scan
            // is 5 m farther than A's last.
            for (int iIndex = 0; iIndex < iBlocksInSurvey; iIndex++) // shall follow same sequence as survey
            {

                int iFileBlockIndex = (int)blockProcessingList.GetByIndex(iIndex);

                int iEntryInFileBlockTrackIndex = 0;

                List<EVector3D> vLocalPositionTrackList;
                vPositionTrackBlockList.TryGetValue(iFileBlockIndex, out vLocalPositionTrackList);

                if (dAccumulatedDistance < 0 && vLocalPositionTrackList.Count > 0) // only once after a vLocalPositionTrackList is found with data
                {
                    dAccumulatedDistance = 0.0;
                    vDistancePoint.set(vLocalPositionTrackList.First());
                }

                List<CacheIndexType> vLocalIndexList;
                vCacheIndexBlockList.TryGetValue(iFileBlockIndex, out vLocalIndexList);

                // Entry k uses track position k; both were appended one-to-one in the parallel
                // loop.
                foreach (CacheIndexType cacheIdx in vLocalIndexList)
                {
                    double positionAStep = vLocalPositionTrackList[iEntryInFileBlockTrackIndex].Distance(vDistancePoint);

                    dAccumulatedDistance += positionAStep;
                    cacheIdx.dDistAlongTrack = dAccumulatedDistance;

                    vDistancePoint.set(vLocalPositionTrackList[iEntryInFileBlockTrackIndex]);

                    iEntryInFileBlockTrackIndex++;
                    
                }
            }

            // The block lists are in time order now, which ReIndexByTime's early-return test
            // depends on.
            m_vCacheIndexBlockListCurrentSortMethod = IndexSortType.Time;
        }

        /// <summary>
        /// Background rebuild queued by SetMasterHead. It regenerates tracks and index entries for
        /// the new master head, then re-sorts the caller's list in whichever order it had before.
        /// </summary>
        private void wGeneratePositionTrackAndCacheIndex(object obj, progressCallback progress)
        {
            List< CacheIndexType > vIndexCacheList = obj as List< CacheIndexType >;
            if( vIndexCacheList == null )
            {
                return;
            }

            // Captured first because the rebuild resets the sort method to Time.
            IndexSortType eSortMethod = this.m_vCacheIndexBlockListCurrentSortMethod;

            wGeneratePositionTrackAndCacheIndexLists(
                this.m_oScanBlockCache, this.m_iMasterHeadId, this.m_oSurveyRef,
                this.m_vPositionTrackBlockList, this.m_vCacheIndexBlockList, 
                progress);

            if (eSortMethod == IndexSortType.Time)
            {
                this.ReIndexByTime(ref vIndexCacheList, true);
            }

            if (eSortMethod == IndexSortType.Kp)
            {
                this.ReIndexByKp(ref vIndexCacheList, GlobalSingleton.DataModel.GetKpProvider(), true);
            }

            if (eSortMethod == IndexSortType.Distance)
            {
                // No force is needed here: the rebuild left the method at Time, so
                // ReIndexByDistance does not take its early return.
                this.ReIndexByDistance(ref vIndexCacheList, false);
            }

            m_eCacheState = ScanProfileCacheStates.Created;
        }

        /// <summary>
        /// Maps each block's start time to its block id in a non-generic SortedList. Of two blocks
        /// with the same start time only the first listed is kept; the other is not processed.
        /// </summary>
        private static SortedList GetBlockProcessingSequence(ScanProfileBlockCache scanBlockCache)
        {
            List<int> vFileBlockIndexList = scanBlockCache.GetFileBlockList();
            SortedList blockProcessingList = new SortedList();

            foreach (int iFileBlockIndex in vFileBlockIndexList)
            {
                ScanProfileSingleFileBlockCache fileBlockCache = scanBlockCache.GetSingleBlockCache(iFileBlockIndex);

                DateTime fileBlockStartTime = fileBlockCache.GetFileBlockStartTime;
                if (!blockProcessingList.ContainsKey(fileBlockStartTime))
                {
                    blockProcessingList.Add(fileBlockStartTime, iFileBlockIndex);
                }
            }
            return blockProcessingList;
        }

        private ScanProfileSingleFileBlockCache GetSingleBlockCache(int iFileBlockId)
        {
            return this.m_oScanBlockCache.GetSingleBlockCache(iFileBlockId);
        }

        /// <summary>
        /// Only a different head id triggers the queued rebuild; asking for the current head does
        /// nothing and the state stays as it is.
        /// </summary>
        public void SetMasterHead(ref List<CacheIndexType> vIndexCacheList, int iHeadId = 0)
        {
            if (m_iMasterHeadId != iHeadId)
            {
                m_iMasterHeadId = iHeadId;
                m_eCacheState = ScanProfileCacheStates.CreationInProgress;
                GlobalSingleton.CmdManager.Add("Reconstructing Scan Profile Cache", new simpleCommand(wGeneratePositionTrackAndCacheIndex), vIndexCacheList);
            }
        }

        public int GetMasterHead()
        {
            return m_iMasterHeadId;
        }

        public List<int> GetFileBlockIdList()
        {
            return m_oScanBlockCache.GetFileBlockList();
        }

        public int NumberOfFileBlocksInCache 
        {
            get { return m_oScanBlockCache.NumberOfFileBlocksInCache; }
        }

        public List<int> GetFileBlockList()
        {
            return m_oScanBlockCache.GetFileBlockList();
        }

        /// <summary>
        /// Returns each survey file's name with its block's start and end time; -1 returns all
        /// files, another value only the file with that fileID.
        /// </summary>
        public List<Tuple<string, DateTime, DateTime>> GetSurveyFileNamesFromSelectedSurvey(int iFileBlockId = -1)
        {
            if (m_oSurveyRef == null)
            {
                return new List<Tuple<string, DateTime, DateTime>>();
            }

            List<ENMSelectable> vFileList = m_oSurveyRef.getChildsOfType(typeof(DBSurveyFile));
            vFileList.ConvertAll(sel => sel as DBSurveyFile);

            List<Tuple<string, DateTime, DateTime>> vList = new List<Tuple<string, DateTime, DateTime>>();
            foreach (DBSurveyFile file in vFileList)
            {
                if (iFileBlockId == -1 || iFileBlockId == file.fileID)
                {
                    if (file != null)
                    {
                        string fileName = file.GetName();
                        // The file's fileID is looked up directly as a block id in the block
                        // cache.
                        ScanProfileSingleFileBlockCache fileBlockCache = m_oScanBlockCache.GetSingleBlockCache(file.fileID);
                        DateTime startTime = fileBlockCache.GetFileBlockStartTime;
                        DateTime endTime = fileBlockCache.GetFileBlockEndTime;
                        Tuple<string, DateTime, DateTime> fileNameWithTimes = new Tuple<string,DateTime,DateTime>( fileName, startTime, endTime);
                        vList.Add(fileNameWithTimes);
                    }
                }
            }
            return vList;
        }

        /// <summary>
        /// Builds one profile from a master scan and the slave scan closest to it in time. Both
        /// point lists are placed by head id, lower first. Flip flags come from comparing the end
        /// points of the two scans, and the centre and plane are averaged over both scans' planes.
        /// </summary>
        internal ScanProfileCacheResult GetFullScan(
            DateTime selectedScanTime, 
            int selectedScanIdxMaster,
            DBSurvey selectedSurvey, 
            int iFileBlockId,
            int iMasterHeadId,
            int iSlaveHeadId)
        {
            ScanProfileCacheResult result = new ScanProfileCacheResult();


            ScanProfileSingleFileBlockCache singleBlockcache = m_oScanBlockCache.GetSingleBlockCache(iFileBlockId);

            TimeSpan tsTimeFileBlockCurrent = selectedScanTime.Subtract(singleBlockcache.GetFileBlockStartTime);
            int iFileBlockTimeMsCurrent = Convert.ToInt32(tsTimeFileBlockCurrent.TotalMilliseconds);

            Tuple<int, int> vMasterHeadRange;
            SortedList<int, ScanProfileBlockCacheItem> vMasterHeadScans = singleBlockcache.GetScansForHead(iMasterHeadId, out vMasterHeadRange);
            var matchingMasterScan = vMasterHeadScans.ElementAt(selectedScanIdxMaster);
            int iTimeMsSelectedScan = matchingMasterScan.Key;
            // The slave search window spans from the previous to the next master scan. Example:
            // master keys 100, 200, 300 with index 1 selected give a window of 100..300 ms.
            int iTimeMsFirstSearchIndex = matchingMasterScan.Key;
            int iTimeMsSecondSearchIndex = matchingMasterScan.Key;
                
            if(selectedScanIdxMaster > 0)
            {
                iTimeMsFirstSearchIndex = vMasterHeadScans.ElementAt(selectedScanIdxMaster - 1).Key;
            }

            if(selectedScanIdxMaster < vMasterHeadScans.Count - 1)
            {
                iTimeMsSecondSearchIndex = vMasterHeadScans.ElementAt(selectedScanIdxMaster + 1).Key;
            }

            Tuple<int, int> vSearchRangeSlaveHead;
            SortedList<int, ScanProfileBlockCacheItem> vSlaveHeadScans = singleBlockcache.GetScansForHead(iSlaveHeadId, out vSearchRangeSlaveHead);

            // Finds the first slave scan at or after the window start. FirstOrDefault on key/value
            // pairs yields a null Value when none exists, and then the last slave scan is used
            // instead.
            var minSlaveScanToSelect = vSlaveHeadScans.FirstOrDefault(offset => offset.Key >= iTimeMsFirstSearchIndex);
            if(minSlaveScanToSelect.Value == null && vSlaveHeadScans.Count > 0)
            {
                minSlaveScanToSelect = vSlaveHeadScans.Last();
            }
            // Steps one scan back to include the one just before the window. Example: slave keys
            // 90, 150, 210, 290, 350 and window 100..300 give indices 0 to 3, that is 90 through
            // 290.
            int iMinSlaveScanIdx = vSlaveHeadScans.IndexOfKey(minSlaveScanToSelect.Key) - 1;
            if( iMinSlaveScanIdx < 0 )
            {
                // An empty slave list gives IndexOfKey -1, minus 1 is -2, which is clamped to 0
                // here.
                iMinSlaveScanIdx = 0;
            }
            var maxSlaveScanToSelect = vSlaveHeadScans.FirstOrDefault(offset => offset.Key > iTimeMsSecondSearchIndex);
            if (maxSlaveScanToSelect.Value == null && vSlaveHeadScans.Count > 0)
            {
                maxSlaveScanToSelect = vSlaveHeadScans.Last();
            }
            int iMaxSlaveScanIdx = vSlaveHeadScans.IndexOfKey(maxSlaveScanToSelect.Key) - 1;
            if (iMaxSlaveScanIdx < 0)
            {
                iMaxSlaveScanIdx = 0;
            }

            //Now we have the reduced range around where we should look for our slaveHead

            int iFoundIndexForMin = -1; // -1 because we could not find a slave scan. 
            int iMinDiff = int.MaxValue;
            // The first value of the slave head's range is the largest allowed time difference;
            // zero or less accepts any difference.
            int iReqSyncTimeMillSec = vSearchRangeSlaveHead.Item1;
            for(int idx = iMinSlaveScanIdx; idx <= iMaxSlaveScanIdx; idx++)
            {
                // Without slave scans the search ends at once and the slave index stays -1.
                if (vSlaveHeadScans.Count == 0)
                {
                    break;
                }

                int currentTimeMs = vSlaveHeadScans.ElementAt(idx).Key;

                int iDiffMs = Math.Abs(iTimeMsSelectedScan - currentTimeMs);

                if (iReqSyncTimeMillSec <= 0 || iDiffMs <= iReqSyncTimeMillSec)
                {
                    iMinDiff = Math.Min(iMinDiff, iDiffMs);
                    // Keeps the closest scan, and on a tie the later index wins. Example: master
                    // at 200 ms, slaves at 150, 210 and 290 give differences 50, 10 and 90, so 210
                    // is chosen if the tolerance allows 10 ms.
                    if (iMinDiff == iDiffMs)
                    {
                        iFoundIndexForMin = idx;
                    }
                }
            }

            result = new ScanProfileCacheResult();
            {
                DateTime fileBlockStartTime = singleBlockcache.GetFileBlockStartTime;
                result.m_ScanTime = fileBlockStartTime.AddMilliseconds(vMasterHeadScans.ElementAt(selectedScanIdxMaster).Value.ScanTime);
                result.m_iScanNumber = selectedScanIdxMaster;
                result.iFileBlockId = iFileBlockId;

                // The lower head id goes first so slot order stays the same whichever head is
                // master.
                if (iMasterHeadId < iSlaveHeadId)
                {
                    result.m_vScanList.Add(vMasterHeadScans.ElementAt(selectedScanIdxMaster).Value.GetPointsInScan(selectedSurvey.tree.db as NaviModelBaseDB, iFileBlockId, iMasterHeadId));

                    
                    if (iFoundIndexForMin == -1)
                    {
                        // An empty list keeps two slots even when no slave scan matched.
                        result.m_vScanList.Add(new List<Tuple<DatabaseRecord, fullData, rawPointInfo>>());
                    }
                    else
                    {
                        result.m_vScanList.Add(vSlaveHeadScans.ElementAt(iFoundIndexForMin).Value.GetPointsInScan(selectedSurvey.tree.db as NaviModelBaseDB, iFileBlockId, iSlaveHeadId));
                    }

                    result.m_vScanCacheIndexList.Add(selectedScanIdxMaster);
                    result.m_vScanCacheIndexList.Add(iFoundIndexForMin);
                }
                else
                {
                    if (iFoundIndexForMin == -1)
                    {
                        result.m_vScanList.Add( new List<Tuple<DatabaseRecord, fullData, rawPointInfo>>() );
                    }
                    else
                    {
                        result.m_vScanList.Add(vSlaveHeadScans.ElementAt(iFoundIndexForMin).Value.GetPointsInScan(selectedSurvey.tree.db as NaviModelBaseDB, iFileBlockId, iSlaveHeadId));
                    }

                    result.m_vScanList.Add(vMasterHeadScans.ElementAt(selectedScanIdxMaster).Value.GetPointsInScan(selectedSurvey.tree.db as NaviModelBaseDB, iFileBlockId, iMasterHeadId));

                    result.m_vScanCacheIndexList.Add(iFoundIndexForMin);
                    result.m_vScanCacheIndexList.Add(selectedScanIdxMaster);
                }

                // Compares the horizontal gap between the two first points with the gap between
                // the two last points. If the first points are at least as far apart, slot 1 is
                // flagged; otherwise slot 0. Example: 100 cm first gap and 20 cm last gap flag
                // slot 1.
                if (result.m_vScanList[0].Count > 0 && result.m_vScanList[1].Count > 0)
                {
                    EVector3D ePos00 = new EVector3D(
                            result.m_vScanList[0].First().Item1.E_cm,
                            result.m_vScanList[0].First().Item1.N_cm,
                            result.m_vScanList[0].First().Item1.depth_cm
                        );
                    EVector3D ePos10 = new EVector3D(
                            result.m_vScanList[1].First().Item1.E_cm,
                            result.m_vScanList[1].First().Item1.N_cm,
                            result.m_vScanList[1].First().Item1.depth_cm
                        );
                    //We calculate horizontal distance, since some systems also provide slant-distance 
                    // which may result in other results than intended.
                    double dDist00With10 = ePos00.horizontalDistance(ePos10);

                    EVector3D ePos01 = new EVector3D(
                            result.m_vScanList[0].Last().Item1.E_cm,
                            result.m_vScanList[0].Last().Item1.N_cm,
                            result.m_vScanList[0].Last().Item1.depth_cm
                        );
                    EVector3D ePos11 = new EVector3D(
                            result.m_vScanList[1].Last().Item1.E_cm,
                            result.m_vScanList[1].Last().Item1.N_cm,
                            result.m_vScanList[1].Last().Item1.depth_cm
                        );
                    double dDist01With11 = ePos01.horizontalDistance(ePos11);

                    if (dDist00With10 >= dDist01With11)
                    {
                        result.m_vScanCacheDoFlipList.Add(false);
                        result.m_vScanCacheDoFlipList.Add(true);
                    }
                    else
                    {
                        result.m_vScanCacheDoFlipList.Add(true);
                        result.m_vScanCacheDoFlipList.Add(false);
                    }
                }
                else
                {
                    // With either list empty, neither scan is flagged.
                    result.m_vScanCacheDoFlipList.Add(false);
                    result.m_vScanCacheDoFlipList.Add(false);
                }

                //Calculate AVG Plane for the two scans:

                EPlane scanPlane0 = null;
                if (selectedScanIdxMaster >= 0 && selectedScanIdxMaster < vMasterHeadScans.Count)
                {
                    scanPlane0 = vMasterHeadScans.ElementAt(selectedScanIdxMaster).Value.GetScanPlane();
                }


                EPlane scanPlane1 = null;
                if (iFoundIndexForMin >= 0 && iFoundIndexForMin < vSlaveHeadScans.Count)
                {
                    scanPlane1 = vSlaveHeadScans.ElementAt(iFoundIndexForMin).Value.GetScanPlane();
                }

                // With no usable plane the centre is NaN and the plane null; this NaN centre is
                // also what the position track receives.
                if ((scanPlane0 == null || scanPlane0.IsNull))
                {
                    if (scanPlane1 == null || scanPlane1.IsNull)
                    {
                        result.m_ScanPlane = null;
                        result.m_ScanProfileCenterPosition.set(Double.NaN, Double.NaN, Double.NaN);
                        return result;
                    }
                }

                // With only one usable plane, that plane and its point are used as they are.
                if (scanPlane0 == null || scanPlane0.IsNull)
                {
                    result.m_ScanPlane = new EPlane(scanPlane1.m_P, scanPlane1.m_N);
                    result.m_ScanProfileCenterPosition.set(scanPlane1.m_P);
                    return result;
                }
                if (scanPlane1 == null || scanPlane1.IsNull)
                {
                    result.m_ScanPlane = new EPlane(scanPlane0.m_P, scanPlane0.m_N);
                    result.m_ScanProfileCenterPosition.set(scanPlane0.m_P);
                    return result;
                }
                // Turns the slave normal around when it points away from the master's, so the two
                // do not cancel: (0,0,1) plus (0,0,-1) would sum to zero.
                if (scanPlane0.m_N.dot(scanPlane1.m_N) < 0)
                {
                    scanPlane1.Flip();
                }

                EVector3D eAvgNormalOfPlane = new EVector3D(scanPlane0.m_N);
                eAvgNormalOfPlane += scanPlane1.m_N;
                eAvgNormalOfPlane.normalize(1.0);

                // The centre is the midpoint of the two plane points. Example: (0,0,0) and
                // (200,0,0) cm give (100,0,0).
                EVector3D eNormal0 = new EVector3D(scanPlane0.m_P);
                EVector3D eNormal1 = new EVector3D(scanPlane1.m_P);
                EVector3D eNormalTotal = new EVector3D(eNormal0);
                eNormalTotal += eNormal1;
                eNormalTotal *= 0.5;
                result.m_ScanPlane = new EPlane(eNormalTotal, eAvgNormalOfPlane);
                result.m_ScanProfileCenterPosition.set(eNormalTotal);

                return result;
            }
        }

        /// <summary>
        /// Rebuilds a profile from a stored index entry without searching: it reuses the stored
        /// scan indices and flip flags. It reads the heads from the current m_iMasterHeadId, so the
        /// entry must come from a build with that master head.
        /// </summary>
        internal ScanProfileCacheResult GetFullScan(ScanProfileCache.CacheIndexType cacheIndexItemSelected, DBSurvey selectedSurvey)
        {
            ScanProfileSingleFileBlockCache singleBlockcache = m_oScanBlockCache.GetSingleBlockCache(cacheIndexItemSelected.iBlockId);

            ScanProfileCacheResult result = new ScanProfileCacheResult();


            result.iFileBlockId = cacheIndexItemSelected.iBlockId;
            result.m_ScanTime = cacheIndexItemSelected.AbsTime;
            int selectedScanIdxMaster = cacheIndexItemSelected.iScanIndexForMasterInBlock;
            int iSelectedScanIdxSlave = cacheIndexItemSelected.iScanIndexForSlaveInBlock;

            result.m_iScanNumber = selectedScanIdxMaster;

            Tuple<int, int> vMasterHeadRange;
            SortedList<int, ScanProfileBlockCacheItem> vMasterHeadScans = singleBlockcache.GetScansForHead(m_iMasterHeadId, out vMasterHeadRange);
            Tuple<int, int> vSlaveHeadRange;
            SortedList<int, ScanProfileBlockCacheItem> vSlaveHeadScans = singleBlockcache.GetScansForHead(GetSlaveHeadFromMaster(m_iMasterHeadId), out vSlaveHeadRange);

            List<Tuple<DatabaseRecord, fullData, rawPointInfo>> vMasterScanResult;
            if (selectedScanIdxMaster >= 0 )
            {
                vMasterScanResult = vMasterHeadScans.ElementAt(selectedScanIdxMaster).Value.GetPointsInScan(selectedSurvey.tree.db as NaviModelBaseDB, result.iFileBlockId, m_iMasterHeadId);
            }
            else
            {
                // A negative index yields an empty point list instead of a lookup.
                vMasterScanResult = new List<Tuple<DatabaseRecord, fullData, rawPointInfo>>();
            }

            List<Tuple<DatabaseRecord, fullData, rawPointInfo>> vSlaveScanResult;
            if (iSelectedScanIdxSlave >= 0 )
            {
                vSlaveScanResult = vSlaveHeadScans.ElementAt(iSelectedScanIdxSlave).Value.GetPointsInScan(selectedSurvey.tree.db as NaviModelBaseDB, result.iFileBlockId, GetSlaveHeadFromMaster(m_iMasterHeadId));
            }
            else
            {
                vSlaveScanResult = new List<Tuple<DatabaseRecord, fullData, rawPointInfo>>();
            }

            // Slot order follows head id as in the searching overload, and the stored flags are
            // placed in matching slots.
            if (m_iMasterHeadId < GetSlaveHeadFromMaster(m_iMasterHeadId))
            {
                result.m_vScanList.Add(vMasterScanResult);
                result.m_vScanList.Add(vSlaveScanResult);

                result.m_vScanCacheIndexList.Add(selectedScanIdxMaster);
                result.m_vScanCacheIndexList.Add(iSelectedScanIdxSlave);

                result.m_vScanCacheDoFlipList.Add(cacheIndexItemSelected.bFlipMaster);
                result.m_vScanCacheDoFlipList.Add(cacheIndexItemSelected.bFlipSlave);
            }
            else
            {
                result.m_vScanList.Add(vSlaveScanResult);
                result.m_vScanList.Add(vMasterScanResult);

                result.m_vScanCacheIndexList.Add(iSelectedScanIdxSlave);
                result.m_vScanCacheIndexList.Add(selectedScanIdxMaster);

                result.m_vScanCacheDoFlipList.Add(cacheIndexItemSelected.bFlipSlave);
                result.m_vScanCacheDoFlipList.Add(cacheIndexItemSelected.bFlipMaster);
            }

            EPlane scanPlane0 = null;
            if (selectedScanIdxMaster >= 0)
            {
                scanPlane0 = vMasterHeadScans.ElementAt(selectedScanIdxMaster).Value.GetScanPlane();
            }

            EPlane scanPlane1 = null;
            if (iSelectedScanIdxSlave >= 0)
            {
                scanPlane1 = vSlaveHeadScans.ElementAt(iSelectedScanIdxSlave).Value.GetScanPlane();
            }

            EVector3D eAvgNormalOfPlane;
            EVector3D eNormalTotal;
            if (scanPlane0 != null && scanPlane1 != null)
            {
                if (scanPlane0.m_N.dot(scanPlane1.m_N) < 0)
                {
                    // Here the master plane is turned instead of the slave's; either way the
                    // normals end up on the same side before averaging.
                    scanPlane0.Flip();
                }

                eAvgNormalOfPlane = new EVector3D(scanPlane0.m_N);
                eAvgNormalOfPlane += scanPlane1.m_N;
                eAvgNormalOfPlane.normalize(1.0);

                EVector3D eNormal0 = new EVector3D(scanPlane0.m_P);
                EVector3D eNormal1 = new EVector3D(scanPlane1.m_P);
                eNormalTotal = new EVector3D(eNormal0);
                eNormalTotal += eNormal1;
                eNormalTotal *= 0.5;
            }
            else if (scanPlane0 != null)
            {
                eAvgNormalOfPlane = new EVector3D(scanPlane0.m_N);
                eAvgNormalOfPlane.normalize(1.0);

                eNormalTotal = new EVector3D(scanPlane0.m_P);
            }
            else if (scanPlane1 != null)
            {
                eAvgNormalOfPlane = new EVector3D(scanPlane1.m_N);
                eAvgNormalOfPlane.normalize(1.0);

                eNormalTotal = new EVector3D(scanPlane1.m_P);
            }
            else
            {
                // Without planes the centre is NaN and the normal is a zero vector, and a plane is
                // still built from them.
                eNormalTotal = new EVector3D(Double.NaN, Double.NaN, Double.NaN);
                eAvgNormalOfPlane = new EVector3D(0, 0, 0);
            }

            result.m_ScanPlane = new EPlane(eNormalTotal, eAvgNormalOfPlane);
            result.m_ScanProfileCenterPosition.set(eNormalTotal);

            return result;
        }
        
        /// <summary>
        /// Pairs heads 0↔1, 2↔3 and so on: 4 gives 5, and 7 gives 6.
        /// </summary>
        public static int GetSlaveHeadFromMaster(int iMasterHead)
        {
            if ((iMasterHead) % 2 == 0)
            {
                return iMasterHead + 1;
            }
            else
            {
                return iMasterHead - 1;
            }
        }

        /// <summary>
        /// An odd index gives the one below and an even index the one above, the same pairing as
        /// GetSlaveHeadFromMaster for non-negative values.
        /// </summary>
        public static int GetSlaveHeadIdxFromMaster(int iMasterIdx)
        {
            if ((iMasterIdx + 1) % 2 == 0)
            {
                return iMasterIdx - 1;
            }
            else
            {
                return iMasterIdx + 1;
            }
        }

        /// <summary>
        /// Returns a copy of the stored position in metres, or a NaN vector for an unknown block;
        /// an index outside the block's track throws.
        /// </summary>
        internal EVector3D GetFullScanPositionByIndex(int index, int blockId)
        {
            List<EVector3D> vCurrentPositionTrack;
            if (m_vPositionTrackBlockList.TryGetValue(blockId, out vCurrentPositionTrack))
            {
                return new EVector3D(vCurrentPositionTrack[index]);
            }
            else
            {
                return new EVector3D(Double.NaN, Double.NaN, Double.NaN);
            }
        }

        /// <summary>
        /// Every file must exist or it returns false without changing state. All three loads run
        /// even after one fails, because &amp;= always evaluates its right side. A failed load
        /// keeps that field's previous value, but the state becomes Failure.
        /// </summary>
        internal bool LoadFromPersistedCache(string sCachePersistenceFile, DBSurvey oSelectedSurvey)
        {
            string sFileNameCacheIndexBlock;
            string sFileNameBlockCache;
            string sFileNamePositionTrackBlock;

            ConstructFileNamesFromCachePersistenceIdentifiers(sCachePersistenceFile,
                out sFileNameCacheIndexBlock, 
                out sFileNameBlockCache, 
                out sFileNamePositionTrackBlock);

            if (!File.Exists(sFileNamePositionTrackBlock) || !File.Exists(sFileNameCacheIndexBlock) || !File.Exists(sFileNameBlockCache))
            {
                return false;
            }

            bool bSuccess = LoadFromPersistedCache<SortedList<int, List<EVector3D>>>(sFileNamePositionTrackBlock, ref this.m_vPositionTrackBlockList);
            bSuccess &= LoadFromPersistedCache<SortedList<int, List<CacheIndexType>>>(sFileNameCacheIndexBlock, ref this.m_vCacheIndexBlockList);
            bSuccess &= LoadFromPersistedCache<ScanProfileBlockCache>(sFileNameBlockCache, ref m_oScanBlockCache);

            // The survey reference is set whether or not the loads succeed.
            m_oSurveyRef = oSelectedSurvey;

            if (bSuccess)
            {
                this.m_eCacheState = ScanProfileCacheStates.Created;
                return bSuccess;
            }
            else
            {
                this.m_eCacheState = ScanProfileCacheStates.Failure;
                return bSuccess;
            }
            
        }

        /// <summary>
        /// Writes the three block structures under the same prefix; all three are attempted even
        /// after a failure.
        /// </summary>
        internal bool SaveToPersistedCache(string sCachePersistenceFile)
        {
            string sFileNameCacheIndexBlock;
            string sFileNameBlockCache;
            string sFileNamePositionTrackBlock;
            
            ConstructFileNamesFromCachePersistenceIdentifiers(sCachePersistenceFile,
                out sFileNameCacheIndexBlock,
                out sFileNameBlockCache,
                out sFileNamePositionTrackBlock);


            bool bSuccess = SavePersistedCache<SortedList<int, List<EVector3D>>>(sFileNamePositionTrackBlock, ref this.m_vPositionTrackBlockList);
            bSuccess &= SavePersistedCache<SortedList<int, List<CacheIndexType>>>(sFileNameCacheIndexBlock, ref this.m_vCacheIndexBlockList);
            bSuccess &= SavePersistedCache<ScanProfileBlockCache>(sFileNameBlockCache, ref m_oScanBlockCache);

            return bSuccess;
        }

        /// <summary>
        /// Appends fixed suffixes to the given prefix, so "abc" yields "abcPosition.Cache",
        /// "abcIndex.Cache" and "abcBlock.Cache".
        /// </summary>
        private static void ConstructFileNamesFromCachePersistenceIdentifiers(string sCachePersistenceFile, 
                    out string sFileNameCacheIndexBlock, 
                    out string sFileNameBlockCache, 
                    out string sFileNamePositionTrackBlock)
        {
            sFileNamePositionTrackBlock = sCachePersistenceFile + "Position.Cache";
            sFileNameCacheIndexBlock = sCachePersistenceFile + "Index.Cache";
            sFileNameBlockCache = sCachePersistenceFile + "Block.Cache";
        }

        public string GetSurveyName()
        {
            if (m_oSurveyRef != null)
            {
                return ((Alvetro.Common.Model.Base)m_oSurveyRef.EModel).Name;
            }
            else
            {
                return string.Empty;
            }
        }

        internal bool SavePersistedCache<T>(string sPersistenceFile, ref T objToPersist)
        {
            bool bSuccess = true;
            // FileMode.Create overwrites an existing file, so a failed write leaves that file
            // replaced.
            using (FileStream saveFile = new FileStream(sPersistenceFile, FileMode.Create))
            {
                BinaryFormatter binFormater = new BinaryFormatter();

                try
                {
                    binFormater.Serialize(saveFile, objToPersist);

                }
                catch (SerializationException)
                {
                    bSuccess = false;
                }
                finally
                {
                    saveFile.Close();
                }
            }

            return bSuccess;
        }

        internal bool LoadFromPersistedCache<T>(string sPersistenceFile, ref T objToPersist)
        {
            bool bSuccess = true;
            // Opening happens outside the try, so a missing or locked file throws to the caller.
            // Only errors while deserializing give false.
            using (FileStream loadFile = new FileStream(sPersistenceFile, FileMode.Open))
            {
                try
                {
                    BinaryFormatter binFormater = new BinaryFormatter();
                    // Assigned only after a successful cast, so on failure the caller's object
                    // stays unchanged.
                    objToPersist = (T)binFormater.Deserialize(loadFile);
                }
                catch (Exception)
                {
                    bSuccess = false;
                }
                finally
                {
                    loadFile.Close();
                }
            }

            return bSuccess;
        }
    }
}
