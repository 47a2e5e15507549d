using System.Runtime.InteropServices;

namespace NaviSuiteCommunication
{
    /// <summary>
    /// A projection as the navigation suite describes it: an EPSG code when it has one, else the
    /// ellipsoid (semi-major axis in metres, inverse flattening) and the projection's type, name
    /// and parameters (origin longitude and latitude and the standard parallels in degrees, false
    /// easting and northing in metres, scale, UTM zone).
    /// </summary>
    public struct ProjectionInfoType
    {
        public int EPSG;
        public string EllipsoidName;
        public double SemiMajorAxis;
        public double InverseFlattening;
        public byte ProjectionType;
        public string ProjectionName;
        public double OrgLambda;
        public double OrgPhi;
        public double OrgEasting;
        public double OrgNorthing;
        public double OrgScale;
        public double FirstParallel;
        public double SecondParallel;
        public int UTMzone;
    }

    /// <summary>
    /// A datum shift: its method, translations (metres), rotations (radians) and scale as a
    /// unity-based factor (1e-6 is one ppm).
    /// </summary>
    public struct DatumShift
    {
        public dateshift method;
        public double Tx;
        public double Ty;
        public double Tz;
        public double Rx;
        public double Ry;
        public double Rz;
        public double PPM_unity;
    }

    /// <summary>
    /// The projection block (the first 256 bytes) of the geodesy package of the version 9.0
    /// online link. No file shows this layout; it is this program's own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct ProjEllip9_0
    {
        public int EPSG;
        private fixed byte _ellipsoidName[64];
        public double SemiMajorAxis;
        public double InverseFlattening;
        public byte ProjectionType;
        private fixed byte _projectionName[64];
        public double OrgLambda;
        public double OrgPhi;
        public double OrgEasting;
        public double OrgNorthing;
        public double OrgScale;
        public double FirstParallel;
        public double SecondParallel;
        public int UTMzone;

        public string EllipsoidName
        {
            get { fixed (byte* p = _ellipsoidName) return MarshalUtils.AnsiBufferToString(p, 64); }
        }

        public string ProjectionName
        {
            get { fixed (byte* p = _projectionName) return MarshalUtils.AnsiBufferToString(p, 64); }
        }

        public ProjectionInfoType GetProjectionInfoType()
        {
            return new ProjectionInfoType
            {
                EPSG = EPSG,
                EllipsoidName = EllipsoidName,
                SemiMajorAxis = SemiMajorAxis,
                InverseFlattening = InverseFlattening,
                ProjectionType = ProjectionType,
                ProjectionName = ProjectionName,
                OrgLambda = OrgLambda,
                OrgPhi = OrgPhi,
                OrgEasting = OrgEasting,
                OrgNorthing = OrgNorthing,
                OrgScale = OrgScale,
                FirstParallel = FirstParallel,
                SecondParallel = SecondParallel,
                UTMzone = UTMzone
            };
        }
    }

    /// <summary>
    /// The datum shift block (after the projection block) of the version 9.0 geodesy package: the
    /// method, the seven parameters and the shift's file or name (ASCII, zero padded). No file
    /// shows this layout; it is this program's own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Datumshift9_0
    {
        public int Method;
        public double Tx;
        public double Ty;
        public double Tz;
        public double Rx;
        public double Ry;
        public double Rz;
        public double PPM_unity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] DatumshiftNameEx;

        public DatumShift GetDatumShift()
        {
            return new DatumShift { method = (dateshift)Method, Tx = Tx, Ty = Ty, Tz = Tz, Rx = Rx, Ry = Ry, Rz = Rz, PPM_unity = PPM_unity };
        }
    }
}
