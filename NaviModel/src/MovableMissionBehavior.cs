/*
 * Base for mission steps that sit at a single point, kept as a local metre position and, when set,
 * as a referenced Waypoint that takes precedence for position, bounds and mouse hit tests. Setting
 * the position through Position_m keeps the _x/_y/_z mirror fields in step and moves the waypoint.
 * The mirrors are what is serialized and edited in the settings form. The form re-reads the
 * waypoint's coordinates whenever a hash of its name and position changes, then writes user edits
 * back to it. Travel time is the straight-line distance from the previous step divided by the
 * model speed.
 */
using System;
using System.Collections.Generic;
using static SelroNor.AutoControl;
using SelroNor;
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.NaviPacStaticObjects;
using Alvetro.Common.MGeometry;
using static NaviModel.AutoFormObjectSelecter;
using CaltaTec;
using Alvetro.Common.Utils;

using NaviModel.ActionItems;
using System.Linq;

namespace NaviModel
{
	public abstract class MovableMissionBehavior : RovMission.MissionBehavior, INavigatableStaticObject
	{
		/// <summary>
		/// Optional reference: the step can exist without a waypoint, and then the local position
		/// is used instead.
		/// </summary>
		protected NMReference<Waypoint> waypointRef = new NMReference<Waypoint>()
		{
			RequiredInTree = false
		};
		protected EVector3D _position_m = new EVector3D();
		/// <summary>
		/// Mirrors of _position_m in metres; these are the values serialized and bound to the
		/// settings fields.
		/// </summary>
		private double _x, _y, _z;
		protected virtual bool ShowRadius => false;

        /// <summary>
        /// Centimetre view of the position; setting (500, 200, 300) stores (5, 2, 3) m through
        /// Position_m.
        /// </summary>
        protected EVector3D _position_cm
		{
			get => _position_m * 100;
			set => Position_m = value * 1e-2;
		}

		private EVector3D Position_m
		{
			get => _position_m;
			set
			{
				_position_m = value;
				_x = value.x;
				_y = value.y;
				_z = value.z;
				// Waypoint positions are in centimetres, hence the factor of 100.
				waypointRef.Target?.SetPositionEND_cm(value * 100);
			}
		}

		/// <summary>
		/// These change only the local position and its mirrors, not the waypoint.
		/// </summary>
		protected double X { get => _position_m.x; set { _position_m.x = value; _x = value; } }
        protected double Y { get => _position_m.y; set { _position_m.y = value; _y = value; } }
        protected double Z { get => _position_m.z; set { _position_m.z = value; _z = value; } }

        public Waypoint Waypoint
		{
			get => waypointRef.Target;
			set
			{
				waypointRef.Target = value;
				// value must not be null, since its centre is read to copy the position.
				Position_m = value.GetCenterPositionENZ_cm() * 1e-2;
			}
		}

		public override void Initialize()
		{
			Waypoint v = new Waypoint();
			v.SetPositionEND_cm(GlobalSingleton.glp.Camera.TargetENZ_cm);
			Waypoint = v;
			Waypoint.ShowName = false;
			// The new waypoint is placed at the camera target and owned as a child of this step.
			AddChild(v);
			base.Initialize();
		}

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(waypointRef, "Waypoint");
			ser.SerializeDouble(ref _x, "x", 0);
			ser.SerializeDouble(ref _y, "y", 0);
			ser.SerializeDouble(ref _z, "z", 0);
			ser.SerializeVector("_position_cm", () => _position_cm, value => _position_cm = value, new EVector3D());
			// After both reads, the mirrors are copied into the metre position so the two agree on
			// load.
			if (ser.IsLoading())
			{
				X = _x;
				Y = _y;
				Z = _z;
			}
		}

		public override EBoundingBox GetBoundingBox() => Waypoint == null ? base.GetBoundingBox() : Waypoint?.GetBoundingBox();

		public override EVector3D GetCenterPositionENZ_cm() => Waypoint?.GetCenterPositionENZ_cm() ?? _position_m * 100;

		public virtual EVector3D GetPositionEND_cm() => Waypoint == null ? _position_m * 100 : new EVector3D(Waypoint?.GetCenterPositionENZ_cm());
		public override void GetHeaderActions(ActionCollection ac)
		{
			base.GetHeaderActions(ac);
			ac.Add("Edit", DataModel.programFeatures.General, OnEdit).SetChecked(Waypoint?.IsInEditingMode() ?? false);
		}

		public override void GetActions(ActionCollection ac)
		{
			base.GetActions(ac);
			if(Waypoint != null)
				ac.Add("Edit", DataModel.programFeatures.General, "Y", Waypoint.onEdit);
		}

