/*
 * Wraps a cartesian MOVE3 survey point as a scene waypoint. Measured X, Y, depth, standard
 * deviations and deflection settings are read and written straight through the COM object Sp,
 * while adjustment results are copied from it into local fields that are serialized with the
 * point. RefreshStatistics and the grid build pull those results, and position_m shows either
 * measured or adjusted coordinates depending on the flag RefreshStatistics sets. OnTimer writes
 * moves made in the 3D view back into the survey point unless adjusted coordinates are displayed.
 * On load the COM point is read into a temporary and only copied into a freshly created point when
 * OnNewProjectLoaded arrives, so Serialize must run before that notification.
 */
using System;
using Alvetro.Common.ESerializer;
using MOVE3COMLib;
using SelroNor;
using Alvetro.Common.Utils;
using NaviModel.MOVE3.Helper;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Drawing;

namespace NaviModel.MOVE3
{
    public class NmSurveyPointCartesian : NmSurveyPoint
    {
        /// <summary>
        /// Adjusted coordinates in metres, NaN until an adjustment gives results; every statistics
        /// refresh overwrites them through out parameters.
        /// </summary>
        protected double _xAdjusted = double.NaN;
        protected double _yAdjusted = double.NaN;
        protected double _depthAdjusted = double.NaN;

        /// <summary>
        /// Station height above the DTM seafloor in metres. It is kept only while a valid DTM lies
        /// under X, Y; otherwise the DepthOffset setter and GetDynamicGrid force it to 0.
        /// </summary>
        private double _dDepthOffset = 0d;

        /// <summary>
        /// Only changes which rows the grid builds; it is saved with the point.
        /// </summary>
        private bool m_bShowAdvancesErrorSettings = false;

        /// <summary>
        /// T-test and W-test results copied from the adjustment; NaN, or -1 for the dimension,
        /// means no result has been read.
        /// </summary>
        protected double _dTTest = double.NaN;
        protected double _dTTestFactor = double.NaN;
        protected int _iTTestDim = -1;
        protected double _dTTestEstimateErrorX = double.NaN;
        protected double _dTTestEstimateErrorY = double.NaN;
        protected double _dTTestEstimateErrorDepth = double.NaN;

        protected double _dWTestX = double.NaN;
        protected double _dWTestFactorX = double.NaN;
        protected double _dWTestEstimateErrorX = double.NaN;
        protected double _dWTestY = double.NaN;
        protected double _dWTestFactorY = double.NaN;
        protected double _dWTestEstimateErrorY = double.NaN;
        protected double _dWTestDepth = double.NaN;
        protected double _dWTestFactorDepth = double.NaN;
        protected double _dWTestEstimateErrorDepth = double.NaN;


        /// <summary>
        /// Holds the point read from file between Serialize and the OnNewProjectLoaded notification
        /// in Notify, which copies it into the real point and clears it.
        /// </summary>
        private SurveyPointCartesian _surveyPointTemp;

        public NmSurveyPointCartesian()
            : this(new SurveyPointCartesian())
        {
        }

        public NmSurveyPointCartesian(SurveyPointCartesian surveyPoint) :
                              base(surveyPoint, SurveyPoint.PointTypes.Cartesian)
        {
            // The COM station name becomes the model name, which the grid's Name row then shows.
            EModel.Name = surveyPoint.StationName;
        }

        private SurveyPointCartesian Sp
        {
            // The cast throws InvalidCastException if _surveyPoint holds any other point class.
            get { return (SurveyPointCartesian)this._surveyPoint; }
        }

        public static string s_GetTypeName() { return "NmSurveyPointCartesian"; }

        public override string GetTypeName() { return s_GetTypeName(); }

#region Class overrides

        /// <summary>
        /// Reads the 3D position in centimetres each tick and writes it back in metres only when
        /// DirtyCheck reports a change. X/Y and depth are tracked under separate keys, so a
        /// horizontal drag does not touch depth. Nothing is written while adjusted coordinates are
        /// displayed, because position_m then holds adjusted values that must not replace the
        /// measured ones.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool bTs = base.OnTimer(ticks);
            EVector3D p = GetCenterPositionENZ_cm();
            var dataToTrack = DirtyCheck.begin(this, "CartesianSurveyPointPosCheck").add(p.x).add(p.y);
            if (dataToTrack.isDirty() && !bAdjustedCoordinatesInUse)
            {
                X = p.x * 0.01;
                Y = p.y * 0.01;
            }

