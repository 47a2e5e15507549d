/*
 * Samples terrain heights from a tile cache on a square grid around the current target, using one
 * of four selectable interpolation methods, and draws the results as points in the GL view. On
 * each timer tick the tool hashes the selected method, its parameters, the target's x and y, the
 * radius and the density. When that hash differs from the one stored with the last result, it
 * builds a job and runs it on a background task. The job creates its own TileCache, builds the
 * grid, and lets the method produce a flat x,y,z array with its timing. Later ticks poll the job,
 * adopt its DataSet and refresh all views, and DrawGL renders it relative to the camera target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    class TileCacheTestTool : FloatingTool
    {
        /// <summary>
        /// GUI-editable parameters; onTimer reads them on every tick to decide whether a new
        /// computation is needed.
        /// </summary>
        public SettingsUI settings_ui = new SettingsUI();

        /// <summary>
        /// Last completed result, both drawn and compared by hash against the current settings;
        /// stays null until the first job succeeds.
        /// </summary>
        private DataSet currentset=null;
        /// <summary>
        /// Non-null while a background job is pending; onTimer starts no new job until this is
        /// cleared.
        /// </summary>
        private job currentjob=null;


        public class SettingsUI : Host
        {
            /// <summary>
            /// Half-width of the sample grid in steps, so the grid has (2*radius+1) points per
            /// side: 101 for the default 50.
            /// </summary>
            public int radius = 50;
            /// <summary>
            /// Index into the "x0".."x4" radio; getGrid turns it into 2^density samples per cell.
            /// </summary>
            public int density = 2;
            /// <summary>
            /// Index into methods, kept in range by the wrap-around in onNextMethod and
            /// onPrevMethod.
            /// </summary>
            public int method = 0;


            /// <summary>
            /// The order here fixes the meaning of the method index, and the combo lists the
            /// entries in this order.
            /// </summary>
            private Method[] methods = new Method[] { new getInterpolatedz(), new getInterpolatedz_at_any_cost(),new getInterpolatedIDW(), new getInterpolatedKriging() };

            public void ExposeGui(Handler v)
            {
                v.Int("Radius", ref radius, "cells");
                v.Radio("Density", ref density, new string[] { "x0", "x1", "x2", "x3", "x4" });
                
                // The combo shows each method's runtime class name via getname, and the arrow
                // buttons cycle through the same list.
                v.JekRow("Method", null).combo(ref method, methods.Select(k=>k.getname()).ToArray())
                    .button("<", onPrevMethod)
                    .button(">", onNextMethod);

                // Appends the controls of whichever method is currently selected, so the panel
                // changes with the selection.
                getMethod().ExposeGui(v);
            }

            private void onNextMethod(string obj)
            {
                method++;
                // Wraps past the last entry: with four methods, 3 becomes 4 and is reset to 0.
                if (method == methods.Length) method = 0;
            }

            private void onPrevMethod(string obj)
            {
                method--;
                // Wraps below the first entry: 0 becomes -1 and is reset to 3 for four methods.
                if (method == -1) method = methods.Length - 1;
            }

            public Method getMethod()
            {
                return methods[method];
            }

            /// <summary>
            /// Combines the method index with the selected method's parameter hash, so switching
            /// method or editing its parameters changes the job hash in onTimer.
            /// </summary>
            public int getHash()
            {
                Hash h = new Hash();
                h.add(method);
                h.add(getMethod().getSettings().getHash());
                return h.val;
            }
        }


        public abstract class Method : Host
        {
            /// <summary>
            /// Per-job parameters; tc and grid are left unset by onTimer and filled in by job.run
            /// before getPoints is called.
            /// </summary>
            public class Input
            {                
                public Alvetro.Common.DTM.NaviModelBaseDB db;
                public int radius;
                public int density;
                public EVector3D c;
                public List<EVector2D> grid;
                public TileCache tc;
            }


            public abstract MethodSettings getSettings();

            /// <summary>
            /// Implementations return a flat array of x, y, z triples, one triple per kept grid
            /// point.
            /// </summary>
            public abstract double[] getPoints(Input db,MethodSettings s);

            public virtual void ExposeGui(Handler v)
            {
                
            }

            public string getname()
            {
                return this.GetType().Name;
            }

            /// <summary>
            /// Times only getPoints, so the reported milliseconds exclude TileCache creation and
            /// grid building in job.run.
            /// </summary>
            public DataSet calculateData(Input input,MethodSettings s,int hash)
            {
                double t0 = HiPerfTimer.GetTime_ms();
                var xyz = getPoints(input,  s);
                double t1 = HiPerfTimer.GetTime_ms();
                return new DataSet(hash,xyz, t1 - t0);
            }            
        }

        private class getInterpolatedz_at_any_cost : Method
        {
            private int stoplevel=30;

            public override void ExposeGui(Handler v)
            {
                v.Int("Stoplevel", ref stoplevel);
            }

            public override MethodSettings getSettings()
            {
                // Copies the current value, so later GUI edits do not alter a settings object
                // already held by a job.
                return new MySettings() { stoplevel = stoplevel };
            }

            /// <summary>
            /// Casts to this class's own settings type; the settings are expected to come from this
            /// method's getSettings, as job's constructor does.
            /// </summary>
            public override double[] getPoints(Input input,MethodSettings s)
            {
                return getPoints(input, s as MySettings);
            }
            private static double[] getPoints(Input input,MySettings s)
            {
                // Every grid point yields one triple, so the array length is exactly three times
                // the grid size.
                List<double> r = new List<double>(input.grid.Count * 3);
                for (int i = 0; i < input.grid.Count; i++)
                {
                    var x = input.grid[i].x;
                    var y = input.grid[i].y;
                    var z = input.tc.getInterpolatedz_at_any_cost(x, y, s.stoplevel);
                    r.Add(x);
                    r.Add(y);
                    r.Add(z);
                }

                return r.ToArray();
            }


            private class MySettings : MethodSettings
            {
                public int stoplevel;

                /// <summary>
                /// Only stoplevel affects the result, so it is the only value hashed.
                /// </summary>
                public override int getHash()
                {
                    Hash h = new Hash();
                    h.add(stoplevel);
                    return h.val;
                }
            }
        }

        private class getInterpolatedz : Method
        {
            public override void ExposeGui(Handler v)
            {

            }

            public override MethodSettings getSettings()
            {
                return new MS();
            }
            
            public override double[] getPoints(Input input,MethodSettings s)
            {
                List<double> r = new List<double>(input.grid.Count * 3);
                for (int i = 0; i < input.grid.Count; i++)
                {
                    var x = input.grid[i].x;
                    var y = input.grid[i].y;
                    var z = input.tc.getInterpolatedz(x, y);
                    // Points where the cache returns int.MinValue are dropped, so this method can
                    // return fewer triples than there are grid points.
                    if (z != int.MinValue)
                    {
                        r.Add(x);
                        r.Add(y);
                        r.Add(z);
                    }
                }

                return r.ToArray();
            }

            /// <summary>
            /// Has no parameters, so its hash is constant and only the method index distinguishes
            /// it in SettingsUI.getHash.
            /// </summary>
            private class MS : MethodSettings
            {
                public override int getHash()
                {
                    return 0;
                }
            }
        }

        private class getInterpolatedIDW : Method
        {
            private int searchRadius = 6;
            private double power = 5;

            public override void ExposeGui(Handler v)
            {
                v.Int("SearchRadius (cell)", ref searchRadius);
                v.Double("Power", ref power);
            }


            public override MethodSettings getSettings()
            {
                // Snapshots both parameters so a running job keeps the values it started with.
                return new MySettings() { searchRadius = searchRadius, power = power };
            }

            public override double[] getPoints(Input input,MethodSettings s)
            {
                return getPoints(input, s as MySettings);
            }
            private static double[] getPoints(Input input,MySettings s)
            {
                List<double> r = new List<double>(input.grid.Count * 3);
                for (int i = 0; i < input.grid.Count; i++)
                {
                    var x = input.grid[i].x;
                    var y = input.grid[i].y;
                    // Unlike getInterpolatedz, every result is kept, so the output always has one
                    // triple per grid point.
                    var z = input.tc.getInterpolatedZ_IDW(x, y,s.searchRadius,s.power);
                    r.Add(x);
                    r.Add(y);
                    r.Add(z);
                }

                return r.ToArray();
            }

            private class MySettings : MethodSettings
            {         
                public int searchRadius;
                public double power;

                /// <summary>
                /// Both parameters are hashed, so changing either one triggers a recomputation.
                /// </summary>
                public override int getHash()
                {
                    Hash h = new Hash();
                    h.add(searchRadius);
                    h.add(power);
                    return h.val;
                }
            }
        }

        private class getInterpolatedKriging : Method
        {
            private int searchRadius = 5;

            public override void ExposeGui(Handler v)
            {
                v.Int("SearchRadius (cell)", ref searchRadius);
            }


            public override MethodSettings getSettings()
            {
                // Snapshots the search radius so later GUI edits do not reach a running job.
                return new MySettings() { searchRadius = searchRadius};
            }

            public override double[] getPoints(Input input, MethodSettings s)
            {
                return getPoints(input, s as MySettings);
            }

            private static double[] getPoints(Input input, MySettings s)
            {
                List<double> r = new List<double>(input.grid.Count * 3);
                for (int i = 0; i < input.grid.Count; i++)
                {
                    var x = input.grid[i].x;
                    var y = input.grid[i].y;
                    // Every grid point is kept, whatever value the cache returns.
                    var z = input.tc.getInterpolatedZ_Krigging(x, y, s.searchRadius);
                    r.Add(x);
                    r.Add(y);
                    r.Add(z);
                }

                return r.ToArray();
            }

            private class MySettings : MethodSettings
            {
                public int searchRadius;

                public override int getHash()
                {
                    Hash h = new Hash();
                    h.add(searchRadius);
                    return h.val;
                }
            }
        }

        public  abstract class MethodSettings
        {
            public abstract int getHash();
        }

        /// <summary>
        /// Immutable-in-practice result of one job: the hash it was computed for, the flat x,y,z
        /// triples and the getPoints duration.
        /// </summary>
        public class DataSet
        {
            public int hash;
            public double[] xyz;
            public double processingtime_ms;

            public DataSet(int hash, double[] xyz, double processingtime_ms)
            {
                this.hash = hash;
                this.xyz = xyz;
                this.processingtime_ms = processingtime_ms;
            }
        }

        /// <summary>
        /// One background computation; run executes on a worker task while onTimer polls rs and
        /// failed from the timer.
        /// </summary>
        class job
        {
            Method m;
            MethodSettings settings;
            Method.Input input;
            int hash;
            public DataSet rs;
            public bool failed;

            public job(Method m, Method.Input input, int hash)
            {
                this.m = m;
                // Settings are captured at construction, on the timer thread, rather than when run
                // starts.
                this.settings = m.getSettings();
                this.input = input;
                this.hash = hash;
            }

            public void run()
            {                
                try
                {
                    // Each job builds its own TileCache from the database before the grid, because
                    // getGrid needs its cell size.
                    input.tc = new TileCache(input.db, 32, "depth.map");
                    input.grid = getGrid(input);

                    rs = m.calculateData(input, settings, hash);
                }
                catch (Exception)
                {
                    failed = true;
                }
            }
            

            private static List<EVector2D> getGrid(Method.Input input)
            {
                int radius = input.radius;
                int density = input.density;
                EVector3D c = input.c;
                TileCache tc = input.tc;

                // Snaps the centre to the middle of the map cell containing c, so the grid stays
                // aligned to cells as the target moves.
                Geometry.calculateMapCell_(c.x, c.y, (double)tc.CellSize_cm, out int x0, out int y0);
                double x0_ = (x0 + 0.5) * tc.CellSize_cm;
                double y0_ = (y0 + 0.5) * tc.CellSize_cm;

                // Density 2 gives N = 4, so step_cm is a quarter of a cell; with radius 50 the
                // grid spans 100 steps, 25 cells, across.
                double N = (1 << density);
                double step_cm = tc.CellSize_cm / N;
                List<EVector2D> q = new List<EVector2D>();
                int R = radius;
                // Rows run from -R to R in y, with x varying fastest, giving (2R+1)^2 points in
                // row order.
                for (int y = -R; y <= R; y++)
                    for (int x = -R; x <= R; x++)
                    {
                        double X = x0_ + x * step_cm;
                        double Y = y0_ + y * step_cm;
                        q.Add(new EVector2D(X, Y));
                    }

                return q;
            }
        }
        
        public override void DrawGL(GLParameters glp)
        {
            draw(glp, currentset);          
        }

        private static void draw(GLParameters glp, DataSet cs)
        {
            // Nothing is drawn until the first job has produced a result.
            if (cs == null) return;

            EVector3D target = glp.Camera.TargetENZ_cm;

            // Positions are rebuilt relative to the camera target on every frame, so the stored
            // data keeps absolute coordinates.
            double[] xyz = new double[cs.xyz.Length];
            for (int i = 0; i < cs.xyz.Length; i += 3)
            {
                xyz[i + 0] = cs.xyz[i + 0] - target.x;
                xyz[i + 1] = cs.xyz[i + 1] - target.y;
                xyz[i + 2] = cs.xyz[i + 2] - target.z;
            }

            eGl.DrawVertexArray(xyz, null, -1);
        }
        
        public override void ExposeGui(Handler v)
        {
            settings_ui.ExposeGui(v);

            string p = "N/A";
            // Shows the getPoints time of the result currently displayed, not of a job still
            // running.
            if (currentset != null) p = currentset.processingtime_ms.ToString("F1") + " ms";
            v.Label("DD", p);
        }
        
        public override ENMSelectable getOwner()
        {
            return null;
        }

        protected override bool OnKeyDown(KeyEventArgs e)
        {
            return base.OnKeyDown(e);
        }

        public override void onTimer()
        {
            // While a job is pending, this tick only polls it and never starts another.
            if (currentjob != null)
            {
                if (currentjob.failed)
                {
                    currentjob = null;
                    return;
                }
                // A finished result replaces the displayed set and forces a redraw of every view.
                if (currentjob.rs != null)
                {
                    currentset = currentjob.rs;
                    currentjob = null;
                    GlobalSingleton.updateAllViews();
                }
                return;
            }

            var target = GlobalSingleton.getTargetENZ_cm();
            var db = GlobalSingleton.DataModel.getDbSurvey()?.tree?.db;

            var radius = settings_ui.radius;
            var density = settings_ui.density;

            // Only the target's x and y are hashed, so a change in target height alone does not
            // trigger a new job.
            Hash h = new Hash();
            h.add(settings_ui.getHash());
            h.add(target.x);
            h.add(target.y);
            h.add(radius);
            h.add(density);

            // Recomputes when there is no result yet or any hashed input has changed since the
            // displayed result was made.
            if (currentset == null || currentset.hash != h.val)
            {
                var input = new Method.Input()
                {
                    db=db,
                    radius = radius,
                    density = density,
                    c=target,
                };

                // The hash travels with the job so the resulting DataSet can be compared against
                // later ticks.
                currentjob = new job(settings_ui.getMethod(), input, h.val);
                System.Threading.Tasks.Task.Run(new Action(currentjob.run));
                return;
            }
        }
    
        /// <summary>
        /// Opens a new instance of this tool under the title "TileCacheTest".
        /// </summary>
        public static void s_onTcTest()
        {
            new TileCacheTestTool().Show("TileCacheTest");
        }
    }
}
