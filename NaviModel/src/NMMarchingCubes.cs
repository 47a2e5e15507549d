/*
 * Draws an iso-surface extracted by marching cubes from a 3D scalar grid, together with optional
 * grid points and triangle outlines. On every timer tick the grid is rebuilt as a 31×31×31 field
 * of distances from its centre cell, so each iso value gives a sphere of that radius in grid
 * units. DrawGL reads the iso value from a shared "ISO value" slider on every frame, colours grid
 * points by which side of it they fall on, and collects triangles for the surface and wireframe
 * passes. Grid coordinates are scaled by 100 and offset by the camera target before being sent to
 * GL.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.MarchingCubes;
using CaltaTec;

namespace NaviModel
{
    public class NMMarchingCubes : ENMSelectable
    {
        private Grid K = null;
        private bool shouldDrawPoints = true;
        private bool shouldDrawSurface = true;
        private bool shouldDrawTriangles = true;

        /// <summary>
        /// A 2×2×2 grid stands in until the first OnTimer replaces it.
        /// </summary>
        public NMMarchingCubes()
        {
            K = new Grid(2, 2, 2);
            K.set(0, 1, 0, 10);
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (K == null)
                return;
            // The slider works in hundredths, from 0 up to 100 times the x resolution, with a
            // default of 300; with the 31-wide grid that gives iso values from 0 to 31.0, starting
            // at 3.0.
            double isovalue = 0.01 * GlobalSingleton.DataModel.getSliderValue("ISO value", 0, (int)(K.resx * 100), 300, false);
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit | 
                eGl.AttributeMask.PointBit
                );
            if (shouldDrawPoints)
            {
                eGl.PointSize(3);
                drawGridPoints(Glp, isovalue);
            }
            // Triangles are collected once per frame and shared by the filled pass and the outline
            // pass.
            var triangles = MarchingCubes.collectTriangles(K, isovalue);
            if (shouldDrawSurface)
            {
                eGl.glColor(1f, 1f, 0f, 1f);
                drawTriangles(Glp, triangles);
            }
            if (shouldDrawTriangles)
            {
                eGl.glColor(0f, 0f, 0f, 1f);
                // The second pass redraws the same triangles as black lines over the yellow
                // surface.
                eGl.PolygonModeFrontAndBack_Line();
                drawTriangles(Glp, triangles);
            }
            eGl.PopAttributes();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Draw grid points", nameof(shouldDrawPoints), "");
            dgc.addBool("Draw surface", nameof(shouldDrawSurface), "");
            dgc.addBool("Draw triangles", nameof(shouldDrawTriangles), "");
        }

        private class Grid : IGrid
        {
            /// <summary>
            /// Flat array of resx×resy×resz values, laid out x-fastest by index.
            /// </summary>
            private double[] grid;
            private int _resx;
            private int _resy;
            private int _resz;

            public int resx
            {
                get
                {
                    return _resx;
                }
            }

            public int resy
            {
                get
                {
                    return _resy;
                }
            }

            public int resz
            {
                get
                {
                    return _resz;
                }
            }

            public Grid(int resx, int resy, int resz)
            {
                this._resx = resx;
                this._resy = resy;
                this._resz = resz;
                grid = new double[resx * resy * resz];
            }

            public double getIsoValueAt(int x, int y, int z)
            {
                return grid[index(x, y, z)];
            }

            public void set(int x, int y, int z, double i)
            {
                grid[index(x, y, z)] = i;
            }

            private int index(int x, int y, int z)
            {
                // For example, in the 31-wide grid, (1,2,3) maps to 1 + 2·31 + 3·961 = 2946.
                return x + y * _resx + z * _resx * _resy;
            }

            /// <summary>
            /// Mean of the 3×3×3 block around a cell; every neighbour must be inside the grid, so
            /// callers pass interior cells only.
            /// </summary>
            internal double getAverage(int x, int y, int z)
            {
                double avg = 0;
                for (int az = z - 1; az <= z + 1; az++)
                {
                    for (int ay = y - 1; ay <= y + 1; ay++)
                    {
                        for (int ax = x - 1; ax <= x + 1; ax++)
                        {
                            avg += grid[index(ax, ay, az)];
                        }
                    }
                }
                return avg / 27;
            }
        }
        /// <summary>
        /// Rebuilds the whole grid on each tick, with each cell holding its distance from the
        /// centre cell (15,15,15).
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);
            int radius = 15;
            int diameter = radius * 2 + 1;
            K = new Grid(diameter, diameter, diameter);
            for (int z = 0; z < K.resz; z++)
            {
                for (int y = 0; y < K.resy; y++)
                {
                    for (int x = 0; x < K.resx; x++)
                    {
                        double dx = radius - x;
                        double dy = radius - y;
                        double dz = radius - z;
                        double dist = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                        K.set(x, y, z, dist);
                    }
                }
            }
            return true;
        }

        public static void s_onMarchingCubes()
        {
            var m=new NMMarchingCubes();
            m.addToProject();
        }

        /// <summary>
        /// Each pass writes the 27-cell average of interior cells into a fresh grid, so border
        /// cells of the result stay 0 and strength 0 returns the input unchanged.
        /// </summary>
        private static Grid smooth(Grid grid, int strength)
        {
            for (int i = 0; i < strength; i++)
            {
                var newGrid = new Grid(grid.resx, grid.resy, grid.resz);
                for (int z = 1; z < grid.resz - 1; z++)
                {
                    for (int y = 1; y < grid.resy - 1; y++)
                    {
                        for (int x = 1; x < grid.resx - 1; x++)
                        {
                            var avg = grid.getAverage(x, y, z);
                            newGrid.set(x, y, z, avg);
                        }
                    }
                }
                grid = newGrid;
            }
            return grid;
        }

        private void drawGridPoints(GLParameters Glp, double isovalue)
        {
            var target = Glp.Camera.TargetENZ_cm;
            eGl.BeginPoints();
            for (int z = 0; z < K.resz; z++)
            {
                for (int y = 0; y < K.resy; y++)
                {
                    for (int x = 0; x < K.resz; x++)
                    {
                        var v = K.getIsoValueAt(x, y, z);
                        // Points below the iso value are drawn translucent red and the rest
                        // translucent white.
                        eGl.glColor(
                            v < isovalue ? System.Drawing.Color.FromArgb(100, 255, 0, 0) :
                            System.Drawing.Color.FromArgb(120, 255, 255, 255));

                        eGl.glVertex(
                            x * 100 - target.x,
                            y * 100 - target.y,
                            z * 100 - target.z
                            );
                    }
                }
            }
            eGl.End();
        }

        /// <summary>
        /// The list is read in consecutive groups of three vertices, one triangle each.
        /// </summary>
        private static void drawTriangles(GLParameters glp, List<EVector3D> triangles)
        {
            var target = glp.Camera.TargetENZ_cm;
            eGl.BeginTriangles();
            for (int i = 0; i < triangles.Count; i += 3)
            {
                var a = triangles[i];
                var b = triangles[i + 1];
                var c = triangles[i + 2];

                eGl.glVertex(a * 100 - target);
                eGl.glVertex(b * 100 - target);
                eGl.glVertex(c * 100 - target);
            }
            eGl.End();
        }
    }
}