            var dataToTrackDepth = DirtyCheck.begin(this, "CartesianSurveyPointDepthCheck").add(p.z);
            if (dataToTrackDepth.isDirty() && !bAdjustedCoordinatesInUse)
            {
                // With a DTM the move becomes a change of height above seafloor; Depth still
                // returns the stored value here. Example: stored 50 m, dragged to 52 m, offset =
                // 2, so DepthOffset 10 becomes 8, and its setter sets the depth to seafloor height
                // minus 8, e.g. 60 - 8 = 52.
                double depth = p.z * 0.01;
                var dtm = GetActiveDTM();
                if (dtm != null)
                {
                    double seafloorDepth = Depth;
                    double offset = depth - seafloorDepth;
                    DepthOffset = DepthOffset - offset;
                }
                else
                    Depth = depth;
            }
            return bTs;
        }

        protected override StatusBulb UpdateStatusBulb()
        {
            var move3ConfigDisplay = GetProject().GetConfigDisplay();
            var surveyObservationDeactivatedColor = move3ConfigDisplay.SurveyObservationDeactivatedColor;
            // The bulb follows SelectionStatus and uses the deactivated colour from the display
            // config.
            return new StatusBulbActivation(SelectionStatus, surveyObservationDeactivatedColor);
        }

        /// <summary>
        /// Builds the property grid; the second argument of each row is the name of the property it
        /// shows, so those strings must follow any property rename. With no project it adds no rows
        /// at all.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            Move3Project project = GetProject();
            if (project == null)
                return;

            bool depthAsHeight = project.UseDepthAsHeight;
            double dtmInterpolationHeight;
            // Whether a DTM covers X, Y decides below whether the station height row is shown.
            bool bValidDTM = this.HasValidDTM(X, Y, out dtmInterpolationHeight);

