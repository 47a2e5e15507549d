/*
 * Declares managed views of COM interfaces so .NET code can drive an external survey-adjustment
 * component: configuration settings, adjustment statistics, a collection of survey data objects
 * and two specific kinds of those objects. Each interface is marked ComImport with a fixed Guid,
 * so the runtime matches a COM object to it by that interface id. Every member is InternalCall, so
 * it has no managed body and each call is forwarded to the COM object. The configuration
 * interfaces extend one another in a chain, and ISurveyDataSnoopingSummary and ISurveyPoint both
 * derive from ISurveyDataObject, the element type the collection hands out.
 */
namespace MOVE3COMLib
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Dispatch ids here run from 0x3a to 0x3f, and the numbering continues upward in IMOVE3Config5
    /// and IMOVE3Config6. Calls on a ComImport interface are bound by member order, so inserting or
    /// reordering members in any interface of this chain changes which COM entry a call reaches.
    /// </summary>
    [ComImport, Guid("13DFEBEB-6403-42A8-ADEF-3651940A7A19")]
    public interface IMOVE3Config4 : IMOVE3Config3
    {
        /// <summary>
        /// Each accessor repeats the property's DispId, so late-bound access and early-bound access
        /// through this interface reach the same COM property.
        /// </summary>
        [DispId(0x3a)]
        move3DataSnooping DataSnooping { [DispId(0x3a), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x3a), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        /// <summary>
        /// Nothing on the managed side relates the high and low F-test values; any check on them is
        /// left to the COM object.
        /// </summary>
        [DispId(0x3b)]
        double DataSnoopingFTestHigh { [DispId(0x3b), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x3b), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(60)]
        double DataSnoopingFTestLow { [DispId(60), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(60), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(0x3d)]
        int DataSnoopingMaxRemovals { [DispId(0x3d), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x3d), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(0x3e)]
        double DataSnoopingMinRedundancy { [DispId(0x3e), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x3e), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(0x3f)]
        move3COGO3Computation COGO3Computation { [DispId(0x3f), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x3f), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    [ComImport, Guid("4CBBAC01-AB19-465C-BBAC-2D6EC40AADEC")]
    public interface IMOVE3Config5 : IMOVE3Config4
    {
        /// <summary>
        /// IMOVE3Config5 adds only this one property on top of IMOVE3Config4.
        /// </summary>
        [DispId(0x40)]
        move3ProjectType ProjectType { [DispId(0x40), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x40), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    [ComImport, Guid("4BF7F437-7513-48B1-94E8-38D4AD2B4A67")]
    public interface IMOVE3Config6 : IMOVE3Config5
    {
        [DispId(0x41)]
        double LevelOfSignificanceShiftVector { [DispId(0x41), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x41), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        /// <summary>
        /// Strings cross the boundary as BSTR in both directions: the setter converts the managed
        /// string to a BSTR, and the getter turns the returned BSTR back into a managed string.
        /// </summary>
        [DispId(0x44)]
        string LinearUnitShortHeight { [DispId(0x44), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x44), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x45)]
        string LinearUnitLongHeight { [DispId(0x45), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x45), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(70)]
        double LinearUnitFactorHeight { [DispId(70), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(70), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(0x47)]
        int ShowDepth { [DispId(0x47), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x47), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    /// <summary>
    /// Declared with no base interface, so it stands apart from the configuration chain. Every
    /// property has both a getter and a setter, so these values are writable through this interface
    /// as well as readable.
    /// </summary>
    [ComImport, Guid("42BDCC39-B940-4718-B790-468173E9CFD0")]
    public interface IStatistics
    {
        [DispId(1)]
        int Unknowns { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(2)]
        int Observations { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(3)]
        int DegreesOfFreedom { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(4)]
        int Iterations { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(5)]
        double IterationsMaxCorrection { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(6)]
        double Alfa { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(7)]
        double Alfa2D { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(8)]
        double Alfa3D { [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(9)]
        double CriticalValueWTest { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(10)]
        double CriticalValueTTest2D { [DispId(10), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(10), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(11)]
        double CriticalValueTTest3D { [DispId(11), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(11), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(12)]
        double CriticalValueFTest { [DispId(12), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(12), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(13)]
        double FTest { [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(14)]
        move3ComputationType ComputationType { [DispId(14), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(14), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    [ComImport, Guid("B5154482-B544-4DD0-B8A7-C669D3B56B40")]
    public interface ISurveyDataObjectCollection : IEnumerable 
    {
        /// <summary>
        /// DispId 0 marks the indexer as the default member, so a late-bound call that indexes the
        /// collection reaches this getter. No bounds check happens in managed code.
        /// </summary>
        [DispId(0)]
        ISurveyDataObject this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
        /// <summary>
        /// Add takes a position as well as the object, and nothing here checks that Index lies
        /// within Count.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void Add([In] int Index, [In, MarshalAs(UnmanagedType.Interface)] ISurveyDataObject pSurveyDataObject);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void Clear();
    }

    [ComImport, Guid("DF967BC5-D776-4415-A111-AA87DFD66CBA")]
    public interface ISurveyDataSnoopingSummary : ISurveyDataObject
    {
        /// <summary>
        /// All nine arguments are ref, so C# requires each variable to be assigned before the call.
        /// Whatever the COM object writes into them is visible to the caller after the call
        /// returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030000)]
        void GetDataSnoopingSummary([In, Out] ref int nRecord, [In, Out] ref int nType, [In, Out] ref int nNumber, [In, Out] ref int nDimension, [In, Out] ref double dTest, [In, Out] ref double dFactor, [In, Out] ref double dRedundancy, [In, Out] ref double dEstError, [In, Out] ref double dFTest);
    }

    [ComImport, Guid("00545425-AD2B-475B-94D6-8AB46347C628")]
    public interface ISurveyPoint : ISurveyDataObject
    {
        /// <summary>
        /// The station name crosses the boundary as a BSTR in both directions, like the string
        /// properties of IMOVE3Config6.
        /// </summary>
        [DispId(1)]
        string StationName { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
