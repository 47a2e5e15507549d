/*
 * Computes a short cross-section path perpendicular to a runline, digitized line, pipeline, cable
 * route or explicit point list. The target is chosen by the alignMode string plus a serialized
 * object reference, edited through the "gggg" list in the property grid. getProfilePath dispatches
 * on the target type; each variant finds where the camera target falls on the line, optionally
 * snaps or steps, and returns two points either side in centimetres while setting the legend title
 * and x range. Up and Down keys move the camera target to a stepped path's midpoint, which later
 * path computations project back onto the line.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using SelroNor;
using ZenbeDex;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using CaltaTec;
using EOpenCL;
using Models3D;
using Alvetro.MGeodesy;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using Alvetro.Common.Utils;
using System.Collections.Concurrent;
using static System.Math;
using static System.FormattableString;

namespace NaviModel
{
	public class ECrossProfile : EProfile
	{
		public List<EVector3D> m_alignToLine_m;
		public bool driveVideo = false;
		public double index = 0.0;

		/// <summary>
		/// Used only with m_alignToLine_m; when set, the legend shows this KP value instead of a
		/// point number.
		/// </summary>
		public double? kp = null;

		/// <summary>
		/// What this returns depends on alignMode: "Nothing" gives null, "Active Runline" gives the
		/// data model's KP provider, and anything else gives the stored reference. The setter
		/// always stores the reference but switches to "Object" mode only for the four supported
		/// line types.
		/// </summary>
		public ENMSelectable m_alignToSelectable
		{
			get
			{
				if (alignMode == "Nothing")
					return null;
				if (alignMode == "Active Runline")
					return GetDataModel().GetKpProvider();
				return eee.Target;
			}
			set
			{
				eee.Target = value;
				if (value is EPipeLine || value is EDigitizedLine || value is NMRunline || value is NMRoute)
					alignMode = "Object";
			}
		}

		/// <summary>
		/// One of "Nothing", "Active Runline" or "Object"; serialized as AlignMode.
		/// </summary>
		String alignMode = "Active Runline";
		NMReference<ENMSelectable> eee = new NMReference<ENMSelectable>();
		public bool snapToNodes = true;
		/// <summary>
		/// Point index used with m_alignToLine_m, and updated by reference when stepping along a
		/// pipeline.
		/// </summary>
		public int snapIndex = -1;
		double kpstep = 0.001;

		public static new string s_GetTypeName() // This is going to be needed when statics work as intended.
		{
			return "CrossProfile";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public ECrossProfile() : base()
		{
			EModel.Name = "Cross Profile";
		}

		/// <summary>
		/// Bound by name to the "Align To" list in GetDynamicGrid. The getter shows the aligned
		/// object's label in Object mode. Setting "Select..." lists only runlines, pipes, digitized
		/// lines and cable routes; cancelling the dialog returns before Refresh and leaves the
		/// alignment unchanged.
		/// </summary>
		string gggg
		{
			get
			{
				if (alignMode == "Object")
				{
					if (this.m_alignToSelectable != null)
						return this.m_alignToSelectable.GetLabel();
					else
						return "Nothing";
				}

				return alignMode;
			}
			set
			{
				if (value == "Nothing")
				{
					alignMode = value;
					this.m_alignToSelectable = null;
				}
				if (value == "Active Runline")
				{
					alignMode = value;
					this.m_alignToSelectable = null;
				}
				if (value == "Select...")
				{
					var displayElements = new List<List<string>>();
					var selectableElements = new List<ENMSelectable>();

					foreach (var ms in this.GetDataModel().getSelectables<ENMSelectable>())
					{
						String designation = null;
						if (ms is NMRunline)
							designation = "Runline";
						if (ms is EPipeLine)
							designation = "Pipe";
						if (ms is EDigitizedLine)
							designation = "Digitized Line";
						if (ms is NMRoute)
							designation = "Cable route";

						if (designation == null)
							continue;

						displayElements.Add(new List<string>() { designation, ms.GetLabel() });
						selectableElements.Add(ms);
					}

					var win = new ListSelectWindow(new List<string>() { "Type", "Object" }, displayElements, false, "Align to...", 0);
					if (win.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
						return;

					alignMode = "Object";
					this.m_alignToSelectable = selectableElements[win.selectedIndex];
				}

				Refresh();
			}
		}

		public override void OnSelected()
		{

		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			m_bShowThicknessProperty = false;

			base.GetDynamicGrid(dgc); // this populates the first group, which is a series of properties that belong to all profiles.

			dgc.addCategory("Cross Profile"); // This is where we add our new fields.

			dgc.addDoubleWithXYUnit("Thickness", "m_thickness", 1, "Thickness of profile in meters. Raw points are collected in a corridor of this width along the profile.");

			dgc.addList("Align To", "gggg", new string[] { "Nothing", "Active Runline", "Select..." }, "Line object to align the progile to.");

			// Every snap option below binds to the same snapToNodes field; only its label and help
			// text change with the aligned object's type.
			if (this.m_alignToSelectable is EPipeLine)
			{
				dgc.addBool("Snap to nodes", "snapToNodes", "Snap profile to nodes");

				dgc.addBool("Drive Video", "driveVideo", "When enabled, video windows will try to follow along when you move through cross profiles. Only valid, when snap to pipe nodes is enabled.");
			}

			if (this.m_alignToSelectable is EDigitizedLine)
				dgc.addBool("Snap to points", "snapToNodes", "Snap profile to nodes of the aligned object. When on, cross profile jumps instantly to nearest node. When off, profile plane position is interpolated along the line.");

			if (this.m_alignToSelectable is NMRunline)
			{
				dgc.addBool("Snap to step", "snapToNodes", "When panning in 3D, snap the profile to the selected step.");

				dgc.addDoubleWithKPUnit("Interval", "kpstep", "When snap is enabled, profile snaps to steps of this size. Stepping in the cross profile window jumps with this step.");
			}

			if (this.m_alignToSelectable is NMRoute)
				dgc.addBool("Snap to points", "snapToNodes", "Snap profile to nodes of the aligned object. When on, cross profile jumps instantly to nearest node. When off, profile plane position is interpolated along the line.");
		}

		public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
		{
			return getProfilePath(ref xmin, ref xmax, 0);
		}

		/// <summary>
		/// keyStep is 0 for normal redraws and plus or minus 1 from the arrow keys. An explicit
		/// point list takes priority over any aligned object and ignores keyStep, using snapIndex
		/// instead. Any exception from the helpers yields null, as does having no target.
		/// </summary>
		List<EVector3D> getProfilePath(ref double xmin, ref double xmax, int keyStep)
		{
			try
			{
				if (m_alignToLine_m != null)
					return getPathFromLine(m_alignToLine_m, snapIndex, out legendTitle, out xmin, out xmax, kp);
				if (m_alignToSelectable != null)
				{
					if (m_alignToSelectable is NMRunline)
						return getPathFromRunline(m_alignToSelectable as NMRunline, keyStep, snapToNodes, kpstep, out legendTitle, out xmin, out xmax);
					if (m_alignToSelectable is EDigitizedLine)
						return getPathFromDigitizedLine(m_alignToSelectable as EDigitizedLine, keyStep, snapToNodes, ref index, out legendTitle, out xmin, out xmax);
					if (m_alignToSelectable is EPipeLine)
						return getPathFromPipeline(m_alignToSelectable as EPipeLine, keyStep, snapToNodes, driveVideo, ref snapIndex, out legendTitle, out xmin, out xmax);
					if (m_alignToSelectable is NMRoute)
						return getPathFromLine(((m_alignToSelectable as NMRoute)._route.cablett), keyStep, snapToNodes, ref index, out legendTitle, out xmin, out xmax);
				}
			}
			catch (Exception e)
			{
				return null;
			}
			return null;
		}

		/// <summary>
		/// Find p0 and p1 points using a point on a line.
		/// 
		/// If kpValue has a value, use that value as abcissa title.
		/// </summary>
		/// <param name="v">points</param>
		/// <param name="index">the index of the point to draw the profile with</param>
		/// <param name="xmin">cross profile min thickness, negative</param>
		/// <param name="xmax">cross profile max thickness, positive</param>
		/// <param name="legendTitle">abcisssa title</param>
		/// <returns></returns>
		static List<EVector3D> getPathFromLine(List<EVector3D> v, int index, out string legendTitle, out double xmin, out double xmax, double? kpValue = null)
		{
			xmin = -1.0f;
			xmax = 1.0f;

			// Unit normal at the given vertex. The endpoints lie one unit either side, and the
			// whole pair is scaled by 100; for example, position (10, 20, 0) with normal (0, 1, 0)
			// gives (1000, 1900, 0) and (1000, 2100, 0).
			var ortoNormal = new EVector3D(Geometry.getNormal(v, index));

			var position = v[index]; // do not snap
			if (kpValue.HasValue)
				legendTitle = kpValue.Value.FormatWithKPUnit(3);
			else
				legendTitle = "Point no " + (index + 1);

			return new List<EVector3D> { (position - ortoNormal) * 100, (position + ortoNormal) * 100 };
		}

		static List<EVector3D> getPathFromRunline(NMRunline kpp, int keystep, bool snap, double step, out string legendTitle, out double xmin, out double xmax)
		{
			legendTitle = "";
			xmin = 0;
			xmax = 1;
			var targetEnz_cm = GlobalSingleton.glp.Camera.TargetENZ_cm;
			if (kpp == null)
				return null;

			// Places the sampling height on the terrain below the camera target when terrain is
			// found; otherwise the camera target's z is kept.
			if (EProfile.getTerrainZ(targetEnz_cm.x, targetEnz_cm.y, out var enz_z, 400))
				targetEnz_cm.z = enz_z;

			// The position is converted from centimetres to metres for the runline, and a result
			// of 1e300 ends the computation with no path.
			double kp = kpp.PositionToKp(new EVector2D(targetEnz_cm * 0.01));

			if (kp == 1e300)
				return null;

			// Rounds to a multiple of step and then adds keystep whole steps. For example, kp
			// 1.2346 with step 0.001 and keystep 1 gives round(1234.6) = 1235, plus 1, times 0.001
			// = 1.236. Arrow keys step even with snapping off.
			if (snap || keystep != 0)
				kp = (Math.Round(kp / step) + keystep) * step;

			var p0 = kpp.KpToPosition(kp - 0.003); // a small distance 3 m along the line.
			var p1 = kpp.KpToPosition(kp);         // the sample point
			var p2 = kpp.KpToPosition(kp + 0.003); // another small distance 3 meters along the line.

			if (p0 == null)
				return null;
			if (p1 == null)
				return null;
			if (p2 == null)
				return null;

			var pp0 = new EVector2D(p0);
			var pp1 = new EVector2D(p1);
			var pp2 = new EVector2D(p2);

			legendTitle = kp.FormatWithKPUnit(5);

			var dir = (pp2 - pp0); // two points form a vector along the runline.
			dir.normalize(1);

			var side = dir.hatcw(); // we get the normal to the vector
			side.scale(5); // we want it to be 5 meters long.

			var pp0n = pp1 - side;
			var pp1n = pp1 + side;

			xmin = -5;
			xmax = 5;

			return new EVector2D[] { pp0n * 100, pp1n * 100 }.ConvertTo3D(targetEnz_cm.z).ToList();
		}

		static List<EVector3D> getPathFromDigitizedLine(EDigitizedLine line, int keyStep, bool snap, ref double index, out string legendTitle, out double xmin, out double xmax)
		{
			return getPathFromLine(new ETouchTree(line.m_vPointList_cm, 0.01), keyStep, snap, ref index, out legendTitle, out xmin, out xmax);
		}

		const double disp_distance_m = 5;

		static List<EVector3D> getPathFromLine(ETouchTree tt, int keyStep, bool snap, ref double index, out string legendTitle, out double xmin, out double xmax)
		{
			xmin = -disp_distance_m;
			xmax = disp_distance_m;

			var linePoints = tt.m_vPoints;

			EVector3D orto;
			EVector3D position;

			// Snap mode works on whole vertices: it takes the vertex nearest the camera target, or
			// moves the current index by keyStep, then rounds and clamps to the point range.
			if (snap)
			{
				if (keyStep == 0)
					index = tt.FindNearestPoint(GlobalSingleton.glp.Camera.TargetENZ_cm);
				else
					index += keyStep;

				index = Math.Round(index);
				index = index.Clamp(0, linePoints.Count - 1);

				var ni = (int)Math.Round(index);

				orto = new EVector3D(Geometry.getNormal(linePoints, ni));
				position = linePoints[ni]; // do not snap

				legendTitle = "Point no " + (ni + 1);
			}
			else
			{
				int ni;
				double p; // where is the point relative to line p0-p1
				tt.FindNearestAlong(GlobalSingleton.glp.Camera.TargetENZ_cm, null, out ni, out p);

				if (keyStep != 0)
				{
					var dist = Geometry.calculateDal(linePoints);
					double d = dist[ni];
					// dz is the cumulative distance of the projected point along the line, and
					// each key step moves it by 5 percent of the camera distance. For example,
					// dist[ni] 1000, dist[ni+1] 1400 and p 0.5 give 1200; a camera distance of
					// 2000 with keyStep 1 adds 100, giving 1300.
					double dz = (dist[ni + 1] - d) * p + d;
					dz += GlobalSingleton.glp.Camera.CameraDistance_cm * 0.05 * keyStep;

					Geometry.PointAlongLine(dist, dz, out ni, out p);
				}

				if (p < 0)
				{
					ni = 0;
					p = 0;
				}

				if (p > 1)
				{
					ni = linePoints.Count - 2;
					p = 1;
				}

				var p0 = linePoints[ni];
				var p1 = linePoints[ni + 1];

				position = p0 + (p1 - p0) * p;

				// At a vertex the vertex normal is used; inside a segment the normal is
				// perpendicular to that segment, then flattened to horizontal and renormalized.
				if (p == 0)
					orto = new EVector3D(Geometry.getNormal(linePoints, ni));
				else
					orto = (p1 - p0).hat() * -1;

				orto.z = 0;
				orto = orto.normalize();

				// Gives a fractional position; for example, ni 3 with p 0.25 gives "Point no
				// 3.25".
				legendTitle = "Point no " + (ni + p).ToString("F2");
			}

			return new List<EVector3D> { position - orto * (disp_distance_m * 100), position + orto * (disp_distance_m * 100) };
		}

		List<EVector3D> getPathFromPipeline(EPipeLine pipe, int keyStep, bool snap, bool driveVideo, ref int index, out string legendTitle, out double xmin, out double xmax)
		{
			EVector3D position; // position 
			EVector3D orto; // surface normal
			double distance; // distance along pipeline in meters.

			if (snap)
			{
				if (keyStep == 0)
					index = pipe.m_polyline.m_TouchTree.FindNearestPoint(GlobalSingleton.glp.Camera.TargetENZ_cm);
				else
					index += keyStep;

				index = index.Clamp(0, pipe.m_vPoints_cm.Count - 1);

				orto = new EVector3D(Geometry.getNormal(pipe.m_vPoints_cm, index));
				position = pipe.m_vPoints_cm[index];
				distance = pipe.m_vKPList[index];
			}
			else
			{
				var tt = pipe.m_polyline.m_TouchTree;

				int ni;
				double p; // where is the point relative to line p0-p1
				tt.FindNearestAlong(GlobalSingleton.glp.Camera.TargetENZ_cm, null, out ni, out p);

				if (keyStep != 0)
				{
					// Near a vertex (within 5 percent of the segment), the step starts from that
					// vertex: ni 4, p 0.97 and keyStep 1 give round(4.97) + 1 = 6. Mid-segment, a
					// forward step goes to the segment's end vertex and a backward step goes to
					// its start. Stepping past the last segment pins the section to the pipe's
					// end.
					if ((p < 0.05) || (p >= 0.95))
					{
						ni = (int)Math.Round(ni + p) + keyStep;
						p = 0;
					}
					else
					{
						if (keyStep > 0)
							ni += 1;
						p = 0;
					}
					if (ni > tt.m_vPoints.Count - 2)
					{
						ni = tt.m_vPoints.Count - 2;
						p = 1;
					}
				}
				if (p < 0)
				{
					ni = 0;
					p = 0;
				}
				if (p > 1)
				{
					ni = tt.m_vPoints.Count - 2;
					p = 1;
				}

				var p0 = tt.m_vPoints[ni];
				var p1 = tt.m_vPoints[(ni + 1)];

				position = p0 + (p1 - p0) * p;

				if (p == 0)
					orto = new EVector3D(Geometry.getNormal(tt.m_vPoints, ni));
				else
					orto = (p1 - p0).hat() * -1;

				orto.z = 0;
				orto = orto.normalize();

				// The legend distance is interpolated from m_vKPList using the same segment and
				// fraction as the position.
				double d0 = pipe.m_vKPList[ni];
				double d1 = pipe.m_vKPList[(ni + 1)];

				distance = d0 + (d1 - d0) * p;
			}

			legendTitle = distance.FormatWithKPUnit(5);

			xmin = -disp_distance_m;
			xmax = disp_distance_m;

			var path = new List<EVector3D>(2);
			path.Add(position - orto * (disp_distance_m * 100));
			path.Add(position + orto * (disp_distance_m * 100));

			// The video is told to seek only when DirtyCheck marks this profile's position under
			// the key "prof" as dirty.
			if (driveVideo)
			{
				if (DirtyCheck.begin(this, "prof").add(position).isDirty())
				{
					var time = GlobalSingleton.DataModel.getTimeForPosition(position, false);
					VideoWindow.Instance.JumpToTimePosition(time);
				}
			}


			return path;
		}

		public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
		{
			base.drawProfile(g, profile);
		}

		/// <summary>
		/// Up gives step +1 and Down gives step -1. The camera target moves to the midpoint of the
		/// stepped path, so the next ordinary getProfilePath call finds the new position. Errors
		/// are swallowed and the base result is returned.
		/// </summary>
		public override bool OnKeyDown(KeyEventArgs e)
		{
			bool baseHandled = base.OnKeyDown(e);

			try
			{
				if (e.KeyData == Keys.Up || e.KeyData == Keys.Down)
				{
					int step = 0;
					if (e.KeyData == Keys.Up)
						step++;
					if (e.KeyData == Keys.Down)
						step--;

					double xmin = -1, xmax = 1;
					var target = getProfilePath(ref xmin, ref xmax, step).calcAverage();
					GlobalSingleton.glp.Camera.SetTarget(target);
					return true;
				}
			}
			catch (Exception e1)
			{
			}
			return baseHandled;
		}

		/// <summary>
		/// Missing entries load as alignMode "Nothing" with snapping off, which differs from a
		/// newly constructed profile's "Active Runline" with snapping on.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeString(ref alignMode, "AlignMode", "Nothing");
			ser.SerializeReference(this.eee, "AlignObject");
			ser.SerializeDouble(ref this.kpstep, "Step", 0.001);
			ser.SerializeBool(ref this.driveVideo, "DriveVideo", false);
			ser.SerializeBool(ref snapToNodes, "Snap", false);
		}
	}
}
