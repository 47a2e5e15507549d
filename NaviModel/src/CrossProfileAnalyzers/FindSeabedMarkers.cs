/*
 * For each selected profile, a CrossBeamAnalysis runs in FindSeabedMarkers mode, and the inner and
 * outer, left and right seabed marker positions are gathered into four digitized lines. Before
 * calculating, a dialog lets the user edit the point count, side distance and point separation. On
 * OK these values are copied into the setup object that every AddCrossBeam call reads. The
 * constructor starts the setup in Pipe mode, and AnalyzeProfiles switches it to FindSeabedMarkers.
 * PresentResults relies on AnalyzeProfiles having filled the markers first.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;

namespace NaviModel.CrossProfileAnalyzers
{
    /// <summary>
    /// Find seabed markers
    /// </summary>
    class FindSeabedMarkers : CrossBeamHandler
    {
        /// <summary>
        /// Holds the lines from the latest run; all four fields are null until AnalyzeProfiles has
        /// completed.
        /// </summary>
        SeabedMarkers markers = new SeabedMarkers();
        /// <summary>
        /// This initial object is replaced by the one created in the constructor.
        /// </summary>
        private CrossBeamCalculationSetup FindSeabedCalculationSetup = new CrossBeamCalculationSetup();
        private class SeabedMarkers
        {
            public EDigitizedLine PipeRightSidePoints;
            public EDigitizedLine PipeLeftSidePoints;
            public EDigitizedLine SeabedRightSideMarker;
            public EDigitizedLine SeabedLeftSideMarker;
        }

        public FindSeabedMarkers()
        {
            FindSeabedCalculationSetup = new CrossBeamCalculationSetup()
            {
                CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Pipe
            };
        }
        public override string AnalyzerName()
        {
            return "Find Seabed Markers";
        }

        public override string AnalyzerDescription()
        {
            return "From the data determine the seabed markers on the left and right side of the pipe.";
        }

        public override Host AnalyzerSettings(Func<IEnumerable<Profile>> profileSubset, EProfile profile)
        {
            return null;
        }

        /// <summary>
        /// The four marker lines are added in one batch with a single refresh.
        /// </summary>
        public override void PresentResults()
        {
            LinesManager linesManager = GlobalSingleton.DataModel.getSelectable<LinesManager>();
            linesManager.AddChild(markers.PipeLeftSidePoints);
            linesManager.AddChild(markers.PipeRightSidePoints);
            linesManager.AddChild(markers.SeabedLeftSideMarker);
            linesManager.AddChild(markers.SeabedRightSideMarker);
            linesManager.Refresh(linesManager);
        }

        /// <summary>
        /// Wired to the form's onOkClick, so closing the dialog any other way leaves the previous
        /// setup values in place.
        /// </summary>
        private  void CPolFinishedOK(object args)
        {
            var o = args as CreateSeabedMarkers;
            FindSeabedCalculationSetup.numberOfPoints = o.numberOfPoints;
            FindSeabedCalculationSetup.PipeMarkerSideDistance = o.PipeMarkerSideDistance;
            FindSeabedCalculationSetup.pointSeparationToFindDeltaZ = o.pointSeparationToFindDeltaZ;
           
        }

        /// <summary>
        /// The dialog is filled from the current setup values and shown modally with
        /// GlobalSingleton.MF as its owner, inside GlobalSingleton.MF_Invoke.
        /// </summary>
        private  void onCreateSeabedMarkers()
        {

            GlobalSingleton.MF_Invoke(() =>
            {
                var createSeabedMarkers = new CreateSeabedMarkers(FindSeabedCalculationSetup);
                var form = new AutoForm(createSeabedMarkers, "Place seabed markers")
                {
                    onOkClick = (e) => CPolFinishedOK(createSeabedMarkers),
                };
                form.ShowDialog(GlobalSingleton.MF);
            });
        }

        /// <summary>
        /// Editable copy of the three setup values; nothing reaches the setup until CPolFinishedOK
        /// copies them back.
        /// </summary>
        class CreateSeabedMarkers : Host
        {
            public int numberOfPoints;
            public double PipeMarkerSideDistance;
            
            public int pointSeparationToFindDeltaZ;
            
            public CreateSeabedMarkers(CrossBeamCalculationSetup CrossBeamParametersSetup)
            {
                numberOfPoints = CrossBeamParametersSetup.numberOfPoints;
                PipeMarkerSideDistance = CrossBeamParametersSetup.PipeMarkerSideDistance;
                pointSeparationToFindDeltaZ = CrossBeamParametersSetup.pointSeparationToFindDeltaZ;
            }

            public void ExposeGui(Handler v)
            {
                // Each field passes a "Value must be > 0" message when its current value is 0 or
                // below, and null otherwise.
                v.Int("Number of points hitting pipe ", ref numberOfPoints, "points", 1, numberOfPoints > 0 ? null : "Value must be > 0");
                v.Double("Side marker distance ", ref PipeMarkerSideDistance, "cm", 1, PipeMarkerSideDistance > 0 ? null : "Value must be > 0");
                v.Int("Point Separation to  ", ref pointSeparationToFindDeltaZ, "points", 1, pointSeparationToFindDeltaZ > 0 ? null : "Value must be > 0");
            }
        }

        /// <summary>
        /// Find seabed markers for pipe
        /// </summary>
        public override void AnalyzeProfiles(ProfileSet profileSet, Host settings, Alvetro.Common.MGeometry.progressCallback progress)
        {
            // The selection is enumerated twice, once by Count and once by the loop.
            IEnumerable<Profile> profileSetup = profileSet.GetSelectedProfiles();
            // The dialog is shown first so the edited values are in the setup before any cross
            // beam is calculated.
            onCreateSeabedMarkers();
            //Setup calculation to run
            this.FindSeabedCalculationSetup.CalculationType = CrossBeamCalculationSetup.CrossBeamModes.FindSeabedMarkers;
            NaviModel.CrossProfileAnalyzers.CrossBeamAnalysis cr = new CrossBeamAnalysis();
            //Re-Calculate all the cross-beams

            int n = 0;
            int nTotal = profileSetup.Count();
            foreach (Profile rs in profileSetup)
            {
                List<EVector3D> LSPoint = new List<EVector3D>();
                
                foreach (EVector3D v in rs.GetSimpleProfilePoints_cm())
                {
                    LSPoint.Add(v);
                }

                // Each profile's points become one cross beam with a default EPlane and the shared
                // setup, appended to cr.CrossBeamDataCollection.
                cr.AddCrossBeam(LSPoint, new EPlane(), this.FindSeabedCalculationSetup, null, null);
                // Progress is taken before n is incremented; for example, with 10 profiles the
                // reports run from 0 to 0.9.
                double percent = (n * 1.0) / nTotal;
                progress(percent, " Calculating Seabed Markers (" + n.ToString() + "/" + nTotal.ToString() + ")");
                n++;
                // Assigned on every pass, so the handler's result refers to the collection built
                // up to that profile.
                this.CalculationResult.CrossBeamDataCollection = cr.CrossBeamDataCollection;
            }
            
            List<EVector3D> LisLeftInnerPoints = new List<EVector3D>();
            List<EVector3D> LisLeftOuterPoints  = new List<EVector3D>();

            List<EVector3D> LisRightInnerPoints = new List<EVector3D>();
            List<EVector3D> LisRightOuterPoints = new List<EVector3D>();

            // Each cross-beam entry adds one point to each of the four lists, so all four lines
            // have the same length and profile order.
            for (int p = 0; p < cr.CrossBeamDataCollection.Count; p++)
            {
                LisLeftInnerPoints.Add(cr.CrossBeamDataCollection[p].InnerLeftSeabedMarker.DataPosition);
                LisLeftOuterPoints.Add(cr.CrossBeamDataCollection[p].OuterLeftSeabedMarker.DataPosition);
                LisRightInnerPoints.Add(cr.CrossBeamDataCollection[p].InnerRightSeabedMarker.DataPosition);
                LisRightOuterPoints.Add(cr.CrossBeamDataCollection[p].OuterRightSeabedMarker.DataPosition);
            }
            // Inner markers go to the PipeLeft and PipeRight fields, and outer markers go to the
            // SeabedLeft and SeabedRight fields; each gets a fixed model name.
            markers.PipeLeftSidePoints = new EDigitizedLine(EDigitizedLine.Types.LeftSeabedInner, LisLeftInnerPoints);
            (markers.PipeLeftSidePoints.EModel as Base).Name = "FindSeabed_LeftSeabedInner";
            markers.SeabedLeftSideMarker = new EDigitizedLine(EDigitizedLine.Types.LeftSeabedOuter, LisLeftOuterPoints);
            (markers.SeabedLeftSideMarker.EModel as Base).Name = "FindSeabed_LeftSeabedOuter";
            
            markers.PipeRightSidePoints = new EDigitizedLine(EDigitizedLine.Types.RightSeabedInner, LisRightInnerPoints);
            (markers.PipeRightSidePoints.EModel as Base).Name = "FindSeabed_RightSeabedInner";
            markers.SeabedRightSideMarker = new EDigitizedLine(EDigitizedLine.Types.RightSeabedOuter, LisRightOuterPoints);
            (markers.SeabedRightSideMarker.EModel as Base).Name = "FindSeabed_RightSeabedOuter";
        }
    }
}
