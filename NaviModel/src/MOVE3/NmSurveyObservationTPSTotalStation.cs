/*
 * Wraps one MOVE3 total-station observation as a model node, reading and writing every measured
 * value, setting and standard deviation through Obs, the observation the base class currently has
 * selected. Unit handling happens at that boundary: directions and zenith angles pass through
 * DirectionConverter (radians inside Obs), and instrument and target heights become depths through
 * HeightConverter according to the project's UseDepthAsHeight flag. GetDynamicGrid builds the
 * property grid from rows whose second argument matches a member name of this class. Relative
 * standard deviations appear only when the config's ApplyRelativeDefaultSd is set, and
 * error-ellipse rows only when the relative ellipse statistics are valid. Adjustment results are
 * passed straight through from Obs, and on project load Notify checks the serialized observation
 * type before refreshing measurements.
 */
using System;
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using NaviModel.MOVE3.Helper;
using static NaviModel.MOVE3.NmSurveyPoint;

namespace NaviModel.MOVE3
{
    public class NmSurveyObservationTPSTotalStation : NmSurveyObservation
    {
        /// <summary>
        /// Builds an empty observation inside a fresh Move3Project, so a node made this way has a
        /// valid Obs before any real data exists. Unlike the other constructor, it leaves the node
        /// name as the base class set it.
        /// </summary>
        public NmSurveyObservationTPSTotalStation() : base(new TPSTotalStationObservation(new Move3Project()), SurveyObservation.ObservationType.TPSTotalStation)
        {
        }
        
        /// <summary>
        /// Wraps an existing observation and copies its ObservationName into the node name so the
        /// tree shows the MOVE3 name.
        /// </summary>
        public NmSurveyObservationTPSTotalStation(TPSTotalStationObservation observation) : base(observation, SurveyObservation.ObservationType.TPSTotalStation)
        {
            EModel.Name = observation.ObservationName;

        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// 'new' hides the base class's static of the same name, so the GetTypeName override above
        /// returns this class's string rather than the base one.
        /// </summary>
        new public static string s_GetTypeName()
        {
            return "NmSurveyObservationTPSTotalStation";
        }

        /// <summary>
        /// Casts again on every access, so it always follows the base class's current selection; if
        /// that selection is not a TPSTotalStationObservation the cast throws InvalidCastException.
        /// </summary>
        TPSTotalStationObservation Obs => (TPSTotalStationObservation)GetSelectedObservation();

        /// <summary>
        /// Registration is delegated entirely to the observation container, and this override
        /// returns -1 whatever that call did.
        /// </summary>
        public override int AddToProject(Move3Project m3Project)
        {
            surveyObservationContainer.AddToProject(m3Project);
            return -1;
        }
        
        /// <summary>
        /// Name templates write straight into the selected observation's from and to point names.
        /// </summary>
        protected override void SetFromNameTemplate(string fromName)
        {
            Obs.FromPointName = fromName;
        }
        
        protected override void SetToNameTemplate(string toName)
        {
            Obs.ToPointName = toName;
        }
        
        /// <summary>
        /// Returns before calling the base method when no project is reachable, so such a node gets
        /// an empty grid. isUsingDepth is read once and used to fill every %DH% label below, so all
        /// height/depth rows agree.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            var project = GetProject();
            if (project == null)
            {
                return;
            }

            var isUsingDepth = project.UseDepthAsHeight;

            // call base method
            base.GetDynamicGrid(dgc);

            // Read-only because Notify refuses any observation type other than TPSTotalStation
            // when a project loads.
            dgc.addEnum("Observation Type", "_m3ObservationType", "Observation type").setReadOnly(true);

            dgc.addCategory("Instrument Settings");
            // Bound to InstrumentDepth rather than InstrumentHeight, so the value shown and edited
            // goes through the project's height/depth conversion.
            dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("Instrument %DH%", isUsingDepth), "InstrumentDepth", 1.0, 
                HeightConverter.GenerateDepthHeightLabel("Instrument %DH%. Must be set for 3D adjustments.", isUsingDepth));

