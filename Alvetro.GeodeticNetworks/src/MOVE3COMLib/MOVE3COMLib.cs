/*
 * Declares local copies of MOVE3 COM library types so the code can use them without the full
 * interop assembly. TypeIdentifier, given a shared scope identifier and the full type name, lets
 * the runtime treat these declarations as equivalent to the same types embedded elsewhere. The
 * enum numbers cross COM as plain integers, so they must match the library's values exactly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    #region Enum Interfaces

    [Guid("5C037014-BF0E-4F0E-A9B8-0CCF44404EE7")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3ObservationType")]
    public enum move3ObservationType
    {
        /// <summary>
        /// Numbering starts at 1 here, while move3PointType starts at 0.
        /// </summary>
        cTPSTotalStation = 1,
        cTPSAzimuth = 2,
        cTPSHeightDifference = 3,
        cGPSBaseline = 4,
        cGPSPointObservation = 5,
        cCOGOAngle = 6,
        cCOGOParallel = 7,
        cCOGOCollinear = 8,
        cCOGODistancePointLine = 9,
        cCOGOPerpendicular = 10,
        cCOGOPerpendicularLines = 11,
        cCOGOChainageOffset = 12,
        cCOGODoubleDistance = 13,
        cCOGOTapeDistance = 14,
        cCOGOIdenticalPoints = 15,
        cCOGOIdenticalAngles = 16,
        cCOGOIdenticalDistances = 17,
        cLocalPointObservation = 18,
        cShiftVector = 19,
        cCOGOCircleRadius = 20,
    }

    [Guid("C0456AF0-1BE8-42AB-9619-78D812D9E794")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3PointType")]
    public enum move3PointType
    {
        cGeodetic = 0,
        cCartesian = 1,
        cGrid = 2,
    }

    [Guid("4CA323CE-89A6-4488-AB8D-C56EF01D1E97")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3LicensingMethod")]
    public enum move3LicensingMethod
    {
        cLicensingMethodUndefined = 0,
        cLicensingMethodGrontmij = 1,
        cLicensingMethodESRI = 2,
        cLicensingMethodTopografie = 3,
        cLicensingMethodMOVE3 = 4,
        cLicensingMethodTechnosoft = 5,
        cLicensingMethodPenmap = 6,
        cLicensingMethodAlvetro = 7,
    }

    #endregion Enum Interfaces

    #region Com Interfaces

    /// <summary>
    /// Only three engine members are declared: SetLicensing and SetKey are write-only and
    /// GetLicensing is read-only. EMOVE3 uses them to select a licensing method and then verify it.
    /// </summary>
    [ComImport]
    [Guid("44779C7C-7487-4956-9903-FFB78A11804C")]
    [TypeIdentifier()]
    public interface IMOVE3Engine
    {
        // Licensing
        [DispId(10)]
        move3LicensingMethod SetLicensing { [MethodImpl(MethodImplOptions.InternalCall)]set; }

        [DispId(12)]
        move3LicensingMethod GetLicensing { [MethodImpl(MethodImplOptions.InternalCall)]get; }

        // Alvetro licensing
        [DispId(14)]
        System.Guid SetKey { [MethodImpl(MethodImplOptions.InternalCall)]set; }
    }

    #endregion Com Interfaces
}
