/*
 * Builds a 3D polyline interactively from mouse input, starting at a given point. StartDigitizing
 * must run first. Each mouse move then casts the camera's mouse ray onto one of three surfaces,
 * chosen by toggle flags: a horizontal plane, a camera-facing vertical plane, or a vertical plane
 * where only height is kept. The hit goes into m_InsertionPoint and is snapped to a grid anchored
 * at the first point, then to objects and an optional endpoint. Keyboard shortcuts flip the mode
 * flags, and DrawGL renders the matching helper grid and shortcut help. Escape, double-click or
 * deselection ends editing, assigns the guid and fires the callback once.
 */
using Alvetro;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ROV_Protocols;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;



namespace NaviModel.MissionPlan.GeoFenceManagement
{
    /// <summary>
    /// A digitization tool to draw a polyline in 3D space.
    /// </summary>
    internal sealed class DigitizationPolyline : EDigitizedLine, IRoute
    {
        /// <summary>
        /// Maps each trigger key to its shortcut; because it is keyed by Keys alone, a key can
        /// carry only one shortcut, and OnKeyDown checks the modifier separately.
        /// </summary>
        private Dictionary<Keys, DigitizationShortcut> shortcuts;
        private EVector3D verticalBegginPosition;
        /// <summary>
        /// Plane the mouse ray is cast onto in vertical modes; plane mode rebuilds it on every
        /// move, line mode builds it once and keeps it, and leaving vertical mode sets it back to
        /// null.
        /// </summary>
        private EPlane verticalPlane;
        /// <summary>
        /// Selects horizontal versus vertical digitization in OnMouseMove and the horizontal versus
        /// profile grid in DrawGL.
        /// </summary>
        private bool verticalToggled;
        private bool isDigitizing;
        private bool horizontalGimbalLock;
        private bool verticalGimbalLock;
        /// <summary>
        /// Single switch behind both grid-disabled flags; when set, no grid is drawn and vertical
        /// mode digitizes along a vertical line instead of on a plane.
        /// </summary>
        private bool toggleDrawGrid;
        private bool isHorizontalGridDisabled;
        private bool isVerticalGridDisabled;
        private EVector3D verticalNormalVector;
        /// <summary>
        /// Camera heading in degrees last used for the plane normal; NaN until plane-mode
        /// digitization first reads it, and DrawProfileGrid rotates the grid by it.
        /// </summary>
        private double cameraAngle = double.NaN;
        /// <summary>
        /// Column vector (0, 1, 0) that is turned about the vertical axis by the camera angle to
        /// give the vertical plane's normal.
        /// </summary>
        private EMatrix UnitHorizontalPlanVector = new EMatrix(3, 1) { 0, 1, 0 };
        /// <summary>
        /// Static, so all instances share it; DrawGL sets it to the first point while horizontal
        /// digitization is active.
        /// </summary>
        private static EVector3D anchorPoint = new EVector3D();
        /// <summary>
        /// When set, VerticalPlaneDigitization keeps the previous normal instead of following the
        /// camera, so the plane stays fixed while the view rotates.
        /// </summary>
        private bool lockVerticalGrid;
        /// <summary>
        /// Optional point the cursor snaps onto when close; stays null when only the shorter
        /// constructor is used.
        /// </summary>
        private EVector3D wantedEndpoint;
        /// <summary>
        /// Static, so toggling it through SnapToWP affects every instance.
        /// </summary>
        public static bool IsSnappingToWP = false;
        /// <summary>
        /// Copied into EModel.Id only when editing finishes.
        /// </summary>
        private Guid guid;
        private Action<IRoute> OnFinishedCallback;

        /// <summary>
        /// Seeds the point list with the start point, which then anchors every plane, grid and snap
        /// computation; isDigitizing stays false until StartDigitizing is called.
        /// </summary>
        public DigitizationPolyline(string name, Guid guid, EVector3D startPoint, Action<IRoute> OnFinishedCallback, bool startDigitizing = true)
        {
            EModel.Name = name;
            this.guid = guid;
            m_vPointList_cm.Add(startPoint);
            this.OnFinishedCallback = OnFinishedCallback;
            ChangeLegendPosition();
            AddDigitizationShortcuts();
        }

        /// <summary>
        /// Runs the other constructor, then records the endpoint that SnapToObjects pulls the
        /// cursor onto.
        /// </summary>
        public DigitizationPolyline(string name, Guid guid, EVector3D startPoint, EVector3D wantedEndPoint, Action<IRoute> OnFinishedCallback, bool startDigitizing = true) : this(name, guid, startPoint, OnFinishedCallback, startDigitizing)
        {
            wantedEndpoint = wantedEndPoint;
        }

        /// <summary>
        /// Flips a static flag, so the change applies to every instance.
        /// </summary>
        public static void SnapToWP()
        {
            IsSnappingToWP = !IsSnappingToWP;
        }

