/*
 * Builds and maintains an ROV path that runs from a selected vessel's position and heading to a
 * selected waypoint, arriving on a final heading. getPath hashes the inputs and calls
 * calculatePath only when they change. calculatePath takes the turn-radius route from
 * getControlPoints, rerouted around exclusion zones when any exist. It simplifies that route,
 * applies a fixed depth or a terrain-relative altitude, and mirrors the points into
 * MissionWaypoint children through setPoints. OnTimer runs this check every tenth tick. Control
 * points are in centimetres and the stored path is in metres, so values are scaled by 100 in both
 * directions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using CaltaTec;
using NaviModel.ActionItems;
using NaviModel.Geofences;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.MissionItems;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;

namespace NaviModel
{
	public class RovGoToStance : RovPath, NaviModel.MissionPlan.Behaviors.iSaberToothBehavior
	{
		/// <summary>
		/// Typed view of the base model. The cast throws if base.EModel holds any other model type;
		/// the constructor installs a RovGoToStanceModel so that it does not.
		/// </summary>
		public NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGoToStanceModel EModel
		{
			get
			{
				return (NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGoToStanceModel)base.EModel;
			}
			set
			{
                base.EModel = (NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGoToStanceModel)value;
			}
		}
		/// <summary>
		/// Target waypoint: its position is where the path ends and its Gyro feeds
		/// finalHeading_deg. While it is unset, getControlPoints yields no points.
		/// </summary>
		private NaviModel.NMReference<NaviModel.Waypoint> waypointRef = new NaviModel.NMReference<NaviModel.Waypoint>();
		/// <summary>
		/// Vessel the path starts from, using its position and Gyro. While it is unset,
		/// getControlPoints also yields no points.
		/// </summary>
		private NaviModel.NMReference<NaviModel.E3DLink> vesselRef = new NaviModel.NMReference<NaviModel.E3DLink>();
		public RovGoToStance()
		{
            // Wraps whatever model the base constructor created in a RovGoToStanceModel and seeds
            // the geometry defaults, in metres.
            base.EModel = new NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGoToStanceModel(base.EModel)
            {
                minSegmentDistance_m = 1,
                turnRadius_m = 5,
                offsetFromExclusionZone_m = 2,
                horProxRadius_m = 1,
            };
		}
		public NaviModel.Waypoint WaypointPosition
		{
			get
			{
				return this.waypointRef.Target;
			}
		}
		public static string s_GetTypeName()
		{
			return "GoToStanceBehavior";
		}
		public override string GetTypeName()
		{
			return RovGoToStance.s_GetTypeName();
		}
		public override bool isvalid()
		{
			// A path needs at least two points to form a line. A missing path or one with a single
			// point is reported as invalid.
			List<EVector3D> list = ((path != null) ? path.m_vPoints : null);
			return list != null && list.Count >= 2;
		}
		public override EBoundingBox GetBoundingBox()
		{
            List<EVector3D> vPoints = this.path?.m_vPoints;
            if (vPoints == null) return null;

            var boundingbox = new EBoundingBox();
            
            boundingbox.Add(vPoints);
            // The path is stored in metres. Multiplying by 100 puts the box in the same centimetre
            // units that DrawGL uses when it scales path points.
            boundingbox.Scale(100);

            return boundingbox;
		}
		public override XElement GetSaberToothExportString()
		{
            XElement xElement = base.GetSaberToothExportString();

            // Adds three behaviour-specific elements after the base export, so the base element
            // order is kept.
            xElement.Add(new XElement("FollowTrack", EModel.followTrack));
            xElement.Add(new XElement("AvoidanceRadius", EModel.AvoidanceRadius_m));
            xElement.Add(new XElement("SluggishnessPercent", EModel.SluggishnessPercent)); 
			return xElement;
		}
		protected override void getLocalSettings(Handler v)
		{
			AutoFormObjectSelecter.Selectable<Waypoint>(v, "Position", waypointRef, "Waypoint", true);
			AutoFormObjectSelecter.Selectable<E3DLink>(v, "From", vesselRef, "Vessel", true);
            v.JekDoubleXY("Min Line Segment", () => EModel.minSegmentDistance_m, (double newValue) => { EModel.minSegmentDistance_m = (double)newValue; });
            // The error text is evaluated once, from the value current when the form is built. A
            // bad value is therefore flagged on the next rebuild, not while typing.
            v.JekDoubleXY("Turn Radius", () => EModel.turnRadius_m, (double newValue) => { EModel.turnRadius_m = (double)newValue; }, EModel.turnRadius_m <= 0 ? "Turn radius cannot be 0 or less" : null);
            v.JekDoubleXY("Offset From Exclusion Zone", () => EModel.offsetFromExclusionZone_m, (double newValue) => { EModel.offsetFromExclusionZone_m = (double)newValue; }, EModel.offsetFromExclusionZone_m <= 0 ? "offset cannot be 0 or less" : null);

            // The avoidance, track, proximity and sluggishness fields only matter under a
            // SaberTooth parent, so they are hidden elsewhere. Each passes its allowed range to
            // GetError, for example 5 to 25 for the avoidance radius.
            if (getParent<SaberTooth>() != null)
            {
                v.Check2("Obstacle Avoidance", () => EModel.obstacleAvoidance, (bool newValue) => { EModel.obstacleAvoidance = newValue; });
                v.JekDoubleXY("Avoidance radiyus", () => EModel.AvoidanceRadius_m, (double newValue) => { EModel.AvoidanceRadius_m = (double)newValue; }, MissionPlanningUtils.GetError(EModel.AvoidanceRadius_m,5,25));
                v.Check2("Follow Track", () => EModel.followTrack, (bool newValue) => { EModel.followTrack = newValue; });
                v.JekDoubleZ("Vertical Limit", () => EModel.verticalLimit_m, (double newValue) => { EModel.verticalLimit_m = (double)newValue; }, MissionPlanningUtils.GetError(EModel.verticalLimit_m,0,3000));
                v.JekDoubleZ("Vertical value", () => EModel.VerticalValue_m, (double newValue) => { EModel.VerticalValue_m = (double)newValue; }, MissionPlanningUtils.GetError(EModel.VerticalValue_m, 0, 3000));
                v.JekDoubleXY("Horizontal Prox. Radius", () => EModel.horProxRadius_m, (double newValue) => { EModel.horProxRadius_m = (double)newValue; }, MissionPlanningUtils.GetError(EModel.horProxRadius_m,0.05,99999));
                v.JekDoubleZ("Vertical Prox. Distance", () => EModel.verProxDistance_m, (double newValue) => { EModel.verProxDistance_m = (double)newValue; }, MissionPlanningUtils.GetError(EModel.verProxDistance_m, 0, 50));
                v.Int("Sluggishness Percent", () => EModel.SluggishnessPercent, (int newValue) => { EModel.SluggishnessPercent = (int)newValue; }, "", 1, MissionPlanningUtils.GetError(EModel.SluggishnessPercent, 0, 90));
            }

            v.SliderWithXYUnit("Z", () => EModel.z_m, (double newValue) => { EModel.z_m = (double)newValue; }, 0, 10, 1);

            // The speed is validated against bounds 0 and 20 through the speed-specific helper.
            v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (double newValue) => { EModel.speed_mps = (double)newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));

            v.Combo("Z Mode", () => EModel.zmode, (string newValue) => { EModel.zmode = (string)newValue; }, new string[] { "depth", "altitude" });
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeReference<Waypoint>(this.waypointRef, "Waypoint");
			ser.SerializeReference<E3DLink>(this.vesselRef, "From");

			// Each field is read or written under its key. The last argument is the fallback used
			// when loading, such as "depth" for zmode.
			ser.SerializeString(() => EModel.zmode, (string newValue) => { EModel.zmode = (string)newValue; }, "zmode", "depth");
			ser.SerializeDouble(() => EModel.z_m, (double newValue) => { EModel.z_m = (double)(double)newValue; }, "z", 0);
			ser.SerializeDouble(() => EModel.speed_mps, (double newValue) => { EModel.speed_mps = (double)(double)newValue; }, "Speed", 1);
			ser.SerializeDouble(() => EModel.finalHeading_deg, (double newValue) => { EModel.finalHeading_deg = (double)(double)newValue; }, "FinalHeading", 0);
			ser.SerializeDouble(() => EModel.turnRadius_m, (double newValue) => { EModel.turnRadius_m = (double)(double)newValue; }, "TurnRadius", 5);
			ser.SerializeDouble(() => EModel.offsetFromExclusionZone_m, (double newValue) => { EModel.offsetFromExclusionZone_m = (double)(double)newValue; }, "Offset", 3);
			
            // Saved ControlPoints are only read on load and turned into child waypoints. Nothing
            // writes that key here, so on save the children are the record.
            if (ser.IsLoading())
			{
				List<EVector3D> vPoints = new List<EVector3D>();
				ser.SerializeList(ref vPoints, "ControlPoints");
				if (vPoints.Count > 0)
				{
					for (int i = 0; i < vPoints.Count; i++)
					{
						// Each loaded point needs a parent Mission for its id;
						// getParent<Mission>() returning null would fail here.
						MissionWaypoint missionWaypoint = new MissionWaypoint(vPoints[i], getParent<Mission>().getNextid());
						missionWaypoint.EModel.Name = $"{GetMenuName()} Point  {i}";
						AddChild(missionWaypoint);
					}
				}
			}

            ser.SerializeBool(() => EModel.obstacleAvoidance, (bool newValue) => { EModel.obstacleAvoidance = (bool)newValue; }, "obstacleAvoidance", true);
            ser.SerializeBool(() => EModel.followTrack, (bool newValue) => { EModel.followTrack = (bool)newValue; }, "followTrack", true);
            ser.SerializeDouble(() => EModel.verticalLimit_m, (double newValue) => { EModel.verticalLimit_m = (double)(double)newValue; }, "verticalLimit_m", 1);
            ser.SerializeDouble(() => EModel.horProxRadius_m, (double newValue) => { EModel.horProxRadius_m = (double)(double)newValue; }, "horProxRadius_m", 1);
            ser.SerializeDouble(() => EModel.verProxDistance_m, (double newValue) => { EModel.verProxDistance_m = (double)(double)newValue; }, "verProxDistance_m", 0);
            ser.SerializeDouble(() => EModel.minSegmentDistance_m, (double newValue) => { EModel.minSegmentDistance_m = (double)(double)newValue; }, "minSegmentDistance_m", 1);
        }
		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);
			if (path != null)
			{
				if (path.m_vPoints.Count > 0)
				{
					// The last path point is scaled back to centimetres. An arrow is drawn from it
					// along finalHeading_deg, with a length chosen by the camera so it looks about
					// 50 units on screen.
					EVector3D eVector3D = path.m_vPoints.Last() * 100.0;
					EVector3D a = new EVector3D(EModel.finalHeading_deg);
					double num = Glp.Camera.LogicSize_cm(50.0, eVector3D);
					EVector3D start = eVector3D;
					EVector3D stop = eVector3D + a * num;
					Glp.DrawArrow(start, stop);
				}
				eGl.PushAttributes(eGl.AttributeMask.LineBit);
				eGl.LineWidth(base.getCurrentLineWidth(this, 1.0));
				path.DrawGL(Glp);
				eGl.PopAttributes();
				Glp.drawStartAndEndPoints(path);
			}
		}
		protected override EPolyline3D getPath()
		{
			// Two dirty checks under separate keys: the first adopts the waypoint's heading, the
			// second decides whether the path must be rebuilt.
			var DirtyList = DirtyCheck.getList(this);
			{
				Hash hash2 = default(Hash);
				hash2.add(waypointRef?.Target?.Gyro ?? 0.0);

				if (DirtyList.begin("aaaa").add(hash2.val).isDirty())
				{
					// When the waypoint's Gyro changes, it becomes the final heading. A missing
					// waypoint gives 0.0.
					EModel.finalHeading_deg = waypointRef?.Target?.Gyro ?? 0.0;
				}
			}

			{
				Hash hash = default(Hash);

				hash.add(EModel.zmode);
				hash.add(EModel.z_m);
				// Heading is rounded to two decimals, so changes below 0.01 degree do not trigger
				// a rebuild.
				hash.add(Math.Round(EModel.finalHeading_deg, 2).ToString(CultureInfo.InvariantCulture) ?? "");
				hash.add(WaypointPosition?.GUID.GetHashCode() ?? (-1));
				// Positions are cast to int centimetres, so a move from 1234.2 to 1234.7 cm keeps
				// the hash. A missing reference hashes as int.MinValue or -1, so clearing or
				// setting a reference always changes it.
				hash.add((int?)(WaypointPosition?.GetCenterPositionENZ_cm().x) ?? int.MinValue);
				hash.add((int?)(WaypointPosition?.GetCenterPositionENZ_cm().y) ?? int.MinValue);
				hash.add(vesselRef?.Target?.GUID.GetHashCode() ?? (-1));
				hash.add((int?)(vesselRef?.Target?.GetCenterPositionENZ_cm().x) ?? int.MinValue);
				hash.add((int?)(vesselRef?.Target?.GetCenterPositionENZ_cm().y) ?? int.MinValue);
				double num = vesselRef?.Target?.Gyro ?? (-1);
				num = Math.Round(num, 2);
				hash.add(num.GetHashCode());
				hash.add(EModel.minSegmentDistance_m);
				hash.add(EModel.turnRadius_m);

				// Only this block rebuilds the path. An unchanged hash returns the cached path.
				if (DirtyList.begin("kfggs").add(hash.val).isDirty())
				{
					// Writes the final heading back to the waypoint as its linked Gyro. On the
					// next call, the first check then sees a value it already holds.
					waypointRef?.Target?.SetGyroLink(new LinkedDouble(EModel.finalHeading_deg));
					path = calculatePath();
				}
			}
			return path;
		}
		private EPolyline3D calculatePath()
		{
			List<EVector3D> vPoints = null;
			// Depth mode: centimetre control points become metres, are thinned to segments of at
			// least minSegmentDistance_m, and are all placed at z_m.
			if (EModel.zmode == "depth")
			{
				vPoints = Geometry.scale(this.getControlPoints(), 1.0 / 100);
				List<int> remainingIndexes = new List<int>();
				vPoints = Geometry.ConvertTo3D(Geometry.simplifyPolylineMinDistance(Geometry.ConvertTo2D(vPoints).ToList(), EModel.minSegmentDistance_m, ref remainingIndexes), EModel.z_m).ToList();
			}
			if (EModel.zmode == "altitude")
			{
				BaseSurvey survey = GlobalSingleton.DataModel.GetSurvey();
				if (survey != null)
				{
					// With a survey, the points stay in centimetres so the minimum distance is
					// multiplied by 100. Each point gets the interpolated terrain height, and z_m
					// metres is subtracted before the points are converted to metres.
					vPoints = Geometry.scale(this.getControlPoints(), 1.0);
					List<int> remainingIndexes2 = new List<int>();
					vPoints = Geometry.ConvertTo3D(Geometry.simplifyPolylineMinDistance(Geometry.ConvertTo2D(vPoints).ToList(), EModel.minSegmentDistance_m * 100, ref remainingIndexes2), 0.0).ToList();
					survey.getdtmz_interpolated(vPoints, "Average");
					foreach (EVector3D vec in vPoints)
					{
						vec.z -= EModel.z_m * 100.0;
					}
					vPoints = Geometry.scale(vPoints, 1.0 / 100);
				}
				else
				{
					// Without a survey, altitude mode falls back to the same flat-z handling as
					// depth mode.
					vPoints = Geometry.scale(this.getControlPoints(), 1.0 / 100);
					List<int> remainingIndexes3 = new List<int>();
					vPoints = Geometry.ConvertTo3D(Geometry.simplifyPolylineMinDistance(Geometry.ConvertTo2D(vPoints).ToList(), EModel.minSegmentDistance_m, ref remainingIndexes3), EModel.z_m).ToList();
				}
			}

			// A zmode other than "depth" or "altitude" leaves vPoints null and yields an empty
			// polyline.
			if (vPoints == null)
			{
				return new EPolyline3D();
			}
			// The child MissionWaypoints are synced to the new path before the polyline is built.
			this.setPoints(vPoints);
			EPolyline3D polyline = new EPolyline3D(vPoints)
			{
				m_aAttributeArray = Geometry.calculateDal(vPoints),
				m_bDrawAttributeDirection = true
			};
			polyline.SetColor(Color.LightBlue);
			return polyline;
		}
		public override bool OnTimer(int ticks)
		{
			bool result = base.OnTimer(ticks);
			// Every tenth tick, getPath runs its hash check; it only recomputes when inputs
			// changed.
			if (ticks % 10 == 0)
			{
				path = getPath();
			}
			// The open settings panel is refreshed so values changed by getPath, such as the final
			// heading, show up.
			if (IsSelected() && SettingsVisible())
			{
				Refresh(this);
			}
			return result;
		}
		protected override List<EVector3D> UpdateControlPoints(List<EVector3D> v)
		{
			List<MissionWaypoint> children = GetChildren<MissionWaypoint>();
			// Surplus children are removed from index Count on, so every point of v keeps its
			// child for the loop below.
			if (children.Count > v.Count)
			{
				for (int i = v.Count; i < children.Count; i++)
				{
					MissionWaypoint child = children[i];
					RemoveChild(child, ESelectable.RemoveEvents.Slim);
				}
			}
			// New children are created at v[j]*100, the centimetre position, and named by index.
			if (v.Count > children.Count)
			{
				for (int j = children.Count; j < v.Count; j++)
				{
					MissionWaypoint missionWaypoint = new MissionWaypoint(v[j] * 100, getParent<Mission>().getNextid());
					missionWaypoint.EModel.Name = $"{GetMenuName()} Point  {j}";
					AddChild(missionWaypoint);
				}
			}
			children = GetChildren<MissionWaypoint>();
			GlobalSingleton.LogMessage($"points {v.Count}");
			for (int k = 0; k < children.Count; k++)
			{
				// Every child is moved to its point in centimetres. After the add and remove steps
				// above, the child count equals v.Count.
				children[k].UpdatePosition(v[k] * 100.0);
			}
			// Returns the children's actual centimetre positions, not the input list.
			return (from o in children
				select o.GetCenterPositionENZ_cm()).ToList();
		}
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			// The path is derived, not edited: external tools may not apply changes or alter the
			// point count. It only counts as a single line when isvalid holds.
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				pcp.canApplyChanges = false;
				pcp.isBoundary = false;
                pcp.isSingleLine = isvalid();
                pcp.canChangeNumberOfPoints = false;
				return true;
			}
			// Hands out the cached path only. A null path adds nothing but still reports the task
			// as handled.
			if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
                List<EVector3D> vPoints = this.path?.m_vPoints;
                if (vPoints != null)
                {
					pcp.addLine(this, vPoints, GetLabel());
				}
				return true;
			}
			return false;
		}
		public override List<EVector3D> getControlPoints()
		{
			Waypoint waypoint = waypointRef?.Target;
			E3DLink vessel = vesselRef?.Target;

			// Either end missing gives an empty list, which leaves calculatePath with no points.
			if (waypoint == null)
			{
				return new List<EVector3D>();
			}
			if (vessel == null)
			{
				return new List<EVector3D>();
			}

			EVector3D wpPos = waypoint.GetCenterPositionENZ_cm();
			// A second point is offset from the waypoint along the final heading. The pair fixes
			// the line the vehicle must end on, entering from wpHeaPos toward wpPos.
			EVector3D wpHeaPos = wpPos + new EVector3D(EModel.finalHeading_deg);
			EVector3D vesselPos = vessel.GetCenterPositionENZ_cm();
			// Likewise, the vessel's position plus its Gyro direction gives the start line.
			EVector3D vesselHeaPos = vesselPos + new EVector2D(vessel.Gyro);

			List<EVector3D> wpPath = new List<EVector3D>() { vesselPos, vesselHeaPos };
			List<EVector3D> wayPath = new List<EVector3D>() { wpHeaPos, wpPos };


			List<EVector3D> ret = new List<EVector3D>();
			// If the project has any no-go zones, the route goes around them. Turn radius and
			// offset are converted from metres to centimetres, so an offset of 2 m becomes 200.
			if (ExclusionZone.GetAllNoGoZonesInProject()?.Any() == true)
			{
				ret = ExclusionZone.ReruteLineAroundExclusionZonesAPath(wpPath, wayPath, vessel.Gyro, EModel.finalHeading_deg, EModel.turnRadius_m * 100, (int)(EModel.offsetFromExclusionZone_m * 100));
			}
			else
			{
				// With no zones, the route is the shortest turn-limited path from the vessel onto
				// the waypoint's heading line.
				ret = Vessel.GetShortestPathIntoLine(new List<EVector3D>() { wpPos, wpHeaPos }, vessel.GetCenterPositionENZ_cm().to2D(), vessel.Gyro, EModel.turnRadius_m * 100).ToList();
			}
			return ret;
		}
		internal override void setPoints(List<EVector3D> v)
		{
			List<MissionWaypoint> children = GetChildren<MissionWaypoint>();
			// Surplus children from index v.Count onward are removed, so the list never holds more
			// waypoints than points.
			if (children.Count > v.Count)
			{
				for (int i = v.Count; i < children.Count; i++)
				{
					MissionWaypoint child = children[i];
					RemoveChild(child, ESelectable.RemoveEvents.Slim);
				}
			}
			if (v.Count > children.Count)
			{
				// Growing needs a parent Mission for ids. Without one, the method returns before
				// any child is added or moved.
				if (getParent<Mission>() == null)
				{
					return;
				}
				for (int j = children.Count; j < v.Count; j++)
				{
					MissionWaypoint missionWaypoint = new MissionWaypoint(v[j], getParent<Mission>().getNextid());
					missionWaypoint.EModel.Name = $"{GetMenuName()} Point  {j}";
					AddChild(missionWaypoint);
					missionWaypoint.Initialize();
				}
			}
			children = GetChildren<MissionWaypoint>();
			for (int k = 0; k < children.Count; k++)
			{
				// v is in metres here. Each child's position is set in centimetres by multiplying
				// by 100.
				children[k].UpdatePosition(v[k] * 100.0);
			}
		}
		public static string GetMenuName()
		{
			return "Go To Stance";
		}
		public override void OnSettings(Handler v)
		{
			// Outside a Mission there is no Events tab, so only the settings form is shown.
			if (getParent<Mission>() == null)
			{
				getLocalSettings(v);
			}
			else
			{
				v.KRow("tabs", null).radio(ref this.tab, new string[]
				{
					"Settings",
					"Events"
				}, null, true, true);
				if (tab == 0)
				{
					this.getLocalSettings(v);
				}
				if (tab == 1)
				{
					this.tabEvents(v);
				}
			}
		}
		public override void GetHeaderActions(ActionCollection ac)
		{
			base.GetHeaderActions(ac);
			// Adds a Settings action that opens OnSettings, followed by the upload action that
			// Mission provides.
			ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, new Action(this.OnSettings), "Armada_settings_icon"));
			Mission.GetUploadAction(this, ac);
		}
	}
}
