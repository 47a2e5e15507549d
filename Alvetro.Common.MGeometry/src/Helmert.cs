/*
 * Fits a rotation, translation and scale that map the reference points given as mountingPos onto
 * the measured points given as pos. addPoint writes each pair into the next column of Pr and Pm.
 * calc then runs up to 250 passes of linearised least squares and publishes the angles in degrees,
 * the translation, the scale as parts per million, and a per-point residual list. A finished calc
 * resets both point matrices, but an early false return leaves the points in place.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    public class Helmert
    {
        private int matrixDim = 0;
        EMatrix Pr = new EMatrix(3, 3);
        EMatrix Pm = new EMatrix(3, 3);

        EVector3D _Translation = new EVector3D();
        EVector3D _Rotation = new EVector3D();
        private List<double> _Error = null;
        private double _scaleFactor = 0;

        public EVector3D GetTranslation
        {
            get { return _Translation; }
            set { _Translation = value; }
        }

        public EVector3D GetRotation
        {
            get { return _Rotation; }
            set { _Rotation = value; }
        }

        public double GetScaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }

        public List<double> GetError
        {
            get { return _Error; }
            set { _Error = value; }
        }

        public void addPoint(EVector3D pos, EVector3D mountingPos)
        {
            Pr[0, matrixDim] = mountingPos.x;
            Pr[1, matrixDim] = mountingPos.y;
            Pr[2, matrixDim] = mountingPos.z;

            Pm[0, matrixDim] = pos.x;
            Pm[1, matrixDim] = pos.y;
            Pm[2, matrixDim] = pos.z;

            matrixDim++;
        }

        public bool calc()
        {
            int i = 0;
            EMatrix qx = new EMatrix();
            // This return happens before the reset at the end, so the points already added are
            // kept.
            if (Pr.X < 3) return false;


            EMatrix dt = new EMatrix(0, 0);
            EMatrix dxyz = new EMatrix(3, 1);
            EMatrix dsrpy = new EMatrix(3, 1);
            EMatrix dAng = new EMatrix(3, 1);
            EMatrix wxyz = new EMatrix(0, 0);
            EMatrix Qi = new EMatrix(0, 0);
            EMatrix Prot = new EMatrix(0, 0);
            EMatrix Pmn = new EMatrix(0, 0);

            dxyz = new EMatrix(3, 1);
            dsrpy = new EMatrix(3, 1);

            int itr = 0;
            bool converged = false;
            while (itr < 250)
            {
                Qi = new EMatrix(3, 3);
                Qi[1, 0] = Math.Sin(dAng[2, 0]);
                Qi[0, 1] = -Qi[1, 0];
                Qi[0, 0] = Qi[1, 1] = Math.Cos(dAng[2, 0]);
                Qi[2, 2] = 1;

                // Rotation is built as the heading about z, times the exponential of the skew
                // matrix of dsrpy, times that of dxyz. The reference points are then rotated by
                // it.
                Qi = Qi * dsrpy.skew().ExpMatrix(10) * dxyz.skew().ExpMatrix(10);
                Prot = Qi * Pr;

                // The first three passes use a nine-column design, with a separate scale per axis
                // in columns 6 to 8. Later passes use seven columns, with a single common scale in
                // column 6.
                if (itr <= 2)
                {
                    dt = new EMatrix(Pm.X * 3, 9);
                }
                else
                {
                    dt = new EMatrix(Pm.X * 3, 7);
                }
                wxyz = new EMatrix(Pm.X * 3, 1);

                for (int j = 0; j < Pm.X; j++)
                {
                    // Each point gives three rows. Columns 0 to 2 produce the cross product of a
                    // small rotation vector with the rotated point, columns 3 to 5 the
                    // translation, and the remaining columns the scale times the point. The
                    // observations wxyz are the measured coordinates themselves, so translation
                    // and scale come out as absolute values.
                    dt[j * 3, 1] = Prot[2, j];
                    dt[j * 3, 2] = -Prot[1, j];

                    dt[j * 3 + 1, 0] = -Prot[2, j];
                    dt[j * 3 + 1, 2] = Prot[0, j];

                    dt[j * 3 + 2, 0] = Prot[1, j];
                    dt[j * 3 + 2, 1] = -Prot[0, j];


                    dt[j * 3, 3] = 1;
                    dt[j * 3 + 1, 4] = 1;
                    dt[j * 3 + 2, 5] = 1;
                    if (itr > 2)
                    {
                        dt[j * 3, 6] = Prot[0, j];
                        dt[j * 3 + 1, 6] = Prot[1, j];
                        dt[j * 3 + 2, 6] = Prot[2, j];
                    }
                    else
                    {
                        dt[j * 3, 6] = Prot[0, j];
                        dt[j * 3 + 1, 7] = Prot[1, j];
                        dt[j * 3 + 2, 8] = Prot[2, j];
                    }

                    wxyz[j * 3, 0] = Pm[0, j];
                    wxyz[j * 3 + 1, 0] = Pm[1, j];
                    wxyz[j * 3 + 2, 0] = Pm[2, j];
                }


                // Normal equations: qx = (dtᵀ dt)⁻¹ dtᵀ w. If the inverse throws or is null, calc
                // returns false.
                Pmn = dt.t() * dt;
                try
                {
                    Pmn = Pmn.i();
                }
                catch(Exception)
                {
                    return false;
                }

                if (Pmn == null) return false;
                Pmn = Pmn * dt.t();

                qx = Pmn * wxyz;

                // The first pass only seeds the heading. It treats qx[2] as a sine and rebuilds
                // the cosine from S, and the sign of qx[7] picks the half-plane. The seed is
                // skipped when S is negative.
                if (itr == 0)
                {
                    double S = 1 - qx[2, 0] * qx[2, 0]
                                 - qx[1, 0] * qx[1, 0];

                    if (S >= 0)
                    {
                        dAng[2, 0] = dAng[2, 0] + Math.Atan2(qx[2, 0], Math.Sign(qx[7, 0]) * Math.Sqrt(S));
                    }
                }
                else
                {
                    // The x and y corrections are turned through the current heading into the dxyz
                    // and dsrpy angles. Every correction is applied at half size.
                    dxyz[0, 0] = dxyz[0, 0] + Math.Cos(dAng[2, 0]) * qx[0, 0]*0.5 + Math.Sin(dAng[2, 0]) * qx[1, 0]*0.5;
                    dsrpy[1, 0] = dsrpy[1, 0] + Math.Cos(dAng[2, 0]) * qx[1, 0]*0.5 - Math.Sin(dAng[2, 0]) * qx[0, 0]*0.5;
                    dAng[2, 0] = dAng[2, 0] + qx[2, 0]*0.5;



                    // The threshold is 0.0002 degrees in radians, about 3.49e-6, and all three
                    // rotation corrections must fall below it. Running out of passes returns false
                    // but still fills the outputs.
                    if (Math.Abs(qx[0, 0]) < .00002 * Math.PI * 10 / 180 &&
                            Math.Abs(qx[1, 0]) < .00002 * Math.PI * 10 / 180 &&
                            Math.Abs(qx[2, 0]) < .00002 * Math.PI * 10 / 180)
                    {
                        converged = true;

                        break;
                    }
                }

                itr++;
            }

            // The heading is negated and shifted by 720 before the modulo, giving 0 to 360 for
            // angles above -720 degrees. Example: 0.5 rad gives -28.65 + 720 = 691.35, which
            // becomes 331.35.
            _Rotation.z = (-dAng[2, 0] * 180 / Math.PI + 720) % 360.0;

            {
                double ang = dsrpy[1, 0] * 180 / Math.PI % 360.0f;

                // Folds the result into -180 to 180, so 200 becomes -160.
                ang = ang < -180 ? ang + 360 : (ang > 180 ? ang - 360 : ang);
                _Rotation.y = ang;
            }
            {
                double ang = dxyz[0, 0] * 180 / Math.PI % 360.0f;

                ang = ang < -180 ? ang + 360 : (ang > 180 ? ang - 360 : ang);
                _Rotation.x = ang;
            }

            _Translation.x = qx[3, 0];
            _Translation.y = qx[4, 0];
            _Translation.z = qx[5, 0];
            // The scale is reported in parts per million, so 1.000003 gives 3.
            _scaleFactor = (qx[6, 0]-1) * 1000000;

            // calcular erro de alinhamento
            _Error = new List<double>();

            for (i = 0; i < Pr.X; i++)
            {
                // The residual uses the rotated reference points from the last pass plus the
                // translation, compared with the measured point.
                double x = Prot[0, i] + qx[3, 0] - Pm[0, i];
                double y = Prot[1, i] + qx[4, 0] - Pm[1, i];
                double z = Prot[2, i] + qx[5, 0] - Pm[2, i];


                _Error.Add(Math.Sqrt(x * x + y * y + z * z));
            }

            // The point matrices are reset to their initial empty 3 x 3 state after the fit, so
            // the instance takes new points from the first column again.
            Pr = new EMatrix(3, 3);
            Pm = new EMatrix(3, 3);
            matrixDim = 0;

            return converged;
        }
    }
}