            dgc.addCategory("Target Settings");
            dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("Target %DH%", isUsingDepth), "TargetDepth", 1.0, 
                 HeightConverter.GenerateDepthHeightLabel("Target %DH%. Must be set for 3D adjustments.", isUsingDepth));
            
            dgc.addCategory("General Settings");
            dgc.addInt("Dimension", "Dimension", "D", 1.0, "Dimensions for observation, 1D, 2D or 3D.");
            dgc.addDouble("Eccentricity FB", "EccentricityFB", "", 1.0, 4, "Eccentricity FB");
            dgc.addDouble("Eccentricity LR", "EccentricityLR", "", 1.0, 4,  "Eccentricity LR");
            dgc.addInt("Instrument Height Index", "InstrumentHeightIndex", "", 1.0, "Instrument height index.");

            dgc.addCategory("Direction Measurements");
            dgc.addEnum("Direction Status", "DeselectionDirection", "Set selection status for direction measurements. Set to Active for utilization.");
            dgc.addInt("Direction Series", "DirectionSeries", "", 1.0, "Direction series index.");
            dgc.addDoubleWithDirectionUnit("Reading Directions", "ReadingDirections", 1.0, "Reading directions.");
            dgc.addDoubleWithDirectionUnit("SD Absolute Directions", "SdAbsDirection", 1.0, "Standard deviation for absolute direction reading.");
            // The relative SD rows are hidden unless the config applies relative defaults,
            // matching AssignDefaultUncertainty, which leaves them at 0 otherwise. The same check
            // is repeated for distance and zenith.
            if (GetConfig().ApplyRelativeDefaultSd)
            {
                dgc.addDouble("SD Relative Directions", "SdRelDirection", "rad*m", 1.0, 4, "Standard deviation for relative direction reading in [radians*meter].");
            }

            dgc.addCategory("Distance Measurements");
            dgc.addEnum("Distance Status", "DeselectionDistance", "Set selection status for distance measurements. Set to Active for utilization.");
            dgc.addInt("ScaleFactor", "ScaleFactor", "", 1.0, "Scale factor.");
            dgc.addDoubleWithXYUnit("Reading Distance", "ReadingDistance", 1.0, "Reading distance [meter].");
            dgc.addDoubleWithXYUnit("SD Absolute Distance", "SdAbsDistance", 1.0, "Standard deviation on absolute reading [meter].");
            if (GetConfig().ApplyRelativeDefaultSd)
            {
                dgc.addDouble("SD Relative Distance", "SdRelDistance", "m/m", 1.0, 4, "Standard deviation for relative distance in [meter/meter].");
            }

            dgc.addCategory("Zenith Angle");
            dgc.addEnum("Zenith Status", "DeselectionZenith", "Set selection status for zenith measurements. Set to Active for utilisation.");
            // RefractionCoeff is an int property, so the grid offers whole numbers only.
            dgc.addInt("Refraction Coefficient", "RefractionCoeff", "", 1.0, "Refraction Coefficient. Default=0.");
            dgc.addDoubleWithDirectionUnit("Reading Zenith", "ReadingZenith", 1.0, "Zenith reading.");
            dgc.addDoubleWithDirectionUnit("SD Absolute Zenith", "SdAbsZenith", 1.0, "Standard deviation, absolute zenith reading.");
            if (GetConfig().ApplyRelativeDefaultSd)
            {
                dgc.addDouble("SD Relative Zenith", "SdRelZenith", "rad*m", 1.0, 4, "Standard deviation, relative zenith reading [radians*meter].");
            }

