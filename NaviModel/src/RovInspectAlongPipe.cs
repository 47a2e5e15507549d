/*
 * Builds a pipe-following mission behavior whose settings live in a typed model reached through
 * EModel. The settings panel and Serialize read and write the same model fields plus an optional
 * waypoint reference, so a field added to one normally needs adding to the other.
 * GetSpiceExportString turns those values into a one-line text command. It uses a lat/lon form
 * when a waypoint is picked and a distance form otherwise, and puts any instrument signal line
 * before the command.
 */
using System.Net.Sockets;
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
    internal class RovInspectAlongPipe : MissionBehavior, ISpiceBehavior
    {
        /// <summary>
        /// Hides the base property and casts the base model to the pipe model type. The cast holds
        /// because the constructor installs that type, so assigning a different model type would
        /// make the getter throw.
        /// </summary>
        public new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectAlongPibeModel EModel
        {
            get
            {
                return (MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectAlongPibeModel)base.EModel;
            }
            set
            {
                base.EModel = value;
            }
        }
        
        /// <summary>
        /// Holds the optional waypoint picked in the settings panel. It is serialized under
        /// "Waypoint", and whether its Target is set decides both the export form and whether the
        /// distance field is shown.
        /// </summary>
        private NMReference<Waypoint> waypointRef = new NMReference<Waypoint>();

        public RovInspectAlongPipe()
        {
            // Wraps the base model in the pipe model with every number at zero, the same values
            // Serialize falls back to when a key is missing.
            EModel = new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectAlongPibeModel(base.EModel)
            {
                speed_min = 0,
                speed_max = 0,
                distance_m = 0,
                altitude = 0
            };
        }

        
        /// <summary>
        /// The static name lets callers get the type name without an instance, and GetTypeName
        /// returns the same text so both always agree.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "InspectAlongPipeBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public Waypoint WaypointPosition
        {
            get
            {
                return waypointRef.Target;
            }
        }

        public override bool isvalid()
        {
            return true;
        }
        public override void GetHeaderActions(ActionCollection ac)
        {

            base.GetHeaderActions(ac);
            
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon") { });
            Mission.GetUploadAction(this, ac);

        }

        protected override void getLocalSettings(Handler v)
        {
            // Each control gets a getter and setter lambda over EModel, so edits go straight into
            // the model; "Sp" is bound to speed_max and "Op" to speed_min.
            v.JekDoubleSpeed("Cruising Speed (Sp)",
                () => { return EModel.speed_max; }, newValue => { EModel.speed_max = newValue; });
            v.JekDoubleSpeed("Cruising Speed (Op)",
               () => { return EModel.speed_min; }, x => { EModel.speed_min = x; });

            
            AutoFormObjectSelecter.Selectable(v, "Position", waypointRef, "Waypoint", true);

            // Feeds the selected waypoint's name, or an empty string when none is picked, into the
            // dirty check, so picking or clearing a waypoint sets v.dirty; the distance field
            // below depends on that choice.
            if (DirtyCheck.begin(this, "RovMoveAbsWaypoint")
                .add(waypointRef?.Target?.Name ?? "").isDirty())
            {
                v.dirty = true;
            }
            // The distance field is offered only without a waypoint, matching the export, which
            // uses the distance only in that case.
            if (waypointRef?.Target == null)
            {
                v.JekDoubleXY("Pd",

                    () => { return EModel.distance_m; }, x => { EModel.distance_m = x; });
            }

            
            v.Check2("Using Robot Arm", () => { return EModel.withRobotArm; }, newValue => { EModel.withRobotArm = newValue; });

            v.JekDoubleZ("Altitude", () => { return EModel.altitude; }, newValue => { EModel.altitude = newValue; });
        }

        /// <summary>
        /// These keys and defaults are the stored format, so a plan saved without "Pd", for
        /// example, loads with distance 0. The base fields are handled first, then the waypoint
        /// reference.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(waypointRef, "Waypoint");


            ser.SerializeDouble(
                () => { return EModel.speed_min; },
                newValue => { EModel.speed_min = newValue; },
                "SpeedMin", 0);
            ser.SerializeDouble(
                () => { return EModel.speed_max; },
                newValue => { EModel.speed_max = newValue; },
                "SpeedMax", 0);
            ser.SerializeDouble(
                () => { return EModel.distance_m; },
                newValue => { EModel.distance_m = newValue; },
                "Pd", 0);

            ser.SerializeBool(
                () => { return EModel.withRobotArm; },
                newValue => { EModel.withRobotArm = newValue; },
                "WithRobotArm", false);

            ser.SerializeDouble(
                () => { return EModel.altitude; },
                newValue => { EModel.altitude = newValue; },
                "Altitude", 0);
        }
        public string GetSpiceExportString()
        {
            
            // "F0" rounds to a whole number, e.g. 12.6 gives "PIPE_TRACKING 13". The invariant
            // culture keeps a dot as the decimal separator whatever the machine locale.
            string exportString = $"PIPE_TRACKING {EModel.distance_m.ToString("F0", CultureInfo.InvariantCulture)}";
            if (WaypointPosition != null)
            {
                // The centre position is in centimetres, and scaling by 0.01 gives metres (12345
                // becomes 123.45) before the model's geodesy converts east/north to lon/lat.
                var pos = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;
                var lonLat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pos);
                // Replaces the distance command outright, so no distance is sent when a waypoint
                // exists; longitude (X) comes before latitude (Y).
                exportString = $"PIPE_TRACKING_LATLON {lonLat.X.ToString(CultureInfo.InvariantCulture)}, {lonLat.Y.ToString(CultureInfo.InvariantCulture)}";
            }

            // speed_max is written first in VEL and speed_min second, both converted from metres
            // per second to knots.
            double maxs_knots = (EUtil.mps2knots(EModel.speed_max));
            double Op_knots = (EUtil.mps2knots(EModel.speed_min));
            // The arm flag is encoded as 1 for on and 2 for off, not 0 and 1.
            int withRobotArmValue = EModel.withRobotArm ? 1 : 2;
            // For example, with no waypoint, distance 12.6, arm on and altitude 3, this gives
            // "PIPE_TRACKING 13, VEL=[<max knots>, <min knots>],ARM=1,ALT=3".
            string cmdStr = $"{exportString}, VEL=[{maxs_knots.ToString(CultureInfo.InvariantCulture)}, {Op_knots.ToString(CultureInfo.InvariantCulture)}],ARM={withRobotArmValue},ALT={EModel.altitude.ToString(CultureInfo.InvariantCulture)}";

            string signalString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(signalString))
            {
                // When instruments are set, the result becomes two lines: the signal line, then
                // the command.
                cmdStr = $"SIGNAL {signalString}\n{cmdStr}";
            }
            return cmdStr;
        }

        public static string GetMenuName()
        {
            return "Inspect along pipe";
        }
    }

}
