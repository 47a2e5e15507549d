/*
 * Builds pipe flag records from digitized lines. It reads the AutomaticFlags parameters, loads a
 * combined "depth.map" surface and orients the joined digitized line so KP increases, then
 * resamples it every step_m. At each resampled point it records the position, the heading of the
 * local normal and the KP. It finds four flag depths by sampling the surface along the normal at
 * the marker offsets. The points are written to efffn + ".dig" and the pipeline to efffn.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class command_automaticflags
    {
        public static void execute(string xml_file)
        {
            var progress = new ConsoleProgress();
            var p = CommandUtil.getAndLogParameter<parameters>(xml_file, "AutomaticFlags", exposeQ);
            veryfyInput(p);

            var cs = CombinedSurface.fromDbFiles(p.dbfiles, "depth.map");

            var rc = CliRunline.fromFile(p.runline.Trim());
            var markerpositions = getPipePositions(p, rc);
            // The markers text is parsed as a list of offsets along the normal, and the loop below
            // reads the first four.
            var nc = Geometry.parseLine(p.markers.Trim(), 1);
            var recs = new List<PipeImporter.PipeRecord>(markerpositions.Count);
            for (int i = 0; i < markerpositions.Count; i++)
            {
                var top = markerpositions[i];
                var normal = new EVector3D(Geometry.getNormal(markerpositions, i));

                var rec = new PipeImporter.PipeRecord();
                rec.top_e =top.x;
                rec.top_n = top.y;
                rec.top_z = top.z;
                // The heading comes from the unit normal computed from neighbouring resampled
                // points.
                rec.heading = normal.hat().heading();
                rec.kp = rc.getKp(markerpositions[i]);
                for (int j = 0; j < 4; j++)
                {
                    rec.llrr[j] = getFlagPosition(top, normal, cs, nc[j]);

                }

                recs.Add(rec);
            }

            EDigitizedLine.saveAs(markerpositions, 1, p.efffn + ".dig");

            EPipeLineSaveLoad.Save(PipeImporter.fromRecords(recs, p.diameter_m), p.efffn);
        }

        /// <summary>
        /// The search first moves outward, away from the top in the offset's own sign, then inward
        /// from the same start. If both fail, it falls back to the nominal offset at the top's z.
        /// An offset of 0 counts as positive. For example, with 50 cm cells and offset -3, it tries
        /// -3, -3.5 … -12.5, then -3, -2.5 … 6.5.
        /// </summary>
        private static PipeImporter.flag getFlagPosition(EVector3D top, EVector3D n, ISurface surface, double flagx)
        {
            PipeImporter.flag f = null;
            var cellSize_m = surface.CellSize_cm * 0.01;
            double stepx, altstepx;
            if (flagx < 0)
            {
                stepx = -cellSize_m;
                altstepx = cellSize_m;
            }
            else
            {
                altstepx = -cellSize_m;
                stepx = cellSize_m;
            }

            f = searchForSurface(top, n, surface, flagx, stepx);
            if (f != null)
            {
                return f;
            }

            f = searchForSurface(top, n, surface, flagx, altstepx);
            if (f != null)
            {
                return f;
            }

            return new PipeImporter.flag(flagx, top.z);
        }

        private static PipeImporter.flag searchForSurface(EVector3D top, EVector3D n, ISurface surface, double flagx, double stepx)
        {
            // The search is limited to 20 cells in one direction.
            for (int j = 0; j < 20; ++j)
            {
                var pp = top + n * flagx;
                // World metres are rounded to whole centimetres for the cell lookup. int.MinValue
                // marks an empty cell, and a found value in centimetres becomes metres.
                var val = surface.getCell((int)System.Math.Round(pp.x * 100), (int)System.Math.Round(pp.y * 100));
                if (val != int.MinValue)
                {
                    return new PipeImporter.flag(flagx, val * 0.01);
                }
                flagx += stepx;

            }
            return null;
        }

        static List<EVector3D> getPipePositions(parameters p, CliRunline rc)
        {
            var ggg = CommandUtil.lineFromDigitizedLines(CliSerializer.collectFiles(p.lines, "*.dig"));
            flipToRunlineDirection(rc, ggg);

            var r = Geometry.interpolatePolyline(ggg, p.step_m, false, false);
            return r;
        }

        /// <summary>
        /// Reverses the line in place unless its last point has a strictly higher KP than its
        /// first, so equal KPs also reverse.
        /// </summary>
        static void flipToRunlineDirection(CliRunline rc, List<EVector3D> ggg)
        {
            var k1 = rc.getKp(ggg.First());
            var k2 = rc.getKp(ggg.Last());
            if (k1 >= k2)
            {
                ggg.Reverse();
            }
        }

        /// <summary>
        /// Binds each XML path to a parameter field by ref; the same callback is used for reading
        /// and logging.
        /// </summary>
        private static void exposeQ(parameters p, CliSerializer q)
        {
            q.AttributeString("input/dbfiles", ref p.dbfiles);
            q.AttributeString("input/runline", ref p.runline);
            q.AttributeString("input/digitizedlines", ref p.lines);
            q.DoubleWithXY("input/Pipe/Step", ref p.step_m);
            q.DoubleWithXY("input/Pipe/Diameter", ref p.diameter_m);
            q.AttributeString("input/markers", ref p.markers);
            q.AttributeString("output/FlagFilePath", ref p.efffn);
        }
    

        private static void veryfyInput(parameters p)
        {

        }
        class parameters
        {
            public string dbfiles;
            public string runline;
            public string lines;
            public double step_m;
            public double diameter_m;
            public string markers;
            public string efffn;
        }
    }
}
