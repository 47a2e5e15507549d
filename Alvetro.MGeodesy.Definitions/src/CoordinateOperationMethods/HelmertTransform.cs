/*
 * Transforms geodetic coordinates between two ellipsoids with a seven-parameter Helmert shift.
 * projectForward converts longitude, latitude and height on the source ellipsoid to Earth-centred
 * XYZ, applies a scale-and-rotation matrix plus a translation, and converts the result back to
 * geodetic on the destination ellipsoid. The constructors differ only in where the parameters come
 * from: parameter lists by code, datum shift records, or raw numbers. Each one fills the same
 * fields: both ellipsoid shapes, the matrix and the translation. projectBackward builds and caches
 * a second instance with the ellipsoids swapped, the matrix inverted and the translation negated.
 * Static helpers parse datum shift text and build transforms from it.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    /// <summary>
    /// OGP Geomatics Guidance Note number 37 – Coordinate Conversions and Transformations
    /// </summary>
    public class HelmertTransform : CoordinateOperationMethod
    {
        /// <summary>
        /// Linearised scale-and-rotation matrix built by SetRotationMatrix; it multiplies
        /// geocentric XYZ before the translation is added.
        /// </summary>
        Alvetro.Common.MGeometry.EMatrix3D rotate;
        /// <summary>
        /// Translation in metres, added after the matrix product.
        /// </summary>
        Alvetro.Common.MGeometry.EVector3D add;
        /// <summary>
        /// Inverse instance, created on the first projectBackward call and reused afterwards.
        /// </summary>
        HelmertTransform backwardTransform;
        /// <summary>
        /// Convergence threshold in radians for the latitude iteration in XYZ2Geo.
        /// </summary>
        const double min_phi = 1.0E-14;
        /// <summary>
        /// These hold flattening, not inverse flattening; the s_ values feed Geo2XYZ and the d_
        /// values feed XYZ2Geo.
        /// </summary>
        double s_flat, d_flat;
        double d_semi, s_semi;

        /// <summary>
        /// Builds the backward instance by swapping ellipsoid roles, so its Geo2XYZ uses this
        /// instance's destination shape and its XYZ2Geo uses the source shape; the matrix is
        /// inverted and the translation negated.
        /// </summary>
        private HelmertTransform(HelmertTransform inv)
        {
            s_flat = inv.d_flat;
            d_flat = inv.s_flat;
            s_semi = inv.d_semi;
            d_semi = inv.s_semi;
            rotate = inv.rotate.Inverse();
            add = inv.add * -1;
        }

        /// <summary>
        /// The ellipsoids come from the operation's source and destination datums, and
        /// CommonHelmertTransform reads the parameters by code.
        /// </summary>
        public HelmertTransform(List<opParam> pars, CoordinateOperation op)
        {
            CommonHelmertTransform(pars, op.source.datum.ellipsoid, op.destination.datum.ellipsoid);
        }

        public HelmertTransform(List<opParam> pars, Datum src, Datum dest)
        {
            CommonHelmertTransform(pars, src.ellipsoid, dest.ellipsoid);
        }

        public HelmertTransform(List<opParam> pars, Ellipsoid src, Ellipsoid dest)
        {
            CommonHelmertTransform(pars, src, dest);
        }

        /// <summary>
        /// Forwards the record's values unchanged, so translations are taken in metres, rotations
        /// in arcseconds and scale in ppm, as the main constructor expects.
        /// </summary>
        public HelmertTransform(Ellipsoid src, Ellipsoid dest, DatumShiftParameters para) :
            this(src, dest, para.TranslationX, para.TranslationY, para.TranslationZ, 
                para.RotationX, para.RotationY, para.RotationZ, para.ScaleFactor)
        {
        }

        /// <summary>
        /// In the constructor the given data (rotations and scaleFactor) is converted to a rotation matrix
        /// </summary>
        /// <param name="src">The source ellipsoid</param>
        /// <param name="dest">The target ellipsoid</param>
        /// <param name="dx">Translation in meters in X-direction</param>
        /// <param name="dy">Translation in meters in Y-direction</param>
        /// <param name="dz">Translation in meters in Z-direction</param>
        /// <param name="rotx_sec">Rotation angle in X-direction in arcseconds</param>
        /// <param name="roty_sec">Rotation angle in Y-direction in arcseconds</param>
        /// <param name="rotz_sec">Rotation angle in Z-direction in arcseconds</param>
        /// <param name="scale_ppm">Scale factor in parts per million</param>
        public HelmertTransform(Ellipsoid src, Ellipsoid dest, double dx, double dy, double dz, double rotx_sec, double roty_sec, double rotz_sec, double scale_ppm)
        {
            add = new EVector3D(dx,dy,dz);
            // Ellipsoids store inverse flattening, so for example 298.257223563 becomes f ≈
            // 0.0033528.
            s_flat = 1 / src.invFlat;
            s_semi = src.semiMajor;
            d_flat = 1 / dest.invFlat;
            d_semi = dest.semiMajor;
            double rotx_rad = Geometry.sec2rad(rotx_sec);
            double roty_rad = Geometry.sec2rad(roty_sec);
            double rotz_rad = Geometry.sec2rad(rotz_sec);
            // The ppm value becomes a multiplier for the matrix diagonal: 2.5 ppm gives s = 1 +
            // 2.5e-6 = 1.0000025.
            double s = 1 + scale_ppm * 1e-6;
            rotate = SetRotationMatrix(s, rotx_rad, roty_rad, rotz_rad);
        }

        /// <summary>
        /// Gives the same result as the ellipsoid-based constructor for callers that hold only the
        /// numeric shape values; an inverse flattening of 0 would make the flattening infinite.
        /// </summary>
        public HelmertTransform(double srcInvFlat, double srcSemiMajor, 
                                double dstInvFlat, double dstSemiMajor, 
                                double dx_m, double dy_m, double dz_m, 
                                double rotx_sec, double roty_sec, double rotz_sec, double scale_ppm)
        {
            add = new EVector3D(dx_m, dy_m, dz_m);
            s_flat = 1 / srcInvFlat;
            s_semi = srcSemiMajor;
            d_flat = 1 / dstInvFlat;
            d_semi = dstSemiMajor;
            double rotx_rad = Geometry.sec2rad(rotx_sec);
            double roty_rad = Geometry.sec2rad(roty_sec);
            double rotz_rad = Geometry.sec2rad(rotz_sec);
            double s = 1 + scale_ppm * 1e-6;
            rotate = SetRotationMatrix(s, rotx_rad, roty_rad, rotz_rad);
        }

        /// <summary>
        /// Builds the small-angle Helmert matrix, with scale s on the diagonal and the radian
        /// rotations off it in antisymmetric pairs. A rotation r about Z adds r·x to Y and
        /// subtracts r·y from X. The off-diagonal terms are not multiplied by s, and this linear
        /// form only approximates a rotation for small angles; for example, 1 arcsecond is about
        /// 4.848e-6 rad at rot[1,0].
        /// </summary>
        private EMatrix3D SetRotationMatrix(double s, double x_rad, double y_rad, double z_rad)
        {
            Alvetro.Common.MGeometry.EMatrix3D rot = Alvetro.Common.MGeometry.EMatrix3D.EYE();
            rot[0, 0] = s;
            rot[0, 1] = -z_rad;
            rot[0, 2] = y_rad;

            rot[1, 0] = z_rad;
            rot[1, 1] = s;
            rot[1, 2] = -x_rad;

            rot[2, 0] = -y_rad;
            rot[2, 1] = x_rad;
            rot[2, 2] = s;

            return rot;
        }

        /// <summary>
        /// Shared by the list-based constructors; a missing parameter stays at zero, giving zero
        /// translation, no rotation and scale 1. valueSI is used directly, so rotations are taken
        /// as radians and scale as an offset added to 1, unlike the arcsecond/ppm constructors. If
        /// a code appears twice, the last value wins.
        /// </summary>
        private void CommonHelmertTransform(List<opParam> pars, Ellipsoid src, Ellipsoid dest)
        {
            add = new EVector3D();
            double rotx_rad = 0.0;
            double roty_rad = 0.0;
            double rotz_rad = 0.0;
            double scale = 0.0;
            s_flat = 1 / src.invFlat;
            s_semi = src.semiMajor;
            d_flat = 1 / dest.invFlat;
            d_semi = dest.semiMajor;

            foreach(opParam i in pars)
            {
                // Codes 8605-8607 fill the translation, 8608-8610 the rotations and 8611 the
                // scale; any other code is ignored.
                if (i.code == 8605) add.x = i.valueSI;
                if (i.code == 8606) add.y = i.valueSI;
                if (i.code == 8607) add.z = i.valueSI;

                if (i.code == 8608) rotx_rad = i.valueSI;
                if (i.code == 8609) roty_rad = i.valueSI;
                if (i.code == 8610) rotz_rad = i.valueSI;

                if (i.code == 8611) scale = i.valueSI;
            }
            // A scale offset of 0 gives a factor of 1, which leaves lengths unchanged.
            scale = 1 + scale;
            rotate = SetRotationMatrix(scale, rotx_rad, roty_rad, rotz_rad);
        }

        /// <summary>
        /// Convert geodetic coordinates to geocentric
        /// </summary>
        /// <param name="llh">geodetci coordinates in degrees and meters</param>
        /// <returns>Earth centered XYZ coordinates in meters</returns>
        private EVector3D Geo2XYZ(EVector3D llh)
        {
            double v, sinLon, sinLat, cosLat;

            // Input x is longitude and y is latitude, both in degrees, and z is ellipsoidal height
            // in metres on the source ellipsoid.
            double lon_rad = llh.x * Math.PI / 180.0;
            double lat_rad = llh.y * Math.PI / 180.0;

            // v is the squared eccentricity f(2 − f); for f = 1/298.257223563 it is about
            // 0.00669438.
            v = s_flat * (2 - s_flat);
            sinLat = Math.Sin(lat_rad);
            // W is the prime-vertical radius of curvature; at latitude 0 it equals the semi-major
            // axis, and it grows toward the poles.
            double W = s_semi / Math.Sqrt(1 - v * sinLat * sinLat);
            double Q = (W + llh.z) * Math.Cos(lat_rad);

            sinLon = Math.Sin(lon_rad);
            // Despite its name, cosLat holds the cosine of longitude, which is what X needs: X =
            // (W + h)·cos(lat)·cos(lon).
            cosLat = Math.Cos(lon_rad);
            double X = Q * cosLat;
            double Y = Q * sinLon;
            // Z uses W(1 − v) because of the ellipsoid's eccentricity; at the equator sinLat = 0,
            // which gives Z = 0.
            double Z = (W * (1 - v) + llh.z) * sinLat;
            return new EVector3D(X, Y, Z);
        }

        /// <summary>
        /// Convert geocentric coordinates to geodetic (degrees, m)
        /// </summary>
        /// <param name="XYZ">Earth centered XYZ coordinates in meters</param>
        /// <returns>geodetci coordinates</returns>
        private EVector3D XYZ2Geo(EVector3D XYZ)
        {
            double v, W;
            double phi, delta_phi, sinPhi;
            short iterations = 0;
            EVector3D llh = new EVector3D();

            // Longitude comes straight from X and Y in radians and is converted to degrees at the
            // end.
            llh.x = Math.Atan2(XYZ.y, XYZ.x); // This is always independent on the height!
            v = d_flat * (2.0 - d_flat);
            // lon holds the distance from the Z axis, sqrt(X² + Y²), not a longitude.
            double lon = Math.Sqrt(XYZ.x * XYZ.x + XYZ.y * XYZ.y);
            // Starting from latitude 0, each pass sets phi = atan2(Z + W·v·sin phi, lon) until two
            // successive values differ by at most min_phi. The loop stops after at most 501 passes
            // even without convergence and keeps the last estimate.
            phi = 0;
            do
            {
                iterations++;
                sinPhi = Math.Sin(phi);
                W = d_semi / Math.Sqrt(1 - v * sinPhi * sinPhi);
                double lat = Math.Atan2(XYZ.z + W * v * sinPhi, lon);
                delta_phi = phi - lat;
                phi = lat;
            }
            while ((Math.Abs(delta_phi) > min_phi) && (iterations <= 500));
            llh.y = phi;
            sinPhi = Math.Sin(phi);
            W = d_semi / Math.Sqrt(1 - v * sinPhi * sinPhi);
            // Below 45° of latitude the height comes from the horizontal distance, and above it
            // from Z. This keeps the divisor, cos phi or sin phi, at least about 0.707.
            if (Math.Abs(phi) < Math.PI / 4)
                llh.z = lon / Math.Cos(phi) - W;
            else
                llh.z = (XYZ.z / sinPhi) - W * (1 - v);
            // The output units match Geo2XYZ's input, so a result can be fed into another
            // transform.
            llh.x *= (180.0 / Math.PI);
            llh.y *= (180.0 / Math.PI);
            return llh;
        }

        /// <summary>
        /// The matrix multiplies before the translation is added, so the translation itself is
        /// neither scaled nor rotated.
        /// </summary>
        public override EVector3D projectForward(EVector3D lonLat_deg)
        {
            EVector3D trans = Geo2XYZ(lonLat_deg);
            EVector3D rot = rotate * trans;
            EVector3D fromGeoc = add + rot;
            return XYZ2Geo(fromGeoc);
        }

        /// <summary>
        /// Builds the inverse instance once; later calls reuse it.
        /// </summary>
        public override EVector3D projectBackward(EVector3D v)
        {
            if (backwardTransform == null)
                backwardTransform = new HelmertTransform(this);
            return backwardTransform.projectForward(v);
        }


        #region FROM CARIS RELATED FUNCTIONS

        /// <summary>
        /// Reads the whole file and returns one DatumShiftParameters for each block that matches: a
        /// Name line with a quoted name, a Type line of SEVEN_PARAMETER_DATUMSHIFT, then the
        /// TranslationX/Y/Z, RotationX/Y/Z and ScaleFactor lines in that order. Blocks in another
        /// order, of another type, or written with exponent notation do not match and are skipped;
        /// file read errors propagate.
        /// </summary>
        public static List<DatumShiftParameters> GetAlvetroDatumShifts(System.IO.FileInfo datumshiftFile)
        {
            bool tryDouble = true;
            // Each assignment may be written "=" or "=!", and each value may have an optional sign
            // followed by spaces, such as "- 12.5".
            Regex r = new Regex("Name\\s*:\\s*\"(.+)\"\\s*\\nType\\s*=!?\\s*SEVEN_PARAMETER_DATUMSHIFT\\s*\\n"+
                                "TranslationX\\s*=!?\\s*([-+]?\\s*[0-9]*\\.?[0-9]+)\\s*\\n" +
                                "TranslationY\\s*=!?\\s*([-+]?\\s*[0-9]*\\.?[0-9]+)\\s*\\n" +
                                "TranslationZ\\s*=!?\\s*([-+]?\\s*[0-9]*\\.?[0-9]+)\\s*\\n" +
                                "RotationX\\s*=!?\\s*([-+]?\\s*[0-9]*\\.?[0-9]+)\\s*\\n" +
                                "RotationY\\s*=!?\\s*([-+]?\\s*[0-9]*\\.?[0-9]+)\\s*\\n" +
                                "RotationZ\\s*=!?\\s*([-+]?\\s*[0-9]*\\.?[0-9]+)\\s*\\n" +
                                "ScaleFactor\\s*=!?\\s*([-+]?\\s*[0-9]*\\.?[0-9]+)\\s*", RegexOptions.Multiline);
            string SerializedValue = System.IO.File.ReadAllText(datumshiftFile.FullName);

            MatchCollection matches = r.Matches(SerializedValue);
            List<DatumShiftParameters> allValues = new List<DatumShiftParameters>();
            foreach (Match match in matches)
            {
                string name = match.Groups[1].Value;
                // Removing spaces turns "- 12.5" into "-12.5" before parsing.
                string sX = match.Groups[2].Value.Replace(" ", "");
                string sY = match.Groups[3].Value.Replace(" ", "");
                string sZ = match.Groups[4].Value.Replace(" ", "");
                string sRx = match.Groups[5].Value.Replace(" ", "");
                string sRy = match.Groups[6].Value.Replace(" ", "");
                string sRz = match.Groups[7].Value.Replace(" ", "");
                string sS = match.Groups[8].Value.Replace(" ", "");
                // The non-short-circuit & runs every TryParse so all out variables are assigned;
                // the entry is added only when all seven values parse.
                if (tryDouble &
                    (double.TryParse(sX, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double X)) &
                    (double.TryParse(sY, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double Y)) &
                    (double.TryParse(sZ, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double Z)) &
                    (double.TryParse(sRx, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double Rx)) &
                    (double.TryParse(sRy, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double Ry)) &
                    (double.TryParse(sRz, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double Rz)) &
                    (double.TryParse(sS, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out double S)))
                {
                    allValues.Add(new DatumShiftParameters(name, X, Y, Z, Rx, Ry, Rz, S));
                }
            }
            
            return allValues;
        }

        /// <summary>
        /// Passes the values unchanged to the arcsecond/ppm constructor.
        /// </summary>
        public static HelmertTransform GetHelmertTransform(Ellipsoid src, Ellipsoid dst, DatumShiftParameters para)
        {
            return new HelmertTransform
                 (
                     src, dst,
                     para.TranslationX, para.TranslationY, para.TranslationZ,
                     para.RotationX, para.RotationY, para.RotationZ,
                     para.ScaleFactor
                );
        }

        /// <summary>
        /// This function creates a von helmert transformation according to data from CARIS datum.dat
        /// </summary>
        /// <param name="line">The string data from the datum.dat CARIS data file!</param>
        /// <returns>A correct von helmert transformation according to the content in the Caris datum.dat file</returns>
        public static HelmertTransform fromCarisDatumDatFile(string line)
        {
            // The source ellipsoid comes out of the parsed line, while the target is always the
            // WGS84 ellipsoid.
            DatumShiftParameters para = DatumShiftParameters.FromCarisDatumDatFile(line, out Ellipsoid src);
            return GetHelmertTransform(src, ReferenceSystem.WGS84.datum.ellipsoid, para);
        }

        public static HelmertTransform FromAlvetroDatumShiftFile(Ellipsoid source, Ellipsoid target, string name, 
            double translationX, double translationY, double translationZ,
            double rotationX, double rotationY, double rotationZ, double scaleFactor)
        {
            // All seven parameters are negated before use, so for example a TranslationX of 100
            // becomes a shift of -100 m.
            DatumShiftParameters para = new DatumShiftParameters(name, 
                   -translationX, -translationY, -translationZ, -rotationX, 
                   -rotationY, -rotationZ, -scaleFactor);
            return new HelmertTransform(source, target, para);

        }

        /// <summary>
        /// Uses the operation's own parameter list, which is read by code as radians and a scale
        /// offset.
        /// </summary>
        public static HelmertTransform fromCoordinateOperation(CoordinateOperation co)
            => new HelmertTransform(co.opParams, co.source.datum, co.destination.datum);

        #endregion
    }
}
