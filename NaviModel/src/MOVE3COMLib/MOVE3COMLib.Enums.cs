/*
 * Integer enums matching those of the MOVE3COMLib COM library. Each carries a Guid and a
 * TypeIdentifier, so the runtime treats it as the same type as any other type with that scope and
 * identifier. Values cross the COM boundary as plain ints, so each number is explicit and must
 * match the library; renumbering or inserting a member changes what the COM side receives. Some
 * enums leave gaps or start above zero, so the default value of zero is not always a named member.
 */
namespace MOVE3COMLib
{
    /// <summary>
    /// Whether and how a result was computed; zero, the default, means not computed.
    /// </summary>
    [System.Runtime.InteropServices.Guid("256A6006-5B26-414F-9778-B74A259BD023")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3ComputationType")]
    public enum move3ComputationType : int
    {
        cNotComputed = 0,
        cAdjustment = 1,
        cDesign = 2,
    }

    /// <summary>
    /// Components numbered in groups of ten: 0 to 2 are easting, northing and height, 10 and 11
    /// latitude and longitude, 20 to 22 geocentric X, Y and Z. Because of this spacing a test such
    /// as value &gt;= 20 picks out only the geocentric group, and 3 to 9 and 12 to 19 have no name.
    /// </summary>
    [System.Runtime.InteropServices.Guid("60F77BE5-81AE-4BF2-B718-C161310ACB12")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3CoordinateType")]
    public enum move3CoordinateType : int
    {
        cEasting = 0,
        cNorthing = 1,
        cHeight = 2,
        cLatitude = 10,
        cLongitude = 11,
        cXGeocentric = 20,
        cYGeocentric = 21,
        cZGeocentric = 22,
    }

    /// <summary>
    /// Two-state switch with none at zero, so an unset value means no data snooping.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5A15DE9E-EE77-44EF-A140-D6873F94F740")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3DataSnooping")]
    public enum move3DataSnooping : int
    {
        cDataSnooping_None = 0,
        cDataSnooping_On = 1,
    }

    /// <summary>
    /// Item state where 0 is active, and deselected and deactivated stay distinct at 1 and 2.
    /// </summary>
    [System.Runtime.InteropServices.Guid("2A35C0ED-C467-49AB-81DA-4ED25239E09A")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3DeselectionType")]
    public enum move3DeselectionType : int
    {
        cActive = 0,
        cDeselected = 1,
        cDeactivated = 2,
    }

    /// <summary>
    /// Ellipsoid choice where 0 is a user-defined ellipsoid and 1 to 24 are fixed ones, so the
    /// default value is the user option, not any named ellipsoid.
    /// </summary>
    [System.Runtime.InteropServices.Guid("D5F2D970-8A9C-42D4-B463-DF1D0F5FF6A4")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3EllipsoidType")]
    public enum move3EllipsoidType : int
    {
        cEllipsoidUSER = 0,
        cEllipsoidAIRY = 1,
        cEllipsoidMODIFIED_AIRY = 2,
        cEllipsoidAUSTRALIAN_NATIONAL = 3,
        cEllipsoidBESSEL_1841 = 4,
        cEllipsoidMODIFIED_BESSEL = 5,
        cEllipsoidCLARKE_1866 = 6,
        cEllipsoidCLARKE_1880 = 7,
        cEllipsoidEVEREST = 8,
        cEllipsoidMODIFIED_EVEREST = 9,
        cEllipsoidFISHER_1960 = 10,
        cEllipsoidMODIFIED_FISHER_1960 = 11,
        cEllipsoidFISHER_1968 = 12,
        cEllipsoidGRS_1967 = 13,
        cEllipsoidGRS_1980 = 14,
        cEllipsoidHELMERT_1906 = 15,
        cEllipsoidHOUGH = 16,
        cEllipsoidINTERNATIONAL = 17,
        cEllipsoidKRASSOVSKY_1940 = 18,
        cEllipsoidSOUTH_AMERICAN_1969 = 19,
        cEllipsoidWGS72 = 20,
        cEllipsoidWGS84 = 21,
        cEllipsoidTIMBALAI_EVEREST = 22,
        cEllipsoidIAG75 = 23,
        cEllipsoidIUGG75 = 24,
    }

    /// <summary>
    /// When additional transformation parameters are estimated: not at 0, for a free network at 1,
    /// always at 2.
    /// </summary>
    [System.Runtime.InteropServices.Guid("21D0495F-01A7-4FF0-834B-E17C3C01FB0C")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3EstimateAdditionalPars")]
    public enum move3EstimateAdditionalPars : int
    {
        cAdditionalTrf_DoNot = 0,
        cAdditionalTrf_Freenet = 1,
        cAdditionalTrf_Always = 2,
    }

    /// <summary>
    /// Fixed or free flag, with free at zero.
    /// </summary>
    [System.Runtime.InteropServices.Guid("AA5D2F5A-50D1-46F0-89BF-416BCFB7FE55")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3FixedType")]
    public enum move3FixedType : int
    {
        cFree = 0,
        cFixed = 1,
    }

    /// <summary>
    /// GPS parameter status: free 0, fixed 1, weighted 2. Unlike move3FixedType, it has a third,
    /// weighted state.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C659F4F7-DF8B-4C0D-99A6-9907E3339C82")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3GPSPars")]
    public enum move3GPSPars : int
    {
        cStatusFree = 0,
        cStatusFixed = 1,
        cStatusWeighted = 2,
    }

    /// <summary>
    /// Whether positions are generated: none at zero, interpolation at one.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C678845D-CB53-4CD2-AD81-272FA2400F19")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3GeneratePosition")]
    public enum move3GeneratePosition : int
    {
        cGeneratePosition_None = 0,
        cGeneratePosition_Interpolate = 1,
    }

    /// <summary>
    /// Consecutive indexes 0 to 9: rotations X, Y, Z at 0 to 2, scale at 3, translations at 4 to 6,
    /// centre of gravity at 7 to 9. With no gaps, casting a loop counter running 0 to 9 visits each
    /// member once.
    /// </summary>
    [System.Runtime.InteropServices.Guid("62EE4E8A-ABB6-4751-91AF-3C6A422B3CF2")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3IndexGPSTrf")]
    public enum move3IndexGPSTrf : int
    {
        cIndexGPStrfRotationX = 0,
        cIndexGPStrfRotationY = 1,
        cIndexGPStrfRotationZ = 2,
        cIndexGPStrfScaleFactor = 3,
        cIndexGPStrfTranslationX = 4,
        cIndexGPStrfTranslationY = 5,
        cIndexGPStrfTranslationZ = 6,
        cIndexGPStrfCenterGravityX = 7,
        cIndexGPStrfCenterGravityY = 8,
        cIndexGPStrfCenterGravityZ = 9,
    }

    /// <summary>
    /// Consecutive indexes 0 to 11 grouped by dimension: 0 is the 1D height translation; 1 to 4 are
    /// the 2D translations, rotation and scale; 5 to 11 are the 3D translations, rotations and
    /// scale.
    /// </summary>
    [System.Runtime.InteropServices.Guid("E96038B3-E779-4759-8EAD-700B2B4D2516")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3IndexLocalTrf")]
    public enum move3IndexLocalTrf : int
    {
        cIndexLocalTrfTranslationhgt1D = 0,
        cIndexLocalTrfTranslationX2D = 1,
        cIndexLocalTrfTranslationY2D = 2,
        cIndexLocalTrfRotation2D = 3,
        cIndexLocalTrfScaleFactor2D = 4,
        cIndexLocalTrfTranslationX3D = 5,
        cIndexLocalTrfTranslationY3D = 6,
        cIndexLocalTrfTranslationZ3D = 7,
        cIndexLocalTrfRotationX3D = 8,
        cIndexLocalTrfRotationY3D = 9,
        cIndexLocalTrfRotationZ3D = 10,
        cIndexLocalTrfScaleFactor3D = 11,
    }

    /// <summary>
    /// Local transformation kind: 0 none, 1 to 3 plain 1D, 2D and 3D, 4 the 2D1D combination. Each
    /// NoScale value is its scaled counterpart plus 3: 2 to 5, 3 to 6, 4 to 7.
    /// </summary>
    [System.Runtime.InteropServices.Guid("1BBA1067-900A-4CC1-9F2B-C3F45F53AB9E")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3LocalTrfType")]
    public enum move3LocalTrfType : int
    {
        cLocalTrfTypeNone = 0,
        cLocalTrfType1D = 1,
        cLocalTrfType2D = 2,
        cLocalTrfType3D = 3,
        cLocalTrfType2D1D = 4,
        cLocalTrfType2DNoScale = 5,
        cLocalTrfType3DNoScale = 6,
        cLocalTrfType2D1DNoScale = 7,
    }

    /// <summary>
    /// Log output format: none at zero, then ASCII, XML and HTML.
    /// </summary>
    [System.Runtime.InteropServices.Guid("32A7E375-ACEC-461E-92DD-5F4CA2A1E917")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3LogFileType")]
    public enum move3LogFileType : int
    {
        cLogFileType_None = 0,
        cLogFileType_ASCII = 1,
        cLogFileType_XML = 2,
        cLogFileType_HTML = 3,
    }

    /// <summary>
    /// Observation kinds numbered 1 to 20 with no member at 0, so default(move3ObservationType) is
    /// not a named value. 1 to 3 are TPS kinds, 4 and 5 GPS, 18 and 19 local point and shift
    /// vector, and the COGO kinds sit at 6 to 17 and 20.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5C037014-BF0E-4F0E-A9B8-0CCF44404EE7")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3ObservationType")]
    public enum move3ObservationType : int
    {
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

    /// <summary>
    /// How a point is expressed: geodetic 0, cartesian 1, grid 2.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C0456AF0-1BE8-42AB-9619-78D812D9E794")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3PointType")]
    public enum move3PointType : int
    {
        cGeodetic = 0,
        cCartesian = 1,
        cGrid = 2,
    }

    /// <summary>
    /// Project kind, with the default project at zero.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5D6C21ED-2B89-4D51-B8FB-932799A8F46C")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3ProjectType")]
    public enum move3ProjectType : int
    {
        cProjectType_Default = 0,
        cProjectType_Kadaster = 1,
        cProjectType_Australia_SP1 = 2,
    }

    /// <summary>
    /// Projection choice where 0 means none and 1 to 21 are consecutive named projections.
    /// </summary>
    [System.Runtime.InteropServices.Guid("1210836B-F994-48FE-9304-6BA988B25742")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3ProjectionType")]
    public enum move3ProjectionType : int
    {
        cProjectionNONE = 0,
        cProjectionRD = 1,
        cProjectionLAMBERT72 = 2,
        cProjectionGAUSS_KRUGER = 3,
        cProjectionUTM_NORTH = 4,
        cProjectionUTM_SOUTH = 5,
        cProjectionLOCAL = 6,
        cProjectionTM = 7,
        cProjectionSTEREOGRAPHIC = 8,
        cProjectionLAMBERT1 = 9,
        cProjectionLAMBERT2 = 10,
        cProjectionBRSO = 11,
        cProjectionMRSO = 12,
        cProjectionRD2000 = 13,
        cProjectionSwiss = 14,
        cProjectionLambert72Corr = 15,
        cProjectionLambert2008 = 16,
        cProjectionRDNAPTRANS2008 = 17,
        cProjectionRDNAPTRANS2004 = 18,
        cProjectionOSGB36_OSTN15 = 19,
        cProjectionOSGB36_OSTN02 = 20,
        cProjectionIrisGrid_OSTN15 = 21,
    }

    /// <summary>
    /// Station coordinate form: ELL 0, XYZ 1, ENH 2.
    /// </summary>
    [System.Runtime.InteropServices.Guid("257D6F03-DC6B-4D14-AF3B-11D3F9D200D4")]
    [System.Runtime.InteropServices.TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3StationType")]
    public enum move3StationType : int
    {
        cELL = 0,
        cXYZ = 1,
        cENH = 2,
    }
}
