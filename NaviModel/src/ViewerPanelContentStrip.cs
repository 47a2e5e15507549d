/*
 * Builds and shows geometry for survey and editing tools, and writes a lock file.
 * SingleBeamSolidsurfaceMaker turns a stream of track points and normals into a grid of points
 * over a rectangle spanning the last two accepted points. LivePointCloudObject holds the linked
 * position and scalar colour of a live point source for serialization and property grids.
 * FloatingTool is the base for tool windows: it registers the tool for drawing, timer ticks and
 * input while its form is open and unregisters it on close. LocalSmoothTool previews and applies
 * moving-average smoothing around the node nearest the mouse, and SpikeSmoothingTool flags nodes
 * that lie too far from a smoothed copy and replaces them with three-point averages.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace NaviModel
{

    /// <summary>
    /// helper class for profile and level tools
    /// </summary>
    class SingleBeamSolidsurfaceMaker
    {
        /// <summary>
        /// size in cm
        /// </summary>
        int cellsize = 0;
        /// <summary>
        /// Full strip width in metres; addpoint halves it and converts it to centimetres. While it
        /// is zero or negative, addpoint only stores the point as the new anchor and never builds a
        /// strip.
        /// </summary>
        public double width_m = 0;

        /// <summary>
        /// Anchor point and normal of the previous strip end; the next strip is built from these to
        /// the new point.
        /// </summary>
        Alvetro.Common.MGeometry.EVector3D lastProfilePoint;
        Alvetro.Common.MGeometry.EVector3D lastProfileNormal;
        /// <summary>
        /// Latest generated strip; each new strip replaces the previous one, and DrawGL shows only
        /// this list.
        /// </summary>
        List<Alvetro.Common.MGeometry.EVector3D> surfacepoints;
        /// <summary>
        /// cell size in cm
        /// </summary>
        /// <param name="cellsize_cm"></param>
        public SingleBeamSolidsurfaceMaker(int cellsize_cm)
        {
            cellsize = cellsize_cm;
        }
        /// <summary>
        /// adds a new survey poind
        /// </summary>
        /// <param name="p"></param>
        /// <param name="normal"></param>
        /// <returns>returns a list of points if new points are available</returns>
        /// 
        double sumz = 0;
        /// <summary>
        /// Running sum and count of the z values seen since the last strip, averaged into the z of
        /// the next strip end.
        /// </summary>
        int numz = 0;

        /// <summary>
        /// Input is in centimetres and the distance to the anchor is compared in metres. With
        /// cellsize 50 the cell is 0.5 m: a point more than 10 m away resets the anchor without a
        /// strip, a point more than 1 m away closes a strip, and a nearer point only adds its z to
        /// the average and returns null. A null return means no new points.
        /// </summary>
        public List<Alvetro.Common.MGeometry.EVector3D> addpoint(Alvetro.Common.MGeometry.EVector3D p_cm, Alvetro.Common.MGeometry.EVector3D normal)
        {
            if (lastProfilePoint == null || width_m <= 0)
            {
                lastProfilePoint = p_cm;
                lastProfileNormal = normal;
                return null;
            }

            sumz += p_cm.z;
            numz++;

            // Distance in centimetres scaled to metres so it matches cs below.
            var d = p_cm.Distance(lastProfilePoint) * 0.01;
            var cs = cellsize * 0.01;

            if (d >20* cs)
            {
                lastProfilePoint = p_cm;
                lastProfileNormal = normal;
                return null;
            }

            if (d > 2 * cs)
            {
                // Averaging the collected z values flattens the strip end; the z of the passed
                // point object itself is overwritten, and that object also becomes the new anchor.
                var z = sumz / numz;
                p_cm.z = z;
                sumz = 0;
                numz = 0;

                // Half width in centimetres: width_m 2 gives w = 100 cm on each side of the track.
                double w = width_m * 100.0 * 0.5;
                //build a rectangular shape
                var a = lastProfilePoint - lastProfileNormal * w;
                var b = lastProfilePoint + lastProfileNormal * w;
                
                var c = p_cm - normal * w;
                var e = p_cm + normal * w;
                var tri = new Alvetro.Common.MGeometry.Triangulator(new List<Alvetro.Common.MGeometry.EVector3D> { a, b, c, e});
                // The grid is made at the cell size in centimetres and kept for DrawGL as well as
                // returned.
                surfacepoints = tri.createGrid(cellsize);

                lastProfilePoint = p_cm;
                lastProfileNormal = normal;

                
                return surfacepoints;
            }
            return null;
        }
        /// <summary>
        /// Draws the latest strip as red points, with coordinates taken relative to the camera
        /// target, matching the other drawing code here.
        /// </summary>
        public void DrawGL(GLParameters glp)
        {
            if(surfacepoints!=null)
            {
                double[] vertices = new double[surfacepoints.Count * 3];
                var c = glp.Camera.TargetENZ_cm;
                int j = 0;
                for (int i = 0; i < surfacepoints.Count; ++i)
                {
                    vertices[j++] = surfacepoints[i].x - c.x;
                    vertices[j++] = surfacepoints[i].y - c.y;
                    vertices[j++] = surfacepoints[i].z - c.z;
                }

                // Saving the current attribute bit keeps the red colour from leaking into later
                // drawing; it is restored by the PopAttributes call below.
                OpenTK.Graphics.OpenGL.GL.PushAttrib(OpenTK.Graphics.OpenGL.AttribMask.CurrentBit);
                OpenTK.Graphics.OpenGL.GL.Color3(1.0, 0.0, 0.0);

                OpenTK.Graphics.OpenGL.GL.EnableClientState(OpenTK.Graphics.OpenGL.ArrayCap.VertexArray);
                // Stride 0 means tightly packed triples of doubles, so the vertex count is the
                // array length divided by three.
                OpenTK.Graphics.OpenGL.GL.VertexPointer(3, OpenTK.Graphics.OpenGL.VertexPointerType.Double, 0, vertices);
                OpenTK.Graphics.OpenGL.GL.DrawArrays(OpenTK.Graphics.OpenGL.PrimitiveType.Points, 0, vertices.Length / 3);
                OpenTK.Graphics.OpenGL.GL.DisableClientState(OpenTK.Graphics.OpenGL.ArrayCap.VertexArray);

                eGl.PopAttributes();
            }
        }
    }

    /// <summary>
    /// object that links position and color data for a live point cloud
    /// </summary>
    public class LivePointCloudObject : SelroNor.dynamicGridContent.IPropertyHost, Alvetro.Common.ESerializer.ESerializable
    {

        /// <summary>
        /// Starts with an unlinked position and a fresh scalar colour maker, so colorMaker is
        /// non-null for Serialize and the GUI methods.
        /// </summary>
        public LivePointCloudObject()
        {
            colorMaker = new ColorMakerScalar();

        }

        /// <summary>
        /// Copies by linking: the new position links to the same source as the other object's
        /// position, and a fresh colour maker gets the other maker's scalar value through
        /// SetIntensity instead of sharing that maker.
        /// </summary>
        public LivePointCloudObject(LivePointCloudObject extra)
        {
            var pos = extra.Position;
            var ser = extra.colorMaker;
            Position.setLink(pos);
            colorMaker = new ColorMakerScalar();
            colorMaker?.SetIntensity(ser.ScalarValue);
        }

        public LinkedPosition Position = new LinkedPosition();
        public ColorMakerScalar colorMaker = null;
        /// <summary>
        /// Raised by the dynamic grid editor when the position is edited there.
        /// </summary>
        public System.Action onPositionChanged;


        /// <summary>
        /// Null when no colour maker exists; GetColorProvider and GetColorDataName pass that null
        /// on.
        /// </summary>
        public LinkedDouble GetColorLink()
        {
            return colorMaker?.ScalarValue;
        }

        /// <summary>
        /// Replaces the colour maker with a new one, so any settings of the previous maker are
        /// dropped before its scalar is linked to the provider's named data.
        /// </summary>
        public void SetColorProvider(ENMSelectable provider, string dataname)
        {
            colorMaker = new ColorMakerScalar();
            colorMaker?.ScalarValue.setLink(provider, dataname);
        }

        public void SetPositionProvider(ENMSelectable provider, string dataname)
        {
            Position.setLink(provider, dataname);
        }

        /// <summary>
        /// Links only the z component of the position, leaving its x and y link as set.
        /// </summary>
        public void SetDepthProvider(ENMSelectable provider, string dataname)
        {
            Position.SetLinkedZ(provider, dataname);
        }

        public ENMSelectable GetColorProvider()
        {
            return GetColorLink()?.Provider;
        }

        public string GetColorDataName()
        {
            return GetColorLink()?.Dataname;
        }



        /// <summary>
        /// Writes the position under "Position" with a new EVector3D as its default, then lets the
        /// colour maker write its own fields; colorMaker must not be null here.
        /// </summary>
        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            ser.LinkedPosition(Position, "Position", new Alvetro.Common.MGeometry.EVector3D());
            colorMaker.Serialize(ser);
        }

        public void SerializeList(string sListName, List<Alvetro.Common.ESerializer.ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Static so the type name is available without an instance; GetTypeName returns the same
        /// string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "LivePointCloudDataInfo";
        }

        /// <summary>
        /// Builds a section titled by the id, for example id 3 gives "Live Data 3", holding the
        /// position and the colour maker's own controls.
        /// </summary>
        public void EditLiveData(SelroNor.AutoControl.Handler v, int id)
        {
            var str = string.Format("Live Data {0}", id);
            v.Section(str, false);
            v.LinkedPosition("Position", Position, true);
            colorMaker.ExposeGui(v);
        }
        /// <summary>
        /// The category is named by the position's current display string; Position is passed by
        /// reference to the grid, whose change callback forwards to onPositionChanged.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            var pos = Position;
            dgc.addCategory(pos.getDisplayString());

            dgc.addVectorLiveDataLinked("Position", ref Position, "", "").onChanged = () =>
            {
                onPositionChanged?.Invoke();
            };

            dgc.addClass(colorMaker);
        }
    }

    /// <summary>
    /// Subclasses supply the GUI, drawing, owner and timer work; Show or ShowWithOKButton must be
    /// called first because af is only created there.
    /// </summary>
    abstract public class FloatingTool: SelroNor.AutoForm.Host, DataModel.DrawListener,DataModel.TimerTarget
    {
        protected SelroNor.AutoForm af = null;
        public abstract void ExposeGui(SelroNor.AutoControl.Handler v);
        public abstract void DrawGL(GLParameters glp);
        public abstract ENMSelectable getOwner();

        /// <summary>
        /// Called on each timer tick; when the owner is no longer in the data model tree the form
        /// is closed and onTimer is skipped for that tick.
        /// </summary>
        public void onTick()
        {
            var owner = getOwner();
            if (owner != null && !GlobalSingleton.DataModel.residentInTree(owner))
            {
                af.Close();
                return;
            }

            onTimer();

        }
        public abstract void onTimer();

        /// <summary>
        /// Default does nothing; K forwards every mouse-up here.
        /// </summary>
        virtual protected void onMouseUp(GLParameters Glp, System.Windows.Forms.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Returning false reports the key as not handled.
        /// </summary>
        virtual protected bool OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Registers the tool for drawing, timer ticks and input before the form opens; the form's
        /// close callback unregisters all three through close.
        /// </summary>
        public void Show(string caption)
        {
            GlobalSingleton.DataModel.addDrawObject(this);
            GlobalSingleton.DataModel.addTimerTarget(this);
            GlobalSingleton.DataModel.SetInputListener(new K(this));

            af = new SelroNor.AutoForm(this, caption,300, false, null, null, 900);

            af.Show(GlobalSingleton.MF, false, host =>
            {
                close();
            });
        }

        /// <summary>
        /// Same registration as Show; the OK callback unregisters the tool before running onok, and
        /// the other callback only unregisters.
        /// </summary>
        public void ShowWithOKButton(string caption, System.Action onok)
        {
            GlobalSingleton.DataModel.addDrawObject(this);
            GlobalSingleton.DataModel.addTimerTarget(this);
            GlobalSingleton.DataModel.SetInputListener(new K(this));

            af = new SelroNor.AutoForm(this, caption,300, false, null, null, 600);

            af.Show(GlobalSingleton.MF, host =>
            {
                ok(onok);
            }, host =>
            {
                close();
            });
        }

        private void ok(System.Action onok)
        {
            // Unregistering first means onok runs after the tool has stopped drawing, ticking and
            // receiving input.
            close();
            onok();
        }

        /// <summary>
        /// Sets the input listener to nothing instead of restoring whatever listener was there
        /// before Show.
        /// </summary>
        private void close()
        {
            GlobalSingleton.DataModel.removeTimerTarget(this);
            GlobalSingleton.DataModel.removeDrawObject(this);
            GlobalSingleton.DataModel.SetInputListenerToNothing();
        }

        /// <summary>
        /// Input adapter installed while the tool is open: it swallows mouse-down, forwards
        /// mouse-up, closes the form on Escape and passes other keys to the tool.
        /// </summary>
        class K : ENMSelectable
        {
            FloatingTool t;

            public K(FloatingTool t)
            {
                this.t = t;
            }
            public override bool OnMouseDown( GLParameters Glp, System.Windows.Forms.MouseEventArgs e)
            {
                return true;
            }
                
            public override bool OnMouseUp( GLParameters Glp,  System.Windows.Forms.MouseEventArgs e)
            {
                t.onMouseUp(Glp, e);
                return true;
            }

            public override bool OnKeyDown(System.Windows.Forms.KeyEventArgs e)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Escape)
                {
                    t.af.Close();
                    return true;
                }
                return t.OnKeyDown(e);
            }
        }
    }
 
    class LocalSmoothTool: FloatingTool
    {

        /// <summary>
        /// Order matches the mask chosen in DrawGL: index 0 smooths x, y and z, 1 only x and y, 2
        /// only z.
        /// </summary>
        static List<string> components = new List<string> { "XYZ", "XY", "Z" };

        ENMSelectable sel;
        /// <summary>
        /// Cached copy of the selection's line, in metres, used for nearest-node search and bounds
        /// checks.
        /// </summary>
        List<Alvetro.Common.MGeometry.EVector3D> line;
        Alvetro.Common.MGeometry.ETouchTree tt;
        /// <summary>
        /// inearest is the node nearest the mouse ray; strength is the number of nodes smoothed on
        /// each side of it.
        /// </summary>
        int inearest = 0;
        int strength = 1;
        int component = 0;

        /// <summary>
        /// Frame counter seen at the last tick and how many ticks in a row it stayed unchanged.
        /// </summary>
        int lastframecount;
        int numsame;
        /// <summary>
        /// Preview of 2*strength+1 entries computed in DrawGL; entry i belongs to line node
        /// inearest - strength + i. Empty when the mouse is too far from the line.
        /// </summary>
        List<Alvetro.Common.MGeometry.EVector3D> smoothedRange = new List<Alvetro.Common.MGeometry.EVector3D>();


        public LocalSmoothTool(ENMSelectable sel)
        {
            this.sel = sel;
            updateLine();
        }

        /// <summary>
        /// Any change to the radio or slider redraws all views so the preview follows the new
        /// settings.
        /// </summary>
        public override void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            v.Radio("Components", ref component, components);
            v.Slider("Window (Nodes to each side)",ref strength, 1,100, true, true);
            if (v.varsChanged())
            {
                GlobalSingleton.updateAllViews();
            }
        }

        /// <summary>
        /// Writes the current preview into the selection's single polyline, skipping entries whose
        /// node index falls outside the cached line, then commits the change and reloads the line.
        /// </summary>
        void applySmooth( int ibutton)
        {
            if (smoothedRange.Count == 0) return;

            var polylines = sel.getPolylines(null);
            if (polylines.vv_m.Count != 1)
            {
                Alvetro.Utils.EMessageBox.ShowError("Only one line is allowed", "Apply local smooth");
                return;
            }
            var line = polylines.vv_m[0];

            for (int i = 0; i < smoothedRange.Count; ++i)
            {
                // With inearest 10 and strength 3, entries 0 to 6 map to nodes 7 to 13.
                int j = inearest - strength + i;
                if ((j < 0) || (j >= this.line.Count)) continue;

                line[j].set(smoothedRange[i]);
            }
                    
            polylines.applyChanges(sel);

            updateLine();
  
        }

        protected override void onMouseUp(GLParameters Glp, System.Windows.Forms.MouseEventArgs e)
        {
            // Applies only when the GL parameters report a click, not on every mouse-up.
            if (Glp.m_bClicked)
            {
                applySmooth(0);
            }
        }

        /// <summary>
        /// Each frame finds the node nearest the mouse ray, rebuilds the smoothing preview around
        /// it and draws it; applySmooth later uses this preview unchanged.
        /// </summary>
        public override void DrawGL(GLParameters glp)
        {
            var camTargetOrigin = glp.Camera.TargetENZ_cm;
            var ray_dir = glp.Camera.MouseRayDirection;
            var ray_source = glp.Camera.MouseRaySource;


            inearest = tt.FindNearestPoint(ray_source, ray_dir);
            var ak = new Alvetro.Common.MGeometry.Geometry.KernelArray(line);

            // The line is in metres; scaling by 100 gives centimetres for distance and drawing.
            var pclosest = ak.getAt(inearest) * 100;
            if (pclosest == null) return;

            var dist = pclosest.DistanceToLine(ray_source, ray_dir);
            var pixrad = glp.Camera.ScreenSize_px(dist, pclosest);

            // The preview is cleared before the distance test, so when the mouse is more than 100
            // pixels from the nearest node the old preview cannot be applied by a click.
            smoothedRange = new List<Alvetro.Common.MGeometry.EVector3D>();
            if (pixrad > 100) return;

            //add all positions in our range first
            int beg = inearest - strength;
            int end = inearest + strength;

            // At the ends of the line these indices can lie before the first or after the last
            // node; such entries are still computed but skipped when applying and drawing.
            for (int i = beg; i <= end; ++i)
            {
                smoothedRange.Add(ak.getAt(i));
            }
            
            {   //build a mask of the coordinates we want to smooth

                // Bit 1 selects x, bit 2 y and bit 4 z: 7 means all three, 3 x and y, 4 only z.
                int mask = 0;
                if (component == 0) mask = 7;
                if (component == 1) mask = 3;
                if (component == 2) mask = 4;

                bool sx = (mask & 1) != 0;
                bool sy = (mask & 2) != 0;
                bool sz = (mask & 4) != 0;

                //add all positions in our range first
                for (int q0 = 0; q0 < strength; ++q0)
                {
                    //first compute 3 point moving average for all points
                    List<Alvetro.Common.MGeometry.EVector3D> averages = new List<Alvetro.Common.MGeometry.EVector3D>(strength);
                    // Pass q0 averages entries strength-q0 to strength+q0, widening around the
                    // centre each pass. With strength 2, pass 0 smooths entry 2 and pass 1 entries
                    // 1 to 3; entries 0 and 2*strength are never changed and serve only as
                    // neighbours.
                    beg = strength - q0;
                    end = strength + q0;
                    for (int q = beg; q <= end; ++q)
                    {
                        var p = new Alvetro.Common.MGeometry.EVector3D();
                        p.Add(smoothedRange[q - 1]);
                        p.Add(smoothedRange[q]);
                        p.Add(smoothedRange[q + 1]);
                        p.Scale(1.0 / 3.0);
                        averages.Add(p);
                    }
                    for (int i = 0; i < averages.Count; ++i)
                    {
                        // All averages of a pass are computed before any are written, so each pass
                        // reads only the previous pass's values; only the masked components are
                        // replaced.
                        var orig = new Alvetro.Common.MGeometry.EVector3D(smoothedRange[beg + i]);
                        if (sx) orig.x = averages[i].x;
                        if (sy) orig.y = averages[i].y;
                        if (sz) orig.z = averages[i].z;
                        smoothedRange[beg + i] = orig;
                    }
                }
            }

            // Only entries mapped to real nodes are drawn, scaled to centimetres.
            List<Alvetro.Common.MGeometry.EVector3D> drawpoints = new List<Alvetro.Common.MGeometry.EVector3D>();
            for (int i = 0; i < smoothedRange.Count; ++i)
            {
                int j = inearest - strength + i;
                if ((j < 0) || (j >= this.line.Count)) continue;
                drawpoints.Add(smoothedRange[i]*100);
            }

            //draw
            glp.CameraLightBeg();

            OpenTK.Graphics.OpenGL.GL.PushAttrib(OpenTK.Graphics.OpenGL.AttribMask.LineBit);

            eGl.glColor(0xBB0000);
            glp.DrawSphereManip(pclosest, 1.1);


            {   //display distance of closest on left or right side
                // The middle entry is the smoothed position of the nearest node; the label at the
                // midpoint shows how far smoothing moves that node, converted back to metres for
                // formatting.
                int n = smoothedRange.Count / 2;
                var p1 = smoothedRange[n] * 100;
                var p = (p1 + pclosest) * 0.5;
                var s = Alvetro.Utils.EUtil.FormatWithXYUnit(p1.Distance(pclosest) * 0.01,true);

                OpenTK.Graphics.OpenGL.GL.PushMatrix();
                eGl.glTranslate(p - camTargetOrigin);
                glp.DrawStringPost(s, 1, 1, true);
                OpenTK.Graphics.OpenGL.GL.PopMatrix();

            }
            
            // Line width and colour apply to the green spheres and the strip through the preview;
            // the pushed line bit restores the width afterwards.
            OpenTK.Graphics.OpenGL.GL.LineWidth(4);
            eGl.glColor(0x00BB00);
            for (int i = 0; i < drawpoints.Count; ++i)
            {
                glp.DrawSphereManip(drawpoints[i], 1);
            }

            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
            for (int i = 0; i < drawpoints.Count; ++i)
            {
                eGl.glVertex(drawpoints[i] - camTargetOrigin);
            }
            OpenTK.Graphics.OpenGL.GL.End();

            eGl.PopAttributes();

            glp.CameraLightEnd();
        }

        public override ENMSelectable getOwner()
        {
            return sel;
        }

        /// <summary>
        /// Reloads the line once the frame counter has stayed the same for five ticks in a row,
        /// that is, once rendering is idle; it reloads only when the count reaches exactly five,
        /// and a new frame resets the count.
        /// </summary>
        public override void onTimer()
        {
            int f = GlobalSingleton.glp.DynamicPar.m_nFrameCount;
            if (f == lastframecount)
            {
                numsame++;
                if (numsame == 5)
                {
                    updateLine();
                }
            }
            else
            {
                lastframecount = f;
                numsame = 0;
            }
        }

        /// <summary>
        /// Rebuilds the nearest-node search tree whenever the line is reloaded, so inearest indexes
        /// the current line.
        /// </summary>
        void updateLine()
        {
            line = sel.getPolylineCollectionLine();
            tt = new Alvetro.Common.MGeometry.ETouchTree(line, 1);
        }
    }   

    /// <summary>
    /// A helper tool that detects spikes on the selected polyline by comparing it with a smoothed copy, and smooths them
    /// </summary>
    class SpikeSmoothingTool : FloatingTool
    {
        ENMSelectable sel;
        List<Alvetro.Common.MGeometry.EVector3D> line;

        /// <summary>
        /// Window half-width in points for the smoothed copy, and the spike threshold in line units
        /// (metres), default 0.1.
        /// </summary>
        private int movingAverageWindow = 1;
        private double thresholdDistance = 0.1;


        /// <summary>
        /// Smoothed copy of line, with the same indexing as line.
        /// </summary>
        private List<Alvetro.Common.MGeometry.EVector3D> smoothed;
        /// <summary>
        /// Drawn in green; its touch tree also finds the node nearest the camera target.
        /// </summary>
        CaltaTec.EPolyline3D smoothLine;
        /// <summary>
        /// Incremented after each apply so the dirty check in updateLine reloads the line even when
        /// the window is unchanged.
        /// </summary>
        int linerev = 0;
        /// <summary>
        /// Indices of spike nodes in ascending order, as built by updateLine; getIndex and DrawGL
        /// rely on that order for binary search.
        /// </summary>
        List<int> spikeIndices;
        int inearest;

        public SpikeSmoothingTool(ENMSelectable sel)
        {
            this.sel = sel;
            updateLine();
        }

        public override void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            // spikeIndices must already exist, which the constructor ensures through updateLine.
            v.Label("Spikes detected", spikeIndices.Count.ToString()+" spikes");
            v.Slider("Smooth line window (pts on each side)", ref movingAverageWindow, 1,10,false,true);
            v.SliderWithXYUnit("Distance threshold", ref thresholdDistance, 0, 1.0,1,false,5);
            v.Buttons("Jump to", new[] { "<<", ">>", "Smallest", "Biggest" }, onJump, null, true);
            v.Buttons(null,new[] {"Smooth spikes"}, onClick, null, true);
        }

        /// <summary>
        /// Moves the camera to the chosen spike; with no spikes getIndex gives -1, and the
        /// exception from indexing with it is caught, so the camera stays put.
        /// </summary>
        void onJump(int buttonIndex)
        {
            try
            {
                int idx = getIndex(buttonIndex);
                GlobalSingleton.setCameraTarget(line[idx]*100);
            }
            catch(Exception)
            {

            }
            
        }

        /// <summary>
        /// Buttons 2 and 3 pick the spike with the smallest or largest squared distance to the
        /// smoothed line, the first one on ties. Buttons 0 and 1 step back or forward from
        /// inearest: with spikes [4, 9, 15] and inearest 9, "&lt;&lt;" gives 4 and "&gt;&gt;" gives
        /// 15; with inearest 10 the insert position is 2, so "&lt;&lt;" gives 9 and "&gt;&gt;"
        /// gives 15.
        /// </summary>
        int getIndex(int buttonIndex)
        {
            if (spikeIndices == null || spikeIndices.Count == 0) return -1;
            if (buttonIndex == 2 || buttonIndex == 3)
            {
                double min = 1e300;
                double max = -1e300;

                int imin = 0;
                int imax = 0;

                for (int i = 0; i < spikeIndices.Count; i++)
                {
                    var idx = spikeIndices[i];
                    var d = line[idx].SquaredDistance(smoothed[idx]);
                    if (d < min)
                    {
                        min = d;
                        imin = idx;
                    }
                    if (d > max)
                    {
                        max = d;
                        imax = idx;
                    }
                }

                if (buttonIndex == 2) return imin; 
                return imax;
            }

            //binary search where new camera target is the next spike
            var i0 = spikeIndices.BinarySearch(inearest);
            if (i0 >= 0)
            {
                if (buttonIndex == 0) i0--;
                if (buttonIndex == 1) i0++;
            }
            else
            {
                //didn't find exact value, so take the one where our value would be inserted
                i0 = ~i0;   //get the 1's complement, which is the insert position
                if (buttonIndex == 0) i0--;
            }
            // Stepping before the first spike stays on the first, and any position at or past the
            // last entry returns the last spike.
            if (i0 < 0) i0 = 0;
            if (i0 >= spikeIndices.Count - 1)
            {
                return spikeIndices.Last();
            }
            //return next index
            return spikeIndices[i0];

        }

        /// <summary>
        /// Replaces each spike with the average of itself and its two neighbours on the selection's
        /// single polyline; all averages are taken from the unchanged line before any are written,
        /// so adjacent spikes do not feed into one another.
        /// </summary>
        void onClick(int buttonIndex)
        {
            var polylines = sel.getPolylines(null);
            if (polylines.vv_m.Count != 1)
            {
                Alvetro.Utils.EMessageBox.ShowError("Only one line is allowed", "Apply local smooth");
                return;
            }
            var line = polylines.vv_m[0];
            var ak = new Alvetro.Common.MGeometry.Geometry.KernelArray(line);

            //first compute 3 point moving average for all points
            List<Alvetro.Common.MGeometry.EVector3D> lsSmoothed = new List<Alvetro.Common.MGeometry.EVector3D>();
            for (int i=0; i<spikeIndices.Count; i++)
            {
                var j = spikeIndices[i];
                var p = new Alvetro.Common.MGeometry.EVector3D();
                p.Add(ak.getAt(j - 1));
                p.Add(ak.getAt(j));
                p.Add(ak.getAt(j + 1));
                p.Scale(1.0 / 3.0);
                lsSmoothed.Add(p);
            }

            for (int i = 0; i < spikeIndices.Count; i++)
            {
                var j = spikeIndices[i];
                line[j].set(lsSmoothed[i]);
            }

            polylines.applyChanges(sel);
            // Bumping linerev makes the next updateLine reload the line and rebuild the smoothed
            // copy and spike list.
            linerev++;
            updateLine();
        }

        /// <summary>
        /// Draws the smoothed line, then for up to 50 spikes on each side of the one found near the
        /// camera target draws a red sphere, a segment to its smoothed position and, when that
        /// segment covers more than 30 pixels, its length.
        /// </summary>
        public override void DrawGL(GLParameters glp)
        {
            // Saving the colour and line bits restores the red colour and line width 4 once
            // drawing ends.
            OpenTK.Graphics.OpenGL.GL.PushAttrib(OpenTK.Graphics.OpenGL.AttribMask.CurrentBit | OpenTK.Graphics.OpenGL.AttribMask.LineBit);
            OpenTK.Graphics.OpenGL.GL.LineWidth(4);
            smoothLine.lineColor = Color.Green;
            smoothLine.DrawGL(glp);

            eGl.glColor(Color.Red);

            var origin = glp.Camera.TargetENZ_cm;
            inearest = smoothLine.m_TouchTree.FindNearestPoint(origin, null);

            glp.CameraLightBeg();

            var center_idx = spikeIndices.BinarySearchForNearest(inearest);
            // The window is clamped to the list; with no spikes end_idx becomes -1, which is below
            // beg_idx, so none of the loops below run.
            int beg_idx = center_idx - 50;
            int end_idx = center_idx + 50;
            if (beg_idx < 0) beg_idx = 0;
            if (end_idx > spikeIndices.Count - 1) end_idx = spikeIndices.Count - 1;
            for (int i = beg_idx; i <= end_idx; i++)
            {
                var idx = spikeIndices[i];
                glp.DrawSphereManip(line[idx]*100, 1);
            }

            glp.CameraLightEnd();

            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Lines);
            for (int i = beg_idx; i <= end_idx; i++)
            {
                var idx = spikeIndices[i];
                var a = line[idx]*100;
                var b = smoothed[idx]*100;
                eGl.glVertex(a - origin);
                eGl.glVertex(b - origin);
            }
            OpenTK.Graphics.OpenGL.GL.End();

            for (int i = beg_idx; i <= end_idx; i++)
            {
                var idx = spikeIndices[i];
                var a = line[idx] * 100;
                var b = smoothed[idx] * 100;
                var m = (b + a) * 0.5;
                var dist = a.Distance(b);
                var pix = glp.Camera.ScreenSize_px(dist, m);
                if (pix > 30)
                {
                    var txt = Alvetro.Utils.EUtil.FormatWithXYUnit(dist * 0.01, true);
                    OpenTK.Graphics.OpenGL.GL.PushMatrix();
                    eGl.glTranslate((b + a) * 0.5 - origin);
                    glp.DrawStringPost(txt, 1, 1, true);
                    OpenTK.Graphics.OpenGL.GL.PopMatrix();
                }
            }

            eGl.PopAttributes();
        }

        public override ENMSelectable getOwner()
        {
            return sel;
        }

        /// <summary>
        /// on poll, get new polylines if they have been updated
        /// </summary>
        public override void onTimer()
        {
            updateLine();
        }

        void updateLine()
        {
            // One DirtyCheck covers the window size and linerev and so decides whether the line
            // and smoothed copy are rebuilt; a separate one on the threshold alone decides whether
            // only the spike list needs rebuilding.
            bool lineOrSmoothHasChanged = 
                Alvetro.Common.Utils.DirtyCheck.begin(this, "strength").add(movingAverageWindow).add(linerev).isDirty();

            bool spikeHasChanged= Alvetro.Common.Utils.DirtyCheck.begin(this, "th").add(thresholdDistance).isDirty();

            if (lineOrSmoothHasChanged)
            {
                // A null line becomes an empty list so smoothing and the spike loop still work.
                line = sel.getPolylineCollectionLine() ?? new List<Alvetro.Common.MGeometry.EVector3D>();
                smoothed = Alvetro.Common.MGeometry.Geometry.smooth(line, movingAverageWindow);
                smoothLine = new CaltaTec.EPolyline3D(smoothed);
                GlobalSingleton.updateAllViews();
            }

            //recompute spike indices
            if (lineOrSmoothHasChanged || spikeHasChanged) 
            {
                spikeIndices = new List<int>();
                // Comparing squared distances avoids a square root: a 0.1 threshold becomes 0.01.
                var sq_threshold = thresholdDistance * thresholdDistance;
                for (int i = 0; i < line.Count; i++)
                {
                    if (line[i].SquaredDistance(smoothed[i]) > sq_threshold)
                    {
                        spikeIndices.Add(i);
                    }
                }
                GlobalSingleton.updateAllViews();
            }
        }
    }
    /// <summary>
    /// Writes a lock file containing the machine name, and deletes it on Close or from the
    /// finalizer.
    /// </summary>
    class Locker
    {
        string fn = null;
        public Locker(string fn)
        {

            // Any failure to write leaves fn null, so Close never deletes a file this object did
            // not write.
            try
            {

                //write the lock file and store the filename so we can delete it leater
                var file = new StreamWriter(fn);
                file.WriteLine(Environment.MachineName);
                file.Close();
                this.fn = fn;
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Fallback when Close was not called; it runs only when the garbage collector finalizes
        /// the object, so the file may remain for a while.
        /// </summary>
        ~Locker()
        {
            Close();

        }
        /// <summary>
        /// Calling this again does nothing once fn is null; if the delete throws, fn stays set and
        /// the finalizer tries again.
        /// </summary>
        public void Close()
        {
            try
            {
                if (fn != null)
                {
                    File.Delete(fn);
                    fn = null;

                }
            }
            catch (Exception)
            { }
        }
    }

}