        /// <summary>
        /// Sets the text and position alignment of the message legend on the 3D view node's
        /// parameters.
        /// </summary>
        private void ChangeLegendPosition()
        {
            NM3DViewNode nM3DViewNode = GlobalSingleton.DataModel.getSelectable<NM3DViewNode>();
            nM3DViewNode.glp.m_nMessageLegendTextAlignmentX = 0;
            nM3DViewNode.glp.m_nMessageLegendTextAlignmentY = 2;
            nM3DViewNode.glp.m_nMessageLegendPosAlignmentX = 0;
            nM3DViewNode.glp.m_nMessageLegendPosAlignmentY = 2;
        }

        private void AddDigitizationShortcuts()
        {
            // Escape and T are registered with Keys.None as modifier; V and D expect Shift, L
            // expects Control.
            shortcuts = new Dictionary<Keys, DigitizationShortcut>
            {
                { Keys.V, new DigitizationShortcut("Toggle vertical mode", "Toggles vertical mode", ToggleVerticalMode, Keys.V, Keys.Shift, true) },
                { Keys.L, new DigitizationShortcut("Lock vertical grid", "Locks the vertical grid", LockVerticalGrid, Keys.L, Keys.Control, true) },
                { Keys.Escape, new DigitizationShortcut("Finish editing", "Finishes the digitization", FinishEditing, Keys.Escape, Keys.None, true) },
                { Keys.D, new DigitizationShortcut("Toggle drawing grid", "Toggles drawing grid", ToggleDrawingGrid, Keys.D, Keys.Shift, true) },
                { Keys.T, new DigitizationShortcut("Move to last point", "Moves to last point",MoveToLastPoint, Keys.T, Keys.None,true)}
            };
        }
        private void FinishEditing()
        {
            // Escape, double-click and deselection can all reach this, and the guard lets the
            // listener reset and the callback run once per StartDigitizing.
            if (!isDigitizing)
                return;
            GlobalSingleton.DataModel.SetInputListenerToNothing();
            isDigitizing = false;
            // The id is assigned only here, so GetGuid returns the given guid only after editing
            // has finished.
            EModel.Id = guid;
            // The callback is invoked directly, so the constructor must receive a non-null one.
            OnFinishedCallback(this);

        }
        /// <summary>
        /// Only plane mode reads the lock; horizontal and line digitization ignore it.
        /// </summary>
        private void LockVerticalGrid()
        {
            lockVerticalGrid = !lockVerticalGrid;
        }
        private void ToggleVerticalMode()
        {
            verticalToggled = !verticalToggled;
            // Leaving vertical mode also drops the lock and the plane, so the next vertical
            // session starts from the current camera heading.
            if (!verticalToggled)
            {
                lockVerticalGrid = false;
                verticalPlane = null;
            }
        }
        private void MoveToLastPoint()
        {
            GLParameters glp = GlobalSingleton.glp;
            ECamera camera = glp?.Camera;
            // Centres the camera on the first element of the point list, the point all grids and
            // planes are anchored to; with no camera nothing happens.
            camera?.SetTarget(m_vPointList_cm.First());
        }
        private void ToggleDrawingGrid()
        {
            // Both grid flags follow the one toggle and stay equal; in vertical mode this also
            // switches OnMouseMove between plane and line digitization.
            toggleDrawGrid = !toggleDrawGrid;
            isHorizontalGridDisabled = toggleDrawGrid;
            isVerticalGridDisabled = toggleDrawGrid;
        }
        public override void SetSelected(bool bSelected)
        {
            base.SetSelected(bSelected);

            // Losing selection ends digitization; FinishEditing's guard makes this a no-op when
            // not digitizing.
            if (!bSelected) FinishEditing();
        }

        public override bool OnDoubleClick(GLParameters Glp, System.EventArgs e)
        {
            if (isDigitizing)
                FinishEditing();

            return base.OnDoubleClick(Glp, e);
        }
        public override bool OnKeyDown(KeyEventArgs e)
        {
   
            var key = e.KeyCode;

            // Unmapped keys are reported as handled without reaching the base class.
            if (!shortcuts.ContainsKey(key))
                return true;

            var shortcut = shortcuts[key];

            if (shortcut.HasModifier)
            {
                // HasFlag only checks that the required modifier is among those held, so
                // Ctrl+Shift+V still toggles vertical mode, while V alone does nothing yet still
                // reaches the base handler.
                if (e.Modifiers.HasFlag(shortcut.ModifierKey))
                    shortcut.Action();
            }
            else
            {
                shortcut.Action();
            }
            // Mapped keys are passed to the base class whether or not the action ran.
            base.OnKeyDown(e);
            return true;
        }

