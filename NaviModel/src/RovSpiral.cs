/*
 * Defines a spiral behavior whose model holds a z mode that decides what its two vertical values
 * mean. With "depth", _z is a target depth and MinAltitudeOrMaxDepth is a minimum altitude; with
 * any other mode, _z is an altitude and the limit is a maximum depth. The settings editor and the
 * SaberTooth export both branch on the same zmode == "depth" test, so they label the values the
 * same way. Serialize persists the model fields, and GetSaberToothExportString wraps a Spiral
 * element, instrument data and events in a Route element.
 */
using static NaviModel.DataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.RovMission;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionTypes;
using Alvetro.Utils;

namespace NaviModel
{
    public class RovSpiral : MissionBehavior, iSaberToothBehavior
    {

        /// <summary>
        /// Hides the base EModel with a cast to RovSpiralModel, so the stored model must be of that
        /// type or the getter throws. The setter writes through to base.
        /// </summary>
        new public RovSpiralModel EModel
        {
            get
            {
                return (RovSpiralModel)base.EModel;
            }
            set
            {
                base.EModel = value;

            }
        }

        public RovSpiral()
        {
            // These defaults are depth mode, 1 m, a 1 m limit, radius 10, one lap and port
            // direction. Serialize declares its own defaults for z, Radius and Laps as 0, which
            // differ from these.
            EModel = new RovSpiralModel(base.EModel)
                        {
                            zmode = "depth",
                            _z = 1,
                            MinAltitudeOrMaxDepth = 1,
                            Radius = 10,
                            Laps = 1,
                            PortDirection = true
                        };
        }

        public static string s_GetTypeName()
        {
            return "SpiralBehavior";
        }
        
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string GetMenuName()
        {
            return "Spiral";
        }
        
        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(Handler v)
        {
            // The limits 0 and 20 go to GetErrorSpeedAndSpecifyMinMaxInKnot along with the speed
            // in m/s.
            v.JekDoubleSpeed("Speed",  () => EModel.speed_mps, (double newValue) => EModel.speed_mps = newValue, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));

            // Only "depth" and "altitude" are offered, and the branch below treats anything other
            // than "depth" as altitude.
            v.Combo("Z Mode",
                () => EModel.zmode,
                (string newValue) => EModel.zmode = newValue,
                new[] { "depth", "altitude" }, true);

            // The two fields swap ranges with the mode. In depth mode, depth is checked against 0
            // to 3000 and the altitude limit against 1 to 80; in altitude mode, altitude is
            // checked against 1 to 80 and the depth limit against 0 to 3000.
            if (EModel.zmode == "depth")
            {
                v.JekDoubleZ("Depth",
                           () => EModel._z, (double newValue) => EModel._z = newValue, MissionPlanningUtils.GetError(EModel._z, 0, 3000));

                v.JekDoubleZ("Min Altitude",
                           () => EModel.MinAltitudeOrMaxDepth, (double newValue) => EModel.MinAltitudeOrMaxDepth = newValue, MissionPlanningUtils.GetError(EModel.MinAltitudeOrMaxDepth, 1, 80));
            }
            else
            {
                v.JekDoubleZ("Altitude",
                           () => EModel._z, (double newValue) => EModel._z = newValue, MissionPlanningUtils.GetError(EModel._z, 1, 80));

                v.JekDoubleZ("Max Depth",
                           () => EModel.MinAltitudeOrMaxDepth, (double newValue) => EModel.MinAltitudeOrMaxDepth = newValue, MissionPlanningUtils.GetError(EModel.MinAltitudeOrMaxDepth, 0, 3000));
            }

            // Radius is an int checked against 0 to 50. Laps is a double checked against 0 to 100,
            // so fractional laps are accepted.
            v.Int("Radius",
                        () => EModel.Radius, (int newValue) => EModel.Radius = newValue, "", 1.0, MissionPlanningUtils.GetError(EModel.Radius, 0, 50));

