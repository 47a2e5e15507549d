/*
 * Defines a mission behavior that places 4 or 8 inspection points evenly on a circle and exports
 * them as move commands. The circle centre comes from a selected waypoint in absolute mode, or
 * from the model's x, y, z values in relative mode. OnTimer watches these inputs with hashed dirty
 * checks and, when they change, rebuilds two lists: the stored point list, and a second list
 * centred on the previous behavior's end position that is shown in relative mode. The settings
 * form, serializer, drawing, time estimate and export all read the same model, so the point lists
 * reflect new settings only after OnTimer has run.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Alvetro.Utils.Extensions;


namespace NaviModel 
{
    using CaltaTec;

    class RovCardinal : MissionBehavior, ISpiceBehavior, IAlvetroRovBehavior
    {
        #region Class Members

        /// <summary>
        /// The model that represents the Data of this behavior
        /// </summary>
        public RovCardinalModel EModel { get { return (RovCardinalModel)base.EModel; } set { base.EModel = value; } }

        /// <summary>
        /// Point-count choice kept on the behavior rather than in EModel and saved under
        /// "MeasureCount". OnTimer turns four into 4 points and any other value into 8.
        /// </summary>
        private MeasureCountOptions measureCount = MeasureCountOptions.eight;

        /// <summary>
        /// Waypoint whose centre is used as the circle centre when EModel.abs is set. It is saved
        /// under "CenterWaypoint" and picked in the settings form.
        /// </summary>
        public NMReference<Waypoint> waypointRef = new NMReference<Waypoint>();

        public RovCardinal() 
        {        
            // Starts from a 1 m radius circle around the origin in depth mode at 1 m/s, clockwise,
            // with attitude control on. The point list stays empty until OnTimer fills it.
            EModel = new RovCardinalModel(this.EModel)     
            {
                abs = false,
                distance_m = 1,
                center_m = new EVector3D(0, 0, 0),
                zmode = "depth",
                x = 0,
                y = 0,
                z = 0,
                speed_mps = 1,
                useAttitudeControl = true,
                direction = Directions.Clockwise,
                cardinalPoints = new List<CardinalPoint>(),
            };
        }

        #endregion

        #region Accessors

        public new static string s_GetTypeName() { return "CardinalBehavior"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        #endregion


        #region Methods
        /// <summary>
        /// Label for the Z field: "Zc" in altitude mode, otherwise "Z".
        /// </summary>
        private string GetZName() { string z = "Z"; if (EModel.zmode == "altitude") { z = "Zc"; } return z; }

        public override void GetHeaderActions(NaviModel.ActionItems.ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new NaviModel.ActionItems.ActionItem("Settings", DataModel.programFeatures.General, new Action(OnSettings), "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        /// <summary>
        /// Builds the settings form. The fields depend on EModel.abs at the time the form is built:
        /// absolute mode offers a waypoint picker for the centre, while relative mode offers X, Y,
        /// Z and attitude control instead.
        /// </summary>
        protected override void getLocalSettings(Handler v)
        {
            string z = GetZName();

            v.JekDoubleSpeed("Speed", 
                () => {return EModel.speed_mps; }, 
                (double newValue) => { EModel.speed_mps = newValue; }
                );

            v.Check2("Absolute Position", 
                () => { return EModel.abs; }, 
                (bool newValue) => { EModel.abs = newValue; } );

            v.JekDoubleXY("Distance Offset", 
                () => { return EModel.distance_m; }, 
                (double newValue) => { EModel.distance_m = newValue; }
                );

            if (EModel.abs)
            {
                AutoFormObjectSelecter.Selectable<Waypoint>(v, $"Center", waypointRef, "Waypoint");
            }
            else
            {
                v.JekDoubleXY("X", () => { return EModel.x; }, (double newValue) => { EModel.x = newValue; } );
                v.JekDoubleXY("Y", () => { return EModel.y; } , (double newValue) => { EModel.y = newValue; });

                v.DoubleWithZUnit(z, () => { return EModel.z; }, (double newValue) => { EModel.z = newValue; });

                v.Check2("Attitude Control",
                    () => { return EModel.useAttitudeControl; }, 
                    (bool newValue) => { EModel.useAttitudeControl = newValue; } );
            }

            v.Combo("Z Mode", () => { return EModel.zmode; }, (string newValue) => { EModel.zmode = newValue; }, new string[] { "depth", "altitude" });

            // Writes to the behavior's own measureCount field, not to EModel.
            v.RadioEnum<MeasureCountOptions>("Waypoints", () => { return measureCount; }, (MeasureCountOptions newValue) => { measureCount = newValue; });
            v.RadioEnum<Directions>("Direction", () => { return EModel.direction; }, (Directions newValue) => { EModel.direction = newValue; });
        }

        /// <summary>
        /// Stores settings under fixed keys with the given defaults. x, y and z are not written;
        /// the centre vector is, and OnTimer copies x, y and z into it.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeBool(() => { return EModel.abs; }, (bool newValue) => { EModel.abs = newValue; }, "Absolute", false);
            ser.SerializeReference(waypointRef, "CenterWaypoint");
            ser.SerializeVector("Center", () => { return EModel.center_m; }, (EVector3D newValue) => { EModel.center_m = newValue; }, new EVector3D(0,0,0));
            ser.SerializeDouble(() => { return EModel.distance_m; }, (double newValue) => { EModel.distance_m = newValue; }, "offset", 1);
            ser.SerializeBool(() => { return EModel.useAttitudeControl; }, (bool newValue) => { EModel.useAttitudeControl = newValue; }, "AttitudeControl", false);
            ser.SerializeDouble(() => { return EModel.speed_mps; }, (double newValue) => { EModel.speed_mps = newValue; }, "Speed", 1);
            ser.SerializeEnum(ref measureCount, "MeasureCount", MeasureCountOptions.eight);
            ser.SerializeEnum(() => { return EModel.direction; }, (Directions newValue) => { EModel.direction = newValue; }, "Direction", Directions.Clockwise);
        }

        public override bool isvalid() 
        {
            return true;
        }

        /// <summary>
        /// Circle centre in centimetres. In absolute mode it is the target waypoint's centre. If
        /// there is no target or it gives no centre, it falls back to center_m times 100, e.g. (2,
        /// 3, 10) m becomes (200, 300, 1000) cm. In relative mode it is center_m times 100.
        /// </summary>
        public EVector3D Center_cm 
        {
            get
            {
                EVector3D center;
                if (EModel.abs)
                {
                    // Get waypoint
                    var waypoint = waypointRef.Target;
                    center = waypoint?.GetCenterPositionENZ_cm();
                    if (center is null)
                        return EModel.center_m * 100;
                }
                else
                {
                    center = (EModel.center_m * 100);
                }

                return center;
            }
        }

        /// <summary>
        /// Places measureCount points evenly on a circle of radius distance_cm around center_cm,
        /// starting on +x and turning toward +y, each at the centre's z. The heading is 270 minus
        /// the angle up to 270 and the angle itself above that: 4 points give 270, 180, 90, 0, and
        /// 8 give 270, 225, ..., 0, 315. Anticlockwise turns each non-zero heading h into -(360 -
        /// h), so 270 becomes -90. Positions are returned in metres.
        /// </summary>
        private static List<CardinalPoint> GetCardinalPoints(EVector3D center_cm, double distance_cm, double heading_rad, int measureCount, Directions direction)
        {
            var list = new List<CardinalPoint>();

            //Center in EN coordinates
            var c = center_cm;

            // Integer division: 4 points give 90 degree steps, 8 give 45.
            int step = 360 / measureCount;
            for (double i = 0; i < 360; i = i + step)
            {
                var headingDif = Math.Abs(i <= 270 ? 270 - i : i) % 360;
                if (direction == Directions.AntiClockwise && headingDif != 0)
                    headingDif = (360 - headingDif) * -1;

                var point = GetPoint(distance_cm, c, i);

                list.Add(new CardinalPoint()
                {
                    position_m = point * 0.01,
                    heading_deg = headingDif,
                });
            }

            return list;
        }

        /// <summary>
        /// Point at angle i degrees from +x toward +y, distance_cm away from c, at c's height.
        /// </summary>
        private static EVector3D GetPoint(double distance_cm, EVector3D c, double i)
        {
            double x = c.x + Math.Cos(i * System.Math.PI / 180) * distance_cm;
            double y = c.y + Math.Sin(i * System.Math.PI / 180) * distance_cm;
            double z = c.Z;
            return new EVector3D(x, y, z);
        }

        /// <summary>
        /// Emits one move line per point in EModel.cardinalPoints. The command is GDP or GAT in
        /// absolute mode and DP or AT in relative mode (the A forms for altitude), then MOVE, then
        /// _I when attitude control is on, e.g. GDPMOVE_I. Each line is "cmd [lon, lat, z, heading,
        /// speed]". Positions are converted from EN metres by the data model's geodesy, and speed
        /// by mps2knots.
        /// </summary>
        public string GetSpiceExportString() 
        {
            string move = "MOVE";
            string control = "";

            string toEvalString = "";
            if (EModel.useAttitudeControl)
                control = "_I";

            if (EModel.abs)
            {
                toEvalString = "GDP";

                if (EModel.zmode == "altitude")
                    toEvalString = "GAT";
            }
            else
            {
                toEvalString = "DP";

                if(EModel.zmode == "altitude")
                    toEvalString = "AT";
            }


            string cmd = toEvalString + move + control;
            double speed = EUtil.mps2knots(EModel.speed_mps);

            var str = "";
            foreach (var point in EModel.cardinalPoints)
            {
                // speedOpt carries the point's heading, which is placed between z and speed.
                string speedOpt = string.Format(", {0}", point.heading_deg);
                EVector3D lonLatZ = point.position_m;
                EVector3D lonLat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(lonLatZ);
                string exportPointData = "[" +
                    lonLat.x.ToString(CultureInfo.InvariantCulture) + ", " +
                    lonLat.y.ToString(CultureInfo.InvariantCulture) + ", " +
                    lonLat.z.ToString(CultureInfo.InvariantCulture) +
                    speedOpt.ToString(CultureInfo.InvariantCulture) + ", " +
                    speed.ToString(CultureInfo.InvariantCulture) + "]";

                str = str + cmd + " " + exportPointData + "\n";
            }

            var instruments = GetInstrumentsExportString();
            // When instruments are set, a SIGNAL line goes before all move lines.
            if (!string.IsNullOrEmpty(instruments))
            {
                str = "SIGNAL " + instruments + "\n" + str;
            }

            return str;
        }

        /// <summary>
        /// Returns the name of this behavior as it will be presented to the user on the navi GUI
        /// </summary>
        public static string GetMenuName() { return "Cardinal Inspection"; }

        #endregion

        #region ConvienienceMembers

        /// <summary>
        /// Labels shown in the "Waypoints" radio group.
        /// </summary>
        public enum MeasureCountOptions
        {
            [FriendlyName("4")]
            four,
            [FriendlyName("8")]
            eight,
        }

        /// <summary>
        /// Runs on each tick. Check AA copies x, y, z into center_m when their hash changes. Check
        /// BB hashes every input of the layout (centre, distance, mode, count, direction and the
        /// previous behavior's end position). Only when that hash changes does it rebuild both
        /// point lists and refresh the view.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool doSuper = base.OnTimer(ticks);

            var hash = new Hash();
            hash.add((double)EModel.x);
            hash.add((double)EModel.y);
            hash.add((double)EModel.z);

            var dl = DirtyCheck.getList(this);
            if (dl.begin("AA").add(hash.val).isDirty())
            {
                EModel.center_m.x = EModel.x;
                EModel.center_m.y = EModel.y;
                EModel.center_m.z = EModel.z;
            }

            hash = new Hash();
            hash.add(Center_cm.GetHashCode());
            hash.add(EModel.distance_m);
            hash.add(EModel.abs);
            hash.add(measureCount == MeasureCountOptions.eight);
            hash.add(EModel.direction == Directions.Clockwise);
            hash.add(LastMissionBehaviourPosition().GetHashCode());
            if (dl.begin("BB").add(hash.val).isDirty())
            {
                // Point plugin view
                EModel.cardinalPoints = GetCardinalPoints(this.Center_cm, EModel.distance_m * 100, 0, (int)measureCount == (int)MeasureCountOptions.four ? 4 : 8,  EModel.direction);
                // Same layout centred on the previous behavior's end position, converted to
                // centimetres. In relative mode GetPoints_m returns this list instead of the
                // stored one.
                this.cardinalPointsRelativeForViewing = GetCardinalPoints(LastMissionBehaviourPosition() * 100, EModel.distance_m * 100, 0, (int)measureCount == (int)MeasureCountOptions.four ? 4 : 8, EModel.direction);

                Refresh(this);
            }

            return doSuper;
        }

        /// <summary>
        /// Only in absolute mode: draws a light-blue line from each cardinal point, converted to
        /// cm, to the selected waypoint's centre.
        /// </summary>
        public override void DrawGL(CaltaTec.GLParameters glp)
        {
            base.DrawGL(glp);

            if (!EModel.abs)
                return;

            // Point plugin view
            for (int i = 0; i < EModel.cardinalPoints.Count; i++)
            {
                var from = EModel.cardinalPoints[i].position_m * 100;
                var center = this.waypointRef?.Target?.GetCenterPositionENZ_cm();
                glp.DrawLine(from, center, System.Drawing.Color.LightBlue, 1);
            }
        }

        /// <summary>
        /// Points around the previous behavior's end position; null until OnTimer first rebuilds
        /// the layout.
        /// </summary>
        public List<CardinalPoint> cardinalPointsRelativeForViewing { get; set; }


        /// <summary>
        /// Absolute mode returns the stored points. Relative mode returns the viewing list, or an
        /// empty list if it has not been built yet.
        /// </summary>
        public override List<EVector3D> GetPoints_m()
        {
            if (EModel.abs)
                return EModel.cardinalPoints.Select(o=>o.position_m).ToList();

            if(cardinalPointsRelativeForViewing != null)
                return cardinalPointsRelativeForViewing.Select(o => o.position_m).ToList();

            return new List<EVector3D>();
        }

        /// <summary>
        /// Duration estimate: the length of the path through GetPoints_m divided by speed_mps, e.g.
        /// 4 m of path at 1 m/s gives 4.
        /// </summary>
        public override double GetTime()
        {
            return Geometry.calculateLength(this.GetPoints_m(), false) / EModel.speed_mps + 0;
        }


        private bool GetAbsolute() { return EModel.abs; }
        private void SetAbsolute(bool newValue) { EModel.abs = newValue; }
        private EVector3D GetCenter() { return EModel.center_m; }
        private void SetCenter(EVector3D newValue) { EModel.center_m = newValue; }
        private double GetDistance() { return EModel.distance_m; }
        private void SetDistance(double newValue) { EModel.distance_m = newValue; }
        private bool GetUseAttitudeControl() { return EModel.useAttitudeControl; }
        private void SetUseAttitudeControl(bool newValue) { EModel.useAttitudeControl = newValue; }
        private double GetSpeed() { return EModel.speed_mps; }
        private void SetSpeed(double newValue) { EModel.speed_mps = newValue; }
        private Directions GetDirection() { return EModel.direction; }
        private void SetDirection(Directions newValue) { EModel.direction = newValue; }
        #endregion
    }
}
