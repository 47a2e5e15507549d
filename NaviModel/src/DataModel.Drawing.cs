/*
 * Renders each 3D frame of the data model and the 2D overlay drawn on top of it, and also provides
 * accessors for the model's current survey, waypoint container, runline, managers and views.
 * DrawGL runs once per frame and per view. It starts the timing, on the very first frame registers
 * listeners and logs the environment, and then draws the scene passes in a fixed order: opaque
 * geometry, tool, debug data, grids, camera, transparent passes, particles and water. Most
 * geometry is drawn relative to the camera target, so world positions in centimetres are shifted
 * by TargetENZ_cm before they reach GL. The current survey, waypoint container and runline are
 * held through weak references, so they must be null-checked after every fetch.
 */
using SelroNor;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM;
using PhotogrammetryUtils;
using System;
using Alvetro.MGeodesy;
using System.Text;
using OpenTK;
namespace NaviModel
{
    //-------------------------------------------------------------------------
    public partial class DataModel : ENMSelectable, SelroNor.IDocument, CaltaTec.IDrawRoot, IObjectFactory, GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, ECrashLog.Method.ObjectFormater
    {
        //-----------------------------------------------------------------------------
        public void LogAssert(bool bSuccess, uint id)
        {
            // Forwards the assertion to the crash log with its identifier so that failures can be
            // traced by id.
            ECrashLog.sLogAssert(bSuccess, id);
        }

        public IHistory GetHistory()
        {
            // Returns the history window held by the main form singleton; the caller gets whatever
            // that field currently holds.
            return GlobalSingleton.MF._HistoryWindow;
        }

        //----------------------------------------------
        public void setupOutlineShaderPara(GLParameters Glp)
        {
            // Copies the outline settings into the shader parameters of this view's map, so the
            // selection outline follows the current static options and the global width and colour
            // on every frame.
            Glp.m_MapView3D.m_spParam.outlineActivated = Glp.StaticPar.selectedOutline;
            Glp.m_MapView3D.m_spParam.outlineWidth = GlobalSingleton.outlineWidth;
            Glp.m_MapView3D.m_spParam.outlineColor = GlobalSingleton.outlineColor;
        }

        //------------------------------------------------------------
        public override void DrawGL(GLParameters Glp)
        {
            // Frame time is taken before anything else so that every pass in this frame works with
            // the same camera target time.
            Glp.frametime = getCameraTargetTime();

            // Start of the frame, in milliseconds; it feeds both the interval histogram and the
            // draw-duration histogram at the end.
            double t0 = HiPerfTimer.GetTime_ms();
            if (timingHistograms)
            {
                makeTimeIntervalHistogram(Glp, t0);
            }

            // Kp is computed in metres, so the centimetre target is scaled by 0.01 first; for
            // example, 123456 cm becomes 1234.56 m.
            m_dCameraTargetKp = GetKp(Glp.Camera.TargetENZ_cm * 0.01); //converts to meter for correct result

            // The target is kept in centimetres as the origin for the debug geometry below,
            // because the scene is drawn relative to it.
            EVector3D t0_cm = Glp.Camera.TargetENZ_cm;
            // The general settings are pushed into the camera each frame, so changes in the
            // options take effect without a restart.
            Glp.Camera.hardCamera = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bHardCamera;
            Glp.Camera.localZoom = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bLocalZoom;
            Glp.Camera.localZoom3D = Glp.StaticPar.localzoom3D;
            Glp.Camera.movementSpeed = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_dMovementSpeed;
            // Saves the current-colour and enable state; it is restored by the PopAttributes near
            // the end of this method, so every return path between them must still reach that pop.
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.EnableBit);

            // A frame count of zero marks the first frame of this view, so the one-time
            // initialisation runs exactly once per GLParameters instance, before the counter is
            // incremented.
            if (Glp.DynamicPar.m_nFrameCount == 0)
            {
                firstFrameInit(Glp);
            }

            Glp.DynamicPar.m_nFrameCount++;

            // Clipping planes and the outline parameters must be set before the model draws,
            // because base.DrawGL uses them.
            Glp.SetupClippingPlanes();
            setupOutlineShaderPara(Glp);
            try
            {
                // The whole model tree is skipped when the model's own view setting is hidden. A
                // missing GL entry point, typically from an old driver, is caught so that
                // rendering continues, and the driver warning is shown only once per session
                // through the Temp flag.
                if (getViewSettings(Glp).EModel.visible)
                    base.DrawGL(Glp);
            }
            catch (System.EntryPointNotFoundException)
            {
                if ((bool)Temp.get("GraphicsErrorShown", false) == false)
                {
                    Temp.set("GraphicsErrorShown", true);
                    EMessageBox.ShowError("Please update your graphics drivers", "Graphics Problem");
                }
            }

