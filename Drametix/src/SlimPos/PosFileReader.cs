using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Drametix.Collections;
using Drametix.MsgFormat;
using Drametix.SlimPos.Cpio;
using JetBrains.Annotations;

namespace Drametix.SlimPos
{
    /// <summary>
    /// Reader for POSPac files
    /// </summary>
    public sealed class PosFileReader : IDisposable
    {
        /// <summary>
        /// Name of the file part storing a description of the data
        /// </summary>
        public const string DescriptionFile = "description";

        /// <summary>
        /// The format of a group file
        /// </summary>
        public const string GroupFile = "group{0}";

        private readonly DescribedData m_Definition;
        private readonly int m_TotalRecords;
        private readonly PosGroupReader[] m_Groups;
        private bool m_UsingTimeIndex;
        private int m_CurrentIndex;
        private int m_CurrentRecord;
        private readonly byte[] m_Buffer;
        private readonly FileStream m_Stream;
        private List<Timed<int>> m_TimeRecordPairs;

        /// <summary>
        /// Initializes a new instance of the <see cref="PosFileReader"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <exception cref="System.IO.InvalidDataException">
        /// Unable to decode description in pos file.
        /// or
        /// Unable to find pos group  + index
        /// </exception>
        public PosFileReader([NotNull] string filePath)
        {
            // The stream is opened before any validation; if the constructor throws, it and the
            // group readers made so far are disposed before the exception is passed on.
            m_Stream = File.OpenRead(filePath.NotNull("filePath"));
            var groups = new Collection<PosGroupReader>();
            try
            {
                var entries = CpioReader.ReadHeaders(m_Stream).ToArray();

                var description = PosDescriptionReader.GetDescriptionFromPosFile(m_Stream, entries);

                var rawDefinition = PosDescriptionReader.Read(description);
                if (rawDefinition == null)
                    throw new InvalidDataException("Unable to decode description in pos file.");

                int index = 0;

                // Walk all groups and read the definition & prepare group readers
                // Group files are matched by position, so the nth definition group must be stored as
                // entry "group{n}".
                foreach (var group in rawDefinition.Groups)
                {
                    var groupFileName = string.Format(CultureInfo.InvariantCulture, GroupFile, index);
                    var groupFile = entries.SingleOrDefault(x => x.Name == groupFileName);
                    if (groupFile == null)
                        throw new InvalidDataException("Unable to find pos group " + index);

                    var reader = new PosGroupReader(groupFile, group, filePath);
                    groups.Add(reader);
                    ++index;
                }

                m_Groups = groups.ToArray();
                m_Definition = new DescribedData(rawDefinition.ToSingleDefinition());

                // Verify group consistency
                m_TotalRecords = groups.First().NumberOfRecords;
                // The combined record buffer is filled by concatenating each group's bytes, so their
                // sizes must add up exactly to the combined definition size.
                if (groups.Sum(x => x.RecordSize) != m_Definition.DataSize)
                    throw new InvalidDataException("Size of groups does not match total record size.");

                m_Buffer = new byte[m_Definition.DataSize];
                // Loads the first non-deleted record so Definition holds valid data immediately after
                // construction.
                FirstRecord();
            }
            catch
            {
                m_Stream.Dispose();
                foreach (var group in groups)
                    group.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Definition
        /// </summary>
        [NotNull]
        public DescribedData Definition
        {
            get { return m_Definition; }
        }

        /// <summary>
        /// Total number of records
        /// </summary>
        public int TotalRecords
        {
            get { return m_TotalRecords; }
        }

        public int CurrentRecord
        {
            get { return m_CurrentRecord; }
        }

        /// <summary>
        /// Indicates whether this file is currently using a time based index or a index based
        /// on records.
        /// </summary>
        public bool UsingTimeIndex
        {
            get { return m_UsingTimeIndex; }
        }

        /// <summary>
        /// Whether this reader is using an internal record index, or a time based index 
        /// </summary>
        /// <param name="usingTimeIndex">if set to <c>true</c> [using time index].</param>
        public void UseTimeIndex(bool usingTimeIndex)
        {
            // Resets the position in the time list; the current record is not moved until a
            // navigation call is made.
            m_CurrentIndex = 0;
            if (usingTimeIndex)
                CacheRecordTimes();

            m_UsingTimeIndex = usingTimeIndex;
        }

        /// <summary>
        /// Moves to first record
        /// </summary>
        public bool FirstRecord()
        {
            if (m_UsingTimeIndex)
            {
                if (m_TimeRecordPairs.Count == 0)
                    return false;
                m_CurrentIndex = 0;
                return MoveToRecord(m_TimeRecordPairs[m_CurrentIndex].Value);
            }

            // If record 0 is deleted, falls forward to the next readable record.
            return MoveToRecord(0) || NextRecord();
        }

        /// <summary>
        /// Moves to next record
        /// </summary>
        public bool NextRecord()
        {
            if (m_UsingTimeIndex)
            {
                if (m_CurrentIndex >= m_TimeRecordPairs.Count - 1)
                    return false;
                return MoveToRecord(m_TimeRecordPairs[++m_CurrentIndex].Value);
            }
            
            // Only try as many times as we have records (we still havent checked our position
            int numberOfTries = m_TotalRecords - m_CurrentRecord - 1;
            for (int tryNumber = 1; tryNumber <= numberOfTries; tryNumber ++)
            {
                if (MoveToRecord(m_CurrentRecord + 1))
                    return true;
                // Just try again with the next record - we dont update index
            }
            return false;
        }

        /// <summary>
        /// Moves to previous record
        /// </summary>
        public bool PreviousRecord()
        {
            if (m_UsingTimeIndex)
            {
                if (m_CurrentIndex == 0)
                    return false;
                return MoveToRecord(m_TimeRecordPairs[--m_CurrentIndex].Value);
            }

            // Only try as many times as we have records (we still havent checked our position
            int numberOfTries = m_CurrentRecord;
            for (int tryNumber = 1; tryNumber <= numberOfTries; tryNumber++)
            {
                if (MoveToRecord(m_CurrentRecord - 1))
                    return true;
                // Just try again with the previous record - we dont update index
            }
            return false;
        }

        /// <summary>
        /// Moves to last record
        /// </summary>
        public bool LastRecord()
        {
            if (m_UsingTimeIndex)
            {
                if (m_TimeRecordPairs.Count == 0)
                    return false;
                m_CurrentIndex = m_TimeRecordPairs.Count - 1;
                return MoveToRecord(m_TimeRecordPairs[m_CurrentIndex].Value);
            }
            
            // If the last record is deleted, falls back to the nearest earlier readable record.
            return MoveToRecord(m_TotalRecords - 1) || PreviousRecord();
        }

        /// <summary>
        /// Moves to specific record
        /// </summary>
        public bool MoveToRecord(int record)
        {
            if (record >= m_TotalRecords || record < 0)
                return false;

            // Set before the deletion check so the record stepping in NextRecord and
            // PreviousRecord can skip deleted records.
            m_CurrentRecord = record;

            int index = 0;
            foreach (var group in m_Groups)
            {
                // A record deleted in any group is treated as absent; the buffer may then be
                // partly overwritten by earlier groups.
                if (group.IsDeleted(record))
                    return false;

                group.ReadBytes(record, index, m_Buffer);
                index += group.RecordSize;
            }
            m_Definition.SetDataDirect(m_Buffer);
            return true;
        }

        /// <summary>
        /// Get the time range for this dataset, this method requires us to have the GPS time indexes loaded
        /// </summary>
        /// <param name="start">The first record time</param>
        /// <param name="end">The last record time</param>
        public void GetTimeRange(out DateTime start, out DateTime end)
        {
            if (m_TotalRecords == 0)
                throw new InvalidOperationException("The file does not contain any records");
            // Throws if no group has a time field; loads and sorts all record times on first use.
            CacheRecordTimes();

            start = m_TimeRecordPairs.First().Time;
            end = m_TimeRecordPairs.Last().Time;
        }

        /// <summary>
        /// Moves the file pointer to the last entry at or before the time in the parameter.
        /// </summary>
        /// <param name="time">A time</param>
        public bool MoveToRecord(DateTime time)
        {
            CacheRecordTimes();

            // Find the closest record to the field time
            // The timestamps may not be unique
            int index = m_TimeRecordPairs.BinarySearch(new Timed<int>(time, -1), new ComparerTimed<int>());
            if (index < 0)
                index = ~index - 1;

            if (index >= 0 && index < m_TimeRecordPairs.Count)
                return MoveToRecord(m_TimeRecordPairs[index].Value);

            return false;
        }

        /// <summary>
        /// Releases the file stream and the group readers
        /// </summary>
        public void Dispose()
        {
            m_Stream.Dispose();
            foreach (var group in m_Groups)
                group.Dispose();
        }

        private sealed class Timed<T> where T : struct
        {
            private readonly DateTime m_Time;
            private readonly T m_Value;

            public Timed(DateTime time, T value)
            {
                m_Time = time;
                m_Value = value;
            }

            /// <summary>
            /// The time field as DateTime UTC
            /// </summary>
            public DateTime Time
            {
                get { return m_Time; }
            }

            /// <summary>
            /// The original value
            /// </summary>
            public T Value
            {
                get { return m_Value; }
            }
        }

        private sealed class ComparerTimed<T> : Comparer<Timed<T>> where T : struct
        {
            public override int Compare(Timed<T> x, Timed<T> y)
            {
                if (x == null)
                {
                    if (y != null)
                        return -1;
                    return 0;
                }

                if (y == null)
                    return 1;

                return x.Time.CompareTo(y.Time);
            }
        }
        
        /// <summary>
        /// Tries to create the PosFileReader for the file at the given filepath.
        /// </summary>
        /// <param name="filePath">file path</param>
        public static bool CanOpen([NotNull] string filePath)
        {
            ArgumentHelper.AssertNotNull(filePath, "filePath");

            try
            {
                // Opening the file fully, including parsing and group checks, is the test; any
                // exception means it cannot be opened.
                using (new PosFileReader(filePath))
                    return true;
            }
            catch (Exception) { return false; }
        }

        private void CacheRecordTimes()
        {
            // If we have not previously sorted the time indexes
            if (m_TimeRecordPairs == null)
            {
                // Find the (first) group where there are time stamps
                var groupWithTime = m_Groups.FirstOrDefault(x => x.TimeFields.Length > 0);
                if (groupWithTime == null)
                    throw new InvalidOperationException("The file does not contain a time field");

                // read through all records picking out the time and matching it against the record number
                m_TimeRecordPairs = new List<Timed<int>>();
                // Only the time group is read, into its own buffer at offset 0, leaving the
                // current record untouched.
                var buffer = new byte[groupWithTime.RecordSize];
                for (var i = 0; i < m_TotalRecords; i++)
                {
                    if (groupWithTime.IsDeleted(i))
                        continue;

                    groupWithTime.ReadBytes(i, 0, buffer);
                    // Convert the raw time value to a DateTime
                    var time = StarfixTime.ToDateTime((double) groupWithTime.TimeFields[0].Value);
                    m_TimeRecordPairs.Add(new Timed<int>(time, i));
                }
                // The sort makes the binary search and the first and last time range valid;
                // deleted records are left out.
                m_TimeRecordPairs.Sort(new ComparerTimed<int>());
            }
        }
    }
}
