/*
 * Rigid-motion group on 4x4 homogeneous transforms. TF holds R and p, Twist holds rot then pos in
 * a 6x1 vector, and Wrench holds m then F. exp and logm convert between twists and transforms
 * through the 4x4 skew form, and invH inverts a transform in closed form. interpolateTwist and
 * interpolatePosRot use these to blend two transforms. ADjoint builds a 6x6 small or large adjoint
 * depending on the input shape, and FADjoint and invLeftExpJacobian build on it, with SO3
 * supplying the rotation pieces.
 */
using System;

namespace Alvetro.Common.MGeometry
{
    public class SE3
    {
        /// <summary>
        /// 6x1 tangent vector: rows 0-2 are rot and rows 3-5 are pos.
        /// </summary>
        public class Twist : EMatrix
        {
            public Twist(EMatrix t) : base(t)
            {
            }

            public Twist() : base(6, 1)
            {
            }

            public EMatrix rot
            {
                get
                {
                    return this.block(3, 1)[0, 0];
                }
                set
                {
                    this.block(3, 1)[0, 0] = value;
                }
            }
            public EMatrix pos
            {
                get
                {
                    return this.block(3, 1)[3, 0];
                }
                set
                {
                    this.block(3, 1)[3, 0] = value;
                }
            }
        }

        /// <summary>
        /// 6x1 vector with m in rows 0-2 and F in rows 3-5.
        /// </summary>
        public class Wrench : EMatrix
        {
            public Wrench(EMatrix w) : base(w)
            { }

            public Wrench() : base(6, 1)
            {
            }
            public EMatrix m
            {
                get
                {
                    return this.block(3, 1)[0, 0];
                }
                set
                {
                    this.block(3, 1)[0, 0] = value;
                }
            }
            public EMatrix F
            {
                get
                {
                    return this.block(3, 1)[3, 0];
                }
                set
                {
                    this.block(3, 1)[3, 0] = value;
                }
            }
            /// <summary>
            /// Adds the two as plain EMatrix and wraps the sum again, so the result keeps the
            /// Wrench type and its m and F accessors.
            /// </summary>
            public static Wrench operator +(Wrench matA, Wrench matB)
            {

                EMatrix res = new EMatrix(matA) + new EMatrix(matB);
                return new Wrench(res);
            }
        }

        /// <summary>
        /// 4x4 matrix [[R, p],[0, 1]]; the default constructor starts from the identity.
        /// </summary>
        public class TF : EMatrix
        {
            public TF(EMatrix input) : base(input) { }

            public TF() : base(4, 4, EMatrix.Eye(4).GetData())
            {
            }

            public EMatrix rot
            {
                get
                {
                    return this.block(3, 3)[0, 0];
                }
                set
                {
                    this.block(3, 3)[0, 0] = value;
                }
            }
            public EMatrix pos
            {
                get
                {
                    return this.block(3, 1)[0, 3];
                }
                set
                {
                    this.block(3, 1)[0, 3] = value;
                }
            }

            public static TF H_waypoint_world(double roll_deg, double pitch_deg, double gyro_deg, double easting_m, double northing_m, double depth_m)
            {
                Twist w = new Twist
                {
                    0.0,
                    0.0,
                    0.0,
                    easting_m,
                    northing_m,
                    depth_m
                };
                TF H  = exp(w);
                EMatrix3D rot = EMatrix3D.rotationMatrix(roll_deg / 180.0 * Math.PI, pitch_deg / 180.0 * Math.PI, gyro_deg / 180.0 * Math.PI);
                H.block(3, 3)[0, 0] = new EMatrix(3, 3, rot.data);

                return invH(H);

            }


        }

        public static EMatrix exp(EMatrix x)
        {
            return exp(new Twist(x));
        }

        public static TF exp(Twist x)
        {
            TF E = new TF();
            EMatrix phi = x.rot;

            double th2 = (phi.t() * phi)[0, 0];
            double th = Math.Sqrt(th2);
            double th3 = th2 * th;

            EMatrix Sphi = skew(x);
            EMatrix Sphi2 = Sphi * Sphi;
            EMatrix Sphi3 = Sphi2 * Sphi;

            bool smalltheta = th2 < 1e-3;
            double A = th2 < 1e-3 ? 0.5 - th2 / 24.0 : ((1.0 - Math.Cos(th))) / th2;
            double B = smalltheta ? 1.0 / 6.0 - th2 / 120.0 : (th - Math.Sin(th)) / (th3);

            return new TF(E + Sphi + A * Sphi2 + B * Sphi3);
        }

