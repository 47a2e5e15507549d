/*
 * Selection filter that passes profiles whose UTC timestamp lies strictly inside a start/end
 * interval, and leaves sample lists unchanged. Both constructors and SetTimeInterval store the
 * interval. The explicit ones validate it first, while the default constructor uses the day ending
 * at the current UTC time.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.SVProfiles
{
    public class SVPSelectionFilterTimeRange : ISVPSelectionFilter, ICloneable
    {
        private DateTime _startTime_utc;
        private DateTime _endTime_utc;

        public SVPSelectionFilterTimeRange()
        {
            _startTime_utc = DateTime.UtcNow.AddDays(-1);
            _endTime_utc = DateTime.UtcNow;
        }

        public SVPSelectionFilterTimeRange(DateTime startTime_utc, DateTime endTime_utc)
        {
            ValidateUTCTimeRange(startTime_utc, endTime_utc);
            _startTime_utc = startTime_utc;
            _endTime_utc = endTime_utc;
        }

        /// <summary>
        /// Requires DateTimeKind.Utc on both bounds and an end not before the start. Equal bounds
        /// pass validation, even though Filter's strict comparisons then accept no profile.
        /// </summary>
        private static void ValidateUTCTimeRange(DateTime startTime_utc, DateTime endTime_utc)
        {
            if (startTime_utc.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("Start time must be in UTC", "startTime_utc");
            }

            if (endTime_utc.Kind!=DateTimeKind.Utc)
            {
                throw new ArgumentException("End time must be in UTC", "endTime_utc");
            }
            if (endTime_utc < startTime_utc)
            {
                throw new ArgumentException("End time must be greater than or equal to start time");
            }
        }

        public void SetTimeInterval(DateTime startTime_utc, DateTime endTime_utc)
        {
            ValidateUTCTimeRange(startTime_utc, endTime_utc);
            _startTime_utc = startTime_utc;
            _endTime_utc = endTime_utc;
        }

        public DateTime StartTime_utc
        {
            get
            {
                return _startTime_utc;
            }
        }

        public DateTime EndTime_utc
        {
            get
            {
                return _endTime_utc;
            }
        }

        #region ISelectionFilter Members

        public string FilterName
        {
            get { return "Time range filter"; }
        }

        /// <summary>
        /// An iterator: the interval fields are read during enumeration, so changing the interval
        /// before iterating changes the result. A profile stamped exactly at either bound is
        /// excluded.
        /// </summary>
        public IEnumerable<ISVProfile> Filter(IEnumerable<ISVProfile> profiles)
        {
            foreach(ISVProfile profile in profiles)
            {
                if(_startTime_utc < profile.TimeStamp_utc &&
                    profile.TimeStamp_utc < _endTime_utc)
                {
                    yield return profile;
                }
            }
        }

        public SortedList<double, SVPSamplesAtDepth> Filter(SortedList<double, SVPSamplesAtDepth> profileSortedList)
        {
            return profileSortedList;
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // The default constructor's interval is replaced right after by SetTimeInterval, which
            // also revalidates the copied bounds.
            SVPSelectionFilterTimeRange clonedFilter = new SVPSelectionFilterTimeRange();
            // Copies only down to whole seconds, so a start at 10:00:00.750 is cloned as 10:00:00
            // and the clone's interval can differ slightly from the source.
            DateTime startTime = new DateTime(this._startTime_utc.Year, this._startTime_utc.Month, this._startTime_utc.Day,
                this._startTime_utc.Hour, this._startTime_utc.Minute, this._startTime_utc.Second, this._startTime_utc.Kind);
            DateTime endTime = new DateTime(this._endTime_utc.Year, this._endTime_utc.Month, this._endTime_utc.Day,
                this._endTime_utc.Hour, this._endTime_utc.Minute, this._endTime_utc.Second, this._endTime_utc.Kind);
            clonedFilter.SetTimeInterval(startTime, endTime);
            return clonedFilter;
        }

        #endregion
    }
}
