/*
 * Draws a heading line or arrow from the host vessel's center, pointing along its gyro heading.
 * The line is drawn in one of two modes. In the default mode the length is `len_sec` times the
 * vessel's `Smg`, so the line grows with speed, and it is drawn only for the host whose `ObjectNo`
 * is 0. In fixed mode, `staticLength` is converted by the camera's `LogicSizeFast_cm` at the
 * vessel position. `GetDynamicGrid` and `Serialize` expose and persist the same five fields.
 */
using System.Drawing;

using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

using CaltaTec;

namespace NaviModel {
	public class HeadingLineAttribute : ECAttribute {
		private bool showStaticLength = false; //false, if showing Alvetro5 prop (length), true - if showing Alvetro4.3 prop (Fixed length)
		private int staticLength = 100;
		/// <summary>
		/// Seconds multiplied by `host.Smg` in `DrawGL`. The `Serialize` default for this field is
		/// 100, not this initializer.
		/// </summary>
		private double len_sec = 60;
		private Color _color = Color.LightBlue;
		private bool showArrow = true;

		public HeadingLineAttribute() {
			Name = s_GetMenuName();
		}
		public override string GetTypeName() {
			return s_GetTypeName();
		}
		public static string s_GetTypeName() {
			return "HEADINGLINE";
		}
		public override string GetMenuName() {
			return s_GetMenuName();
		}
		internal static string s_GetMenuName() {
			return "Heading line";
		}

		/// <summary>
		/// `hostRef` is held through `TryGetTarget`. This returns null when the target is gone or
		/// is not a `Vessel`, and both draw paths then skip drawing.
		/// </summary>
		private Vessel getHost() {
			Vessel host = null;
			ENMSelectable target;
			if(hostRef.TryGetTarget(out target)) {
				host = target as Vessel;
			}
			return host;
		}

		public override void DrawGL(GLParameters Glp) {
			base.DrawGL(Glp);
			if(showStaticLength) {
				DrawFixedLengthHeading(Glp); return;
			}
			var host = getHost();
			if(host == null) return;
			// Only the host with `ObjectNo` 0 gets the speed-based line. The fixed-length path has
			// no such check.
			if(host.ObjectNo != 0) return;
			double gyro = host.Gyro;
			double speedms = host.Smg;

			EVector3D xyz = host.GetCenterPositionENZ_cm();
			if(GlobalSingleton.glp.Camera.Display2D) {
				// In 2D display the start point's z is forced to -1, and the end point inherits
				// it.
				xyz.z = -1;
			}

			EVector3D dxyz = new EVector3D(gyro);

			// Example: `len_sec` 60 and `Smg` 5 give 300, so the end point is `xyz` plus `dxyz`
			// times 30000.
			double len_cm = len_sec * speedms;
			EVector3D cameraTarget = Glp.Camera.TargetENZ_cm;
			EVector3D lineEnd_cm = xyz + dxyz * (len_cm * 100);

			// The arrow branch passes absolute points to `DrawArrow`. The line branch subtracts
			// `cameraTarget` from both vertices itself. Push/Pop restores the color and lighting
			// state changed here.
			if(showArrow) {
				eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.ColorBufferBit, eGl.AttributeMask.LightingBit });
				Glp.glColor(_color);
				Glp.DrawArrow(xyz, lineEnd_cm);
				eGl.PopAttributes();
			} else {
				eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.ColorBufferBit, eGl.AttributeMask.LightingBit });
				eGl.LineWidth(3);
				eGl.glColor(_color);
				eGl.BeginLines();
				eGl.glVertex(xyz - cameraTarget);
				eGl.glVertex(lineEnd_cm - cameraTarget);
				eGl.End();
				eGl.PopAttributes();
			}
		}
		private void DrawFixedLengthHeading(GLParameters Glp) {
			var host = getHost();
			if(host == null) return;
			double gyro = host.Gyro;
			double speedScale = 1;

			EVector3D xyz = host.GetCenterPositionENZ_cm();
			if(GlobalSingleton.glp.Camera.Display2D) {
				xyz.z = -1;
			}

			EVector3D dxyz = new EVector3D(gyro);

			// `speedScale` stays 1, so the length here does not depend on speed.
			double len_cm = staticLength * speedScale;
			EVector3D cameraTarget = Glp.Camera.TargetENZ_cm;
			// Converts the fixed length to a size at position `xyz` using the camera.
			double length = GlobalSingleton.glp.Camera.LogicSizeFast_cm(len_cm, xyz);
			EVector3D short_dxyz = dxyz * length;
			EVector3D lineEnd_cm = xyz + short_dxyz;

			if(showArrow) {
				Glp.glColor(_color);
				Glp.DrawArrow(xyz, lineEnd_cm);
			} else {
				eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.ColorBufferBit, eGl.AttributeMask.LightingBit });
				eGl.LineWidth(3);
				eGl.glColor4(_color.ToArgb());
				eGl.BeginLines();
				eGl.glVertex(xyz - cameraTarget);
				eGl.glVertex(lineEnd_cm - cameraTarget);
				eGl.End();
				eGl.PopAttributes();
			}
		}
		public override void GetDynamicGrid(dynamicGridContent dgc) {
			dgc.addCategory(Name);
			base.GetDynamicGrid(dgc);
			// Grid entries name fields by string. Only one length field is shown, chosen by the
			// current `showStaticLength`.
			dgc.addBool("Only Show Fixed Length", "showStaticLength", "");
			dgc.addBool("Show as arrow", "showArrow", "");
			if(showStaticLength)
				dgc.addInt("Fixed Length", "staticLength", "", 1);
			if(!showStaticLength)
				dgc.addDouble("Length", "len_sec", "sec", 1);
			dgc.addColor("Color", "_color", "Color");

		}
		/// <summary>
		/// Each value is read or written under its string key, with the default given as the last
		/// argument.
		/// </summary>
		public override void Serialize(ESerializer ser) {
			base.Serialize(ser);
			ser.SerializeDouble(ref len_sec, "Len_sec", 100);
			ser.SerializeColor(ref _color, "Color", Color.LightBlue);
			ser.SerializeBool(ref showStaticLength, "ShowFixedLength", false);
			ser.SerializeInt(ref staticLength, "FixedLength", (int)100);
			ser.SerializeBool(ref showArrow, "ShowArrow", true);
		}
	}
}
