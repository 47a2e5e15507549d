/*
 * Extends the inspection base with forward and port offsets and builds its SaberTooth XML export.
 * The settings panel shows the two offsets and then the shared inspection fields. Serialize
 * handles the offsets before everything else. The export wraps an Inspection element, instrument
 * settings and power channels in a Route element, then adds finished events and any SaberTooth
 * events.
 */
using System.Net.Sockets;
using System;
using Alvetro.Common.MGeometry;
using NaviModel.ActionItems;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using System.Drawing.Design;
using System.Xml.Linq;
using NaviModel.MissionPlan.Datamodel;
using Alvetro.Utils;
using NaviModel.MissionPlan.BusinessLogic;
using Alvetro.Common.Utils;
using System.Xml.Serialization;
using System.Linq;
using NaviModel.MissionPlan.MissionTypes;
using System.Collections.Concurrent;
using Alvetro.GeneralObject;
using Alvetro.Common.Model;
using System.Globalization;
using NaviModel.MissionPlan.Behaviors;
using System.Windows;
using System.Windows.Controls;
using OpenTK;
using NaviModel.RovMission;

namespace NaviModel
{
    internal class RovLocalInspection : RovInspection
    {

        /// <summary>
        /// Casts to the local inspection model, which the constructor installs after the base
        /// constructor has installed the general inspection model.
        /// </summary>
        public new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovLocalInspectionModel EModel
        {
            get
            {
                return (MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovLocalInspectionModel)base.EModel;
            }
            set
            {
                base.EModel = value;
            }
        }

        /// <summary>
        /// The base constructor runs first and sets the shared defaults, and this model wraps that
        /// one with both offsets at zero.
        /// </summary>
        public RovLocalInspection()
        {
            EModel = new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovLocalInspectionModel(base.EModel)
            {
                forward = 0,
                port = 0
            };
        }
        /// <summary>
        /// Stays true, so Final Depth in depth mode keeps its lower bound of 0.
        /// </summary>
        public override bool IsLocalInspection
        {
            get
            {
                return true;
            }
        }

        public static string s_GetTypeName()
        {
            return "LocalInspectionBehaviorBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string GetMenuName()
        {
            return "Local Inspection";
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);


            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon") { });
            Mission.GetUploadAction(this, ac);

        }

        /// <summary>
        /// The offsets are shown even without a SaberTooth parent, whereas the base adds its fields
        /// only under one. Each offset is checked against -10000 to 10000.
        /// </summary>
        protected override void getLocalSettings(Handler v)
        {
            v.Double("Forward", () => { return EModel.forward; }, newValue => { EModel.forward = newValue; }, "", 1, MissionPlanningUtils.GetError(EModel.forward, -10000, 10000));
            v.Double("Port", () => { return EModel.port; }, newValue => { EModel.port = newValue; }, "", 1, MissionPlanningUtils.GetError(EModel.port, -10000, 10000));

            base.getLocalSettings(v);
        }

        /// <summary>
        /// Forward and port are handled before the base call, so they come ahead of even the base
        /// class's own fields.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(
                () => { return EModel.forward; },
                newValue => { EModel.forward = newValue; },
                "forward", 0);
            ser.SerializeDouble(
                () => { return EModel.port; },
                newValue => { EModel.port = newValue; },
                "port", 0);
            base.Serialize(ser);
        }
        /// <summary>
        /// Left empty because forward and port are already handled in Serialize.
        /// </summary>
        protected override void serializeExtra(ESerializer ser)
        {
        }

        public override bool isvalid()
        {
            return true;
        }
        public override XElement GetSaberToothExportString()
        {
            // Speed is converted from metres per second to knots and written with two decimals.
            double knots = EUtil.mps2knots(EModel.speed_mps);
            // The three element names follow zmode: InitialDepth, FinalDepth and MinAltitude in
            // depth mode, otherwise InitialAltitude, FinalAltitude and MaxDepth.
            string minAltitudeString = EModel.zmode == "InitialDepth" ? "InitialDepth" : "InitialAltitude";
            string finalAltitudeString = EModel.zmode == "InitialDepth" ? "FinalDepth" : "FinalAltitude";
            string maxDepthString = EModel.zmode == "InitialDepth" ? "MinAltitude" : "MaxDepth";
            // _z is written with seven decimals, so 12.5 becomes "12.5000000", and the other
            // numbers use default invariant formatting. The name attribute is always empty here,
            // and PortDirection is written from the bool as "true" or "false".
            XElement inspectionElement = new XElement("Inspection",
                             new XAttribute("type", "Local"),
                             new XAttribute("name", ""),
                             new XElement("Forward", EModel.forward.ToString(CultureInfo.InvariantCulture)),
                             new XElement("Port", EModel.port.ToString(CultureInfo.InvariantCulture)),
                             new XElement(minAltitudeString, EModel._z.ToString("F7", CultureInfo.InvariantCulture)),
                             new XElement(finalAltitudeString, EModel.finalDepthOrAltitude.ToString(CultureInfo.InvariantCulture)),
                             new XElement(maxDepthString, EModel.minAltitudeOrMaxDepth.ToString(CultureInfo.InvariantCulture)),
                             new XElement("SpeedKnots", knots.ToString("F2", CultureInfo.InvariantCulture)),
                             new XElement("DHeadingDeg", EModel.headingToCentrePointDeg.ToString(CultureInfo.InvariantCulture)),
                             new XElement("DistanceThreshold", EModel.distanceThreshold.ToString(CultureInfo.InvariantCulture)),
                             new XElement("PortDirection", EModel.portDirection),
                             new XElement("NumberOfRotations", EModel.numberOfRotations.ToString(CultureInfo.InvariantCulture)));
            // Instrument settings and power-channel elements go inside Inspection.
            inspectionElement.Add(GetInstrumentsSettingsExportSaberTooth());
            inspectionElement.Add(GetInstrumentsExportStringSaberToothPowerChannels());
            // The Route element carries the behavior Id, the fixed type "LocalInspection" and the
            // model's name, and holds Inspection plus the obstacle-avoidance flag.
            XElement routeElement = new XElement("Route",
                              new XAttribute("id", Id),
                              new XAttribute("type", "LocalInspection"),
                              new XAttribute("name", EModel.Name),
                              inspectionElement,
                              new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
            // Instrument finished events are attached to Route, not to Inspection.
            routeElement.Add(GetInstrumentsFinishedEventsExportSaberTooth());
            routeElement.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());
            var saberToothEvents = GetSaberToothEvents();
            // Events are added only when the model's sabertoothEvents list is non-empty, and the
            // elements added are those returned by GetSaberToothEvents.
            if (EModel.sabertoothEvents.Any())
            {
                foreach (var sabertoothEvent in saberToothEvents)
                {
                    routeElement.Add(sabertoothEvent);
                }
            }
            
            return routeElement;
        }


    }
}
