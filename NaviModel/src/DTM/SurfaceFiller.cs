/*
 * Fills cells with no data inside a boundary polygon by inverse-distance weighting from seed
 * points. Seeds are grid nodes inside the boundary where sampling 1 cm diagonally around the node
 * finds between one and three known depths, which places them where data meets gaps. Every cell
 * centre inside the boundary that has no depth then gets a z computed from all the seeds.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM
{
    public class SurfaceFiller
    {
        public interface ISurface
        {
            int getCellSize_cm();
            double getz_cm(double e, double n);
        }

        // fill missing z cells with existing neighbors to be able use bilinear extraction
        public static List<EVector3D> fillMissingCellsInBoundary(ISurface surface, EPolygon2D boundary)
        {
            EBoundingBox box = boundary.getBoundingBox();
            int cellsize_cm = surface.getCellSize_cm();
            // The bounding box is snapped outward to multiples of the cell size: with 100 cm
            // cells, xmin 250 becomes 200 and xmax 730 becomes 800.
            int minx_cm = (int) (Math.Floor(box.xmin / cellsize_cm)*cellsize_cm);
            int miny_cm = (int) (Math.Floor(box.ymin / cellsize_cm)*cellsize_cm);
            int maxx_cm = (int) (Math.Ceiling(box.xmax / cellsize_cm)*cellsize_cm);
            int maxy_cm = (int) (Math.Ceiling(box.ymax / cellsize_cm)*cellsize_cm);
            
            List<EVector3D> seeds = new List<EVector3D>();
            for (int y_cm = miny_cm; y_cm <= maxy_cm; y_cm += cellsize_cm)
            {
                for (int x_cm = minx_cm; x_cm <= maxx_cm; x_cm += cellsize_cm)
                {
                    if (boundary.Contains(x_cm, y_cm))
                    {
                        // The four probes sit 1 cm off the node on each diagonal, so they fall in
                        // the four cells that meet at the node.
                        double z1 = surface.getz_cm(x_cm - 1, y_cm - 1);
                        double z2 = surface.getz_cm(x_cm + 1, y_cm - 1);
                        double z3 = surface.getz_cm(x_cm - 1, y_cm + 1);
                        double z4 = surface.getz_cm(x_cm + 1, y_cm + 1);
                        int numValid = 0;
                        if (z1 != EVector3D.GetUnknownzValue()) numValid++;
                        if (z2 != EVector3D.GetUnknownzValue()) numValid++;
                        if (z3 != EVector3D.GetUnknownzValue()) numValid++;
                        if (z4 != EVector3D.GetUnknownzValue()) numValid++;
                        // Nodes with no known neighbours, or with all four known, are skipped;
                        // only mixed nodes become seeds.
                        switch (numValid)
                        {
                            case 0:
                            case 4:
                                continue;
                        }
                        double z = surface.getz_cm(x_cm, y_cm);
                        seeds.Add(new EVector3D(x_cm, y_cm, z));
                    }
                }
            }
            List<EVector3D> fillInPoints = new List<EVector3D>();
            // Without seeds there is nothing to interpolate from, so an empty list is returned.
            if (seeds.Count == 0) return fillInPoints;
            // The second pass visits cell centres, half a cell in from the snapped corner, and
            // adds a point only where the surface has no depth.
            double xcell = minx_cm + cellsize_cm * 0.5;
            double ycell = miny_cm + cellsize_cm * 0.5;
            for (double y = ycell; y <= maxy_cm; y += cellsize_cm)
            {
                for (double x = xcell; x <= maxx_cm; x += cellsize_cm)
                {
                    if (boundary.Contains(x, y) && surface.getz_cm(x, y) == EVector3D.GetUnknownzValue())
                    {
                        var p_m = new EVector3D(x, y, 0);
                        p_m.z = findz(p_m, seeds);
                        fillInPoints.Add(p_m);
                    }
                }
            }
            return fillInPoints;
        }

        /// <summary>
        /// Inverse-squared-distance average over all seeds; a seed at exactly the same horizontal
        /// position returns its z directly. Example: seed z 10 at distance 1 and seed z 20 at
        /// distance 2 give weights 1 and 0.25, so z = (10 + 5) / 1.25 = 12.
        /// </summary>
        private static double findz(EVector3D p, List<EVector3D> fixpoints)
        {
            double sumW = 0;
            double sumWZ = 0;
            foreach (var p2 in fixpoints)
            {
                double dsq = p2.squaredHorizontalDistance(p);
                if (dsq == 0) return p2.z;
                double w = 1.0 / dsq;
                sumW += w;
                sumWZ += p2.z * w;
            }
            double z = sumWZ / sumW;
            return z;
        }
    }
}
