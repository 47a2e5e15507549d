/*
 * Wraps a MOVE3 grid survey point (SurveyPointGrid) for the application's model. It forwards
 * coordinates, constraints and uncertainties to the wrapped point through the Sp cast, converting
 * depth, height and direction units along the way. RefreshSurveyPointGridStatistics copies
 * network-adjustment results from the MOVE3 point into cached fields; those fields feed the
 * read-only statistic properties, the error-ellipse drawing and serialization. The display
 * position position_m follows either the measured or the adjusted coordinates, chosen by the flag
 * RefreshStatistics stores, and the coordinate setters only move it while measured coordinates are
 * shown. On load, the MOVE3 data is read into a temporary object and copied into a newly created
 * point only when the OnNewProjectLoaded notification arrives.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using MOVE3COMLib;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Class representing survey point on grid. No survey points are observed towards the grid point.
    /// </summary>
    public class NmSurveyPointGrid : NmSurveyPoint
    {
        /// <summary>
        /// Vertical offset from the depth a Digital Terrain Model when applied.
        /// </summary>
        private double _dDepthOffset;

        /// <summary>
        /// Flag indicating whether or not advanced error settings should be shown.
        /// </summary>
        private bool m_bShowAdvancesErrorSettings;

        /// <summary>
        /// Constructor
        /// </summary>
        public NmSurveyPointGrid():this(new SurveyPointGrid())
        {   
        }

        #region Statistic Variables

        /// <summary>
        /// Adjusted position for station easting coordinate
        /// </summary>
        protected double _eastingAdjusted = double.NaN;

        /// <summary>
        /// Adjusted position for station northing coordinate
        /// </summary>
        protected double _northingAdjusted = double.NaN;

        /// <summary>
        /// Adjusted position for station in depth coordinate (DH due to vertical adjustment)
        /// </summary>
        protected double _depthAdjusted = double.NaN;

        /// <summary>
        /// T-Test
        /// </summary>
        protected double _dTTest = double.NaN;

        /// <summary>
        /// T-Test Factor
        /// </summary>
        protected double _dTTestFactor = double.NaN;

        /// <summary>
        /// T-Test Dim
        /// </summary>
        protected int _iTTestDim = -1;

        /// <summary>
        /// T-Test Error on Easting.
        /// </summary>
        protected double _dTTestEstimateErrorEast = double.NaN;

        /// <summary>
        /// T-Test Error on Northing
        /// </summary>
        protected double _dTTestEstimateErrorNorth = double.NaN;

        /// <summary>
        /// T-Test Error on Depth.
        /// </summary>
        protected double _dTTestEstimateErrorDepth = double.NaN;

        /// <summary>
        /// W-Test Easting.
        /// </summary>
        protected double _dWTestEasting = double.NaN;

        /// <summary>
        /// W-Test Factor Easting.
        /// </summary>
        protected double _dWTestFactorEasting = double.NaN;

        /// <summary>
        /// W-Test Error Estimate Easting.
        /// </summary>
        protected double _dWTestEstimateErrorEasting = double.NaN;

        /// <summary>
        /// W-Test Northing.
        /// </summary>
        protected double _dWTestNorthing = double.NaN;

        /// <summary>
        /// W-Test Factor Northing.
        /// </summary>
        protected double _dWTestFactorNorting = double.NaN;

        /// <summary>
        /// W-Test Error Estimate Northing.
        /// </summary>
        protected double _dWTestEstimateErrorNorthing = double.NaN;

        /// <summary>
        /// W-Test Depth.
        /// </summary>
        protected double _dWTestDepth = double.NaN;

        /// <summary>
        /// W-Test Factor Depth.
        /// </summary>
        protected double _dWTestFactorDepth = double.NaN;

        /// <summary>
        /// W-Test Error Estimate Depth.
        /// </summary>
        protected double _dWTestEstimateErrorDepth = double.NaN;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public NmSurveyPointGrid(SurveyPointGrid surveyPoint) : 
            base(surveyPoint,SurveyPoint.PointTypes.Grid)
        {
            // The model's display name is taken once from the MOVE3 station name at construction;
            // later edits from the property grid go through OnNameChangedFromGUI.
            EModel.Name = surveyPoint.StationName;
            // A newly constructed grid point starts with its height constrained as fixed; the
            // FixedDepth property writes the same MOVE3 field and can free it again.
            Sp.FixedHeight = move3FixedType.cFixed;
            
        }

        /// <summary>
        /// Returns surveypoint object
        /// </summary>
        private SurveyPointGrid Sp => (SurveyPointGrid) _surveyPoint;

        /// <summary>
        /// Return typename.
        /// </summary>
        /// <returns></returns>
        public static string s_GetTypeName()
        {
            // Static so the name is available without an instance; GetTypeName forwards here, so
            // both always return the same string.
            return "NmSurveyPointGrid";
        }

        /// <summary>
        /// Return typename.
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Add to project
        /// </summary>
        /// <param name="m3Project"></param>
        /// <returns></returns>
        public override int AddToProject(Move3Project m3Project)
        {
            // Registration is delegated entirely to the wrapped MOVE3 point, and its integer
            // result is passed back unchanged.
            return Sp.AddToProject(m3Project);
        }

        /// <summary>
        /// Refresh the statistics of the kinds.
        /// </summary>
        public override void RefreshStatistics(bool bUseAdjustedCoordinatesForDisplay, bool bShowOriginalStationPoints)
        {
            // Statistics are reloaded first so that the adjusted coordinates read below come from
            // the latest adjustment rather than from older cached values.
            RefreshSurveyPointGridStatistics();

            if (bUseAdjustedCoordinatesForDisplay)
            {
                // OnTimer reads this flag and stops writing dragged positions back into the
                // measured coordinates while adjusted ones are on screen.
                bAdjustedCoordinatesInUse = true;
                // Each axis falls back to its measured value on its own. For example, adjusted
                // easting 1000.2 with adjusted northing NaN gives a display position of (1000.2,
                // measured northing, ...).
                position_m.X = !double.IsNaN(EastingAdjusted) ? EastingAdjusted : Easting;
                position_m.Y = !double.IsNaN(NorthingAdjusted) ? NorthingAdjusted : Northing;
                position_m.Z = !double.IsNaN(DepthAdjusted) ? DepthAdjusted : Depth;
            }
            else
            {
                // With measured coordinates shown, OnTimer is allowed to write screen edits back
                // into Easting, Northing and Depth.
                bAdjustedCoordinatesInUse = false;
                position_m.X = Easting;
                position_m.Y = Northing;
                position_m.Z = Depth;
            }
            // Stored only after position_m is set; the Easting and Northing setters and SetDepth
            // read it to decide whether their writes also move the display position.
            m_bUseAdjustedCoordinatesForDisplay = bUseAdjustedCoordinatesForDisplay;
            // Read by DrawTransparentGL to decide whether a ghost sphere marks the measured
            // position next to the adjusted one.
            _bShowOriginalStationPoints = bShowOriginalStationPoints;


        }

        /// <summary>
        /// Assign default uncertainties
        /// </summary>
        /// <param name="config"></param>
        public override void AssignDefaultUncertainty(Move3Config config)
        {
            // Goes through the property setters, so a negative default in the configuration is
            // ignored and the previous standard deviation is kept.
            StdEasting = config.SDDefaultEasting_m;
            StdNorthing = config.SDDefaultNorthing_m;
            StdHeight = config.SDDefaultVertical_m;
        }

        /// <summary>
        /// Setter for the position of the station.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="m3Project"></param>
        public override void SetPosition(EVector3D pos,Move3Project m3Project)
        {
            // Uses the Easting and Northing setters so that position_m follows when measured
            // coordinates are displayed.
            Easting = pos.x;
            Northing = pos.y;
            // The passed project, not GetProject, decides whether pos.z is read as a depth or as a
            // height.
            SetDepth(pos.z, m3Project);
        }

        /// <summary>
        /// Initialize depth offset from DTM.
        /// </summary>
        public override void InitializeDepthOffsetFromDTM()
        {
            // Starts as NaN and is only used when HasValidDTM succeeds; without a valid DTM at
            // this position the offset is left unchanged.
            double dHeightDTM = double.NaN;
            if (HasValidDTM( Easting, Northing, out dHeightDTM ))
            {
                // The offset is the DTM value minus the depth, the inverse of the DepthOffset
                // setter's depth = DTM value - offset. For example, DTM value 25.0 and depth 20.0
                // give 5.0, and the setter then recomputes the same depth, 25.0 - 5.0 = 20.0.
                double dDepthOffset = dHeightDTM - Depth;
                DepthOffset = dDepthOffset;
            }
        }

        /// <summary>
        /// Set depth. If in either height or depth mode depends on project settings.
        /// </summary>
        /// <param name="posZ"></param>
        /// <param name="m3Project"></param>
        private void SetDepth(double posZ,Move3Project m3Project)
        {
            // MOVE3 stores a height, so posZ, given in the project's depth or height convention,
            // is converted before it is stored.
            bool bUseDepthAsHeight = m3Project.UseDepthAsHeight;
            Sp.Height = HeightConverter.DepthToHeight(posZ, bUseDepthAsHeight);

            // While adjusted coordinates are displayed, the display Z stays on the adjusted value.
            // Otherwise it is recomputed from the stored height, so it matches exactly what the
            // Depth getter returns.
            if (!m_bUseAdjustedCoordinatesForDisplay)
            {
                position_m.Z = HeightConverter.HeightToDepth(Sp.Height, bUseDepthAsHeight);
            }
        }


        /// <summary>
        /// Refresh statistic for survey point grid 
        /// </summary>
        private int RefreshSurveyPointGridStatistics()
        {
            move3StationType stationType;
            // The returned dimension says whether a result exists. The three adjusted coordinates
            // are out arguments, so they are overwritten whatever the dimension is. The adjusted
            // depth arrives as a MOVE3 height, and DepthAdjusted converts it on each read.
            int statisticDim = Sp.GetAdjustedCoordinates(out _eastingAdjusted, out _northingAdjusted, out _depthAdjusted, out stationType);

            // With a dimension of zero or less, the ellipse and test fields keep whatever they
            // held before, including values restored by Serialize.
            if (statisticDim > 0)
            {
                // Writes straight into the fields of _errorEllipseAbsolute, whose derived values
                // (axis ratios, orientation in degrees) are read by the error-ellipse properties.
                Sp.GetStandardEllipses(out _errorEllipseAbsolute._dMajorAxis, out _errorEllipseAbsolute._dMinorAxis, out _errorEllipseAbsolute._dPhi);
                _errorEllipseAbsolute._dRadiusCriterionCircle = Sp.GetRadiusCriterionCircle();
                _errorEllipseAbsolute._dRelativeHeightSD = Sp.GetSdAdjustedHeight();
                // Fills the T-test value, factor, dimension and the three per-axis error estimates
                // in a single call.
                Sp.GetTTest(out _dTTest, out _dTTestFactor, out _iTTestDim, out _dTTestEstimateErrorEast, out _dTTestEstimateErrorNorth, out _dTTestEstimateErrorDepth);

                Sp.GetWTestEasting(out _dWTestEasting, out _dWTestFactorEasting, out _dWTestEstimateErrorEasting);
                Sp.GetWTestNorthing(out _dWTestNorthing, out _dWTestFactorNorting, out _dWTestEstimateErrorNorthing);
                // The MOVE3 height W-test results are stored in the depth-named fields as they
                // come, without a height/depth conversion.
                Sp.GetWTestHeight(out _dWTestDepth, out _dWTestFactorDepth, out _dWTestEstimateErrorDepth);
            }

            // AdjustmentUpdatedResults treats a positive value as success and passes it on as the
            // dimension; for example, 3 yields the grid category "Adjusted Coordinates 3D".
            return statisticDim;
        }

        /// <summary>
        /// Method called on OnTimer.
        /// </summary>
        /// <param name="ticks"></param>
        public override bool OnTimer(int ticks)
        {
            // The base class does its own timer work first; its redraw flag is what this method
            // returns on every path.
            var bRedraw = base.OnTimer(ticks);

            // The centre position comes in centimetres. The keyed DirtyCheck entries report
            // whether these values changed, and only a reported change triggers a write-back.
            var pos_cm = GetCenterPositionENZ_cm();
            if (DirtyCheck.begin(this, "GridSurveyPointPosCheck").add(pos_cm.x).add(pos_cm.y).isDirty())
            {
                if (!bAdjustedCoordinatesInUse)
                {
                    // Centimetres to metres, for example 123456 cm becomes 1234.56 m. This is
                    // skipped while adjusted coordinates are displayed, so an adjusted display
                    // position is never copied into the measured easting and northing.
                    Easting = pos_cm.x*0.01;
                    Northing = pos_cm.y*0.01;
                }
            }

            // Depth uses its own key, so a purely vertical move is detected even when easting and
            // northing are unchanged.
            if (DirtyCheck.begin(this,"GridSurveyPointDepthCheck").add(pos_cm.z).isDirty())
            {
                if (!bAdjustedCoordinatesInUse)
                {
                    // This local hides the Depth property inside this block; the property is
                    // reached through this.Depth below.
                    var Depth = pos_cm.z*0.01;
                    // With an active DTM, the new depth is applied by shifting DepthOffset, whose
                    // setter computes depth = DTM value - offset. Example: DTM value 20.0, offset
                    // 10.0, current depth 10.0, new depth 10.5, so delta is 0.5, the offset
                    // becomes 9.5 and the setter gives 20.0 - 9.5 = 10.5.
                    if (GetActiveDTM() != null)
                    {
                        double curDepth = this.Depth;
                        var delta = (Depth - curDepth);
                        DepthOffset -= delta;
                        // Returns early because the DepthOffset setter has already written the
                        // depth; the direct assignment below must not run as well.
                        return bRedraw;
                    }

                    // Without an active DTM, the depth is written directly through the property,
                    // which converts it to a MOVE3 height.
                    this.Depth = Depth;
                }
            }
            return bRedraw;
        }

        /// <summary>
        /// Get the status bulb
        /// </summary>
        /// <returns></returns>
        protected override StatusBulb UpdateStatusBulb()
        {
            // The bulb is built from the current SelectionStatus and the display configuration's
            // colour for deactivated observations.
            var color = GetProject().GetConfigDisplay().SurveyObservationDeactivatedColor;

            return new StatusBulbActivation(SelectionStatus, color);
        }


        /// <summary>
        /// Return the survey point as dynamic grid
        /// </summary>
        /// <param name="dgc"></param>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Without a project there is no depth/height mode and no DTM to query, so the grid is
            // left with no rows from this point.
            var project = GetProject();
            if (project == null)
                return;
            var useDepthAsHeight = project.UseDepthAsHeight;

            double HeightDTM;
            // Checked once at the measured easting and northing. The result decides both whether
            // the depth row is read-only and whether the offset row or the offset reset applies.
            bool bHasValidDTM = HasValidDTM(Easting, Northing, out HeightDTM);

            // The second argument of each add call matches a property of this class (for example
            // Easting, StdHeight or DepthOffset), so renaming a property means changing the
            // matching string here as well.
            var dsname = dgc.addString("Name", "Name", "Station Name for grid survey point. Station name must me unique.");
            dsname.onChanged += OnNameChangedFromGUI;

            var desStatus = dgc.addEnum("Survey Point Type", "SurveyPointType", "Type of survey point.");
            // The point type is shown for information only and cannot be edited from the grid.
            desStatus.setReadOnly(true);
                dgc.addEnum("Selection Status", "SelectionStatus", "Set selection status. Deselected stations will not be used in network adjustment.");


                dgc.addCategory("Position");
                dgc.addDoubleWithXYUnit("Easting", "Easting", 1.0, "Easting.");
                dgc.addDoubleWithXYUnit("Northing", "Northing", 1.0, "Northing.");
                // Read-only when a valid DTM exists, because the depth is then driven through
                // DepthOffset. GenerateDepthHeightLabel fills %DH% according to the project's
                // depth/height mode.
                dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("%DH%", useDepthAsHeight), "Depth",
                    1.0,
                    HeightConverter.GenerateDepthHeightLabel("%DH%", useDepthAsHeight)).setReadOnly(bHasValidDTM);

                // The offset row is added only with a valid DTM in height mode. With a valid DTM
                // in depth mode, neither this row nor the reset below applies, and the stored
                // offset stays as it is.
                if (bHasValidDTM && useDepthAsHeight)
                        dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("Station height", useDepthAsHeight),
                            "DepthOffset", 1.0,
                            HeightConverter.GenerateDepthHeightLabel("Station height above seafloor.", useDepthAsHeight));
            else if (!bHasValidDTM)
            {
                // Without a valid DTM the offset is cleared while the grid is built. Building the
                // grid therefore also changes the stored DepthOffset.
                DepthOffset = 0.0;
            }
            // Constraint settings; the FixedPosition and FixedDepth values chosen here also drive
            // the fixed/free symbols drawn in DrawGL.
            dgc.addCategory("Settings");
                var desFF =
                    dgc.addEnum("Fixed Position", "FixedPosition",
                        "Position constraint. For Control Points set to Fixed. Default = Free.");
                // Changing the position constraint calls Refresh(this) on this point.
                desFF.onChanged += () => Refresh(this);
                var desDF =
                    dgc.addEnum(HeightConverter.GenerateDepthHeightLabel("Fixed %DH%", useDepthAsHeight), "FixedDepth",
                        HeightConverter.GenerateDepthHeightLabel("%DH% constraint. For Control Points set to Fixed. Default = Free.", useDepthAsHeight));
                desDF.onChanged += () => Refresh(this);

                dgc.addCategory("Error Settings");
                // Rows bound to the standard-deviation setters; a negative entry is silently
                // dropped there and the old value kept.
                dgc.addDoubleWithXYUnit("SD Easting", "StdEasting", 1.0,
                    "Standard deviation for Easting coordinate. Value must be >= 0.0 meter.");
                dgc.addDoubleWithXYUnit("SD Northing", "StdNorthing", 1.0,
                    "Standard deviation for Northing coordinate. Value must be >= 0.0 meter.");
                dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("SD %DH%", useDepthAsHeight), "StdHeight",
                    1.0,
                    HeightConverter.GenerateDepthHeightLabel("Standard deviation for %DH% coordinate. Value must be >= 0.0 meter.", useDepthAsHeight));

            
                var advErrorSettings = dgc.addBool("Show Advanced Error Settings", "ShowAdvancesErrorSettings",
                    "Show advanced error settings such as centering error and deflection etc.");
                // Toggling calls Refresh(this). The advanced rows below are added only if
                // ShowAdvancesErrorSettings is true while the grid is being built, so they appear
                // or vanish only when the grid is built again.
                advErrorSettings.onChanged += () => Refresh(this);

                if (ShowAdvancesErrorSettings)
                {
                    dgc.addDoubleWithXYUnit("Centering Error", "IdealCE", 1.0,
                        "Ideal Centering Error. Value must be >= 0.0 meter.");
                    dgc.addDoubleWithZUnit("Instrument Height Error", "IdealHI", 1.0,
                        "Ideal Height of Instrument error. Value must be >= 0.0 meter.");

                    dgc.addEnum("Deflection", "DeflectionFixed", "Toggle use of deflection to free or fixed. Default = Free.");
                    // Deflections are shown in the display direction unit; the DeflectionE and
                    // DeflectionN properties convert to and from the radians MOVE3 keeps.
                    dgc.addDoubleWithDirectionUnit("Deflection Easting", "DeflectionE", 1.0, "Deflection Easting.");
                    dgc.addDoubleWithDirectionUnit("Deflection Northing", "DeflectionN", 1.0, "Deflection Northing.");
                    dgc.addDoubleWithZUnit("Geoid Height", "GeoidHeight", 1.0, "Geoide Height. A geoid height must be specified in order for deflection to be applied.");
                }
                // AdjustmentUpdatedResults re-reads every statistic from MOVE3 each time the grid
                // is built, so the rows show current results even without an earlier
                // RefreshStatistics. Without a result, no statistic categories are added at all.
                int dim;
                //  Statistics
                if (AdjustmentUpdatedResults(out dim))
                {

                    dgc.addCategory("Adjusted Coordinates " + dim + "D");
                    dgc.addDoubleWithXYUnit("Adjusted Easting", "EastingAdjusted", 1.0, "Adjusted Easting coordinate.");
                    // The residual rows show measured minus adjusted and come out as NaN when the
                    // adjusted value is NaN.
                    dgc.addDoubleWithXYUnit("Residual Easting", "EastingResidual", 1.0,
                        "Residual on Easting coordinate, Residual=Measured-Adjusted.");
                    dgc.addDoubleWithXYUnit("Adjusted Northing", "NorthingAdjusted", 1.0, "Adjusted Northing coordinate.");
                    dgc.addDoubleWithXYUnit("Residual Northing", "NorthingResidual", 1.0,
                        "Residual on Northing coordinate, Residual=Measured-Adjusted.");
                    dgc.addDoubleWithZUnit(
                        HeightConverter.GenerateDepthHeightLabel("Adjusted %DH%", useDepthAsHeight), "DepthAdjusted",
                        1.0, HeightConverter.GenerateDepthHeightLabel("Adjusted %DH%", useDepthAsHeight));
                    dgc.addDoubleWithZUnit(
                        HeightConverter.GenerateDepthHeightLabel("Residual %DH%", useDepthAsHeight),
                        "DepthResidual",
                        1.0,
                        HeightConverter.GenerateDepthHeightLabel(
                           "Residual on %DH%  coordinate, Residual=Measured-Adjusted.", useDepthAsHeight));

                    dgc.addCategory("Error Ellipse");
                    dgc.addDoubleWithXYUnit("Semi Major Axis", "ErrorEllipseSemiMajorAxis", 1.0,
                        "Error Ellipse, Semi Major Axis");
                    dgc.addDoubleWithXYUnit("Semi Minor Axis", "ErrorEllipseSemiMinorAxis", 1.0,
                        "Error Ellipse, Semi Minor Axis.");
                    dgc.addDouble("Semi Major/Semi Minor", "SemiMajorOverSemiMinorAxis", "", 1.0, 2,
                        "Calculated proportion of Semi Major Axis /Semi Minor Axis.");

                    // The criterion-circle row and its ratio are added only when a radius was
                    // delivered; a NaN radius hides both rows.
                    if (!double.IsNaN(RadiusCriterionCircle))
                    {
                        dgc.addDoubleWithXYUnit("Radius Criterion Circle", "RadiusCriterionCircle", 1.0,
                            "Radius of the criterion circle, RCC, scaled with confidence level. NOTE: Only computed in free networks.");
                        dgc.addDouble("Semi Major/Radius Crit. Circle", "MajorOverRCC", "", 1.0, 2,
                            "Calculated proportion of Relative Semi Major Axis/Radius Criterion Circle.");
                    }

                    dgc.addDoubleWithDirectionUnit("Orientation", "ErrorEllipseOrientation",
                        "Error Ellipse, Orientation.");

                    dgc.addCategory("T-Test Statistics");
                    dgc.addDouble("T-Test", "TTest", "", 1.0, 4, "T-Test.");
                    // Shows the dimension reported with the T-test, which
                    // RefreshSurveyPointGridStatistics stores in _iTTestDim.
                    dgc.addInt("T-Test Dim", "TTestDim", "", 1.0, "T-Test number of dimensions.");
                    dgc.addDouble("T-Test Error Easting", "TTestEstimateErrorEast", "", 1.0, 4,
                        "T-Test error estimate Easting.");
                    dgc.addDouble("T-Test Error Northing", "TTestEstimateErrorNorth", "", 1.0, 4,
                        "T-Test error estimate Northing.");
                    dgc.addDouble(
                        HeightConverter.GenerateDepthHeightLabel("T-Test Error %DH%", useDepthAsHeight),
                        "TTestEstimateErrorDepth", "", 1.0, 4, HeightConverter.GenerateDepthHeightLabel("T-Test error estimate %DH%", useDepthAsHeight));

                    dgc.addCategory("W-Test Statistics");
                    dgc.addDouble("W-Test Easting", "WTestEasting", "", 1.0, 4, "W-Test Easting.");
                    dgc.addDouble("W-Test Easting Error", "WTestEstimateErrorEasting", "", 1.0, 4,
                        "W-Test error estimate Easting.");
                    dgc.addDouble("W-Test Northing", "WTestNorthing", "", 1.0, 4, "W-Test Northing.");
                    dgc.addDouble("W-Test Northing Error", "WTestEstimateErrorNorthing", "", 1.0, 4,
                        "W-Test error estimate Northing.");
                    dgc.addDouble(HeightConverter.GenerateDepthHeightLabel("W-Test %DH%", useDepthAsHeight),
                        "WTestDepth", "", 1.0, 4, HeightConverter.GenerateDepthHeightLabel("W-Test %DH%", useDepthAsHeight));
                    dgc.addDouble(HeightConverter.GenerateDepthHeightLabel("W-Test %DH% Error", useDepthAsHeight),
                        "WTestEstimateErrorDepth", "", 1.0, 4, HeightConverter.GenerateDepthHeightLabel("W-Test error estimate %DH%", useDepthAsHeight));
                }
        }




        #region Properties

        /// <summary>
        /// Selection status.
        /// </summary>
        public DeselectionType SelectionStatus
        {
            // Converts between the MOVE3 deselection type and the application's enum in both
            // directions, so the value itself lives only in the MOVE3 point.
            get { return move3DeselectionTypeToNmDeselectionType(Sp.Deselection); }
            set
            {
                Sp.Deselection = nmDeselectionTypeToMove3DeselectionType(value);
                // A selection change marks the tree-node information as needing an update.
                treeNodeInfoIsDirty = true;
            }
        }

        /// <summary>
        /// Feature code for survey point.
        /// </summary>
        public string FeatureCode
        {
            get { return Sp.FeatureCode; }
            set { Sp.FeatureCode = value; }
        }

        /// <summary>
        /// Easting.
        /// </summary>
        public double Easting
        {
            get { return Sp.Easting; }
            set
            {
                // The MOVE3 easting is always written; position_m moves only while measured
                // coordinates are displayed, and likewise for Northing below.
                Sp.Easting = value;
                if (!m_bUseAdjustedCoordinatesForDisplay)
                {
                    position_m.X = value;
                }
            }
        }

        /// <summary>
        /// Northing.
        /// </summary>
        public double Northing
        {
            get { return Sp.Northing; }
            set
            {
                Sp.Northing = value;
                if (!m_bUseAdjustedCoordinatesForDisplay)
                {
                    position_m.Y = value;
                }
            }
        }

        /// <summary>
        /// Height or Depth depends on project settings.
        /// NOTE: Positive then in Depth.
        /// </summary>
        public double Depth
        {
            get
            {
                // The stored MOVE3 height is converted to the project's convention on every read,
                // so GetProject must return a project whenever Depth is read.
                return HeightConverter.HeightToDepth(Sp.Height, GetProject().UseDepthAsHeight);
            }
            set
            {
                // Goes through SetDepth with the current project, which converts to a height and
                // updates the display Z when measured coordinates are shown.
                SetDepth(value, GetProject());
            }
        }

        /// <summary>
        /// Depth offset. This is only used when DTM is present
        /// </summary>
        public double DepthOffset
        {
            get { return _dDepthOffset; }
            set
            {
                double surfaceDepth;
                // An offset is accepted only where HasValidDTM succeeds at the current easting and
                // northing; otherwise it is forced to 0.0.
                if (HasValidDTM(Easting,Northing, out surfaceDepth))
                {
                    _dDepthOffset = value;


                    // With an active DTM, the depth is recomputed from the offset, for example DTM
                    // value 30.0 and offset 4.0 give depth 26.0. With a valid DTM value but no
                    // active DTM, the offset is stored and then cleared again.
                    if (GetActiveDTM() != null)
                    {
                        var depth = surfaceDepth - _dDepthOffset;
                        SetDepth(depth, GetProject());
                    }
                    else
                    {
                        // Clear the depth offset
                        _dDepthOffset = 0.0;
                    }
                }
                else
                {
                    _dDepthOffset = 0.0;
                }
            }
        }


        /// <summary>
        /// Fixed position (Free or Fixed)
        /// </summary>
        public FixedType FixedPosition
        {
            get { return move3FixedTypeToNmFixedType(Sp.FixedPosition); }
            set { Sp.FixedPosition = nmFixedTypeToMove3FixedType(value); }
        }

        /// <summary>
        /// Method to fix height.
        /// </summary>
        public FixedType FixedDepth
        {
            get { return move3FixedTypeToNmFixedType(Sp.FixedHeight); }
            set { Sp.FixedHeight = nmFixedTypeToMove3FixedType(value); }
        }

        /// <summary>
        /// Std of easting.
        /// </summary>
        public double StdEasting
        {
            get { return Sp.StdEasting; }
            set
            {
                // Negative values are ignored without an exception and the previous value stays.
                // StdNorthing, StdHeight, IdealCE and IdealHI follow the same rule.
                if (value < 0.0)
                    return;

                Sp.StdEasting = value;
            }
        }

        /// <summary>
        /// Std on northing.
        /// </summary>
        public double StdNorthing
        {
            get { return Sp.StdNorthing; }
            set
            {
                if (value < 0.0)
                    return;

                Sp.StdNorthing = value;
            }
        }

        /// <summary>
        /// Std on height.
        /// </summary>
        public double StdHeight
        {
            get { return Sp.StdHeight; }
            set
            {
                if (value < 0.0)
                    return;

                Sp.StdHeight = value;
            }
        }

        /// <summary>
        /// Flag whether to show advanced error settings or not.
        /// </summary>
        public bool ShowAdvancesErrorSettings
        {
            // Held only here and not in MOVE3; it is serialized with the point and read each time
            // the grid is built.
            get { return m_bShowAdvancesErrorSettings; }
            set { m_bShowAdvancesErrorSettings = value; }
        }

        /// <summary>
        /// Centering error.
        /// </summary>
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

        /// <summary>
        /// Height of instrument.
        /// </summary>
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

        /// <summary>
        /// Deflection fixed or free.
        /// </summary>
        public FixedType DeflectionFixed
        {
            get { return move3FixedTypeToNmFixedType(Sp.DeflectionFixed); }
            set { Sp.DeflectionFixed = nmFixedTypeToMove3FixedType(value); }
        }

        /// <summary>
        /// Deflection on easting.
        /// </summary>
        public double DeflectionE
        {
            // MOVE3 keeps deflections in radians; DirectionConverter converts to and from the
            // display direction unit on every get and set.
            get { return DirectionConverter.RadToUnit(Sp.DeflectionE); }
            set { Sp.DeflectionE = DirectionConverter.UnitToRad(value); }
        }

        /// <summary>
        /// Deflection northing
        /// </summary>
        public double DeflectionN
        {
            get { return DirectionConverter.RadToUnit(Sp.DeflectionN); }
            set { Sp.DeflectionN = DirectionConverter.UnitToRad(value); }
        }

        /// <summary>
        /// Geoid height. Height always positive.
        /// </summary>
        public double GeoidHeight
        {
            get
            {
                // Uses the same height/depth conversion as Depth, so the value follows the
                // project's depth/height mode.
                return HeightConverter.HeightToDepth(Sp.GeoidHeight, GetProject().UseDepthAsHeight);
            }
            set
            {
                Sp.GeoidHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight);
            }
        }

        /// <summary>
        /// Method returns true if statistics successfully updated and returns the dimensions of the result.
        /// </summary>
        /// <param name="dim"></param>
        /// <returns></returns>
        protected bool AdjustmentUpdatedResults(out int dim)
        {
            // Calling this re-reads all statistics from MOVE3 as a side effect, overwriting the
            // cached fields.
            dim = RefreshSurveyPointGridStatistics();
            return dim > 0;
        }

        /// <summary>
        /// Adjusted Easting
        /// </summary>
        public double EastingAdjusted
        {
            get { return _eastingAdjusted; }
        }

        /// <summary>
        /// Residual on easting.
        /// </summary>
        public double EastingResidual
        {
            get
            {
                // NaN when no adjusted easting exists, because NaN carries through the
                // subtraction.
                return Easting - EastingAdjusted;
            }
        }

        /// <summary>
        /// Adjusted Northing.
        /// </summary>
        public double NorthingAdjusted
        {
            get { return _northingAdjusted; }
        }

        /// <summary>
        /// Residual on northing.
        /// </summary>
        public double NorthingResidual
        {
            get
            {
                return Northing - NorthingAdjusted;
            }
        }

        /// <summary>
        /// Adjusted elevation. In either height or depth.
        /// </summary>
        public double DepthAdjusted
        {
            get
            {
                // The cached adjusted value is a MOVE3 height and is converted on each read, so it
                // follows the current project mode in the same way as Depth.
                return HeightConverter.HeightToDepth(_depthAdjusted, GetProject().UseDepthAsHeight);
            }
        }

        /// <summary>
        ///  Residual on depth.
        /// </summary>
        public double DepthResidual
        {
            // Both operands are in the project's convention, so this is measured minus adjusted in
            // that convention, and NaN without an adjusted value.
            get { return this.Depth - DepthAdjusted; }
        }

        /// <summary>
        /// Semi Major Axis of error ellipse.
        /// </summary>
        public double ErrorEllipseSemiMajorAxis
        {
            // Ellipse values come from the last refresh or from deserialization, and remain NaN if
            // neither supplied them.
            get { return _errorEllipseAbsolute.MajorAxis; }
        }

        /// <summary>
        /// Semi Minor Axis of error ellipse.
        /// </summary>
        public double ErrorEllipseSemiMinorAxis
        {
            get { return _errorEllipseAbsolute.MinorAxis; }
        }

        /// <summary>
        /// Orientation of error ellipse.
        /// </summary>
        public double ErrorEllipseOrientation
        {
            // The ellipse angle is returned in degrees by _errorEllipseAbsolute; the grid row
            // binds to this property.
            get { return _errorEllipseAbsolute.PhiInDeg; }
        }

        /// <summary>
        /// Semi Major/Semi Minor Axis.
        /// </summary>
        public double SemiMajorOverSemiMinorAxis
        {
            get { return _errorEllipseAbsolute.MajorOverMinor; }
        }

        /// <summary>
        /// Radius Criterion Circle
        /// </summary>
        public double RadiusCriterionCircle
        {
            get { return _errorEllipseAbsolute.RadiusCriterionCircle; }
        }

        /// <summary>
        /// Proportion of Semi Major Axis and RCC
        /// </summary>
        public double MajorOverRCC
        {
            get { return _errorEllipseAbsolute.MajorOverRadiusCriterionCircle; }
        }

        /// <summary>
        /// T-Test
        /// </summary>
        public double TTest
        {
            // The test values below are cached copies and change only through
            // RefreshSurveyPointGridStatistics or Serialize.
            get { return _dTTest; }
        }

        /// <summary>
        /// T-Test Factor
        /// </summary>
        public double TTestFactor
        {
            get { return _dTTestFactor; }
        }

        /// <summary>
        /// T-Test Dim
        /// </summary>
        public int TTestDim
        {
            get { return _iTTestDim; }
        }

        /// <summary>
        /// T-Test Error on Easting.
        /// </summary>
        public double TTestEstimateErrorEast
        {
            get { return _dTTestEstimateErrorEast; }
        }

        /// <summary>
        /// T-Test Error on Northing
        /// </summary>
        public double TTestEstimateErrorNorth
        {
            get { return _dTTestEstimateErrorNorth; }
        }

        /// <summary>
        /// T-Test Error on Depth.
        /// </summary>
        public double TTestEstimateErrorDepth
        {
            get { return _dTTestEstimateErrorDepth; }
        }

        /// <summary>
        /// W-Test Easting.
        /// </summary>
        public double WTestEasting
        {
            get { return _dWTestEasting; }
        }

        /// <summary>
        /// W-Test Factor Easting.
        /// </summary>
        public double WTestFactorEasting
        {
            get { return _dWTestFactorEasting; }
        }

        /// <summary>
        /// W-Test Error Estimate Easting.
        /// </summary>
        public double WTestEstimateErrorEasting
        {
            get { return _dWTestEstimateErrorEasting; }
        }

        /// <summary>
        /// W-Test Northing.
        /// </summary>
        public double WTestNorthing
        {
            get { return _dWTestNorthing; }
        }

        /// <summary>
        /// W-Test Factor Northing.
        /// </summary>
        public double WTestFactorNorting
        {
            get { return _dWTestFactorNorting; }
        }

        /// <summary>
        /// W-Test Error Estimate Northing.
        /// </summary>
        public double WTestEstimateErrorNorthing
        {
            get { return _dWTestEstimateErrorNorthing; }
        }

        /// <summary>
        /// W-Test Depth.
        /// </summary>
        public double WTestDepth
        {
            get { return _dWTestDepth; }
        }

        /// <summary>
        /// W-Test Factor Depth.
        /// </summary>
        public double WTestFactorDepth
        {
            get { return _dWTestFactorDepth; }
        }

        /// <summary>
        /// W-Test Error Estimate Depth.
        /// </summary>
        public double WTestEstimateErrorDepth
        {
            get { return _dWTestEstimateErrorDepth; }
        }
        #endregion

        /// <summary>
        /// Serialize.
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            // The offset is saved with a default of 0.0, the same value the setters fall back to
            // when no valid DTM exists.
            ser.SerializeDouble(ref _dDepthOffset, "DepthOffset", 0.0);
            // The saved point type is checked in Notify before the loaded MOVE3 data is copied.
            ser.SerializeEnum(ref _surveyPointType, "SurveyPointType", SurveyPoint.PointTypes.Grid);
            ser.SerializeBool(ref m_bShowAdvancesErrorSettings, "ShowAdvancesErrorSettings", false);

            // Statistic variables
            ser.SerializeDouble(ref _eastingAdjusted, "EastingAdjusted", double.NaN);
            // Adjustment results are saved so they can be shown after reload without a new
            // adjustment. A missing key loads NaN, meaning no result; changing a key string makes
            // values saved under the old key load as that default.
            ser.SerializeDouble(ref _northingAdjusted, "NorthingAdjusted", double.NaN);
            ser.SerializeDouble(ref _depthAdjusted, "DepthAdjusted", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dMajorAxis, "ErrorEllipseSemiMajorAxis", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dMinorAxis, "ErrorEllipseSemiMinorAxis", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dPhi, "ErrorEllipseOrientation", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dRadiusCriterionCircle, "RadiusCriterionCircle", double.NaN);
            ser.SerializeDouble(ref _errorEllipseAbsolute._dRelativeHeightSD, "RelativeHeightSD", double.NaN);
            ser.SerializeDouble(ref _dTTest, "TTest", double.NaN);
            ser.SerializeDouble(ref _dTTestFactor, "TTestFactor", double.NaN);
            // -1 is the default for a missing T-test dimension, matching the field's initial
            // value.
            ser.SerializeInt(ref _iTTestDim, "TTestDim", -1);
            ser.SerializeDouble(ref _dTTestEstimateErrorEast, "TTestEstimateErrorEast", double.NaN);
            ser.SerializeDouble(ref _dTTestEstimateErrorNorth, "TTestEstimateErrorNorth", double.NaN);
            ser.SerializeDouble(ref _dTTestEstimateErrorDepth, "TTestEstimateErrorDepth", double.NaN);
            ser.SerializeDouble(ref _dWTestEasting, "WTestEasting", double.NaN);
            ser.SerializeDouble(ref _dWTestFactorEasting, "WTestFactorEasting", double.NaN);
            ser.SerializeDouble(ref _dWTestEstimateErrorEasting, "WTestEstimateErrorEasting", double.NaN);
            ser.SerializeDouble(ref _dWTestNorthing, "WTestNorthing", double.NaN);
            ser.SerializeDouble(ref _dWTestFactorNorting, "WTestFactorNorting", double.NaN);
            ser.SerializeDouble(ref _dWTestEstimateErrorNorthing, "WTestEstimateErrorNorthing", double.NaN);
            ser.SerializeDouble(ref _dWTestDepth, "WTestDepth", double.NaN);
            ser.SerializeDouble(ref _dWTestFactorDepth, "WTestFactorDepth", double.NaN);
            ser.SerializeDouble(ref _dWTestEstimateErrorDepth, "WTestEstimateErrorDepth", double.NaN);


            // Workaround to re-connect to the MOVE3 survey point where serializer is multiinheritance.
            if (ser.IsSaving())
            {
                // When saving, the wrapped MOVE3 point is written as a nested class under this
                // key.
                ser.SerializeClass(Sp, "SurveyPointGridClass", false);
            }

            if (ser.IsLoading())
            {
                try
                {
                    // When loading, the nested data is read into a separate temporary point rather
                    // than into Sp; Notify copies it into the project's point once the project is
                    // loaded.
                    _surveyPointTemp = new SurveyPointGrid();
                }
                catch (System.Exception ex)
                {
                    // If the temporary point cannot be created, the error is shown and the method
                    // returns before the nested block is read.
                    EMessageBox.ShowError("Unable to load Geodetic Network Survey Point. " + ex.Message, "Geodetic Network Error");
                    return;
                }


                // Uses the same key as saving, so the saved MOVE3 data lands in the temporary
                // point.
                ser.SerializeClass(_surveyPointTemp, "SurveyPointGridClass", false);
            }
        }


        /// <summary>
        /// Survey point grid
        /// </summary>
        private SurveyPointGrid _surveyPointTemp;

        /// <summary>
        /// Base handling runs first. On OnNewProjectLoaded, the wrapped point is replaced by one
        /// built by the project's MOVE3 factory, and the data read by Serialize is copied into it.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                var move3Project = GetProject();
                // The factory builds the point from the saved type, so this assignment takes place
                // before the type check below.
                _surveyPoint = move3Project.GetMove3Factory().CreateMove3Point(_surveyPointType);
                if (_surveyPointType != SurveyPoint.PointTypes.Grid)
                {
                    // Any saved type other than Grid throws before the copy, leaving the temporary
                    // data in place.
                    throw new System.NotSupportedException("Invalid survey point type: " + _surveyPointType + " Expected type: Grid.");
                }
                (Sp as SurveyPointGrid).CopyFrom(_surveyPointTemp);

                // The temporary point is released once its data has been copied into the
                // factory-built point.
                _surveyPointTemp = null;
            }
        }

        /// <summary>
        /// Draw GL
        /// </summary>
        /// <param name="Glp"></param>
        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            // The base drawing runs first, and the selection rings and fixed/free symbols are
            // drawn after it.
            base.DrawGL(Glp);

            var configDisplay = GetProject().GetConfigDisplay();

            // Draw Selection rings
            if (IsSelected())
            {
                // Selection rings use the display configuration's selection colour.
                DrawSelectedSurveyPoint(Glp, configDisplay.SurveyPointSelectionColor);
            }

            if (_bDrawFixedSymbolsForStations)
            {
                // Horizontal and vertical constraints are passed separately, so a point can show a
                // fixed position with a free depth or the other way round.
                DrawFixedFreeSymbolsSurveyPoint(Glp, FixedPosition == FixedType.Fixed, FixedDepth == FixedType.Fixed, configDisplay.SurveyPointFixedColor, configDisplay.SurveyPointFreeColor);
            }

        }


        /// <summary>
        /// Gets value stating if adjusted coordinates are available
        /// </summary>
        public bool HasAdjustedCoordinates
        {
            get {
                // Only easting and northing are tested, so the adjusted depth may still be NaN
                // when this returns true.
                return (!double.IsNaN(_eastingAdjusted) && !double.IsNaN(_northingAdjusted));
            }
        }

        /// <summary>
        /// Draw Transparent GL.
        /// </summary>
        /// <param name="Glp"></param>
        public override void DrawTransparentGL(CaltaTec.GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);

            var configDisplay = GetProject().GetConfigDisplay();

            // The ellipse and the ghost sphere are drawn only when an adjustment result exists and
            // statistic symbols are enabled.
            if (HasAdjustedCoordinates)
            {
                if (_bDrawStatisticSymbolsForStations)
                {
                    // The ellipse is centred on the adjusted position, with its depth in the
                    // project's convention.
                    EVector3D gpCenterPos = new EVector3D(EastingAdjusted, NorthingAdjusted, DepthAdjusted);
                    // Both axes and the depth residual are multiplied by _iErrorEllipseScaleFactor
                    // so they are visible; for example, a semi-major axis of 0.02 with factor 100
                    // is drawn as 2.0. The scaled depth residual is passed as the third size
                    // argument.
                    GlpHelper.DrawEllipse3D(Glp, gpCenterPos, ErrorEllipseSemiMajorAxis * _iErrorEllipseScaleFactor,
                        ErrorEllipseSemiMinorAxis * _iErrorEllipseScaleFactor, _errorEllipseAbsolute.PhiInDeg,
                        DepthResidual * _iErrorEllipseScaleFactor, configDisplay.ErrorEllipseColor);

                    if (_bDrawErrorEllipseAxis)
                    {
                        GlpHelper.DrawEllipse3DAxis(Glp, gpCenterPos, ErrorEllipseSemiMajorAxis * _iErrorEllipseScaleFactor,
                            ErrorEllipseSemiMinorAxis * _iErrorEllipseScaleFactor, _errorEllipseAbsolute.PhiInDeg,
                            DepthResidual * _iErrorEllipseScaleFactor, configDisplay.ErrorEllipseAxisColor);
                    }

                    if (_bShowOriginalStationPoints)
                    {
                        // The measured position is marked with a ghost sphere labelled "Org" next
                        // to the adjusted ellipse.
                        EVector3D posENZ = new EVector3D(Easting, Northing, Depth);
                        GlpHelper.DrawGhostSphere(Glp, posENZ, WPColor, "Org");
                    }
                }
            }

            // A deactivated point gets an extra symbol whether or not adjustment results exist.
            if (SelectionStatus == DeselectionType.Deactivated)
            {
                // Draw deactivated symbol when.
                DrawDeactivatedSurveyPoint(Glp, configDisplay.SurveyObservationDeactivatedColor);
            }
        }


    }
}
