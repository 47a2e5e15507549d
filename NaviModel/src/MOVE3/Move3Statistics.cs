/*
 * Captures the outcome of one MOVE3 computation step: the engine's statistics values, the text of
 * its report and error report, and the configured log file type at report time. The project
 * constructor copies values from the adjustment container's Statistics, then has the project write
 * both reports to temporary files that are read and deleted. The parameterless constructor leaves
 * every value at its "not available" marker: NaN for doubles, -1 for counts and cNotComputed for
 * the computation type. Serialize passes each field by reference under a key, with that same
 * marker as the default.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Defines the statistics of  MOVE3 network adjustment computation
    /// </summary>
    public class Move3Statistics : ESerializable
    {

        /// <summary>
        /// Report texts start empty; HasValidReport and HasValidReportError test their lengths.
        /// </summary>
        protected string _m3Report = string.Empty;
        protected string _m3ReportError = string.Empty;
        /// <summary>
        /// Set only when a non-empty report is produced; otherwise it keeps the enum's default
        /// value.
        /// </summary>
        protected MOVE3COMLib.move3LogFileType _move3LogFileType;

        /// <summary>
        /// NaN and -1 mark values the engine has not supplied. InitializeStatisticsResults and the
        /// Serialize defaults use the same markers.
        /// </summary>
        protected double _m3StatAlpha = double.NaN;
        protected double _m3StatAlpha2D = double.NaN;
        protected double _m3StatAlpha3D = double.NaN;
        protected MOVE3COMLib.move3ComputationType _m3StatComputationType = MOVE3COMLib.move3ComputationType.cNotComputed;
        protected double _m3StatCriticalValueFTest = double.NaN;
        protected double _m3StatCriticalValueTTest2D = double.NaN;
        protected double _m3StatCriticalValueTTest3D = double.NaN;
        protected double _m3StatCriticalValueWTest = double.NaN;
        protected int _m3StatDegreesOfFreedom = -1;
        protected double _m3StatFTest = double.NaN;
        protected int _m3StatIterations = -1;
        protected double _m3StatIterationsMaxCorrection = double.NaN;
        protected int _m3StatObservations = -1;
        protected int _m3StatUnknowns = -1;
        /// <summary>
        /// True once the object is built from a project, whether or not the engine returned
        /// statistics.
        /// </summary>
        protected bool _hasUpdatedStat = false;

        #region Public contructor


        /// <summary>
        /// Used when the object is filled later, for example by Serialize. Until then
        /// HasUpdatedStatistics is false and IsNotComputed is true.
        /// </summary>
        public Move3Statistics()
        {
            InitializeStatisticsResults();
            _hasUpdatedStat = false;
        }

        /// <summary>
        /// Reads the container's Statistics before generating the reports. If Statistics is null,
        /// the values are reset to their markers, and HasUpdatedStatistics still becomes true in
        /// either case.
        /// </summary>
        public Move3Statistics(Move3Project project)
        {
            var m3Stat = project.GetAdjustmentContainer().Statistics;
            UpdateStatistics(m3Stat);
            _hasUpdatedStat = true;
            CreateReports(project);
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Resets every statistics value to its marker and leaves the report texts, log file type
        /// and update flag unchanged.
        /// </summary>
        private void InitializeStatisticsResults()
        {
            _m3StatAlpha = double.NaN;
            _m3StatAlpha2D = double.NaN;
            _m3StatAlpha3D = double.NaN;
            _m3StatComputationType = MOVE3COMLib.move3ComputationType.cNotComputed;
            _m3StatCriticalValueFTest = double.NaN;
            _m3StatCriticalValueTTest2D = double.NaN;
            _m3StatCriticalValueTTest3D = double.NaN;
            _m3StatCriticalValueWTest = double.NaN;
            _m3StatDegreesOfFreedom = -1;
            _m3StatFTest = double.NaN;
            _m3StatIterations = -1;
            _m3StatIterationsMaxCorrection = double.NaN;
            _m3StatObservations = -1;
            _m3StatUnknowns = -1;

        }

        /// <summary>
        /// The main report is generated before the error report, each through its own temporary
        /// file.
        /// </summary>
        private void CreateReports(Move3Project project)
        {
            _m3Report = GenerateReport(project);

            _m3ReportError = GenerateErrorReport(project);

        }

        private string GenerateErrorReport(Move3Project project)
        {
            string reportError = string.Empty;
            // GetTempFileName creates an empty file, so the project normally finds the file even
            // when the engine writes nothing. The text read is then empty and HasValidReportError
            // is false.
            string fileName = System.IO.Path.GetTempFileName();
            reportError = project.GenerateErrorReport(fileName);

            // A failure to delete the temporary file is ignored so that it cannot discard the
            // report text already read.
            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }

            }
            catch { }

            return reportError;
        }


        private string GenerateReport(Move3Project project)
        {
            string report = string.Empty;
            string fileName = System.IO.Path.GetTempFileName();
            report = project.GenerateReport(fileName);

            // The log file type is taken only with a non-empty report. Calling GetConfig here also
            // creates the project's configuration, in weighted mode, if it does not exist yet.
            if (!string.IsNullOrEmpty(report))
            {
                _move3LogFileType = project.GetConfig().LogFileType;
            }

            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }

            }
            catch { }


            return report;
        }

        /// <summary>
        /// Copies every statistic from the engine object and returns true. When m3Stat is null it
        /// resets all values to their markers and returns false.
        /// </summary>
        private bool UpdateStatistics(MOVE3COMLib.IStatistics m3Stat)
        {
            bool statisticsIsValid = false;

            if (m3Stat != null)
            {
                _m3StatAlpha = m3Stat.Alfa;
                _m3StatAlpha2D = m3Stat.Alfa2D;
                _m3StatAlpha3D = m3Stat.Alfa3D;
                _m3StatComputationType = m3Stat.ComputationType;
                _m3StatCriticalValueFTest = m3Stat.CriticalValueFTest;
                _m3StatCriticalValueTTest2D = m3Stat.CriticalValueTTest2D;
                _m3StatCriticalValueTTest3D = m3Stat.CriticalValueTTest3D;
                _m3StatCriticalValueWTest = m3Stat.CriticalValueWTest;
                _m3StatDegreesOfFreedom = m3Stat.DegreesOfFreedom;
                _m3StatFTest = m3Stat.FTest;
                _m3StatIterations = m3Stat.Iterations;
                _m3StatIterationsMaxCorrection = m3Stat.IterationsMaxCorrection;
                _m3StatObservations = m3Stat.Observations;
                _m3StatUnknowns = m3Stat.Unknowns;

                statisticsIsValid = true;
            }
            else
            {
                InitializeStatisticsResults();
                statisticsIsValid = false;

            }
            return statisticsIsValid;
        }



        #endregion

        #region Public methods

        public string Report
        {
            get
            {
                return _m3Report;

            }
            set
            {
                _m3Report = value;
            }

        }

        /// <summary>
        /// False for a default-constructed object or when the engine produced no report text.
        /// </summary>
        public bool HasValidReport
        {
            get
            {
                return _m3Report.Length > 0;
            }
        }

        public string ReportError
        {
            get
            {
                return _m3ReportError;

            }
            set
            {
                _m3ReportError = value;
            }

        }

        /// <summary>
        /// Set together with a non-empty report or restored by Serialize, so it is meaningful only
        /// when HasValidReport is true.
        /// </summary>
        public MOVE3COMLib.move3LogFileType ReportType
        {
            get
            {
                return _move3LogFileType;
            }
        }

        public bool HasValidReportError
        {
            get
            {
                return _m3ReportError.Length > 0;
            }
        }


        public bool HasUpdatedStatistics
        {
            get
            {
                return _hasUpdatedStat;
            }
        }

        /// <summary>
        /// The three checks each compare ComputationType with a single enum value, so any other
        /// computation type makes all three false.
        /// </summary>
        public bool IsNotComputed
        {
            get
            {
                return _m3StatComputationType == MOVE3COMLib.move3ComputationType.cNotComputed;
            }
        }

        public bool IsDesigned
        {
            get
            {
                return _m3StatComputationType == MOVE3COMLib.move3ComputationType.cDesign;
            }
        }

        public bool IsAdjusted
        {
            get
            {
                return _m3StatComputationType == MOVE3COMLib.move3ComputationType.cAdjustment;
            }
        }

        public double Alpha
        {
            get
            {
                return _m3StatAlpha;
            }
        }

        public double Alpha2D
        {
            get
            {
                return _m3StatAlpha2D;
            }
        }

        public double Alpha3D
        {
            get
            {
                return _m3StatAlpha3D;
            }
        }

        public MOVE3COMLib.move3ComputationType ComputationType
        {
            get
            {
                return _m3StatComputationType;
            }
        }

        public double CriticalValueFTest
        {
            get
            {
                return _m3StatCriticalValueFTest;
            }
        }

        public double CriticalValueTTest2D
        {
            get
            {
                return _m3StatCriticalValueTTest2D;
            }
        }

        public double CriticalValueTTest3D
        {
            get
            {
                return _m3StatCriticalValueTTest3D;
            }
        }

        public double CriticalValueWTest
        {
            get
            {
                return _m3StatCriticalValueWTest;
            }
        }

        public double FTest
        {
            get
            {
                return _m3StatFTest;
            }
        }

        public double IterationsMaxCorrection
        {
            get
            {
                return _m3StatIterationsMaxCorrection;
            }
        }

        /// <summary>
        /// Counts read -1 when no statistics were supplied, so check for negative values before
        /// using them in arithmetic.
        /// </summary>
        public int DegreesOfFreedom
        {
            get
            {
                return _m3StatDegreesOfFreedom;
            }
        }

        public int Iterations
        {
            get
            {
                return _m3StatIterations;
            }
        }

        public int Observations
        {
            get
            {
                return _m3StatObservations;
            }
        }

        public int Unknowns
        {
            get
            {
                return _m3StatUnknowns;
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Each field is passed by reference with a key string and a default equal to its marker.
        /// The log file type uses cLogFileType_None and the update flag uses false.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref _m3Report, "m3Report", string.Empty);
            ser.SerializeString(ref _m3ReportError, "m3ReportError", string.Empty);
            ser.SerializeEnum(ref _move3LogFileType, "m3LogFileType", MOVE3COMLib.move3LogFileType.cLogFileType_None);
            ser.SerializeBool(ref _hasUpdatedStat, "HasUpdatedStat", false);
            ser.SerializeDouble(ref _m3StatAlpha, "m3StatAlpha", double.NaN);
            ser.SerializeDouble(ref _m3StatAlpha2D, "m3StatAlpha2D", double.NaN);
            ser.SerializeDouble(ref _m3StatAlpha3D, "m3StatAlpha3D", double.NaN);
            ser.SerializeEnum(ref _m3StatComputationType, "m3StatComputationType", MOVE3COMLib.move3ComputationType.cNotComputed);
            ser.SerializeDouble(ref _m3StatCriticalValueFTest, "m3StatCriticalValueFTest", double.NaN);
            ser.SerializeDouble(ref _m3StatCriticalValueTTest2D, "m3StatCriticalValueTTest2D", double.NaN);
            ser.SerializeDouble(ref _m3StatCriticalValueTTest3D, "m3StatCriticalValueTTest3D", double.NaN);
            ser.SerializeDouble(ref _m3StatCriticalValueWTest, "m3StatCriticalValueWTest", double.NaN);
            ser.SerializeInt(ref _m3StatDegreesOfFreedom, "m3StatDegreesOfFreedom", -1);
            ser.SerializeDouble(ref _m3StatFTest, "m3StatFTest", double.NaN);
            ser.SerializeInt(ref _m3StatIterations, "m3StatIterations", -1);
            ser.SerializeDouble(ref _m3StatIterationsMaxCorrection, "m3StatIterationsMaxCorrection", double.NaN);
            ser.SerializeInt(ref _m3StatObservations, "m3StatObservations", -1);
            ser.SerializeInt(ref _m3StatUnknowns, "m3StatUnknowns", -1);
        }

        /// <summary>
        /// List serialization is not supported for this type; every call throws
        /// NotSupportedException.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException();
        }


        public string GetTypeName()
        {
            return "Move3Statistics";
        }
        #endregion
    }
}
