/*
 * Implements the extended-pose group for rotation, velocity and position. A 5x5 TF holds R, v and
 * p, and a 9x1 Twist holds rot, vel and pos in that order. exp maps a Twist to a TF through its
 * 5x5 skew form. logm reverses it by taking the SO3 logarithm and undoing the coupling with
 * SO3.jacobianInv. TF.boxPlus and TF.boxMinus combine these as perturbations applied on the right.
 * Adjoint, Q, jacobianL and jacobianInv build the 9x9 matrices used for linearization, and
 * small-angle cases switch to Taylor series below theta^2 = 1e-3.
 */
using System;

namespace Alvetro.Common.MGeometry
{
    public class SE23
    {
        /// <summary>
        /// 9x1 tangent vector: rows 0-2 are rot, rows 3-5 vel and rows 6-8 pos, each read and
        /// written as a 3x1 block.
        /// </summary>
        public class Twist : EMatrix
        {
            public Twist(EMatrix t) : base(t)
            {
            }

            public Twist() : base(9, 1)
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
            public EMatrix vel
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
            public EMatrix pos
            {
                get
                {
                    return this.block(3, 1)[6, 0];
                }
                set
                {
                    this.block(3, 1)[6, 0] = value;
                }
            }
            /// <summary>
            /// Jacobian at this twist, taken from jacobian(Twist), which evaluates jacobianL at the
            /// negated twist.
            /// </summary>
            public EMatrix boxPlusJacobian()
            {
                return jacobian(this);
            }
        }

        public class TF : EMatrix
        {
            public TF(EMatrix t) : base(t)
            {
            }

            public TF() : base(5, 5, EMatrix.Eye(5).GetData())
            {
            }

            /// <summary>
            /// Copies the rotation and translation of a 4x4 homogeneous transform into an identity
            /// TF and leaves vel at zero, so se3 turns the result back into the same R and p.
            /// </summary>
            public static TF fromSE3(EMatrix t)
            {
                TF T = new TF();
                T.rot = t.block(3, 3)[0, 0];
                T.pos = t.block(3, 1)[0, 3];
                return T;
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
            public EMatrix vel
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
            public EMatrix pos
            {
                get
                {
                    return this.block(3, 1)[0, 4];
                }
                set
                {
                    this.block(3, 1)[0, 4] = value;
                }
            }
            /// <summary>
            /// Drops vel and writes R and p into a 4x4 identity, so the last row stays [0 0 0 1].
            /// </summary>
            public EMatrix se3
            {
                get
                {
                    EMatrix res = EMatrix.Eye(4);

                    res.block(3, 3)[0, 0] = this.rot;
                    res.block(3, 1)[0, 3] = this.pos;

                    return res;

                }
            }

            public SE23.Twist boxMinus(EMatrix rhs)
            {
                return boxMinus(new TF(rhs));
            }

            /// <summary>
            /// invH(rhs) * this is the transform relative to rhs, and logm turns it into a 9x1
            /// twist. This undoes boxPlus: rhs.boxPlus(d).boxMinus(rhs) gives logm(exp(d)).
            /// </summary>
            public SE23.Twist boxMinus(TF rhs)
            {
                return logm(invH(rhs) * this);
                
            }

            public EMatrix boxMinusJacobian(EMatrix rhs)
            {
                return boxMinusJacobian(new TF(rhs));
            }

            public EMatrix boxMinusJacobian(TF rhs)
            {
                return jacobianInv(this.boxMinus(rhs));
            }

            public TF boxPlus(EMatrix rhs)
            {
                return boxPlus(new Twist(rhs));
            }

            /// <summary>
            /// Right-side perturbation: the twist is mapped through exp and multiplied on the
            /// right. A zero twist gives exp = I, so the result equals this.
            /// </summary>
            public TF boxPlus(SE23.Twist rhs)
            {
                return ((this)) * ((exp(rhs)));
            }

            /// <summary>
            /// Both operands are cast to EMatrix so the base multiplication runs; without the casts
            /// this operator would call itself. The product is wrapped again as a TF so rot, vel
            /// and pos stay available.
            /// </summary>
            public static TF operator *(TF lhs, TF rhs)
            {
                return new SE23.TF((EMatrix)lhs * (EMatrix)rhs);
            }
        }
        /// <summary>
        /// Feeds the point's entries, then 0 and 1, into a matrix two rows taller. A 3x1 point p
        /// becomes [p; 0; 1], and a TF applied to it gives R*p + p_TF, because the 0 picks up no
        /// velocity.
        /// </summary>
        public static EMatrix homogeneous(EMatrix point)
        {
            EMatrix co = new EMatrix(point.Y + 2, point.X);
            foreach (var item in point.GetData())
            {
                co.Add(item);
            }
            co.Add(0);
            co.Add(1);
            return co;
        }

        /// <summary>
        /// Inverse of homogeneous: all rows except the last two are divided by the bottom-right
        /// entry. [p; 0; 1] returns p, and [2p; 0; 2] also returns p.
        /// </summary>
        public static EMatrix hnormalized(EMatrix point)
        {
            return point.block(point.Y - 2, point.X)[0, 0] / point[point.Y - 1, point.X - 1];
        }

