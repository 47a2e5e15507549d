/*
 * Dive step that keeps its settings in a RovSimpleDiveModel, reached through a typed EModel that
 * casts the base model. The constructor swaps in that model with defaults. getLocalSettings and
 * Serialize then read and write its fields through getter and setter lambdas. The two exports turn
 * the same fields into outputs: a "ZDMOVE" text line, with an optional SIGNAL line before it, and
 * a SaberTooth Route/Dive XML element. GetTime reports only the hover seconds.
 */
using System;
using System.Linq;
using Alvetro.MGeodesy;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;
using Alvetro.Common.ESerializer;
using System.Xml.Linq;
using System.Globalization;
using Alvetro.Utils;
using static SelroNor.AutoControl;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using Alvetro.GDAL;
using System.Linq;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.RovMission;

namespace NaviModel
{
    /// <summary>
    /// The rov will go to a position and dive in the water
    /// </summary>
    public class  RovSimpleDive : MissionBehavior, ISpiceBehavior, IAlvetroRovBehavior, iSaberToothBehavior
    {
        /// <summary>
        /// The getter casts base.EModel, so it works only while the base model is a
        /// RovSimpleDiveModel, as the constructor sets it. Assigning another model type through the
        /// base would make this cast throw InvalidCastException.
        /// </summary>
        public new RovSimpleDiveModel EModel
        {
            get
            {
                return (RovSimpleDiveModel)base.EModel;
            }
            set
            {
                base.EModel = value;
            }
        }

        /// <summary>
        /// Dive step: goes to a position and dives to depth z_m, with optional heading and hover
        /// time.
        /// </summary>
        public RovSimpleDive(): base()
        {
            // Fields not named here, such as z_m, UseHeading and HoverTime, are not set by the
            // constructor. Speed, avoidance and sluggishness use the same defaults that Serialize
            // is given.
            EModel = new RovSimpleDiveModel(base.EModel)
            {
                //Better to use this standard initialization then input it on xml like values because it will be easy to change if that is needed
                speed_mps = 1.0,
                obstacleAvoidance = true,
                SluggishnessPercent = 50,
                minAltitude_m = 1
            };
        }

        /// <summary>
        /// Being static, the name can be read without an instance; GetTypeName returns the same
        /// string, so the two always agree.
        /// </summary>
        public new static string s_GetTypeName()
        {
            return "SimpleDiveBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// No field is checked here; the ranges in getLocalSettings are only handed to the settings
        /// controls.
        /// </summary>
        public override bool isvalid()
        {
            return true;
        }

        /// <param name="ac">The ActionCollection to add ActionItems to</param>
        public override void GetHeaderActions(ActionCollection ac)
        {
            // Buttons are added in order: base actions, then Settings, then upload.
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
        {
            // These settings are shown only when the step sits under a SaberTooth parent; Z is
            // shown for all.
            if (getParent<SaberTooth>() != null)
            {
                // Each control writes straight into EModel through its setter lambda, so edits
                // change the model immediately.
                v.Check2("Obstacle Avoidance",
                    () => { return this.EModel.obstacleAvoidance; },
                    (bool newValue) => { this.EModel.obstacleAvoidance = newValue; });

                // GetError is computed from the value at the moment the settings are gathered,
                // with the range 0 to 90.
                v.Int("Slugishness percent",
                    () => { return this.EModel.SluggishnessPercent; },
                    (int newValue) => { this.EModel.SluggishnessPercent = newValue; },
                    "%", 1, MissionPlanningUtils.GetError(EModel.SluggishnessPercent, 0, 90));

                // The 0 and 20 limits are passed together with the value stored in metres per
                // second.
                v.JekDoubleSpeed("Speed",
                    () => { return this.EModel.speed_mps; },
                    (double newValue) => { this.EModel.speed_mps = newValue; },
                    MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));

                // Min Altitude is checked against 1 to 80, so the serialized default of 0 falls
                // outside that range.
                v.JekDoubleZ("Min Altitude",
                () => { return this.EModel.minAltitude_m; },
                (double newValue) => { this.EModel.minAltitude_m = newValue; },
                MissionPlanningUtils.GetError(EModel.minAltitude_m, 1, 80));

                v.Check2("Use Heading",
                    () => { return this.EModel.UseHeading; },
                    (bool newValue) => { this.EModel.UseHeading = newValue; },
                    true,
                    true);
                    

                // Heading is asked for only when enabled; the export writes HeadingDeg only in
                // that case too.
                if (EModel.UseHeading)
                {
                    v.Double("Heading (deg)",
                        () => { return this.EModel.Heading_deg; },
                        (double newValue) => { this.EModel.Heading_deg = newValue; },
                        "deg",
                        1,
                        MissionPlanningUtils.GetError(EModel.Heading_deg, 0, 360)
                        );
                }

                v.Check2("Use Hover Time",
                    () => { return this.EModel.useHoverTime; },
                    (bool newValue) => { this.EModel.useHoverTime = newValue; },
                    true,
                    true);

                if (EModel.useHoverTime)
                {
                    // The limit 3600 * 10 is 36000, and the unit is seconds, the same unit GetTime
                    // returns.
                    v.Int("Hover Time",
                        () => { return this.EModel.HoverTime; },
                        (int newValue) => { this.EModel.HoverTime = newValue; },
                        "s",
                        1,
                        MissionPlanningUtils.GetError(EModel.HoverTime, 0, 3600 * 10) // Max 10 hours
                        );
                }
            }

            // Z is checked against 0 to 3000. It is the value written as Depth in the XML and
            // inside ZDMOVE in the text export.
            v.DoubleWithZUnit("Z",
                    () => { return this.EModel.z_m; },
                    (double newValue) => { this.EModel.z_m = newValue; },
                    1,
                    MissionPlanningUtils.GetError(EModel.z_m, 0, 3000),
                    true);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The base fields are serialized first, and the key strings form the saved format.
            // Renaming a key stops older files from filling that field, which then takes the
            // default given here.
            ser.SerializeDouble(() => { return this.EModel.z_m; },
                (double newValue) => { this.EModel.z_m = newValue; }, "z", 0.0);
            ser.SerializeDouble(() => { return this.EModel.speed_mps; },
                (double newValue) => { this.EModel.speed_mps = newValue; }, "Speed", 1.0);
            // Saved default 0 differs from the constructor default of 1, so a file without
            // "minAltitude" loads 0.
            ser.SerializeDouble(() => { return this.EModel.minAltitude_m; },
                (double newValue) => { this.EModel.minAltitude_m = newValue; }, "minAltitude", 0.0);
            ser.SerializeBool(() => { return this.EModel.obstacleAvoidance; },
                (bool newValue) => { this.EModel.obstacleAvoidance = newValue; }, "ObstacleAvoidance", true);

            // Both flags default to false when the key is absent, so HoverTime and HeadingDeg are
            // left out of the XML export.
            ser.SerializeBool(() => { return this.EModel.useHoverTime; },
                (bool newValue) => { this.EModel.useHoverTime = newValue; }, "UseHover", false);

            ser.SerializeBool(() => { return this.EModel.UseHeading; },
                (bool newValue) => { this.EModel.UseHeading = newValue; }, "UseHeading", false);

            ser.SerializeDouble(() => { return this.EModel.Heading_deg; },
                (double newValue) => { this.EModel.Heading_deg = newValue; }, "Heading", 0.0);

            ser.SerializeInt(() => { return this.EModel.HoverTime; },
                (int newValue) => { this.EModel.HoverTime = newValue; }, "HoverTime", 0);
            // Default 50 matches the constructor default.
            ser.SerializeInt(() => { return this.EModel.SluggishnessPercent; },
                (int newValue) => { this.EModel.SluggishnessPercent = newValue; }, "SluggishnessPercent", 50);
        }

        public string GetSpiceExportString()
        {
            // For example, z_m of 25 with no instrument signals gives the single line "ZDMOVE
            // [25]"; speed, heading and hover time are not part of this export.
            string export = string.Format("ZDMOVE [{0}]", EModel.z_m);
            string signalString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(signalString))
            {
                export = "SIGNAL " + signalString + "\n" + export;
            }
            return export;
        }

