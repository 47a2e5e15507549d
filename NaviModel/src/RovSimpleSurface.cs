/*
 * Defines a mission behavior that brings the vehicle to the surface and keeps its parameters in a
 * RovSimpleSurfaceModel, which the constructor creates with defaults. getLocalSettings builds the
 * settings editor. When the behavior sits under a SaberTooth parent, the editor shows speed,
 * heading, hover time, sluggishness and obstacle avoidance; otherwise it shows only a Z value.
 * Serialize reads and writes the same model fields under fixed keys, each with a default.
 * GetSpiceExportString turns the model into a text command, and GetSaberToothExportString turns it
 * into a Route XML element that also carries instrument settings, power channels, finished events
 * and user events.
 */
using static NaviModel.DataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.RovMission;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionTypes;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Moves rov. to the surface
    /// </summary>
    /// 

    class RovSimpleSurface : MissionBehavior, ISpiceBehavior, IAlvetroRovBehavior, iSaberToothBehavior
    {
        /// <summary>
        /// Hides the base EModel and casts base.EModel to RovSimpleSurfaceModel, so anything stored
        /// there must be of that type or the getter throws InvalidCastException. The setter writes
        /// through to base, so both views share one object.
        /// </summary>
        new public RovSimpleSurfaceModel EModel
        {
            get
            {
                return (RovSimpleSurfaceModel)base.EModel;
            }
            set
            {
                base.EModel = value;

            }
        }

        public RovSimpleSurface()
        {
            // The model is built from the current base.EModel and then given defaults of 1 m/s
            // speed, obstacle avoidance on and 50% sluggishness. These match the defaults
            // Serialize declares for Speed, ObstacleAvoidance and SluggishnessPercent.
            EModel = new RovSimpleSurfaceModel(base.EModel)
            {
                speed_mps = 1,
                obstacleAvoidance = true,
                SluggishnessPercent = 50
            };

        }


        /// <summary>
        /// Static so the type name can be read without an instance; GetTypeName returns the same
        /// string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "SimpleSurfaceBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override bool isvalid()
        {
            return true;
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            // Adds a Settings entry that opens OnSettings, then lets Mission add its upload action
            // for this behavior.
            ac.Add(new ActionItem("Settings", programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(Handler v)
        {

            // Only a SaberTooth parent gets the full set of fields; every other parent falls
            // through to the single Z field below.
            if (getParent<SaberTooth>() != null)
            {
                v.Check2("Obstacle Avoidance",
                       () => EModel.obstacleAvoidance,
                       (bool newValue) => EModel.obstacleAvoidance = newValue);

                // Sluggishness is checked against 0 to 90 by MissionPlanningUtils.GetError, and
                // the result is passed to the editor as the field's error.
                v.Int("Sluggishness Percent", () => EModel.SluggishnessPercent, (int newValue) => EModel.SluggishnessPercent = newValue, "%", // units
                 1.0,
                 MissionPlanningUtils.GetError(EModel.SluggishnessPercent, 0, 90)
                );

                // The limits 0 and 20 go to GetErrorSpeedAndSpecifyMinMaxInKnot along with the
                // current speed in m/s.
                v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (double newValue) => EModel.speed_mps = newValue, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
                v.Check2("Use Heading",
                       () => EModel.UseHeading,
                       (bool newValue) => EModel.UseHeading = newValue, true, true);

                // The heading field exists only if UseHeading is true when the editor is built;
                // its value is checked against 0 to 360.
                if (EModel.UseHeading)
                    v.Double("Heading (deg)", () => EModel.Heading_deg, (double newValue) => EModel.Heading_deg = newValue, "deg", 1, MissionPlanningUtils.GetError(EModel.Heading_deg, 0, 360));
                v.Check2("Use Hover Time",
                       () => EModel.useHoverTime,
                       (bool newValue) => EModel.useHoverTime = newValue, true, true);

                // Hover time is in seconds and checked against 0 to 36000, which is ten hours.
                if (EModel.useHoverTime)
                    v.Int("Hover Time", () => EModel.HoverTime, (int newValue) => EModel.HoverTime = newValue, "s", 1.0
                        , MissionPlanningUtils.GetError(EModel.HoverTime, 0, 36000));
                // Returning here keeps the Z field out of the SaberTooth editor.
                return;
            }

            // Negative Z shows "Must be a positive value"; zero passes, since only z_m < 0 is
            // flagged.
            v.DoubleWithZUnit("Z", () => EModel.z_m, (double newValue) => EModel.z_m = newValue,
                            1.0
                            , EModel.z_m < 0 ? "Must be a positive value" : null);
        }

        /// <summary>
        /// Base fields are handled first. Each later call pairs a getter and setter on the model
        /// with a key and a default; note that UseHover, UseHeading, Heading and HoverTime default
        /// to off or zero.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeDouble(
                          () => EModel.z_m,
                          (double newValue) => EModel.z_m = newValue,
                          "z", 0
                          );

            ser.SerializeDouble(
                          () => EModel.speed_mps,
                          (double newValue) => EModel.speed_mps = newValue,
                          "Speed", 1
                          );

            ser.SerializeBool(
              () => EModel.obstacleAvoidance,
              (bool newValue) => EModel.obstacleAvoidance = newValue,
              "ObstacleAvoidance", true
              );

            ser.SerializeBool(
              () => EModel.useHoverTime,
              (bool newValue) => EModel.useHoverTime = newValue,
              "UseHover", false
              );

            ser.SerializeBool(
              () => EModel.UseHeading,
              (bool newValue) => EModel.UseHeading = newValue,
              "UseHeading", false
              );

            ser.SerializeDouble(
                         () => EModel.Heading_deg,
                         (double newValue) => EModel.Heading_deg = newValue,
                         "Heading", 0
                         );

            ser.SerializeInt(
                         () => EModel.HoverTime,
                         (int newValue) => EModel.HoverTime = newValue,
                         "HoverTime", 0
                         );

            ser.SerializeInt(
                         () => EModel.SluggishnessPercent,
                         (int newValue) => EModel.SluggishnessPercent = newValue,
                         "SluggishnessPercent", 50
                         );


        }
        /// <summary>
        /// For example, z_m = 12.5 gives "ZDMOVE [12.5]", using the invariant culture so the
        /// decimal point is a dot. If the instruments string is non-empty, a "SIGNAL …" line is put
        /// before it, separated by a newline.
        /// </summary>
        public string GetSpiceExportString()
        {
            string s = "ZDMOVE [" + EModel.z_m.ToString(CultureInfo.InvariantCulture) + "]";
            string s4 = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(s4)) s = "SIGNAL " + s4 + "\n" + s;

            return s;
        }


        public static string GetMenuName()
        {
            return "Simple Surface";
        }

        /// <summary>
        /// Speed is stored in m/s and exported in knots with two decimals. For example, 1 m/s
        /// converts to about 1.9438 knots and is written as "1.94".
        /// </summary>
        public XElement GetSaberToothExportString()
        {
            double speed_knots = EUtil.mps2knots(EModel.speed_mps);

            XElement xMove = new XElement("Surface",
            new XAttribute("name", ""), new XElement("SpeedKnots", speed_knots.ToString("F2", CultureInfo.InvariantCulture)));
            // HoverTime and HeadingDeg are written only when their flags are set, even though
            // Serialize keeps the values either way. Heading is written with seven decimals.
            if (EModel.useHoverTime) xMove.Add(new XElement("HoverTime", EModel.HoverTime.ToString(CultureInfo.InvariantCulture)));

            if (EModel.UseHeading)
                xMove.Add(new XElement("HeadingDeg", EModel.Heading_deg.ToString("F7", CultureInfo.InvariantCulture)));

            // Power-channel and instrument-settings elements go inside the Surface element. Both
            // helpers are called with null.
            foreach (XElement x in GetInstrumentsExportStringSaberToothPowerChannels(null))
                xMove.Add(x);

            foreach (XElement x in GetInstrumentsSettingsExportSaberTooth(null))
                xMove.Add(x);

            // The Route wrapper carries the behavior Id, type "Surface" and the model name.
            // ObstacleAvoidance sits beside Surface rather than inside it, and a bool given to
            // XElement is written as "true" or "false".
            XElement SnapshotAction = new XElement("Route", new XAttribute("id", Id), new XAttribute("type", "Surface"), new XAttribute("name", EModel.Name),
                    xMove,
                    new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));


            // Finished events are appended to Route after ObstacleAvoidance, not inside Surface.
            foreach (XElement x in GetInstrumentsFinishedEventsExportSaberTooth(null))
                SnapshotAction.Add(x);

            foreach (XElement x in GetInstrumentsPowerChannelFinishedEventsExportSaberTooth())
                SnapshotAction.Add(x);

            // The events list is always built but only added when the model's sabertoothEvents
            // collection is non-empty.
            List<XElement> xEvents = GetSaberToothEvents();

            if (EModel.sabertoothEvents.Any())
                foreach (XElement xEvent in xEvents)
                {
                    SnapshotAction.Add(xEvent);
                }

            // SluggishnessPercent is added last, so it follows any events in the Route element.
            SnapshotAction.Add(new XElement("SluggishnessPercent", EModel.SluggishnessPercent));

            return SnapshotAction;
        }

    }
    
}