            // Ellipse rows appear only after the relative error-ellipse statistics are valid. The
            // criterion-circle pair is further gated on a non-NaN radius.
            if (_errorEllipseRelativeObs.IsValid)
            {
                dgc.addCategory("Error Ellipse");
                dgc.addDoubleWithXYUnit("Semi Major Axis", "MajorAxis", 1.0, "Relative Error Ellipse, Semi Major Axis of the (standard) ellipsoid, scaled with confidence level");
                dgc.addDoubleWithXYUnit("Semi Minor Axis", "MinorAxis", 1.0, "Relative Error Ellipse, Semi Minor Axis of the (standard) ellipsoid, scaled with confidence level.");
                dgc.addDouble("Semi Major/Semi Minor", "MajorOverMinor", "", 1.0, 2, "Calculated proportion of Relative Semi Major Axis/Semi Minor Axis.");
                if (!double.IsNaN(RadiusCriterionCircle))
                {
                    dgc.addDoubleWithXYUnit("Radius Criterion Circle", "RadiusCriterionCircle", 1.0, "Radius of the criterion circle, RCC, scaled with confidence level. NOTE: Only computed in free networks.");
                    dgc.addDouble("Semi Major/Radius Crit. Circle", "MajorOverRCC", "", 1.0, 2, "Calculated proportion of Relative Semi Major Axis/Radius Criterion Circle.");
                }
                dgc.addDoubleWithDirectionUnit("Orientation", "Heading", "Relative Error Ellipse, Orientation.");
                dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("Relative %DH% SD", isUsingDepth), "RelativeHeightSD", 1.0, 
                    HeightConverter.GenerateDepthHeightLabel("Relative %DH% standard deviation.", isUsingDepth));
            }
        }

        /// <summary>
        /// These read-only pass-throughs exist so the grid rows and the drawing code can reach the
        /// relative error-ellipse statistics by member name.
        /// </summary>
        double MajorAxis => _errorEllipseRelativeObs.MajorAxis;

        double MinorAxis => _errorEllipseRelativeObs.MinorAxis;

        double RadiusCriterionCircle => _errorEllipseRelativeObs.RadiusCriterionCircle;

        double MajorOverMinor => _errorEllipseRelativeObs.MajorOverMinor;

        double MajorOverRCC => _errorEllipseRelativeObs.MajorOverRadiusCriterionCircle;

        double RelativeHeightSD => _errorEllipseRelativeObs.RelativeHeightSD;

        /// <summary>
        /// Orientation of the relative ellipse for display. From and to centres come in centimetres
        /// and are scaled to metres, and the from→to vector's heading (compared against 180 and
        /// 360, so treated as degrees) is folded together with PhiInDeg modulo 180. Example:
        /// heading 200 and Phi 30 give (160+30)%180 = 10, and heading 90 and Phi 30 give
        /// (90+30)%180 = 120. C# % keeps the dividend's sign, so a sum below zero stays negative.
        /// </summary>
        double Heading
        {
            get 
            {
                var from = new EVector3D(_nmSurveyPointFrom.GetCenterPositionENZ_cm());
                from *= 0.01;
                var to = new EVector3D(_nmSurveyPointTo.GetCenterPositionENZ_cm()); to *= 0.01;
                to.Sub(from);
                var heading = to.heading();
                if (heading > 180)
                {
                    return ((360 - heading) + _errorEllipseRelativeObs.PhiInDeg) % 180;
                }
                else
                {
                    return ((180 - heading) + _errorEllipseRelativeObs.PhiInDeg) % 180;
                }
            }
        }

        /// <summary>
        /// Raw height access with no height/depth conversion. InstrumentDepth below writes the same
        /// underlying Obs.InstrumentHeight.
        /// </summary>
        public double InstrumentHeight
        {
            get => Obs.InstrumentHeight;
            set => Obs.InstrumentHeight = value;
        }

        public double TargetHeight
        {
            get => Obs.TargetHeight;
            set => Obs.TargetHeight = value;
        }

        /// <summary>
        /// Converts on every get and set using the project's current UseDepthAsHeight, so toggling
        /// that flag changes the displayed value without touching the stored height. It needs
        /// GetProject() to return a project.
        /// </summary>
        public override double InstrumentDepth
        {
            get => HeightConverter.HeightToDepth(Obs.InstrumentHeight, GetProject().UseDepthAsHeight);
            set => Obs.InstrumentHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight);
        }

        public override double TargetDepth
        {
            get => HeightConverter.HeightToDepth(Obs.TargetHeight, GetProject().UseDepthAsHeight);
            set => Obs.TargetHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight);
        }

        /// <summary>
        /// Any of the three components Active gives an Active bulb, and all three Deselected gives
        /// Deselected. Every other mix gives Deactivated, for example distance Deselected,
        /// direction Deactivated and zenith Deselected. Every case passes the configured
        /// deactivated colour.
        /// </summary>
        protected override StatusBulb UpdateStatusBulb()
        {
            Color color = GetProject().GetConfigDisplay().SurveyObservationDeactivatedColor;

            if (DeselectionDistance == DeselectionType.Active ||
                DeselectionDirection == DeselectionType.Active ||
                DeselectionZenith == DeselectionType.Active)
            {
                return new StatusBulbActivation(DeselectionType.Active, color);
            }
            else if (DeselectionDistance == DeselectionType.Deselected &&
                     DeselectionDirection == DeselectionType.Deselected &&
                     DeselectionZenith == DeselectionType.Deselected)
            {
                return new StatusBulbActivation(DeselectionType.Deselected, color);
            }

            return new StatusBulbActivation(DeselectionType.Deactivated, color);
        }

        public double InstrumentCentringError
        {
            get => Obs.InstrumentCentringError;
            set => Obs.InstrumentCentringError = value;
        }

        public double HeightInstrError
        {
            get => Obs.HeightInstrError;
            set => Obs.HeightInstrError = value;
        }

        public double TargetCenteringError
        {
            get => Obs.TargetCenteringError;
            set => Obs.TargetCenteringError = value;
        }

        public double TargetHeightError
        {
            get => Obs.TargetHeightError;
            set => Obs.TargetHeightError = value;
        }

        /// <summary>
        /// The setter goes through SetDimensionAll instead of writing Obs.Dimension directly.
        /// </summary>
        public int Dimension
        {
            get => Obs.Dimension;
            set{SetDimensionAll(value);}
        }

        public double EccentricityFB
        {
            get => Obs.EccentricityFB;
            set => Obs.EccentricityFB = value;
        }

        public double EccentricityLR
        {
            get => Obs.EccentricityLR;
            set => Obs.EccentricityLR = value;
        }

        public int InstrumentHeightIndex
        {
            get => Obs.InstrumentHeightIndex;
            set => Obs.InstrumentHeightIndex = value;
        }

        /// <summary>
        /// Converted through NmSurveyPoint's static maps, reached through 'using static'. A MOVE3
        /// value outside the three known states throws ArgumentOutOfRangeException.
        /// </summary>
        public DeselectionType DeselectionDirection
        {
            get => move3DeselectionTypeToNmDeselectionType(Obs.DeselectionDirection);
            set => Obs.DeselectionDirection = nmDeselectionTypeToMove3DeselectionType(value);
        }

        public int DirectionSeries
        {
            get => Obs.DirectionSeries;
            set => Obs.DirectionSeries = value;
        }

        /// <summary>
        /// Obs stores radians, while the grid and callers see DirectionConverter's display unit.
        /// SdRelDirection below is not converted, matching its fixed rad*m unit in the grid.
        /// </summary>
        public double ReadingDirections
        {
            get => DirectionConverter.RadToUnit(Obs.ReadingDirections);
            set => Obs.ReadingDirections = DirectionConverter.UnitToRad(value);
        }

        public double SdAbsDirection
        {
            get => DirectionConverter.RadToUnit(Obs.SdAbsDirection);
            set => Obs.SdAbsDirection = DirectionConverter.UnitToRad(value);
        }

        public double SdRelDirection
        {
            get => Obs.SdRelDirection;
            set => Obs.SdRelDirection = value;
        }

        public DeselectionType DeselectionDistance
        {
            get => move3DeselectionTypeToNmDeselectionType(Obs.DeselectionDistance);
            set => Obs.DeselectionDistance = nmDeselectionTypeToMove3DeselectionType(value);
        }

        /// <summary>
        /// ScaleFactor is an int property, so the grid offers whole numbers only.
        /// </summary>
        public int ScaleFactor
        {
            get => Obs.ScaleFactor;
            set => Obs.ScaleFactor = value;
        }

        /// <summary>
        /// Distances pass through unconverted, so Obs and the grid share the same distance unit.
        /// </summary>
        public double ReadingDistance
        {
            get => Obs.ReadingDistance;
            set => Obs.ReadingDistance = value;
        }

        public double SdAbsDistance
        {
            get => Obs.SdAbsDistance;
            set => Obs.SdAbsDistance = value;
        }

        public double SdRelDistance
        {
            get => Obs.SdRelDistance;
            set => Obs.SdRelDistance = value;
        }

        public DeselectionType DeselectionZenith
        {
            get => move3DeselectionTypeToNmDeselectionType(Obs.DeselectionZenith);
            set => Obs.DeselectionZenith = nmDeselectionTypeToMove3DeselectionType(value);
        }

        public int RefractionCoeff
        {
            get => Obs.RefractionCoeff;
            set => Obs.RefractionCoeff = value;
        }

        /// <summary>
        /// Zenith values use the Height variants of the converter, unlike the horizontal direction
        /// properties.
        /// </summary>
        public double ReadingZenith
        {
            get => DirectionConverter.RadToUnitHeight(Obs.ReadingZenith);
            set => Obs.ReadingZenith = DirectionConverter.UnitToRadHeight(value);
        }

        public double SdAbsZenith
        {
            get => DirectionConverter.RadToUnitHeight(Obs.SdAbsZenith);
            set => Obs.SdAbsZenith = DirectionConverter.UnitToRadHeight(value);
        }

        public double SdRelZenith
        {
            get => Obs.SdRelZenith;

            set => Obs.SdRelZenith = value;
        }

        public string Source
        {
            get => Obs.Source;
            set => Obs.Source = value;
        }

        /// <summary>
        /// The adjustment statistics from here down are read-only pass-throughs to the selected
        /// observation, one each for direction, distance and zenith, and they are not converted to
        /// display units.
        /// </summary>
        public double GetRedundancyDirection()
        {
            return Obs.GetRedundancyDirection();
        }

        public double GetRedundancyDistance()
        {
            return Obs.GetRedundancyDistance();
        }

        public double GetRedundancyZenith()
        {
            return Obs.GetRedundancyZenith();
        }

        public double GetMDBDirection()
        {
            return Obs.GetMDBDirection();
        }

        public double GetMDBDistance()
        {
            return Obs.GetMDBDistance();
        }

        public double GetMDBZenith()
        {
            return Obs.GetMDBZenith();
        }

        public double GetBNRDirection()
        {
            return Obs.GetBNRDirection();
        }

        public double GetBNRDistance()
        {
            return Obs.GetBNRDistance();
        }

        public double GetBNRZenith()
        {
            return Obs.GetBNRZenith();
        }

        public double GetResidualDirection()
        {
            return Obs.GetResidualDirection();
        }

        public double GetResidualDistance()
        {
            return Obs.GetResidualDistance();
        }

        public double GetResidualZenith()
        {
            return Obs.GetResidualZenith();
        }

        public double GetWTestDirection()
        {
            return Obs.GetWTestDirection();
        }

        public double GetWTestDistance()
        {
            return Obs.GetWTestDistance();
        }

        public double GetWTestZenith()
        {
            return Obs.GetWTestZenith();
        }

        public double GetWTestFactorDirection()
        {
            return Obs.GetWTestFactorDirection();
        }

        public double GetWTestFactorDistance()
        {
            return Obs.GetWTestFactorDistance();
        }

        public double GetWTestFactorZenith()
        {
            return Obs.GetWTestFactorZenith();
        }

        public double GetWTestEstErrorDirection()
        {
            return Obs.GetWTestEstErrorDirection();
        }

        public double GetWTestEstErrorDistance()
        {
            return Obs.GetWTestEstErrorDistance();
        }

        public double GetWTestEstErrorZenith()
        {
            return Obs.GetWTestEstErrorZenith();
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
        }
        
        /// <summary>
        /// True exactly when no component is Active, the same cases in which UpdateStatusBulb
        /// returns Deselected or Deactivated.
        /// </summary>
        protected override bool IsDeactivated()
        {
            return DeselectionDirection != DeselectionType.Active && DeselectionDistance != DeselectionType.Active && DeselectionZenith != DeselectionType.Active;
        }

        /// <summary>
        /// After the base drawing, it optionally draws the relative error ellipse at the midpoint
        /// between the two survey point centres, taken as the bounding-box centre of both points in
        /// metres. Axes are multiplied by the integer scale factor, and the last size argument is
        /// 0.0 times the factor, which is always 0.
        /// </summary>
        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
            
            if (_bDrawStatisticSymbolsForObservations)
            {
                Move3ConfigDisplay config = GetProject().GetConfigDisplay();

                EBoundingBox box = new EBoundingBox();
                
                box.Add(_nmSurveyPointFrom.GetCenterPositionENZ_cm() * 0.01);
                box.Add(_nmSurveyPointTo.GetCenterPositionENZ_cm() * 0.01);
                
                var pos = new EVector3D(box.Center);
                
                GlpHelper.DrawEllipse3D(Glp, pos, MajorAxis * _iErrorEllipseScaleFactor, MinorAxis * _iErrorEllipseScaleFactor, _errorEllipseRelativeObs.PhiHeadingOrientation, 0.0 * _iErrorEllipseScaleFactor, config.ErrorEllipseColor);
                
                // Axis lines are drawn only together with the ellipse, since this check sits
                // inside the statistics-symbol branch.
                if (_bDrawErrorEllipseAxis)
                {
                    GlpHelper.DrawEllipse3DAxis(Glp, pos, MajorAxis * _iErrorEllipseScaleFactor, MinorAxis * _iErrorEllipseScaleFactor, _errorEllipseRelativeObs.PhiHeadingOrientation, 0.0 * _iErrorEllipseScaleFactor, config.ErrorEllipseAxisColor);
                }
            }
        }

        /// <summary>
        /// Relative SDs are zeroed first and overwritten only when the config applies relative
        /// defaults, so switching that option off clears stale values. The absolute direction and
        /// zenith values go through the converting setters, so the config values are taken in
        /// display units and stored as radians.
        /// </summary>
        public override void AssignDefaultUncertainty(Move3Config config)
        {
            SdAbsDistance = config.SDAbsoluteDistance;
            SdRelDistance = 0;
            SdAbsDirection = config.SDAbsoluteDirection;
            SdRelDirection = 0;
            SdAbsZenith = config.SDAbsoluteZenith;
            SdRelZenith = 0;
            
            if (config.ApplyRelativeDefaultSd)
            {
                SdRelDistance = config.SDRelativeDistance;
                SdRelDirection = config.SDRelativeDirection;
                SdRelZenith = config.SDRelativeZenith;
            }
        }
        
        /// <summary>
        /// The observation type is written after the base data so Notify can check it once the
        /// project has loaded.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            //--- call base method
            base.Serialize(ser);
            ser.SerializeEnum(ref _m3ObservationType, "ObservationType", null);
        }
        
        /// <summary>
        /// The base notification runs first, then a loaded project is rejected with
        /// NotSupportedException if the serialized type is not TPSTotalStation. Measurements are
        /// refreshed only after that check passes.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                if (_m3ObservationType != SurveyObservation.ObservationType.TPSTotalStation)
                {
                    throw new NotSupportedException($"Invalid observation type: {_m3ObservationType}" +
                                                    $" Expected type: {SurveyObservation.ObservationType.TPSTotalStation}.");
                }

                this.RefreshObservationMeasurements();
            }
        }
    }
}
