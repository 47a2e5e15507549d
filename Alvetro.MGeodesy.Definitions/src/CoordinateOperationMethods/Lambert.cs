/*
 * Projects between longitude/latitude and easting/northing with a Lambert conformal conic
 * projection on an ellipsoid, in a one-parallel form and a two-parallel form. Every constructor
 * passes its values to Init, which works out eccentricity and the cone constants n, F and rho0
 * once. projectForward, projectBackward, MeridianConvergence and PointScaleFactor then only read
 * those fields. Longitude and latitude are in degrees in x and y, grid coordinates are in x and y,
 * and z passes through both ways.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    public class Lambert : CoordinateOperationMethod
    {
        public double InvFlat { get; private set; }
        public double SemiMajor { get; private set; }
        private double _ecc_2;
        private double _ecc;
        private double _esp;

        public double FirstParallel_rad { get; private set; }
        public double SecondParallel_rad { get; private set; }

        public double OrgPhi { get; private set; }
        public double OrgLambda { get; private set; }
        public double CentralMeridian { get; private set; }
        public double OriginLatitude { get; private set; }
        public double FalseEasting { get; private set; }
        public double FalseNorthing { get; private set; }
        public double OrgScale { get; private set; }
        /// <summary>
        /// Cone constants filled by Init: the m and t values at the defining latitudes, the cone
        /// constant n, F = m1/(n·t1^n), rho0 = a·F·t(origin)^n·OrgScale as the radius of the origin
        /// parallel, and nsign, the sign of n.
        /// </summary>
        private double m1_conical, m2_conical, t1_conical, t2_conical, _n_conical, _f_conical, rho0_conical, nsign_conical;
        

        public LambertTypes LambertType { get; private set; }

        const double HalfPi = Math.PI * 0.5;
        /// <summary>
        /// CloseToNinety lies 1e-6 rad below π/2 and bounds where the t formula and the inverse
        /// latitude apply. CloseToZeroConical decides when two parallels or a radius count as equal
        /// or zero. MinPhi is both the smallest t accepted and the stopping step of the latitude
        /// iteration.
        /// </summary>
        const double CloseToZero = 1.0e-28;
        const double CloseToZeroConical = 1e-10;
        const double CloseToNinety = 1.5707953267948966;
        const double MinPhi = 0.00000000000001;
        const double MaxIterations = 100.0;


        /// <summary>
        /// A list of exactly five parameters is read as the one-parallel form, and a list of any
        /// other length as the two-parallel form. Angular valueSI values are multiplied by RAD2DEG,
        /// so Init gets degrees. If a code repeats, its last value wins.
        /// </summary>
        public Lambert(List<opParam> pars, Ellipsoid ellipse)
        {
            double? OrgLat = null,
                CentralMeridian = null,
                FalseEasting = null,
                FalseNorthing = null,
                ScaleFac = null,
                firstParalell = null,
                secondParalell = null;
            if (pars.Count == 5)
            {
                // Codes outside these five are skipped silently here, unlike in the two-parallel
                // branch.
                foreach (var p in pars)
                {
                    if (p.code == 8801) OrgLat = p.valueSI * Geometry.RAD2DEG;
                    if (p.code == 8802) CentralMeridian = p.valueSI * Geometry.RAD2DEG;
                    if (p.code == 8805) ScaleFac = p.valueSI;
                    if (p.code == 8806) FalseEasting = p.valueSI;
                    if (p.code == 8807) FalseNorthing = p.valueSI;

                }
                // Any missing value throws ArgumentNullException naming pars, and Init is not
                // reached.
                if (OrgLat == null || CentralMeridian == null || ScaleFac == null || FalseEasting == null || FalseNorthing == null)
                    throw new ArgumentNullException("pars", "Not all parameters for Lambert transform is given");


                Init(ellipse.semiMajor, ellipse.invFlat, (double)CentralMeridian, (double)OrgLat, (double)ScaleFac, (double)FalseEasting, (double)FalseNorthing);
            }
            else
            {
                foreach (var p in pars)
                {
                    switch (p.code)
                    {
                        case 8821:
                            OrgLat = p.valueSI * Geometry.RAD2DEG;
                            break;
                        case 8822:
                            CentralMeridian = p.valueSI * Geometry.RAD2DEG;
                            break;
                        case 8823:
                            firstParalell = p.valueSI * Geometry.RAD2DEG;
                            break;
                        case 8824:
                            secondParalell = p.valueSI * Geometry.RAD2DEG;
                            break;
                        case 8826:
                            FalseEasting = p.valueSI;
                            break;
                        case 8827:
                            FalseNorthing = p.valueSI;
                            break;
                        // An unexpected code stops an attached debugger; when no debugger is
                        // attached, the code is ignored.
                        default:
                            if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                            break;
                    }
                }
                if (OrgLat == null || CentralMeridian == null || FalseEasting == null || FalseNorthing == null || firstParalell == null || secondParalell == null)
                    throw new ArgumentNullException("pars", "Not all parameters for Lambert transform is given");


                // The two-parallel form has no scale parameter, so 1.0 is passed as OrgScale.
                Init(ellipse.semiMajor, ellipse.invFlat, (double)CentralMeridian, (double)OrgLat, 1.0, (double)FalseEasting, (double)FalseNorthing, firstParalell, secondParalell);
            }
        }

        /// <summary>
        /// Semi-major axis and inverse flattening come from the reference system's datum ellipsoid;
        /// the angles are in degrees.
        /// </summary>
        public Lambert(ReferenceSystem refSystem, double Central_Meridian, double Origin_Latitude, double ScaleFactor, double False_Easting, double False_Northing, double StandardParallelOne, double StandardParallelTwo)
        {
            Init(refSystem.datum.ellipsoid.semiMajor, refSystem.datum.ellipsoid.invFlat, Central_Meridian, Origin_Latitude, ScaleFactor, False_Easting, False_Northing, StandardParallelOne, StandardParallelTwo);
        }

        public Lambert(ReferenceSystem refSystem, double Central_Meridian, double Origin_Latitude, double ScaleFactor, double False_Easting, double False_Northing)
        {
            Init(refSystem.datum.ellipsoid.semiMajor, refSystem.datum.ellipsoid.invFlat, Central_Meridian, Origin_Latitude, ScaleFactor, False_Easting, False_Northing);
        }

        /// <summary>
        /// This constructor takes inverse flattening before semi-major axis, the reverse of Init's
        /// order.
        /// </summary>
        public Lambert(double invFlat, double semiMajor, double Central_Meridian, double Origin_Latitude, double ScaleFactor, double False_Easting, double False_Northing)
        {
            Init(semiMajor, invFlat, Central_Meridian, Origin_Latitude, ScaleFactor, False_Easting, False_Northing);
        }


        public Lambert(double invFlat, double semiMajor, double Central_Meridian, double Origin_Latitude, double ScaleFactor, double False_Easting, double False_Northing, double StandardParallelOne, double StandardParallelTwo)
        {
            Init(semiMajor, invFlat, Central_Meridian, Origin_Latitude, ScaleFactor, False_Easting, False_Northing, StandardParallelOne, StandardParallelTwo);
        }

        /// <summary>
        /// The type depends only on whether the second parallel is null. The one-parallel constants
        /// are computed first, with n = sin(origin latitude). When both parallels are given and
        /// differ by more than 1e-10 rad, they are replaced using n = ln(m1/m2)/ln(t1/t2).
        /// Parallels that coincide keep the origin-latitude constants, while LambertType still
        /// reads TwoParallel.
        /// </summary>
        private void Init(double semiMajor, double invFlat, double originLongitude_deg, double originLatitude_deg, double ScaleFactor, double False_Easting, double False_Northing, double? standardParallelOne_deg = null, double? standardParallelTwo_deg = null)
        {
            LambertType = standardParallelTwo_deg == null ? LambertTypes.OneParallel : LambertTypes.TwoParallel;
            this.OrgScale = ScaleFactor;
            this.SemiMajor = semiMajor;
            this.InvFlat = invFlat;
            this.FalseEasting = False_Easting;
            this.FalseNorthing = False_Northing;

            double f = 1.0 / this.InvFlat;
            // e² = 2f − f². For example, invFlat 298.257223563 gives f ≈ 0.0033528 and e² ≈
            // 0.0066944.
            this._ecc_2 = (2.0 * f) - (f * f);
            this._ecc = Math.Sqrt(this._ecc_2);
            this._esp = this._ecc_2 / (1.0 - this._ecc_2);

            this.OrgLambda = originLongitude_deg * Geometry.DEG2RAD;
            this.OrgPhi = originLatitude_deg * Geometry.DEG2RAD;
            this.CentralMeridian = originLongitude_deg;
            this.OriginLatitude = originLatitude_deg;

            //Calculate Conicals
            this._n_conical = Math.Sin(this.OrgPhi);
            this.m1_conical = Constant_M(this.OrgPhi);
            this.t1_conical = Constant_T(this.OrgPhi);
            this._f_conical = m1_conical / (_n_conical * Math.Pow(t1_conical, _n_conical));
            // In the one-parallel form the scale factor is built into rho0; the two-parallel
            // branch below builds it in as well.
            this.rho0_conical = this.SemiMajor * _f_conical * Math.Pow(Constant_T(OrgPhi), _n_conical) * this.OrgScale;


            if (standardParallelOne_deg != null && standardParallelTwo_deg != null)
            {
                FirstParallel_rad = (double)standardParallelOne_deg * Geometry.DEG2RAD;
                SecondParallel_rad = (double)standardParallelTwo_deg * Geometry.DEG2RAD;
                // Equal parallels would make both logarithms in n zero, and this guard keeps that
                // 0/0 out.
                if (Math.Abs(FirstParallel_rad - SecondParallel_rad) > CloseToZeroConical)
                {
                    this.m1_conical = Constant_M(this.FirstParallel_rad);
                    this.m2_conical = Constant_M(this.SecondParallel_rad);
                    this.t1_conical = Constant_T(this.FirstParallel_rad);
                    this.t2_conical = Constant_T(this.SecondParallel_rad);
                    _n_conical = Math.Log(m1_conical / m2_conical) / Math.Log(t1_conical / t2_conical);
                    _f_conical = m1_conical / (_n_conical * Math.Pow(t1_conical, _n_conical));
                    rho0_conical = this.SemiMajor * _f_conical * Math.Pow(Constant_T(OrgPhi), _n_conical) * this.OrgScale;
                }

            }

            // n > 0 gives +1; n = 0 or a negative n gives −1.
            if (_n_conical > 0.0)
                nsign_conical = 1.0;
            else
                nsign_conical = -1.0;
        }

        /// <summary>
        /// Returns t = tan(π/4 − φ/2) / ((1 − e·sinφ)/(1 + e·sinφ))^(e/2), with the tangent built
        /// as s/√(1−s²) from s = sin(½(π/2 − φ)). Example: φ = 0 gives s ≈ 0.7071, a tangent of 1
        /// and t = 1. Outside ±CloseToNinety, ±π/2 is returned by the sign of φ instead.
        /// </summary>
        private double Constant_T(double phi)
        {
            if (Math.Abs(phi) <= CloseToNinety)
            {
                double sinPsiZ = Math.Sin(0.5 * (HalfPi - phi));
                double cosPsiZ = sinPsiZ / Math.Sqrt(1.0 - sinPsiZ * sinPsiZ);
                double sinPhi = this._ecc * Math.Sin(phi);
                sinPhi = Math.Pow((1.0 - sinPhi) / (1.0 + sinPhi), this._ecc * 0.5);
                return cosPsiZ / sinPhi;
            }

            if (phi >= 0.0) return HalfPi;
            else return -HalfPi;
        }

        /// <summary>
        /// m = cosφ / √(1 − e² sin²φ), which is 1 at φ = 0.
        /// </summary>
        private double Constant_M(double phi)
        {
            double sinPhi = Math.Sin(phi);
            return Math.Cos(phi) / Math.Sqrt(1.0 - this._ecc_2 * sinPhi * sinPhi);
        }

        /// <summary>
        /// Inverts Constant_T. It starts from φ = π/2 − 2·atan(t) and repeats φ = π/2 −
        /// 2·atan(t·((1 − e·sinφ)/(1 + e·sinφ))^(e/2)) until the step is no larger than MinPhi or
        /// 101 passes have run. The result is limited to ±CloseToNinety. A t smaller than MinPhi in
        /// magnitude returns ±π/2 by its sign without iterating.
        /// </summary>
        private double Phi2_angle(double t)
        {
            int iterations = 0;

            if (Math.Abs(t) >= MinPhi)
            {
                double fai = HalfPi - 2.0 * Math.Atan(t);
                double deltaFai;
                do
                {
                    iterations++;
                    double sinPhi = this._ecc * Math.Sin(fai);
                    // Guards the division by 1 + e·sinφ; if that divisor is effectively zero, the
                    // method returns 0.
                    if (Math.Abs(1.0 + sinPhi) >= CloseToZero)
                    {
                        deltaFai = HalfPi - 2.0 * Math.Atan(t * Math.Pow((1.0 - sinPhi) / (1.0 + sinPhi), this._ecc * 0.5)) - fai;
                        fai += deltaFai;
                    }
                    else
                    {
                        return 0.0;
                    }


                } while ((Math.Abs(deltaFai) > MinPhi) && (iterations <= MaxIterations));

                if (Math.Abs(fai) > CloseToNinety)
                {
                    if (fai > 0.0) return CloseToNinety;
                    else return -CloseToNinety;
                }
                else
                    return fai;
            }
            else
            {
                if (t > 0) return HalfPi;
                else return -HalfPi;
            }
        }

        /// <summary>
        /// Wraps an angle into [−π, π] by removing whole turns. Example: 4 rad gives trunc 1 and 4
        /// − 2π ≈ −2.283. −4 rad gives trunc 0, lies below −π, and becomes ≈ 2.283.
        /// </summary>
        private double Adjust2Pi(double angle)
        {
            if (angle >= -Math.PI && angle <= Math.PI) return angle;

            int trunc = (int)Math.Truncate((angle + Math.PI) / (2.0 * Math.PI));
            angle = angle - (trunc * 2 * Math.PI);
            if (angle < -Math.PI) angle = angle + (2.0 * Math.PI);
            return angle;

        }

        private double Adjust2DoubleBounds(double x, double min, double max)
        {
            if (x < min) return min;
            if (x > max) return max;
            return x;
        }

        /// <summary>
        /// Undoes projectForward. It removes the false offsets and rebuilds rho and θ about the
        /// apex at (FalseEasting, FalseNorthing + rho0). Latitude then comes from t through
        /// Phi2_angle, and longitude is θ/n plus the central meridian, wrapped to ±180°.
        /// </summary>
        public override EVector3D projectBackward(EVector3D v)
        {
            EVector3D lonLat_deg = new EVector3D();


            double rho1;
            double theta1, phi, lambda;
            double x, y, rho;
            // Here x holds the northing offset and y the easting offset, so rho1 = rho0 −
            // Δnorthing measures along the central meridian from the apex.
            x = v.y - this.FalseNorthing;
            y = v.x - this.FalseEasting;
            rho1 = this.rho0_conical - x;
            // Multiplying by nsign gives rho the sign of n, which keeps the base of the power in t
            // positive for a negative n as well.
            rho = Math.Sqrt(y * y + rho1 * rho1) * this.nsign_conical;

            // A point at the apex, where rho is near zero, maps to the origin latitude on the
            // central meridian.
            if (Math.Abs(rho) > CloseToZeroConical)
            {
                theta1 = Math.Atan2(this.nsign_conical * y, this.nsign_conical * rho1);
                if (Math.Abs(_n_conical) > 0)
                {
                    // t = (rho / (a·k0·F))^(1/n); this includes OrgScale, as rho0 does in both
                    // forms.
                    double t = Math.Pow(rho / (this.SemiMajor * this.OrgScale * this._f_conical), 1.0 / (double)this._n_conical);
                    phi = Phi2_angle(t);
                }
                else
                {
                    phi = this.OrgPhi;
                }
                lambda = theta1 / _n_conical;
            }
            else
            {
                phi = OrgPhi;
                lambda = 0.0;
            }

            lonLat_deg.x = (Adjust2Pi(lambda + OrgLambda) * 180.0) / Math.PI;
            lonLat_deg.y = (phi * 180.0) / Math.PI;
            lonLat_deg.z = v.z;
            return lonLat_deg;
        }

        /// <summary>
        /// The longitude difference is wrapped to ±π and the latitude is clamped to ±π/2. rho =
        /// a·F·t^n·OrgScale and θ = n·Δλ; easting = rho·sinθ + FE and northing = rho0 − rho·cosθ +
        /// FN. Example: the origin latitude on the central meridian gives rho = rho0 and θ = 0, so
        /// (FE, FN).
        /// </summary>
        public override EVector3D projectForward(EVector3D lonLat_deg)
        {
            EVector3D v = new EVector3D();
            double rho, rho1;
            double lambda = Adjust2Pi((lonLat_deg.x * Math.PI) / 180.0 - OrgLambda);
            double phi = Adjust2DoubleBounds((lonLat_deg.y * Math.PI) / 180.0, -Math.PI / 2.0, Math.PI / 2.0);

            // At a pole on the apex side (φ·n > 0), rho is 0 and the point is the apex. The other
            // pole cannot be mapped, and the freshly constructed vector is returned without being
            // filled.
            if (Math.Abs(Math.Abs(phi) - (Math.PI / 2.0)) > CloseToZeroConical)
            {
                rho = this.SemiMajor * _f_conical * Math.Pow(Constant_T(phi), _n_conical) * this.OrgScale;
            }
            else
            {
                if (phi * _n_conical <= 0.0)
                    return v;
                else
                    rho = 0.0;
            }
            rho1 = _n_conical * lambda;
            v.x = rho * Math.Sin(rho1) + this.FalseEasting;
            v.y = this.rho0_conical - rho * Math.Cos(rho1) + this.FalseNorthing;
            v.z = lonLat_deg.z;
            return v;
        }

        /// <summary>
        /// n·(λ − λ0) in radians, with the longitude read in degrees from point.x and not wrapped.
        /// </summary>
        public override double MeridianConvergence(EVector3D point)
        {
            return _n_conical * (point.x * Geometry.DEG2RAD - OrgLambda);
        }

        /// <summary>
        /// Reads the latitude in degrees from point.y and passes it through Geometry.limit with
        /// ±π/2 bounds; the longitude plays no part.
        /// </summary>
        public override double PointScaleFactor(EVector3D point)
        {
            double phi = point.y * Geometry.DEG2RAD;

            phi = Geometry.limit(phi, -HalfPi, HalfPi);

            double k = PointScaleConical(phi);
            return k;
        }
        
        private double PointScaleConical(double phi)
        {
            double rho;
            if (Math.Abs(Math.Abs(phi) - (Math.PI / 2.0)) > CloseToZeroConical)
            {
                rho = this.SemiMajor * _f_conical * Math.Pow(Constant_T(phi), _n_conical) * this.OrgScale;
            }
            else
            {
                // The pole opposite the apex returns 1.0 instead of a computed scale.
                if (phi * _n_conical <= 0.0)
                    return 1.0;
                else
                    rho = 0.0;
            }
            // k = rho·n / (a·m); rho includes OrgScale, so one-parallel scale factors other than 1
            // are shown here.
            double k = rho * _n_conical / (this.SemiMajor * Constant_M(phi));
            return k;
        }

        public enum LambertTypes
        {
            OneParallel,
            TwoParallel
        }
    }
}
