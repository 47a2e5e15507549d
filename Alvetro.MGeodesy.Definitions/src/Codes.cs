namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// Kinds of geodetic object. The entries from geodetic onward are pseudo-types that group
    /// datum, CRS or CS kinds.
    /// </summary>
    public enum GeodeticObject
    {
        unknown,
        dataSource,
        unit,
        datum,
        primeMeridian,
        spheroid,
        ellipsoid,
        compound,
        engineering,
        geocentric,
        geographic2D,
        geographic3D,
        projected,
        vertical,
        dynamicGeodetic,
        ensemble,
        geodetic,    //peudo-type for datum/CRS
        affine,    //peudo-type for CRS
        cartesian,    //peudo-type for CS
        ellipsoidal,    //peudo-type for CS
        ordinal,    //peudo-type for CS
        spherical,    //peudo-type for CS
        polar,    //peudo-type for CS
        INVALID,    // not (yet) known which kind
        // Kinds the EPSG (P1/11) object model of Alvetro.MGeodesy.EPSG tells apart.
        GeodeticCoordinateSystem,
        GeodeticCoordinateSystem3D,
        GeocentricCoordinateSystem,
        VerticalCoordinateSystem,
        EngineeringCoordinateSystem,
        CompoundCoordinateSystem,
        AffineCoordinateSystem,
        CartesianCoordinateSystem,
        EllipsoidalCoordinateSystem,
        LinearCoordinateSystem,
        ProjectedCoordinateReferenceSystem,
        GeographicCoordinateReferenceSystem,
        GeographicCoordinateReferenceSystem3,
        GeocentricCRS,
        Cartesian_2D,
        Cartesian_3D,
        GeodeticHorizontalEllipsoid,
        SPHERE,
    }

    /// <summary>
    /// The quantity a parameter or unit measures. none is kept separate from unknown.
    /// </summary>
    public enum MeasurementType
    {
        unknown,
        none,
        angle,
        length,
        scale,
        time
    }

    public enum GeodeticDescription
    {
        remarks,
        changeList,
        description,
        sourceVersion,
        sourceDate,
        sourceUnitCode,
        other,
        InformationSource,
        ScopeDescription,
        CommentDescription
    }

    /// <summary>
    /// Which back end carries out a computation.
    /// </summary>
    public enum ComputationEngine
    {
        ProjLib,
        Proj,
        CPlusPlus,
        CSharp,
        MGeodesy,   // the native calculation bridge
        Default,    // whatever the chosen code base uses by default
        Automatic   // the code base picks the engine
    }
}
