/*
 * A vector of three floats. Every constructor call narrows doubles to float, so each operator
 * result is rounded back to float precision.
 */
namespace NaviModel.Pictures
{
    /// <summary>A vector of three floats, made from doubles.</summary>
    public struct Vector3D
    {
        public float X, Y, Z;

        public Vector3D(double x, double y, double z)
        {
            X = (float)x;
            Y = (float)y;
            Z = (float)z;
        }

        /// <summary>
        /// The squares are summed in float and only the square root is taken in double.
        /// </summary>
        public double Length => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>
        /// The scale factor is applied in double, and the result is then narrowed back to float.
        /// </summary>
        public static Vector3D operator *(Vector3D a, double f) => new Vector3D(a.X * f, a.Y * f, a.Z * f);
    }
}
