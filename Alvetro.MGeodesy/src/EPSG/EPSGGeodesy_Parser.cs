/*
 * Maps EPSG text labels and integer type codes onto the library's GeodeticObject and MethodCode
 * enums. Each method is a static lookup with no state. String inputs are trimmed and lower-cased
 * before matching, and integer inputs are matched exactly. Any input that is not listed falls
 * through to the enum's unknown member instead of throwing. The P-1 loader calls the integer
 * variants when a type field is numeric and falls back to ConvertTypeString with the neighbouring
 * text field when it is not.
 */
using System;
using Alvetro.MGeodesy.Definitions;


namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// A .NET access layer to the EPSG database with coordinate conversion.
    /// Access to the EPSG database implemented with public database formats
    /// Done outside of any commercial software.
    /// </summary>
    public class EPSGGeodesy_Parser
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        public static GeodeticObject ConvertTypeString(string inString)
        {
            // Trim and ToLower make the match ignore case and surrounding spaces, so " Geographic
            // 2D " yields GeodeticCoordinateSystem. A null inString throws here, because Trim is
            // called on it directly.
            switch (inString.Trim().ToLower())
            {
                case "projected":
                    return GeodeticObject.projected;
                case "geographic 2d":
                    return GeodeticObject.GeodeticCoordinateSystem;
                case "geographic 3d":
                    return GeodeticObject.GeodeticCoordinateSystem3D;
                case "geocentric":
                    return GeodeticObject.GeocentricCoordinateSystem;
                case "vertical":
                    return GeodeticObject.VerticalCoordinateSystem;
                case "engineering":
                    return GeodeticObject.EngineeringCoordinateSystem;
                // Both the spelling "compund" and the text "compound" are matched here.
                case "compund":
                case "compound":
                    return GeodeticObject.CompoundCoordinateSystem;
                case "affine":
                    return GeodeticObject.AffineCoordinateSystem;
                case "cartesian":
                    return GeodeticObject.CartesianCoordinateSystem;
                case "ellipsoidal":
                    return GeodeticObject.EllipsoidalCoordinateSystem;
                default:
                    break;
            }
            // Reached for every label not listed above, including an empty or all-blank string.
            // Callers get unknown instead of an exception.
            return GeodeticObject.unknown;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        public static MethodCode ConvertMethodString(string inString)
        {
            // Uses the same normalisation as ConvertTypeString. A label without a domain suffix,
            // such as "position vector transformation", is handled the same way as its "(geog2d
            // domain)" form. The section 8 loader uses this method only when the method-code field
            // is not numeric.
            switch (inString.Trim().ToLower())
            {

                case "position vector transformation (geocentric domain)":
                    return MethodCode.Position_Vector_Transformation_XYZ;
                case "position vector transformation (geog3d domain)":
                    return MethodCode.Position_Vector_Transformation_3D;
                case "position vector transformation (geog2d domain)":
                case "position vector transformation":
                    return MethodCode.Position_Vector_Transformation_2D;
                case "coordinate frame rotation (geocentric domain)":
                    return MethodCode.Coordinate_Frame_Rotation_2D;
                case "coordinate frame rotation (geog3d domain)":
                    return MethodCode.Coordinate_Frame_Rotation_3D;
                case "coordinate frame rotation (geog2d domain)":
                case "coordinate frame rotation":
                    return MethodCode.Coordinate_Frame_Rotation_2D; ;
                case "nadcon5 (3d)":
                    return MethodCode.NADCON5_3D;
                case "nadcon5 (2d)":
                    return MethodCode.NADCON5_2D;
                case "nadcon":
                    return MethodCode.NADCON_2D; ;
                case "ntv1":
                    return MethodCode.NTv1_Transformation;
                case "ntv2":
                    return MethodCode.NTv2_Transformation;
                case "geocentric translations (geocentric domain)":

                    return MethodCode.Geocentric_Translation_XYZ;
                case "geocentric translations (geog3d domain)":
                    return MethodCode.Geocentric_Translation_3D;
                case "geocentric translations (geog2d domain)":
                case "geocentric translation":
                    return MethodCode.Geocentric_Translation_2D;

                default:
                    break;
            }
            // Any method label outside this list, including the empty string, becomes
            // MethodCode.unknown, so the transformation is still created with an unknown method.
            return MethodCode.unknown;
        }
 

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public static GeodeticObject ConvertCRSTypeValue(int inValue)
        {
            // Ordinal coding of CRS kinds read from the numeric type field of a section 4 record;
            // for example, 3 gives GeodeticCoordinateSystem3D. Values outside 1 to 7, including 0
            // and negatives, give unknown.
            switch (inValue)
            {
                case 1:
                    return GeodeticObject.projected;
                case 2:
                    return GeodeticObject.GeodeticCoordinateSystem;
                case 3:
                    return GeodeticObject.GeodeticCoordinateSystem3D;
                case 4:
                    return GeodeticObject.GeocentricCoordinateSystem;
                case 5:
                    return GeodeticObject.VerticalCoordinateSystem;
                case 6:
                    return GeodeticObject.EngineeringCoordinateSystem;
                case 7:
                    return GeodeticObject.CompoundCoordinateSystem;
                default:
                    break;
            }
            return GeodeticObject.unknown;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public static GeodeticObject ConvertCoordSysyemTypeValue(int inValue)
        {
            // Uses a separate ordinal scale from ConvertCRSTypeValue for coordinate-system kinds,
            // so the same integer means different things in the two methods; for example, 2 is
            // Cartesian here but Geographic 2D there. Values outside 1 to 5 give unknown.
            switch (inValue)
            {
                case 1:
                    return GeodeticObject.AffineCoordinateSystem;
                case 2:
                    return GeodeticObject.CartesianCoordinateSystem;
                case 3:
                    return GeodeticObject.EllipsoidalCoordinateSystem;
                case 4:
                    return GeodeticObject.LinearCoordinateSystem;
                case 5:
                    return GeodeticObject.VerticalCoordinateSystem;
                default:
                    break;
            }
            return GeodeticObject.unknown;
        }
    }
}
