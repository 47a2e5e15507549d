/*
 * Estimates the grid cell size of a survey file from a sample of its multibeam beam positions.
 * Execute runs the base import, which feeds addScan, then either takes the resolution reported by
 * Geometry.isGridded or bisects between 1 and guessMaxCellSize for a size at which the median
 * count of beams per occupied cell is 5. The result stays in cellGuess and is read through
 * CellGuess.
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
    public class autoCellSizeGuess2 : BaseFileImporter, IAutoCellSizeGuess
    {
        List<EVector3D> beams = new List<EVector3D>();

        public int cellGuess;
     

        public autoCellSizeGuess2(string fn) : base(fn, GlobalSingleton.DataModel.GetGeodesy(),null)
        {
            needMultibeam = true;
            needLaser = false;
            needIntensity = false;
        }

        public override void Execute()
        {
            base.Execute();
            double resolution = 0;
            if (Geometry.isGridded(beams, ref resolution))
            {
                // The detected grid resolution is used only when it rounds above 1; otherwise the
                // search below runs.
                int r = (int)Math.Round(resolution);
                if (r > 1)
                {
                    cellGuess = r;
                    return;
                }
            }

            int beg = 1;
            int end = guessMaxCellSize();
            int targetCount = 5;


            for (;;)
            {
                // Example: beg 1 and end 100 try 50; a median of 12 beams per cell means cells are
                // too large, so end becomes 50 and 25 is tried next. The loop stops on a median of
                // exactly 5 or once end - beg is below 2, keeping the last midpoint; an end of 0
                // gives a guess of 0.
                cellGuess = (beg + end) / 2;
                if ((end - beg) < 2)
                    break;

                QuadMap counter = new QuadMap();
                foreach (var p in beams)
                {
                    int pixx = 0;
                    int pixy = 0;
                    Geometry.calculateMapCell(p.x, p.y, cellGuess, out pixx, out pixy);
                    int duplicates = counter.getPixel(pixx, pixy);
                    // int.MinValue marks a cell not yet set, so it counts as zero beams.
                    if (duplicates == int.MinValue)
                        duplicates = 0;
                    counter.setPixel(pixx, pixy, duplicates + 1);
                }

                Histogram h = counter.buildHistogram();
                int m = h.getMedian(0.5);

                if (m == targetCount)
                    break;

                if (m > targetCount)
                    end = cellGuess;
                else if (m < targetCount)
                    beg = cellGuess;
            }            
        }
        
        public int CellGuess
        {
            get {
                return cellGuess;
            }
        }


        public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
            for (int i = 0; i < nbeams; i++)
            {
                // Keeps at most indices 0 to 2000 of each scan and never more than 100000 beams in
                // total.
                if (i > 2000 || beams.Count >= 100000)
                    break;

                beams.Add(new EVector3D(x_cm[i], y_cm[i], 0));
            }

            // The abort flag is set once 10000 beams are held; scans that still arrive can add up
            // to the 100000 cap.
            if (beams.Count >= 10000)
                abort = true;
        }

        public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
             /*
              do nothing
              */
        }

        public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg)
        {
             /*
              do nothing
              */
        }

        /// <summary>
        /// Metode som gjetter maximal celle størrelse, basert på X og Y variansen av beam-posisjonene.
        /// </summary>
        private int guessMaxCellSize()
        {
            Histogram binInX = new Histogram();
            Histogram binInY = new Histogram();

            foreach (var p in beams)
            {
                binInX.add((int)p.x);
                binInY.add((int)p.y);
            }

            // Spread between the 10th and 90th percentile, e.g. 1000 and 9000 give 8000; with a Y
            // spread of 3000 the larger is 8000 and the upper bound becomes 2000.
            int varX = binInX.getMedian(0.9) - binInX.getMedian(0.1);
            int varY = binInY.getMedian(0.9) - binInY.getMedian(0.1);

            int var = System.Math.Max(varX, varY);
            return var/4;
        }
    }
}
