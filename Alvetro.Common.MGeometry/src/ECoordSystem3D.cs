/*
 * Models a 3D frame as origin P and axis vectors X, Y, Z given in an outer frame, starting as the
 * identity at the origin. Rotations turn the axes in place, Scale stretches them, and Move and
 * Translate shift P. TransformC2P builds outer coordinates as P plus the axes weighted by the
 * local components. TransformP2C goes the other way by projecting the offset from P onto each
 * axis.
 */
namespace Alvetro.Common.MGeometry
{
    public class ECoordSystem3D
    {
        public EVector3D X = new EVector3D(1.0, 0, 0);
        public EVector3D Y = new EVector3D(0, 1.0, 0);
        public EVector3D Z = new EVector3D(0, 0, 1.0);
        public EVector3D P = new EVector3D(0, 0, 0);

        public ECoordSystem3D()
        {
        }

        /// <summary>
        /// Heading turns about Z first, then pitch about the already turned X, then roll about the
        /// twice-turned Y; each rotation uses the current axes, so a different order gives a
        /// different frame.
        /// </summary>
        public ECoordSystem3D(EVector3D p, double roll, double pitch, double heading)
        {
            P = p;
            RotateZ(heading);
            RotateX(pitch);
            RotateY(roll);
        }

        /// <summary>
        /// Copies components into this instance's own vectors, so later changes to c do not reach
        /// this frame.
        /// </summary>
        public ECoordSystem3D(ECoordSystem3D c)
        {
            X.set(c.X.x, c.X.y, c.X.z);
            Y.set(c.Y.x, c.Y.y, c.Y.z);
            Z.set(c.Z.x, c.Z.y, c.Z.z);
            P.set(c.P.x, c.P.y, c.P.z);
        }

        /// <summary>
        /// Compares the axes exactly and ignores P, so rounding from earlier rotations makes it
        /// return false.
        /// </summary>
        public bool IsIdentity()
        {
            if (
                    X.x == 1.0 && X.y == 0 && X.z == 0 &&
                    Y.x == 0 && Y.y == 1.0 && Y.z == 0 &&
                    Z.x == 0 && Z.y == 0 && Z.z == 1.0
                )
            {
                return true;
            }
            return false;
        }

        public EVector3D TransformP2C(EVector3D p)
        {
            EVector3D v = p - P;
            double cx = X.project(v);
            double cy = Y.project(v);
            double cz = Z.project(v);
            v.@set(cx, cy, cz);
            return v;
        }

        public void TransformP2C(EVector3D s, EVector3D d)
        {
            d.x = s.x - P.x;
            d.y = s.y - P.y;
            d.z = s.z - P.z;
            double x = X.project(d);
            double y = Y.project(d);
            double z = Z.project(d);
            d.x = x;
            d.y = y;
            d.z = z;
        }

        public EVector3D TransformC2P(EVector3D c)
        {
            EVector3D p = new EVector3D();
            TransformC2P(c, p);
            return p;
        }

        public void TransformC2P(EVector3D c, EVector3D p)
        {
            p.x = c.x * X.x + c.y * Y.x + c.z * Z.x + P.x;
            p.y = c.x * X.y + c.y * Y.y + c.z * Z.y + P.y;
            p.z = c.x * X.z + c.y * Y.z + c.z * Z.z + P.z;
        }

        /// <summary>
        /// Works on packed x, y, z triples; source length must be a multiple of three and target at
        /// least as long. Each triple is read before it is written, so source and target may be the
        /// same array.
        /// </summary>
        public void TransformC2P(double[] source, double[] target)
        {
            int nMax = source.Length;
            for (int n = 0; n < nMax;)
            {
                double x = source[n];
                double y = source[n + 1];
                double z = source[n + 2];
                target[n++] = x * X.x + y * Y.x + z * Z.x + P.x;
                target[n++] = x * X.y + y * Y.y + z * Z.y + P.y;
                target[n++] = x * X.z + y * Y.z + z * Z.z + P.z;
            }
        }

        /// <summary>
        /// Move shifts P in outer coordinates, whereas Translate moves it along the frame's own
        /// axes, so any Scale applied to them changes the distance.
        /// </summary>
        public void Move(double dx, double dy, double dz)
        {
            P.x += dx;
            P.y += dy;
            P.z += dz;
        }

        public void Translate(double dx, double dy, double dz)
        {
            P += X * dx + Y * dy + Z * dz;
        }

        public void RotateX(double dAngle_deg)
        {
            Y = Y.rotate(dAngle_deg, X);
            Z = Z.rotate(dAngle_deg, X);
        }

        public void RotateY(double dAngle_deg)
        {
            X = X.rotate(dAngle_deg, Y);
            Z = Z.rotate(dAngle_deg, Y);
        }

        public void RotateZ(double dAngle_deg)
        {
            X = X.rotate(dAngle_deg, Z);
            Y = Y.rotate(dAngle_deg, Z);
        }

        public void Rotate(double dAngle_deg, EVector3D Axis)
        {
            X = X.rotate(dAngle_deg, Axis);
            Y = Y.rotate(dAngle_deg, Axis);
            Z = Z.rotate(dAngle_deg, Axis);
        }

        /// <summary>
        /// Scaling the axis vectors makes TransformC2P multiply local coordinates by dx, dy and dz.
        /// </summary>
        public void Scale(double dx, double dy, double dz)
        {
            X *= dx;
            Y *= dy;
            Z *= dz;
        }

        /// <summary>
        /// True when the scalar triple product (X × Y) · Z is positive; a zero result from
        /// degenerate axes counts as false.
        /// </summary>
        public bool IsRightHanded()
        {
            EVector3D c = X.cross(Y);
            return (c.dot(Z) > 0.0);
        }

        /// <summary>
        /// Copies X, Y and Z into first index 0, 1 and 2; other entries keep the identity values.
        /// </summary>
        public EMatrix3D GetEulerRotationMatrix()
        {
            EMatrix3D m = EMatrix3D.EYE();
            m[0, 0] = X.X;
            m[0, 1] = X.Y;
            m[0, 2] = X.Z;

            m[1, 0] = Y.X;
            m[1, 1] = Y.Y;
            m[1, 2] = Y.Z;

            m[2, 0] = Z.X;
            m[2, 1] = Z.Y;
            m[2, 2] = Z.Z;

            return m;
        }
    }
}