        public override bool OnMouseMove(GLParameters glp, MouseEventArgs e)
        {
            if (isDigitizing)
            {
                // Vertical mode uses the camera-facing plane, or the height-only line when the
                // grids are disabled; otherwise the horizontal plane at the start height is used.
                if (verticalToggled)
                {
                    if (isVerticalGridDisabled)
                    {
                        VerticalLineDigitization(glp);
                    }
                    else
                    {
                        VerticalPlaneDigitization(glp);
                    }
                }
                else
                {
                    HorizontalDigitization(glp);
                }
                // Runs after the mode step, so object and endpoint snapping override the
                // grid-snapped point.
                SnapToObjects(glp);
            }
            return true;
        }
        private void SnapToObjects(GLParameters glp)
        {
            // Holding Shift bypasses object and endpoint snapping, just as it bypasses grid
            // snapping.
            if (KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed) return;

            if (MouseTouchInfo.Selectable != null)
            {
                // When the mouse is over a selectable object, its picked position replaces the
                // digitized point.
                m_InsertionPoint = MouseTouchInfo.Position_cm;
            }

            if (wantedEndpoint != null)
            {
                double closeTol = 50;// 0.5m
                // Tolerance is half of what LogicSizeFast_cm returns for 50 at the endpoint, so
                // the capture zone follows zoom and depth.
                double range = glp.Camera.LogicSizeFast_cm(closeTol, wantedEndpoint) * 0.5;
                // Compares squared distances from the endpoint to the mouse ray to avoid a square
                // root; because it runs after object snapping, it wins over it.
                if(wantedEndpoint.SquaredDistanceToLine(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection) <= range * range)
                {
                    m_InsertionPoint = wantedEndpoint;
                }
            }
        }
        private void HorizontalDigitization(GLParameters glp)
        {
            // The plane passes through the first point with an up normal, so digitized points keep
            // that point's height.
            EPlane horizontalPlane = new EPlane(m_vPointList_cm.First(), new EVector3D(0, 0, 1.0));

            // When the camera Z axis is nearly horizontal (|z| below 0.2), the update is skipped
            // and m_InsertionPoint keeps its previous value.
            if (Math.Abs(glp.Camera.m_CamZ.z) < 0.2)
            {
                horizontalGimbalLock = true;
                return;
            }

            horizontalGimbalLock = false;
            // RayIntersection3D writes the hit into m_InsertionPoint by reference; if the ray
            // misses, no snapping or index update follows.
            if (horizontalPlane.RayIntersection3D(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, ref m_InsertionPoint))
            {
                if (horizontalGimbalLock)
                {
                    return;
                }

                // SnapToGrid edits the vector in place, which reaches m_InsertionPoint because
                // EVector3D is a reference type.
                SnapToGrid(glp, m_InsertionPoint, false);
                m_nInsertionIndex = m_nCurrentPoint;
                // With no current point (-1), the insertion goes to index 0.
                if (m_nCurrentPoint == -1) m_nInsertionIndex = 0;
            }
        }
        private void VerticalPlaneDigitization(GLParameters glp)
        {
            verticalBegginPosition = m_vPointList_cm.First();
            // The normal follows the camera heading on every move unless the lock is on and a
            // normal already exists. Example: at a heading of 0 degrees the normal is (0, 1, 0),
            // and the plane is the vertical x–z plane through the start point.
            if (verticalNormalVector == null || !lockVerticalGrid)
            {
                cameraAngle = glp.Camera.ZAngle_deg;
                verticalNormalVector = (EVector3D)(Utility.R_z(Utility.Convert.DegToRad(-cameraAngle)) * UnitHorizontalPlanVector);
            }
            verticalPlane = new EPlane(verticalBegginPosition, verticalNormalVector);

            // With the camera Z axis nearly vertical (|z| above 0.9), the cursor is parked on the
            // first point instead of intersecting the plane.
            if (Math.Abs(glp.Camera.m_CamZ.z) > 0.9)
            {
                verticalGimbalLock = true;
                m_InsertionPoint = m_vPointList_cm.First();
                return;
            }

            verticalGimbalLock = false;
            var camSource = glp.Camera.MouseRaySource;
            var camDir = glp.Camera.MouseRayDirection;
            EVector3D intersectionPoint = null;

            if (verticalPlane.RayIntersection3D(camSource, camDir, ref intersectionPoint))
            {
                if (verticalGimbalLock)
                {
                    return;
                }

                var up = new EVector3D(0, 0, 1.0);
                var p = (intersectionPoint - verticalPlane.m_P);
                var backToOrigin = new EVector3D(verticalBegginPosition);
                backToOrigin = backToOrigin + p;

                m_InsertionPoint = backToOrigin;
                // Vertical snapping happens in the plane's own frame, so both in-plane directions
                // are rounded.
                SnapToGrid(glp, m_InsertionPoint, true);
                m_nInsertionIndex = m_nCurrentPoint;
                if (m_nCurrentPoint == -1) m_nInsertionIndex = 0;

            }
        }
        private void SnapToGrid(GLParameters glp, EVector3D p, bool vertical)
        {
            // Shift held disables grid snapping and leaves the raw intersection.
            if (KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed) return;

            double ratio = (double)glp.Camera.m_nWindowSizeX_px / (double)glp.Camera.m_nWindowSizeY_px;

            //Screen view.
            double ExtendsZ = glp.Camera.LogicSize_cm(glp.Camera.m_nWindowSizeY_px, glp.Camera.TargetENZ_cm) * glp.StaticPar.profileGridSize;
            double ExtendsX = ExtendsZ * ratio;

            double xyUnitScale = GlobalUnitScheme.GetXYUnitScale();

            // The step is derived from the view just as DrawHorizontalGrid does, and the smaller
            // of the height-based and width-based nice steps is kept. Example: ExtendsZ 3000 cm
            // and ratio 1.5 give bases 200 and 300, and the lower nice step of the two wins.
            double XMax = ExtendsZ / 15; //Adjust the number of ticks generated on the screen to get a nicer smoother curve to represent the Profile.
            double step = Geometry.FindNiceStep(XMax, xyUnitScale);
            double step_X = Math.Min(Geometry.FindNiceStep(XMax * ExtendsX / ExtendsZ, xyUnitScale), step);

            double x0 = 0;
            double y0 = 0;
            double dx = 0;
            double dy = 0;

            // Snapping is relative to the first point, so that point always lies on a grid node.
            if (m_vPointList_cm.Count > 0)
            {
                if (vertical)
                {
                    // The first point and p are both moved into the plane's local frame, where x
                    // and y span the plane and z lies along the normal.
                    var localVert = ComputePlaneTransformation(verticalPlane);
                    EMatrix xVert = new EMatrix(4, 1);
                    xVert[0, 0] = m_vPointList_cm.First().x;
                    xVert[0, 1] = m_vPointList_cm.First().y;
                    xVert[0, 2] = m_vPointList_cm.First().z;
                    xVert[0, 3] = 1;
                    xVert = (EMatrix)SE3.invH(localVert) * xVert;
                    EMatrix pVert = new EMatrix(4, 1);
                    pVert[0, 0] = p.x;
                    pVert[0, 1] = p.y;
                    pVert[0, 2] = p.z;
                    pVert[0, 3] = 1;
                    pVert = (EMatrix)SE3.invH(localVert) * pVert;
                    dx = pVert[0, 0] - xVert[0, 0];
                    dy = pVert[0, 1] - xVert[0, 1];

                    // Offsets are rounded to whole steps; Math.Round sends ties to even, so 2.5
                    // steps become 2. The local z of p is kept as is.
                    pVert[0, 0] = xVert[0, 0] + (Math.Round(dx / step_X) * step_X);
                    pVert[0, 1] = xVert[0, 1] + (Math.Round(dy / step_X) * step_X);

                    // Back to world coordinates and written into p, which is the caller's
                    // m_InsertionPoint.
                    var wtv = (EMatrix)localVert * pVert;
                    p.x = wtv[0, 0];
                    p.y = wtv[0, 1];
                    p.z = wtv[0, 2];
                }
                else
                {
                    // Horizontal snapping rounds the x and y offsets from the first point and
                    // leaves z alone. Example: first x 100, p.x 347 and step 50 give dx 247, or
                    // 4.94 steps, rounded to 5, so p.x becomes 350.
                    x0 = m_vPointList_cm[0].x;
                    y0 = m_vPointList_cm[0].y;
                    dx = p.x - x0;
                    dy = p.y - y0;
                    p.x = x0 + (Math.Round(dx / step_X) * step_X);
                    p.y = y0 + (Math.Round(dy / step_X) * step_X);
                }
            }
        }
        /// <summary>
        /// Builds a local-to-world transform whose origin is the plane point, with axes U and W in
        /// the plane and N along the normal, using the usual cross product.
        /// </summary>
        private SE3.TF ComputePlaneTransformation(EPlane vertPlane)
        {
            // Divides by the length of the verticalPlane field's normal; the only caller passes
            // that same plane, so this yields a unit normal.
            EVector3D tempN = vertPlane.m_N / verticalPlane.m_N.Length;
            EVector3D tempV = new EVector3D(1.0, 0, 0);

            // The helper axis must not be parallel to the normal, or the cross product would
            // vanish; X is swapped for Y when they are within about 8 degrees.
            if (Math.Abs(tempN.dot(tempV)) > 0.99)
                tempV = new EVector3D(0.0, 1.0, 0);

            // Example: normal (0, 1, 0) gives U = X × N = (0, 0, 1) and W = N × U = (1, 0, 0), so
            // local x points straight up and local y is world x.
            EVector3D tempU = tempV.cross(tempN);
            tempU /= tempU.Length;
            EVector3D tempW = tempN.cross(tempU);

            SE3.TF localToWorldTransfomation = new SE3.TF();
            EMatrix tempPos = new EMatrix(4, 1);
            tempPos[0, 0] = vertPlane.m_P.x;
            tempPos[0, 1] = vertPlane.m_P.y;
            tempPos[0, 2] = vertPlane.m_P.z;
            tempPos[0, 3] = 1;
            // The position is the plane point in homogeneous form; the following statements store
            // U, W and N in the rotation block in that order.
            localToWorldTransfomation.pos = tempPos;
            ((EMatrix)localToWorldTransfomation).block(3, 1)[0, 0] = new EMatrix(tempU, true).t();
            ((EMatrix)localToWorldTransfomation).block(3, 1)[0, 1] = new EMatrix(tempW, true).t();
            ((EMatrix)localToWorldTransfomation).block(3, 1)[0, 2] = new EMatrix(tempN, true).t();

            return localToWorldTransfomation;
        }

