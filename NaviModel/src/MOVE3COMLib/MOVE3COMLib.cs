/*
 * Declares COM interop views through which managed code reads and writes survey point values and
 * fetches test, reliability, ellipse and covariance figures from an unmanaged component. Each
 * interface is matched to the COM object by its Guid, and each member call is forwarded into the
 * unmanaged implementation. Single values travel as properties, while grouped results come back
 * through ref parameters that one call fills in. ISurveyPointGrid2 adds one method to
 * ISurveyPointGrid, so a caller needing it must obtain that interface from the same object.
 */
namespace MOVE3COMLib;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// With ComImport and TypeIdentifier the interface is identified by its Guid rather than by its
/// managed name. Members are called through vtable slots in declaration order, so reordering,
/// inserting or removing members shifts every later slot and breaks calls.
/// </summary>
[ComImport]
[Guid("D10EDD27-089B-4545-AB7B-689985DC2579")]
[TypeIdentifier]
public interface ISurveyPointGrid : ISurveyPoint
{
    [DispId(1)]
    string StationName
    {
        // The getter and setter share one DispId, so late-bound callers reach both through a
        // single dispatch id. The string crosses the boundary as a COM BSTR in both directions.
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set;
    }

    [DispId(21)]
    move3DeselectionType Deselection { [MethodImpl(MethodImplOptions.InternalCall), DispId(21)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(21)] [param: In] set; }

    [DispId(22)]
    double GeoidHeight { [MethodImpl(MethodImplOptions.InternalCall), DispId(22)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(22)] [param: In] set; }

    [DispId(23)]
    double DeflectionE { [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] [param: In] set; }

    [DispId(24)]
    double DeflectionN { [MethodImpl(MethodImplOptions.InternalCall), DispId(24)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(24)] [param: In] set; }

    [DispId(25)]
    move3FixedType DeflectionFixed { [MethodImpl(MethodImplOptions.InternalCall), DispId(25)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(25)] [param: In] set; }

    [DispId(26)]
    double IdealCE { [MethodImpl(MethodImplOptions.InternalCall), DispId(26)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(26)] [param: In] set; }

    [DispId(27)]
    double IdealHI { [MethodImpl(MethodImplOptions.InternalCall), DispId(27)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(27)] [param: In] set; }

    [DispId(28)]
    string FeatureCode
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(28)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall), DispId(28)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set;
    }

    /// <summary>
    /// Because the parameters are ref and marked In, Out, callers must pass assigned variables.
    /// Their starting values are also sent, and the component writes the results back into them.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(32)]
    void GetStandardEllipses([In, Out] ref double SemiMajorAxis, [In, Out] ref double SemiMinorAxis, [In, Out] ref double Orientation);

    [DispId(34)]
    double RadiusCriterionCircle { [MethodImpl(MethodImplOptions.InternalCall), DispId(34)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(34)] [param: In] set; }

    [DispId(35)]
    double SdAdjustedHeight { [MethodImpl(MethodImplOptions.InternalCall), DispId(35)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(35)] [param: In] set; }

    /// <summary>
    /// CoordinateType selects which coordinate the three returned figures belong to, so results for
    /// several coordinates need one call each.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(36)]
    void GetWTest([In] move3CoordinateType CoordinateType, [In, Out] ref double WTest, [In, Out] ref double Factor, [In, Out] ref double EstimatedError);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(38)]
    void GetInternalReliability([In] move3CoordinateType CoordinateType, [In, Out] ref double Mdb, [In, Out] ref double Bnr);

    /// <summary>
    /// Going by their names, the six refs are the upper triangle of a symmetric 3x3 matrix, read
    /// column by column: Var1; then Covar12 and Var2; then Covar13, Covar23 and Var3.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(40)]
    void GetCovarianceMatrix([In, Out] ref double Var1, [In, Out] ref double Covar12, [In, Out] ref double Var2, [In, Out] ref double Covar13, [In, Out] ref double Covar23, [In, Out] ref double Var3);

    [DispId(0x60040000)]
    double Easting { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040000)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040000)] [param: In] set; }

    [DispId(0x60040002)]
    double Northing { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040002)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040002)] [param: In] set; }

    [DispId(0x60040004)]
    double Height { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040004)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040004)] [param: In] set; }

    [DispId(0x60040006)]
    move3FixedType FixedPosition { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040006)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040006)] [param: In] set; }

    [DispId(0x60040008)]
    move3FixedType FixedHeight { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040008)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040008)] [param: In] set; }

    [DispId(0x6004000A)]
    double SdEasting { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6004000A)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6004000A)] [param: In] set; }

    [DispId(0x6004000C)]
    double SdNorthing { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6004000C)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6004000C)] [param: In] set; }

    [DispId(0x6004000E)]
    double SdHeight { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6004000E)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6004000E)] [param: In] set; }

    /// <summary>
    /// Adjusted values come back through refs together with Dimension and Type. They are separate
    /// from the settable Easting, Northing and Height properties above.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040010)]
    void GetAdjustedCoordinates([In, Out] ref double Easting, [In, Out] ref double Northing, [In, Out] ref double Height, [In, Out] ref int Dimension, [In, Out] ref move3StationType Type);

    /// <summary>
    /// One call returns the test value, its factor, Dimension and three estimated errors. Callers
    /// need six assigned locals even when they only want a few of them.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040012)]
    void GetTTest([In, Out] ref double TTest, [In, Out] ref double Factor, [In, Out] ref int Dimension, [In, Out] ref double EstimatedErrorEasting, [In, Out] ref double EstimatedErrorNorthing, [In, Out] ref double EstimatedErrorHeight);
}
/// <summary>
/// Casting a COM object to this interface triggers a QueryInterface for this Guid. If the object
/// does not implement it, the cast throws InvalidCastException, so callers may need to fall back to
/// ISurveyPointGrid.
/// </summary>
[ComImport]
[TypeIdentifier]
[Guid("392C5AA4-7D6A-4E59-AF9E-E941C9EF0FD4")]
public interface ISurveyPointGrid2 : ISurveyPointGrid
{
    [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60050000)]
    void GetExternalReliability([In, Out] ref double ExtLatitude, [In, Out] ref double ExtLongitude, [In, Out] ref double ExtHeight);
}

[ComImport]
[TypeIdentifier]
[Guid("640F5237-BD57-44B9-B61D-DFC16080D34B")]
public interface ISurveyRelativeEllipse : ISurveyDataObject
{
    /// <summary>
    /// This DispId is the same as the one on GetTestSummary. That does not clash, because dispatch
    /// ids are scoped to the interface that declares them.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030000)]
    void GetRelativeEllipse([In, Out] ref int FromPoint, [In, Out] ref int ToPoint, [In, Out] ref double A, [In, Out] ref double B, [In, Out] ref double Phi, [In, Out] ref double R, [In, Out] ref double Hgt);
}
[ComImport]
[Guid("E3901459-8559-408F-B642-C2BF7D35D291")]
[TypeIdentifier]
public interface ISurveyTestSummary : ISurveyDataObject
{
    /// <summary>
    /// One call fills all eight refs. The integer and double outputs must be read together after
    /// the call, because no property exposes them separately.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030000)]
    void GetTestSummary([In, Out] ref int nRecord, [In, Out] ref int nType, [In, Out] ref int nNumber, [In, Out] ref int nDimension, [In, Out] ref double dTest, [In, Out] ref double dFactor, [In, Out] ref double dRedundancy, [In, Out] ref double dEstError);
}
