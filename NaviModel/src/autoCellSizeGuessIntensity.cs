/*
 * Runs the same cell size estimate as the multibeam guesser, with intensity requested and
 * side-scan positions sampled too. Beam and side-scan x/y go into the Intensity list with z set to
 * 0, so no intensity values are kept. Execute uses isGridded's resolution when it rounds above 1,
 * or else bisects between 1 and guessMaxIntensitySize toward a median of 5 points per occupied
 * cell. The result is only in the public field cellIntensityGuess, as this class does not
 * implement IAutoCellSizeGuess.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.DBIO;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    /// <summary>
    /// Hent et signal og prøv å bestemme hva slags grid som er brukt.
    /// </summary>
    public class autoCellSizeGuessIntensity : BaseFileImporter
    {
        List<EVector3D> Intensity = new List<EVector3D>();

        public int cellIntensityGuess;


        public autoCellSizeGuessIntensity(string fn) : base(fn, GlobalSingleton.DataModel.GetGeodesy(), null)
        {
            needMultibeam = true;
            needLaser = false;
            needIntensity = true;
        }

        public override void Execute()
        {
            base.Execute();
            double resolution = 0;
            if (Geometry.isGridded(Intensity, ref resolution))
            {
                int r = (int)Math.Round(resolution);
                if (r > 1)
                {
                    cellIntensityGuess = r;
                    return;
                }
            }

            int beg = 1;
            int end = guessMaxIntensitySize();
            int targetCount = 5;


            for (; ; )
            {
                // Midpoint of the current range, e.g. 1 and 40 try 20; a median above 5 moves end
                // down to 20, below 5 moves beg up to 20, and a range narrower than 2 ends the
                // search.
                cellIntensityGuess = (beg + end) / 2;
                if ((end - beg) < 2)
                    break;

                QuadMap counter = new QuadMap();
                foreach (var p in Intensity)
                {
                    int pixx = 0;
                    int pixy = 0;
                    Geometry.calculateMapCell(p.x, p.y, cellIntensityGuess, out pixx, out pixy);
                    int duplicates = counter.getPixel(pixx, pixy);
                    // An unset cell reads as int.MinValue and is counted from zero.
                    if (duplicates == int.MinValue)
                        duplicates = 0;
                    counter.setPixel(pixx, pixy, duplicates + 1);
                }

                Histogram h = counter.buildHistogram();
                int m = h.getMedian(0.5);

                if (m == targetCount)
                    break;

                if (m > targetCount)
                    end = cellIntensityGuess;
                else if (m < targetCount)
                    beg = cellIntensityGuess;
            }
        }
        

        public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
            /*
             do nothing
             */
        }


        private int guessMaxIntensitySize()
        {
            Histogram binInX = new Histogram();
            Histogram binInY = new Histogram();

            foreach (var p in Intensity)
            {
                binInX.add((int)p.x);
                binInY.add((int)p.y);
            }

            // The 10th to 90th percentile spread on each axis; the larger one divided by 4 caps
            // the search, e.g. 8000 gives 2000.
            int varX = binInX.getMedian(0.9) - binInX.getMedian(0.1);
            int varY = binInY.getMedian(0.9) - binInY.getMedian(0.1);

            int var = System.Math.Max(varX, varY);
            return var / 4;
        }

        public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
            for (int i = 0; i < nbeams; i++)
            {
                // Each scan contributes at most its first 2001 beams, and the abort flag below is
                // raised at 10000 points.
                if (i > 2000 || Intensity.Count >= 100000)
                    break;

                Intensity.Add(new EVector3D(x_cm[i], y_cm[i], 0));
            }

            if (Intensity.Count >= 10000)
                abort = true;
        }

        public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg)
        {
            for (int i = 0; i < nPoints; i++)
            {
                // Side-scan points have no per-ping limit and raise no abort; only the 100000
                // total cap applies.
                if (Intensity.Count >= 100000)
                    break;

                Intensity.Add(new EVector3D(x_cm[i], y_cm[i], 0));
            }
        }
    }
}
