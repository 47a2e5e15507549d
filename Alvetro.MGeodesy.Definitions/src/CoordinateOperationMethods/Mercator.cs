/*
 * Projects between longitude/latitude and easting/northing with an ellipsoidal Mercator projection
 * in three variants. A uses an explicit scale factor, B derives the scale from a standard
 * parallel, and C also shifts northings so that the origin latitude lands on the false northing.
 * Constructors choose the variant and call Init, which stores a·k0, five series and offset
 * constants, and the false offsets. The projection methods only read those fields, with degrees in
 * x and y and z passed through.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    public class Mercator : CoordinateOperationMethod
    {
        public double InvFlat { get; private set; }
        public double SemiMajor { get; private set; }
        private double _aK0;
        private double _ecc_2;
        private double _ecc;

        public double OrgPhi { get; private set; }
        public double LatitudeOrigin { get; private set; }

        public double OrgLambda { get; private set; }
        public double LongitudeOrigin { get; private set; }

        public double ParallelPhi { get; private set; }
        public double Parallel { get; private set; }

        /// <summary>
        /// Constants[0..3] are the e²-series coefficients that turn conformal latitude back into
        /// geodetic latitude in projectBackward. Constants[4] is the northing shift of variant C
        /// and is 0 for the others.
        /// </summary>
        private double[] Constants = new double[5];

        public double FalseEasting { get; private set; }
        public double FalseNorthing { get; private set; }
        public double OrgScale { get; private set; }

        public MercatorTypes MercatorType { get; private set; }



        /// <summary>
        /// CloseToNinety lies 1e-6 rad below π/2 and bounds both Constant_T and PointScaleFactor.
        /// </summary>
        const double CloseToNinety = 1.5707953267948966;
        const double HalfPi = Math.PI * 0.5;

        public enum MercatorTypes
        {
            A = 9804,
            B = 9805,
            C = 1044
        }

        /// <summary>
        /// The variant starts as B and is switched by whichever of 8801 (to A) or 8821 (to C) is
        /// read last. Angles are converted with RAD2DEG, so Init gets degrees. Codes 8806 and 8826
        /// both fill the false easting, and 8807 and 8827 both fill the false northing, with the
        /// last read value winning.
        /// </summary>
        public Mercator(List<opParam> pars, Ellipsoid ellipse)
        {
            double? OrgPhi = null,
            OrgLambda = null,
            SkalFak = null,
            PPhi = null,
            PPix8807 = null,
            PPiy8827 = null;
            MercatorTypes MercatorType = MercatorTypes.B;
            foreach (var p in pars)
            {
                switch (p.code)
                {
                    case 8805: SkalFak = p.valueSI; break;
                    case 8801: OrgPhi = p.valueSI * Geometry.RAD2DEG; MercatorType = MercatorTypes.A; break;
                    case 8821: OrgPhi = p.valueSI * Geometry.RAD2DEG; MercatorType = MercatorTypes.C; break;
                    // 8823 also seeds OrgPhi when no origin latitude has been read. If 8821 comes
                    // later it overwrites it; if 8821 comes earlier, its value is kept.
                    case 8823: PPhi = p.valueSI * Geometry.RAD2DEG; OrgPhi = OrgPhi ?? PPhi; break;
                    case 8802: OrgLambda = p.valueSI * Geometry.RAD2DEG; break;
                    case 8806: PPix8807 = p.valueSI; break;
                    case 8807: PPiy8827 = p.valueSI; break;
                    case 8826: PPix8807 = p.valueSI; break;
                    case 8827: PPiy8827 = p.valueSI; break;
                    default:
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                        break;
                }
            }
            // Each variant checks only the values its Init branch reads, and a missing one throws
            // ArgumentNullException naming pars. B needs no origin latitude or scale factor.
            if (MercatorType == MercatorTypes.A && (OrgPhi == null || OrgLambda == null || SkalFak == null || PPix8807 == null || PPiy8827 == null))
                throw new ArgumentNullException("pars", "Not all parameters for a Mercator Variant A conversion are given");
            else if (MercatorType == MercatorTypes.B && (PPhi == null || OrgLambda == null || PPix8807 == null || PPiy8827 == null))
                throw new ArgumentNullException("pars", "Not all parameters for a Mercator Variant B conversion are given");
            else if (MercatorType == MercatorTypes.C && (PPhi == null || OrgPhi == null || OrgLambda == null || PPix8807 == null || PPiy8827 == null))
                throw new ArgumentNullException("pars", "Not all parameters for a Mercator Variant C conversion are given");

            Init(ellipse.invFlat, ellipse.semiMajor, (double)OrgLambda, OrgPhi, PPhi, SkalFak, (double)PPix8807, (double)PPiy8827, MercatorType);
        }

        public Mercator(double invFlat, double semiMajor, double Origin_Longitude, double Parallel_Latitude, double False_Easting, double False_Northing)
        {
            this.Init(invFlat, semiMajor, Origin_Longitude, null, Parallel_Latitude, null, False_Easting, False_Northing, MercatorTypes.B);
        }

        /// <summary>
        /// A scale factor selects A; otherwise an origin latitude selects C; otherwise B is used. A
        /// ignores Parallel_Latitude. B and C cast it in Init, where a null throws
        /// InvalidOperationException.
        /// </summary>
        public Mercator(double invFlat, double semiMajor, double Origin_Longitude, double? Origin_Latitude, double? Parallel_Latitude, double? ScaleFactor, double False_Easting, double False_Northing)
        {
            if (ScaleFactor != null)
                this.Init(invFlat, semiMajor, Origin_Longitude, Origin_Latitude, null, ScaleFactor, False_Easting, False_Northing, MercatorTypes.A);
            else if (Origin_Latitude != null)
                this.Init(invFlat, semiMajor, Origin_Longitude, Origin_Latitude, Parallel_Latitude, null, False_Easting, False_Northing, MercatorTypes.C);
            else
                this.Init(invFlat, semiMajor, Origin_Longitude, null, Parallel_Latitude, null, False_Easting, False_Northing, MercatorTypes.B);
        }

        /// <summary>
        /// For B and C, k0 = cos|φ1| / √(1 − e² sin²φ1), so ±φ1 give the same scale and φ1 = 0
        /// gives 1. _aK0 = a·k0 is the grid distance per radian of longitude.
        /// </summary>
        private void Init(double invFlat, double semiMajor, double originLongitude_deg, double? originLatitude_deg, double? parallel_deg, double? ScaleFactor, double false_Easting, double false_Northing, MercatorTypes mercatorType)
        {
            this.MercatorType = mercatorType;
            this.SemiMajor = semiMajor;
            this.InvFlat = invFlat;

            double f = 1.0 / invFlat;
            this._ecc_2 = (2.0 * f) - (f * f);
            this._ecc = Math.Sqrt(_ecc_2);

            this.LongitudeOrigin = originLongitude_deg;
            this.OrgLambda = LongitudeOrigin * Geometry.DEG2RAD;

            this.FalseEasting = false_Easting;
            this.FalseNorthing = false_Northing;

            double localScale;

            if (this.MercatorType == MercatorTypes.A)
            {
                this.LatitudeOrigin = (double)originLatitude_deg;
                this.OrgPhi = LatitudeOrigin * Geometry.DEG2RAD;
                localScale = (double)ScaleFactor;
            }
            else
            {
                this.Parallel = (double)parallel_deg;
                this.ParallelPhi = Parallel * Geometry.DEG2RAD;

                if (this.MercatorType == MercatorTypes.C)
                {
                    this.LatitudeOrigin = (double)originLatitude_deg;
                    this.OrgPhi = LatitudeOrigin * Geometry.DEG2RAD;
                }

                double sinPhi = Math.Sin(Math.Abs(this.ParallelPhi));
                localScale = Math.Cos(Math.Abs(this.ParallelPhi)) / Math.Sqrt(1.0 - this._ecc_2 * Math.Pow(sinPhi, 2.0));
            }

            this.OrgScale = localScale;
            this._aK0 = this.SemiMajor * localScale;

            // n steps through e², e⁴, e⁶ and e⁸, and each coefficient collects its terms. For
            // example, Constants[0] = e²/2 + 5e⁴/24 + e⁶/12 + 13e⁸/360.
            double n = this._ecc_2;
            this.Constants[0] = n * 0.5;
            n = n * _ecc_2;
            this.Constants[0] = this.Constants[0] + 5.0 * n / 24.0;
            this.Constants[1] = 7.0 * n / 48.0;
            n = n * _ecc_2;
            this.Constants[0] = this.Constants[0] + n / 12.0;
            this.Constants[1] = this.Constants[1] + 29.0 * n / 240.0;
            this.Constants[2] = 7.0 * n / 120.0;
            n = n * _ecc_2;
            this.Constants[0] = this.Constants[0] + 13.0 * n / 360.0;
            this.Constants[1] = this.Constants[1] + 811.0 * n / 11520.0;
            this.Constants[2] = this.Constants[2] + 81.0 * n / 1120.0;
            this.Constants[3] = 4279.0 * n / 161280.0;

            // For C, this is the northing a·k0·ln T(φ0) of the origin latitude. Both directions
            // subtract it, so that latitude maps to FalseNorthing.
            if (this.MercatorType == MercatorTypes.C)
                this.Constants[4] = this._aK0 * Math.Log(Constant_T(OrgPhi));
            else
                this.Constants[4] = 0.0;
        }

        /// <summary>
        /// Returns T = tan(π/4 + φ/2)·((1 − e sinφ)/(1 + e sinφ))^(e/2), whose logarithm is the
        /// isometric latitude and is 0 at the equator. Beyond ±CloseToNinety, ±π/2 is returned by
        /// the sign of φ instead.
        /// </summary>
        private double Constant_T(double phi)
        {
            if (Math.Abs(phi) <= CloseToNinety)
            {
                double halfZenithDistance = 0.5 * (Math.PI / 2.0 + phi);
                double sinPhi = Math.Sin(phi);
                double z = (this._ecc * sinPhi);
                double psiR = Math.Pow((1.0 - z) / (1.0 + z), this._ecc * 0.5);
                return Math.Tan(halfZenithDistance) * psiR;
            }

            if (phi >= 0) return HalfPi;
            return -HalfPi;

        }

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
        /// fnpt = exp(−ψ), where ψ is the isometric latitude recovered from the northing. t = π/2 −
        /// 2·atan(fnpt) is the conformal latitude, and the sine series turns it into geodetic
        /// latitude. Longitude is the easting offset divided by a·k0, plus the origin, wrapped to
        /// ±π. Example: a northing of FalseNorthing − Constants[4] gives fnpt 1, t 0 and latitude
        /// 0.
        /// </summary>
        public override EVector3D projectBackward(EVector3D v)
        {
            double fnpt = Math.Exp((this.FalseNorthing - this.Constants[4] - v.Y) / this._aK0);
            double deltl = (v.X - this.FalseEasting) / this._aK0 + OrgLambda;
            var t = HalfPi - 2.0 * Math.Atan(fnpt);
            double fai = t + Constants[0] * Math.Sin(2.0 * t) + Constants[1] * Math.Sin(4.0 * t) + Constants[2] * Math.Sin(6.0 * t) + Constants[3] * Math.Sin(8.0 * t);
            var o = new EVector3D() { x = (Adjust2Pi(deltl) * Geometry.RAD2DEG), y = (fai) * Geometry.RAD2DEG, z = v.z };
            return o;
        }

        /// <summary>
        /// Latitude is clamped to ±π/2, and the longitude difference is not wrapped. Example: the
        /// origin longitude at the equator gives T = 1 and so (FE, FN − Constants[4]).
        /// </summary>
        public override EVector3D projectForward(EVector3D lonLat_deg)
        {
            double fai = Adjust2DoubleBounds(lonLat_deg.y * Geometry.DEG2RAD, -HalfPi, HalfPi);
            double deltl = (lonLat_deg.x * Geometry.DEG2RAD - this.OrgLambda);

            return new EVector3D() { x = this.FalseEasting + this._aK0 * deltl, y = this.FalseNorthing - this.Constants[4] + this._aK0 * Math.Log(Constant_T(fai)), z = lonLat_deg.z };
        }

        /// <summary>
        /// Meridians are straight vertical grid lines on this projection, so the convergence is 0
        /// everywhere.
        /// </summary>
        public override double MeridianConvergence(EVector3D point)
        {
            return 0;
        }

        /// <summary>
        /// k = k0·√(1 − e² sin²φ)/cosφ, which grows toward the poles. Within 1e-6 rad of a pole,
        /// where cos φ nears 0, k0 itself is returned.
        /// </summary>
        public override double PointScaleFactor(EVector3D point)
        {
            double fai = point.Y * Geometry.DEG2RAD;

            if (Math.Abs(fai) >= CloseToNinety)
            {
                return this.OrgScale;
            }
            else
            {
                double k = Math.Sqrt(1.0 - this._ecc_2 * Math.Pow(Math.Sin(fai), 2)) / Math.Cos(fai) * this.OrgScale;
                return k;
            }
        }
    }
}
