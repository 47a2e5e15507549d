/*
 * Draws a profile as a black outlined vertical rectangle and hit-tests it against the mouse.
 * DrawGL builds four corners from the ends of the profile's first and last segments and caches
 * them in fields. GetMouseTouchPoint reads those cached corners, so it returns nothing until the
 * profile has been drawn once. Hit testing first works in world space on the rectangle's plane,
 * then in screen space for the edge between corner0 and corner1. The profile path itself is just
 * the two public points p0 and p1.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static System.Math;

namespace NaviModel
{
	public class DraggableProfile : EProfile
	{
		public EVector3D p0;
		public EVector3D p1;
		/// <summary>
		/// Set on each DrawGL call, in absolute world centimetres. corner0 and corner3 sit at the
		/// path start, corner1 and corner2 at the path end; corner0 and corner1 are the lower pair,
		/// corner2 and corner3 the upper.
		/// </summary>
		EVector3D corner0, corner1, corner2, corner3;

		enum MouseTouchCode
		{
			Nothing,
			Plane,
			UpperEdge,
			LowerEdge,
			LeftEdge,
			RightEdge
		}

		/// <summary>
		/// Reset at the start of every hit test. It becomes Plane when the mouse is inside the
		/// rectangle, and UpperEdge when the mouse is also near the corner0-corner1 edge on screen.
		/// </summary>
		MouseTouchCode touchCode = MouseTouchCode.Nothing;
		public DraggableProfile() : base() { }

		public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
		{
			return new List<EVector3D> { p0, p1 };
		}


		public override void DrawGL(GLParameters glp)
		{
			base.DrawGL(glp);

			// Half the profile height, so the rectangle spans z_center plus and minus half of
			// z_height.
			var up = new EVector3D(0, 0, profile.z_height_cm * 0.5);

			var target = glp.Camera.TargetENZ_cm;

			eGl.PushAttributes(eGl.AttributeMask.CurrentBit,
				eGl.AttributeMask.LineBit);
			eGl.PushMatrix();
			eGl.LineWidth(getCurrentLineWidth(this));

			eGl.glColor((byte)0, (byte)0, (byte)0);
			var t = new EVector3D(profile.segments.First().globalBegin);
			t.z = this.profile.z_center_cm;
			var f = new EVector3D(profile.segments.Last().globalEnd);
			f.z = this.profile.z_center_cm;

			corner0 = t - up;
			corner1 = f - up;
			corner2 = f + up;
			corner3 = t + up;

			// Vertices are sent relative to the camera target, while the cached corners stay
			// absolute for hit testing.
			eGl.BeginLineLoop();
			eGl.glVertex(corner0 - target);
			eGl.glVertex(corner1 - target);
			eGl.glVertex(corner2 - target);
			eGl.glVertex(corner3 - target);
			eGl.End();

			eGl.PopMatrix();
			eGl.PopAttributes();
		}

		public override TouchedObject GetMouseTouchPoint(GLParameters glp)
		{
			touchCode = MouseTouchCode.Nothing;
			if (corner0 == null)
				return null;
			if (corner1 == null)
				return null;
			if (corner2 == null)
				return null;
			if (corner3 == null)
				return null;

			double touchTolerance_px = 5;

			var plane = new EPlane(corner0, corner1, corner3);
			var mousePositionOnPlane = plane.rayIntersection(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, true);
			// Converts the 5 pixel tolerance into centimetres at the hit point, so the margin
			// around the rectangle stays the same on screen at any zoom.
			double distanceToPlaneCovertedToMouseRaysAlongCameraTargetView = glp.Camera.LogicSizeFast_cm(touchTolerance_px, mousePositionOnPlane);

			var Xdir = corner1 - corner0;
			var Ydir = corner3 - corner0;

			var length = Xdir.len();
			var width = Ydir.len();

			Xdir.Scale(1 / length);
			Ydir.Scale(1 / width);

			// These are the hit point's coordinates in the rectangle's own frame: horisComp runs
			// along the path from corner0 and vertComp runs upward. For example, with length 1000
			// and a tolerance of 20, horisComp 1015 still hits but 1025 is rejected.
			double horisComp = Xdir.dot(mousePositionOnPlane - corner0);

			double vertComp = Ydir.dot(mousePositionOnPlane - corner0);

			if (horisComp < -distanceToPlaneCovertedToMouseRaysAlongCameraTargetView)
				return null;
			if (vertComp < -distanceToPlaneCovertedToMouseRaysAlongCameraTargetView)
				return null;

			if (horisComp > length + distanceToPlaneCovertedToMouseRaysAlongCameraTargetView)
				return null;

			if (vertComp > width + distanceToPlaneCovertedToMouseRaysAlongCameraTargetView)
				return null;
			touchCode = MouseTouchCode.Plane;

			var topLeftCorner = glp.Camera.ProjectToScreen(corner0);
			var topRightCorner = glp.Camera.ProjectToScreen(corner1);
			var bottomRightCorner = glp.Camera.ProjectToScreen(corner2);
			var bottomLeftCorner = glp.Camera.ProjectToScreen(corner3);

			var mouse = new EVector2D(glp.m_nMouseX, glp.m_nMouseY);

			if (lineHit(topLeftCorner, topRightCorner, mouse, glp, touchTolerance_px))
				touchCode = MouseTouchCode.UpperEdge;

			return new TouchedObject(mousePositionOnPlane, this, null);
		}
		/// <summary>
		/// Screen-space test: k is the unit edge direction, s is the mouse's distance along it from
		/// p0, and e is its perpendicular offset. A hit needs |e| within the tolerance and s
		/// between 0 and the edge length, so the ends of the edge get no extra margin.
		/// </summary>
		bool lineHit(EVector2D p0, EVector2D p1, EVector2D mouse, GLParameters glp, double touchDistance_px)
		{
			if (p0 == null)
				return false;

			if (p1 == null)
				return false;

			var k = p1 - p0;
			var Len = k.len();
			k.x = (k.x / Len);
			k.y = (k.y / Len);
			var o = k.hat();
			var m = mouse - p0;
			var s = k.dot(m);
			var e = o.dot(m);

			if (e < -touchDistance_px)
				return false;
			if (e > touchDistance_px)
				return false;
			if (s < 0)
				return false;
			if (s > Len)
				return false;
			return true;
		}
	}
}
