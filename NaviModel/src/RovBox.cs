/*
 * Mission step that defines an oriented box around a referenced waypoint, with width, length,
 * height and an extra rotation held in a RovBoxModel wrapped around the base model. Centre and
 * heading come from the waypoint; without one the step is invalid and its position and rotation
 * are NaN. DrawGL uses moveToBox to place the frame, then draws the box and a small direction
 * marker.
 */
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.ActionItems;
using CaltaTec;

namespace NaviModel
{
	class RovBox :  RovMission.MissionBehavior, IAlvetroRovBehavior
	{
		protected NMReference<Waypoint> p = new NMReference<Waypoint>();

		public RovBox()
		{
			// The base model is wrapped so the typed EModel property can cast it; the defaults are
			// 10 for each size and 0 rotation.
			EModel = new RovBoxModel(base.EModel);
			EModel.dx_m = 10;
			EModel.dy_m = 10;
			EModel.dz_m = 10;
			EModel.rotation_deg = 0;
		}

		new public RovBoxModel EModel { get { return (RovBoxModel)base.EModel; } set { base.EModel = value; } }

		/// <summary>
		/// Combines the sizes, the rotation and, when a waypoint is set, its centre by repeated
		/// multiply-by-397 and XOR.
		/// </summary>
		protected int getHash()
		{
			int h = 0;
			h = h * 397 ^ EModel.dx_m.GetHashCode();
			h = h * 397 ^ EModel.dy_m.GetHashCode();
			h = h * 397 ^ EModel.dz_m.GetHashCode();
			h = h * 397 ^ EModel.rotation_deg.GetHashCode();
			EVector3D pos = p.Target?.GetCenterPositionENZ_cm();
			if(pos != null)
			{
				h = h * 397 ^ pos.x.GetHashCode();
				h = h * 397 ^ pos.y.GetHashCode();
				h = h * 397 ^ pos.z.GetHashCode();
			}
			return h;
		}

		public override bool isvalid()
		{
			if(p.Target == null)
				return false;
			return true;
		}

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			
			base.Serialize(ser);
			ser.SerializeReference(p,"Waypoint");
			// Stored under the keys Width, Length, Height and Rotation, with defaults 10, 10, 10
			// and 0.
			ser.SerializeDouble(new Alvetro.Common.ESerializer.ESerializer.GetDoubleValueDelegate(() => EModel.dx_m),
			                    new Alvetro.Common.ESerializer.ESerializer.SetDoubleValueDelegate((value) => EModel.dx_m = value),
			                    "Width",
			                    10
			                   );
			ser.SerializeDouble(new Alvetro.Common.ESerializer.ESerializer.GetDoubleValueDelegate(() => EModel.dy_m),
			                    new Alvetro.Common.ESerializer.ESerializer.SetDoubleValueDelegate((value) => EModel.dy_m = value),
			                    "Length",
			                    10
			                   );
			ser.SerializeDouble(new Alvetro.Common.ESerializer.ESerializer.GetDoubleValueDelegate(() => EModel.dz_m),
			                    new Alvetro.Common.ESerializer.ESerializer.SetDoubleValueDelegate((value) => EModel.dz_m = value),
			                    "Height",
			                    10
			                   );
			ser.SerializeDouble(new Alvetro.Common.ESerializer.ESerializer.GetDoubleValueDelegate(() => EModel.rotation_deg),
			                    new Alvetro.Common.ESerializer.ESerializer.SetDoubleValueDelegate((value) => EModel.rotation_deg = value),
			                    "Rotation",
			                    0
			                   );
		}

		public override void GetHeaderActions(ActionCollection ac)
		{
			base.GetHeaderActions(ac);

			ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

			Mission.GetUploadAction(this, ac);
		}

		protected override void getLocalSettings(Handler v)
		{
			v.Section("Inspect");

			AutoFormObjectSelecter.Selectable<Waypoint>(v, "Waypoint", p, "Waypoint");

			// The form limits sizes to 0–50 and rotation to 0–360.
			v.SliderWithXYUnit("Width", () => EModel.dx_m, newValue => EModel.dx_m = newValue, 0, 50, 1, false, 5);
			v.SliderWithXYUnit("Length", () => EModel.dy_m, newValue => EModel.dy_m = newValue, 0, 50, 1, false, 5);
			v.SliderWithXYUnit("Height", () => EModel.dz_m, newValue => EModel.dz_m = newValue, 0, 50, 1, false, 5);
			v.Slider("Rotation", () => EModel.rotation_deg, newValue => EModel.rotation_deg = newValue, 0, 360, false, true, "", 5, -1);
		}

		public override void DrawGL(GLParameters glp)
		{
			base.DrawGL(glp);
			eGl.PushMatrix();

			moveToBox(glp);
			glp.DrawLineBox(EModel.dx_m, EModel.dy_m, EModel.dz_m);

			//tuppe:
			double a = EModel.dx_m * 0.1;
			// The marker is a V at the +y end at z = -dz/2, with arms 10% of the width; a width of
			// 10 gives arms of 1.
			eGl.BeginLineStrip();
			eGl.glVertex(-a, EModel.dy_m * 0.5 - a, -EModel.dz_m * 0.5);
			eGl.glVertex(0, EModel.dy_m * 0.5, -EModel.dz_m * 0.5);
			eGl.glVertex(a, EModel.dy_m * 0.5 - a, -EModel.dz_m * 0.5);
			eGl.End();
			// Restores the matrix pushed above so that later drawing is not offset.
			eGl.PopMatrix();
		}

		protected void moveToBox(GLParameters glp)
		{
			EVector3D eVector3D = glp.Camera.TargetENZ_cm;
			EVector3D pos = GetCenterPositionENZ_cm();
			// Coordinates are taken relative to the camera target, both in centimetres.
			eGl.glTranslate(pos.x - eVector3D.x, pos.y - eVector3D.y, pos.z - eVector3D.z);
			eGl.glRotateToMotionSensor(0, 0, GetRotation());
			// Shifts by half the height in centimetres before scaling, for example 500 for a
			// height of 10; after Scale(100), drawing units are metres.
			eGl.glTranslate(0, 0, -EModel.dz_m * 100 * 0.5);

			eGl.Scale(100.0, 100.0, 100.0);
		}

		internal double GetRotation()
		{
			Waypoint w = this.p.Target;
			if(w == null)
				return double.NaN;
			// Waypoint heading plus the box's own rotation, so 90 + 15 gives 105.
			return w.Gyro + EModel.rotation_deg;
		}

		public override EVector3D GetCenterPositionENZ_cm()
		{
			Waypoint w = p.Target;
			if(w == null)
				return EVector3D.NaN;
			return w.GetCenterPositionENZ_cm();
		}
		
	}
}
