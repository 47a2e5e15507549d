/*
 * Provides an interactive range-and-bearing measuring tool for the 3D view. s_onrbmeasure toggles
 * it: if an RbTool is the input listener it is removed from the draw, timer and input lists,
 * otherwise a new one is registered in all three. RbTool stores the mouse-up position, Space
 * switches mode between 0 and 1, and Escape unregisters it. The static helpers draw a height
 * triangle, a grid-bearing construction and a geographic great-circle construction with labels,
 * pushing every vertex through a Mover built from the camera.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using static Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem;
using Alvetro.MGeodesy;
using Alvetro;

namespace NaviModel.RangeBearingTool
{
	partial class RangeBearingMeasure
	{

        /// <summary>
        /// Works as a toggle: a call while the tool is active tears it down, taking it out of
        /// drawing and timer updates before the input listener is dropped.
        /// </summary>
        public static void s_onrbmeasure()
        {

			if (isRbMeasureRunning())
			{
				RbTool tmp = GlobalSingleton.DataModel.getInputListener() as RbTool;
				if (tmp != null)
				{
					GlobalSingleton.DataModel.removeDrawObject(tmp);
					GlobalSingleton.DataModel.removeTimerTarget(tmp);
                }
                GlobalSingleton.DataModel.RemoveInputListenerOfType(typeof(RbTool));

                return;
            }
            RbTool rt = new RbTool();
            GlobalSingleton.DataModel.addDrawObject(rt);
            GlobalSingleton.DataModel.addTimerTarget(rt);
			// The tool is put in the draw and timer lists before it becomes the input listener,
			// with the named cursor file.
			GlobalSingleton.DataModel.SetInputListener(rt, null, "SquareCross.cur");

        }
        public static bool isRbMeasureRunning()
		{
			return GlobalSingleton.DataModel.getInputListener() as RbTool != null;
        }


		partial class RbTool : ENMSelectable, DataModel.DrawListener, DataModel.TimerTarget
		{


			/// <summary>
			/// Last mouse-up position in centimetres; stays null until the first click.
			/// </summary>
			EVector3D p0 = null;
			/// <summary>
			/// Switched between 0 and 1 by Space.
			/// </summary>
			int mode = 0;

			~RbTool()
			{
			}
			
			public override void DrawGL(GLParameters Glp)
			{

				
				// Drawing is deferred to the transparent pass by queuing DrawTransparentGL.
				Glp.transparentDraw.Add(DrawTransparentGL);
			}

			

			/// <summary>
			/// Moves points towards the camera so overlays are not hidden by scene geometry. Values
			/// read from the camera at construction are used for every later call.
			/// </summary>
			public class Mover
			{

				double z;
				bool is2d;

				EVector3D p0;
				double d;
				public Mover(ECamera cam)
				{
					// In 2D the depth is fixed at 10% of the way from camera position to target,
					// e.g. position z 1000 and target z 0 give z = 900.
					is2d = cam.Display2D;
					if (is2d)
					{

						EVector3D Wn = cam.TargetENZ_cm;
						EVector3D Wd = cam.PositionENZ_cm;

						EVector3D ret = (Wn - Wd);
						ret *= 0.1;
						ret += Wd;
						z = ret.z;

					}
					else
					{
						// In 3D points are moved onto a sphere around the camera whose radius is
						// 20% of the camera distance.
						p0 = cam.PositionENZ_cm;
						d = cam.CameraDistance_cm * 0.2;

					}

				}
				public EVector3D movetofront(EVector3D gg)
				{
					if (is2d)
					{
						
						return new EVector3D(gg.x, gg.y, z);
					}
					else
					{
						
						// The camera-to-point offset is rescaled with normalize(d) and re-anchored
						// at the camera, so the point stays on the same line of sight.
						EVector3D d0 = gg - p0;
						d0.normalize(d);						
						
						return d0+p0;
					}

					
				}
			}



			public static void drawTriangle(GLParameters Glp,Mover m, EVector3D p0, EVector3D p1, Color color_lines, Color color_text)
			{
				
				eGl.glColor(color_lines);

				// p3 is set under the higher endpoint at the lower endpoint's height, so the
				// vertical leg always runs from the higher point down and the horizontal leg lies
				// at the lower height.
				bool flipZaxis = p1.z<p0.z;

				EPlane tp;
				EVector3D horizleft;
				// Vertical plane through the camera and p0; the side of it that p1 lies on decides
				// whether the horizontal label is turned by 180°.
				EPlane cp = new EPlane(Glp.Camera.PositionENZ_cm, p0, p0 + new EVector3D(0, 0, -1000));
				EVector3D vertdown;
				EVector3D horright;
				EVector3D diagmid = (p0 + p1) * 0.5;
				EVector3D p3;
				if (flipZaxis)
				{
					p3 = new EVector3D(p0.x, p0.y, p1.z);

					vertdown = (p0+p3)*0.5;

					// Plane through the camera and the vertical leg; the signed distance of the
					// far end of the horizontal leg from it picks left or right alignment for the
					// vertical label, and the opposite one for the slant label.
					tp = new EPlane(Glp.Camera.PositionENZ_cm, p0, p3);

					horizleft = p1;

					horright = (p1 + p3) * 0.5;
				}
				else
				{
					p3 = new EVector3D(p1.x, p1.y, p0.z);		
					
					vertdown = (p1 + p3) * 0.5;

					tp = new EPlane(Glp.Camera.PositionENZ_cm, p1, p3);

					horizleft = p0;

					horright = (p0 + p3) * 0.5;
				}

				EVector3D tt = Glp.Camera.TargetENZ_cm;

				eGl.BeginLineLoop();

				eGl.glVertex(p0 - tt);
				
				eGl.glVertex(p1 - tt);

				eGl.glVertex(p3 - tt);

				eGl.End();


				// The same triangle is filled with translucent black (alpha 50) under the outline.
				eGl.glColor(Color.Black.WithAlpha(50));
				eGl.BeginTriangles();
				eGl.glVertex(p0 - tt);

				eGl.glVertex(p1 - tt);

				eGl.glVertex(p3 - tt);

				eGl.End();
				
				eGl.glColor(Color.Yellow);

				double dih = tp.DistanceToPoint(horizleft);
				// Distances are converted from centimetres to metres; the vertical one keeps its
				// sign (p1 above p0 is positive).
				double dvert = (p1.z - p0.z) * 0.01;
				double dsh = p0.horizontalDistance(p1) * 0.01;
				double dd = p0.Distance(p1) * 0.01;

				vertdown = m.movetofront(vertdown);

				double h = Glp.Camera.LogicSize_cm(20, vertdown);

				// With both points at one height the vertical leg has zero length, so the vertical
				// and slant labels are skipped.
				if (dvert != 0)
				{
					double angle = -Glp.Camera.ZAngle_deg;
					eGl.xAlign hhort = dih < 0 ? eGl.xAlign.Left : eGl.xAlign.Right;

					Glp.DrawText(vertdown, dvert.FormatWithZUnit(), Color.Yellow, h, angle, 0, hhort, eGl.yAlign.Bottom, h * 0.5);


				}
				horright = m.movetofront(horright);

				h = Glp.Camera.LogicSize_cm(20, horright);
				// Bearing is turned into a text angle, e.g. bearing 30° gives 60°, plus 180° when
				// p1 is on the negative side of cp.
				double actangle = 90 - p0.bearingTo(p1);
				if (cp.DistanceToPoint(p1) < 0) actangle += 180;
				eGl.xAlign hhor = eGl.xAlign.Middle;

				Glp.DrawText(horright, dsh.FormatWithZUnit(), Color.Yellow, h, actangle, 0, hhor, eGl.yAlign.Top, h * 0.5);


				if (dvert != 0)
				{
					eGl.xAlign hhort = dih > 0 ? eGl.xAlign.Left : eGl.xAlign.Right;
					diagmid = m.movetofront(diagmid);
					h = Glp.Camera.LogicSize_cm(20, diagmid);
					Glp.DrawText(diagmid, dd.FormatWithZUnit(), Color.Yellow, h, actangle, 0, hhort, eGl.yAlign.Middle, h * 0.5);
				}

				// Endpoint spheres are drawn between CameraLightBeg and CameraLightEnd so they get
				// camera lighting.
				Glp.CameraLightBeg();
				Glp.DrawSphereManip(p0, 1);
				Glp.DrawSphereManip(p1, 1);
				Glp.CameraLightEnd();


			}


			public static void drawGrid(GLParameters Glp,Mover m, EVector3D p0, EVector3D p1, Color color_lines, Color color_text)
			{

				eGl.glColor(color_lines);
				

				// D is the horizontal distance in metres; it is multiplied by 100 again where
				// centimetre positions are built.
				double D = p0.horizontalDistance(p1)*0.01;

				double b = p0.bearingTo(p1);

                // Shift snaps the bearing to 15° steps, e.g. 37° gives round(2.47)·15 = 30°, and
                // moves p1 to the same horizontal distance along the snapped bearing; only the
                // local copy of the reference p1 is reassigned.
                if ((Control.ModifierKeys & Keys.Shift) != 0)
				{
					b = Math.Round(b / 15) * 15;
					EVector3D tmp = new EVector3D(b);
					p1 = p0 + tmp*(D*100);
                }

				
				
				// Reference point at the same horizontal distance from p0 along +y, at p1's
				// height, so the strip p2–p0–p1 shows the angle to the bearing line.
				EVector3D p2 = new EVector3D(p0.x, p0.y + D * 100, p1.z);
				
				

				EVector3D tt = Glp.Camera.TargetENZ_cm;

				eGl.BeginLineStrip();

				eGl.glVertex(m.movetofront(p2) - tt);
				
				eGl.glVertex(m.movetofront(p0) - tt);
				eGl.glVertex(m.movetofront(p1) - tt);


				eGl.End();




				// null is passed for the geodesy, which drawGridCircle does not read.
				drawGridCircle(Glp, m, null,p0, p1,p1.z);



				
				drawText(Glp, m, p1, p0, D, b, "Grid", color_text);
			}




			/// <summary>
			/// Note the parameter order p1, p0. Both points go from centimetre EN to lon/lat and
			/// then to unit sphere vectors, so the arc, the circle and the bearing are worked out
			/// on the sphere.
			/// </summary>
			public static void drawTrue(GLParameters Glp,Mover m, EVector3D p1, EVector3D p0, Color color_lines, Color color_text)
			{
				// Nothing is drawn until both points exist.
				if(p0==null || p1 == null) return;

				eGl.glColor(color_lines);


				SimpleGeodesy g = GlobalSingleton.DataModel.GetGeodesy();

				EVector3D ll0 = g.EN2LonLat_deg(p0*0.01);
				EVector3D ll1 = g.EN2LonLat_deg(p1*0.01);

				EVector3D K0 = LatLonCalculator.getK(ll0);
				EVector3D K1 = LatLonCalculator.getK(ll1);
				

				// D is the central angle in degrees; adding it to p0's latitude gives K2 on p0's
				// meridian at the same angular distance, e.g. points 2° apart put K2 2° north of
				// p0.
				double D = K0.Angle(K1);


				EVector3D K2 = LatLonCalculator.getK(new EVector3D(ll0.x, ll0.y + D, 0));



				double arclen = calculateArcLength(g, K0, K1);


				// The K0–K2 arc is the meridian reference and the K0–K1 arc the measured path.
				drawTrueArc(Glp,m, g, K0, K2,p0.z,p1.z);
				drawTrueArc(Glp,m, g, K0, K1,p0.z,p1.z);

				drawTrueCircle(Glp,m, g,  K0,  K1,  K2,p1.z);

				double tb = calculateTrueBearing(K0, K1,K2);

				
				
				drawText(Glp, m, p1, p0, arclen, tb, "Geographic", color_text);

				
			}


			/// <summary>
			/// The 51 samples lie on the straight chord K0–K1, but getLL only uses direction, so
			/// each maps onto the great circle; samples failing the ll2en round trip are left out
			/// and the strip joins their neighbours.
			/// </summary>
			static void drawTrueArc(GLParameters Glp,Mover m, SimpleGeodesy g, EVector3D K0, EVector3D K1, double z0,double z1)
			{


				eGl.BeginLineStrip();



				int n = 50;
				for (int i = 0; i <= n; i++)
				{
					double r = ((double)i) / n;
					EVector3D kk = LatLonCalculator.getLL((K1 - K0) * r + K0);

					EVector3D p = ll2en(kk, g);
					if (p != null)
					{
						// Height is interpolated linearly, e.g. r = 0.5 between z 0 and 200 gives
						// 100.
						double zi = (z1 - z0) * r + z0;
						EVector3D pp = p*100;
						pp.z = zi;

						
						pp = m.movetofront(pp);
						eGl.glVertex(pp - Glp.Camera.TargetENZ_cm);
					}

				}

				eGl.End();

			}

			


			/// <summary>
			/// Approximates the path length as 50 chords between 51 samples; each sample's unit
			/// vector is scaled by a radius blended from semi-major at the equator to semi-minor at
			/// the poles by |lat|/90, so lat 45 uses the midpoint. Returns NaN without an
			/// ellipsoid.
			/// </summary>
			static double calculateArcLength(SimpleGeodesy g, EVector3D K0, EVector3D K1)
			{
				AlvetroEllipsoid ee = g.exposeEllipsoid();

				if (ee == null)
				{
					return double.NaN;
				}

				double ret = 0;


				EVector3D prev = null;

				int n = 50;
				for (int i = 0; i <= n; i++)
				{
					EVector3D L = LatLonCalculator.getLL((K1 - K0) * i / n + K0);
					EVector3D K = LatLonCalculator.getK(L);

					double p = Math.Abs(L.y) / 90;

					double radius_m = (ee.SemiMinor - ee.SemiMajor) * p + ee.SemiMajor;

					EVector3D Pi = K * radius_m;
					// The first sample only seeds prev.
					if (prev == null)
					{
						prev = Pi;
						continue;
					}

					ret += prev.Distance(Pi);
					prev = Pi;
				}
				return ret;

			}

			/// <summary>
			/// A and B are normals of the meridian plane (K0, KN) and the path plane (K0, K1); the
			/// angle between them is the bearing size, 0 when K1 is due north on the meridian and
			/// 180 when due south. Its sign comes from which side of the meridian plane K1 lies on.
			/// </summary>
			static double calculateTrueBearing(EVector3D K0, EVector3D K1, EVector3D KN)
			{
				EVector3D A = K0.cross(KN);
				EVector3D B = K0.cross(K1);
				EVector3D NP = KN.cross(K0);

				double x3 = A.dot(K1);

				x3 = x3 < 0 ? 1 : -1;

				double R = A.Angle(B);


				R *= x3;


				return R;
			}

			
			/// <summary>
			/// Round trip: lon/lat goes to EN metres and back, and the point is kept only if the
			/// result is within 0.0001 of the input; otherwise null is returned so callers drop
			/// points the projection cannot show.
			/// </summary>
			static EVector3D ll2en(EVector3D ll, SimpleGeodesy g)
			{
				EVector3D ret = g.LonLat2EN_m(ll);

				EVector3D tmp = g.EN2LonLat_deg(ret);

				if (tmp.Distance(ll) < 0.0001)
				{
					return ret;
				}

				return null;
			}
			/// <summary>
			/// Rotates p1−p0 about the vertical axis in 2° steps; 181 samples make the last
			/// coincide with the first, closing the circle. Points are scaled to metres and back to
			/// centimetres, and z is forced to the given height.
			/// </summary>
			static void drawGridCircle(GLParameters Glp,Mover m, SimpleGeodesy g, EVector3D p0, EVector3D p1, double z)
			{

				List<List<EVector3D>> ss = new List<List<EVector3D>>();

				ss.Add(new List<EVector3D>());



				EVector3D rotationAxis = new EVector3D(0, 0, 1);
				EVector3D K1 = p1 - p0;
				int npt = 180;


				for (int i = 0; i <= npt; i++)
				{
					double angle = i * 360.0 / npt;
					EVector3D rr = K1.rotate(angle, rotationAxis) + p0;
					rr.Scale(0.01);



					if (rr != null)
					{
						
						ss.Last().Add(rr);
					}
					else
					{
						
						if(ss.Last().Count>0)
							ss.Add(new List<EVector3D>());


					}


				}
				

				foreach (List<EVector3D> Lec3D in ss)
				{
					


					eGl.BeginLineStrip();

					foreach (EVector3D L in Lec3D)
					{
						EVector3D pp = L * 100;
						pp.z = z;

						pp = m.movetofront(pp);


						eGl.glVertex(pp - Glp.Camera.TargetENZ_cm);
						
					}
					eGl.End();
				}




			}
			/// <summary>
			/// Ticks every 10° around p0 at radius R in centimetres, with larger spheres at
			/// multiples of 30°; the 30° check runs last so it overrides the 10° size.
			/// </summary>
			static void drawTicksGrid(GLParameters Glp,Mover m, EVector3D p0, EVector3D p1, double z)
			{
				double R = p0.horizontalDistance(p1);
				for (int Deg_i = 0; Deg_i < 360; Deg_i += 5)
				{
					int Deg_ii = Deg_i;
					bool more30 = ((Deg_ii % 30) == 0);
					bool more10 = ((Deg_ii % 10) == 0);

					if (more30 || more10)
					{

						EVector3D A = new EVector3D(Deg_ii * 1.0) * R + p0;

						double r = 1d;
						if (more10) r = 0.4;
						if (more30) r = 0.6;


						EVector3D pp = A;
						pp.z = z;

						pp = m.movetofront(pp);
						Glp.DrawSphereManip(pp, r);
					}
				}


			}

			/// <summary>
			/// Same split-strip drawing as the grid circle, but K1 is rotated about K0 on the
			/// sphere, giving the geographic circle through K1 centred on p0; failed round trips
			/// start a new strip so no segment bridges the gap.
			/// </summary>
			static void drawTrueCircle(GLParameters Glp,Mover m, SimpleGeodesy g, EVector3D K0, EVector3D K1, EVector3D KN, double z)
			{

				List<List<EVector3D>> ss = new List<List<EVector3D>>();
				ss.Add(new List<EVector3D>());

				EVector3D rotationAxis = K0;
				int npt = 180;


				for (int i = 0; i <= npt; i++)
				{
					double angle = i * 360.0 / npt;
					EVector3D rr = ll2en(LatLonCalculator.getLL(K1.rotate(angle, rotationAxis)), g);

					

					if (rr != null)
					{
						
						
						ss.Last().Add(rr);
					}
					else
					{
						
						if (ss.Last().Count > 0)
							ss.Add(new List<EVector3D>());


					}

				}


				foreach (List<EVector3D> Lec3D in ss)
				{
					eGl.BeginLineStrip();

					foreach (EVector3D L in Lec3D)
					{
						EVector3D pp = L * 100;
						pp.z = z;

						
						
						pp = m.movetofront(pp);


						eGl.glVertex(pp - Glp.Camera.TargetENZ_cm);

						
					}
					eGl.End();
				}




			}

			/// <summary>
			/// Rounding the angle before the modulus lets fractional steps match, e.g. nn = 72
			/// gives 5° steps with ticks at multiples of 10° and larger ones at 30°.
			/// </summary>
			static void drawTicksTrue(GLParameters Glp,Mover m, SimpleGeodesy g, EVector3D KN, double z, EVector3D axis, int nn)
			{
				for (int i = 0; i < nn; i++)
				{
					double angle = i * 360d / nn;
					int angle_i = (int)Math.Round(angle);

					bool more30 = ((angle_i % 30) == 0);
					bool more10 = ((angle_i % 10) == 0);

					if (more30 || more10)
					{
						EVector3D rr = ll2en(LatLonCalculator.getLL(KN.rotate(angle, axis)), g);
						if (rr != null)
						{
							double r = 1d;
							if (more10) r = 0.4;
							if (more30) r = 0.6;


							EVector3D tmp = rr * 100;
							tmp.z = z;

							tmp = m.movetofront(tmp);
							Glp.DrawSphereManip(tmp, r);
						}
					}
				}


			}


			/// <summary>
			/// Writes the label, the distance (metres) and the bearing (degrees) beside the middle of the line
			/// p0-p1, one under the other, 14 pixels high, in front of the view.
			/// </summary>
			static void drawText(GLParameters Glp, Mover m, EVector3D p1, EVector3D p0, double distance_m, double bearing_deg, string label, Color color)
			{
				var lines = new List<string> { label, EUtil.Format(distance_m, "m"), bearing_deg.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "°" };
				EVector3D mid = m.movetofront((p0 + p1) * 0.5);
				double h = Glp.Camera.LogicSize_cm(14, mid);
				EVector3D at = mid - Glp.Camera.TargetENZ_cm;
				// All lines share one anchor; the offset 0.3h + 1.2h·i stacks them, e.g. h = 10
				// puts the lines at 3, 15 and 27.
				for (int i = 0; i < lines.Count; i++)
					eGl.DrawString(at.x, at.y, at.z, lines[i], 0, 0, h, h * 0.3 + i * h * 1.2, eGl.xAlign.Left, eGl.yAlign.Top, color, false);
			}

			/// <summary>
			/// Empty lines add no height.
			/// </summary>
			static double lineh(string s, double textHeight_cm)
			{
				if (s == "") return textHeight_cm * 0;
				return textHeight_cm;

			}


			

			/// <summary>
			/// Height is the sum of line heights plus spacing between lines, e.g. three 10-high
			/// lines with spacing 2 give 34; the rectangle shifts left by its width for right
			/// alignment, grows by spacing and is drawn as a translucent black quad at y = 5.
			/// </summary>
			static void drawTransparentRectangle(List<String> lines, double textHeight_cm, double spacing, eGl.xAlign HH)
			{

				double width = getTextWidth(lines, textHeight_cm);

				double height = 0;

				for (int i = 0; i < lines.Count; i++)
				{
					height += lineh(lines[i], textHeight_cm);
				}

				
				height = height + (lines.Count-1) * spacing;

				ERectangle r = new ERectangle(0, 0, width, height);
				if (HH == eGl.xAlign.Right)
					r = r.offset(-width, 0);

				r = r.inflate(spacing);
				
				eGl.BeginQuads();
				eGl.glColor(0, 0, 0, 80);
				eGl.glVertex(r.Left, 5, r.Top);
				eGl.glVertex(r.Right, 5, r.Top);
				eGl.glVertex(r.Right, 5, r.Bottom);
				eGl.glVertex(r.Left, 5, r.Bottom);
				eGl.End();

			}
			static double getTextWidth(List<string> lines, double textHeight_cm)
			{
				double ret = 0;
				for (int i = 0; i < lines.Count; i++)
				{
					ret = Math.Max(ret, eGl.getWidth(lines[i], textHeight_cm));
				}
				return ret;
			}
			public void onTick()
			{
			}
			/// <summary>
			/// Escape unregisters the tool and clears the input listener; Space switches mode and
			/// redraws all views. Returning true marks the key as handled.
			/// </summary>
			public override bool OnKeyDown(KeyEventArgs e)
			{

				if (e.KeyCode == Keys.Escape)
				{
					GlobalSingleton.DataModel.removeTimerTarget(this);
					GlobalSingleton.DataModel.removeDrawObject(this);
					GlobalSingleton.DataModel.SetInputListenerToNothing();
					

					return true;
				}
				if (e.KeyCode == Keys.Space)
				{
					mode++;
					if (mode == 2) mode = 0;

					GlobalSingleton.updateAllViews();

					return true;
				}


				return false;


			}
			public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
			{
				p0 = MouseTouchInfo.PositionAlways_cm;
				return true;
			}
		}

	}
}
