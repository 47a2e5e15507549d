/*
 * Models a timed wait step in an ROV mission. A whole-minute duration in EModel.time is edited
 * through the settings handler, saved by Serialize and turned into each export format. Settings
 * and serialization both use the "Minutes" key, so the value round-trips. The units differ by
 * output: Spice text, GetTime and the map label use seconds (minutes × 60), while the SaberTooth
 * Sleep element carries the raw minute count.
 */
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
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.RovMission;

namespace NaviModel
{
    abstract class RovRelaxReclineAndLinger : MissionBehavior, IAlvetroRovBehavior, IMobulaBehavior
    {
        /// <summary>
        /// Views the base model as the wait-specific model; the cast holds because the constructor
        /// replaces base.EModel with a RovRelaxReclineAndLingerModel.
        /// </summary>
        public new RovRelaxReclineAndLingerModel EModel
        {
            get
            {
                return (RovRelaxReclineAndLingerModel)base.EModel;
            }
            set
            {
                base.EModel = value;
            }
        }
        public RovRelaxReclineAndLinger() : base()
        {
            // Wraps the model that base() created and starts with a one-minute wait.
            EModel = new RovRelaxReclineAndLingerModel(base.EModel)
            {
                time = 1
            };
        }

        /// <summary>
        /// Always reports valid; the minute count is not checked here.
        /// </summary>
        public override bool isvalid()
        {
            return true;
        }

        /// <param name="ac">The ActionCollection to add ActionItems to</param>
        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
        {
            // Binds the "Minutes" field to EModel.time in both directions, with "min" shown as its
            // unit.
            v.Int("Minutes",
                () => { return this.EModel.time; },
                (int newValue) => { this.EModel.time = newValue; },
                "min", 1);

            // Name is rebuilt from the current minute count each time settings are gathered; for
            // example, 5 gives "Rov Wait 5 min".
            EModel.Name = string.Format("Rov Wait {0} min", this.EModel.time);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Base fields are written first, then the minute count under the same "Minutes" key
            // the settings use.
            ser.SerializeInt(() => { return this.EModel.time; },
                (int x) => { this.EModel.time = x; }, "Minutes", 1);
        }

        public string GetSpiceExportString()
        {
            // DELAY takes seconds; for example, 3 minutes gives "DELAY 180".
            string export = string.Format("DELAY {0}", EModel.time * 60);
            string signalString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(signalString))
            {
                // Any SIGNAL line is placed on its own line ahead of the DELAY line.
                export = "SIGNAL " + signalString + "\n" + export;
            }
            return export;
        }

        public static string GetMenuName()
        {
            return "RelaxReclineAndLinger";
        }
        public System.Xml.Linq.XElement GetSaberToothExportString()
        {
            // Time is written in minutes with invariant culture, unlike the Spice export, which
            // uses seconds.
            XElement sleepXml = new XElement("Sleep",
                                       new XAttribute("name", ""),
                                       new XElement("Time", EModel.time.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            sleepXml.Add(GetInstrumentsSettingsExportSaberTooth());
            sleepXml.Add(GetInstrumentsExportStringSaberToothPowerChannels());
            /* Export lines */
            XElement xmlelement = new XElement("Route", new XAttribute("id", Id), new XAttribute("type", "Sleep"), new XAttribute("name", EModel.Name), sleepXml);

            // Events are fetched every time but appended only when the model lists at least one
            // SaberTooth event.
            var sabertooth_event_elements = GetSaberToothEvents();
            if (EModel.sabertoothEvents.Any())
            {
                foreach (var sabertooth_event_element in sabertooth_event_elements)
                {
                    xmlelement.Add(sabertooth_event_element);
                }
            }

            // Instrument finished events and power-channel finished events follow the route's own
            // events.
            xmlelement.Add(GetInstrumentsFinishedEventsExportSaberTooth());
            xmlelement.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());
            return xmlelement;
        }

        /// <summary>
        /// Duration in seconds; for example, 2 minutes gives 120.
        /// </summary>
        public override double GetTime()
        {
            return EModel.time * 60;
        }

        protected override string GetMapViewString()
        {
            return string.Format("Wait {0}s", EModel.time * 60) + "\nStart";
        }
    }
}
