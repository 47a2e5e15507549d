/*
 * Defines a route behavior that drives the ROV through the points in path.m_vPoints. The
 * constructor sets default motion settings. The route can be exported as SaberTooth XML, as
 * GPRTX/WPX sentences, and as Spice and Flatfish move commands. Each text export converts points
 * with EN2LonLat_deg from the shared geodesy in GlobalSingleton.DataModel. The SaberTooth export
 * extends the base XML with per-instrument finished events. When the settings dialog is confirmed,
 * the route's instrument list is copied into each child MissionWaypoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.MGeodesy;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using System.Xml.Linq;
using System.Globalization;
using Alvetro.Utils;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using Alvetro.Common.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using Alvetro.GDAL;
using System.Linq;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.MissionPlan.MissionItems;
using NaviModel.RovMission;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;

namespace NaviModel
{
    public class RovRoute : RovPath, IGeoJSONBehavior, ISpiceBehavior, IAlvetroRovBehavior, iSaberToothBehavior, IFlatFishBehavior
    {
        /// <summary>
        /// Views the base model as a RovLocalGlobalModel; the cast holds because the constructor
        /// installs one.
        /// </summary>
        public new RovLocalGlobalModel EModel
        {
            get
            {
                return (RovLocalGlobalModel)base.EModel;
            }
            set
            {
                base.EModel = value;
            }
        }

        private LineEditor editor = new LineEditor();

        public RovRoute()
        {
            // Wraps the model created by the base constructor. Defaults: depth mode, 1 m/s,
            // avoidance on with a 5 m radius, track following on, and a 1 m horizontal proximity
            // radius.
            EModel = new RovLocalGlobalModel(base.EModel)
            {
                //Better to use this standard initialization then input it on xml like values because it will be easy to change if that is needed
                zmode = "depth",
                speed_mps = 1,
                finalHeading_deg = 0,
                obstacleAvoidance = true,
                followTrack = true,
                AvoidanceRadius_m = 5,
                SluggishnessPercent = 0,
                horProxRadius_m = 1
            };
        }

        /// <summary>
        /// Static so the type name can be read without an instance; GetTypeName forwards to it.
        /// </summary>
        public new static string s_GetTypeName()
        {
            return "RouteBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static new string GetMenuName()
        {
            return "Route";
        }     

        /// <summary>
        /// Returned to the base class as the SaberTooth export type for this behavior.
        /// </summary>
        protected override string SaberToothExportType()
        {
            return "Global";
        }

        /// <summary>
        /// The route adds no fields of its own here; everything is written by base serialization.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        /// <summary>
        /// Gets SaberTooth behavior description in XML format
        /// </summary>
        /// <returns></returns>
        public override XElement GetSaberToothExportString()
        {
            XElement xmlelement = base.GetSaberToothExportString();

            // Adds one finished event per used instrument; all of them come before any
            // power-channel events.
            foreach(var instrument in EModel.UsedInstruments)
            {
                XElement instrument_finished_event = instrument.GetInstrumentFinishedEventSettings();
                xmlelement.Add(instrument_finished_event);
            }

            /* Store power channel finished events */
            foreach (var instrument in EModel.UsedInstruments)
            {
                XElement powerFinished = instrument.GetInstrumentFinishedPowerChannelEvent();
                // Instruments with no power-channel finished event return null and are skipped.
                if (powerFinished != null)
                {
                    xmlelement.Add(powerFinished);
                }
            }

            return xmlelement;
        }

        /// <summary>
        /// Add route specific properties to XML
        /// </summary>
        public override XElement PropertiesAfterTheOthers(XElement xml)
        {
            // Base properties come first, then these three route values in this order.
            xml = base.PropertiesAfterTheOthers(xml);
            xml.Add(new XElement("AvoidanceRadius", EModel.AvoidanceRadius_m));
            xml.Add(new XElement("SluggishnessPercent", EModel.SluggishnessPercent));
            xml.Add(new XElement("FollowTrack", EModel.followTrack));
            return xml;
        }

        /// <summary>
        /// Export GPRTX line
        /// </summary>
        /// <returns></returns>
        public string ExportGPRTX(double minSegmentLength)
        {
            var export = "";
            var keptIndices = new List<int>();
            List<EVector2D> points2D = null;
            // points2D stays null when the path has no point array, and that null is what
            // simplifyPolylineMinDistance receives.
            if (path.m_vPoints != null)
            {
                points2D = Geometry.ConvertTo2D(path.m_vPoints)?.ToList();
            }
            // Simplifies the 2D line using minSegmentLength; only the returned points are exported
            // below.
            var line = Geometry.simplifyPolylineMinDistance(points2D, minSegmentLength, ref keptIndices);
            // Half the kept point count, rounded up, as each sentence covers two points; e.g. 7 points give 4.
            int nWaypoints = (line.Count + 1) / 2;
            var nSequence = 1;
            var nWaypoint = 1;

            /* Line head */
            var Nmea = string.Format("$GPRTX,{0},{1},w,{2},{3:D3},{4:D3}", nWaypoints, nSequence++, EModel.Name, nWaypoint++, nWaypoint++);
            // The head sentence lists waypoints 001 and 002 through two post-increments, which
            // leaves nWaypoint at 3 and nSequence at 2.
            var checkSum = NaviModel.Vehicles.NaviScanVehicle.GetChecksumForNMEA(Nmea);
            // Each sentence ends with "*", its checksum and "\n\r".
            export += Nmea + "*" + checkSum + "\n\r";

            /* Line points */
            var nWPinLine = 1;
            // Example trace for 5 points: the head lists 001 and 002. nWPinLine reaches 3 before
            // every second point from index 2, so continuation sentences precede i=2 (003,004) and
            // i=4 (005 only). That gives 3 GPRTX sentences, matching nWaypoints.
            for (int i = 0; i < line.Count; i++)
            {
                /* Line tail */
                if (nWPinLine % 3 == 0)
                {
                    var wpName1 = string.Format(",{0:D3}", nWaypoint++);
                    var wpName2 = string.Format(",{0:D3}", nWaypoint++);
                    // When i is the last index, the second name is dropped, so an odd point count
                    // ends with a single name.
                    if (line.Count - i <2)
                    {
                        wpName2 = "";
                    }
                    /* Lines of three waypoints */
                    Nmea = "$GPRTX,," + nSequence++.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",w," + EModel.Name + wpName1 + wpName2;
                    checkSum = NaviModel.Vehicles.NaviScanVehicle.GetChecksumForNMEA(Nmea);
                    export += Nmea + "*" + checkSum + "\n\r";
                    nWPinLine = 1;
                }
                /* Line points */
                var xy = new EVector3D(line[i]);
                // Converts the simplified 2D point through the shared geodesy.
                EVector3D lonlat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(xy);
                // Absolute values are padded to four integer and six decimal digits; each
                // hemisphere letter comes from the sign of the coordinate used beside it.
                var lat = System.Math.Abs(lonlat.x).ToString("0000.000000", System.Globalization.CultureInfo.InvariantCulture);
                var lonSide = lonlat.x >= 0 ? "E" : "W";
                var lon = System.Math.Abs(lonlat.y).ToString("0000.000000", System.Globalization.CultureInfo.InvariantCulture);
                var latSide = lonlat.y >= 0 ? "N" : "S";
                nWPinLine++;

                // WPX numbers points from the loop index, independent of nWaypoint; for example,
                // i=0 gives 001.
                Nmea = string.Format("$WPX,{0},{1},{2},{3},{4:D3}", lon, latSide, lat, lonSide, i + 1);
                checkSum = NaviModel.Vehicles.NaviScanVehicle.GetChecksumForNMEA(Nmea);
                export += Nmea + "*" + checkSum + "\n\r";
            }
            return export;
        }

        /// <summary>
        /// Called when OK is clicked in the settings dialog
        /// </summary>
        /// <param name="h"></param>
        protected override void OnOkClicked(Host h)
        {
            // Only direct MissionWaypoint children returned by getChildren receive the route's
            // instruments.
            var behaviours = this.getChildren<MissionWaypoint>();

            foreach (var behaviour in behaviours)
            {
                // Each child gets its own DeepCopy result, overwriting whatever instruments it
                // held before.
                behaviour.EModel.Instruments = MissionPlanningUtils.DeepCopy(EModel.Instruments);
            }
        }

        /// <summary>
        /// Collect Buttons
        /// </summary>
        /// <param name="ac"></param>
        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

            // The edit action is also bound to the "E" key.
            ac.Add("Edit line", onEdit, "E");
            ac.Add("Line", this.onImportLine);
            ac.Add("Reverse", ReverseLine);

            Mission.GetUploadAction(this, ac);
        }

        public string GetSpiceExportString()
        {
            string movePrefix = "MOVE";
            string locationOption = "GDP";
            // Only "altitude" selects GAT; any other zmode, including the default "depth", uses
            // GDP.
            if (EModel.zmode == "altitude")
                locationOption = "GAT";
            string export = "";

            // Speed is converted to knots once and appended to every move line.
            var speedknots = EUtil.mps2knots(EModel.speed_mps);
            
            foreach (var wp in path.m_vPoints)
            {
                EVector3D lonlat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(wp);
                // Each line reads like "GDPMOVE [X, Y, Z, knots]", with invariant culture so
                // decimals use dots.
                var spiceMove = "[" + lonlat.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + lonlat.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + lonlat.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + speedknots.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                export += locationOption + movePrefix + " " + spiceMove + "\n";
            }
            string signalString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(signalString))
            {
                // The SIGNAL line is prepended ahead of all move lines.
                export = "SIGNAL " + signalString + "\n" + export;
            }
            return export;
        }

        /// <summary>
        /// Same layout as the Spice export, but it uses DPT/ALT prefixes and an "INSTRUMENTS"
        /// header line.
        /// </summary>
        public string GetFlatfishExportString()
        {
            string movePrefix = "MOVE";
            string locationOption = "DPT";
            if (EModel.zmode == "altitude")
                locationOption = "ALT";
            string export = "";

            var speedknots = EUtil.mps2knots(EModel.speed_mps);

            foreach (var wp in path.m_vPoints)
            {
                EVector3D lonlat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(wp);
                var spiceMove = "[" + lonlat.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + lonlat.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + lonlat.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + speedknots.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                export += locationOption + movePrefix + " " + spiceMove + "\n";
            }
            string signalString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(signalString))
            {
                export = "INSTRUMENTS " + signalString + "\n" + export;
            }
            return export;
        }
    }
}