        /// <summary>
        /// Digitizes along the vertical through the start point: the mouse ray is cast onto a
        /// camera-facing vertical plane, and only the height of the hit is kept.
        /// </summary>
        private void VerticalLineDigitization(GLParameters glp)
        {
            var camSource = glp.Camera.MouseRaySource;
            var camDir = glp.Camera.MouseRayDirection;
            EVector3D intersectionPoint = null;

            // Built once per vertical session and reused until ToggleVerticalMode clears it; plane
            // mode overwrites it too, so switching from plane to line mode reuses the last plane.
            if (verticalPlane == null)
            {
                verticalBegginPosition = m_vPointList_cm.First();
                var verticalPlanePoint = new EVector3D(verticalBegginPosition);
                var verticalPlaneDirection = new EVector3D(glp.Camera.m_CamZ);

                // With a steep camera no plane is created and nothing is updated; creation is
                // retried on the next move.
                if (Math.Abs(verticalPlaneDirection.z) > 0.85)
                    return;

                // Flattening the camera direction gives a vertical plane facing the viewer;
                // ComputePlaneTransformation normalizes it later.
                verticalPlaneDirection.z = 0;
                verticalPlane = new EPlane(verticalPlanePoint, verticalPlaneDirection);
            }

            if (Math.Abs(glp.Camera.m_CamZ.z) > 0.85)
            {
                verticalGimbalLock = true;
                return;
            }

            verticalGimbalLock = false;
            
            if (verticalPlane.RayIntersection3D(camSource, camDir, ref intersectionPoint))
            {
                if (verticalGimbalLock)
                {
                    return;
                }

                var up = new EVector3D(0, 0, 1.0);
                var p = (intersectionPoint - verticalPlane.m_P);
                // Height is the vertical component of the offset from the plane point, so sideways
                // mouse motion has no effect. Example: a hit 120 cm above the start point puts the
                // cursor at start.z + 120.
                var verticalHeight = p.dot(up);
                var verticalLine = new EVector3D(verticalBegginPosition);
                verticalLine.z += verticalHeight;
                m_InsertionPoint = verticalLine;
                // With a horizontal normal, one local axis is vertical and the other horizontal
                // with zero offset, so snapping here only rounds the height to whole steps.
                SnapToGrid(glp, m_InsertionPoint, true);
                m_nInsertionIndex = m_nCurrentPoint;
                if (m_nCurrentPoint == -1) m_nInsertionIndex = 0;
            }
        }

