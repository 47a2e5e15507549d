/*
 * Vector route behavior built on RovPath. It adds sensor and object ids, an optional focus point
 * lever arm and a sluggishness percent to the path model, and carries these through the settings
 * GUI, serialization and SaberTooth XML export.
 */
using System;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;
using static NaviModel.ENMSelectable;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using static SelroNor.AutoControl;

namespace NaviModel.RovMission
{
    public class RovVector : RovPath, iSaberToothBehavior
    {
        #region Fields

        /// <summary>
        /// Hides the base EModel with a typed view; the getter casts, so base.EModel must hold a
        /// RovVectorModel or it throws InvalidCastException.
        /// </summary>
        public new RovVectorModel EModel { get => (RovVectorModel)base.EModel; set => base.EModel = value; }

        #endregion Fields

        #region Constructors

        public RovVector() : base()
        {
            // Wraps the model the base constructor created in a RovVectorModel built from it, with
            // the three string fields starting empty.
            EModel = new RovVectorModel(base.EModel)
            {
                FocusPointLeverArm = "",
                SensorId = "",
                ObjectId = ""
            };
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The behavior uses three names: "VectorBehavior" as the serialized type name, "Vector" in
        /// the menu and "Vector" as the export type.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "VectorBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string GetMenuName()
        {
            return "Vector";
        }

        protected override string SaberToothExportType()
        {
            return "Vector";
        }

        /// <summary>
        /// The export order is the base XML, then FollowTrack, then a finished-settings event for
        /// every used instrument, then power-off events only for instruments that have a power
        /// channel, since those return null otherwise.
        /// </summary>
        public override XElement GetSaberToothExportString()
        {
            XElement xml = base.GetSaberToothExportString();
            xml.Add(new XElement("FollowTrack", EModel.followTrack));

            foreach (RovInstrument instrument in EModel.UsedInstruments)
            {
                XElement instrumentXml = instrument.GetInstrumentFinishedEventSettings();
                xml.Add(instrumentXml);
            }

            foreach (RovInstrument instrument in EModel.UsedInstruments)
            {
                XElement instrumentXml = instrument.GetInstrumentFinishedPowerChannelEvent();
                if (instrumentXml != null)
                {
                    xml.Add(instrumentXml);
                }
            }

            return xml;
        }

        public override XElement RouteSettings(XElement xml)
        {
            xml.Add(new XElement("SensorId", EModel.SensorId));
            xml.Add(new XElement("ObjectId", EModel.ObjectId));
            xml.Add(new XElement("VerticalLimit", EModel.verticalLimit_m));
            xml.Add(new XElement("SpeedKnots", EModel.speed_mps));
            xml.Add(new XElement("HorProxRadius", EModel.horProxRadius_m));
            xml.Add(new XElement("VerProxDistance", EModel.verProxDistance_m));
            // The lever arm is exported only while the option is enabled, although Serialize
            // stores its text either way, so turning the option back on restores the earlier
            // value.
            if (EModel.UseFocusPointLeverArm)
            {
                xml.Add(new XElement("FocusPointLeverArm", EModel.FocusPointLeverArm));
            }

            return xml;
        }

        ///<summary>
        /// Add Sluggishness Percent as last line in xml
        /// </summary>
        public override XElement PropertiesAfterTheOthers(XElement xml)
        {
            xml.Add(new XElement("SluggishnessPercent", EModel.SluggishnessPercent));
            return xml;
        }

        /// <summary>
        /// Edit limits: vertical limit 0–3000, speed 0–20 knots, horizontal proximity radius
        /// 0.05–99999, vertical proximity distance 0–50 and sluggishness 0–90. Each error text is
        /// computed from the current value when the editor is drawn. The lever arm field is shown
        /// only while its check box is set.
        /// </summary>
        protected override void getLocalSettings(Handler v)
        {
            v.Button("Edit Line", new Action(onEdit));
            v.Button("Import Line", new Action(onImportLine));
            v.String("Sensor Id", () => EModel.SensorId, value => EModel.SensorId = value);
            v.String("Object Id", () => EModel.ObjectId, value => EModel.ObjectId = value);
            v.Check2("Use Focus Point Lever Arm", () => EModel.UseFocusPointLeverArm, value => EModel.UseFocusPointLeverArm = value);
            if (EModel.UseFocusPointLeverArm)
            {
                v.String("Focus Point Lever Arm", () => EModel.FocusPointLeverArm,
                    value => EModel.FocusPointLeverArm = value);
            }
            v.Double("Vertical Limit", () => EModel.verticalLimit_m, value => EModel.verticalLimit_m = value, "", 1,
                MissionPlanningUtils.GetError(EModel.verticalLimit_m, min: 0, max: 3000));
            v.JekDoubleSpeed("Speed Knots", () => EModel.speed_mps, value => EModel.speed_mps = value, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, min_kt: 0, max_kt: 20));
            v.JekDoubleXY("Horizontal Proximity Radius", () => EModel.horProxRadius_m, value => EModel.horProxRadius_m = value, MissionPlanningUtils.GetError(EModel.horProxRadius_m, min: 0.05, max: 99999), true, -1);
            v.JekDoubleXY("Vertical Proximity Distance", () => EModel.verProxDistance_m, value => EModel.verProxDistance_m = value, MissionPlanningUtils.GetError(EModel.verProxDistance_m, min: 0, max: 50), true, -1);
            v.Int("Sluggishness Percent", () => EModel.SluggishnessPercent, value => EModel.SluggishnessPercent = value, MissionPlanningUtils.GetError(EModel.SluggishnessPercent, min: 0, max: 90));
        }

        public override void Serialize(ESerializer ser)
        {
            // Base path fields are handled first, then the vector-specific keys, on both save and
            // load.
            base.Serialize(ser);
            ser.SerializeString(() => EModel.SensorId, x => EModel.SensorId = x, "SensorId");
            ser.SerializeString(() => EModel.ObjectId, x => EModel.ObjectId = x, "ObjectId");
            ser.SerializeBool(() => EModel.UseFocusPointLeverArm, x => EModel.UseFocusPointLeverArm = x, "UseFocusPointLeverArm");
            ser.SerializeString(() => EModel.FocusPointLeverArm, x => EModel.FocusPointLeverArm = x, "FocusPointLeverArm");
            ser.SerializeInt(() => EModel.SluggishnessPercent, x => EModel.SluggishnessPercent = x, "SluggishnessPercent");
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            // Base header actions first, then settings, line editing, import, reverse and upload.
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

            ac.Add("Edit line", onEdit, "E");
            ac.Add("Line", onImportLine);
            ac.Add("Reverse", ReverseLine);
            Mission.GetUploadAction(this, ac);
        }

        #endregion Methods
    }
}