        /// <summary>
        /// Second-order series I - 0.5*ad + ad^2/12 in the small adjoint. Only 6x1 input is
        /// accepted, and any other shape throws.
        /// </summary>
        public static EMatrix invLeftExpJacobian(EMatrix fT_i_i_j)
        {

            if (fT_i_i_j.Y == 6 && fT_i_i_j.X == 1)
            {
                return EMatrix.Eye(6) - 0.5 * ADjoint(fT_i_i_j) + 1.0 / 12.0 * ADjoint(fT_i_i_j) * ADjoint(fT_i_i_j);
            }
            else throw new System.IO.InvalidDataException("Wrong input dimensions");

        }

        /// <summary>
        /// E·(k1 x k2) is the determinant of the top-left 3x3 block built from columns 0-2. The
        /// result is true only when that determinant is strictly positive, so a reflection or a
        /// degenerate block gives false.
        /// </summary>
        public static bool IsRightHanded(EMatrix H)
        {
            EMatrix k1 = H.block(3, 1)[0, 0];
            EMatrix k2 = H.block(3, 1)[0, 1];
            EMatrix E = H.block(3, 1)[0, 2];
            EMatrix tmp = (E.t() * SO3.skew(k1) * k2);
            return tmp[0, 0] > 0;
        }

        public static EMatrix asym(EMatrix x)
        {
            return ((x - x.t()) * 0.5);
        }

        public static EMatrix skew(EMatrix x)
        {
            return skew(new Twist(x));
        }

        /// <summary>
        /// 4x4 Lie-algebra matrix: skew(rot) in the top-left block, pos in column 3 and a zero
        /// bottom row. iskew reverses it.
        /// </summary>
        public static EMatrix skew(Twist x)
        {
            return new EMatrix(4, 4, new double[]{   0, -x[2,0],  x[1,0], x[3,0],
                                                     x[2,0],         0, -x[0,0], x[4,0],
                                                     -x[1,0],  x[0,0],        0, x[5,0],
                                                     0,             0,        0, 0});
        }
        public static EMatrix iskew(EMatrix x)
        {
            return iskew(new TF(x));
        }
        /// <summary>
        /// Averages each antisymmetric pair to get rot, so a matrix made by skew is recovered
        /// exactly; pos is read from column 3.
        /// </summary>
        public static EMatrix iskew(TF x)
        {
            return new EMatrix(6, 1, new double[]{0.5 * (x[2, 1] - x[1, 2]),
                                                  0.5 * (x[0, 2] - x[2, 0]),
                                                  0.5 * (x[1, 0] - x[0, 1]),
                                                  x[0, 3],
                                                  x[1, 3],
                                                  x[2, 3]});
        }

        public static TF invH(EMatrix H)
        {
            return invH(new TF(H));
        }
        /// <summary>
        /// Writes R^T and -R^T p into an identity TF, so the bottom row stays [0 0 0 1].
        /// </summary>
        public static TF invH(TF H)
        {
            return new TF
            {
                rot = H.block(3, 3)[0, 0].t(),
                pos = -H.block(3, 3)[0, 0].t() * H.block(3, 1)[0, 3]
            };
        }

        /// <summary>
        /// Blends rotation and translation separately. First, each input's 4x4 block has its
        /// translation zeroed, so only rotation is interpolated. Then each inverse has its rotation
        /// set to I, so only the translations -R^T p are interpolated, and invH turns the blended
        /// translation back. The rotation-only result is multiplied by the translation-only result.
        /// </summary>
        public static EMatrix interpolatePosRot(EMatrix H_to_0, EMatrix H_from_0, double fraction)
        {
            EMatrix _H_to_0 = H_to_0.block(4, 4)[0, 0];
            EMatrix _H_from_0 = H_from_0.block(4, 4)[0, 0];
            _H_to_0.block(3, 1)[0, 3] = new EMatrix(3, 1);
            _H_from_0.block(3, 1)[0, 3] = new EMatrix(3, 1);
            EMatrix H_pos = interpolateTwist(_H_to_0, _H_from_0, fraction);

            EMatrix r_to_0 = invH(H_to_0);
            EMatrix r_from_0 = invH(H_from_0);
            r_to_0.block(3, 3)[0, 0] = EMatrix.Eye(3);
            r_from_0.block(3, 3)[0, 0] = EMatrix.Eye(3);
            EMatrix R_rot = invH(interpolateTwist(r_to_0, r_from_0, fraction));

            return H_pos * R_rot;

        }
        /// <summary>
        /// The relative transform H_to_0 * H_from_0^-1 is turned into a twist, scaled by fraction,
        /// mapped back and applied to H_from_0. fraction = 0 gives exp(0) * H_from_0 = H_from_0,
        /// and fraction = 1 gives H_to_0 whenever logm inverts exp.
        /// </summary>
        public static EMatrix interpolateTwist(EMatrix H_to_0, EMatrix H_from_0, double fraction)
        {
            return exp(logm(H_to_0 * invH(H_from_0)) * fraction) * H_from_0;
        }

