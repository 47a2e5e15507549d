/*
 * Provides shared date and time format strings and helpers for tide export. It offers a check that
 * all ports share one UTC offset, and a time helper that snapshots the PC clock and pairs its UTC
 * time with a chosen offset. It also offers a container that holds one curve's name, position and
 * timed tide values. TideExporterNaviEditAutoForm builds one container per painter line and passes
 * the same time helper and UTC flag to each.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Tide
{
    public class TideHelper
    {
        public const String DateTimeFormat = "yyyy/MM/dd HH:mm:ss";
        public const String DateTimeFormatHHmm = "yyyy/MM/dd HH:mm";
        public const String TimeFormat24h_HHmm = "HH:mm";
        public const String TimeFormat24h_HHmmss = "HH:mm:ss";

        /// <summary>
        /// Returns false for an empty list and true for a single port; otherwise it compares every
        /// port's offset with the first one, so offsets of 1, 1 and 2 hours give false at the
        /// third.
        /// </summary>
        public static bool HasConsistentUtcTimeOffset(List<PortList> graphInfoList)
        {
            

            int nPorts = graphInfoList.Count;
            if (nPorts <= 0)
                return false;
            else if (nPorts == 1)
                return true;

            bool consistent = true;
            TimeSpan timeOffset = graphInfoList.First().UTCTimeOffset_hours;
            foreach(var g in graphInfoList)
            {
                if(g.UTCTimeOffset_hours.CompareTo(timeOffset) != 0)
                {
                    consistent = false;
                    break;
                }
            }
            return consistent;
        }

        public class UtcAndLocalTimeHelper
        {

            private DateTime timeUTC;
            private DateTime timeLocalPC;
            private TimeSpan timeUTCOffset;

            public UtcAndLocalTimeHelper()
            {
                // The PC clock is read once, so UtcTime and LocalPCTime keep that instant for the
                // helper's lifetime; the offset is local minus UTC, passed through total hours.
                DateTime localTimeOnPC = DateTime.Now;
                timeLocalPC = localTimeOnPC;
                timeUTC = timeLocalPC.ToUniversalTime();
                timeUTCOffset = TimeSpan.FromHours(timeLocalPC.Subtract(timeUTC).TotalHours);
            }

            /// <summary>
            /// Keeps the PC time snapshot taken by the parameterless constructor but replaces its
            /// offset with the given one.
            /// </summary>
            public UtcAndLocalTimeHelper(TimeSpan utcTimeOffset) : this()
            {
                this.timeUTCOffset = TimeSpan.FromMilliseconds(utcTimeOffset.TotalMilliseconds);
            }

            public TimeSpan UtcOffsetLocalPC
            {
                get { return timeLocalPC.Subtract(timeUTC); }
            }

            public TimeSpan UtcOffset
            {
                get { return timeUTCOffset; }
            }

            public double UtcOffsetLocalPCTotalHours
            {
                get { return timeLocalPC.Subtract(timeUTC).TotalHours; }
            }

            public double UtcOffsetTotalHours
            {
                get { return timeUTCOffset.TotalHours; }
            }

            public DateTime UtcTime
            {
                get { return timeUTC; }
            }

            public DateTime LocalPCTime
            {
                get { return timeLocalPC; }
            }

            /// Local time specified by UTC time and utc offset provided.
            public DateTime LocalTime
            {
                // For example, with a UTC snapshot of 10:00 and an offset of 2 hours this gives
                // 12:00, whatever the PC's own offset is.
                get { return timeUTC.Add(UtcOffset); }
            }

            public bool HasUtcOffset
            {
                get { return Math.Abs(UtcOffset.TotalMilliseconds) < 1E-09; }
            }

            public bool HasUtcOffsetLocalPC
            {
                get { return Math.Abs(TimeSpan.FromHours(UtcOffsetLocalPCTotalHours).TotalMilliseconds) < 1E-09; }
            }
        }

        public class TideExportContainer
        {
            String name;
            EVector2D pos;
            UtcAndLocalTimeHelper timeInfo;
            bool tidalGraphUseUtcTime = true;

            /// <summary>
            /// Each entry pairs a sample time with its tide value, kept in the order Add was
            /// called.
            /// </summary>
            List<(DateTime time, double value)> tideMeasurementList = new List<(DateTime time, double value)>();

            public TideExportContainer(String name, EVector2D pos, UtcAndLocalTimeHelper timeInfo, bool tidalGraphUseUtcTime)
            {
                this.name = name;
                this.pos = new EVector2D(pos);
                this.timeInfo = timeInfo;
                this.tidalGraphUseUtcTime = tidalGraphUseUtcTime;
            }

            public String Name
            {
                get { return name; }
            }

            public EVector2D Position
            {
                get { return pos; }
            }

            public bool HasUtcOffset
            {
                get { return timeInfo.HasUtcOffset; }
            }

            /// <summary>
            /// Both start times come from the shared time helper's snapshot, not from the stored
            /// measurements.
            /// </summary>
            public DateTime StartTimeUtc
            {
                get { return timeInfo.UtcTime; }
            }

            public DateTime StartTimeLocal
            {
                get { return timeInfo.LocalTime; }
            }

            public void Clear()
            {
                this.tideMeasurementList.Clear();
            }

            public void Add(DateTime time, double tide)
            {
                var data = (time, tide);
                this.tideMeasurementList.Add(data);
            }

            /// <summary>
            /// Returns the internal list itself, so changes made by the caller alter this
            /// container's data.
            /// </summary>
            public List<(DateTime time, double value)> GetTidalData()
            {
                return tideMeasurementList;
            }

            /// <summary>
            /// Reports the UTC flag given at construction; this class does not convert the stored
            /// times.
            /// </summary>
            public bool TidalDataInUtc
            {
                get
                {
                    return tidalGraphUseUtcTime;
                }
            }
        }
    }
}