        public static EMatrix skew(EMatrix x)
        {
            return skew(new Twist(x));
        }

        /// <summary>
        /// 5x5 Lie-algebra matrix: skew(rot) in the top-left block, vel in column 3 and pos in
        /// column 4. The last two rows stay zero, and so do those rows in every power of it that
        /// exp forms.
        /// </summary>
        public static EMatrix skew(Twist x)
        {
            TF res = new TF((EMatrix.Zeros(5, 5)));
            res.rot = SO3.skew(x.rot);
            res.vel = x.vel;
            res.pos = x.pos;
            return res;
        }

        /// <summary>
        /// 9x9 small adjoint: skew(rot) on each diagonal block, skew(vel) and skew(pos) in the
        /// first block column. With rot = 0 only the first-column blocks remain, so its square is
        /// zero.
        /// </summary>
        public static EMatrix Adjoint(Twist x)
        {
            EMatrix R = EMatrix.Zeros(9, 9);
            EMatrix Sra = SO3.skew(x.rot);

            R.block(3, 3)[0, 0] = Sra;
            R.block(3, 3)[3, 0] = SO3.skew(x.vel);
            R.block(3, 3)[3, 3] = Sra;
            R.block(3, 3)[6, 0] = SO3.skew(x.pos);
            R.block(3, 3)[6, 6] = Sra;
            return R;
        }

        /// <summary>
        /// 9x9 adjoint of the extended pose: R on each diagonal block, with skew(v)*R and skew(p)*R
        /// in the first block column.
        /// </summary>
        public static EMatrix Adjoint(TF x)
        {
            EMatrix Ad = EMatrix.Zeros(9, 9);
            Ad.block(3, 3)[0, 0] = x.rot;
            Ad.block(3, 3)[3, 0] = SO3.skew(x.vel) * x.rot;
            Ad.block(3, 3)[3, 3] = x.rot;
            Ad.block(3, 3)[6, 0] = SO3.skew(x.pos) * x.rot;
            Ad.block(3, 3)[6, 6] = x.rot;
            return Ad;
        }

        /// <summary>
        /// Picks the overload by shape: 9x1 is treated as a twist and 5x5 as a TF. Any other shape
        /// throws InvalidDataException.
        /// </summary>
        public static EMatrix Adjoint(EMatrix S)
        {
            if (S.Y == 9 && S.X == 1) return Adjoint(new Twist(S));
            if (S.Y == 5 && S.X == 5) return Adjoint(new TF(S));

            throw new System.IO.InvalidDataException();
        }

        public static TF exp(EMatrix x)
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

            bool smalltheta = th2 < 1e-3;

            EMatrix Sphi = skew(x);
            EMatrix Sphi2 = Sphi * Sphi;
            EMatrix Sphi3 = Sphi2 * Sphi;

            double A = smalltheta ? 0.5 - th2 / 24.0 : (1.0 - Math.Cos(th)) / th2;
            double B = smalltheta ? 1.0 / 6.0 - th2 / 120.0 : (th - Math.Sin(th)) / th3;

            return new TF(E + Sphi + A * Sphi2 + B * Sphi3);
        }

        public static Twist logm(EMatrix x)
        {
            return logm(new TF(x));
        }

        public static Twist logm(TF x)
        {
            SO3.Twist R = SO3.logm(x.rot);
            EMatrix J1i = SO3.jacobianInv(R);

            Twist X = new Twist();
            X.rot = R;
            X.vel = J1i * x.vel;
            X.pos = J1i * x.pos;
            return X;
        }

        public static TF invH(EMatrix H)
        {
            return invH(new TF(H));
        }

        /// <summary>
        /// Closed-form inverse with blocks R^T, -R^T v and -R^T p. res.rot is assigned first
        /// because the next two lines read it. Input that is not 5x5 throws.
        /// </summary>
        public static TF invH(TF H)
        {
            if (H.Y == 5 && H.X == 5)
            {
                TF res = new TF();
                res.rot = H.rot.t();
                res.vel = -res.rot * H.vel;
                res.pos = -res.rot * H.pos;
                return res;
            }
            else throw new System.IO.InvalidDataException("Wrong input dimensions");
        }

        /// <summary>
        /// Constant-velocity step on a new TF, with rot and vel kept. Example: pos (0,0,0), vel
        /// (1,0,0) and dt = 2 give pos (2,0,0).
        /// </summary>
        public static TF progressTime(TF H, double dt)
        {
            TF res = new TF((EMatrix)H);
            res.pos = res.pos + res.vel * dt;
            return res;
        }

