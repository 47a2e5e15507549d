/*
 * Static self-checks that return true when every assertion holds. Each one builds its inputs and
 * calls into Triangulator, Hash, Geometry or LocalGeometry. The results are combined with
 * non-short-circuit &, so every comparison is evaluated and a single failure makes the whole check
 * false.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;

using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public class GeometryQuickTest
    {

        /// <summary>
        /// Three points at z 7 span the triangle (0,0), (5,0), (0,5), which contains (1,1). The
        /// check passes when UpdateZ reports success and sets z to exactly 7; the comparison is an
        /// exact double comparison.
        /// </summary>
        public static bool triangulator_simple()
        {
            bool ret = true;
            List<EVector3D> pts = new List<EVector3D>();
            LocalGeometry.Add(pts, 0, 0, 7);
            LocalGeometry.Add(pts, 5, 0, 7);
            LocalGeometry.Add(pts, 0, 5, 7);
            Triangulator t3 = new Triangulator(pts, null);
            EVector3D p = new EVector3D(1, 1, 0);
            ret &= t3.UpdateZ(p);
            ret &= p.z == 7;

            return ret;
        }

        /// <summary>
        /// With no points, UpdateZ must report failure and leave z at its initial 0. The int flags
        /// turn a reported success, or a changed z, into 0.
        /// </summary>
        public static bool triangulator_empty()
        {
            Triangulator t3 = new Triangulator(new List<EVector3D>(), null);
            EVector3D p = new EVector3D(1, 1, 0);
            int ret = 1;
            ret    &= t3.UpdateZ(p) ? 0:1;
            ret    &= (p.z == 0) ? 1:0;

            return ret == 1;
        }

        /// <summary>
        /// Passes only when each pair of int sequences gives different Hash.val values. The pairs
        /// differ in order ({1,2} against {2,1}) or in length ({0} against {0,0}), or use
        /// int.MinValue and int.MaxValue.
        /// </summary>
        public static bool aa()
        {
            bool ret = true;
            ret = ret & check(new int[] { 0, 0 }, new int[] { int.MinValue, int.MinValue });
            ret = ret & check(new int[] { 0, 0 }, new int[] { int.MinValue, int.MaxValue });
            ret = ret & check(new int[] { 0, 0 }, new int[] { int.MaxValue, int.MaxValue });
            ret = ret & check(new int[] { 0 }, new int[] { 0, 0 });
            ret = ret & check(new int[] { 1, 2 }, new int[] { 2, 1 });
            ret = ret & check(new int[] { 0 }, new int[] { int.MinValue });
            ret = ret & check(new int[] { int.MinValue }, new int[] { int.MaxValue });
            ret = ret & check(new int[] { 0, 1 }, new int[] { 1, 0 });
            ret = ret & check(new int[] { 1, 2, 4 }, new int[] { 1, 2, 3, 4, 5 });
            ret = ret & check(new int[] { 1, 2 }, new int[] { 3 });

            ret = ret & check(new int[] { 17, 17 }, new int[] { -2147483631, -2147483631 });

            return ret;
        }

        /// <summary>
        /// Adds each array's elements in order to its own fresh Hash and reports whether the two
        /// final val values differ.
        /// </summary>
        private static bool check(int[] a, int[] b)
    {
        Hash aa=new Hash();
        Hash bb=new Hash();
        for(int i = 0;i<a.Length;i++)
            aa.add(a[i]);

        for(int i = 0;i<b.Length;i++)
            bb.add(b[i]);

        return aa.val!=bb.val;
    }

    /// <summary>
    /// Expects stepping up to take 0.9 to 1 and 1 to 2, and stepping down to take 0.9 to 0 and 0 to
    /// -1. A value already on an integer therefore moves a full step.
    /// </summary>
    public static bool naturalStep()
    {
        int ret = 1;
        ret &= Geometry.naturalStep(0.9, 1) == 1 ? 1 : 0;
        ret &= Geometry.naturalStep(1, 1) == 2 ? 1 : 0;
        ret &= Geometry.naturalStep(0.9, -1) == 0 ? 1 : 0;
        ret &= Geometry.naturalStep(0, -1) == -1 ? 1 : 0;
        return ret == 1;
    }

    /// <summary>
    /// Expected counts: every value from 10 upward gives 0. Between 1 and 10, 3.33, 1.327 and 1.5
    /// give 1, while 1, 2 and 1.000456443 give 0. Below 1, each further leading zero adds one, from
    /// 0.1 and 0.2 giving 1 and 0.333 and 0.1327 giving 2 down to 0.000000033333 giving 9.
    /// </summary>
    public static bool calcNumDecimals()
    {
        int ret = 1;
        ret &= LocalGeometry.calcNumDecimals(333.333333333333) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(33.333333333333) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(3.333333333333) == 1 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.333333333333) == 2 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.033333333333) == 3 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.003333333333) == 4 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.000333333333) == 5 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.000033333333) == 6 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.000003333333) == 7 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.000000333333) == 8 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.000000033333) == 9 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.1) == 1 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.01) == 2 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.001) == 3 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.0001) == 4 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.00001) == 5 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.000001) == 6 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.0000001) == 7 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(1327.0) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(132.7) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(13.27) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(1.327) == 1 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.1327) == 2 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.0000013) == 7 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.333333333) == 2 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.2) == 1 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(0.000666666) == 5 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(1.5) == 1 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(1.000456443) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(2) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(10.1) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(10.00001) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(17.25678) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(1) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(10) == 0 ? 1 : 0;
        ret &= LocalGeometry.calcNumDecimals(12345.67899) == 0 ? 1 : 0;

        return ret == 1;
    }


    }
}
