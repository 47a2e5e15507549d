/*
 * Defines a dive/surface step that moves the vehicle to a target z, where z is read as depth or
 * altitude. It draws a yellow marker at the end of the previous behavior and exports a one-line
 * ZDMOVE command. Speed and z mode are edited in the settings dialog and saved by Serialize. The
 * behavior is always valid.
 */
using CaltaTec;
using System.Globalization;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.RovMission;

namespace NaviModel
{
    class RovDive : MissionBehavior, IAlvetroRovBehavior
    {
        public new RovDiveModel EModel
        {
            get => (RovDiveModel)base.EModel;
            set => base.EModel = value;
        }
        public RovDive()
        {
            // A new step starts in depth mode.
            EModel = new RovDiveModel(base.EModel)
            {
                zmode = "depth"
            };
        }

        public static new string s_GetTypeName()
        {
            return "DiveSurfaceBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override bool isvalid()
        {
            return true;
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            // With no previous behavior position there is nothing to anchor the marker to, so
            // nothing extra is drawn.
            var l = LastMissionBehaviourPosition();
            if (l is null)
            {
                return;
            }

            // pOrig is the same east/north point at z 0. Subtracting the camera target from each
            // vertex draws the marker relative to the view centre.
            var pOrig = new EVector3D(l.x, l.y, 0);
            var offset = Glp.Camera.TargetENZ_cm;
            eGl.PushAttributes(eGl.AttributeMask.LineBit | eGl.AttributeMask.EnableBit);
            eGl.LineWidth(getCurrentLineWidth(this, 1));
            eGl.glColor(1, 1, 0);
            eGl.BeginLines();
            eGl.glVertex(pOrig - offset);
            eGl.glVertex(l - offset);

            // Draws eight spokes around the surface point, at d*360/8 = 0, 45, … 315 degrees, each
            // running from 100 to 500 units out.
            for (int d = 0; d < 8; d++)
            {
                var v = new EVector2D(d * 360.0 / 8);

                eGl.glVertex(pOrig + v * 500 - offset);
                eGl.glVertex(pOrig + v * 100 - offset);
            }
            eGl.End();
            eGl.PopAttributes();
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem(
                "Settings",
                DataModel.programFeatures.General,
                OnSettings,
                "Armada_settings_icon"
            ));

            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(Handler v)
        {
            // Only "depth" and "altitude" can be chosen here. The loader falls back to "depth"
            // when the value is missing.
            v.Combo("Z Mode", () => EModel.zmode, (newValue) => EModel.zmode = newValue, new string[] { "depth", "altitude" });
            v.DoubleWithZUnit("Z", () => EModel.z_m, (newValue) => EModel.z_m = newValue, 1.0);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(() => EModel.zmode, (newValue) => EModel.zmode = newValue, "zmode", "depth");
            ser.SerializeDouble(() => EModel.z_m, (newValue) => EModel.z_m = newValue, "z", 0);
        }

        public string GetSpiceExportString()
        {
            // Only z_m goes into the command, not zmode, and it is written with invariant culture.
            // Instrument commands, if any, go on a SIGNAL line before the move.
            var commandString = "ZDMOVE [" + EModel.z_m.ToString(CultureInfo.InvariantCulture) + "]";
            var instrumentsCommand = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrumentsCommand))
            {
                commandString = "SIGNAL " + instrumentsCommand + "\n" + commandString;
            }

            return commandString;
        }
        
        public static new string GetMenuName()
        {
            return "Dive/Surface";
        }
    }
}
