/*
 * Finds candidate pipe centres from a 2-D point cloud in centimetres with a circle-voting
 * transform. calc rasterises the points into a 512×512 binary image of 1 cm cells, dilating each
 * with a 5×5 stencil. transform then lets every set pixel add a vote to each cell about R away on
 * the side of larger y, and take one from each cell closer than R−4 on that side. calc takes the
 * strongest cells one at a time and keeps those that sit low enough and are at least 10 cm from
 * earlier picks, returning them in centimetres.
 */
using System;
using System.Collections.Generic;


namespace Alvetro.Common.MGeometry.Filters
{

    public class PipeDetector2
    {
        private int[] pipeXY;
        private int[] pipeNEG;
        private int[] stencil;
        private readonly int size = 512;
        private double R;

        public PipeDetector2(double radius_cm) {
            this.R = radius_cm;
            int r = (int)R;
            int x, y;
            int w = 3;
            List<int> listXY = new List<int>();
            List<int> listNEG = new List<int>();

            // pipeXY holds packed offsets x + y·size for cells within 1 of radius R, with y from 0
            // to r+3; pipeNEG holds those closer than R−4. Example: R = 20 puts (12,16), at
            // distance 20, into pipeXY and (0,10) into pipeNEG because 10 < 16.
            for (x = -(r + w); x <= r + w; x++) {
                for (y = 0; y <= r + w; y++) {
                    double dist = Math.Sqrt((x * x + y * y));
                    if (Math.Abs(dist - R) <= 1) {
                        listXY.Add(x + y * size);
                    }
                    if (dist < R - 4) {
                        listNEG.Add(x + y * size);
                    }
                }
            }
            // 25 packed offsets covering a 5×5 square centred on the pixel.
            stencil = new int[5 * 5];
            int q = 0;
            for (x = -2; x <= 2; x++) {
                for (y = -2; y <= 2; y++) {
                    stencil[q++] = (x + y * size);
                }
            }
            pipeXY = listXY.ToArray();
            pipeNEG = listNEG.ToArray();
        }

        private int[] transform(int[] img) {
            int[] res = new int[size * size];
            for (int i = 0; i < img.Length; i++) {
                int val = img[i];
                if (val != 0) {
                    for (int k = 0; k < pipeXY.Length; k++) {
                        int idx = i + pipeXY[k];
                        // Votes that would land outside the image are dropped.
                        if (idx >= 0 && idx < res.Length)
                            res[idx]++;
                    }
                    for (int k = 0; k < pipeNEG.Length; k++) {
                        int idx = i + pipeNEG[k];
                        if (idx >= 0 && idx < res.Length)
                            res[idx]--;
                    }
                }
            }
            return res;
        }

        public List<EVector2D> calc(List<EVector2D> points_cm, EVector2D bestGuess) {
            // Fewer than 10 points gives an empty list.
            if (points_cm.Count < 10)
                return new List<EVector2D>();

            EVector2D min = new EVector2D(points_cm[0]);
            double meanY = 0;
            EVector2D max = points_cm[0];

            foreach (EVector2D p in points_cm) {
                min.x = Math.Min(min.x, p.x);
                min.y = Math.Min(min.y, p.y);
                meanY += p.y;
                if (p.y > max.y)
                    max = p;
            }
            meanY /= points_cm.Count;

            // A margin of 2R below the smallest x and y keeps the data away from the image edge.
            min.x -= R * 2;
            min.y -= R * 2;
            int[] img = new int[size*size];
            foreach (EVector2D p in points_cm) {
                int px = (int)(p.x - min.x);
                int py = (int)(p.y - min.y);
                // Points whose cell plus R would pass 512 are skipped.
                if (px + R > size || py + R > size)
                    continue;
                int idx = px + py * size;
                for (int i = 0; i < stencil.Length; i++) {
                    int li = stencil[i] + idx;
                    if (0 < li && li < img.Length)
                        img[li] = 1;
                }
            }
            int[] res = transform(img);
            int maxpos = 0;
            int maxval = 0;

            // Search limit as a flat index: the row of the topmost point times 512. Example: max.y
            // − min.y = 37.6 gives 37 · 512 = 18944, so only rows 0–36 are searched.
            int ymax = (int)(max.y - min.y) * size;
            if (ymax >= res.Length)
                ymax = res.Length - 1;

            List<EVector2D> estimates = new List<EVector2D>();

            // Fifty picks, each of which zeroes its own cell so the next pass finds the next
            // highest; when no cell is above 0, maxpos stays 0 and the pick is min itself.
            for (int j = 0; j < 50; j++) {
                maxpos = 0;
                maxval = 0;
                for (int i = 0; i < ymax; i++) {
                    if (res[i] > maxval) {
                        maxpos = i;
                        maxval = res[i];
                    }
                }
                res[maxpos] = 0;
                EVector2D est = new EVector2D(min);
                est.x += maxpos % size;
                maxpos /= size;
                est.y += maxpos;
                bool found = true;
                // Rejects picks whose y lies beyond the midpoint between the topmost point's y and
                // the mean y.
                if (est.y > (max.y + meanY)/2) {
                    found = false;
                }

                foreach (EVector2D sel in estimates) {
                    // A squared distance under 100 means closer than 10 cm to an accepted pick.
                    if (est.SquaredDistance(sel) < 100) {
                        found = false;
                    }
                }
                if (found)
                    estimates.Add(est);
            }

            return estimates;
        }
    }
}