            // The active tool draws its opaque part right after the model; its transparent part is
            // drawn later in the transparent pass.
            if (m_CurrentTool != null)
            {
                m_CurrentTool.DrawGL(Glp);
            }
            // Debug geometry is drawn only in test builds. Each vertex is offset by the target
            // origin, so a debug point at the target lands on the screen centre.
            if (IsTestVersion())
            {
                eGl.PointSize(4);
                //debug lines...
                foreach (List<EVector3D> lineStrip in Glp.DebugLines)
                {
                    eGl.BeginLineStrip();
                    foreach (EVector3D v in lineStrip)
                    {
                        eGl.glVertex(v - t0_cm);
                    }
                    eGl.End();
                }
                foreach (List<EVector3D> lineStrip in Glp.DebugLinesNoDelete)
                {
                    eGl.BeginLineStrip();
                    foreach (EVector3D v in lineStrip)
                    {
                        eGl.glVertex(v - t0_cm);
                    }
                    eGl.End();
                }

                // DebugLines is consumed each frame, while DebugLinesNoDelete persists until
                // something else clears it.
                Glp.DebugLines.Clear();
                //debug points...
                foreach (EVector3D v in Glp.DebugPoints)
                {
                    eGl.BeginPoints();
                    eGl.glVertex(v - t0_cm);
                    eGl.End();
                }
                foreach (EVector3D v in Glp.DebugPointsNoDelete)
                {
                    eGl.BeginPoints();
                    eGl.glVertex(v - t0_cm);
                    eGl.End();
                }
                // The same consume-versus-persist split applies to debug points.
                Glp.DebugPoints.Clear();
            }

            // This list is read as consecutive start/end pairs: entries 0 and 1 form the first
            // segment, 2 and 3 the second, and so on. It is cleared after drawing.
            if (Glp.DebugLinesStructAlwaysAddTwo.Count > 0)
            {

                // The pairs are OpenTK vectors, so the origin is converted to the same type before
                // subtraction.
                Vector3d t0_cmd = new Vector3d(t0_cm.x, t0_cm.y, t0_cm.z);
                for (var i = 0; i < Glp.DebugLinesStructAlwaysAddTwo.Count; i += 2)
                {
                    eGl.BeginLineStrip();
                    eGl.glVertex(Glp.DebugLinesStructAlwaysAddTwo[i] - t0_cmd);
                    eGl.glVertex(Glp.DebugLinesStructAlwaysAddTwo[i + 1] - t0_cmd);
                    eGl.End();
                }
                Glp.DebugLinesStructAlwaysAddTwo.Clear();
            }

            // Touch overlays appear only while no tool is active and the mouse is over this view,
            // and only if the hovered object is visible in this view.
            if ((m_CurrentTool == null) && MouseTouchInfo.isOnView(Glp))
            {
                ENMSelectable selectable = MouseTouchInfo.Selectable;
                if (selectable != null)
                {
                    NM3DViewNode.ENMSelectableViewSettings viewSettingForSelectable = selectable.getViewSettings(Glp);
                    if (viewSettingForSelectable != null)
                    {
                        if (viewSettingForSelectable.EModel.visible == true)
                            selectable.drawTouchOverlays(Glp);
                    }
                }
            }


            // A single call draws either or both of the world grid and the shore lines, depending
            // on the two flags.
            if (Glp.StaticPar.DrawWorldShoreLines || Glp.StaticPar.DrawWorldGrid)
            {
                shoreLines.drawShoreLines(Glp, Glp.StaticPar.DrawWorldGrid, Glp.StaticPar.DrawWorldShoreLines, GetGeodesy()); //Draw grid 
            }

            drawDrawObjects(Glp);

            // The target marker is drawn without the camera scale so that its size stays constant;
            // the returned size then labels the distance scale above it.
            if (Glp.StaticPar.DrawTarget)
            {
                eGl.PushMatrix();
                Glp.Camera.unscale();
                double targetSize = Glp.DrawCameraTarget();
                eGl.PopMatrix();
                drawUnitAboveTarget(Glp, targetSize);
            }

            // Label clusters are drawn after the opaque scene and before the selection highlights.
            Glp.drawLabelClusters();

            drawBoundingBoxOfSelectedObjects(Glp);
            drawTimeRangeIndicatorOfSelectedObject(Glp);

            if (Glp.StaticPar.m_bDrawSurfaceGrid)
            {
                // With fixed depth the grid sits at the configured depth; otherwise it follows the
                // camera target's height.
                double dSurfaceZ_cm = Glp.StaticPar.surfaceGridMode == EStaticParameters.DepthMode.FixedDepth ? Glp.StaticPar.m_dSurfaceGridDepth_cm : Glp.Camera.TargetENZ_cm.z;
                eGl.PushMatrix();
                // The multiplication by 100 and by 0.01 cancel, so the raw step is the larger
                // screen dimension in metres divided by max_ticks; a 50 m view with 10 ticks gives
                // 5 m. That step is rounded to a nice value in display units, converted back to
                // metres and then to centimetres.
                double stepInCm = GlobalUnitScheme.GetXYValueInMeter(Geometry.FindNiceStep(GlobalUnitScheme.GetXYValue(Math.Max(Glp.Camera.screenWidth_m, Glp.Camera.screenHeight_m) * 100.0 / GridStyler.max_ticks * 0.01), 1.0)) * 100;
                // The grid style selects the painter; a style other than 0 or 1 draws no surface
                // grid.
                if (GridPaintStyle.style == 0)
                {
                    OldGridPaint.DrawSurfaceGrid(dSurfaceZ_cm, Glp.Camera, stepInCm);
                }
                if (GridPaintStyle.style == 1)
                {
                    ToEdgeGridPainter.DrawSurfaceGrid(dSurfaceZ_cm, Glp.Camera, stepInCm);
                }
                eGl.PopMatrix();
            }

