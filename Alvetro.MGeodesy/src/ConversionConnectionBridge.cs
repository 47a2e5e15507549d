/*
 * Builds a native conversion object in GeodesyCalculationBridge.dll from either an
 * AlvetroReferenceSystem or an EPSG ellipsoid and conversion pair, then wraps its handle for
 * coordinate conversions. Both Create overloads fill a sequential ConversionInformation struct
 * with names, ellipsoid axes, a numeric projection type and origin parameters, and pass it to
 * CreateBridge, which calls CreateConversion and keeps the returned pointer. Each conversion
 * method then forwards to the native functions with that handle. The _deg variants convert degrees
 * to radians on the way in and back on the way out, and any Z value is carried over unchanged.
 * Only instances returned by Create hold a handle, and Create returns null when the native call
 * fails or throws.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy.EPSG;
using Ellipsoid = Alvetro.MGeodesy.EPSG.Ellipsoid;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using static System.Reflection.BindingFlags;

namespace Alvetro.MGeodesy
{
  /// <summary>
  /// ComConnection connects to an instance of MGeodesy.dll
  /// 
  /// ComConnection owns a MGeodesy.dll instance in memory, and will
  /// clean up the memory in it is released or if it falls out of scope
  /// 
  /// ComConnection is used to instantiate and set up the ProjInformationType struct used by MGeodesy.dll
  /// as well as make internal logic and data conversion for both 8-bit strings and also data structure
  /// conversion in 64-bit mode
  /// </summary>  
  public class ConversionConnectionBridge
  {

    /// <summary>
    /// Pointer to externally loaded native instance
    /// </summary>
    private readonly IntPtr _calcLibPtr;
    /// <summary>
    /// Name buffers hold 80 characters plus one final element that GetFixedSizeArray always leaves
    /// as zero, acting as a terminator.
    /// </summary>
    const int STRING80 = 81;
    const int STRING255 = 256;

    /// <summary>
    /// CreateConversion reads this struct by position, so field order, types and buffer sizes
    /// define the memory layout it receives. With CharSet.None, the char arrays marshal like
    /// CharSet.Ansi, one byte per element.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None)]
    struct ConversionInformation
    {
      public double SemiMajorAxis;
      public double InverseFlattening;
      /// <summary>
      /// Filled either by casting the reference system's projection type or from the codes that
      /// MapProjectionType returns.
      /// </summary>
      public byte ProjectionType;
      public double OrgScale;
      /// <summary>
      /// These two fields carry different quantities per method. The Hotine Oblique Mercator
      /// variants store the azimuth of the initial line here and the rectified-to-skew angle in
      /// SecondParallel.
      /// </summary>
      public double FirstParallel;
      public double SecondParallel;
      public double OrgLambda;
      public double OrgPhi;
      public double OrgEasting;
      public double OrgNorthing;
      /// <summary>
      /// Set only on the EPSG path, from myConversion.UTM_Zone. The AlvetroReferenceSystem path
      /// leaves it at 0.
      /// </summary>
      public byte UTMzone;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = STRING80)]
      public char[] EllipsoidName;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = STRING80)]
      public char[] ProjectionName;
      public short EPSG;
    };

    /// <summary>
    /// Returns the native object handle. CreateBridge treats IntPtr.Zero as failure.
    /// requestedEngine receives Create's engine argument, which defaults to 0.
    /// </summary>
    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CreateConversion(
        ref ConversionInformation projInfo,
        int requestedEngine = 0);

    /// <summary>
    /// pObj is the handle from CreateConversion. Every wrapper in this class passes longitude and
    /// latitude to this call in radians.
    /// </summary>
    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void LL2EN(IntPtr pObj, double lon, double lat, out double E, out double N);

    /// <summary>
    /// Yields longitude and latitude in radians, which is why the degree wrappers multiply the
    /// result by RAD2DEG.
    /// </summary>
    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void EN2LL(IntPtr pObj, double E, double N, out double lon, out double lat);

    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern double EMeridianConvergence(IntPtr pObj, double lon, double lat);

    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern double EPointScaleFactor(IntPtr pObj, double lon, double lat);

    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern double ELineScaleFactor(IntPtr pObj, double E0, double N0, double H0, double E1, double N1, double H1);

    /// <summary>
    /// The BStr return attribute makes the marshaler build the managed string from the BSTR the
    /// native side returns.
    /// </summary>
    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.BStr)]
    static extern string GetShortDescription(IntPtr pObj);

    [DllImport("GeodesyCalculationBridge.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.BStr)]
    static extern string GetLongDescription(IntPtr pObj);

    /// <summary>
    /// Set up ComConnection for external use
    /// </summary>
    public ConversionConnectionBridge() { }

    /// <summary>
    /// Private set up ComConnection for external use given a ret systeem
    /// </summary>
    /// <param name="geodesyBridgePtr">Pointer to geodesy in memory</param>
    private ConversionConnectionBridge(IntPtr geodesyBridgePtr) =>
        _calcLibPtr = geodesyBridgePtr;

    /// <summary>
    /// Create native ComConnection with createConversion using inputs
    ///</summary>
    public static ConversionConnectionBridge Create(AlvetroReferenceSystem erfs, int engine = 0) =>
      CreateBridge(convertERFS_ToProjInformationType(ref erfs), engine);

    /// <summary>
    /// Public interface for setting up ProjInformationType on epsg driven ComConnection
    /// </summary>
    public static ConversionConnectionBridge Create(Ellipsoid myEllipsoid, EPSG.Conversion myConversion, int engine = 0) =>
      CreateBridge(convertEPSGStructure_ToProjInformationType(ref myEllipsoid, ref myConversion), engine);

    /// <summary>
    /// Shared method for creating instance of ComConnection
    /// </summary>
    private static ConversionConnectionBridge CreateBridge(ConversionInformation myConversion, int engine)
    {
      // A missing DLL or entry point surfaces as an exception from the P/Invoke call. It is
      // swallowed, so callers get the same null result as for a zero handle.
      try
      {
        var ptr = CreateConversion(ref myConversion, engine);

        // A zero handle falls through to the null return.
        if (ptr != IntPtr.Zero)
        {
          return new ConversionConnectionBridge(ptr);
        }
      }
      catch (System.Exception)
      {
      }

      // Callers of either Create overload must check for null before using the bridge.
      return null;
    }

    /// <summary>
    /// Convert info from AlvetroReferenceSystem structure to MGLibs bridge specific ProjInformation
    /// </summary>
    static ConversionInformation convertERFS_ToProjInformationType(ref AlvetroReferenceSystem erfs)
    {
      // Origin latitude, origin longitude and both standard parallels are converted from degrees
      // to radians, for example 9 degrees becomes about 0.157. Easting, northing and scale are
      // copied as they are. UTMzone and EPSG keep their default of 0.
      ConversionInformation m = new ConversionInformation
      {
        EllipsoidName = GetFixedSizeArray(erfs.Ellipsoid.Name, STRING80),
        SemiMajorAxis = erfs.Ellipsoid.SemiMajor,
        InverseFlattening = erfs.Ellipsoid.InverseFlattening,

        ProjectionName = GetFixedSizeArray(erfs.Projection.Name, STRING80),
        ProjectionType = (byte)erfs.Projection.ProjectionType,
        OrgPhi = erfs.Projection.Latitude * Geometry.DEG2RAD,
        OrgLambda = erfs.Projection.Longitude * Geometry.DEG2RAD,
        FirstParallel = erfs.Projection.FirstParallel * Geometry.DEG2RAD,
        SecondParallel = erfs.Projection.SecondParallel * Geometry.DEG2RAD,
        OrgEasting = erfs.Projection.Easting,
        OrgNorthing = erfs.Projection.Northing,
        OrgScale = erfs.Projection.Scale
      };
      return m;
    }

    /// <summary>
    /// Convert info from ConversionParameters to the MGLib bridge specific ProjInformation
    /// </summary>
    static ConversionInformation convertEPSGStructure_ToProjInformationType(ref Ellipsoid myEllipsoid, ref EPSG.Conversion myConversion)
    {
      // Any field not assigned for the chosen method stays 0. Parameter values are copied as
      // stored, with no degree-to-radian conversion here, unlike
      // convertERFS_ToProjInformationType.
      var m = new ConversionInformation();
      m.EllipsoidName = GetFixedSizeArray(myEllipsoid.Name, STRING80);
      m.SemiMajorAxis = myEllipsoid.SemiMajor;
      m.InverseFlattening = myEllipsoid.InverseFlattening;

      m.ProjectionName = GetFixedSizeArray(myConversion.Name, STRING80);
      // The type code is computed from the method and parameters before the switch, and the switch
      // does not change it.
      m.ProjectionType = MapProjectionType(myConversion);
      // For a method with no case below, every projection parameter stays 0. Only names, axes,
      // type code and UTM zone get filled.
      switch (myConversion.Method)
      {

        // These five methods share the longitude, scale, false easting and false northing lookups
        // below. The inner switch decides only what goes into FirstParallel and OrgPhi.
        case MethodCode.Lambert_Conic_Conformal_1SP:
        case MethodCode.Mercator_A:
        case MethodCode.Mercator_B:
        case MethodCode.TransverseMercator: // Transverse Mercator
        case MethodCode.Oblique_Stereographic:
          switch (myConversion.Method)
          {
            // Mercator_A places the latitude of natural origin in FirstParallel and fixes the
            // origin latitude at 0.
            case MethodCode.Mercator_A:
              m.FirstParallel = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_natural_origin).Value;
              m.OrgPhi = 0.0;
              break;
            // Mercator_B uses the first standard parallel both as FirstParallel and as origin
            // latitude.
            case MethodCode.Mercator_B:
              m.FirstParallel = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_1st_standard_parallel).Value;
              m.OrgPhi = m.FirstParallel;
              break;
            case MethodCode.Lambert_Conic_Conformal_1SP:
              m.FirstParallel = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_natural_origin).Value;
              m.OrgPhi = m.FirstParallel;
              break;
            // Here the natural origin latitude becomes the origin, and FirstParallel is set to 0.
            case MethodCode.TransverseMercator:
            case MethodCode.Oblique_Stereographic:
              m.OrgPhi = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_natural_origin).Value;
              m.FirstParallel = 0.0;
              break;
          }

          m.OrgLambda = myConversion.Parameters.Find(x => x.Code == ParameterCode.longitude_of_natural_origin).Value;

          // For Mercator_B the scale is fixed at 1.0. The other four methods read the scale factor
          // at natural origin.
          if (myConversion.Method == MethodCode.Mercator_B)
          {
            m.OrgScale = 1.0;
          }
          else
          {
            // EPSG Guidence Note 7-2 page 67
            m.OrgScale = myConversion.Parameters.Find(x => x.Code == ParameterCode.scale_factor_at_natural_origin).Value;
          }

          m.OrgEasting = myConversion.Parameters.Find(x => x.Code == ParameterCode.false_easting).Value;
          m.OrgNorthing = myConversion.Parameters.Find(x => x.Code == ParameterCode.false_northing).Value;

          break;

        // Two-parallel Lambert reads the false-origin parameters and both standard parallels, and
        // fixes the scale at 1.0.
        case MethodCode.Lambert_Conic_Conformal_2SP:
          m.OrgPhi = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_false_origin).Value;
          m.OrgLambda = myConversion.Parameters.Find(x => x.Code == ParameterCode.longitude_of_false_origin).Value;
          m.FirstParallel = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_1st_standard_parallel).Value;
          m.SecondParallel = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_2nd_standard_parallel).Value;
          m.OrgEasting = myConversion.Parameters.Find(x => x.Code == ParameterCode.easting_at_false_origin).Value;
          m.OrgNorthing = myConversion.Parameters.Find(x => x.Code == ParameterCode.northing_at_false_origin).Value;
          m.OrgScale = 1.0;
          break;
        // These three methods set no scale or parallels, so OrgScale, FirstParallel and
        // SecondParallel stay 0.
        case MethodCode.Cassini_Soldner:
        case MethodCode.American_Polyconic:
        case MethodCode.Lambert_Azimuthal_Equal_Area:
          m.OrgPhi = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_natural_origin).Value;
          m.OrgLambda = myConversion.Parameters.Find(x => x.Code == ParameterCode.longitude_of_natural_origin).Value;
          m.OrgEasting = myConversion.Parameters.Find(x => x.Code == ParameterCode.false_easting).Value;
          m.OrgNorthing = myConversion.Parameters.Find(x => x.Code == ParameterCode.false_northing).Value;
          break;
        // Both Hotine variants share centre, scale and angle lookups. They differ only in which
        // parameters supply the easting and northing offsets.
        case MethodCode.Hotine_Oblique_Mercator_A:
        case MethodCode.Hotine_Oblique_Mercator_B:
          m.OrgPhi = myConversion.Parameters.Find(x => x.Code == ParameterCode.latitude_of_projection_centre).Value;
          m.OrgLambda = myConversion.Parameters.Find(x => x.Code == ParameterCode.longitude_of_projection_centre).Value;
          m.OrgScale = myConversion.Parameters.Find(x => x.Code == ParameterCode.scale_factor_on_initial_line).Value;
          m.FirstParallel = myConversion.Parameters.Find(x => x.Code == ParameterCode.azimuth_of_initial_line).Value;
          m.SecondParallel = myConversion.Parameters.Find(x => x.Code == ParameterCode.angle_from_rectified_to_skew_grid).Value;
          switch (myConversion.Method)
          {
            case MethodCode.Hotine_Oblique_Mercator_A:
              m.OrgEasting = myConversion.Parameters.Find(x => x.Code == ParameterCode.false_easting).Value;
              m.OrgNorthing = myConversion.Parameters.Find(x => x.Code == ParameterCode.false_northing).Value;
              break;
            case MethodCode.Hotine_Oblique_Mercator_B:
              m.OrgEasting = myConversion.Parameters.Find(x => x.Code == ParameterCode.easting_at_projection_centre).Value;
              m.OrgNorthing = myConversion.Parameters.Find(x => x.Code == ParameterCode.northing_at_projection_centre).Value;
              break;
          }
          break;
      }
      // The zone is copied for every method, including ones with no case above.
      m.UTMzone = myConversion.UTM_Zone;
      return m;
    }

    /// <summary>
    /// Maps projection type for transformed EPSG input
    /// </summary>
    static byte MapProjectionType(IConversion myConversion)
    {
      // Cassini_Soldner, Lambert_Azimuthal_Equal_Area and any other method without a case return
      // 0.
      switch (myConversion.Method)
      {
        case MethodCode.TransverseMercator:
          // A Transverse Mercator conversion that is not UTM gets 0, the same as an unmapped
          // method.
          if (!myConversion.IsUTM)
          {
            return 0;
          }
          // The hemisphere is read from false northing. A value of 0 gives 5, any other value (for
          // example 10000000) gives 6, and a missing parameter gives 0.
          var tmp = myConversion.Parameters.Find(x => x.Code == ParameterCode.false_northing);

          if (tmp == null)
          {
            return 0;
          }
          bool isNorth = tmp.Value == 0;
          return (byte)(isNorth ? 5 : 6);
        case MethodCode.Mercator_A:
          return 18;
        case MethodCode.Mercator_B:
          return 1;
        case MethodCode.Hotine_Oblique_Mercator_A:
          return 16;
        case MethodCode.Hotine_Oblique_Mercator_B:
          return 17;
        case MethodCode.Lambert_Conic_Conformal_1SP:
          return 12;
        case MethodCode.Lambert_Conic_Conformal_2SP:
          return 11;
        case MethodCode.American_Polyconic:
          return 15;
        case MethodCode.Oblique_Stereographic:
          return 4;
      }

      return 0;
    }

    /// <summary>
    /// Always returns exactly len elements and copies at most len - 1 characters, so the last
    /// element stays '\0'. Null input yields all zeros. With len 81, "WGS 84" fills 6 elements
    /// followed by 75 zeros, and a 100-character name is cut to its first 80.
    /// </summary>
    static char[] GetFixedSizeArray(string input, int len)
    {
      if (input == null)
        input = "";
      char[] charArray = input.ToCharArray();
      char[] fixedSizeArray = new char[len];
      Array.Copy(
        charArray,
        fixedSizeArray,
        Math.Min(charArray.Length, len - 1)
        );
      return fixedSizeArray;
    }

    /// <summary>
    /// Get Meridian Convergence in location [radians]
    /// </summary>
    public double MeridianConvergence(EVector3D lonLat_deg)
    {
      // Multiplying the vector scales all components, but only X (longitude) and Y (latitude)
      // reach the native call.
      var v_rad = lonLat_deg * Geometry.DEG2RAD;
      return EMeridianConvergence(_calcLibPtr, v_rad.X, v_rad.Y);
    }

    /// <summary>
    /// Get scale factor in location [meterPerMeter]
    /// </summary>
    public double PointScaleFactor(EVector3D lonLat_deg)
    {
      var v_rad = lonLat_deg * Geometry.DEG2RAD;
      return EPointScaleFactor(_calcLibPtr, v_rad.X, v_rad.Y);
    }

    /// <summary>
    /// Get lonLat in Latitude Longitude Altitude from East North Altitude Coordinates [Degrees]
    /// </summary>
    public EVector3D EN2LonLat_deg(EVector3D en_m)
    {
      // Z is assigned after the RAD2DEG multiplication so the altitude is passed through unscaled.
      EN2LL(_calcLibPtr, en_m.X, en_m.Y, out var lon, out var lat);
      var retval = new EVector3D(lon, lat, 0.0) * Geometry.RAD2DEG;
      retval.z = en_m.Z;
      return retval;
    }

    /// <summary>
    /// Get lonLat in Latitude Longitude from East North Coordinates [Degrees]
    /// </summary>
    public EVector2D EN2LonLat_deg(EVector2D en_m)
    {
      EN2LL(_calcLibPtr, en_m.x, en_m.y, out var lon, out var lat);
      // Both native outputs are converted to degrees.
      return new EVector2D(lon, lat) * Geometry.RAD2DEG;
    }

    /// <summary>
    /// Get EastNorth from LonLat [Deg] --> [Meters]
    /// </summary>
    public EVector3D LonLat2EN_m(EVector3D lonLat_deg)
    {
      // The scaled vector is used only for X and Y. Z comes from the original input so the
      // altitude is not multiplied by DEG2RAD.
      var lonLat_rad = lonLat_deg * Geometry.DEG2RAD;
      LL2EN(_calcLibPtr, lonLat_rad.X, lonLat_rad.Y, out var e, out var n);
      return new EVector3D(e, n, lonLat_deg.Z);
    }

    /// <summary>
    /// Get EastNorth from LonLat [Deg] --> [Meters]
    /// </summary>
    public EVector2D LonLat2EN_m(EVector2D lonLat_deg)
    {
      // Each component is scaled on its own, since no Z value is involved.
      LL2EN(_calcLibPtr, lonLat_deg.x * Geometry.DEG2RAD, lonLat_deg.y * Geometry.DEG2RAD, out var e, out var n);
      return new EVector2D(e, n);
    }

    /// <summary>
    /// Get EastNorth Coordinates from Latitude Longitude [Radians]
    /// </summary>
    public EVector2D LonLat2EN(EVector2D lonLat_rad)
    {
      // The input is already in radians and is passed on without conversion. This is the radian
      // counterpart of LonLat2EN_m.
      LL2EN(_calcLibPtr, lonLat_rad.x, lonLat_rad.y, out var e, out var n);
      return new EVector2D(e, n);
    }

    /// <summary>
    /// Get EastNorthAlt from GeoCoord
    /// </summary>
    public EVector3D LonLat2EN(EVector3D lonLat_rad)
    {
      LL2EN(_calcLibPtr, lonLat_rad.X, lonLat_rad.Y, out var e, out var n);
      // Z is copied through unchanged as the altitude.
      return new EVector3D(e, n, lonLat_rad.Z);
    }

    /// <summary>
    /// Get lonLat in Lat Lon from East North Coordinates
    /// </summary>
    public EVector3D EN2LonLat(EVector3D en)
    {
      EN2LL(_calcLibPtr, en.X, en.Y, out var lon, out var lat);
      // The result is multiplied by RAD2DEG, so this 3D overload returns degrees. The 2D EN2LonLat
      // overload returns the native values unscaled.
      var retval = new EVector3D(lon, lat, 0.0) * Geometry.RAD2DEG;
      // Z is set after the scaling so the altitude is not multiplied.
      retval.z = en.Z;
      return retval;
    }

    /// <summary>
    /// Get lonLat in Lat Lon from East North Coordinates
    /// </summary>
    public EVector2D EN2LonLat(EVector2D en)
    {
      EN2LL(_calcLibPtr, en.x, en.y, out var lon, out var lat);
      // Returns the native output unscaled, in radians, matching the radian input of
      // LonLat2EN(EVector2D).
      return new EVector2D(lon, lat);
    }

    /// <summary>
    /// Get Meridian Convergence in location [radians]
    /// </summary>
    public double Convergence(EVector3D lonLat_rad) => EMeridianConvergence(_calcLibPtr, lonLat_rad.X, lonLat_rad.Y);

    /// <summary>
    /// Get scale factor in location [meterPerMeter]
    /// </summary>
    public double ScaleFactor(EVector3D lonLat_rad) => EPointScaleFactor(_calcLibPtr, lonLat_rad.X, lonLat_rad.Y);
  }
}
