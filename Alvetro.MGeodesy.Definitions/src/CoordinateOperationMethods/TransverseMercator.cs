/*
 * Converts geographic longitude and latitude in degrees to Transverse Mercator easting and
 * northing and back, using fourth-order trigonometric series in the third flattening m, and also
 * gives the point scale factor and meridian convergence. Either constructor fills the origin,
 * scale and false offsets and then calls init, which derives the eccentricity terms, the radius
 * A1, both coefficient arrays and the origin meridian arc MO. projectForward uses the beta
 * coefficients and projectBackward the alpha ones, and both shift northing by MO. Points travel as
 * EVector3D, with x as longitude or easting, y as latitude or northing, and z passed through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    public class TransverseMercator : CoordinateOperationMethod
    {
        /// <summary>
        /// Set by init; semiMajor fixes the length unit of the false offsets and of the projected
        /// results.
        /// </summary>
        public double invFlat;
        public double semiMajor;
        /// <summary>
        /// Origin angles are held in degrees whichever constructor is used, and the methods convert
        /// them to radians where needed.
        /// </summary>
        public double orgLon_deg;
        public double orgLat_deg;
        public double scale;
        public double falseE;
        public double falseN;
        /// <summary>
        /// e is the first eccentricity, esp the second eccentricity squared, A1 the radius that
        /// scales the series, and MO the meridian distance from the equator to the origin latitude.
        /// </summary>
        double e;
        double A1;
        private double esp;
        private double MO;    //Meridian arc
        /// <summary>
        /// alpha holds the inverse-series coefficients used by projectBackward; beta holds the
        /// forward ones used by projectForward and CalcMZero; index i goes with harmonic 2i+2.
        /// </summary>
        private double[] alpha = new double[4];
        private double[] beta = new double[4];
        public bool IsWGS84;
        const double sin_1s_2 = 0.0022018484986656941;
        const double sin_1s_4 = 0.046923858522778112;
        /// <summary>
        /// Tolerance in radians for the equator and pole cases in CalcMZero; at this size only an
        /// exact, or nearly exact, latitude matches.
        /// </summary>
        const double Epislon = 1e-28;

        public TransverseMercator(List<opParam> pars, Ellipsoid ellipse)
        {
            // Parameter codes map as 8801 origin latitude, 8802 origin longitude, 8805 scale, 8806
            // false easting and 8807 false northing. Angles arrive in radians and are stored in
            // degrees. Other codes are ignored, and an absent code leaves its field at zero, so
            // without 8805 the scale is zero.
            foreach (opParam par in pars)
            {
                if (par.code == 8801)
                    orgLat_deg = par.valueSI * Geometry.RAD2DEG;
                else if (par.code == 8802)
                    orgLon_deg = par.valueSI * Geometry.RAD2DEG;
                else if (par.code == 8805)
                    scale = par.valueSI;
                else if (par.code == 8806)
                    falseE = par.valueSI;
                else if (par.code == 8807)
                    falseN = par.valueSI;
            }
            // Runs after the loop because MO depends on the origin latitude, which is turned back
            // into radians here.
            init(ellipse.invFlat, ellipse.semiMajor, orgLat_deg * Geometry.DEG2RAD);
        }
        public TransverseMercator(double orgLat_deg, double orgLon_deg, double scale,
             double falseE, double falseN,
             double invFlat, double semiMajor, bool degrees)
        {
            this.orgLat_deg = orgLat_deg;
            this.orgLon_deg = orgLon_deg;
            // When degrees is false, both origin angles are taken as radians and converted, so the
            // fields always hold degrees.
            if (!degrees)
            {
                this.orgLat_deg = orgLat_deg * Geometry.RAD2DEG;
                this.orgLon_deg = orgLon_deg * Geometry.RAD2DEG;
            }
            this.scale = scale;
            this.falseE = falseE;
            this.falseN = falseN;
            init(invFlat, semiMajor, this.orgLat_deg * Geometry.DEG2RAD);

        }

        private void init(double invFlat, double semiMajor, double phi0)
        {
            this.invFlat = invFlat;
            this.semiMajor = semiMajor;
            IsWGS84 = semiMajor == 6378137 && invFlat == 298.257223563;
            // With 1/f = 298.257223563, f ≈ 0.0033528, ESQ ≈ 0.0066944, esp ≈ 0.0067395 and m =
            // f/(2−f) ≈ 0.0016792.
            double f = 1.0 / invFlat;
            double ESQ = 2 * f - f * f;
            e = Math.Sqrt(ESQ);
            esp = ESQ / (1 - ESQ);
            double a = semiMajor;

            double m = f / (2 - f);
            double m2 = m * m;
            double m3 = m2 * m;
            double m4 = m3 * m;
            double ma = 2 * f - f * f;
            e = Math.Sqrt(ma);
            // A1 is the radius of a sphere whose quarter meridian equals the ellipsoid's; scale·A1
            // turns the unitless series results into lengths.
            A1 = a / (1 + m) *
            (1.0 + m2 / 4.0 + m4 / 64.0);
            alpha[0] = 1.0 / 2.0 * m - 2.0 / 3.0 * m2 + 37.0 / 96.0 * m3 - 1.0 / 360.0 * m4;
            alpha[1] = 1.0 / 48.0 * m2 + 1.0 / 15.0 * m3 - 437.0 / 1440.0 * m4;
            alpha[2] = 17.0 / 480.0 * m3 - 37.0 / 840.0 * m4;
            alpha[3] = 4397.0 / 161280.0 * m4;
            beta[0] = 1.0 / 2.0 * m - 2.0 / 3.0 * m2 + 5.0 / 16.0 * m3 + 41.0 / 180.0 * m4;
            beta[1] = 13.0 / 48.0 * m2 - 3.0 / 5.0 * m3 + 557.0 / 1440.0 * m4;
            beta[2] = 61.0 / 240.0 * m3 - 103.0 / 140.0 * m4;
            beta[3] = 49561.0 / 161280.0 * m4;

            // Must come last, because CalcMZero reads both A1 and beta.
            MO = CalcMZero(phi0);
        }
        private double asinh(double d)
        {
            return Math.Log(d + Math.Sqrt(d * d + 1));
        }
        private double atanh(double d)
        {
            // Gives infinity at d = ±1 and NaN beyond.
            return 0.5 * Math.Log((1 + d) / (1 - d));
        }
        private double sech(double d)
        {
            return 1 / Math.Cosh(d);
        }

        /// <summary>
        /// Convergence from a series in sin and cos of latitude. Longitude is taken relative to
        /// the origin, and the 1e-4, 1e-8 and 1e-12 factors balance the powers used in the sin_1s
        /// constants.
        /// </summary>
        public override double MeridianConvergence(EVector3D point)
        {
            double deltaLamda = (point.x - orgLon_deg) * Math.PI / 180.0;
            double phi = point.y * Math.PI / 180.0;

            double sinPhi = Math.Sin(phi);
            double cosPhi = Math.Cos(phi);
            double lsinPhi = 1.0E4 * sinPhi;
            double cosphi2 = cosPhi * cosPhi;
            double dt2 = sin_1s_2 * sinPhi * cosphi2 * (1.0
              - 3.0 * esp * cosphi2 + 2.0 * esp * esp * cosphi2 * cosphi2) * 1.0E12 / 3.0;
            // At the origin longitude Δλ is zero and so is the result; at Δλ = 0.01 rad and φ =
            // 30° the leading term is 0.01 × 0.5 = 0.005.
            double gamma = 0.0001 * deltaLamda;
            double g2 = 1.0E-8 * deltaLamda * deltaLamda;
            double g3 = 1.0E-12 * deltaLamda * deltaLamda * deltaLamda;
            double t = sinPhi / cosPhi;
            double t2 = t * t;
            double gamma2 = sin_1s_4 * sinPhi * cosPhi * cosPhi * cosPhi * cosPhi * (2.0 - t2) / 15.0 * 1.0E20;

            double result = lsinPhi * gamma + dt2 * gamma * g2 + gamma2 * g2 * g3;
            return result;
        }

        public override double PointScaleFactor(EVector3D point)
        {
            double deltaLamda = (point.x - orgLon_deg) * Math.PI / 180;
            double phi = point.y * Math.PI / 180;
            // Within 1e-6 rad of a pole the plain scale is returned, because the secant below
            // would grow without bound.
            if (Math.Abs(phi) >= 1.5707953267948966) return scale;
            double cos2phi = Math.Cos(phi) * Math.Cos(phi);
            double deltaLamda2 = deltaLamda * deltaLamda;
            double j2 = cos2phi * deltaLamda2;
            double j4 = j2 * j2;
            double j6 = j2 * j4;
            double secphi = 1.0 / Math.Cos(phi);
            double tanphi = Math.Sin(phi) * secphi;
            double tan2phi = tanphi * tanphi;
            double ep2cos2 = esp * cos2phi;
            // Series in j2 = cos²φ·Δλ². On the central meridian j2 is zero, so the result is
            // exactly scale. At φ = 0 and Δλ = 0.05 rad, j2 = 0.0025, which gives about scale ×
            // 1.00126.
            return scale * (1.0 + j2 * (1.0 + ep2cos2) / 2.0 +
              j4 * (5.0 - 4.0 * tan2phi + 42.0 * ep2cos2 +
              13.0 * ep2cos2 * ep2cos2 - 28.0 * esp) / 24.0 +
              j6 * (61.0 - 148.0 * tan2phi + 16.0 * tan2phi * tan2phi) / 720.0);
        }

        public override EVector3D projectForward(EVector3D lonLat_deg)
        {
            double lon = lonLat_deg.x * Geometry.DEG2RAD;
            double lat = lonLat_deg.y * Geometry.DEG2RAD;
            double L0 = orgLon_deg * Geometry.DEG2RAD;
            // t1 − e·t2 is the isometric latitude on the ellipsoid, and t3 is the conformal
            // latitude.
            double t1 = asinh(Math.Tan(lat));
            double t2 = atanh(e * Math.Sin(lat));
            double t3 = Math.Atan(Math.Sinh(t1 - e * t2));
            // t4 and n are the spherical coordinates η′ and ξ′ of the conformal point; the loop
            // adds four harmonics, all evaluated at these fixed values.
            double t4 = atanh(Math.Cos(t3) * Math.Sin(lon - L0));
            double n = Math.Asin(Math.Sin(t3) / sech(t4));
            double nn = n;
            double ee = t4;
            double east, north;
            for (int i = 0; i < 4; i++)
            {
                double j = 2 + 2 * i;
                nn += beta[i] * Math.Sin(j * n) * Math.Cosh(j * t4);
                ee += beta[i] * Math.Cos(j * n) * Math.Sinh(j * t4);
            }
            east = falseE + scale * A1 * ee;
            // Subtracting MO measures northing from the origin latitude. At the origin, ee is 0
            // and A1·nn equals MO, so the point maps exactly to (falseE, falseN).
            north = falseN + scale * (A1 * nn - MO);
            return new EVector3D(east, north, lonLat_deg.z);
        }

        public override EVector3D projectBackward(EVector3D en_m)
        {
            double eta, eta1;
            double ksi1;
            // Removes the false offsets and scale; adding MO back puts eta1 relative to the
            // equator.
            eta = (en_m.x - falseE) / (A1 * scale);
            eta1 = (en_m.y - falseN + scale * MO) / (A1 * scale);
            double ksi = eta1;
            double n1 = eta;
            // Subtracting the alpha harmonics recovers the spherical values ξ′ (ksi) and η′ (n1).
            for (int i = 0; i < 4; i++)
            {
                double j = 2 + 2 * i;
                ksi -= alpha[i] * Math.Sin(j * eta1) * Math.Cosh(j * eta);
                n1 -= alpha[i] * Math.Cos(j * eta1) * Math.Sinh(j * eta);
            }
            ksi1 = Math.Asin(sech(n1) * Math.Sin(ksi));
            double t1 = asinh(Math.Tan(ksi1));
            // Fixed-point iteration for the ellipsoidal latitude, with 11 evaluations in all and
            // no convergence test; atan(sinh(t2)) then gives the geodetic latitude.
            double t2 = t1 + e * atanh(e * Math.Tanh(t1));
            for (int i = 0; i < 10; i++)
            {
                t2 = t1 + e * atanh(e * Math.Tanh(t2));
            }
            // t3 is the longitude difference from the central meridian, in radians.
            double t3 = Math.Asin(Math.Tanh(n1) / Math.Cos(ksi1));
            double t4 = Math.Atan(Math.Sinh(t2)) * Geometry.RAD2DEG;
            double resultLat, resultLon;
            resultLon = orgLon_deg + t3 * Geometry.RAD2DEG;
            resultLat = t4;
            return new EVector3D(resultLon, resultLat, en_m.z);
        }

        private double CalcMZero(double phi0)
        {
            // Latitudes of exactly 0 or ±π/2 skip the series and return 0 or ±A1·π/2, a quarter
            // meridian.
            if (Math.Abs(phi0) < Epislon)
                return 0.0;
            else if (Math.Abs(phi0 - Math.PI / 2) < Epislon)
                return A1 * Math.PI / 2.0;
            else if (Math.Abs(phi0 + Math.PI / 2) < Epislon)
                return A1 * -Math.PI / 2.0;
            else
            {
                // calculate M0 here
                double t1 = asinh(Math.Tan(phi0));
                double t2 = atanh(e * Math.Sin(phi0));
                double t3 = Math.Atan(Math.Sinh(t1 - e * t2));
                // The forward series is evaluated with η′ = 0, where cosh is 1, so MO equals the
                // A1·ξ that projectForward produces on the central meridian.
                double t4 = Math.Asin(Math.Sin(t3));
                double resultIndex = t4;
                for (int i = 0; i < 4; i++)
                {
                    double j = 2.0 + 2.0 * i;
                    resultIndex += beta[i] * Math.Sin(j * t4);
                }
                return A1 * resultIndex;
            }
        }

        public override string ToString()
        {
            // Fixed name, the same for any parameters.
            return "Transverse Mercator";
        }
    }
}
