/*
 * Exposes the MOVE3 logging settings of one Move3Config as an options tree node that the option
 * dialog's property grid edits. GetDynamicGrid registers one grid entry per setting and names the
 * property that backs it through nameof. Each of those properties reads and writes straight
 * through to the held config, so nothing is cached in the node. The static switch methods convert
 * between the COM enums of MOVE3COMLib and the local enums in both directions, and they throw
 * NotSupportedException for any value they don't list. That is how the grid can offer the log file
 * type as a local enum while the config stores the COM value.
 */
using SelroNor.OptionsDialog;
using static Alvetro.AlvetroLock;
using static Alvetro.Utils.UnitScheme;
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using SelroNor;


namespace NaviModel.MOVE3.Config
{
    /*
     * This object point to a single Move3Config object.
     */
    public class Move3ConfigNodeLogging : EOptionsItem
    {
        /// <summary>
        /// Local mirror of the MOVE3 angle units so the grid and callers need not reference the COM
        /// enum.
        /// </summary>
        public enum AngleUnitTypes
        {
            /// <summary>
            /// The mapping to COM values is made case by case in the switches below rather than by
            /// casting, so the order of these members has no bearing on which COM unit each one
            /// becomes.
            /// </summary>
            Degree,
            DMS,
            Grades
        };
        /// <summary>
        /// The four members pair one to one with the cLogFileType_ values through the two log file
        /// switches below, and they are the choices the grid's Log File Type entry offers.
        /// </summary>
        public enum LogFileTypes
        {
            None,
            ASCII,
            XML,
            HTML
        }

        /// <summary>
        /// Maps the COM angle unit to the local enum; any COM value without a case here throws
        /// rather than falling back to a default.
        /// </summary>
        public static AngleUnitTypes Move3AngleUnitToAngleUnitType(MOVE3COMLib.move3AngleUnit angleUnit)
        {
            switch (angleUnit)
            {
                case MOVE3COMLib.move3AngleUnit.cAngleDeg:
                    return AngleUnitTypes.Degree;
                case MOVE3COMLib.move3AngleUnit.cAngleDMS:
                    return AngleUnitTypes.DMS;
                // The COM member named Gon corresponds to the local Grades, so cAngleGon converts
                // to Grades and back again.
                case MOVE3COMLib.move3AngleUnit.cAngleGon:
                    return AngleUnitTypes.Grades;
                default:
                    // Reached for any move3AngleUnit member not listed above, or for an integer
                    // cast to the enum that matches no member.
                    throw new NotSupportedException("Unsupported Angle unit " + angleUnit.ToString() + " Unable to convert to AngleUnitTypes.");
            }
        }

        /// <summary>
        /// Inverse of Move3AngleUnitToAngleUnitType; the two switches must stay in step when a unit
        /// is added.
        /// </summary>
        public static MOVE3COMLib.move3AngleUnit AngleUnitTypeToMove3AngleUnit(AngleUnitTypes angleUnit)
        {
            switch (angleUnit)
            {
                case AngleUnitTypes.Degree:
                    return MOVE3COMLib.move3AngleUnit.cAngleDeg;
                case AngleUnitTypes.DMS:
                    return MOVE3COMLib.move3AngleUnit.cAngleDMS;
                case AngleUnitTypes.Grades:
                    return MOVE3COMLib.move3AngleUnit.cAngleGon;
                default:
                    // All three named members have a case, so this default is reached only by an
                    // integer cast to AngleUnitTypes outside the declared values.
                    throw new NotSupportedException("Unsupported Angle unit " + angleUnit.ToString() + " Unable to convert to move3AngleUnit type.");
            }
        }

        /// <summary>
        /// Only decimal degrees and grad have a MOVE3 counterpart; mils and sexagesimal throw, so
        /// callers must check or catch before passing a project direction unit.
        /// </summary>
        public static MOVE3COMLib.move3AngleUnit NaviModelDirectionTypeToMove3AngleUnit(DirectionUnits dirUnit)
        {
            // DirectionUnits has no DMS case here, so only two project units convert: Degree
            // becomes cAngleDeg and Grade becomes cAngleGon.
            switch (dirUnit)
            {
                case DirectionUnits.Degree:
                    return MOVE3COMLib.move3AngleUnit.cAngleDeg;
                case DirectionUnits.Grade:
                    return MOVE3COMLib.move3AngleUnit.cAngleGon;
                // Mils has no return of its own and falls into default, so it throws the same
                // NotSupportedException as any unlisted unit.
                case DirectionUnits.Mils:
                default:
                    throw new NotSupportedException("Unsupported direction unit " + dirUnit.ToString() + " Unable to convert to move3AngleUnit type. Move3 only support decimal degrees and grades.");
            }

        }