            dynamicEntry deName = (dynamicEntry)(dgc.addString("Name", "Name", "Station Name for cartesian survey point. Station name must me unique.")); // Since we have decided that the network station name must be unique, the "Name" corresponds to "StationName".
            deName.onChanged += new dynamicEntry.onChangedDel(OnNameChangedFromGUI);
            dynamicEntry deSurveyPointType = (dynamicEntry)dgc.addEnum("Survey Point Type", "SurveyPointType", "Type of survey point.");
            deSurveyPointType.setReadOnly(true);
            dgc.addEnum("Selection Status", "SelectionStatus", "Set selection status. Deselected stations will not be used in network adjustment.");
            dgc.addCategory("Position");
            dgc.addDoubleWithXYUnit("X", "X", 1.0, "Geocentric X coordinate.");
            dgc.addDoubleWithXYUnit("Y", "Y", 1.0, "Geocentric Y coordinate.");
            dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("%DH%", depthAsHeight), "Depth", 1.0, HeightConverter.GenerateDepthHeightLabel("Geocentric %DH% coordinate", depthAsHeight));
            // The station height row needs both a DTM and height mode; with no valid DTM the
            // offset is reset to 0 as a side effect of building the grid.
            if (bValidDTM && depthAsHeight)
                dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("Station height", depthAsHeight), "DepthOffset", 1.0, HeightConverter.GenerateDepthHeightLabel("Station height above seafloor.", depthAsHeight));
            else if (!bValidDTM)
                DepthOffset = 0d;
            dgc.addCategory("Settings");
            dynamicEntry deFixedPosition = (dynamicEntry)dgc.addEnum("Fixed Position", "FixedPosition", "Position constraint. For Control Points set to Fixed. Default = Free.");
            // Refreshing on change lets the fixed/free symbol drawn in DrawGL follow the new
            // state.
            deFixedPosition.onChanged += new dynamicEntry.onChangedDel(delegate() { Refresh(this); });

            dgc.addCategory("Error Settings");
            dgc.addDoubleWithXYUnit("Std X", "StdX", 1.0, "Standard deviation for Easting coordinate. Value must be >= 0.0 meter.");
            dgc.addDoubleWithXYUnit("Std Y", "StdY", 1.0, "Standard deviation for Northing coordinate. Value must be >= 0.0 meter.");
            dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("SD %DH%", depthAsHeight), "StdDepth", 1.0, HeightConverter.GenerateDepthHeightLabel("Standard deviation for %DH% coordinate. Value must be >= 0.0 meter.", depthAsHeight));
            dynamicEntry deShowAdvancedErrorSettings = (dynamicEntry)dgc.addBool("Show Advanced Error Settings", "ShowAdvancesErrorSettings", "Show advanced error settings such ad centering error and deflection etc.");
            // Calls Select on this point when the box changes, so the grid, whose advanced rows
            // below depend on ShowAdvancesErrorSettings, can be rebuilt.
            deShowAdvancedErrorSettings.onChanged += new dynamicEntry.onChangedDel(delegate() { Select(this); });
            if (ShowAdvancesErrorSettings)
            {
                dgc.addDoubleWithXYUnit("Centering Error", "IdealCE", 1.0, "Ideal Centering Error. Value must be >= 0.0 meter.");
                dgc.addDoubleWithZUnit("Instrument Height Error", "IdealHI", 1.0, "Ideal Height of Instrument error. Value must be >= 0.0 meter.");
                dgc.addEnum("Deflection", "DeflectionFixed", "Toggle use of deflection to free or fixed. Default = Free.");
                dgc.addDoubleWithDirectionUnit("Deflection Easting", "DeflectionE", 1.0, "Deflection Easting.");
                dgc.addDoubleWithDirectionUnit("Deflection Northing", "DeflectionN", 1.0, "Deflection Northing.");
                dgc.addDoubleWithZUnit("Geoid Height", "GeoidHeight", 1.0, "Geoid Height. A geoid height must be specified in order for deflection to be applied.");
            }

            int dIs = 0;
            // Re-reads all statistics from the COM point on each grid build. dIs is the count from
            // GetAdjustedCoordinates: zero or less hides every result category, and 3 gives the
            // heading "Adjusted Coordinates 3D".
            bool bIsUpdatedResults = AdjustmentUpdatedResults(out dIs);
            if (bIsUpdatedResults)
            {
                dgc.addCategory(string.Format("Adjusted Coordinates {0}D", dIs.ToString()));

                // These are for output of the plot file
                dgc.addDoubleWithXYUnit("Adjusted X", "XAdjusted", 1.0, "Adjusted X coordinate.");
                dgc.addDoubleWithXYUnit("Residual X", "XResidual", 1.0, "Residual on X coordinate, Residual=Measured-Adjusted.");
                dgc.addDoubleWithXYUnit("Adjusted Y", "YAdjusted", 1.0, "Adjusted Y coordinate.");
                dgc.addDoubleWithXYUnit("Residual Y", "YResidual", 1.0, "Residual on Y coordinate, Residual=Measured-Adjusted.");
                dgc.addDoubleWithZUnit("Adjusted Depth", "DepthAdjusted", 1.0, "Adjusted depth.");
                dgc.addDoubleWithZUnit("Residual Depth", "DepthResidual", 1.0, "Residual on Depth coordinate, Residual=Measured-Adjusted.");

                // These are for visualisation purposes only
                dgc.addCategory("Error Ellipse");
                dgc.addDoubleWithXYUnit("Semi Major Axis", "ErrorEllipseSemiMajorAxis", 1.0, "Error Ellipse, Semi Major Axis");
                dgc.addDoubleWithXYUnit("Semi Minor Axis", "ErrorEllipseSemiMinorAxis", 1.0, "Error Ellipse, Semi Minor Axis.");
                dgc.addDouble("Semi Major/Semi Minor", "SemiMajorOverSemiMinorAxis", "", 1.0, 2, "Calculated proportion of Semi Major Axis /Semi Minor Axis.");
                // The criterion circle rows appear only when the radius is a number.
                if (!double.IsNaN(RadiusCriterionCircle))
                {
                    dgc.addDoubleWithXYUnit("Radius Criterion Circle", "RadiusCriterionCircle", 1.0, "Radius of the criterion circle, RCC, scaled with confidence level. NOTE: Only computed in free networks.");
                    dgc.addDouble("Semi Major/Radius Crit. Circle", "MajorOverRCC", "", 1.0, 2, "Calculated proportion of Relative Semi Major Axis/Radius Criterion Circle.");
                }
                dgc.addDoubleWithDirectionUnit("Orientation", "ErrorEllipseOrientation", "Error Ellipse, Orientation.");

                // These are adjustment statistics.
                dgc.addCategory("T-Test Statistics");
                dgc.addDouble("T-Test", "TTest", "", 1.0, 4, "T-Test.");
                dgc.addInt("T-Test Dim", "TTestDim", "", 1.0, "T-Test number of dimensions.");
                dgc.addDouble("T-Test Error X", "TTestEstimateErrorX", "", 1.0, 4, "T-Test error estimate X.");
                dgc.addDouble("T-Test Error Y", "TTestEstimateErrorY", "", 1.0, 4, "T-Test error estimate Y.");
                dgc.addDouble(HeightConverter.GenerateDepthHeightLabel("T-Test Error %DH%", depthAsHeight), "TTestEstimateErrorDepth", "", 1.0, 4, HeightConverter.GenerateDepthHeightLabel("T-Test error estimate %DH%", depthAsHeight));

                dgc.addCategory("W-Test Statistics");
                dgc.addDouble("W-Test X", "WTestX", "", 1.0, 4, "W-Test X.");
                dgc.addDouble("W-Test Error X", "WTestEstimateErrorX", "", 1.0, 4, "W-Test error estimate X.");
                dgc.addDouble("W-Test Y", "WTestY", "", 1.0, 4, "W-Test Y.");
                dgc.addDouble("W-Test Error Y", "WTestEstimateErrorY", "", 1.0, 4, "W-Test error estimate Y.");
                dgc.addDouble(HeightConverter.GenerateDepthHeightLabel("W-Test %DH%", depthAsHeight), "WTestDepth", "", 1.0, 4, HeightConverter.GenerateDepthHeightLabel("W-Test %DH%", depthAsHeight));
                dgc.addDouble(HeightConverter.GenerateDepthHeightLabel("W-Test %DH% Error", depthAsHeight), "WTestEstimateErrorDepth", "", 1.0, 4, HeightConverter.GenerateDepthHeightLabel("W-Test error estimate %DH%", depthAsHeight));
            }
        }

        public override int AddToProject(Move3Project m3Project)
        {
            // Adding is done by the COM point; its return value is passed through unchanged.
            return Sp.AddToProject(m3Project);
        }

        public override void RefreshStatistics(bool bUseAdjustedCoordinatesForDisplay, bool bShowOriginalStationPoints)
        {
            // Fresh results are read before choosing the display position, so the adjusted values
            // used below are current.
            RefreshSurveyPointCatesianStatistics();

            //Check if we want to use the adjusted coordinates.
            if (bUseAdjustedCoordinatesForDisplay)
            {
                //Use _xAdjusted,_yAdjusted, and _depthAdjusted.
                bAdjustedCoordinatesInUse = true;
                // Each axis falls back to the measured value on its own when its adjusted value is
                // NaN: XAdjusted 100.02 with YAdjusted NaN shows X 100.02 and the measured Y.
                position_m.X = !double.IsNaN(XAdjusted) ? XAdjusted : X;
                position_m.Y = !double.IsNaN(YAdjusted) ? YAdjusted : Y;
                position_m.Z = !double.IsNaN(DepthAdjusted) ? DepthAdjusted : Depth;
            }
            else
            {
                //Use X, Y, and Depth.
                bAdjustedCoordinatesInUse = false;
                position_m.X = X;
                position_m.Y = Y;
                position_m.Z = Depth;
            }
            // Stored so the X, Y and Depth setters know whether to mirror writes into position_m.
            m_bUseAdjustedCoordinatesForDisplay = bUseAdjustedCoordinatesForDisplay;
            _bShowOriginalStationPoints = bShowOriginalStationPoints;
        }

        public override void AssignDefaultUncertainty(Move3Config config)
        {
            // The setters ignore negative defaults, keeping the previous deviation.
            StdX = config.SDDefaultX_m;
            StdY = config.SDDefaultY_m;
            StdDepth = config.SDDefaultVertical_m;
        } 

        public override void SetPosition(EVector3D pos, Move3Project m3Project)
        {
            // pos is taken in metres; depth goes through SetDepth with the passed project, not
            // GetProject.
            X = pos.x;
            Y = pos.y;
            SetDepth(pos.z, m3Project);
        }

        public override void InitializeDepthOffsetFromDTM()
        {
            //Determine the seafloor depth from the loaded DTMs
            double seafloorHeight = double.NaN;
            // Derives the offset from the current depth so the station stays put: seafloor height
            // 60 and depth 50 give offset 10, and the setter then writes back 60 - 10 = 50. With
            // no valid DTM nothing changes.
            bool bValidDTM = HasValidDTM(X, Y, out seafloorHeight);
            if (bValidDTM)
            {
                var depth = seafloorHeight - Depth;
                DepthOffset = depth;
            }
        }
