/*
 * Defines an undock mission behavior whose editable model holds a range, a z value with its mode,
 * a garage heading, a retry count, a depth or altitude limit and an obstacle avoidance flag. The
 * constructor seeds defaults. getLocalSettings binds a settings form to the model with range
 * checks. Serialize stores each field under a fixed key, with fallbacks equal to the constructor
 * defaults. GetSaberToothExportString turns the model into a Route XML element. The zmode string
 * decides both the form labels and the export tag names, so _z and minDepthorAltitude change
 * meaning with it.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.RovMission;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.BusinessLogic;

namespace NaviModel
{
    public class RovUndockSabertooth : RovMission.MissionBehavior, iSaberToothBehavior
    {
        /// <summary>
        /// The getter casts the base model, so it relies on the constructor having stored a
        /// RovUndockSabertoothModel there; any other model type makes the cast throw.
        /// </summary>
        public RovUndockSabertoothModel EModel
        {
            get { return (RovUndockSabertoothModel)(base.EModel); }
            set { base.EModel = value; }
        }

        public RovUndockSabertooth()
        {
            // The new model is constructed around the existing base model and then given its
            // defaults; Serialize uses the same values (5, 0, 0, "depth", true, 10, 1.5) as
            // fallbacks.
            EModel = new RovUndockSabertoothModel(base.EModel)
            {
                range = 5,
                _z = 0,
                heading = 0,
                zmode = "depth",
                obstacleAvoidance = true,
                Retries = 10,
                minDepthorAltitude = 1.5
            };
        }
        /// <summary>
        /// The static name lets the type be identified without an instance, and GetTypeName returns
        /// the same string so both lookups agree.
        /// </summary>
        public static string s_GetTypeName() { return "UndockBehavior"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public static string GetMenuName()
        {
            return "Undock";
        }
        /// <summary>
        /// Adds a Settings action and the mission's upload action after the base header actions.
        /// </summary>
        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }
        protected override void getLocalSettings(Handler v)
        {
            // JekDoubleXY takes the value by ref, so range is copied to a local, edited, and
            // written back. GetError is given the bounds 5 and 50, and its result becomes the
            // field's error text.
            double range = EModel.range;
            v.JekDoubleXY("Range", ref range, MissionPlanningUtils.GetError(EModel.range, 5, 50));
            EModel.range = range;

            v.Combo("Z Mode", () => EModel.zmode, (newValue) => { EModel.zmode = newValue; }, new[] { "depth", "altitude" });
            // In depth mode, _z is a search depth (0 to 3000) and minDepthorAltitude is a minimum
            // altitude (1 to 80). In altitude mode the roles swap: _z is a search altitude (1 to
            // 80) and the limit is a maximum depth (0 to 3000).
            if (EModel.zmode == "depth")
            {
                v.JekDoubleZ("Search Depth", () => EModel._z, (newValue) => { EModel._z = newValue; }, MissionPlanningUtils.GetError(EModel._z, 0.0, 3000.0));
                v.JekDoubleZ("Min Altitude", () => EModel.minDepthorAltitude, (newValue) => { EModel.minDepthorAltitude = newValue; }, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 1, 80));
            }
            else
            {
                v.JekDoubleZ("Search Altitude", () => EModel._z, (newValue) => { EModel._z = newValue; }, MissionPlanningUtils.GetError(EModel._z, 1, 80));
                v.JekDoubleZ("Max Depth", () => EModel.minDepthorAltitude, (newValue) => { EModel.minDepthorAltitude = newValue; }, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 0, 3000));
            }
            v.Check2("Obstacle Avoidance", () => EModel.obstacleAvoidance, (newValue) => { EModel.obstacleAvoidance = newValue; });
            // A negative heading shows "Must be Positive" and a heading above 360 shows "Must be
            // less than 360"; both 0 and 360 pass.
            v.Int("Garage Heading",
                () => EModel.heading,
                (newValue) =>
                {
                    EModel.heading = newValue;
                }, "deg", 1, EModel.heading < 0 ? "Must be Positive" : EModel.heading > 360 ? "Must be less than 360" : null);
            v.Int("Retries", () => EModel.Retries, (newValue) => { EModel.Retries = newValue; }, "", 1, MissionPlanningUtils.GetError(EModel.Retries, 0, 50));
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The range is stored under the key "x" through a ref copy. Renaming any key here
            // changes which stored value is read back for existing saved data.
            double x = EModel.range;
            ser.SerializeDouble(ref x, "x", 5);
            EModel.range = x;

            ser.SerializeDouble(() => EModel._z, (newValue) => { EModel._z = newValue; }, "z", 0.0);
            ser.SerializeInt(()=> EModel.heading, (newValue) => { EModel.heading = newValue; }, "RelativeHeading", 0);
            ser.SerializeString(() => EModel.zmode, (newValue) => { EModel.zmode = newValue; }, "zmode", "depth");
            ser.SerializeBool(() => EModel.obstacleAvoidance, (newValue) => { EModel.obstacleAvoidance = newValue; }, "ObstacleAvoidance", true);
            ser.SerializeInt(() => EModel.Retries, (newValue) => { EModel.Retries = newValue; }, "Retries", 10);
            ser.SerializeDouble(() => EModel.minDepthorAltitude, (newValue) => { EModel.minDepthorAltitude = newValue; }, "MinDepthOrAltitude", 1.5);
        }

        /// <summary>
        /// Returns true whatever the model values are, so the range messages shown in the form do
        /// not affect validity.
        /// </summary>
        public override bool isvalid()
        {
            return true;
        }
        
        /// <summary>
        ///  Gets the XML Element of a RovUndockSabertooth in Sabertooth format
        /// </summary>
        /// <returns>XML Element</returns>
        public XElement GetSaberToothExportString()
        {
            // With zmode "depth" the export writes <Depth> and <MinAltitude>. Any other string,
            // including "altitude", writes <Altitude> and <MaxDepth>.
            string minDepthOrAltitudeTag = EModel.zmode == "depth"? "MinAltitude" : "MaxDepth";
            string zModeTag = EModel.zmode == "depth"? "Depth" : "Altitude";
            // Invariant culture keeps decimal points fixed, so 1.5 is written as "1.5" and never
            // as "1,5".
            var undockRouteSegment = new XElement("Undock",
                                        new XAttribute("name", ""),
                                        new XElement("Range", EModel.range.ToString(CultureInfo.InvariantCulture)),
                                        new XElement(zModeTag, EModel._z.ToString(CultureInfo.InvariantCulture)),
                                        new XElement(minDepthOrAltitudeTag, EModel.minDepthorAltitude.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("HeadingDeg", EModel.heading.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("Retries", EModel.Retries.ToString(CultureInfo.InvariantCulture))
                                    );
            
            // The instrument settings and power channel elements go inside the Undock element,
            // after its numeric children.
            undockRouteSegment.Add(GetInstrumentsSettingsExportSaberTooth());
            undockRouteSegment.Add(GetInstrumentsExportStringSaberToothPowerChannels());

            var route = new XElement("Route",
                new XAttribute("id", Id),
                new XAttribute("type", "Undock"),
                new XAttribute("name", EModel.Name),
                undockRouteSegment);
            // Events are appended to the route only when EModel.sabertoothEvents has at least one
            // entry.
            var saberToothEvents = GetSaberToothEvents();
            if (EModel.sabertoothEvents.Any())
                foreach (var ev in saberToothEvents) route.Add(ev);
            // XElement writes the bool through XML conversion, giving "true" or "false".
            route.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
            route.Add(GetInstrumentsFinishedEventsExportSaberTooth());
            route.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());

            return route;
        }
    }
}
