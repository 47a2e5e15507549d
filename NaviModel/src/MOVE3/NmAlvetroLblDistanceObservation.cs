/*
 * Adapts an AlvetroLblDistanceObservation, held in the base container and reached through Obs, to
 * the NaviModel survey observation model. Most properties pass straight through, while the depth
 * properties convert stored heights using the project's depth-as-height flag. The reading distance
 * can also be read and written as a travel time: the sound velocity converter maps between range
 * and time from the two survey point positions, and a serialized station delay factor shifts the
 * time by 0.0625 per step. The property grid and the transparent drawing read the base class's
 * relative error ellipse. When a project loads, Notify checks the observation type.
 */
using System;
using System.Collections.Generic;
using NaviModel.MOVE3.Helper;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.GeodeticNetworks.Readers;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Wraps a AlvetroLblDistanceObservation as an LBL distance survey observation, keeping a
    /// station delay factor and converting between reading distance and travel time.
    /// </summary>
    public class NmAlvetroLblDistanceObservation : NmSurveyObservation
    {
        /// <summary>
        /// Last travel time passed to the ReadingDistanceTwt setter or to
        /// UpdateReadingDistanceFromTravelTime. The ReadingDistanceTwt getter never reads it and
        /// recomputes the time from ReadingDistance instead, and it is not serialized.
        /// </summary>
        private double _dReadingDistanceTwt;
        /// <summary>
        /// Number of station delay steps. Each step adds 0.0625 to the time that ReadingDistanceTwt
        /// reports. Serialize writes and reads the field directly, so loading it converts nothing.
        /// </summary>
        private int _stationDelayFactor;

        /// <summary>
        /// Wraps a fresh observation bound to a new Move3Project. Unlike the other constructor, it
        /// leaves the model name and the scale factor as they come.
        /// </summary>
        public NmAlvetroLblDistanceObservation()
            : base(new AlvetroLblDistanceObservation(new Move3Project()), SurveyObservation.ObservationType.LBLDistance)
        {
            
        }

        /// <summary>
        /// Copies the observation's name onto the model and forces its scale factor to 1,
        /// overriding any value the reader supplied.
        /// </summary>
        public NmAlvetroLblDistanceObservation(AlvetroLblDistanceObservation observation)
            : base(observation, SurveyObservation.ObservationType.LBLDistance)
        {
            EModel.Name = observation.ObservationName;
            Obs.ScaleFactor = 1;
        }

        /// <summary>
        /// Returns the same fixed string as s_GetTypeName, so the instance and static forms agree.
        /// </summary>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "NmAlvetroLblDistanceObservation";
        }

        /// <summary>
        /// Casts the container's currently selected observation on every read. If that observation
        /// is of another type, the cast throws InvalidCastException, and every pass-through
        /// property below depends on it.
        /// </summary>
        private AlvetroLblDistanceObservation Obs
        {
            get { return (AlvetroLblDistanceObservation)GetSelectedObservation(); }
        }

        /// <summary>
        /// Adds the whole observation container to the project and returns -1 in every case rather
        /// than an index.
        /// </summary>
        public override int AddToProject(Move3Project m3Project)
        {
            surveyObservationContainer.AddToProject(m3Project);
            return -1;
        }

        /// <summary>
        /// Template hook that writes the from point name straight into the wrapped observation.
        /// </summary>
        protected override void SetFromNameTemplate(string fromName)
        {
            Obs.FromPointName = fromName;
        }

        /// <summary>
        /// Template hook that writes the to point name straight into the wrapped observation.
        /// </summary>
        protected override void SetToNameTemplate(string toName)
        {
            Obs.ToPointName = toName;
        }

        /// <summary>
        /// Returns before adding any entry, the base entries included, when no project is attached.
        /// The second argument of each entry is the name of a member of this class, such as
        /// "ReadingDistance", "MajorAxis" or "_m3ObservationType", so renaming such a member means
        /// changing its string here too.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            Move3Project project = GetProject();
            if (project == null)
                return;
            bool useDepthAsHeight = project.UseDepthAsHeight;

            base.GetDynamicGrid(dgc);
            dgc.addEnum("Observation Type", "_m3ObservationType", "Observation type").setReadOnly(true);

            dgc.addCategory("General Settings");
            dgc.addInt("Dimension", "Dimension", "D", 1, "Dimensions for observation, 1D, 2D or 3D.");

            dgc.addCategory("Distance Measurements");
            dgc.addEnum("Distance Status", "DeselectionDistance", "Set selection status for distance measurements. Set to Active for use.");
            // Reading distance and its absolute SD can be edited only while
            // HasImportedMeasurements is false.
            dgc.addDoubleWithXYUnit("Reading Distance", "ReadingDistance", 1, "Reading distance.").setReadOnly(HasImportedMeasurements);             // [m] or [feet] or tu if HasImportedMeasurements
            dgc.addDoubleWithXYUnit("SD Absolute Distance", "SdAbsDistance", 1, "Standard deviation on absolute distance reading.").setReadOnly(HasImportedMeasurements);          // [m] or [feet]
            // The relative SD row is shown only when the configuration applies relative default
            // SDs. This matches AssignDefaultUncertainty, which takes the relative SD from the
            // config only in that case.
            if (GetConfig().ApplyRelativeDefaultSd)
                dgc.addDouble("SD Relative Distance", "SdRelDistance", "m/m", 1, 4, "Standard deviation for relative distance in [meter/meter].");

            // The error ellipse section appears only while the relative ellipse is valid. Within
            // it, the criterion-circle rows are skipped while that radius is NaN.
            if (_errorEllipseRelativeObs.IsValid)
            {
                dgc.addCategory("Error Ellipse");
                dgc.addDoubleWithXYUnit("Semi Major Axis", "MajorAxis", 1, "Relative Error Ellipse, Semi Major Axis of the (standard) ellipsoid, scaled with confidence level");
                dgc.addDoubleWithXYUnit("Semi Minor Axis", "MinorAxis", 1, "Relative Error Ellipse, Semi Minor Axis of the (standard) ellipsoid, scaled with confidence level.");
                dgc.addDouble("Semi Major/Semi Minor", "MajorOverMinor", "", 1, 2, "Calculated proportion of Relative Semi Major Axis/Semi Minor Axis.");
                if (!double.IsNaN(RadiusCriterionCircle))
                {
                    dgc.addDoubleWithXYUnit("Radius Criterion Circle", "RadiusCriterionCircle", 1, "Radius of the criterion circle, RCC, scaled with confidence level. NOTE: Only computed in free networks.");
                    dgc.addDouble("Semi Major/Radius Crit. Circle", "MajorOverRCC", "", 1, 2, "Calculated proportion of Relative Semi Major Axis/Radius Criterion Circle.");
                }
                dgc.addDoubleWithDirectionUnit("Orientation", "Heading", "Relative Error Ellipse, Orientation.");
                // HeightConverter fills the %DH% placeholder in both the label and the help text
                // according to the project's depth-as-height choice.
                dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("Relative %DH% SD", useDepthAsHeight), "RelativeHeightSD", 1, HeightConverter.GenerateDepthHeightLabel("Relative %DH% standard deviation.", useDepthAsHeight));
            }
            dgc.addCategory("Display Settings");
            dgc.addBool("Draw beam in 2D profile", "DrawBeamIn2DProfile", "Draw the beam for specified travel time and sound velocity provider in 2D profile views.");
        }

        /// <summary>
        /// Order matters here: the base call stores the measurement data first, and only then is
        /// the selected measurement and name derived from the filter.
        /// </summary>
        public override void AddGeodeticNetworkMeasurements(List<IGeodeticNetworkObservationMeasurement> observationDataList, List<int> observationDataSelectedList, Move3Project getProject)
        {
            base.AddGeodeticNetworkMeasurements(observationDataList, observationDataSelectedList, getProject);  // updates name if in survey point database
            UpdateSelectedMeasurementAndNameFromFilter();                                                       // Make sure a Measurement is defined from filtering (especially for 'SetWorkLevel') as we don't get to see the dialog
        }

        /// <summary>
        /// Read-only views of the relative error ellipse. They are referenced by name from the
        /// property grid and by DrawTransparentGL.
        /// </summary>
        private double MajorAxis { get { return _errorEllipseRelativeObs.MajorAxis; } }
        private double MinorAxis { get { return _errorEllipseRelativeObs.MinorAxis; } }
        private double RadiusCriterionCircle { get { return _errorEllipseRelativeObs.RadiusCriterionCircle; } }
        private double MajorOverMinor { get { return _errorEllipseRelativeObs.MajorOverMinor; } }
        private double MajorOverRCC { get { return _errorEllipseRelativeObs.MajorOverRadiusCriterionCircle; } }
        private double RelativeHeightSD { get { return _errorEllipseRelativeObs.RelativeHeightSD; } }

        /// <summary>
        /// Ellipse orientation shown in the grid. It takes the heading of the line from the From
        /// point to the To point, with centimeter positions scaled to meters, reflects it, adds the
        /// ellipse angle PhiInDeg and reduces the result modulo 180. Example: heading 270 with Phi
        /// 30 gives (360 - 270 + 30) % 180 = 120, and heading 90 with Phi 30 gives (180 - 90 + 30)
        /// % 180 = 120. C# % keeps the sign of its left operand, so a negative sum stays negative.
        /// </summary>
        private double Heading
        {
            get
            {
                EVector3D vFrom = new EVector3D(_nmSurveyPointFrom.GetCenterPositionENZ_cm());      // positions in cm
                vFrom *= 0.01;

                EVector3D vTo = new EVector3D(_nmSurveyPointTo.GetCenterPositionENZ_cm()) * 0.01;   // positions in m
                vTo.Sub(vFrom);

                // from east north to north east
                double heading = vTo.heading();

                // For headings above 180, the 360 form keeps 360 - heading at or above 0 before
                // Phi is added, where 180 - heading would be negative. The two forms differ by
                // exactly 180, so only the sign handling changes.
                if (heading > 180.0)
                {
                    //convert heading direction to -180 to 180
                    return (360.0 - heading + _errorEllipseRelativeObs.PhiInDeg) % 180.0;
                }

                return (180.0 - heading + _errorEllipseRelativeObs.PhiInDeg) % 180.0;       // Infusion do not support -180 to 180 for instance
            }
        }

        //************************************************
        // LBL DISTANCE PARAMETERS
        //************************************************

        public double InstrumentHeight
        {
            get { return Obs.InstrumentHeight; }
            set { Obs.InstrumentHeight = value; }
        }

        public double TargetHeight
        {
            get { return Obs.TargetHeight; }
            set { Obs.TargetHeight = value; }
        }

        /// <summary>
        /// The depth views call GetProject() on every access and convert with its UseDepthAsHeight
        /// flag, in both directions.
        /// </summary>
        public override double InstrumentDepth
        {
            get { return HeightConverter.HeightToDepth(Obs.InstrumentHeight, GetProject().UseDepthAsHeight); }
            set { Obs.InstrumentHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight); }
        }

        public override double TargetDepth
        {
            get { return HeightConverter.HeightToDepth(Obs.TargetHeight, GetProject().UseDepthAsHeight); }
            // The setter converts with DepthToHeight, as InstrumentDepth does.
            set { Obs.TargetHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight); }
        }

        /// <summary>
        /// The bulb reflects only the distance selection state and uses the configured colour for
        /// deactivated observations.
        /// </summary>
        protected override StatusBulb UpdateStatusBulb()
        {
            var config = GetProject().GetConfigDisplay();

            return new StatusBulbActivation(DeselectionDistance, config.SurveyObservationDeactivatedColor);
        }

        public double InstrumentCentringError
        {
            get { return Obs.InstrumentCentringError; }
            set { Obs.InstrumentCentringError = value; }
        }

        public double HeightInstrError
        {
            get { return Obs.HeightInstrError; }
            set { Obs.HeightInstrError = value; }
        }

        public double TargetCenteringError
        {
            get { return Obs.TargetCenteringError; }
            set { Obs.TargetCenteringError = value; }
        }

        public double TargetHeightError
        {
            get { return Obs.TargetHeightError; }
            set { Obs.TargetHeightError = value; }
        }

        /// <summary>
        /// Reads come from the wrapped observation, but writes go through the base class's
        /// SetDimensionAll instead of setting Obs directly.
        /// </summary>
        public int Dimension
        {
            get { return Obs.Dimension; }
            set { SetDimensionAll (value); }
        }

        public double EccentricityFB
        {
            get { return Obs.EccentricityFB; }
            set { Obs.EccentricityFB = value; }
        }

        public double EccentricityLR
        {
            get { return Obs.EccentricityLR; }
            set { Obs.EccentricityLR = value; }
        }

        public int InstrumentHeightIndex
        {
            get { return Obs.InstrumentHeightIndex; }
            set { Obs.InstrumentHeightIndex = value; }
        }

        /// <summary>
        /// Converts between the NaviModel and MOVE3 deselection enums in both directions. Writes go
        /// through SetDeselectionDistanceAll rather than Obs.
        /// </summary>
        public NmSurveyPoint.DeselectionType DeselectionDistance
        {
            get { return NmSurveyPoint.move3DeselectionTypeToNmDeselectionType(Obs.DeselectionDistance); }
            set { SetDeselectionDistanceAll(NmSurveyPoint.nmDeselectionTypeToMove3DeselectionType(value)); }
        }

        public int ScaleFactor
        {
            get { return Obs.ScaleFactor; }
            set { Obs.ScaleFactor = value; }
        }

        /// <summary>
        /// Stored distance of the wrapped observation. The ReadingDistanceTwt and
        /// StationDelayFactor setters write here after converting a travel time.
        /// </summary>
        public double ReadingDistance
        {
            get { return Obs.ReadingDistance; }
            set { Obs.ReadingDistance = value; }
        }
        /// <summary>
        /// Travel-time view of ReadingDistance. The getter converts the distance and adds the
        /// current station delay, and the setter removes that delay before converting back.
        /// Example: with factor 2 and a converted time of 1.0, the getter returns 1.125; writing
        /// 1.125 back converts 1.125 - 0.125 = 1.0 to a distance.
        /// </summary>
        public double ReadingDistanceTwt
        {
            get { return Distance2Twt(ReadingDistance) + GetTwtDelay(_stationDelayFactor); }
            set
            {
                _dReadingDistanceTwt = value;
                // Passing 0 as the old factor removes the current station delay from the travel
                // time before it drives the distance.
                UpdateReadingDistanceFromTravelTime(_dReadingDistanceTwt, _stationDelayFactor, 0);
            }
        }

        // STAT DELAY
        private double GetTwtDelay(int delayFactor)
        {
            // Linear in the factor. Example: factor 3 gives 0.1875, factor 0 gives 0, and a
            // negative factor gives a negative delay.
            return delayFactor * 0.0625;
        }

        // update reading distance based on StatDelayFactor
        private void UpdateReadingDistanceFromTravelTime        // reading travel time
            (double readingDistanceTwt, 
            int stationDelayFactor, 
            int stationDelayFactorOld)
        {
            // Subtract previous StationDelay & update distance / travel time value & update StatDelay.

            double twtDelaySecondsOld = GetTwtDelay(stationDelayFactorOld);

            // Both fields are updated before the conversion, so the GetTwtDelay call below uses
            // the new factor. The old delay was captured above, before the field changed.
            _stationDelayFactor = stationDelayFactor;
            _dReadingDistanceTwt = readingDistanceTwt;
            // The old delay is added back to the travel time and the new one subtracted before
            // conversion. Example: factor 2 going to 3 converts the travel time less 0.0625.
            ReadingDistance = Twt2Distance(_dReadingDistanceTwt + twtDelaySecondsOld - GetTwtDelay(_stationDelayFactor));
        }

        public int StationDelayFactor
        {
            get
            {
                return _stationDelayFactor;
            }
            set
            {
                // The old factor must be captured before the field is overwritten. The setter
                // converts the current distance to a time, adds back the old delay, subtracts the
                // new one and stores the resulting distance. Provided the two conversions invert
                // each other, ReadingDistanceTwt reads the same before and after. Example: going
                // from factor 0 to 4 converts the time less 0.25 back to a distance.
                int iOldStationDelay = _stationDelayFactor;
                _stationDelayFactor = value;
                UpdateReadingDistanceFromTravelTime(Distance2Twt(ReadingDistance), _stationDelayFactor, iOldStationDelay);
            }
        }

        // We assume NmSurveyPoint.PositionEND is in meter.
        private double Twt2Distance(double twt_s)
        {
            // Both endpoints come from GetPositionEND_cm, unlike Heading and the drawing code,
            // which use GetCenterPositionENZ_cm. After scaling to meters, the time goes to the
            // converter's CalcRangeFromOwt together with both positions.
            EVector3D vFrom = new EVector3D(_nmSurveyPointFrom.GetPositionEND_cm());
            vFrom *= 0.01;              // centimeter to meter
            EVector3D vTo = new EVector3D(_nmSurveyPointTo.GetPositionEND_cm());
            vTo *= 0.01;                // centimeter to meter
            return GetSoundVelocityConverter().CalcRangeFromOwt(vFrom, vTo, twt_s);
        }

        /// <summary>
        /// Inverse of Twt2Distance: it uses the same endpoints in meters and passes the distance to
        /// CalcOwtFromRange.
        /// </summary>
        private double Distance2Twt(double distance_m)
        {
            EVector3D vFrom = new EVector3D(_nmSurveyPointFrom.GetPositionEND_cm());
            vFrom *= 0.01;              // centimeter to meter
            EVector3D vTo = new EVector3D(_nmSurveyPointTo.GetPositionEND_cm());
            vTo *= 0.01;                // centimeter to meter
            return GetSoundVelocityConverter().CalcOwtFromRange(vFrom, vTo, distance_m);
        }

        public double SdAbsDistance
        {
            get { return Obs.SdAbsDistance; }
            set { Obs.SdAbsDistance = value; }
        }

        public double SdRelDistance
        {
            get { return Obs.SdRelDistance; }
            set { Obs.SdRelDistance = value; }
        }

        public string Source
        {
            get { return Obs.Source; }
            set { Obs.Source = value; }
        }

        //************************************************
        // FITTING RESULTS PARAMETERS
        //************************************************
        public double GetRedundancyDistance()
        {
            // Adjustment results for the distance component, returned straight from the wrapped
            // observation without any unit conversion.
            return Obs.GetRedundancyDistance();
        }

        public double GetMDBDistance()
        {
            return Obs.GetMDBDistance();
        }

        public double GetBNRDistance()
        {
            return Obs.GetBNRDistance();
        }

        public double GetResidualDistance()
        {
            return Obs.GetResidualDistance();
        }

        public double GetWTestDistance()
        {
            return Obs.GetWTestDistance();
        }

        public double GetWTestFactorDistance()
        {
            return Obs.GetWTestFactorDistance();
        }

        public double GetWTestEstErrorDistance()
        {
            return Obs.GetWTestEstErrorDistance();
        }

        /// <summary>
        /// Adds nothing to the base drawing; the error ellipse is drawn in DrawTransparentGL.
        /// </summary>
        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            base.DrawGL(Glp);
        }

        /// <summary>
        /// Any state other than Active counts as deactivated, not just one particular deselection
        /// value.
        /// </summary>
        protected override bool IsDeactivated()
        {
            return DeselectionDistance != NmSurveyPoint.DeselectionType.Active;
        }

        public override void DrawTransparentGL(CaltaTec.GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);

            // The ellipse is drawn only when statistic symbols are enabled. Its centre is the
            // middle of the box spanned by the two points, which for two points is their midpoint
            // in meters, and both axes are multiplied by the display scale factor.
            if (_bDrawStatisticSymbolsForObservations)
            {
                EBoundingBox posBoundingBox = new EBoundingBox();
                posBoundingBox.Add(_nmSurveyPointFrom.GetCenterPositionENZ_cm() * 0.01);    // NmSurveyPoint position centimeters to meters
                posBoundingBox.Add(_nmSurveyPointTo.GetCenterPositionENZ_cm() * 0.01);
                EVector3D vCenterPos = new EVector3D(posBoundingBox.Center);
                Move3ConfigDisplay configDisplay = GetProject().GetConfigDisplay();
                GlpHelper.DrawEllipse3D(Glp, vCenterPos, MajorAxis * _iErrorEllipseScaleFactor, MinorAxis * _iErrorEllipseScaleFactor, _errorEllipseRelativeObs.PhiHeadingOrientation, 0.0 * _iErrorEllipseScaleFactor, configDisplay.ErrorEllipseColor);

                // The axis cross uses the same centre, scaled axes and orientation as the ellipse,
                // in its own configured colour.
                if (_bDrawErrorEllipseAxis)
                    GlpHelper.DrawEllipse3DAxis(Glp, vCenterPos, MajorAxis * _iErrorEllipseScaleFactor, MinorAxis * _iErrorEllipseScaleFactor, _errorEllipseRelativeObs.PhiHeadingOrientation, 0.0 * _iErrorEllipseScaleFactor, configDisplay.ErrorEllipseAxisColor);// error ellipse axis
            }
        }

        /// <summary>
        /// When AreSurveyPointsFromToAllocated(5) holds, the absolute SD comes from the config, and
        /// the relative SD stays 0 unless relative defaults apply. Otherwise a fixed absolute SD of
        /// 0.01 and a relative SD of 0 are used.
        /// </summary>
        public override void AssignDefaultUncertainty(Move3Config config)
        {
            if (AreSurveyPointsFromToAllocated(5))
            {
                SdAbsDistance = config.SDAbsoluteDistance;
                SdRelDistance = 0;
                if (config.ApplyRelativeDefaultSd) 
                    SdRelDistance = config.SDRelativeDistance;
            }
            else
            {
                SdAbsDistance = 0.01;
                SdRelDistance = 0;
            }
        }

        /// <summary>
        /// Writes the observation type and station delay factor after the base state. Both are
        /// passed by reference to the fields, so on reading no property setter runs and the reading
        /// distance is left unchanged.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeEnum<SurveyObservation.ObservationType>(ref _m3ObservationType, "ObservationType");
            ser.SerializeInt(ref _stationDelayFactor, "StationDelayFactor");
        }

        /// <summary>
        /// After the base handling, a project load checks that the restored type is LBLDistance and
        /// throws NotSupportedException otherwise, before refreshing the measurements. Every other
        /// event reaches only the base handler.
        /// </summary>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            switch (nEvent)
            {
                case ENMSelectable.NotificationType.OnNewProjectLoaded:
                    {
                        if (_m3ObservationType != SurveyObservation.ObservationType.LBLDistance)
                            throw new NotSupportedException("Invalid observation type: " + _m3ObservationType.ToString() +
                                                            " Expected type: ALVETRO LblDistance.");

                        RefreshObservationMeasurements();
                        break;
                    }
            }
        }
    }
}