            if (Glp.StaticPar.m_bDrawProfileGrid)
            {
                Glp.DrawProfileGrid();
            }

            // The camera draws its own decorations after the grids and before the transparent
            // passes.
            Glp.Camera.DrawGL(Glp);

            drawMouseCursor(Glp);


            // Transparent geometry is drawn after all opaque passes so that blending sees the
            // finished depth buffer.
            base.DrawTransparentGL(Glp);
            drawDrawObjectsTransparent(Glp);

            drawTests(Glp);

            if (m_CurrentTool != null)
                m_CurrentTool.DrawTransparentGL(Glp);

            // The manipulator draws both its opaque and transparent parts last, so it stays on top
            // of the scene's transparent objects.
            if (_manipulator != null)
                _manipulator.DrawGL(Glp);

            if (_manipulator != null)
                _manipulator.DrawTransparentGL(Glp);

            if (timingHistograms)
            {
                Glp.DrawFrameTimingHistograms();
            }

            // The particles and the water surface come after all other transparent geometry and
            // still inside the attribute push.
            DrawBobbles(Glp);

            if (Glp.StaticPar.WaterSurface)
            {
                DrawWaterSurface(Glp);
            }

            eGl.PopAttributes();

            // The draw duration covers everything from the start mark to here, truncated to whole
            // milliseconds.
            double t1 = HiPerfTimer.GetTime_ms();
            if (timingHistograms)
            {
                int dt = (int)(t1 - t0);
                Glp.getDrawHistogram("DrawGL() Time [ms]").Add(dt);
            }
        }

        private void drawMouseCursor(GLParameters Glp)
        {
            // When the mouse is over this very view, no sphere is drawn; the marker appears only
            // in the other views, at the shared mouse world position.
            if (MouseTouchInfo.isOnView(Glp))
            {
                return;
            }

            EVector3D wPos = MouseTouchInfo.Position_cm;
            if (wPos != null)
            {
                // The sphere is wrapped in camera lighting so that it is shaded like the rest of
                // the scene.
                Glp.CameraLightBeg();
                eGl.glColor(GlobalSingleton.getMouseCursorColor());
                Glp.DrawSphereManip(wPos, 1.0);
                Glp.CameraLightEnd();
            }
        }

        /// <summary>
        /// Called after a frame is finished; when a recorder is attached, the completed frame is
        /// saved.
        /// </summary>
        public void OnEndDraw()
        {
            if (recorder != null)
            {
                recorder.saveFrame();
            }

        }

        public void DrawOverlay(GLParameters Glp)
        {
            // Draw Post-Painted strings last, so that they won't be covered by 2D labels
            Glp.DrawPostStrings();

            // Display status messages displayed  at the top corner of the view
            DrawMessage(Glp);

            // The frame highlight, the north arrow and then the view node's overlay and palette
            // are drawn in this order, so each later item appears over the earlier ones.
            drawCurrentViewFrame(Glp);

            Glp.DrawNorthArrow();

            // Finds the view node bound to this GLParameters; any null along the chain leaves
            // viewNode null and skips the node overlay.
            NM3DViewNode viewNode = GetViews()
                ?.getSelectables<NM3DViewNode>()
                ?.FirstOrDefault(x => x.glp == Glp);
            if (viewNode != null)
                try
                {
                    viewNode.DrawOverlay();
                    viewNode.DrawPalette();
                }
                catch (Exception ex)
                {
                    // A failure in the node overlay is reported once under the key "OverlayFail"
                    // instead of on every frame.
                    EMessageBox.ShowErrorOnce("Draw overlay failed\n" + ex.Message, "Draw Overlay", "OverlayFail");
                }
        }

