/*
 * Draws green ground-grid lines parallel to the x axis, 21 of them spaced step apart around the
 * camera target. Each line is intersected with the frustum planes, clipped to the resulting
 * segment, projected to screen and drawn. Alerts report how many cut points each line produced.
 */
using Alvetro.Common.AlertCenter;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel
{
	public class SurfaceGridOverlay
	{
		class CutPoint
		{
			public double x;
			public EVector3D p;
		}
		public void DrawGL(GraphicsWrapper g, GLParameters glp)
		{
			EVector3D pos_m = glp.Camera.TargetENZ_cm;

			// The spacing comes from the logical size of 100 pixels at the target, passed through
			// FindNiceStep.
			double step = Geometry.FindNiceStep(glp.Camera.LogicSizeFast_cm(100, pos_m), 1);

			// center of grid lines
			EVector3D c = new EVector3D(pos_m);
			// Snapping down to a multiple of step keeps the lines fixed in the world while the
			// camera moves.
			c.x = System.Math.Floor(pos_m.x / step) * step;
			c.y = System.Math.Floor(pos_m.y / step) * step;
			EVector3D d = new EVector3D(1, 0, 0);

			EPlane[] planes = glp.Camera.frustumPlanes;
			//find intersections at height of 0 with frustrum planes. 
			for (int j = -10; j <= 10; j++)
			{
				EVector3D line_start = new EVector3D();
				line_start.x = c.x;
				line_start.y = c.y + j * step;

				List<CutPoint> cutPoints = new List<CutPoint> { };
				// The loop starts at index 1, so planes[0] is never used for clipping.
				for (int i = 1; i < planes.Length; i++)
				{
					var cp = planes[i].rayIntersection(line_start, d, true);
					if (cp != null)
					{
						var px = (cp - line_start).dot(d);
						cutPoints.Add(new CutPoint { p = cp, x = px });
					}
				}
				cutPoints = cutPoints.OrderBy(k => k.x).ToList();
				EVector3D clip1 = null, clip2 = null;
				// With four cuts the middle two bound the visible segment; with two, both are
				// used; any other count draws nothing.
				if (cutPoints.Count == 4)
				{
					clip1 = cutPoints[1].p;
					clip2 = cutPoints[2].p;
					AlertAbout.Info("564545", "Clip 4");
				}
				else if (cutPoints.Count == 2)
				{
					clip1 = cutPoints[0].p;
					clip2 = cutPoints[1].p;
					AlertAbout.Info("896563", "Clip 2");
				}
				else
				{
					AlertAbout.Info("35353_" + cutPoints.Count.ToString(), "Clip not 2 or 4");
				}
				if (clip1 != null && clip2 != null)
				{
					var s1 = glp.Camera.ProjectToScreen(clip1);
					var s2 = glp.Camera.ProjectToScreen(clip2);
					g.DrawLine(g.CreatePen(Color.Green), s1.x, s1.y, s2.x, s2.y);
				}
			}
		}
	}
}
