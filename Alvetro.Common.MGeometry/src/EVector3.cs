/*
 * Mutable value-type 3D vector with public x, y and z doubles, offering component extremes,
 * squared distances, component-wise arithmetic, a dot product and an exact zero test. Being a
 * struct, assignment copies it, and the operators return new values without changing their
 * operands.
 */
using System;

namespace Alvetro.Common.MGeometry
{
    public struct EVector3
    {
        public EVector3(double value)
        {
            this.x = value;
            this.y = value;
            this.z = value;
        }

        public EVector3(double x,double y,double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public EVector3(EVector3 vec)
        {
            this.x = vec.x;
            this.y = vec.y;
            this.z = vec.z;
        }

        public EVector3(EVector3D vec)
        {
            this.x = vec.x;
            this.y = vec.y;
            this.z = vec.z;
        }

        /// <summary>
        /// Math.Max and Math.Min return NaN when any component is NaN.
        /// </summary>
        public double MaxValue()
        {
            return Math.Max(Math.Max(x, y), z);
        }

        public double MinValue()
        {
            return Math.Min(Math.Min(x, y), z);
        }

        public double x, y, z;


        public double SquaredDistance(double x, double y, double z)
        {
            double dx = this.x - x;
            double dy = this.y - y;
            double dz = this.z - z;
            return (dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Only x and y count, so points differing only in z are at horizontal distance 0; the
        /// result stays squared.
        /// </summary>
        public double squaredHorizontalDistance(EVector3 p)
        {
            var hyp1 = this.x - p.x;
            var hyp2 = this.y - p.y;
            return (hyp1 * hyp1 + hyp2 * hyp2);
        }


        public static EVector3 operator +(EVector3 v2, EVector3 v1)
        {
            return (new EVector3(v2.x + v1.x, v2.y + v1.y, v2.z + v1.z));
        }

        public static EVector3 operator -(EVector3 v2, EVector3 v1)
        {
            return (new EVector3(v2.x - v1.x, v2.y - v1.y, v2.z - v1.z));
        }

        public static EVector3 operator /(EVector3 v, double t)
        {
            return new EVector3(v.x / t, v.y / t, v.z / t);
        }

        public static EVector3 operator *(EVector3 v, double t)
        {
            return new EVector3(v.x * t, v.y * t, v.z * t);
        }

        /// <summary>
        /// Vector times vector is the dot product; vector times double scales each component.
        /// </summary>
        public static double operator *(EVector3 v1, EVector3 v2)
        {
            return (((v1.x) * (v2.x)) + ((v1.y) * (v2.y)) + ((v1.z) * (v2.z)));
        }

        public override string ToString()
        {
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            string ret = x.ToString(ci) + " ; " + y.ToString(ci) + " ; " + z.ToString(ci);
            return ret;
        }

        /// <summary>
        /// Exact comparison: any nonzero component, even rounding residue, makes this false.
        /// </summary>
        public bool IsZero()
        {
            if ((this.x == 0d) && (this.y == 0d) && (this.z == 0d))
                return (true);
            return (false);
        }

    }


}