        private static void drawCurrentViewFrame(GLParameters Glp)
        {
            // The frame is drawn only when at least two map forms are open, and only around the
            // view that is the global current one, which marks the active view.
            if (getOpenForms<MapForm>().Count < 2) return;
            if (Glp == GlobalSingleton.glp)
            {
                var rect = Glp.m_MapView3D.ClientRectangle;
                eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.LineBit);
                Glp.OrthoBeg();
                // The loop is inset by half of the 3-pixel line width (1.5 px), so the whole
                // stroke stays inside the client rectangle.
                double lw = 3 / 2.0;
                eGl.LineWidth(3);
                // Yellow at alpha 100 gives a semi-transparent border.
                eGl.glColor(255, 255, 0, 100);
                eGl.BeginLineLoop();
                eGl.glVertex(lw, lw);
                eGl.glVertex(rect.Width - lw, lw);
                eGl.glVertex(rect.Width - lw, rect.Height - lw);
                eGl.glVertex(lw, rect.Height - lw);
                eGl.End();
                Glp.OrthoEnd();

                eGl.PopAttributes();
            }
        }

        private void drawTimeRangeIndicatorOfSelectedObject(GLParameters glp)
        {
            ENMSelectable sel = GetSelectedItem();
            if (sel == null) return;
            // DateTime.MinValue serves as the "unset" sentinel; if either end remains unset after
            // the query, no arrow is drawn.
            DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
            sel.getTimeRange(ref begin, ref end);

            if (begin == DateTime.MinValue || end == DateTime.MinValue) return;
            // Both ends are mapped to positions along a track at those times, and the arrow is
            // drawn between them.
            EVector3D beginPos = GlobalSingleton.DataModel.GetAnyTrackPositionForTime(begin, true);
            EVector3D endPos = GlobalSingleton.DataModel.GetAnyTrackPositionForTime(end, true);

            glp.drawRangeArrow(beginPos, endPos);
        }

        private void drawBoundingBoxOfSelectedObjects(GLParameters Glp)
        {
            if (!Glp.StaticPar.DrawBoundingBox)
            {
                return;
            }

            ENMSelectable sel = GetSelectedItem();
            if (sel == null) return;
            EBoundingBox bbox = sel.GetBoundingBox();
            if (bbox == null)
            {
                return;
            }

            if (!bbox.IsValid)
            {
                return;
            }

            // A box whose longest edge is zero encloses a single point, so a cross is drawn
            // instead of a box.
            bool isPointLike = bbox.LongestEdge() == 0;
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.EnableBit);
            // Each shape is drawn twice: first dark and 2 pixels wider, then yellow at the
            // original width, so the outline keeps a dark halo on any background.
            float fLineWidth = eGl.getLineWidth();
            eGl.glColor(0, 0, 0, 180);
            eGl.LineWidth(fLineWidth + 2);
            if (isPointLike)
            {
                // The cross size is 10 logical units converted to centimetres at the box centre,
                // so it looks the same size on screen at any distance.
                double crossSize_cm = Glp.Camera.LogicSize_cm(10, bbox.Center);
                var c = bbox.Center;
                Glp.drawCross(c, crossSize_cm);
                eGl.LineWidth(fLineWidth);
                eGl.glColor(200, 200, 0, 255);
                Glp.drawCross(c, crossSize_cm);
            }
            else
            {
                // The box edges are stippled in both passes.
                eGl.LineStrippleAAAA();
                Glp.DrawBoundingBoxGlobal(bbox);
                eGl.LineWidth(fLineWidth);
                eGl.glColor(200, 200, 0, 255);
                Glp.DrawBoundingBoxGlobal(bbox);
            }
            eGl.PopAttributes();
        }

        private void drawTests(GLParameters Glp)
        {
        }

        private void makeTimeIntervalHistogram(GLParameters glp, double t0)
        {
            // 1e300 is the "no previous frame" sentinel, so the first call only records t0, and
            // later calls add the gap between the starts of consecutive frames.
            if (m_dPrevTime != 1e300)
            {
                int dt = (int)(t0 - m_dPrevTime);
                glp.getDrawHistogram("DrawGL() Interval [ms]").Add(dt);
            }
            m_dPrevTime = t0;
        }

        private string getNaviEditCompatibilityString()
        {
            // Builds a fixed compatibility note from the constants here. The key and label are
            // split on '|', and the extra sentence is appended only when the key parses to the
            // lower bound of the range.
            string S = "Compatible with database versions " + 8040 + "-" + 8044;
            string[] kv = "8040|NaviEdit 8.6".Split('|');
            int dbver;
            if (kv.Length == 2 && int.TryParse(kv[0], out dbver))
            {
                if (dbver == 8040)
                {
                    S += ", version " + 8040 + " was introduced with " + kv[1] + ". See compatibility matrix on Help menu.";
                }
            }
            return S;
        }

        private void firstFrameInit(GLParameters Glp)
        {
            // Registers this model as a camera listener and as the graphics-error listener of this
            // view before anything else happens.
            Glp.Camera.m_iListener.Add(this);
            Glp.m_iGraphicsErrorListener = this;
            GlobalSingleton.LogMessage("Application: " + Alvetro.Utils.AboutBox.ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion());
            DateTime now = DateTime.Now;
            // The date is formatted by hand as year-month-day hour:minute, with zero padding.
            GlobalSingleton.LogMessage("Log Date:   " + String.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute));
            GlobalSingleton.LogMessage("User hash:  " + EUtil.getUserAndMachineHash());
            GlobalSingleton.LogMessage("OS Version: " + EUtil.OSVersion());
            GlobalSingleton.LogMessage("OS Type:    " + (EUtil.is64bitOperatingSystem() ? "64 bit" : "32 bit"));
            // The pointer size in bytes times 8 gives the process bitness, as opposed to the
            // operating system's.
            GlobalSingleton.LogMessage("Run Type:   " + (IntPtr.Size * 8) + " Bit");
            GlobalSingleton.LogMessage("Thread:     " + System.Threading.Thread.CurrentThread.ManagedThreadId);

            float fDpi = (float)(EUtil.GetDPIScalingFactor() * 100f);
            GlobalSingleton.LogMessage("DPI: " + fDpi.ToString("F0") + "%");
            GlobalSingleton.LogMessage("NaviEdit: " + getNaviEditCompatibilityString());
            string S = "OK";
            // Creating a reader instance and discarding it tests whether the database reader
            // library loads; any exception is logged with its message instead of being raised.
            try { var dummy = new ReaderLib.WReader(); } catch (System.Exception Ex) { S = "FAIL (" + Ex.Message + ")"; }
            GlobalSingleton.LogMessage("DBReader: " + S);

            GlobalSingleton.LogMessage("Graphics Configuration:");
            GlobalSingleton.LogMessage("   Vendor: " + Glp.m_sGLVendor);
            GlobalSingleton.LogMessage("   Renderer: " + Glp.m_sGLRenderer);
            GlobalSingleton.LogMessage("   Version: " + Glp.m_sGLVersion + " (" + Glp.m_nGLVersion + ")");

            // When the reported version number is below 300, a driver-update message listing the
            // vendor, renderer and version is built. It is shown only when the test robot is not
            // playing back, so automated runs do not block on a dialog.
            if (Glp.m_nGLVersion < 300)
            {
                S = "";
                S += "Your graphics driver needs to be updated!" + "\n";
                S += "\n";
                S += "Please download a new driver from your vendors website" + "\n";
                S += "\n";
                S += "Graphics configuration:" + "\n";
                S += "   Vendor: " + Glp.m_sGLVendor + "\n";
                S += "   Renderer: " + Glp.m_sGLRenderer + "\n";
                S += "   Version: " + Glp.m_sGLVersion + " (" + 3f + " is recommended)";
                if (TestRobotForm.playing == false)
                {
                    showMessageBox(S);
                }
            }
        }

        private void drawUnitAboveTarget(GLParameters Glp, double dSize_cm)
        {
            // A non-positive size means there is no target marker, so no label is drawn.
            if (dSize_cm <= 0)
                return;


            StringBuilder s = new StringBuilder();

            // Multiplying by 10 and rounding compares the Z scale to 1.0 at one decimal; a scale
            // of 2.0 adds a "ZSCALE 2.0" line above the distance.
            if (Math.Round(Glp.Camera.ZScale * 10) != 10)
            {
                s.Append("ZSCALE ");
                s.Append(Glp.Camera.ZScale.ToString("F1"));
                s.Append('\n');
            }
            // The marker size is given in metres, in human-readable form with three digits.
            s.Append(EUtil.FormatDistanceHumanReadable(dSize_cm / 100.0, 3, true));

            eGl.glColor(255, 255, 255);
            Glp.DrawString(s.ToString(), 1, 2);
        }

        /// <summary>
        /// Returns true as soon as the project has a positive pipe diameter. Otherwise it asks the
        /// user for a diameter in inches and stores it in centimetres, rounded to 0.001 cm, so that
        /// 12" is stored as 30.48 cm. It returns false when the user does not supply a value.
        /// </summary>
        public bool EnsureProperPipeDiameter()
        {
            if (GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm > 0)
                return true;

            double diameter = 0;
            if (EUtil.GetUserValue("Please define default diameter for this project.", "Pipe Diameter", ref diameter, "\"", "PipeDiameter"))
            {
                double diameter_cm = EUtil.convert(diameter, "\"", "cm");
                diameter_cm = Math.Round(diameter_cm * 1000) * 0.001;
                GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm = diameter_cm;
                return true;
            }
            return false;
        }

        private void DrawBobbles(GLParameters Glp)
        {
            // Floating particles are drawn only with fog on and the camera closer than 5000 cm to
            // its target; otherwise the fade-in timer is reset, so the next appearance fades in
            // again.
            double dFogEndDistance = 5000;

            if (Glp.StaticPar.Fog &&
                Glp.Camera.CameraDistance_cm < dFogEndDistance)
            {
                EVector3D target = Glp.Camera.TargetENZ_cm;
                // The fade-in clock assumes a 60 Hz frame rate; after 10 s' worth of frames, which
                // is 600 frames, the particles reach full brightness.
                dBobbleUpTime += 1.0 / 60.0;
                double dBubbleUpTimeMax = 10;
                EVector3D eyeWorldZero_cm = Glp.Camera.PositionENZ_cm;

                int dim = 1000;
                int frameSkip = 2;
                double brightness = 150;

                // The first use seeds 2*(1000/2) = 1000 particles, each placed at a random offset
                // in [-1000, 1000) cm on every axis around the eye.
                if (m_vBobbles.Count == 0)
                {
                    for (int i = 0; i < 2 * (dim / frameSkip); ++i)
                    {
                        m_vBobbles.Add(new EVector3D());

                        m_vBobbles[i].x = random.Next(-dim, dim) + eyeWorldZero_cm.x;
                        m_vBobbles[i].y = random.Next(-dim, dim) + eyeWorldZero_cm.y;
                        m_vBobbles[i].z = random.Next(-dim, dim) + eyeWorldZero_cm.z;
                    }
                    m_nNumBobbles = m_vBobbles.Count;
                }

                for (int i = 0; i < m_nNumBobbles; ++i)
                {
                    // Each particle is wrapped into a 2000 cm cube centred on the eye by whole
                    // cube lengths, so when the camera moves the cloud travels with it instead of
                    // being left behind.
                    EVector3D dv = m_vBobbles[i];
                    double dxMin = eyeWorldZero_cm.x - dim;
                    double dxMax = eyeWorldZero_cm.x + dim;
                    double dyMin = eyeWorldZero_cm.y - dim;
                    double dyMax = eyeWorldZero_cm.y + dim;
                    double dzMin = eyeWorldZero_cm.z - dim;
                    double dzMax = eyeWorldZero_cm.z + dim;

                    while (dv.x < dxMin) dv.x += dim * 2;
                    while (dv.x > dxMax) dv.x -= dim * 2;
                    while (dv.y < dyMin) dv.y += dim * 2;
                    while (dv.y > dyMax) dv.y -= dim * 2;
                    while (dv.z < dzMin) dv.z += dim * 2;
                    while (dv.z > dzMax) dv.z -= dim * 2;
                }

                for (int i = 0; i < m_nNumBobbles; ++i)
                {
                    // Particles sink 1 cm per frame. One that falls below the cube floor is
                    // swapped with the last active entry, and the active count shrinks; its object
                    // stays in the list for reuse.
                    m_vBobbles[i].z -= 1;

                    if (m_vBobbles[i].z < eyeWorldZero_cm.z - dim)
                    {
                        var dTempVect = m_vBobbles[i];
                        m_vBobbles[i] = m_vBobbles[--m_nNumBobbles];
                        m_vBobbles[m_nNumBobbles] = dTempVect;
                    }
                }

                // Every second frame one particle is respawned at the top face of the cube,
                // reusing a retired slot when one is free and appending a new one otherwise.
                if ((Glp.DynamicPar.m_nFrameCount % frameSkip) == 0)
                {
                    for (int i = 0; i < 1; ++i)
                    {
                        if (m_nNumBobbles == m_vBobbles.Count)
                            m_vBobbles.Add(new EVector3D());

                        EVector3D bubble = m_vBobbles[m_nNumBobbles++];
                        bubble.x = random.Next(-dim, dim);
                        bubble.y = random.Next(-dim, dim);
                        bubble.z = dim;
                        bubble.x += eyeWorldZero_cm.x;
                        bubble.y += eyeWorldZero_cm.y;
                        bubble.z += eyeWorldZero_cm.z;
                    }
                }


                eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit);
                eGl.EnablePointSmooth();

                // Alpha starts at 150, is scaled by the fade-in fraction and then by the closeness
                // to the fog limit; at full fade-in and a 2500 cm camera distance it is 150 * 0.5
                // = 75.
                if (dBobbleUpTime < dBubbleUpTimeMax)
                {
                    brightness *= dBobbleUpTime / dBubbleUpTimeMax;
                }
                brightness *= (dFogEndDistance - Glp.Camera.CameraDistance_cm) / dFogEndDistance;
                if (brightness < 0)
                    brightness = 0;

                if (brightness > 0)
                {
                    eGl.glColor(255, 255, 255, (byte)brightness);
                    for (int i = 0; i < m_nNumBobbles; i++)
                    {
                        EVector3D bubble = m_vBobbles[i];
                        double dCamDist = eyeWorldZero_cm.Distance(bubble);
                        // Point size shrinks linearly with distance from the eye: 8 px at the eye,
                        // 5 px at 500 cm and 2 px at 1000 cm, never below 0.1.
                        float fBubbleSize = (float)(8 - dCamDist * 6 / dim);
                        if (fBubbleSize < 0.1f) fBubbleSize = 0.1f;
                        eGl.PointSize(fBubbleSize);
                        eGl.BeginPoints();
                        eGl.glVertex(bubble.x - target.x, bubble.y - target.y, bubble.z - target.z);
                        eGl.End();
                    }
                    // Requests a redraw of all views so that the particles keep animating while
                    // they are visible.
                    GlobalSingleton.updateAllViews();
                }

                eGl.PopAttributes();
            }
            else
                dBobbleUpTime = 0.0;
        }

        private void DrawWaterSurface(GLParameters Glp)
        {
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            // The transparency percentage is mapped to an alpha byte, so 40 % gives 102.
            byte nTransparency = (byte)(Glp.StaticPar.m_dWaterSurfaceTranparency_pct * 255 / 100);
            eGl.glColor(120, 160, 255, nTransparency);
            EBoundingBox bbox = GetBoundingBox();
            EVector3D t = Glp.Camera.TargetENZ_cm;

            // Without a model bounding box, a 200000-unit square is drawn around the camera target
            // at world height zero, because the translation cancels the target's height.
            if (bbox == null)
            {
                eGl.PushMatrix();
                eGl.glTranslate(0, 0, 0 - t.z);
                eGl.Scale(100000);

                eGl.BeginQuads();
                eGl.glVertex(-1f, -1f, 0f);
                eGl.glVertex(+1f, -1f, 0f);
                eGl.glVertex(+1f, +1f, 0f);
                eGl.glVertex(-1f, +1f, 0f);
                eGl.End();
                eGl.PopMatrix();
            }
            else if (bbox.IsValid)
            {
                // With a valid box, the quad covers the box grown by 5000 and lies at the
                // configured water depth, shifted into target-relative coordinates.
                bbox.Inflate(5000);
                eGl.BeginQuads();
                eGl.glVertex(bbox.xmin - t.x, bbox.ymin - t.y, Glp.StaticPar.m_dWaterSurfaceDepth_cm - t.z);
                eGl.glVertex(bbox.xmax - t.x, bbox.ymin - t.y, Glp.StaticPar.m_dWaterSurfaceDepth_cm - t.z);
                eGl.glVertex(bbox.xmax - t.x, bbox.ymax - t.y, Glp.StaticPar.m_dWaterSurfaceDepth_cm - t.z);
                eGl.glVertex(bbox.xmin - t.x, bbox.ymax - t.y, Glp.StaticPar.m_dWaterSurfaceDepth_cm - t.z);
                eGl.End();
            }

            eGl.PopAttributes();
        }

        /// <summary>
        /// Data
        /// </summary>
        BaseSurvey m_CurrentSurvey
        {
            // Backed by a weak reference, so the getter returns null once the survey has been
            // collected.
            get
            {
                return m_CurrentSurvey_wr.Target;
            }
            set
            {
                m_CurrentSurvey_wr.Target = value;
            }
        }



        /// <summary>
        /// Both the old and the new container are refreshed so that each can update its display of
        /// current status. The new one is then stored weakly and announced through the
        /// new-container notification, inside a crash-log scope tied to the new container.
        /// </summary>
        public void SetCurrentWaypointContainer(NaviModel.WaypointFile wpContainer)
        {
            int iuid = ECrashLog.sScopeBeg(wpContainer);
            {
                var cur = m_CurrentWaypointContainer.Target;
                if (cur != null)
                    cur.Refresh();
                if (wpContainer != null)
                    wpContainer.Refresh();

                m_CurrentWaypointContainer.Target = wpContainer;
                Notify_invoke(NotificationType.OnNewWayPointContainerAdded, wpContainer);
            }
            ECrashLog.sScopeEnd(iuid);
        }

        /// <summary>
        /// With create set, this never returns null: it falls back to adding a container with a
        /// unique name based on "Waypoints", or on "RemoteWaypoints" when remote, and that new
        /// container is returned but not made current here. With create false, it returns the
        /// current container or null.
        /// </summary>
        public WaypointFile GetCurrentWaypointContainer(bool create = true)
        {
            var cur = m_CurrentWaypointContainer.Target;
            if (cur != null)
            {
                // If we're connected to a remote, we'll never want to store new waypoints in a local WP container (e.g. the default WP folder).
                if (SyncRoot.IsRemote() && cur.IsLocalSelectable() && create)
                {
                    var wpManager = GlobalSingleton.DataModel.GetWaypointManager();
                    return wpManager.AddContainer(wpManager.getUniqueChildName("RemoteWaypoints"));
                }
                return cur;
            }
            else
            {
                if (create == false)
                    return null;

                var wpManager = GlobalSingleton.DataModel.GetWaypointManager();

                return wpManager.AddContainer(wpManager.getUniqueChildName("Waypoints"));
            }
        }

        public List<Waypoint> GetCurrentSurveyPointsList()
        {
            // Without a manager for those projects, or without an active project or survey-point
            // manager, an empty list is returned.
            var move3Manager = GetMove3ProjectManager(false);
            if (move3Manager == null)
                return new List<Waypoint>();
            var spManager = move3Manager?.GetActiveProject()?.GetNmSurveyPointManager();
            if (spManager != null)
                return spManager?.getSelectables<Waypoint>();

            // Return an empty list so the caller doesn't have to check for null
            return new List<Waypoint>();
        }

        /// <summary>
        /// Serialization
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            // The current survey, waypoint file and track are written as references under fixed
            // keys, so loading them back depends on these key names.
            ser.SerializeReference(m_CurrentSurvey_wr, "CurrentSurvey");

            ser.SerializeReference(m_CurrentWaypointContainer, "CurrentWaypointFile");

            ser.SerializeReference(m_CurrentTrack_wr, "CurrentTrack");

            ser.SerializeStringList(ref colormodeToggles, "ColorToggles");
            ser.SerializeStringList(ref paletteToggles, "PaletteToggles");

            // On load, missing or empty palette toggles are replaced by three default color modes,
            // so the palette cycle is never empty.
            if (ser.IsLoading())
            {
                //patch 7686
                if (paletteToggles == null || paletteToggles.Count == 0)
                {
                    paletteToggles = new List<string>() { nameof(SimpleColorMode.Shire), nameof(SimpleColorMode.Moria), nameof(SimpleColorMode.Bronze) };
                }
            }
        }


        #region KpProvider
        public void SetKpProvider(NaviModel.Runline.NMRunline kpp)
        {
            // Setting the same runline again returns early, which skips the refreshes and the
            // notification.
            if (m_CurrentKpProvider_wr.Target == kpp)
                return;

            int iuid = ECrashLog.sScopeBeg(kpp);
            {
                // The old and new runlines are refreshed so that their active state is redrawn;
                // then the weak reference is replaced and listeners are told about the new Kp
                // provider.
                var cur = m_CurrentKpProvider_wr.Target as NaviModel.Runline.NMRunline;
                if (cur != null)
                    cur.Refresh();
                if (kpp != null)
                    kpp.Refresh();

                m_CurrentKpProvider_wr = new WeakReference(kpp);
                Notify_invoke(NotificationType.OnNewKpProvider, kpp);
            }
            ECrashLog.sScopeEnd(iuid);
        }

        public NaviModel.Runline.NMRunline GetKpProvider(string task = null)
        {
            // The warning appears only when a task name is given, and it uses that name as the
            // title; callers that pass null get a silent null.
            var kpp = m_CurrentKpProvider_wr.Target as NaviModel.Runline.NMRunline;
            if (kpp == null && task != null)
                EMessageBox.ShowWarning("No runline currently activated!", task);

            return kpp;
        }

        public int GetKpProviderHash()
        {
            var runline = GetKpProvider(null);
            // 0 stands for "no runline"; otherwise the runline's GUID hash serves as a cheap
            // change check.
            return runline == null ? 0 : runline.GUID.GetHashCode();
        }
        #endregion KpProvider

        public LiveDataManager GetLiveDataManager(bool create = true)
        {
            // Returns null without creating anything when the realtime-data feature is
            // unavailable.
            if (!CheckProgramFeature(true, programFeatures.RealtimeData))
                return null;

            //first ask
            LiveDataManager liveManager = getSelectable<LiveDataManager>();
            if (liveManager != null)
                return liveManager;
            else
            {
                if (create == false) return null;

                // A new manager is attached under the project, and the project is refreshed so
                // that the tree shows it.
                liveManager = new LiveDataManager();
                var prj = getSelectable<EProject>();
                prj.AddChild(liveManager);
                prj.Refresh();
                return liveManager;
            }
        }

        public RoutesFolder getRoutesFolder(bool create)
        {
            // Finds an existing routes folder or, when create is true, adds one under the project
            // and refreshes it; returns null when none exists and create is false.
            RoutesFolder routesFolder = getSelectable<RoutesFolder>();
            if (routesFolder != null)
                return routesFolder;
            else
            {
                if (create == false) return null;

                routesFolder = new RoutesFolder();
                var prj = getSelectable<EProject>();
                prj.AddChild(routesFolder);
                prj.Refresh();
                return routesFolder;
            }
        }

        public virtual Views GetViews()
        {
            // Null when the model has no project child.
            return this.getChild<EProject>()?.GetViews();
        }

        public static bool focusAlreadyOpenForm(string caption)
        {
            // Focuses the first open form whose title matches the caption exactly and reports
            // whether one was found; a null caption matches nothing.
            if (caption == null)
                return false;
            foreach (Form f in Application.OpenForms)
            {
                if (f.Text == caption)
                {
                    f.Focus();
                    return true;
                }
            }
            return false;
        }

        public NaviModel.ProjectTree.MapsManager GetMaps(bool create = true)
        {
            // With create true, a missing maps manager is added to the project through AddChild's
            // second argument, without the refresh used by the other creators.
            var mapsManager = getSelectable<NaviModel.ProjectTree.MapsManager>();
            if (mapsManager != null)
                return mapsManager;
            if (create == false)
                return null;

            mapsManager = new NaviModel.ProjectTree.MapsManager();
            this.getChild<EProject>()?.AddChild(mapsManager, true);
            return mapsManager;
        }

        public NM3DViewNode getCurrentViewNode()
        {
            // Returns the first view node that reports itself as current, or null when none does.
            foreach (NM3DViewNode n in GetDataModel().getSelectables<NM3DViewNode>())
            {
                if (n.isCurrent())
                    return n;
            }
            return null;
        }
    }
}
