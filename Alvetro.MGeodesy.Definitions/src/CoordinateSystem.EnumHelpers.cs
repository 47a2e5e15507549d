/*
 * Maps text, parameter codes and enum values onto the library's enums and display strings. An
 * attribute carries an extra description string for a value. A static class holds independent
 * lookups: a coordinate-system type name to a GeodeticObject, a ParameterCode to the kind of unit
 * its value is measured in, and an extension method that reads an enum member's Description
 * attribute. The members share no state and can be called in any order.
 */
namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// allow for EPSG (source) documentation of value 
    /// </summary>
    public class AlternativeDescriptionAttribute : System.Attribute
    {
        /// <summary>
        /// The other description
        /// </summary>
        public string AlternativeDescription
        {
            // The protected setter means only the constructor or a subclass can change the value,
            // so it stays fixed once the attribute is built.
            get; protected set;
        }

        /// <summary>
        /// construct it
        /// </summary>
        /// <param name="value"></param>
        public AlternativeDescriptionAttribute(string value)
        {
            // The string is stored exactly as given, and a null value is kept as null.
            AlternativeDescription = value;
        }
    }
    public static class getReferenceSupport
    {
        public static GeodeticObject CoooridinateSystemType(string inType)
        {
            // The input is lowercased so matching ignores case: "Cartesian" becomes "cartesian"
            // and returns cartesian. A null inType throws when ToLower is called, and any
            // unrecognized text returns unknown rather than throwing.
            switch (inType.ToLower()) {
                case "affine":
                    return GeodeticObject.affine;
                case "cartesian":
                    return GeodeticObject.cartesian;
                case "ellipsoidal":
                    return GeodeticObject.ellipsoidal;
                case "oridinal":
                case "ordinal":
                    return GeodeticObject.ordinal;
                case "spherical":
                    return GeodeticObject.vertical;
                case "vertical":
                    return GeodeticObject.vertical;
                default:
                    return GeodeticObject.unknown;
            }
        }
        /// <summary>
        /// Picks the unit kind from the parameter alone: rotations, latitudes, longitudes and
        /// azimuths are angles; translations, offsets, eastings, northings and bin grid widths are
        /// lengths; scale factors, bin origins and bin increments are scales.
        /// </summary>
        public static MeasurementType DefaultMeasurementType(Alvetro.MGeodesy.Definitions.ParameterCode inType)
        {
            switch (inType) {
                case ParameterCode.longitude_offset:
                case ParameterCode.x_axis_rotation:
                case ParameterCode.y_axis_rotation:
                case ParameterCode.z_axis_rotation:
                case ParameterCode.latitude_of_natural_origin:
                case ParameterCode.longitude_of_natural_origin:
                case ParameterCode.latitude_of_projection_centre:
                case ParameterCode.longitude_of_projection_centre:
                case ParameterCode.azimuth_of_initial_line:
                case ParameterCode.angle_from_rectified_to_skew_grid:
                case ParameterCode.latitude_of_false_origin:
                case ParameterCode.longitude_of_false_origin:
                case ParameterCode.latitude_of_1st_standard_parallel:
                case ParameterCode.latitude_of_2nd_standard_parallel:
                    return MeasurementType.angle;
                case ParameterCode.vertical_offset:
                case ParameterCode.x_axis_translation:
                case ParameterCode.y_axis_translation:
                case ParameterCode.z_axis_translation:
                case ParameterCode.bin_grid_origin_easting:
                case ParameterCode.bin_grid_origin_northing:
                case ParameterCode.bin_grid_width_i:
                case ParameterCode.bin_grid_width_j:
                case ParameterCode.false_easting:
                case ParameterCode.false_northing:
                case ParameterCode.easting_at_projection_centre:
                case ParameterCode.northing_at_projection_centre:
                case ParameterCode.easting_at_false_origin:
                case ParameterCode.northing_at_false_origin:
                    return MeasurementType.length;
                case ParameterCode.scale_difference:
                case ParameterCode.bin_grid_origin_i:
                case ParameterCode.bin_grid_origin_j:
                case ParameterCode.bin_grid_scale_factor:
                case ParameterCode.bin_node_increment_i:
                case ParameterCode.bin_node_increment_j:
                case ParameterCode.scale_factor_at_natural_origin:
                case ParameterCode.scale_factor_on_initial_line:
                    return MeasurementType.scale;
                case ParameterCode.oridinate_1_of_evaluation_point:
                case ParameterCode.oridinate_3_of_evaluation_point:
                case ParameterCode.oridinate_2_of_evaluation_point:
                    return MeasurementType.unknown;
                // The two file parameters return none, a value kept separate from the unknown
                // returned for evaluation-point ordinates and for any unlisted code.
                case ParameterCode.ellipsoidal_height_difference_file:
                case ParameterCode.latitude_longitude_difference_file:
                    return MeasurementType.none;
                default:
                    return MeasurementType.unknown;
            }

        }

        /// <summary>
        /// The reflection lookup uses the member name produced by ToString, so the value must equal
        /// a single declared member of its enum type for GetField to find it.
        /// </summary>
        public static string itemDescription(this System.Enum enumValue)
        {
            // Get the Description attribute value for the enum value
            System.ComponentModel.DescriptionAttribute[] fieldInfo =
                (System.ComponentModel.DescriptionAttribute[])enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            // With no Description attribute the member name itself is returned, for example
            // "affine" for GeodeticObject.affine.
            if (fieldInfo.Length == 0) {
                return enumValue.ToString();
            }

            // Inherited attributes are not searched, and only the first Description attribute
            // found is used.
            return fieldInfo[0].Description;
        }
    }
}
