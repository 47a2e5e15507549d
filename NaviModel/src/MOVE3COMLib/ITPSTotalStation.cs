/*
 * Declares the managed view of a COM interface that exposes one total-station observation as a
 * flat set of read-write properties. These cover the from and to point names with their heights
 * and centring errors, then a direction, a distance and a zenith block, each with a deselection
 * setting, an int, a reading and SdAbs and SdRel values. After these come eccentricities, and
 * residual, redundancy, MDB, BNR and WTest figures for each of the three components. There is no
 * managed code behind any member: the runtime forwards every accessor to the underlying COM
 * object, which holds the values and does any checking. Nothing in this declaration imposes an
 * order on the calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    /// <summary>
    /// ComImport means the runtime never constructs this type; it is only obtained by casting a COM
    /// object. The Guid must equal the interface ID that object answers to, or the cast throws
    /// InvalidCastException. TypeIdentifier marks it as an embedded interop type, so it is treated
    /// as equivalent to the same interface declared in other assemblies.
    /// </summary>
    [Guid("90C0B573-FBC4-467A-9FF1-D85115467FCF")]
    [ComImport]
    [TypeIdentifier]
    public interface ITPSTotalStation : ITPSObservation
    {
        /// <summary>
        /// Each DispId must match the COM type library because late-bound IDispatch callers locate
        /// members by this number. The getter and setter of one property share the same value.
        /// </summary>
        [DispId(1)]
        string Source
        {
            // InternalCall with no body means the runtime supplies the call into COM. The
            // marshaler converts the returned BSTR to a managed string and frees it, so a null
            // BSTR arrives as null.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            // The string is marshaled to a BSTR that lives only for this call ([In]), so the COM
            // side must copy it if it keeps the value. A null string is passed as a null BSTR.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// FromPointName and ToPointName are plain strings on this side, and any check that a name
        /// is valid happens inside the COM object, not here.
        /// </summary>
        [DispId(1610874880)]
        string FromPointName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1610874880)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874880)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// Double properties need no MarshalAs attribute because a double has the same layout in
        /// .NET and COM. The value crosses unchanged, with no conversion or range check in this
        /// declaration.
        /// </summary>
        [DispId(1610874882)]
        double InstrumentHeight
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874882)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874882)]
            [param: In]
            set;
        }

        /// <summary>
        /// On the instrument side the errors are named InstrumentCentringError and
        /// HeightInstrError, while the target side uses TargetCentringError and TargetHeightError.
        /// When changing one side, search for both spellings.
        /// </summary>
        [DispId(1610874884)]
        double InstrumentCentringError
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874884)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874884)]
            [param: In]
            set;
        }

        [DispId(1610874886)]
        double HeightInstrError
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874886)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874886)]
            [param: In]
            set;
        }

        /// <summary>
        /// Same marshaling as FromPointName: a BSTR that is freed after the call on set, and a
        /// managed string (or null) on get.
        /// </summary>
        [DispId(1610874888)]
        string ToPointName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1610874888)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874888)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// TargetHeight, TargetCentringError and TargetHeightError have their own DispIds, separate
        /// from the instrument-side trio above. Swapping a target value for an instrument value
        /// would not fail; it would store into a different member.
        /// </summary>
        [DispId(1610874890)]
        double TargetHeight
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874890)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874890)]
            [param: In]
            set;
        }

        [DispId(1610874892)]
        double TargetCentringError
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874892)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874892)]
            [param: In]
            set;
        }

        [DispId(1610874894)]
        double TargetHeightError
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874894)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874894)]
            [param: In]
            set;
        }

        /// <summary>
        /// Opens the direction block. Distance and zenith repeat the same shape: a
        /// move3DeselectionType, an int (DirectionSeries, ScaleFactor, RefractionCoeff), then
        /// Reading, SdAbs and SdRel. A change to one block usually needs checking against the other
        /// two. The enum crosses COM as its underlying integer, so a cast integer that names no
        /// member is passed through unchanged.
        /// </summary>
        [DispId(1610940416)]
        move3DeselectionType DeselectionDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940416)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940416)]
            [param: In]
            set;
        }

        /// <summary>
        /// DirectionSeries is an int, so assigning it from a double needs an explicit cast that
        /// truncates toward zero; for example, (int)2.9 gives 2.
        /// </summary>
        [DispId(1610940418)]
        int DirectionSeries
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940418)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940418)]
            [param: In]
            set;
        }

        /// <summary>
        /// ReadingDirection is a bare double, and nothing on this interface records its unit. The
        /// value is whatever the COM object stores and interprets.
        /// </summary>
        [DispId(1610940420)]
        double ReadingDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940420)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940420)]
            [param: In]
            set;
        }

        /// <summary>
        /// SdAbsDirection and SdRelDirection each have their own DispId and accessors. Writing one
        /// does nothing to the other through this interface.
        /// </summary>
        [DispId(1610940422)]
        double SdAbsDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940422)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940422)]
            [param: In]
            set;
        }

        [DispId(1610940424)]
        double SdRelDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940424)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940424)]
            [param: In]
            set;
        }

        /// <summary>
        /// DeselectionDistance starts the distance block. It has the same shape and marshaling as
        /// the direction block above.
        /// </summary>
        [DispId(1610940426)]
        move3DeselectionType DeselectionDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940426)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940426)]
            [param: In]
            set;
        }

        /// <summary>
        /// ScaleFactor is declared int, like DirectionSeries and RefractionCoeff in the matching
        /// slot of the other blocks. A double must be cast and loses its fraction; for example, 3.7
        /// becomes 3.
        /// </summary>
        [DispId(1610940428)]
        int ScaleFactor
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940428)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940428)]
            [param: In]
            set;
        }

        [DispId(1610940430)]
        double ReadingDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940430)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940430)]
            [param: In]
            set;
        }

        [DispId(1610940432)]
        double SdAbsDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940432)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940432)]
            [param: In]
            set;
        }

        [DispId(1610940434)]
        double SdRelDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940434)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940434)]
            [param: In]
            set;
        }

        /// <summary>
        /// DeselectionZenith starts the zenith block, the last of the three reading blocks.
        /// </summary>
        [DispId(1610940436)]
        move3DeselectionType DeselectionZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940436)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940436)]
            [param: In]
            set;
        }

        /// <summary>
        /// RefractionCoeff is also an int, so the same explicit cast and truncation apply as for
        /// ScaleFactor.
        /// </summary>
        [DispId(1610940438)]
        int RefractionCoeff
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940438)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940438)]
            [param: In]
            set;
        }

        [DispId(1610940440)]
        double ReadingZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940440)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940440)]
            [param: In]
            set;
        }

        [DispId(1610940442)]
        double SdAbsZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940442)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940442)]
            [param: In]
            set;
        }

        [DispId(1610940444)]
        double SdRelZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940444)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940444)]
            [param: In]
            set;
        }

        /// <summary>
        /// EccentricityFB and EccentricityLR are read-write. The four Point…Prism properties next
        /// to them are write-only, and C# rejects any attempt to read them, so values written there
        /// cannot be read back through this interface.
        /// </summary>
        [DispId(1610940446)]
        double EccentricityFB
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940446)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940446)]
            [param: In]
            set;
        }

        /// <summary>
        /// Only a setter is declared. Because a double passed by value only goes in, the missing
        /// [param: In] makes no difference.
        /// </summary>
        [DispId(1610940448)]
        double EccentricityPointForePrism
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940448)]
            set;
        }

        [DispId(1610940449)]
        double EccentricityPointAfterPrism
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940449)]
            set;
        }

        /// <summary>
        /// EccentricityLR is readable and writable like EccentricityFB, and is followed by its own
        /// pair of write-only Point…Prism setters.
        /// </summary>
        [DispId(1610940450)]
        double EccentricityLR
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940450)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940450)]
            [param: In]
            set;
        }

        [DispId(1610940452)]
        double EccentricityPointLeftPrism
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940452)]
            set;
        }

        [DispId(1610940453)]
        double EccentricityPointRightPrism
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940453)]
            set;
        }

        /// <summary>
        /// Dimension and InstrumentHeightIndex are ints. As with every property here, any allowed
        /// range is enforced, if at all, by the COM object and not by this declaration.
        /// </summary>
        [DispId(1610940454)]
        int Dimension
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940454)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940454)]
            [param: In]
            set;
        }

        [DispId(1610940456)]
        int InstrumentHeightIndex
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940456)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940456)]
            [param: In]
            set;
        }

        /// <summary>
        /// From here to the end, Residual, Redundancy, MDB, BNR, WTest, WTestFactor and
        /// WTestEstError each come as a Direction, Distance, Zenith triple in that order. Every one
        /// has a setter, so this interface lets a caller overwrite them as freely as the readings
        /// above.
        /// </summary>
        [DispId(1610940458)]
        double ResidualDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940458)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940458)]
            [param: In]
            set;
        }

        [DispId(1610940460)]
        double ResidualDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940460)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940460)]
            [param: In]
            set;
        }

        [DispId(1610940462)]
        double ResidualZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940462)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940462)]
            [param: In]
            set;
        }

        /// <summary>
        /// Each get here is a separate call into the COM object. A caller that reads the same
        /// figure repeatedly can keep it in a local instead.
        /// </summary>
        [DispId(1610940464)]
        double RedundancyDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940464)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940464)]
            [param: In]
            set;
        }

        [DispId(1610940466)]
        double RedundancyDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940466)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940466)]
            [param: In]
            set;
        }

        [DispId(1610940468)]
        double RedundancyZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940468)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940468)]
            [param: In]
            set;
        }

        /// <summary>
        /// MDBDirection, MDBDistance and MDBZenith follow the same triple pattern, each with its
        /// own DispId.
        /// </summary>
        [DispId(1610940470)]
        double MDBDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940470)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940470)]
            [param: In]
            set;
        }

        [DispId(1610940472)]
        double MDBDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940472)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940472)]
            [param: In]
            set;
        }

        [DispId(1610940474)]
        double MDBZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940474)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940474)]
            [param: In]
            set;
        }

        /// <summary>
        /// The BNR triple uses the same get/set marshaling as the other double properties: the raw
        /// value crosses unchanged.
        /// </summary>
        [DispId(1610940476)]
        double BNRDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940476)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940476)]
            [param: In]
            set;
        }

        [DispId(1610940478)]
        double BNRDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940478)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940478)]
            [param: In]
            set;
        }

        [DispId(1610940480)]
        double BNRZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940480)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940480)]
            [param: In]
            set;
        }

        /// <summary>
        /// WTest, WTestFactor and WTestEstError are three separate triples with distinct DispIds.
        /// Reading the wrong one returns a different stored value rather than failing.
        /// </summary>
        [DispId(1610940482)]
        double WTestDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940482)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940482)]
            [param: In]
            set;
        }

        [DispId(1610940484)]
        double WTestDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940484)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940484)]
            [param: In]
            set;
        }

        [DispId(1610940486)]
        double WTestZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940486)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940486)]
            [param: In]
            set;
        }

        [DispId(1610940488)]
        double WTestFactorDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940488)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940488)]
            [param: In]
            set;
        }

        [DispId(1610940490)]
        double WTestFactorDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940490)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940490)]
            [param: In]
            set;
        }

        [DispId(1610940492)]
        double WTestFactorZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940492)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940492)]
            [param: In]
            set;
        }

        [DispId(1610940494)]
        double WTestEstErrorDirection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940494)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940494)]
            [param: In]
            set;
        }

        [DispId(1610940496)]
        double WTestEstErrorDistance
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940496)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940496)]
            [param: In]
            set;
        }

        /// <summary>
        /// The last member declared here. Any member added later must sit at the same position here
        /// as in the COM interface's vtable.
        /// </summary>
        [DispId(1610940498)]
        double WTestEstErrorZenith
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940498)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610940498)]
            [param: In]
            set;
        }
    }
}
