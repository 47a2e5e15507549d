/*
 * Post-processing steps for outline loops, each returning a new outer list: smoothing and
 * simplifying every loop, and dropping loops by absolute area, by total length, or by negative
 * signed area.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Tools
{
    public class OutlineUtil
    {
        public static List<List<EVector3D>> smooth(List<List<EVector3D>> vv, int smooth)
        {
            List<List<EVector3D>> result = new List<List<EVector3D>>();
            foreach (var v in vv)
            {
                // Passes a fixed 7 to Geometry.Smooth along with the caller's smooth value.
                var s = Geometry.Smooth(v, 7, smooth);
                result.Add(s);
            }
            return result;
        }
        public static List<List<EVector3D>> simplify(List<List<EVector3D>> vv, double maxError)
        {
            List<List<EVector3D>> result = new List<List<EVector3D>>();
            foreach (var v in vv)
            {
                result.Add(Geometry.SimplifyPolyline(v, maxError));
            }
            return result;
        }


        public static List<List<EVector3D>> removeSmallAreaLoops(List<List<EVector3D>> vv, double remove_m2)
        {
            List<List<EVector3D>> result = new List<List<EVector3D>>();
            foreach (var v in vv)
            {
                // Absolute area, so loops of either orientation are judged by size alone; e.g.
                // remove_m2 = 0 keeps every loop.
                if (Math.Abs(Geometry.area(v)) < remove_m2)
                    continue;
                result.Add(v);
            }

            return result;
        }

        public static List<List<EVector3D>> removeShortLines(List<List<EVector3D>> vv, double remove_m)
        {
            List<List<EVector3D>> result = new List<List<EVector3D>>();
            foreach (var v in vv)
            {
                if (removeShortLine(v, remove_m))
                    continue;
                result.Add(v);
            }
            return result;
        }
        /// <summary>
        /// Returns true (drop) when the summed segment length never exceeds remove_m, and stops
        /// summing as soon as it does. A zero or negative remove_m keeps every loop, while a
        /// positive one drops any loop with fewer than two points.
        /// </summary>
        private static bool removeShortLine(List<EVector3D> v, double remove_m)
        {
            if (remove_m <= 0)
                return false;
            double len = 0;
            for (int i = 1; i < v.Count; i++)
            {
                len += v[i - 1].Distance(v[i]);
                if (len > remove_m)
                    return false;
            }
            return true;
        }

        public static List<List<EVector3D>> removeHoles(List<List<EVector3D>> vv)
        {
            // Copies the outer list so the caller's list is left unchanged.
            var v = new List<List<EVector3D>>(vv);
            // Walks backward so RemoveAt does not shift the indices still to be checked. Because
            // the loop stops at i > 0, the first loop is kept whatever its area.
            for (int i = v.Count-1; i > 0; i--)
            {
                if (Geometry.area(v[i])<0)
                {
                    v.RemoveAt(i);
                }
            }
            return v;
        }
    }
}
