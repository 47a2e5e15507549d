using System.ComponentModel;
namespace Alvetro.MGeodesy.Definitions
{
#pragma warning disable IDE1006 // Naming Styles
    /// <summary>
    /// Values are the codes of the naming systems; other uses -1 so it cannot clash with a real
    /// code.
    /// </summary>
    public enum NamingSystem
    {
        other = -1,
        /// <summary>
        /// C# enums accept any int, so casting a code that is not listed here gives an unnamed
        /// value rather than other; turning an unknown code into other has to be done explicitly.
        /// </summary>
        EPSG_alias = 7301,
        EPSG_abbreviation = 7302,
        Engergistics_symbol = 7306,
    }

    /// <summary>
    /// Integer values are the operation method codes and are matched against stored codes, so they
    /// must not be changed. Description gives the display name.
    /// </summary>
    public enum MethodCode
    {
        /// <summary>
        /// unknown is 0, which is default(MethodCode), so an unset field or a new variable reads as
        /// unknown rather than NotFound.
        /// </summary>
        [Description("Unknown")]
        unknown = 0,
        /// <summary>
        /// NotFound is -1, below every listed method code, so a failed lookup can be told apart
        /// from the default 0. Enum.GetValues sorts by unsigned magnitude, so -1 comes last there.
        /// </summary>
        [Description("Not found")]
        NotFound = -1,
        //
        // Projections
        //
        [Description("Albers Equal Area")]
        Albers_Equal_Area = 9822,
        /// <summary>
        /// Members are not declared in numeric order. For example, American_Polyconic (9818)
        /// follows Albers_Equal_Area (9822), so any listing built from Enum.GetValues comes out
        /// sorted by value, not in source order.
        /// </summary>
        [Description("American Polyconic")]
        American_Polyconic = 9818,
        [Description("Cassini Soldner")]
        Cassini_Soldner = 9806,
        [Description("Hotine Oblique Merctor A")]
        Hotine_Oblique_Mercator_A = 9812,
        [Description("Hotine Oblique Merctor B")]
        Hotine_Oblique_Mercator_B = 9815,
        [Description("Lambert Azimuthal Equal Area")]
        Lambert_Azimuthal_Equal_Area = 9820,
        [Description("Lambert Conic Conformal 1SP")]
        Lambert_Conic_Conformal_1SP = 9801,
        [Description("Lambert Conic Conformal 2SP")]
        Lambert_Conic_Conformal_2SP = 9802,
        [Description("Mercator A")]
        Mercator_A = 9804,
        [Description("Mercator B")]
        Mercator_B = 9805,
        [Description("Oblique Stereographic")]
        Oblique_Stereographic = 9809,
        [Description("Transverse Mercator")]
        TransverseMercator = 9807,
        /// <summary>
        /// 9807 and 9808 are separate codes. The TransverseMercator class is never given a method
        /// code, so nothing in it tells the two apart.
        /// </summary>
        [Description("Transverse Mercator (South)")]
        TransverseMercator_S = 9808,
        //
        // Datum/transformation relationships
        //
        [Description("Geocentric Translatation")]
        Geocentric_Translation_XYZ = 1031,
        /// <summary>
        /// The XYZ, 2D and 3D members share one Description, so the text alone cannot tell them
        /// apart; go by the integer value.
        /// </summary>
        [Description("Geocentric Translatation")]
        Geocentric_Translation_2D = 9603,
        [Description("Geocentric Translatation")]
        Geocentric_Translation_3D = 1035,
        /// <summary>
        /// As with the geocentric translations, the XYZ, 2D and 3D codes are not consecutive (1033,
        /// 9606, 1037), so one variant cannot be found by adding an offset to another.
        /// </summary>
        [Description("Position Vector")]
        Position_Vector_Transformation_XYZ = 1033,
        [Description("Position Vector")]
        Position_Vector_Transformation_2D = 9606,
        [Description("Position Vector")]
        Position_Vector_Transformation_3D = 1037,
        [Description("Coordinate Frame Rotation")]
        Coordinate_Frame_Rotation_XYZ = 1032,
        [Description("Coordinate Frame Rotation")]
        Coordinate_Frame_Rotation_2D = 9607,
        [Description("Coordinate Frame Rotation")]
        Coordinate_Frame_Rotation_3D = 1038,
        [Description("Molodensky Badekas")]
        Molodensky_Badekas_XYZ = 1034,
        [Description("Molodensky Badekas")]
        Molodensky_Badekas_2D = 9636,
        [Description("Molodensky Badekas")]
        Molodensky_Badekas_3D = 1039,
        /// <summary>
        /// Unlike the plain Molodensky_Badekas codes (1034, 9636, 1039), the PV variants run
        /// consecutively from 1061 to 1063.
        /// </summary>
        [Description("Molodensky Badekas (PV)")]
        Molodensky_Badekas_PV_XYZ = 1061,
        [Description("Molodensky Badekas (PV)")]
        Molodensky_Badekas_PV_2D = 1062,
        [Description("Molodensky Badekas (PV)")]
        Molodensky_Badekas_PV_3D = 1063,
        [Description("Seismic Bin Grid (RH)")]
        Seismic_bin_grid_RH_transformation = 9666,
        /// <summary>
        /// The right-handed and left-handed bin grids have separate codes (9666 and 1049), so the
        /// method code alone fixes the handedness.
        /// </summary>
        [Description("Seismic Bin Grid (LH)")]
        Seismic_bin_grid_LH_transformation = 1049,
        /// <summary>
        /// This member's Description is an empty string, so anything showing descriptions has no
        /// name to display for it.
        /// </summary>
        [Description("")]
        Geographic_geocentric = 9602,
        //
        // Grid Transformations (see also relevant parameters)
        //
        [Description("NTv1")]
        NTv1_Transformation = 9614,
        [Description("NTv2")]
        NTv2_Transformation = 9615,
        [Description("NADCON")]
        NADCON_2D = 9613,
        /// <summary>
        /// NADCON5 and the older NADCON share the same Description.
        /// </summary>
        [Description("NADCON")]
        NADCON5_2D = 1074,
        [Description("NADCON")]
        NADCON5_3D = 1075,
        [Description("Vertical Offset")]
        Vertical_Offset = 9616,
        [Description("Longitude Rotation")]
        Longitude_Rotation = 9601,
        /// <summary>
        /// The time-dependent codes run in two consecutive triples, 1053 to 1055 and 1056 to 1058,
        /// each in XYZ, 2D, 3D order.
        /// </summary>
        [Description("Time Dependant Position Vector")]
        Time_Dependent_Position_Vector_XYZ = 1053,
        [Description("Time Dependant Position Vector")]
        Time_Dependent_Position_Vector_2D = 1054,
        [Description("Time Dependant Position Vector")]
        Time_Dependent_Position_Vector_3D = 1055,
        [Description("Time Dependany Coordinate Frame Rotation")]
        Time_Dependent_Coordinate_Frame_Rotation_XYZ = 1056,
        [Description("Time Dependany Coordinate Frame Rotation")]
        Time_Dependent_Coordinate_Frame_Rotation_2D = 1057,
        /// <summary>
        /// 1058 here is also the value of ParameterCode.ellipsoidal_height_difference_file, so a
        /// bare integer has to be cast to the right enum before its name means anything.
        /// </summary>
        [Description("Time Dependany Coordinate Frame Rotation")]
        Time_Dependent_Coordinate_Frame_Rotation_3D = 1058,

    };

