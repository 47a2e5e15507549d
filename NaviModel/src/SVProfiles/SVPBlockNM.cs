/*
 * Gathers the raw survey points of one source block into a range summary. The first point sets the
 * block's ID, name, path and parsed start and end times from the survey database. Each later point
 * with the same source ID widens the beam bounding box, the head index range and the scan-time
 * offset range. The public times are the parsed block start plus those millisecond offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.SVProfiles;

namespace NaviModel.SVProfiles
{
    public class SVPBlockNM : ISVPBlock
    {
        private int _blockID;
        private string _blockName;
        private string _neBlockStartTime;
        private string _neBlockEndTime;
        private string _neBlockPath;
        private DateTime _blockStartTime;
        private DateTime _blockEndTime;
        private uint _headIndexMax;
        private uint _timeIntervalStart;
        private uint _timeIntervalEnd;
        /// <summary>
        /// Starts at uint.MaxValue so that the first Math.Min takes the record's head index, while
        /// _headIndexMax starts at 0 for the matching Math.Max.
        /// </summary>
        private uint _headIndexMin = uint.MaxValue;
        private EBoundingBox _beamsBoundingBox = new EBoundingBox();
        private List<NMSVProfile> _svProfilesAssociatedWithBlockList = new List<NMSVProfile>();

        public SVPBlockNM(DBSurvey survey, object dbRecord, object dbRecordInfo)
        {
            Add(survey, dbRecord, dbRecordInfo);
        }

        private void Add(DBSurvey survey, object dbRecord, object dbRecordInfo)
        {
            DatabaseRecord record = (DatabaseRecord)dbRecord;
            _blockID = record.sourceID;
            rawPointInfo info = (rawPointInfo)dbRecordInfo;
            _timeIntervalStart = info.scanTime_ms;
            _timeIntervalEnd = info.scanTime_ms;
            _beamsBoundingBox.Add(record.ToEVector3D_m());
            _blockName = survey.tree.db.getFileName(_blockID);

            _neBlockStartTime = survey.tree.db.getNEBlockStartTime(_blockID);
            // If the string does not parse, DateTime.MinValue is used, so StartTime, EndTime and
            // CenterTime become plain offsets from DateTime.MinValue.
            if (SVPHelper.TryParseDtmDateTimeString(_neBlockStartTime, out DateTime startTime))
                _blockStartTime = startTime;
            else
                _blockStartTime = DateTime.MinValue;

            _neBlockEndTime = survey.tree.db.getNEBlockEndTime(_blockID);
            if (SVPHelper.TryParseDtmDateTimeString(_neBlockEndTime, out DateTime endTime))
                _blockEndTime = endTime;
            else
                _blockEndTime = DateTime.MinValue;

            _neBlockPath = survey.tree.db.getNaviEditPathForBlock(_blockID);
            // Passing the first record through TryUpdate sets the head index range, which none of
            // the assignments above touch.
            TryUpdate((object)record, dbRecordInfo);
        }

        public int ID => _blockID;

        public string Name => _blockName;

        /// <summary>
        /// The offset goes through Convert.ToInt32, so it must fit in an int. Example: a block
        /// start of 10:00:00 with offsets of 1500 and 4500 ms gives a StartTime of 10:00:01.5 and
        /// an EndTime of 10:00:04.5.
        /// </summary>
        public DateTime StartTime => _blockStartTime.Add(new TimeSpan(0, 0, 0, 0, Convert.ToInt32(_timeIntervalStart)));

        public DateTime EndTime => _blockStartTime.Add(new TimeSpan(0, 0, 0, 0, Convert.ToInt32(_timeIntervalEnd)));

        /// <summary>
        /// The offsets are summed as uint and then halved by integer division, so 1500 and 4500 ms
        /// give 3000 ms, which is 10:00:03.
        /// </summary>
        public DateTime CenterTime => _blockStartTime.Add(new TimeSpan(0, 0, 0, 0, Convert.ToInt32(_timeIntervalStart + _timeIntervalEnd) / 2));

        public TimeSpan Duration => EndTime - StartTime;

        public uint GetScanTimeOffsetStart_ms()
        {
            return _timeIntervalStart;
        }

        public uint GetScanTimeOffsetEnd_ms()
        {
            return _timeIntervalEnd;
        }

        public bool TryUpdate(object dbRecord, object dbRecordInfo)
        {
            DatabaseRecord record = (DatabaseRecord)dbRecord;
            rawPointInfo info = (rawPointInfo)dbRecordInfo;
            return TryUpdate(record, info);
        }

        public EBoundingBox BeamsInProfileBoundingBox => new EBoundingBox(_beamsBoundingBox);

        /// <summary>
        /// Returns false and changes nothing for a record from another block. Otherwise it only
        /// widens the ranges: with offsets of 1500 to 4500 ms, a record at 900 ms moves the start
        /// to 900. A repeated record leaves every range unchanged.
        /// </summary>
        private bool TryUpdate(DatabaseRecord dbRecord, rawPointInfo dbRecordInfo)
        {
            if (_blockID != dbRecord.sourceID)
                return false;

            _beamsBoundingBox.Add(dbRecord.ToEVector3D_m());
            _headIndexMin = Math.Min(_headIndexMin, dbRecordInfo.headIndex);
            _headIndexMax = Math.Max(_headIndexMax, dbRecordInfo.headIndex);
            _timeIntervalStart = Math.Min(_timeIntervalStart, dbRecordInfo.scanTime_ms);
            _timeIntervalEnd = Math.Max(_timeIntervalEnd, dbRecordInfo.scanTime_ms);
            return true;
        }

        /// <summary>
        /// Clear runs first, so if an element is not an NMSVProfile, the cast throws after the old
        /// links are gone.
        /// </summary>
        public void UpdateLinkedSVProfiles(List<object> svProfilesUsedBySurveyBlockList)
        {
            _svProfilesAssociatedWithBlockList.Clear();
            _svProfilesAssociatedWithBlockList.AddRange(svProfilesUsedBySurveyBlockList.Select(x => (NMSVProfile)x));
        }

        public List<object> GetLinkedProfiles()
        {
            // A new list is returned on each call, so callers cannot change the block's own list
            // through it.
            return _svProfilesAssociatedWithBlockList.Cast<object>().ToList();
        }
    }
}
