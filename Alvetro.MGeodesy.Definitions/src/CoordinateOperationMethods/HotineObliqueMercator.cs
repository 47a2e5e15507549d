/*
 * Implements the Hotine oblique Mercator projection in its variants A and B, converting between
 * longitude/latitude in degrees and easting/northing. Both constructors store the defining
 * parameters, with angles in degrees, and then call initialiseCalculations. That call derives the
 * ellipsoid and projection constants that every later call reads. projectForward and
 * projectBackward pass through an intermediate (u, v) pair, which is rotated by the skew angle and
 * shifted by the reference easting and northing. In variant B, u is also offset by a precomputed
 * value. PointScaleFactor and MeridianConvergence recompute the forward intermediate terms to
 * report the local scale and convergence.
 */
using System;
using System.Collections.Generic;
using MW = Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    using static AlvetroReferenceSystem;

    /// <summary>
    /// Projeciton method implementation for EsriDefinition.OBLIQUE_MERCATOR definition for RSO or the other Hotine projections
    /// </summary>
    public class HotineObliqueMercator : CoordinateOperationMethod
    {
        public AlvetroProjection.ProjectionTypes projType;//can be set to RSO definitions: TM:hotine_oblique_mercator_3:A or hotine_oblique_mercator_center:B or as internal definitions:A or B
        public double InvFlat { get; private set; }
        public double SemiMajor { get; private set; }
        public bool IsWGS84;
        public double LatitudeCentre { get; private set; }
        public double LongitudeCentre { get; private set; }

        public double OrgScale { get; private set; }
        public double Azimuth { get; private set; }
        public double SkewAngle { get; private set; }
        public double RefEasting { get; private set; }
        public double RefNorthing { get; private set; }
        // private members
        private double PhiC, LambdaC;
        /// <summary>
        /// The cached radian and trigonometric values below are all filled by
        /// initialiseCalculations and stay fixed afterwards. ABS_uC_SIGN_latC is set only for
        /// variant B and otherwise keeps its default of zero.
        /// </summary>
        private double SkewAngleRAD;
        private double e, e2;
        private double A, B;
        private double t0;
        private double D, F, H, G, gamma0, Lambda0, uC;
        private bool AzimuthIs90;

        private double cosGamma0, sinGamma0;
        private double cosSkewAngle, sinSkewAngle;
        private double C;
        private double ABS_uC_SIGN_latC;
        /// <summary>
        /// Series coefficients in powers of e2, used only by projectBackward to turn the conformal
        /// latitude X into geodetic latitude.
        /// </summary>
        double[] multiplier = new double[4];

        /// <summary>
        /// Constructor for Hotine projections. Projections is Determined by definitions for azimuth number and definition on projecte type A/B for azimuth below or above 90 
        /// </summary>
        /// <param name="pars">opParam list of setup of parameters, each members code determines the parameter to be used</param>
        /// <param name="ellipse">Reference Ellipsoid used for projection</param>
        public HotineObliqueMercator(List<opParam> pars, Ellipsoid ellipse)
        {
            // Each angular valueSI is taken as radians and converted to degrees here. Unlisted
            // codes are ignored, and missing parameters keep their default of zero. Whichever of
            // codes 8806, 8807, 8816 or 8817 comes last decides projType, so a list mixing A and B
            // codes ends up with the variant of the last one.
            foreach (opParam p in pars)
            {
                switch (p.code)
                {
                    case 8811:
                        LatitudeCentre = p.valueSI * MW.Geometry.RAD2DEG;
                        break;
                    case 8812:
                        LongitudeCentre = p.valueSI * MW.Geometry.RAD2DEG;
                        break;
                    case 8815:
                        OrgScale = p.valueSI;
                        break;
                    case 8813:
                        Azimuth = p.valueSI * MW.Geometry.RAD2DEG;
                        // This flag selects the special branches for uC and for u in variant B.
                        AzimuthIs90 = Math.Abs(Azimuth - 90.0) < 1.0e-7;
                        break;
                    case 8814:
                        SkewAngle = p.valueSI * MW.Geometry.RAD2DEG;
                        break;
                    case 8806://EPSG:8806 rectified to skewed grid refence
                    case 8807://EPSG:8807
                        //A)
                        projType = AlvetroProjection.ProjectionTypes.HotineObliqueMercator_A;//EPSG:19905 Projection A
                        if (p.code == 8806) RefEasting = p.valueSI;
                        if (p.code == 8807) RefNorthing = p.valueSI;
                        break;
                    case 8816://EPSG:8816 Projected azis of rectified to skewd grid
                    case 8817://EPSG:8817
                        //B)
                        projType = AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B;//EPSG:19906 Projection B
                        if (p.code == 8816) RefEasting = p.valueSI;
                        if (p.code == 8817) RefNorthing = p.valueSI;
                        break;
                }
            }
            //Do initalisation
            initialiseCalculations(ellipse.invFlat, ellipse.semiMajor);
        }

        /// <summary>
        /// Constructor for internal based parameters
        /// </summary>
        /// <param name="projType"></param>
        /// <param name="lon"></param>
        /// <param name="lat"></param>
        /// <param name="scale"></param>
        /// <param name="easting"></param>
        /// <param name="northing"></param>
        /// <param name="azimuth"></param>
        /// <param name="skewAngle"></param>
        /// <param name="invFlat"></param>
        /// <param name="semiMajor"></param>
        public HotineObliqueMercator(AlvetroProjection.ProjectionTypes projType, double lat, double lon, double scale, double easting, double northing, double azimuth, double skewAngle, double invFlat, double semiMajor)
        {
            // Angles here are taken in degrees, the same form the list constructor stores, and
            // latitude comes before longitude in the argument order.
            this.projType = projType;
            LatitudeCentre = lat;
            LongitudeCentre = lon;

            OrgScale = scale;
            AzimuthIs90 = AlvetroReferenceSystem.CompareFloatingPointValue(azimuth, 90.0, 9);
            Azimuth = azimuth;
            SkewAngle = skewAngle;
            RefEasting = easting;
            RefNorthing = northing;
            initialiseCalculations(invFlat, semiMajor);
        }

        /// <summary>
        /// Private method doing all calculation initialisation based on parameters of the ellipsoid and definitions
        /// </summary>
        /// <param name="invFlat"></param>
        /// <param name="semiMajor"></param>
        private void initialiseCalculations(double invFlat, double semiMajor)
        {
            InvFlat = invFlat;
            SemiMajor = semiMajor;
            // Exact equality, so only these literal values mark WGS84.
            IsWGS84 = (semiMajor == 6378137.0 && invFlat == 298.257223563);

            double flat = 1.0 / invFlat;
            // Squared eccentricity from the flattening. For an inverse flattening of 298.257223563
            // this gives about 0.0066944.
            e2 = (2.0 * flat) - flat * flat;
            e = Math.Sqrt(e2);
            PhiC = LatitudeCentre * MW.Geometry.DEG2RAD;
            LambdaC = LongitudeCentre * MW.Geometry.DEG2RAD;
            SkewAngleRAD = SkewAngle * MW.Geometry.DEG2RAD;

            double cosPhiC = Math.Cos(PhiC), sinPhiC = Math.Sin(PhiC);
            // B, A and t0 depend only on the ellipsoid, the centre latitude and OrgScale. Because
            // A carries OrgScale, every u and v derived from it is already scaled.
            B = Math.Sqrt(1 + (e2 * Math.Pow(cosPhiC, 4)) / (1.0 - e2));
            A = SemiMajor * B * OrgScale * Math.Sqrt(1.0 - e2) / (1.0 - e2 * Math.Pow(sinPhiC, 2));
            t0 = Math.Tan((Math.PI * 0.25) - PhiC * 0.5) / Math.Pow((1.0 - e * sinPhiC) / (1.0 + e * sinPhiC), e * 0.5);

            D = B * Math.Sqrt(1 - e2) / (cosPhiC * Math.Sqrt(1 - e2 * sinPhiC * sinPhiC));
            // When D is below one, DD is clamped to one. The root terms in F and uC then become
            // zero instead of the square root of a negative number.
            double DD = (D < 1) ? 1 : D * D;
            // The sign of the centre latitude selects the hemisphere branch; at a centre latitude
            // of exactly zero the root term drops out and F equals D.
            F = D + Math.Sqrt(DD - 1) * Math.Sign(PhiC);
            H = F * Math.Pow(t0, B);
            G = (F - 1.0 / F) * 0.5;

            // gamma0 and Lambda0 are read by every projection call. Lambda0 is the centre
            // longitude minus a correction that depends on G and gamma0.
            gamma0 = Math.Asin(Math.Sin(Azimuth * MW.Geometry.DEG2RAD) / D);
            Lambda0 = LambdaC - Math.Asin(G * Math.Tan(gamma0)) / B;

            double e2_2 = e2 * e2, e2_3 = e2_2 * e2, e2_4 = e2_3 * e2;

            multiplier[0] = e2 * 0.5 + 5.0 * e2_2 / 24.0 + e2_3 / 12.0 + 13.0 * e2_4 / 360.0;
            multiplier[1] = 7.0 * e2_2 / 48.0 + 29.0 * e2_3 / 240.0 + 811.0 * e2_4 / 11520.0;
            multiplier[2] = 7.0 * e2_3 / 120.0 + 81.0 * e2_4 / 1120.0;
            multiplier[3] = 4279.0 * e2_4 / 161280.0;

            uC = 0.0;
            // Only variant B needs uC, the amount subtracted from u in projectForward and added
            // back in projectBackward. With a 90-degree azimuth it is A times the longitude
            // offset. Otherwise it comes from the arctangent term, signed by the hemisphere. Its
            // magnitude is then re-signed by the sign of the centre latitude.
            if (projType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B)
            {
                if (AzimuthIs90)
                {
                    uC = A * (LambdaC - Lambda0);
                }
                else
                {
                    uC = A / B * Math.Atan(Math.Sqrt(DD - 1.0) / Math.Cos(Azimuth * MW.Geometry.DEG2RAD)) * Math.Sign(PhiC);
                }
                ABS_uC_SIGN_latC = Math.Abs(uC) * Math.Sign(PhiC);
            }

            double _skewAngleRAD = SkewAngle * MW.Geometry.DEG2RAD;
            sinSkewAngle = Math.Sin(_skewAngleRAD);
            cosSkewAngle = Math.Cos(_skewAngleRAD);

            sinGamma0 = Math.Sin(gamma0);
            cosGamma0 = Math.Cos(gamma0);

            double v = Math.Sqrt(1.0 - e2 * Math.Pow(Math.Cos(PhiC), 2.0));
            double isLat = isometricLatitude(PhiC);

            C = acosh(B * Math.Sqrt(1.0 - e2) / (v * Math.Cos(PhiC))) - B * isLat;
        }
        /// <summary>
        /// Isometric latitude of a latitude in radians, which needs e to be set already. At zero
        /// latitude both logarithms vanish, so the result is zero.
        /// </summary>
        private double isometricLatitude(double inLat)
        {
            double s = Math.Sin(inLat);
            return (Math.Log((1.0 + s) / (1.0 - s)) - e * Math.Log((1.0 + e * s) / (1.0 - e * s))) / 2.0;
        }
        /// <summary>
        /// Inverse hyperbolic cosine in its logarithm form, which is real only for d of at least
        /// one.
        /// </summary>
        private double acosh(double d) => Math.Log(d + Math.Sqrt(d * d - 1.0));

        /// <summary>
        /// Point scale factor in lon lat deg and returns the scale in meters in the global cordinates
        /// </summary>
        public override double PointScaleFactor(MW.EVector3D lonlat_deg)
        {
            double phi = lonlat_deg.Y * MW.Geometry.DEG2RAD;
            double Lambda = lonlat_deg.X * MW.Geometry.DEG2RAD;

            double esinPhi = e * Math.Sin(phi);
            double t = Math.Tan(Math.PI * 0.25 - phi * 0.5) / Math.Pow((1.0 - esinPhi) / (1.0 + esinPhi), e * 0.5);
            double Q = H / Math.Pow(t, B);
            double S = (Q - 1.0 / Q) * 0.5;
            double T = (Q + 1.0 / Q) * 0.5;
            double V = Math.Sin(B * (Lambda - Lambda0));
            double U = (S * sinGamma0 - V * cosGamma0) / T;
            double v = A * Math.Log((1.0 - U) / (1.0 + U)) / (2.0 * B);
            double u = A / B * Math.Atan((S * cosGamma0 + V * sinGamma0) / Math.Cos(B * (Lambda - Lambda0)));

            // The scale factor combines u, the radius term at phi and the longitude difference
            // from Lambda0, divided by SemiMajor.
            double sinPhi2 = Math.Pow(Math.Sin(phi), 2.0);
            double k = A * Math.Cos(B * u / A) * Math.Sqrt(1.0 - e2 * sinPhi2) / (SemiMajor * Math.Cos(phi) * Math.Cos(B * (Lambda - Lambda0)));
            return k;
        }

        /// <summary>
        /// Meridian Convergence angle calculation in radians for the point based on lon lat in deg
        /// </summary>
        public override double MeridianConvergence(MW.EVector3D lonlat_deg)
        {
            double phi = lonlat_deg.Y * MW.Geometry.DEG2RAD;
            double Lambda = lonlat_deg.X * MW.Geometry.DEG2RAD;


            double esinPhi = e * Math.Sin(phi);
            double t = Math.Tan(Math.PI * 0.25 - phi * 0.5) / Math.Pow((1.0 - esinPhi) / (1.0 + esinPhi), e * 0.5);
            double Q = H / Math.Pow(t, B);
            double S = (Q - 1.0 / Q) * 0.5;
            double T = (Q + 1.0 / Q) * 0.5;

            double V = Math.Sin(B * (Lambda - Lambda0));
            double U = (S * sinGamma0 - V * cosGamma0) / T;

            double QQ = 1.0 / (Q * Q);
            double bb1 = (1 + QQ) * 0.5;
            double bb2 = (1 - QQ) * 0.5;

            double U_diff_deg = (sinGamma0 * bb1 - U * bb2) / T;
            double V_diff_deg = -1.0 * U_diff_deg / (1 - U * U);

            double L = (Lambda - Lambda0);

            double U_diff_Lambda = cosGamma0 * Math.Cos(B * L) * (bb1 / (Math.Pow(Math.Cos(B * L), 2.0) + Math.Pow(S * cosGamma0 + V * sinGamma0, 2.0)));

            // The result is the negated sum of the skew angle in radians and the arctangent of
            // V_diff_deg over U_diff_Lambda, so it is in radians.
            double k = -1.0 * (SkewAngleRAD + Math.Atan((V_diff_deg / U_diff_Lambda)));

            return k;
        }

        /// <summary>
        /// Projects from lon lat to Easting Northing point
        /// </summary>
        /// <param name="lonLat_deg"></param>
        /// <returns></returns>
        public override MW.EVector3D projectForward(MW.EVector3D lonLat_deg)
        {
            double u, v;
            u = v = 0.0;
            double Lambda = lonLat_deg.X * MW.Geometry.DEG2RAD, phi = lonLat_deg.Y * MW.Geometry.DEG2RAD;
            // An exception anywhere in the block is swallowed. Whatever u and v hold at that
            // point, zero until they are assigned, is then returned with the input z.
            try
            {
                double esinPhi = e * Math.Sin(phi);
                double t = Math.Tan(Math.PI * 0.25 - phi * 0.5) / Math.Pow((1.0 - esinPhi) / (1.0 + esinPhi), e * 0.5);
                double Q = H / Math.Pow(t, B);
                double S = (Q - 1.0 / Q) * 0.5;
                double T = (Q + 1.0 / Q) * 0.5;
                double V = Math.Sin(B * (Lambda - Lambda0));
                double U = (-V * cosGamma0 + S * sinGamma0) / T;

                // The logarithm is finite only while U lies strictly between -1 and 1.
                v = A * Math.Log((1.0 - U) / (1.0 + U)) / (2.0 * B);
                u = A * Math.Atan((S * cosGamma0 + V * sinGamma0) / Math.Cos(B * (Lambda - Lambda0))) / B;

                // Variant B subtracts the stored offset from u. With a 90-degree azimuth the
                // offset takes the sign of the longitude difference from the centre, and a point
                // on the centre longitude gets a u of zero.
                if (projType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B)
                {
                    if (!AzimuthIs90)
                    {
                        u -= ABS_uC_SIGN_latC;
                    }
                    else
                    {
                        if (AlvetroReferenceSystem.CompareFloatingPointValue(Lambda, LambdaC, 9)) u = 0.0;
                        else
                            u -= ABS_uC_SIGN_latC * Math.Sign((LambdaC - Lambda));
                    }
                }

                // Rotation by the skew angle turns (v, u) into grid axes before the reference
                // easting and northing are added. With a zero skew angle, easting is v plus
                // RefEasting and northing is u plus RefNorthing.
                double easting = v * cosSkewAngle + u * sinSkewAngle + RefEasting;
                v = u * cosSkewAngle - v * sinSkewAngle + RefNorthing;
                u = easting;
            }
            catch (Exception) { }
            return new MW.EVector3D(u, v, lonLat_deg.z);
        }

        /// <summary>
        /// Projects from Easting/Northing to Longitude latitude in deg
        /// </summary>
        /// <param name="en_m"></param>
        /// <returns></returns>
        public override MW.EVector3D projectBackward(MW.EVector3D en_m)
        {
            // Reverses projectForward. The reference origin is removed and the skew rotation
            // undone, giving g and h, and variant B then adds the same offset back to h.
            double v = en_m.X - RefEasting;
            double u = en_m.Y - RefNorthing;

            double g = v * cosSkewAngle - u * sinSkewAngle;
            double h = u * cosSkewAngle + v * sinSkewAngle;

            if (projType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B)
            {
                h += ABS_uC_SIGN_latC;
            }

            // Q rebuilds the exponential term from g, and t then follows from U and H. X is the
            // conformal latitude, which the multiplier series converts to geodetic latitude
            // without iteration.
            double Q = Math.Pow(Math.E, -1.0 * (B * g / A));
            double S = (Q - 1.0 / Q) * 0.5, T = (Q + 1.0 / Q) * 0.5;
            double V = Math.Sin(B * h / A);
            double U = (V * cosGamma0 + S * sinGamma0) / T;
            double t = Math.Pow(H / Math.Sqrt((1.0 + U) / (1.0 - U)), 1.0 / B);
            double X = Math.PI * 0.5 - 2.0 * Math.Atan(t);

            double phi = X + Math.Sin(2.0 * X) * multiplier[0] + Math.Sin(4 * X) * multiplier[1] + Math.Sin(6 * X) * multiplier[2] + Math.Sin(8 * X) * multiplier[3];

            double Lambda = 0.0;
            // Longitude comes from atan2, so its quadrant is kept. It is then wrapped into -pi to
            // pi before conversion to degrees.
            Lambda = Lambda0 - Math.Atan2((S * cosGamma0 - V * sinGamma0), Math.Cos(B * h / A)) / B;
            return new MW.EVector3D(Adjust2Pi(Lambda) * MW.Geometry.RAD2DEG, phi * MW.Geometry.RAD2DEG, en_m.z);
        }

        /// <summary>
        /// Normalise angle to be within -Pi to +Pi
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        private double Adjust2Pi(double angle)
        {
            // Angles already inside the range return unchanged. Otherwise whole turns are removed:
            // 4 gives Nr 1 and becomes about -2.2832, while -4 gives Nr 0, stays below -pi and
            // becomes about 2.2832.
            if (angle >= -Math.PI && angle <= Math.PI) return angle;

            int Nr = (int)Math.Truncate((angle + Math.PI) / (2.0 * Math.PI));
            angle -= Nr * 2.0 * Math.PI;
            if (angle < -Math.PI)
                angle += 2.0 * Math.PI;

            return angle;
        }
        public override string ToString()
        {
            string variant = " Variant ";//Differs between A and B variant
            // RECTIFIED_SKEW_ORTHO is labelled as variant A along with HotineObliqueMercator_A.
            // Any other type is labelled B.
            variant += projType == AlvetroProjection.ProjectionTypes.RECTIFIED_SKEW_ORTHO || projType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_A ? "A)" : "B)";
            return "Hotine Oblique Mercator (RSO)" + variant;
        }
    }
}