		void OnEdit()
		{
			Waypoint?.onEdit();
		}
		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);
		}

		protected override void getLocalSettings(Handler v)
		{
			base.getLocalSettings(v);

			v.Section("Position");
			
			v.Selectable("Position", waypointRef, "Waypoint");
			if(waypointRef?.Target != null && ShowRadius)
            {
				var r = Waypoint.Radius_m;
				v.DoubleWithXYUnit("Radius", ref r);
				Waypoint.setRadius(r);
			}

			Hash h = GetHash();

			// Only when the hash differs from the last check are the mirrors refreshed from the
			// waypoint, keeping their current values when none is set.
			if (DirtyCheck.begin(this, "RovMoveAbsWaypoint").add(h.val).isDirty())
			{
				v.dirty = true;
				X = Waypoint?.Easting ?? _x;
				Y = Waypoint?.Northing ?? _y;
				Z = Waypoint?.Depth ?? _z;
			}

			// Old values are kept so that the waypoint is moved only when a field was actually
			// edited.
			double ox = _x, oy = _y, oz = _z;
			v.JekDoubleXY(" Easting"	, ref _x, readOnly: Waypoint == null);
			v.JekDoubleXY(" Northing"   , ref _y, readOnly: Waypoint == null);
			v.DoubleWithZUnit(" Depth"  , ref _z, readOnly: Waypoint == null);
			if (Waypoint != null && (ox != _x || oy != _y || oz != _z))
				Position_m = new EVector3D { x = _x, y = _y, z = _z };
		}

		protected Hash GetHash()
		{
			Hash h = new Hash();
			h.add(waypointRef?.Target?.Name ?? "");
			h.add(_x);
			h.add(_y);
			h.add(_z);
			h.add(Waypoint?.GetCenterPositionENZ_cm().ToString() ?? "");
			return h;
		}

		public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
			// The point counts as touched when the mouse ray passes within half of
			// LogicSizeFast_cm(10, p) of it; with sizeM 5 the squared distance must be at most 25.
			EVector3D p = GetPositionEND_cm();
			if (p == null) return null;
			double sizeM = glp.Camera.LogicSizeFast_cm(10, p) * 0.5;

			if (p.SquaredDistanceToLine(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection) >  (sizeM * sizeM))
			{
				return null;
			}

			return new TouchedObject(p, this);
		}

		public string GetID()
		{
			return Id;
		}

		public string GetParentName()
		{
			return m_Parent.EModel.Name;
		}

		/// <summary>
		/// Fixed values: this step reports no KP range and no container path.
		/// </summary>
		public double GetStartKP()
		{
			return 0;
		}

		public double GetEndKP()
		{
			return 0;
		}

		public void SetRelativePath(string containersRelativePath)
		{
		}

		public string GetRelativePathOfContainer()
		{
			return "";
		}

		private void OnChangedWhileNavigating()
		{
			// Sends to master only from a supervisor, and only while some vessel is navigating
			// this step's waypoint.
			if (SyncRoot.IsSupervisor() && (VesselsNavigatingMe()?.Any() ?? false))
				SendToMaster();
		}
		/// <summary>
		/// Returns null rather than an empty list when there are no vessels, or when none uses this
		/// waypoint while surveying or navigating.
		/// </summary>
		public List<Vessel> VesselsNavigatingMe()
		{
			List<Vessel> vl = GlobalSingleton.DataModel.getSelectables<Vessel>();
			if (!vl.Any()) return null;
			List<Vessel> navigatingMe = vl?.Where<Vessel>(x => x?.Waypoint == this.Waypoint && (x?.CurrentSurveyingState == SurveyingState.Surveying || x?.CurrentSurveyingState == SurveyingState.Navigating)).ToList();
			if (!navigatingMe.Any()) return null;
			return navigatingMe;
		}

		protected override String GetMapViewString()
		{
			if(m_Parent is Mission)
				return GetName() + "\nStart";
			else
				return "";
		}

		public override List<EVector3D> GetPoints_m()
		{
			return new List<EVector3D>() { GetCenterPositionENZ_cm()*1e-2 };
		}

		public override double GetTime()
		{
			// The previous step's position and this centre are in metres; for example, 20 m at 2
			// m/s gives 10.
			double distance = Geometry.calculateLength(new List<EVector3D>() { LastMissionBehaviourPosition(), GetCenterPositionENZ_cm() * 1e-2 }, false);
			return distance / EModel.speed_mps;
		}

	}
}