        /// <summary>
        /// Maps the COM log file type to the local enum; unknown values throw
        /// NotSupportedException.
        /// </summary>
        public static LogFileTypes Move3LogFileTypeToLogFileType(MOVE3COMLib.move3LogFileType logFileType)
        {
            switch (logFileType)
            {
                // The conversion is one to one: cLogFileType_XML becomes XML, and
                // LogFileTypeToMove3LogFileType turns XML back into cLogFileType_XML.
                case MOVE3COMLib.move3LogFileType.cLogFileType_None:
                    return LogFileTypes.None;
                case MOVE3COMLib.move3LogFileType.cLogFileType_ASCII:
                    return LogFileTypes.ASCII;
                case MOVE3COMLib.move3LogFileType.cLogFileType_XML:
                    return LogFileTypes.XML;
                case MOVE3COMLib.move3LogFileType.cLogFileType_HTML:
                    return LogFileTypes.HTML;
                default:
                    throw new NotSupportedException("Unsupported Log File Type " + logFileType.ToString() + " Unable to convert to LogFileTypes.");
            }
        }

        /// <summary>
        /// Inverse of Move3LogFileTypeToLogFileType; keep both switches covering the same four
        /// values.
        /// </summary>
        public static MOVE3COMLib.move3LogFileType LogFileTypeToMove3LogFileType(LogFileTypes logFileType)
        {
            switch (logFileType)
            {
                case LogFileTypes.None:
                    return MOVE3COMLib.move3LogFileType.cLogFileType_None;
                case LogFileTypes.ASCII:
                    return MOVE3COMLib.move3LogFileType.cLogFileType_ASCII;
                case LogFileTypes.XML:
                    return MOVE3COMLib.move3LogFileType.cLogFileType_XML;
                case LogFileTypes.HTML:
                    return MOVE3COMLib.move3LogFileType.cLogFileType_HTML;
                default:
                    // Every LogFileTypes member has a case, so this default is reached only by an
                    // integer cast outside the four declared values.
                    throw new NotSupportedException("Unsupported Log file type " + logFileType.ToString() + " Unable to convert to move3LogFileType type.");
            }
        }

        /// <summary>
        /// Not copied: edits made through this node change the Move3Config passed to the
        /// constructor.
        /// </summary>
        Move3Config _m3Config;

        /// <summary>
        /// The name is the fixed text "Logging", so every node built here carries the same name
        /// whatever config it wraps.
        /// </summary>
        public Move3ConfigNodeLogging(Move3Config m3Config)
        {
            // The config is not checked for null, so a null argument surfaces only later, when a
            // property first dereferences _m3Config.
            _m3Config = m3Config;
            EModel.Name = "Logging";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// The name is a literal string rather than being taken from the type, so renaming the
        /// class leaves it unchanged, and it can be read without an instance.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "Move3ConfigNodeLogging";
        }

        public override ESimplePanel GetControl()
        {
            // The ?? assigns only while m_Control is null, so the grid control is built on the
            // first call and the same instance is returned every time after.
            return m_Control ?? (m_Control = new EOptionsDynPropGridControl());
        }

        public override string GetHelpURL()
        {
            // An empty string is returned rather than null.
            return string.Empty;
        }

        public override bool HasContextMenu()
        {
            return false;
        }

        /// <summary>
        /// The string passed with each entry is the property name, so renaming a property without
        /// updating its nameof keeps them bound, but a typed string would not.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Each add call comes right after the category call it belongs with, so the log file
            // type sits under Unit Settings and the fourteen switches sit under Log File Settings.
            dgc.addCategory("Unit Settings");
            // addEnum returns the entry, which is kept here so that its onChanged event can be
            // wired up on the next line.
            var logFileTypeDya = dgc.addEnum("Log File Type", nameof(LogFileType), "None: Do not create the in memory log file; ASCII: Create an ASCII log file in memory; XML: Create a XML log file in memory (default); HTML: Create a HTML log file in memory.");
            // Changing the log file type refreshes this node so the grid redraws with the new
            // value.
            logFileTypeDya.onChanged += () => Refresh(this);

