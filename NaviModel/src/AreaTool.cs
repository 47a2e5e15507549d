/*
 * Lets the user outline an area in the 3D view and hands the finished boundary, in centimetres, to
 * the subclass's execute. In polygon mode each click adds a vertex and a double-click runs the
 * boundary straight away. In line mode the clicks form a centre line, and a double-click opens a
 * slider that sets the corridor width d_cm; its OK builds, smooths and simplifies the corridor and
 * then runs it. mouseStatus is shared by the mouse handlers, DrawGL and the slider callbacks: 0 is
 * idle, 1 is collecting points, and 2 means a shape is being finished or the slider is open.
 * DrawGL also creates the companion AreaToolForm, whose buttonClick builds the area from selected
 * geometry given in metres.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Utils;

namespace NaviModel
{
    public abstract class AreaTool : ENMSelectable
    {
		public enum AreaMode { polygon, line }
		AreaToolForm f = null;
		public AreaMode areaMode = AreaMode.polygon;
		public bool invert;

        public AreaTool()
        {
            // The starting corridor width is 2% of the camera distance with a floor of 10, so a
            // distance of 2000 gives 40 and a distance of 300 gives 6, which is raised to 10; the
            // slider maximum comes from ten times that width.
            if (GlobalSingleton.glp == null || GlobalSingleton.glp.Camera == null)
			{
				d_cm = 0;
			}
			else
			{
	            d_cm = (int) (GlobalSingleton.glp.Camera.CameraDistance_cm * 0.02);
			}

            if (d_cm < 10)
            {
                d_cm = 10;
            }

            slideMax_cm = (int)Geometry.FindNiceStep(d_cm * 10, 1d);
        }

		/// <summary>
		/// Switching mode throws away the points collected so far, so points clicked in one mode
		/// are never reused in the other; keeping the same mode keeps them.
		/// </summary>
		public void setVars(AreaMode mode, bool invert) {
			this.invert = invert;
			if (mode != areaMode) {
				areaMode = mode;
				m_vPoints_cm = new List<EVector3D>();
			}
		}

        public virtual void CloseTool()
        {
            m_vPoints_cm = new List<EVector3D>();
            this.GetDataModel().SetInputListenerToNothing();
			GlobalSingleton.updateAllViews();
        }

		/// <summary>
		/// A first Escape clears a shape in progress and a second Escape, with no points left,
		/// closes the tool; only Escape is reported as handled.
		/// </summary>
		public override bool OnKeyDown(KeyEventArgs e)
        {
			if (e.KeyData == Keys.Escape) {
				if (m_vPoints_cm.Count > 0) {
		    	    m_vPoints_cm = new List<EVector3D>();
				} else {
					CloseTool();
				}
				return true;
			}
			return false;
        }

		public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
			base.OnMouseDown(Glp, e);
			// The point is captured at mouse-down and added on mouse-up, so the vertex is where
			// the button was pressed; it is null when nothing lies under the cursor.
			tip = MouseTouchInfo.Position_cm;
			return true;
		}

		/// <summary>
		/// Set by a double-click so that its trailing mouse-up does not add a stray point after the
		/// shape is finished.
		/// </summary>
		bool ignoreMouseUpAfterDoubleClick = false;
		public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
			if (ignoreMouseUpAfterDoubleClick) {
				ignoreMouseUpAfterDoubleClick = false;
				return true;
			}
			// While a shape is being finished or the slider is open, clicks add nothing.
			if (mouseStatus == 2) {
				return true;
			}
			if (Glp.m_bClicked == false)
            {
                return true;
            }

			if (tip == null) {
				return true;
			}

            // The first click of a new shape starts a fresh list and enters the collecting state.
            if (mouseStatus == 0)
            {
                m_vPoints_cm = new List<EVector3D>();
                mouseStatus++;
            }

            m_vPoints_cm.Add(tip);

            return true;
        }

		public override bool OnDoubleClick(GLParameters Glp, EventArgs e) {
			ignoreMouseUpAfterDoubleClick = true;
			mouseStatus = 2;
			// Polygon mode runs the boundary at once and resets to idle; line mode stays at status
			// 2 until the slider's OK or close resets it.
			if (areaMode == AreaMode.polygon) {
				mouseStatus = 2;
				runBoundary(m_vPoints_cm);
				m_vPoints_cm = new List<EVector3D>();
				mouseStatus = 0;
			}
			if (areaMode == AreaMode.line) {
				startSlider();
			}
			return true;
		}

		void startSlider() {
			mouseStatus = 2;
			sw = new SliderWindowWithXYValue("Corridor width", 0, slideMax_cm, (int) d_cm, false, 0.01);
			sw.onSliderValueChanged = onScroll;
			sw.onOkClicked = onOk;
			sw.onClose = new SliderWindow.OnClose(onClose);
			MainForm.showFormCentered(sw);
		}

		/// <summary>
		/// Each slider move updates the width and redraws, so DrawGL shows the corridor at the new
		/// width live.
		/// </summary>
		void onScroll(int index, int value) {
			d_cm = value;
			GlobalSingleton.updateAllViews();
		}

		/// <summary>
		/// Simplification tolerance scales with the width: a width of 200 gives a tolerance of 10.
		/// </summary>
		void onOk(int index, int value) {
			List<EVector3D> v = Geometry.createCorridor(d_cm, m_vPoints_cm, 10d);
			v = Geometry.Smooth(v, 4, 5, null);
			v = Geometry.SimplifyPolyline(v, d_cm * 0.05);
			mouseStatus = 2;
			runBoundary(v);
			mouseStatus = 0;
			sw.Close();
		}

		protected void onClose() {
			mouseStatus = 0;
		}

		public override void DrawGL(GLParameters Glp)
        {
			eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit);

			// Created on the first draw and placed 5 px in from the right edge and 80 px up from
			// the bottom edge of the main window.
			if (f == null) {
				f = new AreaToolForm(this);
				var p = GlobalSingleton.MF.Location;
				p.X += GlobalSingleton.MF.Width;
				p.Y += GlobalSingleton.MF.Height;
				p.X -= f.Width;
				p.Y -= f.Height;
				p.X -= 5;
				p.Y -= 80;
				f.StartPosition = FormStartPosition.Manual;
				f.Location = p;
				f.Text = this.ToString() + " - Area";
				f.Show(GlobalSingleton.MF);
			}

			EVector3D p0_cm = Glp.Camera.TargetENZ_cm;
			eGl.PushMatrix();
			EVector3D tip = null;
			// The live cursor position serves as a rubber-band end point only while points are
			// being collected.
			if (mouseStatus == 1) {
				tip = MouseTouchInfo.Position_cm;
			}
			if (areaMode == AreaMode.polygon) {
				// While collecting, the points plus the cursor are drawn as a closed loop;
				// otherwise the stored points are drawn in red at line width 2.
				if (mouseStatus == 1) {
					eGl.BeginLineLoop();
					foreach (var p_cm in m_vPoints_cm) {
							eGl.glVertex(p_cm.x - p0_cm.x, p_cm.y - p0_cm.y, p_cm.z - p0_cm.z);
					}
					if (m_vPoints_cm.Count > 0 && tip != null) {
						eGl.glVertex(tip.x - p0_cm.x, tip.y - p0_cm.y, tip.z - p0_cm.z);
					}
					eGl.End();

				} else {
					eGl.glColor((byte) 255, (byte) 0, (byte) 0);
					eGl.LineWidth(2);
					eGl.drawBoundary(m_vPoints_cm, p0_cm);
				}
			}
			// Line mode previews the corridor at the current width around the clicked points plus
			// the cursor; a null corridor is simply not drawn.
			if (areaMode == AreaMode.line) {
				List<EVector3D> vv_cm = new List<EVector3D>(m_vPoints_cm);
				if (tip != null) {
					vv_cm.Add(tip);
				}
				List<EVector3D> corridor_cm = Geometry.createCorridor(d_cm, vv_cm, 10d);
				if (corridor_cm != null) {
					eGl.BeginLineLoop();
					foreach (var p_cm in corridor_cm) {
							eGl.glVertex(p_cm.x - p0_cm.x, p_cm.y - p0_cm.y, p_cm.z - p0_cm.z);
					}
					eGl.End();
				}
			}

			eGl.PopMatrix();

			eGl.PopAttributes();
		}

		List<EVector3D> m_vPoints_cm = new List<EVector3D>();

		/// <summary>
		/// Selections arrive in metres and are scaled by 100 to centimetres; null is ignored
		/// silently, while an empty list warns the user.
		/// </summary>
		internal void buttonClick(List<List<EVector3D>> vv_m) {
			if (vv_m == null) {
				return;
			}
			if (vv_m.Count == 0) {
				EMessageBox.ShowWarning("Nothing selected", "Area");
				return;
			}
			if (areaMode == AreaMode.polygon) {
				// Polygon mode combines all the selected geometry into one boundary and runs it
				// immediately.
				List<EVector3D> boundary_cm = Geometry.scale(Geometry.createBoundary(vv_m), 100);
				m_vPoints_cm = boundary_cm;
				mouseStatus = 2;
				runBoundary(m_vPoints_cm);
				mouseStatus = 0;
			}
			if (areaMode == AreaMode.line) {
				// Line mode uses only the first selected polyline as the centre line and then asks
				// for the width.
				m_vPoints_cm = Geometry.scale(vv_m[0], 100);
				startSlider();
			}
		}

		void runBoundary(List<EVector3D> boundary_cm)
        {
            if (boundary_cm == null)
            {
                return;
            }

            // Fewer than three points cannot enclose an area, so the user is warned and execute is
            // not called.
            if (boundary_cm.Count < 3)
            {
                EMessageBox.ShowWarning("Boundary had less than 3 points, there is no area.", "Select Boundary");
                return;
            }

            boundary_cm = Geometry.scale(boundary_cm, 1);
            // in GLE, inner boundary is first boundary.
            // on chart, inner boundary is always last boundary.
            if (this.invert)
            {
                Geometry.invertBoundary(boundary_cm);
            }

	        // The point count and every point are logged before the boundary is handed on.
	        if (boundary_cm == null)
	        {
		        GlobalSingleton.LogMessage("FISH664: Boundary is null");
	        }
	        else
	        {
		        GlobalSingleton.LogMessage("FISH664: Number of points in boundary = " + boundary_cm.Count);
		        foreach (EVector3D p in boundary_cm)
		        {
			        GlobalSingleton.LogMessage("FISH664: " + p);
		        }
			}

            this.execute(boundary_cm);
        }

		EVector3D tip;
		int d_cm, slideMax_cm;
		int mouseStatus = 0;
		SliderWindow sw;
        /// <summary>
        /// Receives a boundary in centimetres that has at least three points.
        /// </summary>
        protected abstract void execute(List<EVector3D> area_cm);
    }
}