    /// <summary>
    /// Integer values are the parameter codes. TransverseMercator reads 8801, 8802 and 8805 to 8807
    /// as raw numbers, so these values must stay as they are.
    /// </summary>
    public enum ParameterCode
    {
        /// <summary>
        /// ParameterCode has no -1 member like MethodCode.NotFound, so 0 (unknown) is the only
        /// named value for a code that is not listed.
        /// </summary>
        [Description("Unknown")]
        unknown = 0,
        //
        // Projection operation method parameters
        //
        [Description("Latitude of natural origin")]
        [AlternativeDescription("Latitude of origin")]
        latitude_of_natural_origin = 8801,
        /// <summary>
        /// The alternative text holds two names joined by '|', unlike the single name on
        /// latitude_of_natural_origin.
        /// </summary>
        [Description("Longitude of natural origin")]
        [AlternativeDescription("Longitude of origin|Central meridian")]
        longitude_of_natural_origin = 8802,
        /// <summary>
        /// The member name says latitude but the Description says longitude; the two disagree.
        /// </summary>
        [Description("Longitude of origin")]
        latitude_of_origin = 8833,
        /// <summary>
        /// TransverseMercator treats the valueSI of 8801 and 8802 as radians, converting them to
        /// degrees, and uses 8805, 8806 and 8807 unconverted.
        /// </summary>
        [Description("Scale factor at natural origin")]
        scale_factor_at_natural_origin = 8805,
        [Description("False easting")]
        false_easting = 8806,
        [Description("False northing")]
        false_northing = 8807,
        /// <summary>
        /// The projection-centre group runs consecutively from 8811 to 8817.
        /// </summary>
        [Description("Latitude of projection centre")]
        latitude_of_projection_centre = 8811,
        [Description("Longitude of projection centre")]
        longitude_of_projection_centre = 8812,
        [Description("Azimuth of initial line")]
        azimuth_of_initial_line = 8813,
        [Description("Angle rectified to skew grid")]
        angle_from_rectified_to_skew_grid = 8814,
        [Description("Scale factor on initial line")]
        scale_factor_on_initial_line = 8815,
        [Description("Easting at projection centre")]
        easting_at_projection_centre = 8816,
        [Description("Northing at projection centre")]
        northing_at_projection_centre = 8817,
        [Description("Latitude of false origin")]
        latitude_of_false_origin = 8821,
        [Description("Longitude of false origin")]
        longitude_of_false_origin = 8822,
        [Description("Latitude of 1st standard parallel")]
        latitude_of_1st_standard_parallel = 8823,
        [Description("Latitude of 2nd standard parallel")]
        latitude_of_2nd_standard_parallel = 8824,
        /// <summary>
        /// There is no 8825 between 8824 and 8826, so this group has a gap in its numbering.
        /// </summary>
        [Description("Easting at false origin")]
        easting_at_false_origin = 8826,
        [Description("Northing at false origin")]
        northing_at_false_origin = 8827,
        //
        // Datum/transformation parameters
        //
        [Description("Ellipsoidal height difference file")]
        ellipsoidal_height_difference_file = 1058,
        [Description("Longitude offset")]
        longitude_offset = 8602,
        [Description("Vertical offset")]
        vertical_offset = 8603,
        /// <summary>
        /// The seven Helmert parameters are consecutive: translations 8605 to 8607, rotations 8608
        /// to 8610, then scale_difference 8611.
        /// </summary>
        [Description("X-axis translation")]
        x_axis_translation = 8605,
        [Description("Y-axis translation")]
        y_axis_translation = 8606,
        [Description("Z-axis translation")]
        z_axis_translation = 8607,
        [Description("X-axis rotation")]
        x_axis_rotation = 8608,
        [Description("Y-axis rotation")]
        y_axis_rotation = 8609,
        [Description("Z-axis rotation")]
        z_axis_rotation = 8610,
        [Description("Scale difference")]
        scale_difference = 8611,
        /// <summary>
        /// Codes for ordinates 1 to 3 do not run in order: 8617, 8687, 8667.
        /// </summary>
        [Description("Ordinate 1 of evaluation point")]
        oridinate_1_of_evaluation_point = 8617,
        [Description("Ordinate 2 of evaluation point")]
        oridinate_2_of_evaluation_point = 8687,
        [Description("Ordinate 3 of evaluation point")]
        oridinate_3_of_evaluation_point = 8667,
        /// <summary>
        /// The three grid-file parameters run consecutively from 8656 to 8658, combined file first.
        /// </summary>
        [Description("Lat/Lon difference file")]
        latitude_longitude_difference_file = 8656,
        [Description("Latitude difference file")]
        latitude_difference_file = 8657,
        [Description("Longitude difference file")]
        longitude_difference_file = 8658,
        //
        // Grid transformation parameters
        //
        [Description("Bin grid origin I")]
        bin_grid_origin_i = 8733,
        [Description("Bin grid origin J")]
        bin_grid_origin_j = 8734,
        [Description("Bin grid origin easting")]
        bin_grid_origin_easting = 8735,
        [Description("Bin grid origin northing")]
        bin_grid_origin_northing = 8736,
        /// <summary>
        /// The bin grid parameters fill 8733 to 8742 with no gaps, in the order origin, scale,
        /// widths, bearing, increments.
        /// </summary>
        [Description("Bin grid scale factor")]
        bin_grid_scale_factor = 8737,
        [Description("Bin grid width I")]
        bin_grid_width_i = 8738,
        [Description("Bin grid width J")]
        bin_grid_width_j = 8739,
        [Description("Bin grid bearing")]
        bin_grid_bearing = 8740,
        [Description("Bin node increment I")]
        bin_node_increment_i = 8741,
        [Description("Bin node increment J")]
        bin_node_increment_j = 8742,

    };
#pragma warning restore IDE1006 // Naming Styles
}
