/*
 * Lets the user select points of a PointSelectable host in the main view, either by dragging a
 * rectangle or by clicking out a lasso polygon. The mouse handlers collect screen positions. A
 * release while Glp.m_bClicked is set, or while a lasso is in progress, adds a lasso vertex;
 * otherwise the area between press and release becomes a view frustum and the selection happens at
 * once. Closing the lasso, by a double click or a release near its first vertex, sets a flag that
 * DrawGL acts on at the next redraw, selecting with the frustum of the polygon's bounds plus the
 * polygon itself. Enable and Disable switch the camera's mouse rotation and the data model's input
 * listener and manipulator.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.Pointcloud.Database;
using GLParameters = CaltaTec.GLParameters;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using PrimitiveType = OpenTK.Graphics.OpenGL.PrimitiveType;

namespace NaviModel.Pointcloud
{
    public class PointSelectTool : ENMSelectable, Alvetro.Utils.EventSender.Listener, ITool
    {
        public delegate void SelectionChanged();

        /// <summary>
        /// Raised after each rectangle or lasso selection is handed to the host.
        /// </summary>
        public event SelectionChanged OnSelectionChanged;
        private readonly PointSelectable host;
        /// <summary>
        /// Lasso vertices in screen pixels; an empty list means no lasso is in progress.
        /// </summary>
        private List<System.Drawing.Point> selectedPoints2D = new List<System.Drawing.Point>();
        /// <summary>
        /// Press position of a rectangle drag; Point.Empty means none, so a press at exactly 0,0
        /// reads as no drag.
        /// </summary>
        private System.Drawing.Point mouseDownLoc = Point.Empty;
        private System.Drawing.Point mouseLoc2D = Point.Empty;
        /// <summary>
        /// Set when OnMouseUp closes the lasso; DrawGL runs the selection and clears it.
        /// </summary>
        private bool _selectWithPolygon = false;
        /// <summary>
        /// Marks that the next release closes the lasso, set by a double click or by the cursor
        /// coming within 10 pixels of the first vertex.
        /// </summary>
        private bool _lassoCloseToStart  = false;

        public PointSelectTool(PointSelectable host)
        {
            this.host = host;
        }

        public void OnEvent( string name, object args )
        {
        }

        /// <summary>
        /// Turns off left-button camera rotation so left drags draw selections, and registers this
        /// tool as the manipulator.
        /// </summary>
        public void Enable()
        {
            GlobalSingleton.DataModel.SetInputListener(this, null, "SquareCross.cur");
            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = false;
            GetDataModel().SetManipulator(this);
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        /// <summary>A key the data model hands to the active tool; tools that take keys override it.</summary>
        public virtual void HandleLocalKeyEvent(KeyEventArgs e, DataModel dataModel)
        {
        }

        /// <summary>
        /// Clears the host's selection and gives the camera back both rotation buttons.
        /// </summary>
        public void Disable()
        {
            host?.DeselectAllPoints();
            if (GlobalSingleton.glp != null && GlobalSingleton.glp.Camera != null)
            {
                GlobalSingleton.glp.Camera.m_bLeftMouseRotation = true;
                GlobalSingleton.glp.Camera.m_bRightMouseRotation = true;
            }
            GetDataModel().SetManipulator(null);
            GetDataModel().SetInputListenerToNothing();
            IsEnabled = false;
        }

        /// <summary>
        /// Delete rejects the selection on a database cloud and consumes the key; other keys go to
        /// the host and then to the base handler.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && host is DatabasePointcloud dbpc)
            {
                dbpc.onRejectSelection();
                return true;
            }

            host?.OnKeyDown(e);
            return base.OnKeyDown(e);
        }

        /// <summary>
        /// Events from views other than the main one are passed on to the base class's OnMouseMove.
        /// </summary>
        public override bool OnMouseDown( GLParameters Glp, MouseEventArgs e )
        {
            if (Glp != GlobalSingleton.glp)
                return base.OnMouseMove(Glp, e);

            if (e.Button == MouseButtons.Left)
            {
                Glp.Camera.m_bLeftMouseRotation = false;
                // The press starts a rectangle only when no lasso is in progress.
                if (selectedPoints2D.Count == 0)
                {
                    mouseDownLoc = e.Location;
                }
            }

            return false;
        }

        /// <summary>
        /// With a lasso in progress, a double click marks it to close on the next release.
        /// </summary>
        public override bool OnDoubleClick( GLParameters Glp, EventArgs e )
        {
            if (selectedPoints2D.Count > 0)
            {
                _lassoCloseToStart = true;
                return true;
            }

            return base.OnDoubleClick(Glp, e);
        }

        public override bool OnMouseUp( GLParameters Glp, MouseEventArgs e )
        {
            if (Glp != GlobalSingleton.glp)
                return base.OnMouseMove(Glp, e);


            // A release adds a vertex here; with the close flag set it repeats the first vertex
            // instead, which closes the polygon and leaves the selection to DrawGL.
            if (Glp.m_bClicked || selectedPoints2D.Count > 0)
            {
                if (_lassoCloseToStart)
                {
                    selectedPoints2D.Add(selectedPoints2D[0]);
                    _selectWithPolygon = true;
                    // Right-button rotation stays blocked while vertices are being placed and
                    // comes back when the lasso closes.
                    Glp.Camera.m_bRightMouseRotation = true;
                    Glp.updateView();
                    _lassoCloseToStart = false;
                }
                else
                {
                    selectedPoints2D.Add(e.Location);
                    Glp.Camera.m_bRightMouseRotation = false;
                }
            }
            else if (selectedPoints2D.Count == 0)
            {
                if (host != null)
                {
                    var mode = SelectionModes.Normal;
                    // Alt (Keys.Menu) is checked last, so with Shift also held the mode is
                    // Subtract.
                    if (KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed) mode = SelectionModes.Add;
                    if (KeyboardInfo.GetKeyState(Keys.Menu).IsPressed) mode = SelectionModes.Subtract;
                    // The corners are sorted so a drag in any direction gives min and max: a press
                    // at 200,50 and a release at 100,150 give 100,50 to 200,150.
                    EPlane[] frustum = GlobalSingleton.glp.Camera.calculateViewFrustum(Math.Min(mouseDownLoc.X, e.Location.X),
                        Math.Min(mouseDownLoc.Y, e.Location.Y), Math.Max(mouseDownLoc.X, e.Location.X), Math.Max(mouseDownLoc.Y, e.Location.Y));

                    host.SelectPoints(frustum, mode, null);
                    OnSelectionChanged?.Invoke();
                }
            }

            // The drag start is cleared only when a host exists.
            if (mouseDownLoc != Point.Empty)
            {
                if (host != null)
                    mouseDownLoc = Point.Empty;
            }

            Glp.m_bClicked = false;

            return false;
        }

        public override bool OnMouseMove( GLParameters glp, MouseEventArgs e )
        {
            if (glp != GlobalSingleton.glp)
                return base.OnMouseMove(glp, e);

            // The close flag is worked out again on every move.
            _lassoCloseToStart = false;
            mouseLoc2D = e.Location;

            // Snapping needs at least three vertices. Within 10 pixels of the first one (dx 6 and
            // dy 7 give 85, below 100) the cursor snaps to it and the lasso is set to close.
            if (selectedPoints2D.Count > 2)
            {
                var dx = selectedPoints2D[0].X - e.Location.X;
                var dy = selectedPoints2D[0].Y - e.Location.Y;
                if ((dx * dx + dy * dy) < 10*10)
                {
                    mouseLoc2D = selectedPoints2D[0];
                    _lassoCloseToStart = true;
                }
            }


            glp.updateView();
            return base.OnMouseMove(glp, e);
        }

        public override void DrawGL( GLParameters Glp )
        {
            if (Glp != GlobalSingleton.glp)
                return;

            // The lasso selection runs here, on the redraw after OnMouseUp closed it; the frustum
            // spans the polygon's bounding rectangle, and the polygon is passed along with it.
            if (_selectWithPolygon)
            {
                _selectWithPolygon = false;
                if (host != null)
                {
                    var mode = SelectionModes.Normal;
                    if (KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed) mode = SelectionModes.Add;
                    if (KeyboardInfo.GetKeyState(Keys.Menu).IsPressed) mode = SelectionModes.Subtract;

                    var minX = selectedPoints2D.Min((x) => x.X);
                    var maxX = selectedPoints2D.Max((x) => x.X);
                    var minY = selectedPoints2D.Min((x) => x.Y);
                    var maxY = selectedPoints2D.Max((x) => x.Y);

                    EPlane[] frustum = Glp.Camera.calculateViewFrustum(minX,
            minY, maxX, maxY);

                    var polygon = new EPolygon2D(selectedPoints2D.Select((x) => new EVector2D(x.X, x.Y)).ToList());
                    host.SelectPoints(frustum, mode, polygon);

                    OnSelectionChanged?.Invoke();
                    selectedPoints2D.Clear();
                    Glp.updateView();
                }
            }

            // The overlay is drawn in 2D screen coordinates between begin2D and end2D.
            Glp.Camera.begin2D();

            // Rubber-band rectangle from the press point to the cursor.
            if( mouseDownLoc != Point.Empty && mouseLoc2D != Point.Empty )
            {
                OpenTK.Graphics.OpenGL.GL.PushMatrix();
                OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.LineLoop);
                OpenTK.Graphics.OpenGL.GL.Vertex2(mouseDownLoc.X, mouseDownLoc.Y);
                OpenTK.Graphics.OpenGL.GL.Vertex2(mouseDownLoc.X, mouseLoc2D.Y);
                OpenTK.Graphics.OpenGL.GL.Vertex2(mouseLoc2D.X, mouseLoc2D.Y);
                OpenTK.Graphics.OpenGL.GL.Vertex2(mouseLoc2D.X, mouseDownLoc.Y);
                OpenTK.Graphics.OpenGL.GL.End();
                OpenTK.Graphics.OpenGL.GL.PopMatrix();
            }

            // The lasso is drawn as an open line through the vertices and on to the cursor.
            OpenTK.Graphics.OpenGL.GL.PushMatrix();
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.LineStrip);

            foreach (var pnt in selectedPoints2D)
            {
                OpenTK.Graphics.OpenGL.GL.Vertex2(pnt.X, pnt.Y);
            }
            if(mouseLoc2D != Point.Empty)
                OpenTK.Graphics.OpenGL.GL.Vertex2(mouseLoc2D.X, mouseLoc2D.Y);

            OpenTK.Graphics.OpenGL.GL.End();

            // From three vertices on, a stippled line shows the closing edge from the first vertex
            // to the cursor.
            if (selectedPoints2D.Count > 2)
            {
                OpenTK.Graphics.OpenGL.GL.LineStipple(8, (ushort)0xAAAA);
                OpenTK.Graphics.OpenGL.GL.Enable(OpenTK.Graphics.OpenGL.EnableCap.LineStipple);
                OpenTK.Graphics.OpenGL.GL.Color3(85, 85, 85);
                OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.LineStrip);

                OpenTK.Graphics.OpenGL.GL.Vertex2(selectedPoints2D[0].X, selectedPoints2D[0].Y);
                OpenTK.Graphics.OpenGL.GL.Vertex2(mouseLoc2D.X, mouseLoc2D.Y);

                OpenTK.Graphics.OpenGL.GL.End();
                OpenTK.Graphics.OpenGL.GL.Disable(OpenTK.Graphics.OpenGL.EnableCap.LineStipple);
            }

            // A circle around the first vertex shows that the next release closes the lasso; the
            // PopMatrix below undoes the translate.
            if (_lassoCloseToStart && selectedPoints2D.Count > 1)
            {
                OpenTK.Graphics.OpenGL.GL.Translate((float)selectedPoints2D[0].X, (float)selectedPoints2D[0].Y, 0f);
                OpenTK.Graphics.OpenGL.GL.Color3(0.1f, 0.1f, 1.0f);
                Glp.DrawCircle(15d);
            }
            OpenTK.Graphics.OpenGL.GL.PopMatrix();

            Glp.Camera.end2D();
            base.DrawGL(Glp);
        }
    }
}
