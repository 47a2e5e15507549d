/*
 * Wraps a native geodesy library behind a managed class. Create copies an AlvetroReferenceSystem's
 * ellipsoid, projection and optional datum shift into packed structs and asks the native side to
 * build either a projection conversion or a datum-shift object, keeping only the returned handle.
 * The instance methods take degree-based EVector3D values, turn longitude and latitude into
 * radians for the native calls, turn results back into degrees and carry the height through.
 * Because the constructor is private, instances come only from Create, which returns null when the
 * native side gives back a zero handle.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using static Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem;

namespace Alvetro.MGeodesy
{
    public class projLibBridge
    {
        /// <summary>
        /// Holds the handle from CreateConversion or CreateDatumShift, whichever Create used; every
        /// wrapper method passes it to the native side unchanged.
        /// </summary>
        private readonly IntPtr _projLibPtr;
        /// <summary>
        /// Sized one larger than the text length so an 80-character name still leaves room for a
        /// terminating zero.
        /// </summary>
        private const int STRING80 = 81;
        private const int STRING255 = 256;

        #region Native code
        /// <summary>
        /// Each native entry point uses cdecl; the two Create functions take the packed struct by
        /// reference, and the others take the handle they returned as their first argument.
        /// </summary>
        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private IntPtr CreateConversion(
            ref ProjectionInfoType projInfo, int requestedEngine = 0);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private IntPtr CreateDatumShift(
            ref DatumshiftInfoType dsInfo, int requestedEngine = 0);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private void LL2EN(
            IntPtr pObj, double lon, double lat, out double E, out double N);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private void EN2LL(
            IntPtr pObj, double E, double N, out double lon, out double lat);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private void ShiftForward(
            IntPtr pObj, ref double lon, ref double lat, ref double height);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private void ShiftBackward(
            IntPtr pObj, ref double lon, ref double lat, ref double height);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private double
            EMeridianConvergence(IntPtr pObj, double lon, double lat);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private double
            EPointScaleFactor(IntPtr pObj, double lon, double lat);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        extern static private double
            ELineScaleFactor(IntPtr pObj,
            double E0, double N0, double H0, double E1, double N1, double H1);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern private String GetShortDescription(IntPtr pObj);

        [DllImport("GeodesyCalculationBridge.dll",
            CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern private String GetLongDescription(IntPtr pObj);

        #endregion

        /// <summary>
        /// Copies at most len - 1 characters, so the last slot always stays '\0' and the native
        /// side sees a terminated string. For "GRS 1980" and len 81, 8 characters are copied and
        /// the other 73 slots stay zero; an 85-character name is cut to 80. A null input throws on
        /// ToCharArray.
        /// </summary>
        private static char[] GetFixedSizeArray(string input, int len)
        {
            char[] initial = input.ToCharArray();
            char[] fixedSized = new char[len];
            Array.Copy(initial, fixedSized,
                Math.Min(initial.Length, len - 1));
            return fixedSized;
        }

        public static projLibBridge Create(
            AlvetroReferenceSystem erfs)
        {
            ProjectionInfoType pit = new ProjectionInfoType();

            // A missing EPSG code becomes -1; the cast to short keeps only the low 16 bits of the
            // code.
            pit.EPSG = (short)(erfs.RefSystemEpsg ?? -1);

            var el = erfs.Ellipsoid;
            pit.EllipsoidName = GetFixedSizeArray(el.Name, STRING80);
            pit.SemiMajorAxis = el.SemiMajor;
            pit.InverseFlattening = el.InverseFlattening;

            var proj = erfs.Projection;
            pit.ProjectionName = GetFixedSizeArray(proj.Name, STRING80);
            pit.ProjectionType = (byte)proj.ProjectionType;
            pit.OrgScale = proj.Scale;
            pit.FirstParallel = proj.FirstParallel;
            pit.SecondParallel = proj.SecondParallel;
            // The origin longitude and latitude are stored in degrees and converted to radians
            // here before being handed over.
            pit.OrgLambda = proj.Longitude * Geometry.DEG2RAD;
            pit.OrgPhi = proj.Latitude * Geometry.DEG2RAD;
            pit.OrgEasting = proj.Easting;
            pit.OrgNorthing = proj.Northing;
            pit.UTMzone = (byte)proj.Zone;

            // Without a datum shift only the projection struct is used; with one, the same struct
            // becomes the destination of a datum-shift object and no separate conversion is
            // created.
            if (erfs.DatumShift is null)
            {
                IntPtr ll2en = CreateConversion(ref pit);
                if (ll2en != IntPtr.Zero)
                    return new projLibBridge(ll2en);
            }
            else
            {
                DatumshiftInfoType ds_pit = new DatumshiftInfoType();

                // Only the semi-major axis and inverse flattening of the WGS 84 ellipsoid are set
                // for the source; all other fields keep their default values.
                var src_proj = new ProjectionInfoType
                {
                    InverseFlattening = 298.257223563,
                    SemiMajorAxis = 6378137
                };

                ds_pit.destination_projection = pit;
                ds_pit.source_projection = src_proj;

                var ds = erfs.DatumShift;
                ds_pit.DatumshiftName = GetFixedSizeArray(ds.Name, STRING80);
                ds_pit.DatumshiftType = (byte)ds.Method;

                // A NadCon grid path takes precedence. In that case the Helmert fields and
                // Direction stay zero.
                if (ds.NadConPath != null)
                    ds_pit.DatumshiftFileName =
                        GetFixedSizeArray(ds.NadConPath, STRING255);
                else
                {
                    ds_pit.Direction = 1;
                    ds_pit.TranslationX = ds.TranslationX_m;
                    ds_pit.TranslationY = ds.TranslationY_m;
                    ds_pit.TranslationZ = ds.TranslationZ_m;
                    // Rotations arrive in arc-seconds and are converted to radians.
                    ds_pit.RotationX = Geometry.sec2rad(ds.RotationX_sec);
                    ds_pit.RotationY = Geometry.sec2rad(ds.RotationY_sec);
                    ds_pit.RotationZ = Geometry.sec2rad(ds.RotationZ_sec);
                    // Parts per million become a plain factor, so 2.5 ppm gives 2.5e-6.
                    ds_pit.ScaleFactor = 1e-6 * ds.Scale_PPM;
                }

                IntPtr ds_ptr = CreateDatumShift(ref ds_pit);
                if (ds_ptr != IntPtr.Zero)
                    return new projLibBridge(ds_ptr);
            }

            // Reached when native creation fails in either branch, so callers must check for null.
            return null;
        }

        private projLibBridge(IntPtr geodesyBridgePtr)
        {
            _projLibPtr = geodesyBridgePtr;
        }

        /// <summary>
        /// Only X and Y are used; Z is scaled with them but ignored.
        /// </summary>
        public double MeridianConvergence(EVector3D lonLat_deg)
        {
            var lonLat_rad = lonLat_deg * Geometry.DEG2RAD;
            return EMeridianConvergence
                (_projLibPtr, lonLat_rad.X, lonLat_rad.Y);
        }

        public double PointScaleFactor(EVector3D lonLat_deg)
        {
            var lonLat_rad = lonLat_deg * Geometry.DEG2RAD;
            return EPointScaleFactor
                (_projLibPtr, lonLat_rad.X, lonLat_rad.Y);
        }

        /// <summary>
        /// The native call works on two coordinates only, so Z is copied from the input rather than
        /// converted. Easting 500000 and northing 0 in, the radians returned are scaled by RAD2DEG,
        /// and the input height is set afterwards.
        /// </summary>
        public EVector3D EN2LonLat_deg(EVector3D en_m)
        {
            EN2LL(_projLibPtr, en_m.X, en_m.Y,
                out double lon, out double lat);
            EVector3D lonLat_deg = new Alvetro.Common.MGeometry.EVector3D
                (lon, lat, 0) * Geometry.RAD2DEG;
            lonLat_deg.z = en_m.Z;

            return lonLat_deg;
        }

        /// <summary>
        /// The height keeps its input value and is not scaled, because it is taken from lonLat_deg
        /// rather than from the radian copy.
        /// </summary>
        public EVector3D LonLat2EN_m(EVector3D lonLat_deg)
        {
            var lonLat_rad = lonLat_deg * Geometry.DEG2RAD;
            LL2EN(_projLibPtr, lonLat_rad.X, lonLat_rad.Y,
                out double e, out double n);
            return new Alvetro.Common.MGeometry.EVector3D
                (e, n, lonLat_deg.z);
        }

        /// <summary>
        /// The height is saved before scaling because the multiplication by DEG2RAD also scales Z.
        /// It is passed by reference so the native shift can change it. It is written back after
        /// the RAD2DEG scaling, which would otherwise overwrite it.
        /// </summary>
        public EVector3D ShiftForward_deg(EVector3D lonLat_deg)
        {
            double h = lonLat_deg.Z;
            var tmp = lonLat_deg * Geometry.DEG2RAD;
            ShiftForward(_projLibPtr, ref tmp.x, ref tmp.y, ref h);
            lonLat_deg = tmp * Geometry.RAD2DEG;
            lonLat_deg.z = h;
            return lonLat_deg;
        }

        /// <summary>
        /// Mirrors ShiftForward_deg with the inverse native shift. The same order of saving the
        /// height, scaling, calling and restoring applies.
        /// </summary>
        public EVector3D ShiftBackward_deg(EVector3D lonLat_deg)
        {
            double h = lonLat_deg.Z;
            var tmp = lonLat_deg * Geometry.DEG2RAD;
            ShiftBackward(_projLibPtr, ref tmp.x, ref tmp.y, ref h);
            lonLat_deg = tmp * Geometry.RAD2DEG;
            lonLat_deg.z = h;
            return lonLat_deg;
        }

        /// <summary>
        /// Sequential layout means the order and size of every field here must match the native
        /// struct exactly. Reordering or resizing a field shifts all the fields after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        // pack=1 is necessary to get the data tight packed.
        private struct DatumshiftInfoType
        {
            public byte DatumshiftType;
            [MarshalAs(UnmanagedType.ByValArray,
                SizeConst = (int)STRING255)]
            public char[] DatumshiftFileName;
            public double TranslationX;
            public double TranslationY;
            public double TranslationZ;
            public double RotationX;
            public double RotationY;
            public double RotationZ;
            public double ScaleFactor;
            /// <summary>
            /// Set to 1 only for Helmert parameters; grid-based shifts leave it at zero.
            /// </summary>
            public int Direction;                 /* destination_projection to
                                                 source_projection          */
            public ProjectionInfoType source_projection;
            public ProjectionInfoType destination_projection;
            [MarshalAs(UnmanagedType.ByValArray,
                SizeConst = (int)STRING80)]
            public char[] DatumshiftName;
        };

        /// <summary>
        /// The Sequential layout here also has to mirror the native struct field by field. This
        /// struct is embedded twice inside DatumshiftInfoType, so any change to it alters that
        /// struct's layout as well.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        // pack=1 is necessary to get the data tight packed.
        private struct ProjectionInfoType
        {
            public double SemiMajorAxis;
            public double InverseFlattening;
            public byte ProjectionType;

            public double OrgScale;
            public double FirstParallel;
            public double SecondParallel;
            public double OrgLambda;
            public double OrgPhi;
            public double OrgEasting;
            public double OrgNorthing;
            /// <summary>
            /// Filled from proj.Zone through a byte cast, which keeps only its low 8 bits.
            /// </summary>
            public byte UTMzone;
            [MarshalAs(UnmanagedType.ByValArray,
                SizeConst = (int)STRING80)]
            public char[] EllipsoidName;
            [MarshalAs(UnmanagedType.ByValArray,
                SizeConst = (int)STRING80)]
            public char[] ProjectionName;
            /// <summary>
            /// Holds -1 when the reference system has no EPSG code.
            /// </summary>
            public short EPSG;
        }
    }
}
