using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using Alvetro.Utils;

namespace NaviModel.Runline
{
    /// <summary>
    /// Reads runlines in the RLX text layout the program writes (NMRunline.GetRunlineRLXString):
    /// per runline a header <c>"name"; type; value; "unit"</c>, then one line per segment
    /// <c>x0; y0; x1; y1; kp0; kp1; radius; 1; type</c>. Positions are in the display XY unit and
    /// KPs in the display KP unit, scaled by 0.1 when the header unit is not "Meter"; a positive
    /// radius turns right (clockwise), 0 is a straight segment.
    /// </summary>
    public static class RunlineLoader
    {
        public static RunlineContainer load(string path)
        {
            var rc = new RunlineContainer { Name = Path.GetFileNameWithoutExtension(path) };
            GRunline runline = null;
            bool hasStart = false;
            double kpScale = 1.0;

            foreach (string text in File.ReadAllLines(path))
            {
                string[] cols = text.Split(';').Select(c => c.Trim()).ToArray();
                if (cols[0].Length == 0)
                    continue;

                if (cols[0].StartsWith("\""))
                {
                    runline = new GRunline { Name = cols[0].Trim('"') };
                    // A .rln header (WriteRln, saveAsRunlineRln) holds the name only.
                    if (cols.Length > 2)
                    {
                        runline.Type = (GRunline.RunlineTypes)(uint)(int)ToDouble(cols[1]);
                        SetValue(runline, ToDouble(cols[2]));
                    }
                    kpScale = cols.Length > 3 && cols[3].Trim('"') != "Meter" ? 0.1 : 1.0;
                    rc.Add(runline);
                    hasStart = false;
                    continue;
                }

                // Segment lines before the first header have no runline to go to.
                if (runline == null)
                    continue;

                // A .rln row: x, y and KP of one point in metres, apart by ',' or ' '.
                if (cols.Length == 1)
                {
                    string[] p = cols[0].Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (hasStart)
                        runline.Add(new GRunline.Straight());
                    NMRunlineContainer.addWayPoint(ref runline, new EVector3D(ToDouble(p[0]), ToDouble(p[1]), 0), p.Length > 2 ? ToDouble(p[2]) : 0);
                    hasStart = true;
                    continue;
                }

                EVector3D start = new EVector3D(GlobalUnitScheme.GetXYValueInMeter(ToDouble(cols[0])), GlobalUnitScheme.GetXYValueInMeter(ToDouble(cols[1])), 0);
                EVector3D end = new EVector3D(GlobalUnitScheme.GetXYValueInMeter(ToDouble(cols[2])), GlobalUnitScheme.GetXYValueInMeter(ToDouble(cols[3])), 0);
                double startKp = GlobalUnitScheme.GetKPValueInKP(ToDouble(cols[4]) / kpScale);
                double endKp = GlobalUnitScheme.GetKPValueInKP(ToDouble(cols[5]) / kpScale);
                double radius = GlobalUnitScheme.GetXYValueInMeter(ToDouble(cols[6]));

                if (!hasStart)
                {
                    NMRunlineContainer.addWayPoint(ref runline, start, startKp);
                    hasStart = true;
                }
                if (radius == 0)
                    runline.Add(new GRunline.Straight());
                else
                    runline.Add(new GRunline.Arc(Math.Abs(radius), radius > 0));
                NMRunlineContainer.addWayPoint(ref runline, end, endKp);
            }

            rc.Finalise();
            return rc;
        }

        /// <summary>
        /// The header value is the one the writer picks by the same flag order (NMRunline.GetValue).
        /// </summary>
        private static void SetValue(GRunline runline, double value)
        {
            var type = runline.Type;
            if ((type & GRunline.RunlineTypes.PARALLEL) > 0)
            {
                if ((type & GRunline.RunlineTypes.HAS_LINESPACE) > 0)
                    runline._linespace = value;
                else
                    runline._parallelOffset = value;
            }
            else if ((type & GRunline.RunlineTypes.CROSS) > 0)
                runline._crosslineKpOffset = value;
            else if ((type & GRunline.RunlineTypes.Angle_runline) > 0)
                runline._angleOffset = value;
            else if ((type & GRunline.RunlineTypes.HAS_LINESPACE) > 0)
                runline._linespace = value;
            else if ((type & GRunline.RunlineTypes.LAYBACK_RUNLINE) > 0)
                runline._laybackDistance = value;
        }

        private static double ToDouble(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
