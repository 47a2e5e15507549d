namespace NaviModel.Live_Data.Live_Data_Logger
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Alvetro.Common.AlertCenter;
    using Alvetro.Common.ESerializer;
    using SelroNor;
    using Alvetro.Utils;
    using Alvetro.Utils.AlvetroIO;

    /// <summary>
    /// Base for all live-data loggers. Each instance starts its own background worker when
    /// constructed, and that worker keeps running until CleanUpLogger is called. Subclasses decide
    /// where the text goes by implementing Log, and release their resources in CleanUp.
    /// </summary>
    internal abstract class Logger
    {
        public const double MAX_LOGGING_INTERVAL = 60; // seconds
        public const double MIN_LOGGING_INTERVAL = 0.01;

        /// <summary>
        /// Seconds between records. Only the grid's pre-change handler checks it against the
        /// minimum and maximum. Values that are assigned directly or loaded through Serialize are
        /// not checked.
        /// </summary>
        public double LoggingInterval = 1;
        public bool AddDate = true;
        public bool AddTime = true;
        /// <summary>
        /// Number of decimals used in the "F" format. For example, with 3 the value 12.3456 is
        /// written as "12.346".
        /// </summary>
        public int Resolution = 3;
        protected List<LinkedDouble> objectsToLog = new List<LinkedDouble>();
        protected string packageStartIndicator = "$";
        protected string packageEndIndicator = "";
        protected string protocolName = "Live data";
        protected bool errorOccured;
        protected string errorMessage = "";
        protected DateTime startOfLog;
        private string dateTimeSeparator = ",";
        private string logText = "";
        private List<string> supportedDateFormats;
        private List<string> supportedTimeFormats;
        private DateTime timeOfLog = DateTime.Now;
        private BackgroundWorker logWorker;
        /// <summary>
        /// Holds the grid's previous client object while this logger adds its own entries, so that
        /// RestoreClientObject can put it back afterwards.
        /// </summary>
        private object tempClientObject; // so we can still look at this object's links
        private string selectedDateFormat;
        private string selectedTimeFormat;
        private bool isLogging;

        private double MaxLoggingInterval => MAX_LOGGING_INTERVAL;
        private double MinLoggingInterval => MIN_LOGGING_INTERVAL;

        /// <summary>
        /// Gets or sets a value indicating whether the logger is logging.
        /// </summary>
        public bool IsLogging
        {
            get => this.isLogging;

            set
            {
                // Each assignment of true resets startOfLog, even if the logger was already
                // logging. Serialize writes isLogging directly, so loading a saved state does not
                // reset it.
                var actualNewValue = value;

                if (actualNewValue)
                {
                    this.startOfLog = DateTime.Now;
                }

                this.isLogging = actualNewValue;
            }
        }

        /// <summary>
        /// Set new log location.
        /// </summary>
        /// <param name="uri">Alvetro URI describing location.</param>
        public abstract void SetLogLocation(EUri uri);

        /// <summary>
        /// Initialize the logger.
        /// </summary>
        public Logger()
        {
            this.Initialize();
        }

        /// <summary>
        /// Log and write the text to that location.
        /// </summary>
        /// <param name="text">Text to be written.</param>
        protected abstract void Log(string text);

        /// <summary>
        /// Perform additional clean up.
        /// </summary>
        protected abstract void CleanUp();

        /// <summary>
        /// Create all necessary platforms to allow logging.
        /// </summary>
        private void Initialize()
        {
            this.InitializeLogWorker();
            this.InitializeFormats();
        }

        /// <summary>
        /// Initialize log worker for using logger on separate thread.
        /// </summary>
        private void InitializeLogWorker()
        {
            this.logWorker = new BackgroundWorker();
            this.logWorker.WorkerSupportsCancellation = true;
            this.logWorker.DoWork += this.TryLog;
            this.logWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Initialize various formats for visualizing the log as.
        /// </summary>
        private void InitializeFormats()
        {
            this.InitializeDateFormats();
            this.InitializeTimeFormats();
        }

        /// <summary>
        /// Initiualize supported date formats to be used when logging.
        /// </summary>
        private void InitializeDateFormats()
        {
            this.supportedDateFormats = new List<string>();
            this.supportedDateFormats.Add("yyyy-mm-dd");
            this.supportedDateFormats.Add("yyyy/mm/dd");

            this.selectedDateFormat = this.supportedDateFormats[0];
        }

        /// <summary>
        /// Initialize supported time formats to be used when logging.
        /// </summary>
        private void InitializeTimeFormats()
        {
            this.supportedTimeFormats = new List<string>();
            this.supportedTimeFormats.Add("HH:mm:ss.fff");
            this.supportedTimeFormats.Add("HH:mm:ss");

            this.selectedTimeFormat = this.supportedTimeFormats[0];
        }

        /// <summary>
        /// Attempt to log based on the frequency interval settings.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Provides data for the DoWork event.</param>
        private void TryLog(object sender, DoWorkEventArgs e)
        {
            // The loop ends once cancellation is requested. It also ends once logWorker is null,
            // because null == false evaluates to false.
            while (this.logWorker?.CancellationPending == false)
            {
                if (this.IsLogging)
                {
                    if (this.objectsToLog.Count == 0)
                    {
                        // With nothing selected, the worker polls slowly to avoid spinning.
                        Thread.Sleep(500);
                    }
                    else
                    {
                        // The interval is measured from the end of the previous write. For
                        // example, with an interval of 1 s and a write that takes 0.2 s, records
                        // come about 1.2 s apart.
                        if ((DateTime.Now - this.timeOfLog).TotalSeconds >= this.LoggingInterval)
                        {
                            this.CreateLoggingText();
                            this.Log(this.logText);
                            // The timestamp is taken after Log returns, so the time spent writing
                            // is added to the interval.
                            this.timeOfLog = DateTime.Now;

                            // A subclass raises the error flag during Log. It stops logging once,
                            // and it is cleared here so that a later ResumeLogging is not stopped
                            // again straight away.
                            if (this.errorOccured)
                            {
                                this.IsLogging = false;
                                this.errorOccured = false;
                            }
                        }

                        // Yields the rest of the time slice. The loop keeps polling the clock
                        // until the interval has passed.
                        Thread.Sleep(0);
                    }
                }
                else
                {
                    // Checks every 50 ms for logging to be switched back on.
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Resume logging.
        /// </summary>
        public void ResumeLogging()
        {
            this.IsLogging = true;
        }

        /// <summary>
        /// Pause logging without setting the resounds for why it stopped.
        /// </summary>
        public void PauseLogging()
        {
            this.IsLogging = false;
        }

        /// <summary>
        /// Method to invoke when a write to location fails. Indicates that an error has occured in logger,
        /// and therefore logger should not continue to log in the next log attempt.
        /// </summary>
        protected void WriteFailed()
        {
            this.errorOccured = true;
            this.Alert(AlertAbout.AlertType.Error, "Logging", "Error encountered while logging");
        }

        /// <summary>
        /// Method to invoke when the an attempt at setting a new location has failed.
        /// </summary>
        protected void SetLogLocationFailed()
        {
            this.errorOccured = true;
            this.Alert(AlertAbout.AlertType.Error, "Log Location", "Failed to set new log location");
        }

        /// <summary>
        /// Format alert to be easier to read in the alert center window and create alert with new format.
        /// </summary>
        /// <param name="alertType">Type of alert.</param>
        /// <param name="alertID">Identification specifier for alert.</param>
        /// <param name="message">The message that will be shown in alert window.</param>
        protected void Alert(AlertAbout.AlertType alertType, string alertID, string message)
        {
            AlertAbout.Alert(alertType, this.protocolName + " logger: " + alertID, message);
        }

        /// <summary>
        /// Format message to include the protocol and specifier this logger is initialized with,
        /// to better be able to track which logger returned the message.
        /// </summary>
        /// <param name="message">Message to print to NaviSuiteX console.</param>
        /// <param name="error">Whether or not the message is an error or not.</param>
        protected void PrintLogMessage(string message, bool error = false)
        {
            if (error)
            {
                GlobalSingleton.LogError(this.protocolName + " logger: " + message);
            }
            else
            {
                GlobalSingleton.LogMessage(this.protocolName + " logger: " + message);
            }
        }

        /// <summary>
        /// Set logging text to be ready to asynchronously write to file.
        /// </summary>
        private void CreateLoggingText()
        {
            var loggingText = new StringBuilder();

            // Unescaping lets users enter escape sequences as text. For example, the typed
            // characters \r\n become a real carriage return and line feed.
            var unescapedPackageStartIndicator = UnescapeIndicator(this.packageStartIndicator);
            loggingText.Append(unescapedPackageStartIndicator);

            this.AppendDateTime(loggingText);

            // The lock is taken on the list instance that is current at this moment.
            // SetObjectsToLog replaces the reference rather than the contents.
            lock (this.objectsToLog)
            {
                foreach (var obj in this.objectsToLog)
                {
                    if (loggingText.Length > 0)
                    {
                        loggingText.Append(',');
                    }

                    // Invariant culture keeps '.' as the decimal mark, so it cannot clash with the
                    // ',' that separates values.
                    var loggingValue = obj.val.ToString($"F{this.Resolution}", CultureInfo.InvariantCulture);

                    loggingText.Append(loggingValue);
                }
            }

            var unescapedPackageEndIndicator = UnescapeIndicator(this.packageEndIndicator);
            loggingText.Append(unescapedPackageEndIndicator);

            this.logText = loggingText.ToString();
        }

        /// <summary>
        /// Unescape an indicator, keeping the text as typed when it is not a valid escape sequence.
        /// </summary>
        /// <param name="indicator">Indicator text entered by the user.</param>
        /// <returns>Unescaped indicator, or the original text.</returns>
        private static string UnescapeIndicator(string indicator)
        {
            try
            {
                return Regex.Unescape(indicator);
            }
            catch (ArgumentException)
            {
                return indicator;
            }
        }

        /// <summary>
        /// Add date and time (depending on configuration) to logging text.
        /// </summary>
        /// <param name="loggingText">Builder to add date and time to.</param>
        protected void AppendDateTime(StringBuilder loggingText)
        {
            // The separator is written only when both date and time are included, so a date alone
            // or a time alone has no trailing separator.
            if (this.AddDate)
            {
                this.AppendDate(loggingText);

                if (this.AddTime)
                {
                    loggingText.Append(this.dateTimeSeparator);
                }
            }

            if (this.AddTime)
            {
                this.AppendTime(loggingText);
            }
        }

        /// <summary>
        /// Append date based on selected date format.
        /// </summary>
        /// <param name="loggingText">String builder to append date to.</param>
        private void AppendDate(StringBuilder loggingText)
        {
            // The switch compares against the same strings listed in InitializeDateFormats. Any
            // other value, for example one loaded from a save, falls back to the first format.
            switch (this.selectedDateFormat)
            {
                case "yyyy-mm-dd":
                {
                    loggingText.Append(DateTime.Now.ToStringVV());
                    break;
                }

                case "yyyy/mm/dd":
                {
                    loggingText.Append(DateTime.Now.ToDateStringAB());
                    break;
                }

                default:
                {
                    loggingText.Append(DateTime.Now.ToStringVV());
                    break;
                }
            }
        }

        /// <summary>
        /// Append time based on selected time format.
        /// </summary>
        /// <param name="loggingText">String builder to append time to.</param>
        private void AppendTime(StringBuilder loggingText)
        {
            // Any unknown time format falls back to the millisecond format.
            switch (this.selectedTimeFormat)
            {
                case "HH:mm:ss.fff":
                {
                    loggingText.Append(DateTime.Now.ToStringZZ());
                    break;
                }

                case "HH:mm:ss":
                {
                    loggingText.Append(DateTime.Now.ToStringHH());
                    break;
                }

                default:
                {
                    loggingText.Append(DateTime.Now.ToStringZZ());
                    break;
                }
            }
        }

        /// <summary>
        /// Set new client object used to create dynamic grid of logger.
        /// </summary>
        /// <param name="dgc">Dynamic grid context object.</param>
        /// <param name="newClientObject">Client object to create new dynamic grid with.</param>
        protected void SetClientObject(SelroNor.dynamicGridContent dgc, object newClientObject)
        {
            // Need to make sure the link calls are correct
            this.tempClientObject = dgc.currentClientObject;

            dgc.currentClientObject = newClientObject;
        }

        /// <summary>
        /// Restore existing client object, used for during creation of dynamic grid.
        /// </summary>
        /// <param name="dgc">Dynamic grid context object.</param>
        protected void RestoreClientObject(SelroNor.dynamicGridContent dgc) => dgc.currentClientObject = tempClientObject;

        /// <summary>
        /// Verify the logging interval entered by user is valid.
        /// </summary>
        /// <param name="oldValue">Old logging interval</param>
        /// <param name="newValue">New logging interval</param>
        /// <returns>True indicates that the pre event was permitted; false indicates that it was prevented.</returns>
        private bool LoggingIntervalPreChanged(object oldValue, object newValue)
        {
            // The grid passes a boxed double here, and the unboxing cast depends on that.
            var newInterval = (double)newValue;

            if (newInterval < MIN_LOGGING_INTERVAL)
            {
                this.PrintLogMessage(string.Format("Failed to set logging interval to [{0}] as it is below the allowed amount [{1}]. Logging interval was not changed", newInterval, MIN_LOGGING_INTERVAL), true);
                return false;
            }

            if (newInterval > MAX_LOGGING_INTERVAL)
            {
                this.PrintLogMessage(string.Format("Failed to set logging interval to [{0}] as it is above the allowed amount [{1}]. Logging interval was not changed", newInterval, MAX_LOGGING_INTERVAL), true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pre change handler for logger settings. Always permits the change.
        /// </summary>
        /// <param name="oldValue">Old setting value.</param>
        /// <param name="newValue">New setting value.</param>
        /// <returns>True indicates that the pre event was permitted; false indicates that it was prevented.</returns>
        private bool SetLoggerIsDirtyOnPreChanged(object oldValue, object newValue)
        {
            return true;
        }

        /// <summary>
        /// Set a new indicator to put in front of the package.
        /// </summary>
        /// <param name="startIndicator">String of the package start indicator.</param>
        public void SetStartIndicator(string startIndicator) => this.packageStartIndicator = startIndicator;

        /// <summary>
        /// Set a new indicator to put in end of the package.
        /// </summary>
        /// <param name="endIndicator">String of the package end indicator.</param>
        public void SetEndIndicator(string endIndicator) => this.packageEndIndicator = endIndicator;

        /// <summary>
        /// Set new list of objects to be logged.
        /// </summary>
        /// <param name="objectsToLog">List of object to be logged.</param>
        public void SetObjectsToLog(List<LinkedDouble> objectsToLog) => this.objectsToLog = objectsToLog;

        /// <summary>
        /// Get the type of logger the URI describes and create a logger of said type.
        /// </summary>
        /// <param name="uri">URI describing logging method and location.</param>
        /// <returns>Newly created logger of matching type. Returns a null logger if not found.</returns>
        public static Logger GetLoggerType(EUri uri)
        {
            var schemeString = uri.Scheme;

            switch (schemeString)
            {
                case "file":
                {
                    return new FileLogger(uri.ToString().Substring(7).Insert(1, ":"));
                }

                case "tcp":
                {
                    try
                    {
                        var ip = System.Net.IPAddress.Parse(uri.Host);
                        int port = uri.Port;

                        // An EUri reports port -1 when the text has no port.
                        if (port == -1)
                        {
                            GlobalSingleton.LogError("Failed to parse entered port");
                            return new NullLogger();
                        }

                        var tcpLogger = new TCPLogger(ip, port);
                        // A failed Connect does not throw. It puts the logger into the reconnect
                        // state, so a TCP logger is still returned and keeps retrying on its
                        // timer.
                        tcpLogger.Connect();

                        return tcpLogger;
                    }
                    catch (Exception ex)
                    {
                        // A bad address gives a NullLogger, which pauses logging on its first
                        // write.
                        return new NullLogger();
                    }
                }

                case "udp":
                {
                    try
                    {
                        var ip = System.Net.IPAddress.Parse(uri.Host);
                        int port = uri.Port;

                        if (port == -1)
                        {
                            GlobalSingleton.LogError("Failed to parse entered port");
                            return new NullLogger();
                        }

                        return new UDPLogger(ip, port);
                    }
                    catch (Exception ex)
                    {
                        return new NullLogger();
                    }
                }

                default:
                {
                    return new NullLogger();
                }
            }
        }

        /// <summary>
        /// Clean up this logger's worker thread.
        /// </summary>
        public void CleanUpLogger()
        {
            // Logging is switched off first so that the worker writes nothing more while it winds
            // down.
            this.IsLogging = false;

            if (this.logWorker != null)
            {
                this.logWorker.CancelAsync();
                // Unsubscribing drops the worker's reference back to this logger.
                this.logWorker.DoWork -= this.TryLog;
                this.logWorker.Dispose();
                this.logWorker = null;
            }

            this.CleanUp();
        }

        /// <summary>
        /// Set information about the state of the logger.
        /// </summary>
        /// <param name="tni">Tree node information object.</param>
        public virtual void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            // Both checks can add a bulb, so an idle logger with nothing selected shows both a
            // warning and a stop bulb.
            if (!this.objectsToLog.Any())
            {
                tni.status_bulps.Add(StatusBulbs.Type.Warning, "No data selected for logging");
            }

            if (!this.isLogging)
            {
                tni.status_bulps.Add(StatusBulbs.Type.Stop, "Logger is not logging");
            }
        }

        /// <summary>
        /// Create dynamic grid with all the configurables for the logger.
        /// </summary>
        /// <param name="dgc">Dynamic grid context.</param>
        public virtual void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The grid binds entries by member name against its current client object. It must
            // point at this logger until RestoreClientObject runs.
            this.SetClientObject(dgc, this);

            dgc.addCategory("Logger");

            dgc.addBool("Is logging", "IsLogging", "Indicates whether logger is currently logging");

            var loggingInterval = (dynamicEntry)dgc.addDouble("Logging interval", "LoggingInterval", string.Empty, 1, "How many seconds between each time data is logged. Can be a decimal number");
            // Rejects intervals outside the minimum and maximum before the value is stored.
            loggingInterval.onPreChanged += new dynamicEntry.onPreChangedDel(this.LoggingIntervalPreChanged);

            ((dynamicEntry)dgc.addDouble("Maximum logging interval", "MaxLoggingInterval", string.Empty, 1, "The maximum amount of seconds (or fraction of a second) allowed between each time data is logged")).setReadOnly(true);
            ((dynamicEntry)dgc.addDouble("Minimum logging interval", "MinLoggingInterval", string.Empty, 1, "The minimum amount of seconds (or fraction of a second) allowed between each time data is logged")).setReadOnly(true);

            dgc.addString("Start indicator", nameof(this.packageStartIndicator), "String which will be included at the start of the package. Can be left empty for no start indicator");
            dgc.addString("End indicator", nameof(this.packageEndIndicator), "String which will be included at the end of the package. Can be left empty for no end indicator");

            var addDate = (dynamicEntry)dgc.addBool("Include date", nameof(this.AddDate), "Insert date before each logged record");
            addDate.onPreChanged += new dynamicEntry.onPreChangedDel(this.SetLoggerIsDirtyOnPreChanged);

            // Format pickers are added only for parts that are enabled, so the grid has to be
            // rebuilt when a checkbox changes.
            if (this.AddDate)
            {
                var chooseDateFormat = (dynamicEntry)dgc.addList("Choose date format", nameof(this.selectedDateFormat), this.supportedDateFormats, "Supported date formats");
                chooseDateFormat.onPreChanged += new dynamicEntry.onPreChangedDel(this.SetLoggerIsDirtyOnPreChanged);
            }

            var addTime = (dynamicEntry)dgc.addBool("Include time", nameof(this.AddTime), "Insert time before each logged record");
            addTime.onPreChanged += new dynamicEntry.onPreChangedDel(this.SetLoggerIsDirtyOnPreChanged);

            if (this.AddTime)
            {
                var chooseTimeFormat = (dynamicEntry)dgc.addList("Choose time format", nameof(this.selectedTimeFormat), this.supportedTimeFormats, "Supported time formats");
                chooseTimeFormat.onPreChanged += new dynamicEntry.onPreChangedDel(this.SetLoggerIsDirtyOnPreChanged);
            }

            if (this.AddDate && this.AddTime)
            {
                var dateTimeSeparationSymbol = (dynamicEntry)dgc.addString("Date and time separator", nameof(this.dateTimeSeparator), "Symbol or string used for separating date and time. Can be a space or multiple characters");
                dateTimeSeparationSymbol.onPreChanged += new dynamicEntry.onPreChangedDel(this.SetLoggerIsDirtyOnPreChanged);
            }

            var resolution = (dynamicEntry)dgc.addInt("Resolution", nameof(this.Resolution), string.Empty, 1, "Number of decimals");
            resolution.onPreChanged += new dynamicEntry.onPreChangedDel(this.SetLoggerIsDirtyOnPreChanged);

            this.RestoreClientObject(dgc);
        }

        /// <summary>
        /// Serialize relevant properties within this object through the serializer object.
        /// </summary>
        /// <param name="ser">Serializer object to do the serializing.</param>
        public virtual void Serialize(ESerializer ser)
        {
            // Writes the field directly, so loading does not go through the IsLogging setter.
            ser.SerializeBool(ref this.isLogging, "IsLoggerLogging", false);
            // The fallback delegate is used when the key is missing, so files that only hold the
            // older "Trigger" value still load.
            ser.SerializeDouble(ref this.LoggingInterval, "LoggingInterval", this.HandleLoggingIntervalCompatibilityIssues);
            ser.SerializeBool(ref this.AddTime, "AddTimestamp", true);
            // Older files stored one "AddTime" switch that covered both date and time.
            ser.SerializeBool(ref this.AddDate, "AddDate", this.HandleAddDateCompatibilityIssues);
            ser.SerializeString(ref this.packageStartIndicator, "PackageStartIndicator", "$");
            ser.SerializeString(ref this.packageEndIndicator, "PackageEndIndicator", "");
            ser.SerializeString(ref this.selectedDateFormat, "SelectedDateFormat", "yyyy-mm-dd");
            ser.SerializeString(ref this.selectedTimeFormat, "SelectedTimeFormat", "HH:mm:ss.fff");
            ser.SerializeString(ref this.dateTimeSeparator, "DateTimeSeparator", ",");
            ser.SerializeInt(ref this.Resolution, "NumDecimals", 3);
        }

        /// <summary>
        /// In prior versions of live data system the logging interval was stored as a LinkedDouble. Therefore if a save file is loaded from before a date when this change was implemented, correct the value to ensure no crashes occur.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        /// <returns>Logging interval read from the old format.</returns>
        private double HandleLoggingIntervalCompatibilityIssues(ESerializer ser)
        {
            var oldDuration = new LinkedDouble();
            // The older format kept the interval as a linked value under "Trigger", defaulting to
            // 0.0.
            ser.LinkedDouble(oldDuration, "Trigger", 0.0);

            return oldDuration.val;
        }

        /// <summary>
        /// In prior versions of live data system the include date setting was stored as AddTime. However if a save file is loaded from before a date when this change was implemented, correct the value to ensure no crashes occur.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        /// <returns>Whether the date should be included.</returns>
        private bool HandleAddDateCompatibilityIssues(ESerializer ser)
        {
            ser.SerializeBool(ref this.AddDate, "AddTime", true);
            // In old files a single flag controlled both parts, so both now take its value.
            this.AddTime = this.AddDate;

            return this.AddDate;
        }
    }
}