#endregion
        /// <summary>
        /// Stores the depth as height or depth depending on the project setting.
        /// </summary>
        private void SetDepth(double posZ, Move3Project m3Project)
        {
            // Sp.Z holds the converted value and the Depth getter reverses it; the display Z
            // follows only while measured coordinates are shown.
            Sp.Z = HeightConverter.DepthToHeight(posZ, m3Project.UseDepthAsHeight);
            if (!m_bUseAdjustedCoordinatesForDisplay)
                position_m.Z = posZ;
        }

        public DeselectionType SelectionStatus
        {
            // Converts between the COM deselection value and the NaviModel enum; setting it also
            // marks the tree node info as dirty.
            get { return move3DeselectionTypeToNmDeselectionType(Sp.Deselection); }
            set
            {
                Sp.Deselection = nmDeselectionTypeToMove3DeselectionType(value);
                treeNodeInfoIsDirty = true;
            }
        }
        public string FeatureCode
        {
            get { return Sp.FeatureCode; }
            set { Sp.FeatureCode = value; }
        }
        public double X
        {
            get { return Sp.X; }
            set
            {
                // Written straight into the COM point; position_m follows only when measured
                // coordinates are displayed, so an adjusted display position is not overwritten. Y
                // behaves the same.
                Sp.X = value;
                if (!m_bUseAdjustedCoordinatesForDisplay)
                    position_m.X = value;
             }
        }
        public double Y
        {
            get { return Sp.Y; }
            set
            {
                Sp.Y = value;
                if (!m_bUseAdjustedCoordinatesForDisplay)
                    position_m.Y = value;
            }
        }
        public double Depth
        {
            // Converts with the current project's UseDepthAsHeight on every read and write, so
            // changing that setting changes what is read back from the same Sp.Z.
            get { return HeightConverter.HeightToDepth(Sp.Z, GetProject().UseDepthAsHeight); }//In metres.
            set { SetDepth(value, GetProject()); }//In metres.
        }
        public double DepthOffset
        //In metres.
        {
            get { return _dDepthOffset; }
            // Setting an offset moves the station: with a valid DTM and an active DTM the depth
            // becomes seafloor height minus the offset, e.g. seafloor 60 and offset 8 give depth
            // 52. In every other case the stored offset becomes 0 and the depth is left alone.
            set
            {
                double seafloorHeight;
                bool bValidDTM = this.HasValidDTM(X, Y, out seafloorHeight);
                if (bValidDTM)
                {
                    _dDepthOffset = value;
                    var dtm = GetActiveDTM();
                    if (dtm != null)
                    {
                        double seafloorDepth = seafloorHeight - _dDepthOffset;
                        SetDepth(seafloorDepth, GetProject());
                    }
                    else
                        _dDepthOffset = 0d;
                }
                else
                    _dDepthOffset = 0d;
            }
        }
        public FixedType FixedPosition
        {
            // Converts between the COM fixed value and the NaviModel enum, as DeflectionFixed
            // does.
            get { return move3FixedTypeToNmFixedType(Sp.Fixed); }
            set { Sp.Fixed = nmFixedTypeToMove3FixedType(value); }
        }
        public double StdX
        {
            get { return Sp.SdX; }//In metres.
            set
            {
                // Negative values are dropped without error, leaving the old value; zero is
                // accepted. StdY, StdDepth, IdealCE and IdealHI follow the same rule.
                if (value < 0.0)
                    return;
                Sp.SdX = value;
            }
        }
        public double StdY
        {
            get { return Sp.SdY; }//In metres.
            set
            {
                if (value < 0.0)
                    return;
                Sp.SdY = value;
            }
        }
        public double StdDepth
        {
            get { return Sp.SdZ; }//In metres.
            set
            {
                if (value < 0.0)
                    return;
                Sp.SdZ = value;
            }
        }

        public bool ShowAdvancesErrorSettings
        {
            get { return m_bShowAdvancesErrorSettings; }
            set
            {
                m_bShowAdvancesErrorSettings = value;
            }
        }
        public double IdealCE
        {
            get { return Sp.IdealCE; }
            set
            {
                if (value < 0.0)
                    return;
                Sp.IdealCE = value;
            }
        }
        public double IdealHI
        {
            get { return Sp.IdealHI; }
            set
            {
                if (value < 0.0)
                    return;
                Sp.IdealHI = value;
            }
        }
        public FixedType DeflectionFixed
        {
            get { return move3FixedTypeToNmFixedType(Sp.DeflectionFixed); }
            set { Sp.DeflectionFixed = nmFixedTypeToMove3FixedType(value); }
        }
        public double DeflectionE
        {
            get { return Sp.DeflectionE; }
            set { Sp.DeflectionE = value; }
        }
        public double DeflectionN
        {
            get { return Sp.DeflectionN; }
            set { Sp.DeflectionN = value; }
        }
        public double GeoidHeight
        {
            // Uses the same depth/height conversion as Depth, so the geoid height reads in the
            // project's vertical sense.
            get { return HeightConverter.HeightToDepth(Sp.GeoidHeight, GetProject().UseDepthAsHeight); }
            set { Sp.GeoidHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight); }
        }

        protected bool AdjustmentUpdatedResults(out int dim)
        {
            // True when the adjustment gave at least one coordinate dimension; dim carries that
            // count for the grid heading.
            dim = RefreshSurveyPointCatesianStatistics();
            return (dim > 0 ? true : false);
        }

        private int RefreshSurveyPointCatesianStatistics()
        {
            move3StationType dummy;
            // The adjusted coordinates are always overwritten through the out parameters. The
            // ellipse, criterion circle, height SD and test values are read only when n > 0, so
            // after an adjustment without results they keep their previous values.
            int n = Sp.GetAdjustedCoordinates(out _xAdjusted, out _yAdjusted, out _depthAdjusted, out dummy);
            if (n > 0)
            {
                Sp.GetStandardEllipses(out _errorEllipseAbsolute._dMajorAxis, out _errorEllipseAbsolute._dMinorAxis, out _errorEllipseAbsolute._dPhi);
                _errorEllipseAbsolute._dRadiusCriterionCircle = Sp.GetRadiusCriterionCircle();
                _errorEllipseAbsolute._dRelativeHeightSD = Sp.GetSdAdjustedHeight();
                Sp.GetTTest(out _dTTest, out _dTTestFactor, out _iTTestDim, out _dTTestEstimateErrorX, out _dTTestEstimateErrorY, out _dTTestEstimateErrorDepth);
                Sp.GetWTestX(out _dWTestX, out _dWTestFactorX, out _dWTestEstimateErrorX);
                Sp.GetWTestY(out _dWTestY, out _dWTestFactorY, out _dWTestEstimateErrorY);
                Sp.GetWTestZ(out _dWTestDepth, out _dWTestFactorDepth, out _dWTestEstimateErrorDepth);
            }
            return n;
        }

        public double XAdjusted
        {
            get { return _xAdjusted; }
        }
        /// <summary>
        /// Residual = measured minus adjusted, e.g. X 100.00 and adjusted 99.98 give 0.02; NaN
        /// while no adjusted value exists.
        /// </summary>
        public double XResidual { get { return X - XAdjusted; } }
        public double YAdjusted
        {
            get { return _yAdjusted; }
        }
        public double YResidual { get { return Y - YAdjusted; } }
        public double DepthAdjusted
        {
            get { return _depthAdjusted; }
        }
        public double DepthResidual { get { return Depth - DepthAdjusted; } }
        public double ErrorEllipseSemiMajorAxis
        {
            get { return _errorEllipseAbsolute.MajorAxis; }
        }
        public double ErrorEllipseSemiMinorAxis
        {
            get { return _errorEllipseAbsolute.MinorAxis; }
        }
        public double ErrorEllipseOrientation
        {
            // Phi is kept in radians and converted to the direction unit used for display.
            get { return DirectionConverter.RadToUnit(_errorEllipseAbsolute.Phi); }
        }

        public double SemiMajorOverSemiMinorAxis { get { return _errorEllipseAbsolute.MajorOverMinor; } }
        //Radius of the criterion circle, RCC, scaled with confidence level.
        //NOTE: Only computed in free networks.
        public double RadiusCriterionCircle { get { return _errorEllipseAbsolute.RadiusCriterionCircle; } }
        public double MajorOverRCC { get { return _errorEllipseAbsolute.MajorOverRadiusCriterionCircle; } }
        public double TTest
        {
            get { return _dTTest; }
        }
        public double TTestFactor
        {
            get { return _dTTestFactor; }
        }
        public int TTestDim
        {
            get { return _iTTestDim; }
        }
        public double TTestEstimateErrorX
        {
            get { return _dTTestEstimateErrorX; }
        }
        public double TTestEstimateErrorY
        {
            get { return _dTTestEstimateErrorY; }
        }
        public double TTestEstimateErrorDepth
        {
            get { return _dTTestEstimateErrorDepth; }
        }
        public double WTestX { get { return _dWTestX; } }
        public double WTestFactorX { get { return _dWTestFactorX; } }
        public double WTestEstimateErrorX { get { return _dWTestEstimateErrorX; } }
        public double WTestY { get { return _dWTestY; } }
        public double WTestFactorY { get { return _dWTestFactorY; } }
        public double WTestEstimateErrorY { get { return _dWTestEstimateErrorY; } }
        public double WTestDepth { get { return _dWTestDepth; } }
        public double WTestFactorDepth { get { return _dWTestFactorDepth; } }
        public double WTestEstimateErrorDepth { get { return _dWTestEstimateErrorDepth; } }

        #region Serialization

        public override void Serialize(ESerializer ser)
        {
            // Local fields are read or written with defaults equal to their initial values, so a
            // missing key loads as a new point would start.
            base.Serialize(ser);

            ser.SerializeDouble(ref _dDepthOffset, "DepthOffset", 0.0);
            // The stored type is checked against Cartesian in Notify once the project is loaded.
            ser.SerializeEnum<SurveyPoint.PointTypes>(ref _surveyPointType, "SurveyPointType", SurveyPoint.PointTypes.Cartesian);
            ser.SerializeBool(ref m_bShowAdvancesErrorSettings, "ShowAdvancesErrorSettings", false);
            ser.SerializeDouble(ref _xAdjusted, "XAdjusted", double.NaN);
            ser.SerializeDouble(ref _yAdjusted, "YAdjusted", double.NaN);
            ser.SerializeDouble(ref _depthAdjusted, "DepthAdjusted", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dMajorAxis, "ErrorEllipseSemiMajorAxis", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dMinorAxis, "ErrorEllipseSemiMinorAxis", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dPhi, "ErrorEllipseOrientation", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dRadiusCriterionCircle, "RadiusCriterionCircle", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dRelativeHeightSD, "RelativeHeightSD", double.NaN);

            ser.SerializeDouble(ref _dTTest, "TTest", double.NaN);
            ser.SerializeDouble(ref _dTTestFactor, "TTestFactor", double.NaN);
            ser.SerializeInt(ref _iTTestDim, "TTestDim", -1);
            ser.SerializeDouble(ref _dTTestEstimateErrorX, "TTestEstimateErrorX", double.NaN);
            ser.SerializeDouble(ref _dTTestEstimateErrorY, "TTestEstimateErrorY", double.NaN);
            ser.SerializeDouble(ref _dTTestEstimateErrorDepth, "TTestEstimateErrorDepth", double.NaN);

            ser.SerializeDouble(ref _dWTestX, "WTestX", double.NaN);
            ser.SerializeDouble(ref _dWTestFactorX, "WTestFactorX", double.NaN);
            ser.SerializeDouble(ref _dWTestEstimateErrorX, "WTestEstimateErrorX", double.NaN);
            ser.SerializeDouble(ref _dWTestY, "WTestY", double.NaN);
            ser.SerializeDouble(ref _dWTestFactorY, "WTestFactorY", double.NaN);
            ser.SerializeDouble(ref _dWTestEstimateErrorY, "WTestEstimateErrorY", double.NaN);
            ser.SerializeDouble(ref _dWTestDepth, "WTestDepth", double.NaN);
            ser.SerializeDouble(ref _dWTestFactorDepth, "WTestFactorDepth", double.NaN);
            ser.SerializeDouble(ref _dWTestEstimateErrorDepth, "WTestEstimateErrorDepth", double.NaN);

            //This one will use operator= of move3point.
            if (ser.IsSaving())
                ser.SerializeClass(Sp, "SurveyPointCartesianClass", false, null);

            //To be able to create the matching Move3Point we first need to determine which type of Move3Point this is.
            //Since the Move3Point is not serialized (In general we prefer to use the operator= of the COM-objects to serialize),
            // we have to wait until the project is fully loaded to be able to create this point. In order to achive this, we need to
            // subscribe to the OnNewProjectLoaded event and create the point when it is being notified.
            if (ser.IsLoading())
            {
                //This one will use operator= of move3point.
                //In order to support backwards compability we created a temporary here.
                try
                {
                    // If the COM object cannot be made, an error box is shown and the point block
                    // is skipped, leaving _surveyPointTemp unassigned.
                    _surveyPointTemp = new SurveyPointCartesian();
                }
                catch (System.Exception e)
                {
                    Alvetro.Utils.EMessageBox.ShowError("Unable to load Geodetic Network Survey Point. " + e.Message, "Geodetic Network Error");
                    return;
                }
                ser.SerializeClass(_surveyPointTemp, "SurveyPointCartesianClass", false, null);
            }
        }
        #endregion

        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            // The base class handles the notification first; the COM point is rebuilt here only on
            // OnNewProjectLoaded.
            base.Notify(nEvent, o);

            if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
            {
                Move3Project m3proj = GetProject();
                // The new point replaces _surveyPoint before the type check, so a wrong type
                // throws NotSupportedException with the fresh, uncopied point already in place.
                this._surveyPoint = m3proj.GetMove3Factory().CreateMove3Point(_surveyPointType);
                if (_surveyPointType != SurveyPoint.PointTypes.Cartesian)
                {
                    throw new System.NotSupportedException("Invalid survey point type: " + this._surveyPointType.ToString() + " Expected type: Grid.");
                }
                else
                    Sp.CopyFrom(_surveyPointTemp);

                this._surveyPointTemp = null; //Make sure that it never has the old values.
            }
        }

        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            // Selection sphere and fixed/free symbol are drawn after the base drawing, so they
            // appear on top of it.
            base.DrawGL(Glp);

            Move3ConfigDisplay move3ConfigDisplay = GetProject().GetConfigDisplay();

            // Draw the survey point
            if (this.IsSelected())
                DrawSelectedSurveyPoint(Glp, move3ConfigDisplay.SurveyPointSelectionColor);

            // Draw the fixed/free symbols on the survey point
            if (_bDrawFixedSymbolsForStations)
                DrawFixedFreeSymbolsSurveyPoint(Glp, this.FixedPosition == FixedType.Fixed, false, move3ConfigDisplay.SurveyPointFixedColor, move3ConfigDisplay.SurveyPointFreeColor);
        }

        public bool HasAdjustedCoordinates
        {
            // Checks X and Y only; DepthAdjusted may still be NaN when this is true.
            get { return !double.IsNaN(_xAdjusted) && !double.IsNaN(_yAdjusted); }
        }

        public override void DrawTransparentGL(CaltaTec.GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);

            Move3ConfigDisplay move3ConfigDisplay = GetProject().GetConfigDisplay();

            //Draw the ellipses.
            if (this.HasAdjustedCoordinates && _bDrawStatisticSymbolsForStations)
            {
                // The ellipse sits at the adjusted position; both semi-axes and the depth residual
                // are multiplied by _iErrorEllipseScaleFactor before drawing, so the axis lines
                // below use the same scaling.
                EVector3D standardEllipseCenterPosition = new EVector3D(XAdjusted, YAdjusted, DepthAdjusted);
                GlpHelper.DrawEllipse3D(Glp, standardEllipseCenterPosition, ErrorEllipseSemiMajorAxis * _iErrorEllipseScaleFactor, ErrorEllipseSemiMinorAxis * _iErrorEllipseScaleFactor, _errorEllipseAbsolute.PhiInDeg, DepthResidual * _iErrorEllipseScaleFactor, move3ConfigDisplay.ErrorEllipseColor);
                if (_bDrawErrorEllipseAxis)
                {
                    GlpHelper.DrawEllipse3DAxis(Glp, standardEllipseCenterPosition, ErrorEllipseSemiMajorAxis * _iErrorEllipseScaleFactor, ErrorEllipseSemiMinorAxis * _iErrorEllipseScaleFactor,
                        _errorEllipseAbsolute.PhiInDeg, DepthResidual * _iErrorEllipseScaleFactor, move3ConfigDisplay.ErrorEllipseAxisColor);
                }
                if (_bShowOriginalStationPoints)
                {
                    // A ghost sphere labelled "Org" marks the measured position next to the
                    // adjusted ellipse.
                    EVector3D observationCenter = new EVector3D(X, Y, Depth);
                    GlpHelper.DrawGhostSphere(Glp, observationCenter, WPColor, "Org");
                }
            }

            // Draw the survey point deactivated symbol if the survey point has been deactivated by the user
            if (this.SelectionStatus == DeselectionType.Deactivated)
            {
                // Drawn whether or not adjustment results exist, so deactivated stations stay
                // visible without statistics.
                DrawDeactivatedSurveyPoint(Glp, move3ConfigDisplay.SurveyObservationDeactivatedColor);
            }
        }
    }
}
