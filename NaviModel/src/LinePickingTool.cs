/*
 * Lets the user build a polyline in centimetre coordinates by clicking points in a GL view, and
 * draws the collected points plus a rubber-band tip that follows the mouse. DrawGL refreshes that
 * tip every frame and opens a LinePickingForm on its first call. OnMouseUp appends the tip as a
 * new point, and a double click calls execute, which by default only closes the tool. Escape first
 * clears the picked points, and a second Escape with an empty list closes the tool.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    public class LinePickingTool : ENMSelectable
    {
        /// <summary>
        /// Picked vertices; the moving tip is not part of this list until a click adds it.
        /// </summary>
        protected List<EVector3D> m_vPoints_cm = new List<EVector3D>();

        /// <summary>
        /// Mouse position captured by the last DrawGL call; OnMouseUp adds this same reference, so
        /// a click before any frame has been drawn adds nothing.
        /// </summary>
        private EVector3D tip = null;
        /// <summary>
        /// Environment.TickCount at the last double click, read by OnMouseUp.
        /// </summary>
        private int doubleClickTime;
        private LinePickingForm f;

        protected void CloseTool()
        {
            GetDataModel().SetInputListenerToNothing();
        }
        
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == System.Windows.Forms.Keys.Escape)
            {
                if (m_vPoints_cm.Count > 0)
                {
                    m_vPoints_cm.Clear();
                }
                else
                {
                    this.CloseTool();
                }
            }
            return true;
        }

        private bool editMode = true;
        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            if (!editMode) return true;

            if(Glp.m_bClicked)
            {
                // A mouse-up within 500 ms of the last double click is ignored, so finishing the
                // line does not also append one more point.
                if (System.Environment.TickCount - this.doubleClickTime < 500)
                {
                    return true;
                }

                if (this.tip != null)
                    m_vPoints_cm.Add(this.tip);

            }
            return true;
        }

        public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
        {
            if (!editMode) return true;
            
            doubleClickTime = Environment.TickCount;

            execute();

            return true;
        }

        public void useLine(List<EVector3D> v_m)
        {
            // Replaces any picked points with the scaled input list and finishes at once, without
            // interactive picking.
            this.m_vPoints_cm = Geometry.scale(v_m, 100);
            execute();
        }


        /// <summary>
        /// Base action only ends the tool; an override can read the points, for example through
        /// getRubberLine, before calling this.
        /// </summary>
        public virtual void execute()
        {
            CloseTool();
        }

        public override void DrawGL(GLParameters Glp)
        {

            //this vector is used to subtract the screen coordinates
            EVector3D vscreen = Glp.Camera.TargetENZ_cm;

            // The form is created once, on the first draw, and is kept for the tool's lifetime.
            if (f == null)
            {
                f = new LinePickingForm(this);
                // place the form at the lower right corner of the main form
                Point location = GlobalSingleton.MF.Location;
                location.X += GlobalSingleton.MF.Width;
                location.Y += GlobalSingleton.MF.Height;
                location.X -= f.Width;// we need the full size, not the client size
                location.Y -= f.Height;// and full size, not client size
                location.X -= 5;// to account for borderwidth
                location.Y -= 30;// to account for topbar and window edge
                f.StartPosition = FormStartPosition.Manual;
                f.Location = location;
                f.Text = this.ToString() + " - Pick Line";
                f.Show(GlobalSingleton.MF);

            }
            
            CaltaTec.eGl.BeginLineStrip();
                foreach (EVector3D v in this.m_vPoints_cm)
                {
                    // Vertices are sent relative to the camera target, e.g. point (1000, 500, 0)
                    // with target (900, 500, 0) is drawn at (100, 0, 0).
                    CaltaTec.eGl.glVertex(v.x - vscreen.x, v.y - vscreen.y, v.z - vscreen.z);
                }
                // Reset each frame so a stale position is never clicked in after editing stops or
                // the mouse position is unavailable.
                tip = null;
                if (editMode)
                {
                    tip = MouseTouchInfo.PositionAlways_cm;
                    if (tip != null)
                    {
                        CaltaTec.eGl.glVertex(tip.x - vscreen.x, tip.y - vscreen.y, tip.z - vscreen.z);
                    }
                }
            CaltaTec.eGl.End();

        }




        protected List<EVector3D> getRubberLine()
        {
            // Returns a copy of the picked points plus the current tip, so callers cannot alter
            // m_vPoints_cm through it.
            List<EVector3D> res = new List<EVector3D>(m_vPoints_cm);
            if (tip != null)
            {
                res.Add(tip);
            }
            return res;
        }

        public override string GetTypeName()
        {
            return "LinePickingTool";
        }

    }

}
