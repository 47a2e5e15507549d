/*
 * Creates, finds, starts and stops three file loggers that record ROV track and IMU values,
 * identifying each by its fixed name. LinkDataProvider must be called before CreateMobulaLoggers,
 * because the data-list builders bind every LinkedDouble to the shared Provider when a logger is
 * created. CreateLogger adds a logger to the live data manager only when no logger of that name
 * exists. StartLogging, StopLogging and GetLoggers act only on names in loggerNames.
 * InitializeCustomHeader reattaches the header delegates to whichever of the three loggers it
 * finds.
 */
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using Alvetro.Utils.LiveData;
using NaviModel.Live_Data.Live_Data_Logger;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols
{
    internal static class ROVLogHelper
    {
        /// <summary>
        /// Source of every linked value; it is read when each data list is built inside
        /// CreateLogger.
        /// </summary>
        private static ROV Provider;

        const string NonGeoreferencedTrackLoggerName = "NonGeoTrackLogger";
        const string NonGeoreferencedTrackLoggerFileExtension = "mngtr";
        const string NonGeoreferencedTrackLoggerFileName = "ngeotrack";

        const string GeoreferencedTrackLoggerName = "GeoTrackLogger";
        const string GeoreferencedTrackLoggerFileExtension = "mgtr";
        const string GeoreferencedTrackLoggerFileName = "geotrack";

        const string IMULoggerName = "IMULogger";
        const string IMULoggerFileExtension = "rimu";
        const string IMULoggerFileName = "imu";

        /// <summary>
        /// Membership here decides which loggers StartLogging, StopLogging and GetLoggers touch, so
        /// a new logger name must be added here as well as created.
        /// </summary>
        private static readonly List<string> loggerNames = new List<string>
            {
                NonGeoreferencedTrackLoggerName,
                GeoreferencedTrackLoggerName,
                IMULoggerName,
            };


        public static void LinkDataProvider(ROV provider)
        {
            Provider = provider;
        }

        /// <summary>
        /// Names that already exist are skipped, so calling this again adds only the missing
        /// loggers.
        /// </summary>
        public static void CreateMobulaLoggers()
        {
            CreateLogger(NonGeoreferencedTrackLoggerName, NonGeoreferencedTrackLoggerFileName, 
                         NonGeoreferencedTrackLoggerFileExtension, GetNonGeoTrackDataToLog,
                         GetCustomNonGeoTrackLoggingHeader); 

            CreateLogger(GeoreferencedTrackLoggerName, GeoreferencedTrackLoggerFileName, 
                         GeoreferencedTrackLoggerFileExtension, GetGeoTrackDataToLog,
                         GetCustomGeoTrackLoggingHeader);

            CreateLogger(IMULoggerName, IMULoggerFileName, 
                         IMULoggerFileExtension, GetIMUDataToLog,
                         GetCustomIMULoggingHeader);
        }

        public static void StartLogging()
        {
            List<LiveDataLogger> liveDataLoggers = GlobalSingleton.DataModel.getSelectables<LiveDataLogger>();
            if (!liveDataLoggers.Any()) return;

            foreach (var liveDataLogger in liveDataLoggers)
            {
                // Only paused loggers are resumed, so OnResumeLogging is never called on one that
                // is already logging.
                if (loggerNames.Contains(liveDataLogger.EModel.Name) && !liveDataLogger.IsLogging())
                {
                    liveDataLogger.OnResumeLogging();
                }
            }
        }

        public static void StopLogging()
        {
            List<LiveDataLogger> liveDataLoggers = GlobalSingleton.DataModel.getSelectables<LiveDataLogger>();
            if (!liveDataLoggers.Any()) return;

            foreach (var liveDataLogger in liveDataLoggers)
            {
                // Mirrors StartLogging: only loggers currently logging are paused.
                if (loggerNames.Contains(liveDataLogger.EModel.Name) && liveDataLogger.IsLogging())
                {
                    liveDataLogger.OnPauseLogging();
                }
            }
        }

        public static List<LiveDataLogger> GetLoggers()
        {
            List<LiveDataLogger> liveDataLoggers = GlobalSingleton.DataModel.getSelectables<LiveDataLogger>();
            // Returns null when there are no loggers at all, but an empty list when loggers exist
            // and none carries one of the three names; callers must handle both.
            if (!liveDataLoggers.Any()) return null;

            List<LiveDataLogger> loggers = new List<LiveDataLogger>();

            foreach (var liveDataLogger in liveDataLoggers)
                if (loggerNames.Contains(liveDataLogger.EModel.Name))
                    loggers.Add(liveDataLogger);

            return loggers;
        }

        /// <summary>
        /// Returns the first logger whose name matches exactly and case-sensitively, or null.
        /// </summary>
        private static LiveDataLogger GetLogger(string name)
        {
            List<LiveDataLogger> liveDataLoggers = GlobalSingleton.DataModel.getSelectables<LiveDataLogger>();
            if (!liveDataLoggers.Any()) return null;

            foreach (var liveDataLogger in liveDataLoggers)
            {
                if (liveDataLogger.EModel.Name == name)
                {
                    return liveDataLogger;
                }
            }

            return null;
        }

        private static void CreateLogger(string loggerName, string loggerFileName, string loggerFileExtension, 
                                         Func<List<LinkedDouble>> GetDataToLog, Func<string> GetCustomLoggingHeader)
        {
            // This name check is what keeps a second logger of the same name from being added.
            if (LoggerExist(loggerName))
                return;

            LiveDataLogger liveDataLogger = new LiveDataLogger();
            liveDataLogger.EModel.Name = loggerName;

            string DataLoggerFilePath = (EUtil.GetProgramDataFolder() + "\\" + Extensions.ToISO8601File(DateTime.Now) + "_" + loggerFileName + "." + loggerFileExtension).Replace(@"\", "/");
            var uri = new EUri("file://" + DataLoggerFilePath);
            // The data builder runs here, so Provider must already be linked.
            var dataToLog = GetDataToLog.Invoke();
            liveDataLogger.SetNewLogger(uri, dataToLog);

            var logger = liveDataLogger.GetLogger<FileLogger>();
            logger.LoggingInterval = 0.025;
            logger.GetCustomLoggingHeader = GetCustomLoggingHeader;
            // Records start with nothing and end with CRLF, so each record is one line under the
            // header.
            logger.SetStartIndicator("");
            logger.SetEndIndicator("\r\n");
            // The logger is fully configured before it joins the live data manager, which is
            // created if needed.
            GlobalSingleton.DataModel.GetLiveDataManager(true).AddChild(liveDataLogger, true);

        }

        private static bool LoggerExist(string loggerName)
        {
            List<LiveDataLogger> liveDataLoggers = GlobalSingleton.DataModel.getSelectables<LiveDataLogger>();
            if (!liveDataLoggers.Any()) return false;

            foreach (var liveDataLogger in liveDataLoggers)
                if (liveDataLogger.EModel.Name == loggerName)
                    return true;

            return false;
        }

        /// <summary>
        /// Value order must match the header columns after Date and Time: twelve values for twelve
        /// named columns. This list differs from the georeferenced one only in taking easting and
        /// northing from the local dead-reckoning values.
        /// </summary>
        private static List<LinkedDouble> GetNonGeoTrackDataToLog()
        {
            var easting = new LinkedDouble();
            easting.setLink(Provider, "Local Easting Dead Reckoning");

            var northing = new LinkedDouble();
            northing.setLink(Provider, "Local Northing Dead Reckoning");

            var depth = new LinkedDouble();
            depth.setLink(Provider, "ROV Depth");

            var vx = new LinkedDouble();
            vx.setLink(Provider, "Velocity X");

            var vy = new LinkedDouble();
            vy.setLink(Provider, "Velocity Y");

            var vz = new LinkedDouble();
            vz.setLink(Provider, "Velocity Z");

            var roll = new LinkedDouble();
            roll.setLink(Provider, "Roll Radians");

            var pitch = new LinkedDouble();
            pitch.setLink(Provider, "Pitch Radians");

            var heading = new LinkedDouble();
            heading.setLink(Provider, "Heading Radians");

            var ivx = new LinkedDouble();
            ivx.setLink(Provider, "Raw Velocity X");

            var ivy = new LinkedDouble();
            ivy.setLink(Provider, "Raw Velocity Y");

            var ivz = new LinkedDouble();
            ivz.setLink(Provider, "Raw Velocity Z");

            return new List<LinkedDouble> { easting, northing, depth, vx, vy, vz, roll, pitch, heading, ivx, ivy, ivz };
        }

        /// <summary>
        /// Same order and header as the non-georeferenced list, but easting and northing come from
        /// ROV Easting and ROV Northing.
        /// </summary>
        private static List<LinkedDouble> GetGeoTrackDataToLog()
        {
            var easting = new LinkedDouble();
            easting.setLink(Provider, "ROV Easting");

            var northing = new LinkedDouble();
            northing.setLink(Provider, "ROV Northing");

            var depth = new LinkedDouble();
            depth.setLink(Provider, "ROV Depth");

            var vx = new LinkedDouble();
            vx.setLink(Provider, "Velocity X");

            var vy = new LinkedDouble();
            vy.setLink(Provider, "Velocity Y");

            var vz = new LinkedDouble();
            vz.setLink(Provider, "Velocity Z");

            var roll = new LinkedDouble();
            roll.setLink(Provider, "Roll Radians");

            var pitch = new LinkedDouble();
            pitch.setLink(Provider, "Pitch Radians");

            var heading = new LinkedDouble();
            heading.setLink(Provider, "Heading Radians");

            var ivx = new LinkedDouble();
            ivx.setLink(Provider, "Raw Velocity X");

            var ivy = new LinkedDouble();
            ivy.setLink(Provider, "Raw Velocity Y");

            var ivz = new LinkedDouble();
            ivz.setLink(Provider, "Raw Velocity Z");

            return new List<LinkedDouble> { easting, northing, depth, vx, vy, vz, roll, pitch, heading, ivx, ivy, ivz };
        }

        /// <summary>
        /// Gives acceleration, rate of turn, magnetometer, then attitude, three axes each, matching
        /// Xacc through Yaw in the IMU header.
        /// </summary>
        private static List<LinkedDouble> GetIMUDataToLog()
        {
            var ax = new LinkedDouble();
            ax.setLink(Provider, "Raw Acceleration X");

            var ay = new LinkedDouble();
            ay.setLink(Provider, "Raw Acceleration Y");

            var az = new LinkedDouble();
            az.setLink(Provider, "Raw Acceleration Z");

            var gx = new LinkedDouble();
            gx.setLink(Provider, "Rate Of Turn X");

            var gy = new LinkedDouble();
            gy.setLink(Provider, "Rate Of Turn Y");

            var gz = new LinkedDouble();
            gz.setLink(Provider, "Rate Of Turn Z");

            var mx = new LinkedDouble();
            mx.setLink(Provider, "Raw Mag X");

            var my = new LinkedDouble();
            my.setLink(Provider, "Raw Mag Y");

            var mz = new LinkedDouble();
            mz.setLink(Provider, "Raw Mag Z");

            var roll = new LinkedDouble();
            roll.setLink(Provider, "Roll Radians");

            var pitch = new LinkedDouble();
            pitch.setLink(Provider, "Pitch Radians");

            var heading = new LinkedDouble();
            heading.setLink(Provider, "Heading Radians");

            return new List<LinkedDouble> { ax, ay, az, gx, gy, gz, mx, my, mz, roll, pitch, heading };
        }

        /// <summary>
        /// Fourteen columns: Date and Time, then one per value of GetNonGeoTrackDataToLog in the
        /// same order.
        /// </summary>
        private static string GetCustomNonGeoTrackLoggingHeader()
        {
            return "#Date,Time,Easting,Northing,Depth,EastingVel,NorthingVel,DepthVel,Roll,Pitch,Yaw,XVel,YVel,ZVel";
        }

        private static string GetCustomGeoTrackLoggingHeader()
        {
            return "#Date,Time,Easting,Northing,Depth,EastingVel,NorthingVel,DepthVel,Roll,Pitch,Yaw,XVel,YVel,ZVel";
        }

        private static string GetCustomIMULoggingHeader()
        {
            return "#Date,Time,Xacc,Yacc,Zacc,Rvel,Pvel,Yvel,Xmag,Ymag,Zmag,Roll,Pitch,Yaw";
        }

        /// <summary>
        /// Only loggers that already exist get a header; missing ones are not created here.
        /// </summary>
        public static void InitializeCustomHeader()
        {
            InitializeNonGeoreferencedHeader();
            InitializeGeoreferencedHeader();
            InitializeIMUHeader();
        }

        /// <summary>
        /// Returns false when the logger is not found, and true once the header delegate is set.
        /// </summary>
        private static bool InitializeNonGeoreferencedHeader()
        {
            var nonGeoreferencedTrackLogger = GetLogger(NonGeoreferencedTrackLoggerName);

            if (nonGeoreferencedTrackLogger == null)
                return false;

            nonGeoreferencedTrackLogger.GetLogger<FileLogger>().GetCustomLoggingHeader = GetCustomNonGeoTrackLoggingHeader;
            return true;
        }

        private static bool InitializeGeoreferencedHeader()
        {
            var georeferencedTrackLogger = GetLogger(GeoreferencedTrackLoggerName);

            if (georeferencedTrackLogger == null)
                return false;

            georeferencedTrackLogger.GetLogger<FileLogger>().GetCustomLoggingHeader = GetCustomGeoTrackLoggingHeader;
            return true;
        }

        private static bool InitializeIMUHeader()
        {
            var imuLogger = GetLogger(IMULoggerName);

            if (imuLogger == null)
                return false;

            imuLogger.GetLogger<FileLogger>().GetCustomLoggingHeader = GetCustomIMULoggingHeader;
            return true;
        }
    }
}