            dgc.addCategory("Log File Settings");
            // Each switch names a pass-through bool property below, so a change made in the grid
            // lands in _m3Config through that property's setter.
            dgc.addBool("Log Absolute Standard Ellipses", nameof(LogAbsoluteStandardEllipses), "Enable logging of Absolute Standard Ellipses.");
            dgc.addBool("Log Adjusted Additional Parameters", nameof(LogAdjustedAdditionalPars), "Enable logging of Log Adjusted Additional Parameters.");
            dgc.addBool("Log Adjusted Observations", nameof(LogAdjustedObservations), "Enable logging of Adjusted Observations.");
            dgc.addBool("Log Adjusted Points", nameof(LogAdjustedPoints), "Enable logging of Adjusted Points.");
            dgc.addBool("Log Estimated Errors Control Points", nameof(LogEstimatedErrorsControlPoints), "Enable logging of Estimated Errors of Control Points.");
            dgc.addBool("Log Estimated Errors Observations", nameof(LogEstimatedErrorsObservations), "Enable logging of Estimated Errors of Observations.");
            dgc.addBool("Log External Reliability", nameof(LogExternalReliability), "Enable logging of External Reliability. Default off as it is rather time consuming for large networks.");
            dgc.addBool("Log Input Additional Parameters", nameof(LogInputAdditionalPars), "Enable logging of Input Additional Parameters.");
            dgc.addBool("Log Input Observations", nameof(LogInputObservations), "Enable logging of Input Observations.");
            dgc.addBool("Log Input Points", nameof(LogInputPoints), "Enable logging of Input Points.");
            dgc.addBool("Log Projection Constants", nameof(LogProjectionConstants), "Enable logging of Projection Constants.");
            dgc.addBool("Log Relative Standard Ellipses", nameof(LogRelativeStandardEllipses), "Enable logging of Relative Standard Ellipses.");
            dgc.addBool("Log Test Control Points", nameof(LogTestControlPoints), "Enable logging of Test Control Points.");
            // A new logging switch needs both a line here and a matching property below, tied
            // together by the same nameof.
            dgc.addBool("Log Test Observations", nameof(LogTestObservations), "Enable logging of Test Observations.");
        }

        /// <summary>
        /// Converts on every access; a COM value outside the four known types makes the getter
        /// throw.
        /// </summary>
        public LogFileTypes LogFileType
        {
            // Nothing is stored in the node: each read converts the config's current value again,
            // so cLogFileType_HTML reads back as HTML.
            get { return Move3LogFileTypeToLogFileType(_m3Config.LogFileType); }
            // The setter converts before it writes, so setting ASCII stores cLogFileType_ASCII in
            // the shared config.
            set { _m3Config.LogFileType = LogFileTypeToMove3LogFileType(value); }
        }

        /// <summary>
        /// These bool properties hold no state of their own: each getter and setter goes straight
        /// to the member of _m3Config with the same name, so every holder of that config sees a
        /// change at once.
        /// </summary>
        public bool LogAbsoluteStandardEllipses
        {
            get { return _m3Config.LogAbsoluteStandardEllipses; }
            set { _m3Config.LogAbsoluteStandardEllipses = value; }
        }

        public bool LogAdjustedAdditionalPars
        {
            get { return _m3Config.LogAdjustedAdditionalPars; }
            set { _m3Config.LogAdjustedAdditionalPars = value; }
        }

        public bool LogAdjustedObservations
        {
            get { return _m3Config.LogAdjustedObservations; }
            set { _m3Config.LogAdjustedObservations = value; }
        }

        public bool LogAdjustedPoints
        {
            get { return _m3Config.LogAdjustedPoints; }
            set { _m3Config.LogAdjustedPoints = value; }
        }

        public bool LogEstimatedErrorsControlPoints
        {
            get { return _m3Config.LogEstimatedErrorsControlPoints; }
            set { _m3Config.LogEstimatedErrorsControlPoints = value; }
        }

        public bool LogEstimatedErrorsObservations
        {
            get { return _m3Config.LogEstimatedErrorsObservations; }
            set { _m3Config.LogEstimatedErrorsObservations = value; }
        }

        /// <summary>
        /// The grid description marks this switch as off by default.
        /// </summary>
        public bool LogExternalReliability
        {
            get { return _m3Config.LogExternalReliability; }
            set { _m3Config.LogExternalReliability = value; }
        }

        public bool LogInputAdditionalPars
        {
            get { return _m3Config.LogInputAdditionalPars; }
            set { _m3Config.LogInputAdditionalPars = value; }
        }

        public bool LogInputObservations
        {
            get { return _m3Config.LogInputObservations; }
            set { _m3Config.LogInputObservations = value; }
        }

        public bool LogInputPoints
        {
            get { return _m3Config.LogInputPoints; }
            set { _m3Config.LogInputPoints = value; }
        }

        public bool LogProjectionConstants
        {
            get { return _m3Config.LogProjectionConstants; }
            set { _m3Config.LogProjectionConstants = value; }
        }

        public bool LogRelativeStandardEllipses
        {
            get { return _m3Config.LogRelativeStandardEllipses; }
            set { _m3Config.LogRelativeStandardEllipses = value; }
        }

        public bool LogTestControlPoints
        {
            get { return _m3Config.LogTestControlPoints; }
            set { _m3Config.LogTestControlPoints = value; }
        }

        /// <summary>
        /// This is the last pass-through, and it follows the same rule as the others: the property
        /// name must match the nameof used in GetDynamicGrid.
        /// </summary>
        public bool LogTestObservations
        {
            get { return _m3Config.LogTestObservations; }
            set { _m3Config.LogTestObservations = value; }
        }
    }
}
