using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace CaltaTec
{
    /// <summary>
    /// Turns the results the S-CAN tool (scan.exe) wrote into the program's points file into a cleaning patch
    /// (ModelTmpData) for CleanSlider or CleanChunks. The points file holds, per point, six 32-bit ints as the
    /// program writes them: blob ID, index in the blob, E, N and depth (cm), and the tool's result (a score in
    /// cm, -2 for a doublet, or a component number). A patch entry keeps the result in its low and the depth in
    /// its high 32 bits, as Cleaning.commitCleaningPatch reads them.
    /// </summary>
    public static class S_CAN
    {
        /// <summary>A score patch; minf/maxf hold the lowest and highest score. Points outside area (cm, none: all) are left out.</summary>
        public static CleaningStats createSliderPatch(BinaryReader br, string patchfn, List<EVector3D> area, progressCallback cb)
        {
            return createPatch(br, patchfn, area, null, cb, null);
        }

        /// <summary>
        /// A components patch: besides minf/maxf, numcomponents and per component i its number (KEY_i), point count
        /// (CNT_i) and bounding box in cm (BOX_i); props, the plugin's settings, is kept as "props".
        /// </summary>
        public static CleaningStats createComponentsPatch(BinaryReader br, string patchfn, List<EVector3D> area, string props, progressCallback cb)
        {
            var components = new SortedDictionary<int, KeyValuePair<int, EBoundingBox>>();
            return createPatch(br, patchfn, area, props, cb, components);
        }

        private static CleaningStats createPatch(BinaryReader br, string patchfn, List<EVector3D> area, string props, progressCallback cb, SortedDictionary<int, KeyValuePair<int, EBoundingBox>> components)
        {
            var stats = new CleaningStats();
            EPolygon2D poly = area != null ? new EPolygon2D(area) : null;
            long total = Math.Max(1, br.BaseStream.Length / 24);
            int min = int.MaxValue, max = int.MinValue;
            try
            {
                using (var patch = new ModelTmpData(patchfn))
                {
                    for (long n = 0; br.BaseStream.Position + 24 <= br.BaseStream.Length; n++)
                    {
                        int blob = br.ReadInt32(), index = br.ReadInt32(), e = br.ReadInt32(), north = br.ReadInt32(), depth = br.ReadInt32(), result = br.ReadInt32();
                        if (n % 100000 == 0)
                            cb?.Invoke((double)n / total, null);
                        if (poly != null && !poly.pointInside(e, north))
                            continue;
                        patch.setData((uint)blob, (uint)index, (uint)result | ((ulong)(uint)depth << 32));
                        if (result == -2)
                        {
                            stats.numbad++;
                            continue;
                        }
                        stats.numgood++;
                        min = Math.Min(min, result);
                        max = Math.Max(max, result);
                        if (components != null)
                        {
                            components.TryGetValue(result, out var c);
                            EBoundingBox bb = c.Value ?? new EBoundingBox { xmin = e, xmax = e, ymin = north, ymax = north, zmin = depth, zmax = depth };
                            bb.xmin = Math.Min(bb.xmin, e); bb.xmax = Math.Max(bb.xmax, e);
                            bb.ymin = Math.Min(bb.ymin, north); bb.ymax = Math.Max(bb.ymax, north);
                            bb.zmin = Math.Min(bb.zmin, depth); bb.zmax = Math.Max(bb.zmax, depth);
                            components[result] = new KeyValuePair<int, EBoundingBox>(c.Key + 1, bb);
                        }
                    }
                    if (min <= max)
                    {
                        patch.setExtra("minf", min.ToString(CultureInfo.InvariantCulture));
                        patch.setExtra("maxf", max.ToString(CultureInfo.InvariantCulture));
                    }
                    if (components != null)
                    {
                        patch.setExtra("props", props ?? "");
                        patch.setExtra("numcomponents", components.Count.ToString(CultureInfo.InvariantCulture));
                        int i = 0;
                        foreach (var c in components)
                        {
                            patch.setExtra("KEY_" + i, c.Key.ToString(CultureInfo.InvariantCulture));
                            patch.setExtra("CNT_" + i, c.Value.Key.ToString(CultureInfo.InvariantCulture));
                            patch.setExtra("BOX_" + i, c.Value.Value.toString());
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                stats.error = ex.Message;
            }
            cb?.Invoke(1, null);
            return stats;
        }

        /// <summary>Records how long an S-CAN run took in the program's log (no statistics service is known to send it to).</summary>
        public static void sendScanStatistics(string action, long points, double seconds)
        {
            ECrashLog.sLogMessage("[S-CAN] " + action + ": " + points + " points in " + seconds.ToString("F3", CultureInfo.InvariantCulture) + " s");
        }
    }
}