        public override void DrawGL(GLParameters glp)
        {
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.LineBit);
            
            double Max_XY = Math.Max(glp.Camera.screenWidth_m, glp.Camera.screenHeight_m) * 100 / GridStyler.max_ticks * 0.01;
            var XMax = GlobalUnitScheme.GetXYValueInMeter(Geometry.FindNiceStep(GlobalUnitScheme.GetXYValue(Max_XY), 1));

            if (isDigitizing)
            {
                if (verticalToggled == false)
                {
                    // The horizontal grid is drawn around the first point while digitizing;
                    // Shift+D hides it.
                    if (!isVerticalGridDisabled)
                    {
                        DrawHorizontalGrid(glp, m_vPointList_cm.First());
                    }
                    anchorPoint = m_vPointList_cm.First();
                }
                else if (!isHorizontalGridDisabled)
                {
                    // The profile grid is drawn only in plane mode, since line mode and a hidden
                    // grid share the same flag.
                    DrawProfileGrid(glp, m_vPointList_cm.First());
                }
            }
            // The base class draws the line itself with this stipple inside the pushed attributes.
            eGl.LineStrippleAAAA();
            base.DrawGL(glp);
            eGl.PopAttributes();

            // A separate attribute push keeps the line width set for the help text from leaking
            // out.
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.LineWidth(getCurrentLineWidth(this));
            DrawShortcuts(glp);
            eGl.PopAttributes();
        }