        /// <summary>
        /// Coupling block of the SE3-type Jacobian for rotation omega and translation v. Its
        /// coefficients switch to their Taylor series when theta^2 is below 1e-3.
        /// </summary>
        public static EMatrix Q(EMatrix omega, EMatrix v)
        {
            // Compute theta
            double theta2 = (omega.t() * omega)[0, 0];
            double theta = Math.Sqrt(theta2);
            double theta3 = theta2 * theta;
            double theta4 = theta3 * theta;
            double theta5 = theta4 * theta;
            bool smalltheta = theta2 < 1e-3;

            // Compute sine/cosine functions of theta-related stuff
            double ct = Math.Cos(theta);
            double st = Math.Sin(theta);

            // Each series is the Taylor limit of its closed form; for example, s tends to 1/6 and
            // c to 1/24 as theta goes to 0.
            double s = smalltheta ? 1.0 / 6.0 - theta2 / 120.0 : (theta - st) / theta3;
            double c = smalltheta ? 1.0 / 24.0 - theta2 / 720.0 : (theta2 + 2.0 * ct - 2.0) / (2 * theta4);
            double d = smalltheta ? 1.0 / 120.0 - theta2 / 2520.0 : (2.0 * theta - 3.0 * st + theta * ct) / (2 * theta5);

            // Pre-compute skew(w), skew(v) and products
            EMatrix Sw = SO3.skew(omega);
            EMatrix Sv = SO3.skew(v);
            EMatrix VWSS1 = Sw * Sv;
            EMatrix VWSS2 = Sv * Sw;
            EMatrix VWSwwS = Sw * VWSS2;
            EMatrix SwSw = Sw * Sw;
            EMatrix VSSWW = Sv * SwSw;
            EMatrix WWSV = SwSw * Sv;

            // Build Q
            return 0.5 * Sv + s * (VWSS1 + VWSS2 + VWSwwS) + c * (WWSV + VSSWW - 3.0 * VWSwwS) + d * (Sw * VSSWW + WWSV * Sw);

        }

        public static EMatrix jacobianInv(EMatrix T)
        {
            return jacobianInv(new Twist(T));
        }
        public static EMatrix jacobianInv1(Twist T)
        {
            EMatrix tmp = Adjoint(T);
            return EMatrix.Eye(9) + 0.5 * tmp;
        }
        /// <summary>
        /// Inverts the block lower-triangular matrix [[Jr,0,0],[W,Jr,0],[V,0,Jr]], where Jr is the
        /// SO3 Jacobian at -rot and J is its inverse. The first-column blocks of that inverse are
        /// -J*W*J and -J*V*J, with W and V built by Q from -rot and -vel or -pos.
        /// </summary>
        public static EMatrix jacobianInv(Twist T)
        {
            EMatrix res = EMatrix.Zeros(9, 9);

            EMatrix J = SO3.jacobianInv(-T.rot);
            EMatrix W = Q(-T.rot, -T.vel);
            EMatrix V = Q(-T.rot, -T.pos);

            res.block(3, 3)[0, 0] = J;
            res.block(3, 3)[3, 0] = -J * W * J;
            res.block(3, 3)[3, 3] = J;
            res.block(3, 3)[6, 0] = -J * V * J;
            res.block(3, 3)[6, 6] = J;
            return res;
        }
        /// <summary>
        /// Evaluates jacobianL at the negated twist. A zero twist gives I, since the adjoint is
        /// then zero.
        /// </summary>
        public static EMatrix jacobian(Twist T)
        {
            return jacobianL(-((EMatrix)T));
        }
        public static EMatrix jacobian(EMatrix T)
        {
            return jacobianL(-(T));
        }
        /// <summary>
        /// Series I + c1*ad + c2*ad^2 + c3*ad^3 + c4*ad^4 in the small adjoint. The c1..c4 ratios
        /// switch to their Taylor series when theta^2 &lt; 1e-3.
        /// </summary>
        public static EMatrix jacobianL(EMatrix T1)
        {

            Twist T = new Twist(T1);

            //Caclulate Theta
            double theta2 = (T.rot.t() * T.rot)[0, 0];
            double theta = Math.Sqrt(theta2);
            double theta3 = theta2 * theta;
            double theta4 = theta3 * theta;
            double theta5 = theta4 * theta;
            bool smalltheta = theta2 < 1e-3;
            double st = Math.Sin(theta);
            double ct = Math.Cos(theta);

            // The small-angle branches give the limits of the closed forms: c1 tends to 0.5 and c2
            // to 1/6 as theta goes to 0.
            double c1 = smalltheta ? 0.5 - theta4 / 720.0 : 0.5 * (4.0 - theta * st - 4.0 * ct) / theta2;
            double c2 = smalltheta ? 1.0 / 6.0 - theta4 / 5040.0 : 0.5 * (4.0 * theta - 5 * st + theta * ct) / theta3;
            double c3 = smalltheta ? 1.0 / 24.0 - theta2 / 360.0 : 0.5 * (2.0 - theta * st - 2.0 * ct) / theta4;
            double c4 = smalltheta ? 1.0 / 120.0 - theta2 / 2520.0 : 0.5 * (2.0 * theta - 3.0 * st + theta * ct) / theta5;

            EMatrix adj = Adjoint(T);

            EMatrix adj2 = adj * adj;
            EMatrix adj3 = adj2 * adj;
            EMatrix adj4 = adj3 * adj;





            // Example: rot = 0 gives c1 = 0.5 and adj2 = 0, so the result is I + 0.5*adj.
            return EMatrix.Eye(9) + c1 * adj + c2 * adj2 + c3 * adj3 + c4 * adj4;
        }
    }
}