        public static Twist logm(EMatrix x)
        {
            return logm(new TF(x));
        }
        public static Twist logm(TF H)
        {
            SO3.Twist so3 = SO3.logm(H.rot);
            double th = so3.l2norm();

            // Compute Taylor coefs
            double th2 = th * th;
            double A = th2 < 0.001 ? 1.0 / 12.0 + th2 / 720.0 : 1.0 / (th2) - Math.Sin(th) / (2 * th * (1 - Math.Cos(th)));


            EMatrix J = EMatrix.Eye(3) - 0.5 * SO3.skew(so3) + A * SO3.skew(so3) * SO3.skew(so3);

            Twist TW = new Twist();
            TW.rot = so3;
            TW.pos = J * H.pos;

            return TW;
        }

        /// <summary>
        /// Transpose of the adjoint of the inverse transform. S goes through invH(EMatrix), so it
        /// is read as a 4x4 TF.
        /// </summary>
        public static EMatrix FADjoint(EMatrix S)
        {
            return ADjoint(invH(S)).t();
        }
        /// <summary>
        /// 6x6 small adjoint: skew(phi) on both diagonal blocks, skew(pos) in the lower-left block
        /// and zeros elsewhere.
        /// </summary>
        public static EMatrix ADjoint(Twist x)
        {
            EMatrix phi = x.block(3, 1)[0, 0];
            EMatrix pos = x.block(3, 1)[3, 0];
            EMatrix AD = new EMatrix(6, 6);
            AD.fill(0);

            AD.block(3, 3)[0, 0] = SO3.skew(phi);
            AD.block(3, 3)[3, 0] = SO3.skew(pos);
            AD.block(3, 3)[3, 3] = SO3.skew(phi);

            return AD;
        }
        /// <summary>
        /// Reads the wrench layout as a twist, with m in the rot slot and F in the pos slot.
        /// </summary>
        public static EMatrix ADjoint(Wrench x)
        {
            return ADjoint(new Twist(x));
        }
        /// <summary>
        /// Divides the rotation block by the cube root of its determinant, bringing a uniformly
        /// scaled R back to determinant 1: 2R has det 8, cube root 2. A negative determinant gives
        /// NaN from Math.Pow. The top-right block keeps the identity's zeros.
        /// </summary>
        public static EMatrix ADjoint(TF x)
        {
            EMatrix rot = x.block(3, 3)[0, 0];
            double scale3 = Math.Pow(rot.det(), 1.0 / 3.0);

            rot /= scale3;

            EMatrix pos = x.block(3, 1)[0, 3];

            EMatrix AD = EMatrix.Eye(6);

            AD.block(3, 3)[0, 0] = rot;
            AD.block(3, 3)[3, 0] = SO3.skew(pos) * rot;
            AD.block(3, 3)[3, 3] = rot;

            return AD;
        }

        /// <summary>
        /// Dispatches on shape: 4x4 is treated as a transform and 6x1 as a twist. Any other shape
        /// throws.
        /// </summary>
        public static EMatrix ADjoint(EMatrix S)
        {
            if (S.Y == 4 && S.X == 4) return ADjoint(new TF(S));
            if (S.Y == 6 && S.X == 1) return ADjoint(new Twist(S));

            throw new System.IO.InvalidDataException();
        }

        /// <summary>
        /// Only 4x4 input is accepted, and the result has its bottom-right entry set to 1.
        /// </summary>
        public static EMatrix toSE3(EMatrix S)
        {
            if (S.Y != 4 || S.X != 4)
                throw new System.IO.InvalidDataException("Wrong input dimensions");

            EMatrix S_new = S;
            double scale3 = 1.0;
            EMatrix res = S_new / scale3;
            res[3, 3] = 1;
            return res;
        }
    }
}
