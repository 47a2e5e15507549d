/*
 * Defines an inspection step of type Pipe, Structure or Riser that exports one Flatfish command.
 * Its options live in private fields beside EModel and appear both in the dynamic grid and in the
 * settings handler. The settings show only the fields that suit the chosen type. When the type
 * changes, the settings pass renames the model after the type and refreshes it. The export uses a
 * chosen waypoint's position in place of the distance when one is set.
 */
using System;
using System.Globalization;
using static NaviModel.DataModel;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using CaltaTec;
using Alvetro.Utils;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.RovMission;

namespace NaviModel
{
    class RovInspectBehavior : MissionBehavior, IFlatFishBehavior
    {
        private double distance_m;
        private bool cp;
        private double altitude;
        private bool priorityLayer;
        /// <summary>
        /// The inspect type is serialized with the other fields; a new step starts as Pipe.
        /// </summary>
        private InspectType inspectType;

        public static string s_GetTypeName()
        {
            return "Inspect2";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Null when no waypoint is selected; the grid, the settings and the export all branch on
        /// that.
        /// </summary>
        public Waypoint WaypointPosition { get => waypointRef.Target; }

        public override bool isvalid() => true;

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            
            dgc.addCategory("Behavior");

            dgc.addDoubleWithSpeedUnit("Cruising Speed (Op)", EModel, "speed_mps", "");
            dgc.addReference("Position", waypointRef, "");
            // Here Pd is offered whenever no waypoint is set, whatever the type.
            if (WaypointPosition == null)
            {
                dgc.addDoubleWithXYUnit("Pd", "distance_m", 1, "");
            }
            dgc.addBool("CP", "cp", "");
            dgc.addBool("Priority Layer", "priorityLayer", "");
            dgc.addDoubleWithZUnit("Altitude", "altitude", 1, "");
        }
        private NMReference<Waypoint> waypointRef = new NMReference<Waypoint>();
        public override void GetHeaderActions(NaviModel.ActionItems.ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new NaviModel.ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }



        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
        {

            v.RadioEnum("Inspect Type", ref inspectType);

            v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (newValue) => EModel.speed_mps = newValue);

            if (inspectType == InspectType.Riser || inspectType == InspectType.Structure)
            {
                v.Selectable("Position", waypointRef, "Waypoint", true);
            }


            // The waypoint name is hashed, so choosing another waypoint marks the settings dirty
            // and Pd can appear or disappear.
            Hash hash = default(Hash);
            hash.add(waypointRef?.Target?.Name ?? "");

            DirtyCheck.DirtyList dl = DirtyCheck.getList(this);

            if (dl.begin("RovMoveAbsWaypoint").add(hash.val).isDirty())
            {
                v.dirty = true;
            }
            // Keyed on the type's hash: a change renames EModel to the type name, such as "Riser",
            // and refreshes the step.
            if (dl.begin("bb").add(inspectType.GetHashCode()).isDirty())
            {
                EModel.Name = inspectType.ToString();
                Refresh(this);
            }

            if (waypointRef?.Target == null && inspectType == InspectType.Pipe)
            {
                v.JekDoubleXY("Pd", ref distance_m);
            }
            v.Check2("CP", ref cp);
            if (inspectType == InspectType.Structure)
            {
                v.Check2("Priority Layer", ref priorityLayer);
            }
            v.JekDoubleZ("Altitude", ref altitude);
        }


        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(waypointRef, "Waypoint");
            ser.SerializeDouble(ref distance_m, "Pd");
            ser.SerializeDouble(ref altitude, "Altitude");
            ser.SerializeBool(ref priorityLayer, "PriorityLayer");
            ser.SerializeBool(ref cp, "CP");
            ser.SerializeEnum(ref inspectType, "InspectType");
        }

        public string GetFlatfishExportString()
        {
            // Without a waypoint the distance is rounded to a whole number, so Pipe with 12.6
            // gives "INSPECT_Pipe 13".
            string mode = $"INSPECT_{inspectType} {distance_m:F0}";
            
            if (WaypointPosition is { })
            {
                // The waypoint centre is in centimetres, so 0.01 turns it into metres before the
                // geodesy converts east and north to degrees. The command then carries X, Y and
                // the waypoint name, and the distance is dropped.
                EVector3D posENZ = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;
                var geodesy = GlobalSingleton.DataModel.GetGeodesy();
                EVector3D pos_dd = geodesy.EN2LonLat_deg(posENZ);
                mode = $"INSPECT_{inspectType} {pos_dd.X.ToString(CultureInfo.InvariantCulture)}, {pos_dd.Y.ToString(CultureInfo.InvariantCulture)} {WaypointPosition.Name.ToString(CultureInfo.InvariantCulture)}";
            }

            // Speed is exported in knots and the flags as 0 or 1, giving for example "INSPECT_Pipe
            // 13, VEL=[v],CP=1,PL=0,ALT=2".
            var velocity = EUtil.mps2knots(EModel.speed_mps);
            int iCP = cp ? 1 : 0;
            int iPriorityLayer = priorityLayer ? 1 : 0;

            var exp = $"{mode}, VEL=[" + velocity.ToString(CultureInfo.InvariantCulture)
            + "],CP=" + iCP.ToString(CultureInfo.InvariantCulture)
            + ",PL=" + iPriorityLayer.ToString(CultureInfo.InvariantCulture)
            + ",ALT=" + altitude.ToString(CultureInfo.InvariantCulture);
            var instruments = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instruments))
            {
                exp = $"INSTRUMENTS {instruments}\n" + exp;
            }
            return exp;
        }

        public static string GetMenuName()
        {
            return "Inspect";
        }

        /// <summary>
        /// Member names appear in EModel.Name and in the export after "INSPECT_", so renaming one
        /// changes both.
        /// </summary>
        enum InspectType
        {
            Pipe, Structure, Riser
        }
    }
}