        /// <summary>
        /// Adds one legend message per drawable shortcut on each draw, formatted like "Shift+V:
        /// description", or "Escape: description" when no modifier applies.
        /// </summary>
        private void DrawShortcuts(GLParameters glp)
        {
            foreach (var shortcut in shortcuts.Values)
            {
                if (!shortcut.ShouldDraw) continue;

                if (shortcut.HasModifier)
                {
                    glp.AddMessage($"{shortcut.ModifierKey}+{shortcut.Shortcut}: {shortcut.Description}");
                }
                else
                {
                    glp.AddMessage($"{shortcut.Shortcut}: {shortcut.Description}");
                }
            }
        }
        /// <summary>
        /// Draws a labelled square grid centred on zeroPoint in the horizontal plane, widened as
        /// needed to keep the cursor inside; labels are offsets from zeroPoint in display units.
        /// </summary>
        public void DrawHorizontalGrid(GLParameters glp, EVector3D zeroPoint)
        {
            double ObjX = 0;
            double ObjZ = 0;
            double xRelative = 0;
            double yRelative = 0;
            if (m_InsertionPoint != null)
            {
                // ObjX and ObjZ hold the cursor's horizontal offsets from zeroPoint, with ObjZ
                // carrying the y offset.
                ObjX = m_InsertionPoint.X - zeroPoint.X;
                xRelative = 0.5 * ObjX;
                ObjZ = m_InsertionPoint.Y - zeroPoint.Y;
                yRelative = 0.5 * ObjZ;
            }

            //EASTING MARKINGS
            ECamera camera = glp.Camera;
            var target = camera.TargetENZ_cm;

            //Drawing the grid
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.PushMatrix();
            // Drawing is relative to the camera target, so the matrix is first shifted to
            // zeroPoint; the 90 degree turn about X lays the local x–z grid flat in the world x–y
            // plane.
            eGl.glTranslate(-camera.TargetENZ_cm + zeroPoint);
            //Turning this by 90 degrees (counterclockwise)
            eGl.Rotate(90d, 1d, 0d, 0d);

            //Screen view.
            double ratio = (double)camera.m_nWindowSizeX_px / (double)camera.m_nWindowSizeY_px;
            // Base extent is the view height in cm at the target scaled by profileGridSize, and
            // the width follows the window aspect ratio.
            double ExtendsZ = camera.LogicSize_cm(camera.m_nWindowSizeY_px, camera.TargetENZ_cm) * glp.StaticPar.profileGridSize;
            double ExtendsX = ExtendsZ * ratio;
            var _ExtendsZ = ExtendsZ;
            var _ExtendsX = _ExtendsZ * ratio;

            // If the cursor would fall outside, the extent grows to three times its offset.
            // Example: offset 400 with half-width 500 tests 500 < 600, so the width becomes 1200
            // and the cursor keeps a 200 margin.
            if (_ExtendsX * .5 < Math.Abs(ObjX) + Math.Abs(xRelative)) _ExtendsX = 2 * (Math.Abs(ObjX) + Math.Abs(xRelative));
            if (_ExtendsZ * .5 < Math.Abs(ObjZ) + Math.Abs(yRelative)) _ExtendsZ = 2 * (Math.Abs(ObjZ) + Math.Abs(yRelative));

            double x0 = 0;
            double z0 = 0;
            double x = x0;
            double z = z0;
            double XMax = _ExtendsX / 2;
            double ZMax = _ExtendsZ / 2;
            double ZMin = z - ZMax;
            double ZMax2 = z + ZMax;
            double XMin = x - XMax;
            double XMax2 = x + XMax;

            //Size shrinking of the levels texts (dynamic shrink based on zoom)
            double size_shrink = 12 * camera.CameraDistance_cm / camera.k;

            int marking_mode = 0;

            eGl.LineWidth(2.0f);
            eGl.glColor((byte)255, (byte)255, (byte)255);
            eGl.BeginLineLoop();
            eGl.glVertex(-XMax, 0, -ZMax);
            eGl.glVertex(-XMax, 0, ZMax);
            eGl.glVertex(XMax, 0, ZMax);
            eGl.glVertex(XMax, 0, -ZMax);
            eGl.End();

            eGl.LineWidth(1.5f);
            double xyUnitScale = GlobalUnitScheme.GetXYUnitScale();
            // Tick spacing uses the unenlarged extents, so growing the grid adds lines instead of
            // spreading them.
            double ta = ExtendsZ / 15; //Adjust the number of ticks generated on the screen to get a nicer smoother curve to represent the Profile.
            double step = Geometry.FindNiceStep(ta, xyUnitScale);
            double step_X = Geometry.FindNiceStep(ta * ExtendsX / ExtendsZ, xyUnitScale);
            step = step_X = Math.Min(step_X, step);
            // Labels are flipped 180 degrees when the camera reports PositiveUp.
            double drawAngle = camera.PositiveUp ? 180.0 : 0.0;

            double start = Math.Round((z - z0) / step) * step;
            marking_mode = 0;
            // Lines go outward from the centre, one at i = 0 and then a pair per round; each
            // out-of-range candidate bumps marking_mode, and the loop ends once two misses
            // accumulate or after 100 rounds, so at most 199 lines.
            for (int i = 0; i < 100 && marking_mode < 2; i++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    var current_z = start + side * i * step;
                    if (ZMin <= current_z && current_z <= ZMax2)
                    {
                        // Values are converted from cm to metres and then to the display unit.
                        var current_number = current_z * .01 * xyUnitScale;
                        // Multiples of 10 units get the brightest, widest line, whole units a
                        // medium one, and fractions a thin grey one.
                        if (current_number % 10.0 == 1 * 0d)
                        {
                            eGl.glColor((byte)255, (byte)255, (byte)255);
                            eGl.LineWidth(4.0f);
                        }
                        else if (current_number % (1.0) == 0d)
                        {
                            eGl.glColor((byte)200, (byte)200, (byte)200);
                            eGl.LineWidth(2.0f);
                        }
                        else
                        {
                            eGl.glColor((byte)145, (byte)145, (byte)145);
                            eGl.LineWidth(1.0f);
                        }

                        eGl.BeginLines();
                        eGl.glVertex(-XMax, 0, current_z - z0);
                        eGl.glVertex(XMax, 0, current_z - z0);
                        eGl.End();

                        eGl.DrawString(XMax, 0, current_z - z0, current_number.ToString(), 0.0, drawAngle, size_shrink, size_shrink, eGl.xAlign.Right, eGl.yAlign.Middle, null, false);
                    }
                    else marking_mode++;
                    // At i = 0 both sides give the centre line, so only the first is drawn.
                    if (i == 0) break;
                }
            }