        public static string GetMenuName()
        {
            return "Simple Dive";
        }

        /// <summary>
        /// The XML has this layout: Route(id, type "Dive", name) holds Dive, then finished events,
        /// power-channel finished events, custom events, and finally ObstacleAvoidance and
        /// SluggishnessPercent.
        /// </summary>
        public XElement GetSaberToothExportString()
        {
            // Speed is rounded to two decimals in knots, e.g. 1 m/s becomes "1.94".
            double kn = EUtil.mps2knots(EModel.speed_mps);

            // The name attribute of Dive is empty; the step name goes on the Route element
            // instead. Depth and MinAltitude use the invariant culture, so decimals are always
            // written with a dot.
            XElement diveXml = new XElement("Dive",
                                       new XAttribute("name", ""),
                                       new XElement("Depth", EModel.z_m.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                                       new XElement("MinAltitude", EModel.minAltitude_m.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                                       new XElement("SpeedKnots", kn.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
            // Each optional element is added only when its flag is set, so the stored value is
            // left out, not written as 0.
            if (EModel.useHoverTime)
            {
                diveXml.Add(new XElement("HoverTime", EModel.HoverTime.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }

            if (EModel.UseHeading)
            {
                diveXml.Add(new XElement("HeadingDeg", EModel.Heading_deg.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }

            // Power-channel elements are added before instrument settings, so they come first
            // inside Dive.
            foreach (var el in GetInstrumentsExportStringSaberToothPowerChannels())
            {
                diveXml.Add(el);
            }

            foreach (var el in GetInstrumentsSettingsExportSaberTooth())
            {
                diveXml.Add(el);
            }

            // Power channels and instrument settings go inside the Dive element, while finished
            // events, custom events and avoidance settings are added next to it under Route.
            XElement xmlelement = new XElement("Route", new XAttribute("id", Id), new XAttribute("type", "Dive"), new XAttribute("name", EModel.Name), diveXml);

            foreach (var finishedEvent in GetInstrumentsFinishedEventsExportSaberTooth())
            {
                xmlelement.Add(finishedEvent);
            }

            foreach (var el in GetInstrumentsPowerChannelFinishedEventsExportSaberTooth())
            {
                xmlelement.Add(el);
            }

            var sabertooth_event_elements = GetSaberToothEvents();
            if (EModel.sabertoothEvents.Any())
            {
                foreach (var sabertooth_event_element in sabertooth_event_elements)
                {
                    xmlelement.Add(sabertooth_event_element);
                }
            }

            // XElement writes bool values as lowercase "true" or "false".
            xmlelement.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
            xmlelement.Add(new XElement("SluggishnessPercent", EModel.SluggishnessPercent));

            return xmlelement;
        }

        public override double GetTime()
        {
            // Only the hover time counts towards the duration; the dive itself adds 0 seconds.
            if (EModel.useHoverTime)
            {
                // For example, useHoverTime set with HoverTime 120 returns 120; with the flag off
                // it returns 0, even when HoverTime holds a value.
                return EModel.HoverTime;
            }
            return 0;
        }
    }
}