            v.Double("Laps",
                        () => EModel.Laps, (double newValue) => EModel.Laps = newValue, "", 1.0, MissionPlanningUtils.GetError(EModel.Laps, 0, 100));

            v.Check2("Port Direction",
                   () => EModel.PortDirection, (bool newValue) => EModel.PortDirection = newValue);
        }

        /// <summary>
        /// Base fields are handled first, then the spiral fields, each with its key and default.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(
                          () => EModel.zmode,
                          (string newValue) => EModel.zmode = newValue,
                          "zmode", "depth"
                          );

            ser.SerializeDouble(
                          () => EModel._z,
                          (double newValue) => EModel._z = newValue,
                          "z", 0
                          );

            ser.SerializeDouble(
                          () => EModel.MinAltitudeOrMaxDepth,
                          (double newValue) => EModel.MinAltitudeOrMaxDepth = newValue,
                          "MinAltitudeOrMaxDepth", 1
                          );

            ser.SerializeInt(
                          () => EModel.Radius,
                          (int newValue) => EModel.Radius = newValue,
                          "Radius", 0
                          );

            ser.SerializeDouble(
                          () => EModel.Laps,
                          (double newValue) => EModel.Laps = newValue,
                          "Laps", 0
                          );

            ser.SerializeBool(
                          () => EModel.PortDirection,
                          (bool newValue) => EModel.PortDirection = newValue,
                          "PortDirection", true
                          );

        }

        public override bool isvalid()
        {
            return true;
        }


        public XElement GetSaberToothExportString()
        {
            // The element names follow the mode. For example, zmode "altitude" with _z = 5 and a
            // limit of 200 exports <Altitude>5</Altitude> and <MaxDepth>200</MaxDepth>.
            string depthOrAltitude = EModel.zmode == "depth" ? "MinAltitude" : "MaxDepth";
            string target = EModel.zmode == "depth" ? "Depth" : "Altitude";
            double speed_knots = EUtil.mps2knots(EModel.speed_mps);

            // PortDirection goes through bool.ToString and is written as "True" or "False", unlike
            // a bool passed straight to XElement, which is written in lowercase.
            XElement SpiralAction = new XElement("Spiral",
                new XAttribute("name", ""),
                new XElement("SpeedKnots", speed_knots.ToString("F2", CultureInfo.InvariantCulture)),
                new XElement(target, EModel._z.ToString(CultureInfo.InvariantCulture)),
                new XElement(depthOrAltitude, EModel.MinAltitudeOrMaxDepth.ToString(CultureInfo.InvariantCulture)),
                new XElement("Radius", EModel.Radius.ToString(CultureInfo.InvariantCulture)),
                new XElement("Laps", EModel.Laps.ToString(CultureInfo.InvariantCulture)),
                new XElement("PortDirection", EModel.PortDirection.ToString(CultureInfo.InvariantCulture))
                );

            // XContainer.Add expands an enumerable argument, so each returned element is added to
            // Spiral individually.
            SpiralAction.Add(GetInstrumentsSettingsExportSaberTooth(null));
            SpiralAction.Add(GetInstrumentsExportStringSaberToothPowerChannels(null));

            XElement SnapshotAction = new XElement("Route", new XAttribute("id", Id), new XAttribute("type", "Spiral"), new XAttribute("name", EModel.Name),
                    SpiralAction);

            // Finished events attach to the Route wrapper, outside the Spiral element.
            SnapshotAction.Add(GetInstrumentsFinishedEventsExportSaberTooth(null));
            SnapshotAction.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());



            // Events are always built but only appended when the model's sabertoothEvents
            // collection has any entries.
            List<XElement> xEvents = GetSaberToothEvents();

            if (EModel.sabertoothEvents.Any())
                foreach (XElement xEvent in xEvents)
                {
                    SnapshotAction.Add(xEvent);
                }

            return SnapshotAction;
        }



    }

}
