/*
 * Holds a 3×3 double matrix as nine row-major values in one array, used mostly for rotations.
 * Rotations can be built from roll, pitch and gyro angles in degrees or radians, from an axis and
 * angle, or from three column vectors, and angles can be read back in several orders. Arithmetic
 * goes through operators that return new instances and through multiply and Inverse overloads that
 * fill a result the caller passes in. Matrix exponential and logarithm come from truncated power
 * series. Results can be exported as a 4×4 array or transformation matrix and as a quaternion, and
 * printed as fixed-width text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public class EMatrix3D
    {
        /// <summary>
        /// Row-major storage: element (row y, column x) sits at index y * 3 + x, so the diagonal is
        /// at 0, 4 and 8. Most methods read it directly, and all of them assume nine elements.
        /// </summary>
        public double[] data;

        /// <summary>
        /// Reads row y, column x by the same row-major formula as the indexer; for example (1, 2)
        /// reads index 5.
        /// </summary>
        public double val(int y, int x)
        {
            return data[y * 3 + x];
        }
        public void setVal(int y, int x, double v)
        {
            data[y * 3 + x] = v;
        }

        public EMatrix3D()
        {
            data = new double[9];
        }
        /// <summary>
        /// Copies the values into a new array, so later changes to m do not affect this matrix.
        /// </summary>
        public EMatrix3D(EMatrix3D m)
        {
            data = new double[9];
            m.data.CopyTo(data, 0);
        }
        /// <summary>
        /// Each argument becomes a column (see set), so the matrix maps the unit x, y and z axes
        /// onto A, B and C.
        /// </summary>
        public EMatrix3D(EVector3D A, EVector3D B, EVector3D C)
        {
            data = new double[9];
            set(A, B, C);

        }

        /// <summary>
        /// Angles are in degrees and become the same element layout as setupRotationMatrixEuler,
        /// with Gyro in the role of g, Roll of r and Pitch of p. A zero angle skips the
        /// trigonometry, because the defaults cos = 1 and sin = 0 are already exact.
        /// </summary>
        public EMatrix3D(double Gyro, double Roll, double Pitch, double GyroMount)
        {
            data = new double[9];
            double gc = 1;
            double gs = 0;
            double rc = 1;
            double rs = 0;
            double pc = 1;
            double ps = 0;


            if (Gyro != 0.0)
            {
                Gyro *= Math.PI / 180.0;
                gc = Math.Cos(Gyro);
                gs = Math.Sin(Gyro);
            }

            // With no mount angle, roll and pitch are used as given.
            if (GyroMount == 0.0)
            {
                if (Roll != 0.0)
                {
                    Roll *= Math.PI / 180.0;
                    rc = Math.Cos(Roll);
                    rs = Math.Sin(Roll);
                }
                if (Pitch != 0.0)
                {
                    Pitch *= Math.PI / 180.0;
                    pc = Math.Cos(Pitch);
                    ps = Math.Sin(Pitch);
                }
            }
            else if (Roll != 0.0 || Pitch != 0.0)
            {
                Roll *= Math.PI / 180.0;
                Pitch *= Math.PI / 180.0;
                GyroMount *= Math.PI / 180.0;

                double gmc = Math.Cos(GyroMount);
                double gms = Math.Sin(GyroMount);
                double Q = gmc * Roll + gms * Pitch;
                double W = gmc * Pitch - gms * Roll;

                rc = Math.Cos(Q);
                rs = Math.Sin(Q);
                pc = Math.Cos(W);
                ps = Math.Sin(W);
            }
            data[0] = gc * rc;
            data[1] = gs * pc + gc * rs * ps;
            data[2] = gs * ps - gc * rs * pc;

            data[3] = -gs * rc;
            data[4] = gc * pc - gs * rs * ps;
            data[5] = gc * ps + gs * rs * pc;

            data[6] = rs;
            data[7] = -rc * ps;
            data[8] = rc * pc;
        }
        /// <summary>
        /// Keeps the caller's array itself rather than a copy, so later writes through either
        /// reference are seen by both. The length is not checked here.
        /// </summary>
        public EMatrix3D(double[] vals)
        {
            data = vals;
        }

        /// <summary>
        /// Copies rows and columns 0 to 2 of m through its indexer.
        /// </summary>
        public EMatrix3D(EMatrix m)
        {
            data = new double[9];

            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    this[i, j] = m[i, j];
        }

        /// <summary>
        /// Identity matrix: ones at the diagonal indices 0, 4 and 8, zeros elsewhere from the fresh
        /// array.
        /// </summary>
        public static EMatrix3D EYE()
        {
            EMatrix3D res = new EMatrix3D();

            res.data[0] = res.data[4] = res.data[8] = 1.0;
            return res;
        }

        /// <summary>
        /// Vector components map as x to roll, y to pitch and z to gyro, all in degrees.
        /// </summary>
        public static EMatrix3D rotationMatrixDEG(EVector3D v)
        {
            const double cte = (Math.PI / 180.0);
            return rotationMatrix(v.x * cte, v.y * cte, v.z * cte);
        }
        public static EMatrix3D rotationMatrixDEG(double r, double p, double g)
        {
            r *= Math.PI / 180.0; p *= Math.PI / 180.0; g *= Math.PI / 180.0;
            return rotationMatrix(r, p, g);
        }

        public void setupRotationMatrixDEG(double r, double p, double g)
        {
            r *= Math.PI / 180.0; p *= Math.PI / 180.0; g *= Math.PI / 180.0;
            setupRotationMatrix(r, p, g);
        }

        public void setupEulerRotationMatrixDEG(double r, double p, double g)
        {
            r *= Math.PI / 180.0; p *= Math.PI / 180.0; g *= Math.PI / 180.0;
            setupRotationMatrixEuler(r, p, g);
        }



        /// <summary>
        /// Compares the absolute values of matching elements, so two matrices whose entries differ
        /// only in sign count as equal. It returns false on the first element whose difference
        /// exceeds the tolerance.
        /// </summary>
        public bool EqualsAbs(EMatrix3D obj, double tolerance)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (Math.Abs(Math.Abs(this[i, j]) - Math.Abs(obj[i, j])) > tolerance) return false;
            return true;

        }


        /// <summary>
        /// Elements are compared exactly, with no tolerance. The last check falls back to reference
        /// equality of the two arrays, which is only reached when the sequences differ.
        /// </summary>
        public bool Equals(EMatrix3D other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.data.SequenceEqual(this.data)) return true;
            return object.Equals(other.data, this.data);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(EMatrix3D)) return false;
            return Equals((EMatrix3D)obj);
        }

        /// <summary>
        /// Each element is scaled by 1000 and truncated to int before mixing, so matrices that are
        /// equal element by element always hash alike. Values closer than 0.001 can also collide,
        /// for example 0.0001 and 0.0009 both give 0.
        /// </summary>
        public override int GetHashCode()
        {
            int res = data.Length;

            for (int i = 0; i < data.Length; i++) res = (res * 397) ^ (int)(data[i] * 1000);

            return res;
        }


        /// <summary>
        /// Builds the cross-product matrix, so skew(v) * w equals v × w. For example, row 0 gives
        /// -v.z * w.y + v.y * w.z, which is the x component of the cross product.
        /// </summary>
        public static EMatrix3D skew(EVector3D v)
        {
            EMatrix3D res = new EMatrix3D();
            double[] vec = new double[3];
            vec[0] = v.x;
            vec[1] = v.y;
            vec[2] = v.z;
            res.data[0] = 0;
            res.data[1] = -vec[2];
            res.data[2] = vec[1];
            res.data[3] = vec[2];
            res.data[4] = 0;
            res.data[5] = -vec[0];
            res.data[6] = -vec[1];
            res.data[7] = vec[0];
            res.data[8] = 0;
            return res;
        }
        /// <summary>
        /// Cofactor expansion along the first column (indices 0, 3 and 6).
        /// </summary>
        public double det()
        {
            double res;

            res = data[0] * (data[4] * data[8] - data[5] * data[7]);
            res += data[3] * (data[7] * data[2] - data[8] * data[1]);
            res += data[6] * (data[1] * data[5] - data[2] * data[4]);
            return res;
        }
        /// <summary>
        /// Returns null for a matrix whose determinant is exactly zero.
        /// </summary>
        public EMatrix3D Inverse()
        {
            EMatrix3D outMat = new EMatrix3D();
            if (!Inverse(outMat)) return null;
            return outMat;
        }

        /// <summary>
        /// Writes the adjugate divided by the determinant into res and returns true. Only an exact
        /// zero determinant is rejected, in which case res is left untouched; nearly singular input
        /// gives very large entries. res must be a different instance from this, because the later
        /// formulas read elements that the earlier lines have already overwritten.
        /// </summary>
        public bool Inverse(EMatrix3D res)
        {
            double det = this.det();
            if (det == 0) return false;

            det = 1 / det;
            res.data[0] = (data[4] * data[8] - data[5] * data[7]) * det;
            res.data[1] = (data[7] * data[2] - data[8] * data[1]) * det;
            res.data[2] = (data[1] * data[5] - data[2] * data[4]) * det;

            res.data[3] = (data[5] * data[6] - data[3] * data[8]) * det;
            res.data[4] = (data[8] * data[0] - data[6] * data[2]) * det;
            res.data[5] = (data[2] * data[3] - data[0] * data[5]) * det;

            res.data[6] = (data[3] * data[7] - data[4] * data[6]) * det;
            res.data[7] = (data[6] * data[1] - data[7] * data[0]) * det;
            res.data[8] = (data[0] * data[4] - data[1] * data[3]) * det;
            return true;
        }

        /// <summary>
        /// Writes the adjugate without dividing it. postScale receives 1/det, or stays 0 when det
        /// is 0, so res * postScale is the inverse whenever the determinant is nonzero. The same
        /// aliasing rule as Inverse(res) applies.
        /// </summary>
        public void i_unscaled(out double postScale, EMatrix3D res)
        {
            postScale = det();
            if (postScale != 0.0)
                postScale = 1 / postScale;

            res.data[0] = (data[4] * data[8] - data[5] * data[7]);
            res.data[1] = (data[7] * data[2] - data[8] * data[1]);
            res.data[2] = (data[1] * data[5] - data[2] * data[4]);

            res.data[3] = (data[5] * data[6] - data[3] * data[8]);
            res.data[4] = (data[8] * data[0] - data[6] * data[2]);
            res.data[5] = (data[2] * data[3] - data[0] * data[5]);

            res.data[6] = (data[3] * data[7] - data[4] * data[6]);
            res.data[7] = (data[6] * data[1] - data[7] * data[0]);
            res.data[8] = (data[0] * data[4] - data[1] * data[3]);
        }

        /// <summary>
        /// Transpose. For an orthonormal rotation matrix this is also its inverse.
        /// </summary>
        public EMatrix3D t()
        {
            EMatrix3D res = new EMatrix3D();
            res.data[0] = data[0];
            res.data[1] = data[3];
            res.data[2] = data[6];
            res.data[3] = data[1];
            res.data[4] = data[4];
            res.data[5] = data[7];
            res.data[6] = data[2];
            res.data[7] = data[5];
            res.data[8] = data[8];
            return res;
        }
        /// <summary>
        /// Series log(I + A) = A - A²/2 + A³/3 - ... with A = this - I, the terms added
        /// with alternating signs. Its convergence needs A small.
        /// </summary>
        public EMatrix3D logm()
        {
            EMatrix3D A = new EMatrix3D(this);
            A = A - EYE();
            EMatrix3D Apower = new EMatrix3D(A);
            EMatrix3D Res = new EMatrix3D();

            // Adds terms 1 to 99, with powers A¹ to A⁹⁹. Apower steps from Aⁱ to Aⁱ⁺¹ only after
            // term i has been added.
            for (double i = 1.0; i < 100.0; i++)
            {
                Res += Apower * ((i % 2.0 == 1.0 ? 1.0 : -1.0) / i);
                Apower *= A;
            }
            return Res;
        }

        /// <summary>
        /// Uses 20 as the term limit, giving the identity plus powers 1 to 19.
        /// </summary>
        public EMatrix3D expm()
        {
            return expm(20);
        }

        /// <summary>
        /// Sums I + A + A²/2! + … + A^(max-1)/(max-1)!. Ai carries the running power, and iFact is
        /// divided by i on each pass to carry 1/i!. A zero matrix returns the identity, and a max
        /// below 3 leaves just I + A.
        /// </summary>
        public EMatrix3D expm(int max)
        {
            EMatrix3D Ai = new EMatrix3D(this);
            EMatrix3D Res = EYE();
            EMatrix3D Apower = new EMatrix3D(this);
            double iFact = 1;

            Res += Ai;

            for (int i = 2; i < max; i++)
            {
                iFact /= i;
                Ai *= Apower;
                Res += Ai * iFact;
            }
            return Res;
        }
        public static EMatrix3D rotationMatrix(double r, double p, double g)
        {
            EMatrix3D res = new EMatrix3D();
            res.setupRotationMatrix(r, p, g);
            return res;
        }

        /// <summary>
        /// Angles are in radians. calcRotation recovers r, p and g from this layout: data[7] = -sin
        /// p, (data[1], data[4]) are proportional to (sin g, cos g), and (data[6], data[8]) to (sin
        /// r, cos r).
        /// </summary>
        public void setupRotationMatrix(double r, double p, double g)
        {
            double sr = Math.Sin(r);
            double cr = Math.Cos(r);
            double sp = Math.Sin(p);
            double cp = Math.Cos(p);
            double sg = Math.Sin(g);
            double cg = Math.Cos(g);
            data[0] = cg * cr + sg * sp * sr;
            data[1] = sg * cp;
            data[2] = sg * sp * cr - cg * sr;

            data[3] = -sg * cr + cg * sp * sr;
            data[4] = cg * cp;
            data[5] = cg * sp * cr + sg * sr;

            data[6] = cp * sr;
            data[7] = -sp;
            data[8] = cp * cr;
        }

        /// <summary>
        /// Same layout as the four-angle constructor, but taking radians. The roll sine sits alone
        /// at data[6].
        /// </summary>
        public void setupRotationMatrixEuler(double r, double p, double g)
        {
            double sr = Math.Sin(r);
            double cr = Math.Cos(r);
            double sp = Math.Sin(p);
            double cp = Math.Cos(p);
            double sg = Math.Sin(g);
            double cg = Math.Cos(g);
            data[0] = cg * cr;
            data[1] = sg * cp + cg * sr * sp;
            data[2] = sg * sp - cg * sr * cp;

            data[3] = -sg * cr;
            data[4] = cg * cp - sg * sr * sp;
            data[5] = cg * sp + sg * sr * cp;

            data[6] = sr;
            data[7] = -cr * sp;
            data[8] = cr * cp;
        }
        /// <summary>
        /// Inverts setupRotationMatrix, with results in radians. P comes from asin and so lies
        /// within ±π/2; G and R come from atan2 and assume cos P &gt; 0. For example, setting r =
        /// 0.1, p = 0.2, g = 0.3 and calling this returns the same three values.
        /// </summary>
        public void calcRotation(out double R, out double P, out double G)
        {
            P = -Math.Asin(this[2, 1]);
            G = Math.Atan2(this[0, 1], this[1, 1]);
            R = Math.Atan2(this[2, 0], this[2, 2]);
        }

        /// <summary>
        /// Results are in degrees, ordered as the angle from (M[2,1], M[2,2]), then the angle from
        /// -asin(M[2,0]), then the angle from (M[1,0], M[0,0]), and all three are negated before
        /// return.
        /// </summary>
        public eList<double> GetEulerAnglesXYZ()
        {
            EMatrix M = new EMatrix(this);
            double R = -Math.Asin(M[2, 0]);
            double alfa;
            double beta;
            if (Math.Abs(Math.Cos(R)) > 0.0000001)
            {
                alfa = Math.Atan2(M[2, 1], M[2, 2]);
                beta = Math.Atan2(M[1, 0], M[0, 0]);
            }
            else
            {
                alfa = Math.Atan2(M[2, 1], M[2, 2]);
                beta = Math.Atan2(M[1, 0], M[0, 0]);
            }
            double out1 = alfa * 180 / Math.PI;
            double out2 = R * 180 / Math.PI;
            double out3 = beta * 180 / Math.PI;

            out1 *= -1;
            out2 *= -1;
            out3 *= -1;


            return new eList<double>() { out1, out2, out3 };
        }

        public enum TaitBryanRotationOrder { PitchGyroRoll, PitchRollGyro, RollPitchGyro, RollGyroPitch, GyroRollPitch, GyroPitchRoll }


		/// <summary>
		/// Angles are returned in degrees. Each order reads one angle by asin of a single element,
		/// which limits it to ±90°, and the other two by atan2 of an element pair. Enum values
		/// outside the defined six leave all outputs at 0.
		/// </summary>
		public void getTaitBryanRotation(out double R, out double P, out double G, TaitBryanRotationOrder rotatonOrder = TaitBryanRotationOrder.PitchRollGyro)
		{
			R = 0;
			P = 0;
			G = 0;

			switch (rotatonOrder)
			{
				case TaitBryanRotationOrder.PitchGyroRoll:
					R = Math.Asin(-1 * data[1]) * 180 / Math.PI;
					G = Math.Atan2(data[2], data[0]) * 180 / Math.PI;
					P = Math.Atan2(data[7], data[4]) * 180 / Math.PI;
					break;

				case TaitBryanRotationOrder.PitchRollGyro:
					R = Math.Asin(data[2]) * 180 / Math.PI;
					G = Math.Atan2(-data[1], data[0]) * 180 / Math.PI;
					P = Math.Atan2(-data[5], data[8]) * 180 / Math.PI;
					break;

				case TaitBryanRotationOrder.RollPitchGyro:
					P = Math.Asin(-1 * data[5]) * 180 / Math.PI;
					G = Math.Atan2(data[3], data[4]) * 180 / Math.PI;
					R = Math.Atan2(data[2], data[8]) * 180 / Math.PI;
					break;

				case TaitBryanRotationOrder.RollGyroPitch:
					R = Math.Asin(data[3]) * 180 / Math.PI;
					G = Math.Atan2(-data[5], data[4]) * 180 / Math.PI;
					P = Math.Atan2(-data[6], data[0]) * 180 / Math.PI;
					break;

				case TaitBryanRotationOrder.GyroRollPitch:
					R = Math.Asin(-1 * data[6]) * 180 / Math.PI;
					G = Math.Atan2(data[3], data[0]) * 180 / Math.PI;
					P = Math.Atan2(data[7], data[8]) * 180 / Math.PI;
					break;

				case TaitBryanRotationOrder.GyroPitchRoll:
					R = Math.Asin(data[7]) * 180 / Math.PI;
					G = Math.Atan2(data[8], -data[6]) * 180 / Math.PI;
					P = Math.Atan2(-data[1], data[4]) * 180 / Math.PI;
					break;

				default:
					break;
			}



		}


		/// <summary>
		/// Same extraction as calcRotation, with each result converted from radians to degrees.
		/// </summary>
		public void calcRotationDEG(out double R, out double P, out double G)
        {
            calcRotation(out R, out P, out G);
            R *= 180.0 / Math.PI;
            P *= 180.0 / Math.PI;
            G *= 180.0 / Math.PI;
        }


        /// <summary>
        /// Both operators copy matA and then combine it element by element with matB, leaving the
        /// operands unchanged.
        /// </summary>
        public static EMatrix3D operator +(EMatrix3D matA, EMatrix3D matB)
        {
            EMatrix3D res = new EMatrix3D(matA);
            for (int i = 0; i < 9; i++)
                res.data[i] += matB.data[i];
            return res;
        }

        public static EMatrix3D operator -(EMatrix3D matA, EMatrix3D matB)
        {
            EMatrix3D res = new EMatrix3D(matA);
            for (int i = 0; i < 9; i++)
                res.data[i] -= matB.data[i];
            return res;
        }

        /// <summary>
        /// Computes all three results before assigning any, so the inputs can be overwritten in
        /// place without corrupting later rows.
        /// </summary>
        public void multiply(ref double x, ref double y, ref double z)
        {
            double tx = data[0] * x + data[1] * y + data[2] * z;
            double ty = data[3] * x + data[4] * y + data[5] * z;
            double tz = data[6] * x + data[7] * y + data[8] * z;
            x = tx;
            y = ty;
            z = tz;
        }

        /// <summary>
        /// Computes this × right one column r at a time. res must be a separate instance from both
        /// operands, because column writes would otherwise change values still to be read.
        /// </summary>
        public void multiply(EMatrix3D right, EMatrix3D res)
        {
            for (int r = 0; r < 3; r++)
            {
                res.data[r] = data[0] * right.data[r] + data[1] * right.data[r + 3] + data[2] * right.data[r + 6];
                res.data[r + 3] = data[3] * right.data[r] + data[4] * right.data[r + 3] + data[5] * right.data[r + 6];
                res.data[r + 6] = data[6] * right.data[r] + data[7] * right.data[r + 3] + data[8] * right.data[r + 6];
            }
        }

        /// <summary>
        /// target.x is written before source.x is read for target.y, so source and target must be
        /// different objects.
        /// </summary>
        public void multiply(EVector3D source, EVector3D target)
        {
            target.x = data[0] * source.x + data[1] * source.y + data[2] * source.z;
            target.y = data[3] * source.x + data[4] * source.y + data[5] * source.z;            
            target.z = data[6] * source.x + data[7] * source.y + data[8] * source.z;
        }


        public EVector3D multiply(EVector3D source)
        {
            EVector3D res = new EVector3D();
            multiply(source, res);
            return res;
        }



        /// <summary>
        /// A null vector gives null rather than an exception.
        /// </summary>
        public static EVector3D operator *(EMatrix3D mat, EVector3D v)
        {
            if (v == null) return null;
            EVector3D res = new EVector3D();
            res.x = mat.data[0] * v.x + mat.data[1] * v.y + mat.data[2] * v.z;
            res.y = mat.data[3] * v.x + mat.data[4] * v.y + mat.data[5] * v.z;
            res.z = mat.data[6] * v.x + mat.data[7] * v.y + mat.data[8] * v.z;
            return res;
        }


        /// <summary>
        /// Same product as multiply(right, res), but into a fresh matrix. A null matB returns null,
        /// while a null matA is dereferenced.
        /// </summary>
        public static EMatrix3D operator *(EMatrix3D matA, EMatrix3D matB)
        {

            if (matB == null) return null;
            EMatrix3D res = new EMatrix3D();

            for (int r = 0; r < 3; r++)
            {
                res.data[r] = matA.data[0] * matB.data[r] + matA.data[1] * matB.data[r + 3] + matA.data[2] * matB.data[r + 6];
                res.data[r + 3] = matA.data[3] * matB.data[r] + matA.data[4] * matB.data[r + 3] + matA.data[5] * matB.data[r + 6];
                res.data[r + 6] = matA.data[6] * matB.data[r] + matA.data[7] * matB.data[r + 3] + matA.data[8] * matB.data[r + 6];
            }
            return res;
        }

        public static EMatrix3D operator *(EMatrix3D matA, double d)
        {
            EMatrix3D res = new EMatrix3D(matA);
            for (int i = 0; i < 9; i++)
                res.data[i] *= d;
            return res;
        }

        /// <summary>
        /// Row y, column x, row-major. Indices are not checked against 3: [0, 3] reads index 3,
        /// which is element [1, 0], and only indices past 8 throw.
        /// </summary>
        public double this[int y, int x]
        {
            get
            {
                return data[y * 3 + x];
            }
            set
            {
                data[y * 3 + x] = value;
            }
        }


        /// <summary>
        /// A, B and C become columns 0, 1 and 2, not rows.
        /// </summary>
        public void set(EVector3D A, EVector3D B, EVector3D C)
        {
            data[0] = A.x;
            data[1] = B.x;
            data[2] = C.x;

            data[3] = A.y;
            data[4] = B.y;
            data[5] = C.y;

            data[6] = A.z;
            data[7] = B.z;
            data[8] = C.z;
        }

        /// <summary>
        /// The bound 1e-5 is inclusive, so a value of exactly 0.00001 counts as zero.
        /// </summary>
        bool closeToZero(double d)
        {
            if (d < 0) d = -d;
            if (d > 0.00001) return false;
            return true;
        }

        /// <summary>
        /// Checks that the rows are pairwise orthogonal (first three tests), that the columns are
        /// pairwise orthogonal (next three tests), and that every row and column has unit length.
        /// All checks use the 1e-5 tolerance.
        /// </summary>
        public bool isOrthonormal()
        {
            if (!closeToZero(this[0, 0] * this[1, 0] + this[0, 1] * this[1, 1] + this[0, 2] * this[1, 2])) return false;
            if (!closeToZero(this[0, 0] * this[2, 0] + this[0, 1] * this[2, 1] + this[0, 2] * this[2, 2])) return false;
            if (!closeToZero(this[2, 0] * this[1, 0] + this[2, 1] * this[1, 1] + this[2, 2] * this[1, 2])) return false;
            if (!closeToZero(this[0, 0] * this[0, 1] + this[1, 0] * this[1, 1] + this[2, 0] * this[2, 1])) return false;
            if (!closeToZero(this[0, 0] * this[0, 2] + this[1, 0] * this[1, 2] + this[2, 0] * this[2, 2])) return false;
            if (!closeToZero(this[0, 2] * this[0, 1] + this[1, 2] * this[1, 1] + this[2, 2] * this[2, 1])) return false;
            for (int i = 0; i < 3; i++)
            {
                if (!closeToZero(this[0, i] * this[0, i] + this[1, i] * this[1, i] + this[2, i] * this[2, i] - 1)) return false;
                if (!closeToZero(this[i, 0] * this[i, 0] + this[i, 1] * this[i, 1] + this[i, 2] * this[i, 2] - 1)) return false;
            }
            return true;
        }

        public EVector3D row(int p)
        {
            // Turns the row number into the index of its first element, for example row 2 into
            // index 6.
            p *= 3;
            return new EVector3D(data[p], data[1 + p], data[2 + p]);
        }
        /// <summary>
        /// Column p takes elements p, p + 3 and p + 6.
        /// </summary>
        public EVector3D col(int p)
        {
            return new EVector3D(data[p], data[3 + p], data[6 + p]);
        }
        public void col(int p, EVector3D res)
        {
            res.x = data[p];
            res.y = data[3 + p];
            res.z = data[6 + p];
        }

        /// <summary>
        /// Formats with 8 decimals in invariant culture, prefixes non-negative values with a space
        /// so the signs line up, pads to 10 characters and then cuts to the first 10. For example,
        /// 12.5 becomes " 12.50000000", shown as " 12.500000"; the tail is truncated, not rounded.
        /// </summary>
        string fixedConv(double d)
        {
            string tmp = d.ToString("F8", CultureInfo.InvariantCulture);
            if (tmp[0] != '-') tmp = " " + tmp;
            while (tmp.Length < 10)
                tmp = " " + tmp;
            return tmp.Substring(0, 10);
        }

        /// <summary>
        /// Writes the rows in order inside brackets, with " ;" closing each of the first two rows.
        /// </summary>
        public override string ToString()
        {
            string outTxt = "";
            outTxt += "[ "
                + fixedConv(this[0, 0]) + " "
                + fixedConv(this[0, 1]) + " "
                + fixedConv(this[0, 2]) + " ;"

                + fixedConv(this[1, 0]) + " "
                + fixedConv(this[1, 1]) + " "
                + fixedConv(this[1, 2]) + " ;"

                + fixedConv(this[2, 0]) + " "
                + fixedConv(this[2, 1]) + " "
                + fixedConv(this[2, 2]) + " ]";
            return outTxt;
        }
        /// <summary>
        /// Returns a 16-element column-major 4×4 array: the first four entries are column 0 of this
        /// matrix plus a zero. Translation is zero and element 15 is 1.
        /// </summary>
        public double[] ToGl4DMatrix()
        {
            double[] result = new double[16];
            result[0] = data[0];
            result[1] = data[3];
            result[2] = data[6];

            result[4] = data[1];
            result[5] = data[4];
            result[6] = data[7];

            result[8] = data[2];
            result[9] = data[5];
            result[10] = data[8];

            result[3] = result[7] = result[11] = result[12] = result[13] = result[14] = 0;
            result[15] = 1;

            return result;
        }

        public EMatrix To4DTransformationMatrix()
        {
            var transformationMat = EMatrix.Eye(4);
            transformationMat.insert(0, 0, this);

            return transformationMat;
        }
        /// <summary>
        /// Fills column 3, rows 0 to 2, with the translation, on top of the 4×4 matrix from the
        /// overload without one.
        /// </summary>
        public EMatrix To4DTransformationMatrix(EVector3D translation)
        {
            var transformationMat = To4DTransformationMatrix();

            transformationMat[0, 3] = translation.x;
            transformationMat[1, 3] = translation.y;
            transformationMat[2, 3] = translation.z;

            return transformationMat;
        }


        /// <summary>
        /// Rodrigues rotation with the angle in radians; the axis is used as given and is expected
        /// to have unit length. A zero axis gives the identity. For example, axis z with angle π/2
        /// gives m[1,0] = 1 and m[0,1] = -1, which turns x into y.
        /// </summary>
        public static EMatrix3D CreateFromAxisAngle(EVector3D axis, double angle)
        {
            if (axis.isZero())
                return EYE();

            EMatrix3D m = new EMatrix3D();

            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double t = 1 - c;

            m[0, 0] = c + axis.x * axis.x * t;
            m[1, 1] = c + axis.y * axis.y * t;
            m[2, 2] = c + axis.z * axis.z * t;

            double tmp1 = axis.x * axis.y * t;
            double tmp2 = axis.z * s;
            m[1, 0] = tmp1 + tmp2;
            m[0, 1] = tmp1 - tmp2;
            tmp1 = axis.x * axis.z * t;
            tmp2 = axis.y * s;
            m[2, 0] = tmp1 - tmp2;
            m[0, 2] = tmp1 + tmp2;
            tmp1 = axis.y * axis.z * t;
            tmp2 = axis.x * s;
            m[2, 1] = tmp1 + tmp2;
            m[1, 2] = tmp1 - tmp2;

            return m;
        }





        /// <summary>
        /// Rotates about pivot rather than the origin by shifting to the pivot, rotating and
        /// shifting back. A vector equal to pivot is returned unchanged.
        /// </summary>
        public EVector3D RotateVector(EVector3D vec, EVector3D pivot)
        {
            var vecWithinPlane = vec - pivot;
            var actual = multiply(vecWithinPlane) + pivot;

            return actual;

        }
        public EVector3D RotateVector(EVector3D vec)
        {
            return multiply(vec);
        }

        /// <summary>
        /// The normal is rotated without the pivot, since a direction is not affected by the shift.
        /// The plane point is rotated about the pivot, which defaults to the origin. The rotated
        /// normal is passed through normalize(1) before the plane is built.
        /// </summary>
        public EPlane RotatePlane(EPlane plane, EVector3D pivot = null)
        {
            if (pivot == null)
                pivot = new EVector3D();
            var nNew = RotateVector(plane.m_N);
            var pNew = RotateVector(plane.m_P, pivot);

            nNew.normalize(1);

            return new EPlane(pNew, nNew);
        }

       


        /// <summary>
        /// Inputs are in degrees, and each angle contributes the cosine and sine of its half.
        /// Element 0 holds the pure cosine product, so zero angles give [1, 0, 0, 0]. The result is
        /// single-precision and normalized.
        /// </summary>
        public static float[] EulerAnglesToQuaternion(double pitch, double roll, double yaw)
        {
            float[] q = new float[4];
            pitch *= Math.PI / 180.0;
            roll *= Math.PI / 180.0;
            yaw *= Math.PI / 180.0;



            double t0 = Math.Cos(yaw * 0.5f);
            double t1 = Math.Sin(yaw * 0.5f);
            double t2 = Math.Cos(roll * 0.5f);
            double t3 = Math.Sin(roll * 0.5f);
            double t4 = Math.Cos(pitch * 0.5f);
            double t5 = Math.Sin(pitch * 0.5f);

            q[0] = (float)(t0 * t2 * t4 - t1 * t3 * t5);
            q[1] = (float)(t0 * t2 * t5 + t1 * t3 * t4);
            q[2] = (float)(t0 * t3 * t4 - t1 * t2 * t5);
            q[3] = (float)(t1 * t2 * t4 + t0 * t3 * t5);

            return QuatNormalize(q);
        }


        /// <summary>
        /// Divides every component by the Euclidean length. An all-zero input gives an infinite
        /// inverse length, and every component becomes NaN.
        /// </summary>
        public static float[] QuatNormalize(float[] quat)
        {
            float[] result=new float[4];
            double magnitude = (quat[1] * quat[1]) + (quat[2] * quat[2]) + (quat[3] * quat[3]) + (quat[0] * quat[0]);
            double invMag = 1.0 / (double)Math.Sqrt(magnitude);
            result[0] = (float)(quat[0] * invMag);
            result[1] = (float)(quat[1] * invMag);
            result[2] = (float)(quat[2] * invMag);
            result[3] = (float)(quat[3] * invMag);

            return result;
        }

        /// <summary>
        /// Returns null unless the point has 3 values and the matrix 16. The point gets a fourth
        /// coordinate of 1 before the 4×4 × 4×1 product, and the product's data is returned without
        /// dividing by that fourth component.
        /// </summary>
        public static double[] Apply4x4TransformationToA3DPoint(double[] point, double[] transMatrix)
        {
            if (point.Length != 3 || transMatrix.Length != 16)
                return null;

            var transfMatrixEms = new EMatrix(4, 4, transMatrix);
            var pointEms = new EMatrix(4, 1, new[] { point[0], point[1], point[2], 1 });

            var transPointMat = transfMatrixEms * pointEms;

            var transPoint = transPointMat.GetData();

            return transPoint;
        }
    }
}
