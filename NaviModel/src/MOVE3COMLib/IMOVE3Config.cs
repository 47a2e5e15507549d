/*
 * Declares a COM interface through which managed code reads and writes a COM object's settings as
 * properties, each with a get and a set accessor. Every accessor is marked InternalCall, so it has
 * no managed body; the runtime forwards the call to the COM object, and the DispId gives the
 * dispatch ID it is known by there. Strings travel as BSTRs, enum-typed settings as their
 * underlying integers, and numbers as plain doubles and ints. IMOVE3Config2 and IMOVE3Config3
 * extend this interface, so objects reached through them also offer these settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace MOVE3COMLib
{
    /// <summary>
    /// ComImport interfaces are identified by their Guid, so it must equal the COM interface's IID.
    /// TypeIdentifier marks the type for type equivalence, so the runtime treats an interface
    /// declared elsewhere with this same GUID as the same type. No interface type is given, so it
    /// defaults to dual. The order of the declared members then fixes the vtable slots, and
    /// reordering, inserting or removing a property moves every later call onto the wrong slot.
    /// </summary>
    [ComImport, Guid("A77C551E-CFC7-4364-AB9E-6323CAFAA427"), TypeIdentifier]
    public interface IMOVE3Config
    {
        /// <summary>
        /// The getter's BSTR result is converted by the interop marshaler into a managed string.
        /// The setter converts the assigned string into a BSTR for the call.
        /// </summary>
        [DispId(1)]
        string NetworkName { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// The value crosses as the enum's underlying integer. A number the COM side returns that
        /// no move3AdjDesign member names therefore still arrives as that raw value rather than
        /// failing.
        /// </summary>
        [DispId(2)]
        move3AdjDesign AdjustmentMode { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [param: In] set; }
        [DispId(3)]
        move3AngleUnit AngleUnit { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [param: In] set; }
        [DispId(4)]
        move3ApostVarFac ApplyApostVarFac { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [param: In] set; }
        [DispId(5)]
        move3AdjustmentPhase AdjustmentPhase { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [param: In] set; }
        [DispId(6)]
        double LevelOfSignificance { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [param: In] set; }
        [DispId(7)]
        double PowerOfTest { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [param: In] set; }
        /// <summary>
        /// This is a plain 32-bit integer passed by value, and the declaration applies no range
        /// check. Any limit on the count is up to the COM side.
        /// </summary>
        [DispId(8)]
        int MaxIterations { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [param: In] set; }
        [DispId(9)]
        double IterationCriterion { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] [param: In] set; }
        [DispId(10)]
        int Dimension { [MethodImpl(MethodImplOptions.InternalCall), DispId(10)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(10)] [param: In] set; }
        [DispId(11)]
        int ApplyVarComponent { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [param: In] set; }
        [DispId(12)]
        int VarianceMaxIterations { [MethodImpl(MethodImplOptions.InternalCall), DispId(12)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(12)] [param: In] set; }
        [DispId(13)]
        double VarianceIterationsCriterion { [MethodImpl(MethodImplOptions.InternalCall), DispId(13)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(13)] [param: In] set; }
        [DispId(14)]
        string LinearUnitShort { [MethodImpl(MethodImplOptions.InternalCall), DispId(14)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(14)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(15)]
        string LinearUnitLong { [MethodImpl(MethodImplOptions.InternalCall), DispId(15)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(15)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(16)]
        double LinearUnitFactor { [MethodImpl(MethodImplOptions.InternalCall), DispId(16)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(16)] [param: In] set; }
        [DispId(17)]
        double ConfidenceLevel1D { [MethodImpl(MethodImplOptions.InternalCall), DispId(17)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(17)] [param: In] set; }
        [DispId(18)]
        double ConfidenceLevel2D { [MethodImpl(MethodImplOptions.InternalCall), DispId(18)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(18)] [param: In] set; }
        /// <summary>
        /// The Log settings from here through LogEstimatedErrorsObservations are typed int rather
        /// than bool. Whatever integer is assigned goes straight to the COM object, and the managed
        /// side imposes no 0 or 1 restriction.
        /// </summary>
        [DispId(19)]
        int LogProjectionConstants { [MethodImpl(MethodImplOptions.InternalCall), DispId(19)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(19)] [param: In] set; }
        [DispId(20)]
        int LogInputPoints { [MethodImpl(MethodImplOptions.InternalCall), DispId(20)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(20)] [param: In] set; }
        [DispId(21)]
        int LogInputAdditionalPars { [MethodImpl(MethodImplOptions.InternalCall), DispId(21)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(21)] [param: In] set; }
        [DispId(22)]
        int LogInputObservations { [MethodImpl(MethodImplOptions.InternalCall), DispId(22)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(22)] [param: In] set; }
        [DispId(23)]
        int LogAdjustedPoints { [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] [param: In] set; }
        [DispId(24)]
        int LogExternalReliability { [MethodImpl(MethodImplOptions.InternalCall), DispId(24)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(24)] [param: In] set; }
        [DispId(25)]
        int LogAbsoluteStandardEllipses { [MethodImpl(MethodImplOptions.InternalCall), DispId(25)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(25)] [param: In] set; }
        [DispId(26)]
        int LogRelativeStandardEllipses { [MethodImpl(MethodImplOptions.InternalCall), DispId(26)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(26)] [param: In] set; }
        [DispId(27)]
        int LogTestControlPoints { [MethodImpl(MethodImplOptions.InternalCall), DispId(27)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(27)] [param: In] set; }
        [DispId(28)]
        int LogEstimatedErrorsControlPoints { [MethodImpl(MethodImplOptions.InternalCall), DispId(28)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(28)] [param: In] set; }
        [DispId(29)]
        int LogAdjustedAdditionalPars { [MethodImpl(MethodImplOptions.InternalCall), DispId(29)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(29)] [param: In] set; }
        [DispId(30)]
        int LogAdjustedObservations { [MethodImpl(MethodImplOptions.InternalCall), DispId(30)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(30)] [param: In] set; }
        [DispId(31)]
        int LogTestObservations { [MethodImpl(MethodImplOptions.InternalCall), DispId(31)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(31)] [param: In] set; }
        [DispId(32)]
        int LogEstimatedErrorsObservations { [MethodImpl(MethodImplOptions.InternalCall), DispId(32)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(32)] [param: In] set; }
        /// <summary>
        /// Dispatch IDs are taken as the COM type defines them and jump from 32 to 34 here. For
        /// vtable calls the declaration order, not the ID, decides which slot is used.
        /// </summary>
        [DispId(34)]
        int UseGeoidInfo { [MethodImpl(MethodImplOptions.InternalCall), DispId(34)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(34)] [param: In] set; }
        [DispId(35)]
        int DetailFilter { [MethodImpl(MethodImplOptions.InternalCall), DispId(35)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(35)] [param: In] set; }
        [DispId(36)]
        double CentringError { [MethodImpl(MethodImplOptions.InternalCall), DispId(36)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(36)] [param: In] set; }
        [DispId(37)]
        double HIError { [MethodImpl(MethodImplOptions.InternalCall), DispId(37)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(37)] [param: In] set; }
        [DispId(38)]
        move3EstimateAdditionalPars EstimateAdditionalPars { [MethodImpl(MethodImplOptions.InternalCall), DispId(38)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(38)] [param: In] set; }
        /// <summary>
        /// This is the last declared member, so it occupies the final vtable slot of this
        /// interface. The settings added by IMOVE3Config2 continue from dispatch ID 40.
        /// </summary>
        [DispId(39)]
        move3LogFileType LogFileType { [MethodImpl(MethodImplOptions.InternalCall), DispId(39)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(39)] [param: In] set; }
    }
}
