namespace Alvetro.Common.MGeometry
{
    /// <summary>A quaternion a + b i + c j + d k (a the real part), as EMatrix3D.EulerAnglesToQuaternion lays it out.</summary>
    public class EQuaternion
    {
        public double a, b, c, d;

        public EQuaternion(double a, double b, double c, double d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        /// <summary>The Hamilton product: p * q rotates by q first, then by p.</summary>
        public static EQuaternion operator *(EQuaternion p, EQuaternion q)
        {
            return new EQuaternion(
                p.a * q.a - p.b * q.b - p.c * q.c - p.d * q.d,
                p.a * q.b + p.b * q.a + p.c * q.d - p.d * q.c,
                p.a * q.c - p.b * q.d + p.c * q.a + p.d * q.b,
                p.a * q.d + p.b * q.c - p.c * q.b + p.d * q.a);
        }
    }
}