            // Lines across x follow the same scheme and are labelled along the ZMin edge.
            double start2 = Math.Round((x - x0) / step_X) * step_X;
            marking_mode = 0;
            for (int i = 0; i < 100 && marking_mode < 2; i++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    var current_x = start2 + side * i * step_X;
                    if (XMin <= current_x && current_x <= XMax2)
                    {
                        var current_number = current_x * .01 * xyUnitScale;
                        if (current_number % 10.0 == 1 * 0d)
                        {
                            eGl.glColor((byte)255, (byte)255, (byte)255);
                            eGl.LineWidth(4.0f);
                        }
                        else if (current_number % (1.0) == 0d)
                        {
                            eGl.glColor((byte)200, (byte)200, (byte)200);
                            eGl.LineWidth(2.0f);
                        }
                        else
                        {
                            eGl.glColor((byte)145, (byte)145, (byte)145);
                            eGl.LineWidth(1.0f);
                        }

                        eGl.BeginLines();
                        eGl.glVertex(current_x, 0, ZMin - z0);
                        eGl.glVertex(current_x, 0, ZMax2 - z0);
                        eGl.End();

                        eGl.DrawString(current_x, 0, ZMin - z0, current_number.ToString(), 0.0, drawAngle, size_shrink, size_shrink, eGl.xAlign.Middle, eGl.yAlign.Bottom, null, false);

                    }
                    else marking_mode++;
                    if (i == 0) break;
                }
            }
            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Draws the same style of grid upright in the current vertical plane, labelling heights as
        /// absolute values rather than offsets.
        /// </summary>
        public void DrawProfileGrid(GLParameters glp, EVector3D zeroPoint)
        {
            double ObjX = 0;
            double ObjZ = 0;
            double xRelative = 0;
            double yRelative = 0;

            if (m_InsertionPoint != null && verticalPlane != null)
            {
                EVector3D tempInsertionPoint = new EVector3D(m_InsertionPoint);
                // The offset from zeroPoint is rotated about the vertical by -cameraAngle; its X
                // sizes the width and its Z the height.
                tempInsertionPoint = (m_InsertionPoint - zeroPoint).rotate(-cameraAngle, new EVector3D(0.0, 0.0, 1.0));
                ObjX = tempInsertionPoint.X;
                xRelative = 0.5 * tempInsertionPoint.X;

                ObjZ = tempInsertionPoint.Z;
                yRelative = 0.5 * tempInsertionPoint.Z;
            }

            //EASTING MARKINGS
            ECamera camera = glp.Camera;
            var target = camera.TargetENZ_cm;

            //Drawing the grid
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.PushMatrix();
            eGl.glTranslate(-camera.TargetENZ_cm + zeroPoint);
            // The grid turns about the vertical by -cameraAngle, the angle that also sets the
            // plane normal, and stays upright because no 90 degree turn is applied.
            eGl.Rotate(-cameraAngle, 0, 0, 1.0);

            //Screen view.
            double ratio = (double)camera.m_nWindowSizeX_px / (double)camera.m_nWindowSizeY_px;
            double ExtendsZ = camera.LogicSize_cm(camera.m_nWindowSizeY_px, camera.TargetENZ_cm) * glp.StaticPar.profileGridSize;
            double ExtendsX = ExtendsZ * ratio;
            var _ExtendsZ = ExtendsZ;
            var _ExtendsX = _ExtendsZ * ratio;

            if (_ExtendsX * .5 < Math.Abs(ObjX) + Math.Abs(xRelative)) _ExtendsX = 2 * (Math.Abs(ObjX) + Math.Abs(xRelative));
            if (_ExtendsZ * .5 < Math.Abs(ObjZ) + Math.Abs(yRelative)) _ExtendsZ = 2 * (Math.Abs(ObjZ) + Math.Abs(yRelative));

            double x0 = 0;
            // z0 is the start point's height, so line positions stay relative while labels show
            // absolute heights. Example: z0 -1500 cm and step 100 put lines at local 0 and ±100,
            // labelled -15, -14 and -16 at a scale of 1.
            double z0 = zeroPoint.z;
            double x = x0;
            double z = z0;
            double XMax = _ExtendsX / 2;
            double ZMax = _ExtendsZ / 2;
            double ZMin = z - ZMax;
            double ZMax2 = z + ZMax;
            double XMin = x - XMax;
            double XMax2 = x + XMax;

            //Size shrinking of the levels texts (dynamic shrink based on zoom)
            double size_shrink = 12 * camera.CameraDistance_cm / camera.k;

            int marking_mode = 0;

            eGl.LineWidth(2.0f);
            eGl.glColor((byte)255, (byte)255, (byte)255);
            eGl.BeginLineLoop();
            eGl.glVertex(-XMax, 0, -ZMax);
            eGl.glVertex(-XMax, 0, ZMax);
            eGl.glVertex(XMax, 0, ZMax);
            eGl.glVertex(XMax, 0, -ZMax);
            eGl.End();

            eGl.LineWidth(1.5f);
            double xyUnitScale = GlobalUnitScheme.GetXYUnitScale();
            // Here the tick base is ExtendsX / 15, whereas SnapToGrid and the horizontal grid
            // start from ExtendsZ / 15.
            double ta = ExtendsX / 15; //Adjust the number of ticks generated on the screen to get a nicer smoother curve to represent the Profile.
            double step = Geometry.FindNiceStep(ta, xyUnitScale);
            double step_X = Geometry.FindNiceStep(ta * ExtendsX / ExtendsZ, xyUnitScale);
            step = step_X = Math.Min(step_X, step);
            double drawAngle = camera.PositiveUp ? 180.0 : 0.0;

            // Height lines start from z0 rounded to two decimals, not from a multiple of the step.
            double start = Math.Round(z, 2);
            marking_mode = 0;
            for (int i = 0; i < 100 && marking_mode < 2; i++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    var current_z = start + side * i * step;
                    if (ZMin <= current_z && current_z <= ZMax2)
                    {
                        var current_number = current_z * .01 * xyUnitScale;
                        if (current_number % 10.0 == 1 * 0d)
                        {
                            eGl.glColor((byte)255, (byte)255, (byte)255);
                            eGl.LineWidth(4.0f);
                        }
                        else if (current_number % (1.0) == 0d)
                        {
                            eGl.glColor((byte)200, (byte)200, (byte)200);
                            eGl.LineWidth(2.0f);
                        }
                        else
                        {
                            eGl.glColor((byte)145, (byte)145, (byte)145);
                            eGl.LineWidth(1.0f);
                        }

                        eGl.BeginLines();
                        eGl.glVertex(-XMax, 0, current_z - z0);
                        eGl.glVertex(XMax, 0, current_z - z0);
                        eGl.End();

                        eGl.DrawString(XMax, 0, current_z - z0, current_number.ToString(), 0.0, drawAngle, size_shrink, size_shrink, eGl.xAlign.Right, eGl.yAlign.Middle, null, false);
                    }
                    else marking_mode++;
                    if (i == 0) break;
                }
            }

            double start2 = Math.Round((x - x0) / step_X) * step_X;
            marking_mode = 0;
            for (int i = 0; i < 100 && marking_mode < 2; i++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    var current_x = start2 + side * i * step_X;
                    if (XMin <= current_x && current_x <= XMax2)
                    {
                        var current_number = current_x * .01 * xyUnitScale;
                        if (current_number % 10.0 == 1 * 0d)
                        {
                            eGl.glColor((byte)255, (byte)255, (byte)255);
                            eGl.LineWidth(4.0f);
                        }
                        else if (current_number % (1.0) == 0d)
                        {
                            eGl.glColor((byte)200, (byte)200, (byte)200);
                            eGl.LineWidth(2.0f);
                        }
                        else
                        {
                            eGl.glColor((byte)145, (byte)145, (byte)145);
                            eGl.LineWidth(1.0f);
                        }

                        eGl.BeginLines();
                        eGl.glVertex(current_x, 0, ZMin - z0);
                        eGl.glVertex(current_x, 0, ZMax2 - z0);
                        eGl.End();

                        eGl.DrawString(current_x, 0, ZMin - z0, current_number.ToString(), 0.0, drawAngle, size_shrink, size_shrink, eGl.xAlign.Middle, eGl.yAlign.Bottom, null, false);

                    }
                    else marking_mode++;
                    if (i == 0) break;
                }
            }

            eGl.PopMatrix();
            eGl.PopAttributes();
        }
        public static void DrawTransparancy(GLParameters Glp)
        {
        }
        public override bool StartDigitizing()
        {
            // isDigitizing gates mouse handling, grid drawing and FinishEditing.
            isDigitizing = true;
            return base.StartDigitizing();
        }

        public Guid GetGuid()
        {
            // Equals the constructor's guid only after FinishEditing has assigned it.
            return EModel.Id;
        }

        public IList<EVector3D> GetRoutePoints()
        {
            // Returns a new list in the reverse of getPolylineCollectionLine's order; adding to or
            // reordering it leaves the polyline unchanged.
            return Enumerable.Reverse(new List<EVector3D>(this.getPolylineCollectionLine())).ToList();
        }

        public void SetOG_DEBUG()
        {
            // Each call appends the suffix again.
            EModel.Name += " (OG)";
        }
    }
}
