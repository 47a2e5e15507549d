/*
 * Wraps a native datum-shift object created in GeodesyCalculationBridge.dll and runs forward and
 * reverse point transformations through it. Each Create overload first packs ellipsoids, method,
 * shift parameters and grid file names into the marshaled DatumshiftInfoType. It takes these
 * either from EPSG-style data via convert_ToProjType or from an Alvetro datum shift via
 * convertAlvetroDatumShift_ToProjType. It then asks the library for a handle and returns null if
 * it gets none. The handle is kept in _calcLibPtr and passed to every transformation call; the
 * _deg overloads convert degrees to radians around the native call, and the others pass values
 * straight through.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using static Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem;
using Alvetro.MGeodesy.EPSG;
using Ellipsoid = Alvetro.MGeodesy.EPSG.Ellipsoid;
using Transformation = Alvetro.MGeodesy.EPSG.Transformation;
using System;
using System.Runtime.InteropServices;

namespace Alvetro.MGeodesy
{
    public class TransformationConnectionBridge
    {
        /// <summary>
        /// Native handle from CreateDatumShift; the private constructor sets it, while the public
        /// parameterless constructor leaves it IntPtr.Zero.
        /// </summary>
        private readonly IntPtr _calcLibPtr;

        /// <summary>
        /// Buffer sizes include one slot for a terminating zero, so an 80-character text fits
        /// STRING80.
        /// </summary>
        private const int STRING80 = 81;
        private const int STRING255 = 256;

        /// <summary>
        /// Fields are marshaled in their declared order, so reordering, retyping or adding fields
        /// changes the layout the native library reads.
        /// </summary>
        private struct ConversionInformation
        {
            // Ellipsoid parameters
            public double SemiMajorAxis;
            public double InverseFlattening;

            // Projection information
            public byte ProjectionType;
            public double OrgScale;
            public double FirstParallel;
            public double SecondParallel;
            public double OrgLambda;
            public double OrgPhi;
            public double OrgEasting;
            public double OrgNorthing;
            public byte UTMzone;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = STRING80)]
            public char[] EllipsoidName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = STRING80)]
            public char[] ProjectionName;
            public Int16 EPSG;
        };

        /// <summary>
        /// Describes one datum shift: the method in DatumshiftType, a grid file for grid shifts or
        /// seven parameters otherwise, and the source and destination ellipsoids in the nested
        /// ConversionInformation records.
        /// </summary>
        private struct DatumshiftInfoType
        {
            // General information
            public byte DatumshiftType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = STRING255)]
            public char[] DatumshiftFileName;

            // 7-parameter transformation variables
            public double TranslationX;
            public double TranslationY;
            public double TranslationZ;
            public double RotationX;
            public double RotationY;
            public double RotationZ;
            public double ScaleFactor;

            // Coordinate transformation variables
            public int Direction;

            public ConversionInformation source_projection;

            public ConversionInformation destination_projection;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = STRING80)]
            public char[] DatumshiftName;
        };

        /// <summary>
        /// Builds the native shift object from dsInfo with the chosen engine; a zero pointer means
        /// failure, which every Create turns into null.
        /// </summary>
        [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateDatumShift(
                        ref DatumshiftInfoType dsInfo,
                        int requestedEngine = 0);


        /// <summary>
        /// Transforms one point in place through the ref arguments and writes a result code into
        /// status.
        /// </summary>
        [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ForwardTransformation(
            IntPtr pObj,
            ref double lon,
            ref double lat,
            ref double height,
            ref int status);

        [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReverseTransformation(
    IntPtr pObj,
    ref double lon,
    ref double lat,
    ref double height,
    ref int status);

        /// <summary>
        /// Reads the name, method, parameters and both CRS ellipsoids from the transformation; a
        /// null SourceCRS or TargetCRS throws here, before any native call.
        /// </summary>
        public static TransformationConnectionBridge Create(Transformation transformation, 
            ComputationEngine requestedEngine)
        {
            var infoType = convert_ToProjType(transformation.Name, transformation.Method, transformation.SourceCRS.Ellipsoid, transformation.TargetCRS.Ellipsoid, transformation.Parameters);
            var transformationPtr = CreateDatumShift(ref infoType, (int)requestedEngine);
            if (transformationPtr == System.IntPtr.Zero)
                return null;
            return new TransformationConnectionBridge(transformationPtr);
        }

        public static TransformationConnectionBridge Create(string name, MethodCode method,
            Ellipsoid fromEllipsoid, Ellipsoid toEllipsoid, 
            System.Collections.Generic.List<TransformationParameter> Parameters,
            ComputationEngine requestedEngine)
        {
            var infoType = convert_ToProjType(name, method, fromEllipsoid, toEllipsoid, Parameters);
            var transformationPtr = CreateDatumShift(ref infoType, (int)requestedEngine);
            if (transformationPtr == System.IntPtr.Zero)
                return null;
            return new TransformationConnectionBridge(transformationPtr);
        }

		/// <summary>
		/// No engine is passed on, so CreateDatumShift uses its default engine 0.
		/// </summary>
		public static TransformationConnectionBridge Create(AlvetroEllipsoid toEllipsoid, AlvetroDatumShift datumShift)
		{
            var infoType = convertAlvetroDatumShift_ToProjType(ref toEllipsoid, ref datumShift);
            var transformationPtr = CreateDatumShift(ref infoType);
            if (transformationPtr == System.IntPtr.Zero)
                return null;
            return new TransformationConnectionBridge(transformationPtr);
        }

		/// <summary>
		/// The new array is zero-filled and at most len-1 characters are copied, so the last slot
		/// stays zero as a terminator; a 100-character name with len 81 keeps its first 80
		/// characters, while "ABC" fills three slots and leaves 78 zeros.
		/// </summary>
		private static char[] GetFixedSizeArray(string input, int len)
        {
            var p = input.ToCharArray();
            var pp = new char[len];
            Array.Copy(p, pp, Math.Min(p.Length, len-1));
            return pp;
        }

        /// <summary>
        /// Both ellipsoids are copied for every method, but shift parameters are filled only for
        /// the seven-parameter and NADCON methods; any other method leaves DatumshiftType and all
        /// parameters at zero, and Direction stays 0 in every case here.
        /// </summary>
        static private DatumshiftInfoType convert_ToProjType(string name, MethodCode method,
            Ellipsoid source, Ellipsoid destination,
            System.Collections.Generic.List<TransformationParameter> myParameters)
        {

            var info = default(DatumshiftInfoType);
            info.DatumshiftName = GetFixedSizeArray(name, STRING80);
            info.source_projection = new ConversionInformation
            {
                InverseFlattening = source.InverseFlattening,
                SemiMajorAxis = source.SemiMajor
            };
            info.destination_projection = new ConversionInformation
            {
                InverseFlattening = destination.InverseFlattening,
                SemiMajorAxis = destination.SemiMajor
            };

            switch (method)
            {
                case MethodCode.Geocentric_Translation_2D:
                case MethodCode.Geocentric_Translation_3D:
                case MethodCode.Position_Vector_Transformation_2D:
                case MethodCode.Molodensky_Badekas_2D:
                    // All four methods use the same seven-parameter engine and differ only in the
                    // rotation sign chosen below.
                    info.DatumshiftType = (byte)Geodesy.TransformationMethod.SevenParameter;
                    // Position-vector and Molodensky-Badekas rotations are negated, so a stored
                    // rotation of 0.5 is sent as -0.5; the other two methods keep the stored sign.
                    double sign = 1;
                    if (method == MethodCode.Position_Vector_Transformation_2D ||
                        method == MethodCode.Molodensky_Badekas_2D)
                        sign = -1;
                    // Each translation Find throws if no parameter has the code, because Find then
                    // returns null before .Value is read. Missing rotations and scale count as zero.
                    info.TranslationX = myParameters.Find(x => (int)x.Code == 8605).Value;
                    info.TranslationY = myParameters.Find(x => (int)x.Code == 8606).Value;
                    info.TranslationZ = myParameters.Find(x => (int)x.Code == 8607).Value;
                    info.RotationX = sign * (myParameters.Find(x => (int)x.Code == 8608)?.Value ?? 0);
                    info.RotationY = sign * (myParameters.Find(x => (int)x.Code == 8609)?.Value ?? 0);
                    info.RotationZ = sign * (myParameters.Find(x => (int)x.Code == 8610)?.Value ?? 0);
                    // Scale is passed on as stored, with no unit conversion and no sign flip.
                    info.ScaleFactor = myParameters.Find(x => (int)x.Code == 8611)?.Value ?? 0;
                    break;
                case MethodCode.NADCON_2D:
                    info.DatumshiftType = (byte)Geodesy.TransformationMethod.GridShift;
                    // Looks up the grid file under 8657 and falls back to 8658 when that name is
                    // empty; a missing 8657 parameter throws, because Find returns null.
                    string gridFileName = myParameters.Find(x => (int)x.Code == 8657).SValue;
                    if (gridFileName.Length == 0)
                        gridFileName = myParameters.Find(x => (int)x.Code == 8658).SValue;
                    // A bare file name is placed in the NADCON directory with its extension forced
                    // to .laa, so "conus.las" becomes the NADCON directory plus "conus.laa"; a
                    // path with a directory keeps its location, and Replace then swaps every
                    // ".loa" in it for ".laa".
                    if (System.IO.Path.GetDirectoryName(gridFileName).Length == 0)
                        gridFileName = System.IO.Path.Combine(Geodesy.GetTransformationDirectory(Geodesy.transformation.NADCON),
                            System.IO.Path.GetFileNameWithoutExtension(gridFileName) + ".laa");
                    else
                    if (gridFileName.EndsWith(".loa"))
                        gridFileName = gridFileName.Replace(".loa", ".laa");
                    // Paths longer than 255 characters are cut to fit the buffer.
                    info.DatumshiftFileName = GetFixedSizeArray(gridFileName, STRING255);
                    break;

            }

            return info;



        }
        /// <summary>
        /// The source ellipsoid is always the fixed values below, and only the target ellipsoid
        /// comes from toEllipsoid.
        /// </summary>
        static private DatumshiftInfoType convertAlvetroDatumShift_ToProjType(ref AlvetroEllipsoid toEllipsoid,
            ref AlvetroDatumShift datumShift)
        {
            var info = default(DatumshiftInfoType);
            info.destination_projection = new ConversionInformation()
            {
                InverseFlattening = toEllipsoid.InverseFlattening,
                SemiMajorAxis = toEllipsoid.SemiMajor
            };
            info.destination_projection.SemiMajorAxis = toEllipsoid.SemiMajor;
            
            info.source_projection = new ConversionInformation()
            {
                InverseFlattening = 298.257223563,
                SemiMajorAxis = 6378137.0
            };
            info.DatumshiftName = GetFixedSizeArray(datumShift.Name, STRING80);
            // The Alvetro method value is cast straight to a byte, with no mapping between the two
            // numberings.
            info.DatumshiftType = (byte)datumShift.Method;
            // A NADCON path takes precedence over any seven-parameter values; only its file name
            // is kept, moved into the NADCON directory with a .laa extension.
            if (datumShift.NadConPath != null)
            {
                var nadconFilePath = System.IO.Path.Combine(Geodesy.GetTransformationDirectory(Geodesy.transformation.NADCON),
                    System.IO.Path.GetFileNameWithoutExtension(datumShift.NadConPath) + ".laa");
                info.DatumshiftFileName = GetFixedSizeArray(nadconFilePath, STRING255);

            }
            else
            {
                // Direction is set to 1 only in this seven-parameter branch.
                info.Direction = 1;
                info.TranslationX = datumShift.TranslationX_m;
                info.TranslationY = datumShift.TranslationY_m;
                info.TranslationZ = datumShift.TranslationZ_m;
                // Rotations arrive in arc seconds and go out in radians through Geometry.sec2rad.
                info.RotationX = Geometry.sec2rad(datumShift.RotationX_sec);
                info.RotationY = Geometry.sec2rad(datumShift.RotationY_sec);
                info.RotationZ = Geometry.sec2rad(datumShift.RotationZ_sec);
                // Parts per million become a plain fraction, so 2.5 ppm gives 0.0000025.
                info.ScaleFactor = datumShift.Scale_PPM * 0.000001;
            }
            return info;
        }

        public TransformationConnectionBridge()
        {
        }

        private TransformationConnectionBridge(IntPtr transformationPtr)
		{
            _calcLibPtr = transformationPtr;
        }

        /// <summary>
        /// Scales degrees to radians, lets the library transform in place with a dummy height of 0
        /// that is then discarded, and scales the result back; (10, 50) degrees goes in as about
        /// (0.1745, 0.8727) radians.
        /// </summary>
        public EVector2D ForwardTransformation_deg(EVector2D lonlat, ref int status)
        {
            double height = 0;
            var aaa = lonlat * (System.Math.PI / 180.0);
            ForwardTransformation(_calcLibPtr, ref aaa.x, ref aaa.y, ref height, ref status);
            
            return new EVector2D(aaa.x, aaa.y) * (180.0/System.Math.PI);

        }
        public EVector2D ReverseTransformation_deg(EVector2D lonlat, ref int status)
        {
            double height = 0;
            var aaa = lonlat * (System.Math.PI / 180.0);
            ReverseTransformation(_calcLibPtr, ref aaa.x, ref aaa.y, ref height, ref status);

            return aaa* (180.0 / System.Math.PI);

        }
        /// <summary>
        /// Only X and Y are converted between degrees and radians; Z goes to the library and comes
        /// back unscaled.
        /// </summary>
        public EVector3D ForwardTransformation_deg(EVector3D lonlat, ref int status)
        {
            var aaa = new EVector3D(lonlat.X * (System.Math.PI / 180.0), lonlat.Y * (System.Math.PI / 180.0), lonlat.Z);
            ForwardTransformation(_calcLibPtr, ref aaa.x, ref aaa.y, ref aaa.z, ref status);

            return new EVector3D(aaa.X * (180.0 / System.Math.PI), aaa.Y * (180.0 / System.Math.PI), aaa.Z);

        }
        public EVector3D ReverseTransformation_deg(EVector3D lonlat, ref int status)
        {
            var aaa = new EVector3D(lonlat.X * (System.Math.PI / 180.0), lonlat.Y * (System.Math.PI / 180.0), lonlat.Z);
            ReverseTransformation(_calcLibPtr, ref aaa.x, ref aaa.y, ref aaa.z, ref status);

            return new EVector3D(aaa.X * (180.0 / System.Math.PI), aaa.Y * (180.0 / System.Math.PI), aaa.Z);

        }
        /// <summary>
        /// These overloads hand the coordinates over unchanged, so callers supply angles as
        /// radians, the form the _deg overloads produce.
        /// </summary>
        public EVector2D ForwardTransformation(EVector2D lonlat, ref int status)
        {
            double height = 0;
            ForwardTransformation(_calcLibPtr, ref lonlat.x, ref lonlat.y, ref height, ref status);
            return lonlat;
        }
        public EVector3D ForwardTransformation(EVector3D lonlat, ref int status)
        {
            ForwardTransformation(_calcLibPtr, ref lonlat.x, ref lonlat.y, ref lonlat.z, ref status);
            return lonlat;
        }

        /// <summary>
        /// The 2D reverse call mirrors the forward one, passing a height of 0 and discarding what
        /// comes back.
        /// </summary>
        public EVector2D ReverseTransformation(EVector2D lonlat, ref int status)
        {
            double height = 0;
            ReverseTransformation(_calcLibPtr, ref lonlat.x, ref lonlat.y, ref height, ref status);
            return lonlat;
        }

        public EVector3D ReverseTransformation(EVector3D lonlat, ref int status)
        {
            ReverseTransformation(_calcLibPtr, ref lonlat.x, ref lonlat.y, ref lonlat.z, ref status);
            return lonlat;
        }
    }
}
