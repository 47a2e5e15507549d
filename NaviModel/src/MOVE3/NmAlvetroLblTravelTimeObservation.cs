/*
 * Wraps one LBL acoustic travel-time observation from the Move3 kernel as a NaviModel survey
 * observation, so it can be edited in the property grid, drawn in 2D profiles and 3D views, and
 * saved. The user edits one-way travel times in seconds. The code converts them to metre ranges
 * between the from and to survey points, using either the project's sound-velocity converter or
 * the sound velocities in the imported observations. A station delay factor adds a fixed 62.5 ms
 * step to the travel time shown, but not to the one stored. Most properties read or write the
 * observation currently selected in the inherited observation container.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.MGeodesy;
using Alvetro.Common.ESerializer;
using NaviModel.MOVE3.Config;
using NaviModel.MOVE3.Helper;
using Move3.Estimation;
using Move3.Kernel.GeneralObservations;
using static NaviModel.EProfile;
using Move3.Kernel.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Move3.Kernel.Backend;
using Move3.Kernel;
using Move3.GeneralObservations.ArrayCalibrationObservation;
using Move3.GeneralObservations.AlvetroLblTravelTimeObservation;
using Move3.GeneralObservations.AlvetroUsblPositionObservation;
using Alvetro.GeodeticNetworks.Readers;
using Alvetro.Common.MGeometry.RayTracing;
using CaltaTec;
using Alvetro.Common.MGeometry;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Travel times are edited in seconds, but the observation stores ranges and standard
    /// deviations in metres, so each setter and getter converts through the current from and to
    /// point positions.
    /// </summary>
    public class NmAlvetroLblTravelTimeObservation : NmSurveyObservation
    {
        /// <summary>
        /// Creates an empty observation tied to a fresh Move3Project, so the object exists before
        /// any real project is attached, for example while it is being read from a file.
        /// </summary>
        public NmAlvetroLblTravelTimeObservation()
            : base(new AlvetroLblTravelTimeObservation(new Move3Project()), SurveyObservation.ObservationType.LBLTravelTime)
        {
        }

        public NmAlvetroLblTravelTimeObservation(AlvetroLblTravelTimeObservation observation)
            : base(observation, SurveyObservation.ObservationType.LBLTravelTime)
        {
            // The observation's own name becomes the tree/model name.
            this.EModel.Name = observation.ObservationName;
            // The scale factor is forced to 1 for every wrapped observation, whatever the imported
            // object held.
            Obs.ScaleFactor = 1;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        static public string s_GetTypeName()
        {
            return "NmAlvetroLblTravelTimeObservation";
        }

        private AlvetroLblTravelTimeObservation Obs
        {
            get
            {
                // The cast assumes the container's selected observation is an
                // AlvetroLblTravelTimeObservation.
                return (AlvetroLblTravelTimeObservation)GetSelectedObservation();
            }
        }

        /// <summary>
        /// From the upper level, we assume the continuity of data structure.
        /// Add the corresponding points(SurveyPoints) to project first and then 
        /// add the referred Observations.
        /// </summary>
        /// <param name="m3Project"></param>
        public override int AddToProject(Move3Project m3Project)
        {
            // Ranges are recomputed from the current travel times before the observations are
            // handed to the project, so the kernel gets distances that match the present point
            // positions and sound velocity.
            RefreshReadingDistanceAll();
            surveyObservationContainer.AddToProject(m3Project);
            // Always returns -1, whatever the container added.
            return -1;
        }

        protected override void SetFromNameTemplate(string fromName)
        {
            Obs.FromPointName = fromName;
        }

        protected override void SetToNameTemplate(string toName)
        {
            Obs.ToPointName = toName;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            Move3Project m3Project = GetProject();
            // Without a project there is no unit or depth setting to show, so the grid gets no
            // rows at all, not even the base ones.
            if (m3Project == null)
                return;
            bool heightAsDepth = m3Project.UseDepthAsHeight;

            base.GetDynamicGrid(dgc);

            // The second argument of each row matches a member name of this class (for example
            // "_m3ObservationType", "ReadingDistanceOwt" or the private "MajorAxis"), so these
            // strings must follow any rename.
            dgc.addEnum("Observation Type", "_m3ObservationType", "Observation type").setReadOnly(true);

            dgc.addCategory("General Settings");

            dgc.addInt("Dimension", "Dimension", "D", 1, "Dimensions for observation, 1D, 2D or 3D.");

            dgc.addCategory("Travel Time Measurement");
            dgc.addEnum("Measurement Status", "DeselectionDistance", "Set selection status for travel time measurements. Set to Active for use.");
            // This option only appears when imported measurements exist, since only they can carry
            // their own sound velocities.
            if (HasImportedMeasurements)
            {
                dgc.addBool("Use S.V. from observations", "_forceUseOfObservationSVIfAvailable", "Force use of sound velocities from imported observations. NOTE: Overwrite the use of selected S.V. model.");
            }
            // Imported travel times and their SD are shown read-only. Values typed here go through
            // ReadingDistanceOwt, which removes the station delay before storing them.
            dgc.addDoubleWithTravelTimeUnit("Travel Time", "ReadingDistanceOwt", 4, "Distance as travel time.").setReadOnly(HasImportedMeasurements);
            dgc.addDoubleWithTravelTimeUnit("SD Absolute Travel Time", "SdAbsDistanceOwt", 5, "Absolute Standard Deviation on total travel time.").setReadOnly(HasImportedMeasurements);
            // Station Delay factor
            dgc.addInt("Station Delay Factor", "StationDelayFactor", "", 1, "Station Delay factor specified in multiples of 62.5ms, i.e. a factor of 2 equals 0.125s. Default=0");

            // The relative SD row is only offered when the configuration applies relative default
            // SDs, matching AssignDefaultUncertainty.
            if (GetConfig().ApplyRelativeDefaultSd)
                dgc.addDouble("SD Relative Travel Time", "SdRelDistanceOwt", "s/s", 1, 4, "Relative Standard Deviation for relative travel time in [s/s].");

            // The metre values are derived from the travel times, so they are read-only.
            dgc.addDoubleWithXYUnit("Reading Distance", "ReadingDistance", 1, "Reading distance [meter].").setReadOnly(true);
            dgc.addDoubleWithXYUnit("SD Absolute Distance", "SdAbsDistance", 1, "Absolute Standard Deviation on total travel time [meter].").setReadOnly(true);

            // The error ellipse section is hidden until the relative ellipse holds a valid result.
            if (_errorEllipseRelativeObs.IsValid)
            {
                dgc.addCategory("Error Ellipse");
                dgc.addDoubleWithXYUnit("Semi Major Axis", "MajorAxis", 1, "Relative Error Ellipse, Semi Major Axis of the (standard) ellipsoid, scaled with confidence level");
                dgc.addDoubleWithXYUnit("Semi Minor Axis", "MinorAxis", 1, "Relative Error Ellipse, Semi Minor Axis of the (standard) ellipsoid, scaled with confidence level.");
                dgc.addDouble("Semi Major/Semi Minor", "MajorOverMinor", "", 1, 2, "Calculated proportion of Relative Semi Major Axis/Semi Minor Axis.");
                // The criterion-circle values are NaN unless computed (free networks only), so
                // their rows are skipped in that case.
                if (!double.IsNaN(RadiusCriterionCircle))
                {
                    dgc.addDoubleWithXYUnit("Radius Criterion Circle", "RadiusCriterionCircle", 1, "Radius of the criterion circle, RCC, scaled with confidence level. NOTE: Only computed in free networks.");
                    dgc.addDouble("Semi Major/Radius Crit. Circle", "MajorOverRCC", "", 1, 2, "Calculated proportion of Relative Semi Major Axis/Radius Criterion Circle.");
                }
                dgc.addDoubleWithDirectionUnit("Orientation", "Heading", "Relative Error Ellipse, Orientation.");
                dgc.addDoubleWithZUnit(HeightConverter.GenerateDepthHeightLabel("Relative %DH% SD", heightAsDepth), "RelativeHeightSD", 1, HeightConverter.GenerateDepthHeightLabel("Relative %DH% standard deviation.", heightAsDepth));
            }

            dgc.addCategory("Display Settings");
            dgc.addBool("Draw beam in 2D profile", "DrawBeamIn2DProfile", "Draw the beam for specified travel time and sound velocity provider in 2D profile views.");
        }

        public override void AddGeodeticNetworkMeasurements(List<IGeodeticNetworkObservationMeasurement> observationDataList, List<int> observationDataSelectedList, Move3Project getProject)
        {
            base.AddGeodeticNetworkMeasurements(observationDataList, observationDataSelectedList, getProject);

            // The base call runs first. Then the selected measurements' travel times are copied
            // into the observations, and the selection and name are updated from the filter.
            surveyObservationContainer.UpdateObservationTravelTimeOwtFromSelected(observationDataList, observationDataSelectedList);
            UpdateSelectedMeasurementAndNameFromFilter();
        }


        private double MajorAxis
        {
            get
            {
                return _errorEllipseRelativeObs.MajorAxis;
            }
        }
        private double MinorAxis
        {
            get
            {
                return _errorEllipseRelativeObs.MinorAxis;
            }
        }
        private double RadiusCriterionCircle
        {
            get
            {
                return _errorEllipseRelativeObs.RadiusCriterionCircle;
            }
        }
        private double MajorOverMinor
        {
            get
            {
                return _errorEllipseRelativeObs.MajorOverMinor;
            }
        }
        private double MajorOverRCC
        {
            get
            {
                return _errorEllipseRelativeObs.MajorOverRadiusCriterionCircle;
            }
        }
        private double RelativeHeightSD
        {
            get
            {
                return _errorEllipseRelativeObs.RelativeHeightSD;
            }
        }
        private double Heading
        {
            get
            {
                //0 deg.=east, 90 degr. = north, 180 deg.=west, 270 deg.=south,
                //returns direction depend on base and target
                EVector3D p1 = new EVector3D(_nmSurveyPointFrom.GetCenterPositionENZ_cm());
                // Positions come in centimetres and are scaled to metres before the difference
                // vector is taken.
                p1 *= 0.01;
                EVector3D p2 = new EVector3D(_nmSurveyPointTo.GetCenterPositionENZ_cm());
                p2 *= 0.01;
                p2.Sub(p1);

                double head = p2.heading();
                // The heading is folded into the 0 to 180 range. Example: a heading of 270 with
                // Phi 30 gives (360 - 270 + 30) % 180 = 120, and a heading of 90 with Phi 30 gives
                // (180 - 90 + 30) % 180 = 120.
                if (head > 180)//(-180, 180]
                    return ((360 - head + _errorEllipseRelativeObs.PhiInDeg) % 180);//[0, 180]
                return ((180 - head + _errorEllipseRelativeObs.PhiInDeg) % 180);//[0, 180]
            }
        }
        public double InstrumentHeight
        {
            get
            {
                return Obs.InstrumentHeight;
            }
            set
            {
                Obs.InstrumentHeight = value;
            }
        }
        public double TargetHeight
        {
            get
            {
                return Obs.TargetHeight;
            }
            set
            {
                Obs.TargetHeight = value;
            }
        }
        public override double InstrumentDepth
        {
            get
            {
                // Only the height is stored. Depth is derived through the project's
                // depth-as-height setting on each read and write, so GetProject() must not be null
                // here.
                return HeightConverter.HeightToDepth(Obs.InstrumentHeight, GetProject().UseDepthAsHeight);
            }
            set
            {
                Obs.InstrumentHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight);
            }
        }
        public override double TargetDepth
        {
            get
            {
                return HeightConverter.HeightToDepth(Obs.TargetHeight, GetProject().UseDepthAsHeight);
            }
            set
            {
                Obs.TargetHeight = HeightConverter.DepthToHeight(value, GetProject().UseDepthAsHeight);
            }
        }
        protected override StatusBulb UpdateStatusBulb()
        {
            Color deactivatedColor = GetProject().GetConfigDisplay().SurveyObservationDeactivatedColor;
            return new StatusBulbActivation(DeselectionDistance, deactivatedColor);
        }
        public double InstrumentCentringError
        {
            get
            {
                return Obs.InstrumentCentringError;
            }
            set
            {
                Obs.InstrumentCentringError = value;
            }
        }
        public double HeightInstrError
        {
            get
            {
                return Obs.HeightInstrError;
            }
            set
            {
                Obs.HeightInstrError = value;
            }
        }
        public double TargetCenteringError
        {
            get
            {
                return Obs.TargetCenteringError;
            }
            set
            {
                Obs.TargetCenteringError = value;
            }
        }
        public double TargetHeightError
        {
            get
            {
                return Obs.TargetHeightError;
            }
            set
            {
                Obs.TargetHeightError = value;
            }
        }
        public int Dimension
        {
            get
            {
                return Obs.Dimension;
            }
            set
            {
                // The getter reads only the selected observation, while the setter goes through
                // SetDimensionAll.
                SetDimensionAll(value);
            }
        }
        public double EccentricityFB
        {
            get
            {
                return Obs.EccentricityFB;
            }
            set
            {
                Obs.EccentricityFB = value;
            }
        }
        public double EccentricityLR
        {
            get
            {
                return Obs.EccentricityLR;
            }
            set
            {
                Obs.EccentricityLR = value;
            }
        }
        public int InstrumentHeightIndex
        {
            get
            {
                return Obs.InstrumentHeightIndex;
            }
            set
            {
                Obs.InstrumentHeightIndex = value;
            }
        }
        public NmSurveyPoint.DeselectionType DeselectionDistance
        {
            get
            {
                // The grid works with the NaviModel deselection enumeration, and each access
                // converts to and from the Move3 enumeration.
                return NmSurveyPoint.move3DeselectionTypeToNmDeselectionType(Obs.DeselectionDistance);
            }
            set
            {
                SetDeselectionDistanceAll(NmSurveyPoint.nmDeselectionTypeToMove3DeselectionType(value));
            }
        }
        public int ScaleFactor
        {
            get
            {
                return Obs.ScaleFactor;
            }
            set
            {
                Obs.ScaleFactor = value;
            }
        }
        public double ReadingDistance
        {
            get
            {
                // Every read first recomputes the range from the stored one-way time, so the value
                // follows changes to point positions or the sound-velocity source.
                RefreshReadingDistance();
                return Obs.ReadingDistance;
            }
            protected set
            {
                Obs.ReadingDistance = value;
            }
        }
        private void RefreshReadingDistance()
        {
            // With no selection, the stored distance is left as it is.
            if (surveyObservationContainer.SelectedObservationIndex < 0)
                return;
            // The range is computed from the stored one-way time, in seconds, which already
            // excludes the station delay.
            double owt_s = surveyObservationContainer.GetSelectedObservationTravelTimeOwt();
            ReadingDistance = Owt2Distance(owt_s);
        }
        private void RefreshReadingDistanceAll()
        {
            // Passing the current factor as both new and old makes the delay terms cancel.
            // Example: factor 2 and stored 1.0 s give 1.0 + 0.125 - 0.125 = 1.0 s, converted to a
            // range for the selected observation.
            UpdateReadingDistanceFromTravelTime(_stationDelayFactor, _stationDelayFactor);
        }
        public double ReadingDistanceOwt
        {
            get
            {
                // NaN tells the grid that no measurement is selected.
                if (surveyObservationContainer.SelectedObservationIndex < 0)
                    return double.NaN;
                // The displayed time is the stored one-way time plus the station delay. Example:
                // 0.5 s stored with factor 2 shows 0.625 s.
                return (surveyObservationContainer.GetSelectedObservationTravelTimeOwt() + GetOwtDelay(_stationDelayFactor));
            }
            set
            {
                // A negative time, or a time shorter than the station delay, is ignored without
                // any message. With factor 2, an input of 0.1 s is rejected because 0.1 - 0.125 <
                // 0.
                if (value < 0)
                    return;
                if (_stationDelayFactor > 0 && (value - GetOwtDelay(_stationDelayFactor) < 0))
                    return;

                // The delay is removed before storing. Example: 0.625 s with factor 2 stores 0.5
                // s, and the range is then recomputed.
                double owt_s = value - GetOwtDelay(_stationDelayFactor);
                surveyObservationContainer.SetSelectedObservationTravelTimeOwt(owt_s);
                RefreshReadingDistance();
            }
        }
        private double GetOwtDelay(int delayFactor)
        {
            // Each unit of the factor is 62.5 ms: factor 2 gives 0.125 s, and factor 0 gives no
            // delay.
            return (delayFactor * 0.0625);
        }
        /// <summary>
        /// Stores the new factor and converts the selected stored time into a range after swapping
        /// the old delay for the new one. Only ReadingDistance changes; the stored travel time
        /// stays the same.
        /// </summary>
        private void UpdateReadingDistanceFromTravelTime(int stationDelayFactor, int stationDelayFactorOld)
        {
            double owtOld = GetOwtDelay(stationDelayFactorOld);
            _stationDelayFactor = stationDelayFactor;
            // Example: 1.0 s stored, old factor 0 and new factor 2 give 1.0 + 0 - 0.125 = 0.875 s,
            // which is then converted to metres.
            double owt_s = surveyObservationContainer.GetSelectedObservationTravelTimeOwt() + owtOld - GetOwtDelay(_stationDelayFactor);
            ReadingDistance = Owt2Distance(owt_s);
        }
        public int StationDelayFactor
        {
            get
            {
                return _stationDelayFactor;
            }
            set
            {
                // The previous factor is kept so the helper can take its delay back out of the
                // time.
                int dlFac = _stationDelayFactor;
                _stationDelayFactor = value;
                UpdateReadingDistanceFromTravelTime(_stationDelayFactor, dlFac);
            }
        }
        private double Owt2Distance(double owt_s)
        {
            // A range needs both endpoints, so NaN is returned while either survey point is
            // missing.
            if (_nmSurveyPointFrom == null || _nmSurveyPointTo == null)
                return double.NaN;
            // End positions are taken in centimetres and scaled to metres, since the converters
            // work between the two positions in metres.
            EVector3D posFrom = new EVector3D(_nmSurveyPointFrom.GetPositionEND_cm());
            posFrom *= 0.01;
            EVector3D posTo = new EVector3D(_nmSurveyPointTo.GetPositionEND_cm());
            posTo *= 0.01;
            return CalcRange(owt_s, posFrom, posTo);
        }
        private double CalcRange(double owt_s, EVector3D posFrom, EVector3D posTo)
        {
            double range = double.NaN;
            // The flag chooses between the imported observations' sound velocities (through the
            // container and the geodetic network data) and the project's sound-velocity converter.
            if (_forceUseOfObservationSVIfAvailable)
                range = surveyObservationContainer.CalcRangeFromOwt(posFrom, posTo, owt_s, geodeticNetworkContainer);
            else
                range = GetSoundVelocityConverter().CalcRangeFromOwt(posFrom, posTo, owt_s);

            return range;
        }
        /// <summary>
        /// Inverse of Owt2Distance, with the same NaN result when an endpoint is missing and the
        /// same choice of sound-velocity source.
        /// </summary>
        private double Distance2Owt(double distance_m)
        {
            if (_nmSurveyPointFrom == null || _nmSurveyPointTo == null)
                return double.NaN;
            EVector3D posFrom = new EVector3D(_nmSurveyPointFrom.GetPositionEND_cm());
            posFrom *= 0.01;
            EVector3D posTo = new EVector3D(_nmSurveyPointTo.GetPositionEND_cm());
            posTo *= 0.01;
            return CalcOwt(distance_m, posFrom, posTo);
        }
        private double CalcOwt(double distance_m, EVector3D posFrom, EVector3D posTo)
        {
            double owt_s = double.NaN;
            if (_forceUseOfObservationSVIfAvailable)
                owt_s = surveyObservationContainer.CalcOwtFromRange(posFrom, posTo, distance_m, geodeticNetworkContainer);
            else
                owt_s = GetSoundVelocityConverter().CalcOwtFromRange(posFrom, posTo, distance_m);
            return owt_s;
        }
        /// <summary>
        /// The SD is stored in metres and shown as time, so the displayed value changes with point
        /// positions and sound velocity even when the stored SD does not.
        /// </summary>
        public double SdAbsDistanceOwt
        {
            get
            {
                return Distance2Owt(Obs.SdAbsDistance);
            }
            set
            {
                Obs.SdAbsDistance = Owt2Distance(value);
            }
        }
        public double SdAbsDistance
        {
            get
            {
                return Obs.SdAbsDistance;
            }
        }
        /// <summary>
        /// Like SdAbsDistanceOwt, the relative SD is kept in metres and converted through the same
        /// range and time functions.
        /// </summary>
        public double SdRelDistanceOwt
        {
            get
            {
                return Distance2Owt(Obs.SdRelDistance);
            }
            set
            {
                Obs.SdRelDistance = Owt2Distance(value);
            }
        }

        public string Source
        {
            get
            {
                return Obs.Source;
            }
            set
            {
                Obs.Source = value;
            }
        }

        /// <summary>
        /// These statistics getters pass the adjustment results of the selected observation
        /// straight through from the kernel.
        /// </summary>
        public double GetRedundancyDistance()
        {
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
        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            base.drawProfile(g, profile);

            // The beam is only drawn for a selected observation with the profile option enabled,
            // and only when the sound-velocity converter has a ray.
            if (_bDrawBeamIn2DProfile && IsSelected())
            {
                Ray ray = GetSoundVelocityConverter().GetRay();
                if (ray != null)
                {
                    Color colBeam = GetProject().GetConfigDisplay().ColorSoundVelocityBeam;
                    GraphicsWrapper.GraphicsPen beamPen = g.CreatePen(colBeam);
                    // One legend entry is added per draw call, labelled with the observation name.
                    legendInfo linBeam = new EProfile.legendInfo(colBeam, "Beam " + ObservationName, EProfile.profileDefinition.PointSymbol.Line);
                    profile.m_LegendCollection.Add(linBeam);

                    EVector3D p3From = new EVector3D(_nmSurveyPointFrom.GetCenterPositionENZ_cm());
                    EVector3D p3To = new EVector3D(_nmSurveyPointTo.GetCenterPositionENZ_cm());

                    List<EVector3D> rayList = ray.GetRayList();
                    List<EVector2D> drawRayList = new List<EVector2D>();
                    // The ray is projected into each profile segment's local coordinates, and the
                    // list is reused per segment.
                    foreach (EProfile.profileSegment seg in profile.segments)
                    {
                        double X;
                        double Y;
                        drawRayList.Clear();
                        foreach (EVector3D p in rayList)
                        {
                            profile.globalToLocalCoordinate(p.x, p.y, p.z, seg, out X, out Y);
                            drawRayList.Add(new EVector2D(X, Y));
                        }

                        // A single straight line is drawn from the first to the last projected ray
                        // point; points in between are not drawn. With fewer than two points,
                        // nothing is drawn.
                        if (drawRayList.Count() > 1)
                        {
                            EVector2D start = new EVector2D(drawRayList.First().x, drawRayList.First().y);
                            EVector2D end = new EVector2D(drawRayList.Last().x, drawRayList.Last().y);
                            g.DrawLine(beamPen, start.x, start.y, end.x, end.y);
                        }
                    }
                }
            }
        }
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
        }
        protected override bool IsDeactivated()
        {
            // Any status other than Active, not only one specific deselection, counts as
            // deactivated.
            return (DeselectionDistance != NmSurveyPoint.DeselectionType.Active);
        }
        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);

            if (_bDrawStatisticSymbolsForObservations)
            {
                EBoundingBox extent = new EBoundingBox();
                // The ellipse is centred midway between the two points, using the centre of their
                // bounding box in metres.
                extent.Add(_nmSurveyPointFrom?.GetCenterPositionENZ_cm() * 0.01);
                extent.Add(_nmSurveyPointTo?.GetCenterPositionENZ_cm() * 0.01);
                EVector3D position = new EVector3D(extent.Center);

                Move3ConfigDisplay configDisplay = GetProject().GetConfigDisplay();
                // Both axes are multiplied by the display scale factor, and the vertical term is
                // zero, so the ellipse is drawn flat.
                GlpHelper.DrawEllipse3D(Glp, position, MajorAxis * _iErrorEllipseScaleFactor, MinorAxis * _iErrorEllipseScaleFactor, _errorEllipseRelativeObs.PhiHeadingOrientation, 0 * _iErrorEllipseScaleFactor, configDisplay.ErrorEllipseColor);
                if (_bDrawErrorEllipseAxis)
                    GlpHelper.DrawEllipse3DAxis(Glp, position, MajorAxis * _iErrorEllipseScaleFactor, MinorAxis * _iErrorEllipseScaleFactor, _errorEllipseRelativeObs.PhiHeadingOrientation, 0 * _iErrorEllipseScaleFactor, configDisplay.ErrorEllipseAxisColor);
            }
        }
        public override void AssignDefaultUncertainty(Move3Config config)
        {
            // Without both endpoints the time-to-range conversion would give NaN, so fixed metre
            // values (0.01 absolute, 0 relative) are written straight to the observation.
            if (!AreSurveyPointsFromToAllocated())
            {
                Obs.SdAbsDistance = 0.01;
                Obs.SdRelDistance = 0;
                return;
            }
            // The configured SDs are in seconds and go through the setters, which convert them to
            // metres for the current geometry.
            SdAbsDistanceOwt = config.SDAbsoluteOwt;
            SdRelDistanceOwt = 0;
            // The relative SD stays 0 unless the configuration enables relative defaults.
            if (config.ApplyRelativeDefaultSd)
                SdRelDistanceOwt = config.SDRelativeOwt;
        }
        /// <summary>
        /// Serialize methods
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(ESerializer ser)
        {
            //Serialize base and childs.
            base.Serialize(ser);
            ser.SerializeEnum<SurveyObservation.ObservationType>(ref _m3ObservationType, "ObservationType");
            // Files without these entries load with a delay factor of 0 and the imported sound
            // velocities unused.
            ser.SerializeInt(ref _stationDelayFactor, "StationDelayFactor", 0);
            ser.SerializeBool(ref _forceUseOfObservationSVIfAvailable, "ForceUseOfObservationSVIfAvailable", false);
        }
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                // After a project load, a stored type other than LBL travel time stops loading
                // with NotSupportedException before the measurements are refreshed.
                if (_m3ObservationType != SurveyObservation.ObservationType.LBLTravelTime)
                    throw new NotSupportedException("Invalid observation type: " + _m3ObservationType.ToString() + " Expected type: ALVETRO LblTravelTime.");
                RefreshObservationMeasurements();
            }
        }

        /// <summary>
        /// Whole multiples of 62.5 ms. It is added to the displayed travel time and left out of the
        /// stored one.
        /// </summary>
        private int _stationDelayFactor;
        /// <summary>
        /// When true, ranges and SDs are converted with the imported observations' sound velocities
        /// instead of the project's converter.
        /// </summary>
        private bool _forceUseOfObservationSVIfAvailable;
    }
}
