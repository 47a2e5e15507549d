/*
 * Appends log lines to a text file and can roll over to a new file with a timestamp suffix once a
 * time or size limit is exceeded. The path is built from a base name plus an optional split
 * suffix. Every path change clears headerCreated, so the next write adds a header if the file does
 * not exist yet. Log checks the split conditions first, then writes the header if needed, and then
 * appends the line. Any exception in that sequence is reported through WriteFailed. Splitting on
 * or off, the condition and the limit are editable in the grid and serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;

namespace NaviModel.Live_Data.Live_Data_Logger {
    internal class FileLogger : Logger {
        private enum FILE_SPLIT_CONDITION {
            TIME,
            SIZE,
        }

        /// <summary>
        /// Optional header producer. When it is null, a default header is built from the logged
        /// objects.
        /// </summary>
        public Func<string> GetCustomLoggingHeader;

        /// <summary>
        /// Holds every enum value so the grid list offers all split conditions.
        /// </summary>
        private List<FILE_SPLIT_CONDITION> fileSplitConditions;
        private int splitConditionValue = 1;
        private string logLocationSplitExtension = "";
        private string logLocationName;
        private string logLocation;
        /// <summary>
        /// Cleared on every path change and set by CreateHeader, so the header is checked once per
        /// file rather than once per line.
        /// </summary>
        private bool headerCreated = false;
        private bool splitFile = false;
        /// <summary>
        /// Set when splitting is switched on, so the next Log moves to a fresh timestamped file at
        /// once.
        /// </summary>
        private bool splitFileFlipped = false;
        private FILE_SPLIT_CONDITION fileSplitCondition = FILE_SPLIT_CONDITION.TIME;


        public FileLogger(string logLocation) {
            logLocationName = Path.GetFullPath(logLocation);
            SetLogLocation();
            InitializeFileSplitOptions();
            protocolName = "File";
        }

        private void InitializeFileSplitOptions() {
            fileSplitConditions = new List<FILE_SPLIT_CONDITION>();
            foreach (FILE_SPLIT_CONDITION condition in Enum.GetValues(typeof(FILE_SPLIT_CONDITION))) {
                fileSplitConditions.Add(condition);
            }
        }

        private void CreateHeader() {
            // A header is written only for a new file. Appending to an existing file adds no
            // second header, yet headerCreated is still set.
            if (!File.Exists(logLocation)) {
                string header;
                if (GetCustomLoggingHeader != null)
                    header = GetCustomLoggingHeader();
                else
                    header = CreateDefaultLoggingHeader();

                LogHeader(header);
            }

            headerCreated = true;
        }

        /// <summary>
        /// Builds '#', then the date-time, then a comma before each link string, e.g.
        /// "#&lt;time&gt;,A,B". The builder is never empty after '#', so every object gets a comma.
        /// The lock keeps the list stable while it is read.
        /// </summary>
        private string CreateDefaultLoggingHeader() {
            lock (objectsToLog) {
                StringBuilder headerBuilder = new StringBuilder();
                headerBuilder.Append('#');
                AppendDateTime(headerBuilder);

                foreach (var obj in objectsToLog) {
                    if (headerBuilder.Length > 0)
                        headerBuilder.Append(',');

                    string isoString = obj.getLinkString();
                    headerBuilder.Append(isoString);
                }
                return headerBuilder.ToString();
            }
        }

        private void LogHeader(string header) {
            File.AppendAllLines(logLocation, new[] { header });
        }

        /// <summary>
        /// Switching on defers the new file to the next Log. Switching off drops the suffix and
        /// returns to the base path. The change is always accepted.
        /// </summary>
        private bool SplitFilePreChanged(object oldValue, object newValue) {
            if ((bool)newValue) {
                splitFileFlipped = true;
            }
            else {
                this.logLocationSplitExtension = "";
                SetLogLocation();
            }

            return true;
        }

        /// <summary>
        /// Rejects negative limits. Zero is accepted.
        /// </summary>
        private bool SplitConditionPreChanged(object oldValue, object newValue) {
            if ((int)newValue < 0) {
                return false;
            }

            return true;
        }

        private void SetLogLocationSplitExtension(string @extension) {
            logLocationSplitExtension = @extension;
            SetLogLocation();
        }

        /// <summary>
        /// Divides by 1024 twice: 5,242,880 bytes gives 5.0 MB.
        /// </summary>
        private double ConvertBytesToMegabytes(long bytes) {
            return (bytes / 1024f) / 1024f;
        }

        #region Logger interface methods

        protected override void CleanUp() { }

        #endregion


        #region "Serialize"
        public override void SetLogLocation(EUri uri) {
            logLocationName = Path.GetFullPath(uri.ToString().Substring(7).Insert(1, ":"));
            SetLogLocation();
        }

        /// <summary>
        /// Rebuilds the path as the name without its extension, plus "_" and the suffix when there
        /// is one, plus the extension. With suffix S, "C:\logs\data.csv" becomes
        /// "C:\logs\data_S.csv".
        /// </summary>
        private void SetLogLocation() {
            var file_extension = Path.GetExtension(logLocationName);
            var file_name = logLocationName.RemoveEnding(file_extension);
            var locationNameWithExtension = logLocationSplitExtension == ""
                ? file_name
                : file_name + "_" + logLocationSplitExtension;

            var timedLocationName = locationNameWithExtension + file_extension;

            logLocation = timedLocationName;
            headerCreated = false;
        }
        #endregion

        protected override void Log(string text) {
            try {
                if (splitFile) {
                    if (splitFileFlipped) {
                        // The pending switch is handled before the condition checks, so turning
                        // splitting on always starts a new file first.
                        SetLogLocationSplitExtension(DateTime.Now.ToISO8601File());
                        splitFileFlipped = false;
                    }

                    switch (fileSplitCondition) {
                        case FILE_SPLIT_CONDITION.TIME:
                            // Strictly greater: with a limit of 1 the file rolls once more than 1
                            // minute has passed since startOfLog. The clock then restarts.
                            if ((DateTime.Now - startOfLog).TotalMinutes > splitConditionValue) {
                                SetLogLocationSplitExtension(DateTime.Now.ToISO8601File());
                                startOfLog = DateTime.Now;
                            }
                            break;
                        case FILE_SPLIT_CONDITION.SIZE:
                            // A file that does not exist yet counts as 0 MB. With a limit of 1, a
                            // 1.2 MB file rolls to a new one, and the new, small file passes the
                            // next check.
                            double fileSizeMB = 0;
                            if (File.Exists(logLocation)) {
                                fileSizeMB = ConvertBytesToMegabytes(new FileInfo(logLocation).Length);
                            }
                            if (fileSizeMB > splitConditionValue) {
                                SetLogLocationSplitExtension(DateTime.Now.ToISO8601File());
                            }
                            break;
                    }
                }


                // Runs after any split, so a newly named file gets its header before its first
                // line.
                if (!headerCreated)
                    CreateHeader();

                File.AppendAllLines(logLocation, new[] { text });
            }
            catch (Exception) {
                WriteFailed();
            }
        }

        #region "Grid handling"

        /// <summary>
        /// Entries added between SetClientObject and RestoreClientObject bind to this logger's
        /// fields. Split options appear only while splitting is on. Both value entries edit the
        /// same splitConditionValue, read as minutes or megabytes depending on the condition.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            base.GetDynamicGrid(dgc);
            SetClientObject(dgc, this);
            dgc.addCategory(protocolName + " logger");
            var splitOption = dgc.addBool("Split file", "splitFile", "Indicates whether file should be automatically split when a condition is met");
            splitOption.onPreChanged += SplitFilePreChanged;
            if (splitFile) {
                dgc.addCategory("File split options");
                dgc.addList("Split condition", "fileSplitCondition", fileSplitConditions, "List of possible split conditions that the file can be split on");
                switch (fileSplitCondition) {
                    case FILE_SPLIT_CONDITION.TIME:
                        var entry = dgc.addInt("Time interval", "splitConditionValue", "min", 1, "Time interval in minutes before file is split").setReadOnly(false);
                        entry.onPreChanged += SplitConditionPreChanged;
                        break;
                    case FILE_SPLIT_CONDITION.SIZE:
                        var entryMB = dgc.addInt("File size", "splitConditionValue", "MB", 1, "File size in megabytes before file is split").setReadOnly(false);
                        entryMB.onPreChanged += SplitConditionPreChanged;
                        break;
                }
            }
            RestoreClientObject(dgc);
        }

        #endregion

        /// <summary>
        /// Fields are read or written after the base logger's data, in this fixed order.
        /// </summary>
        public override void Serialize(ESerializer ser) {
            base.Serialize(ser);
            ser.SerializeBool(ref splitFile, "SplitFile", false);
            ser.SerializeBool(ref splitFileFlipped, "SplitFileFlipped", false);
            ser.SerializeInt(ref splitConditionValue, "SplitConditionValue");
            ser.SerializeEnum(ref fileSplitCondition, "FileSplitCondition");
        }
    }
}
