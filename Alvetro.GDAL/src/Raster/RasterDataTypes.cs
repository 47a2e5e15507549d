/*
 * Converts between this library's raster data type enum and the GDAL `DataType` enum, and turns
 * resampling choices into text and a yes/no decision. The two static converters are mirror-image
 * switch statements, so a type added to one side needs a matching case in both. The friendly-name
 * attributes give display text for each enum member. `RasterResamplingDataTypeToString` and
 * `PerformResampling` both treat `none` specially: one turns it into the text "none", the other
 * into false.
 */
using OSGeo.GDAL;
using System;
using static Alvetro.Utils.Extensions;

namespace Alvetro.GDAL.Raster
{
    /// <summary>
    /// Enumeration types being used to overcome problem of understanding
    /// C# to unmanaged interfacing (SWIG).
    /// </summary>    
    public class RasterDataTypes
    {
        #region enumerations

        /// <summary>
        /// raster data types
        /// </summary>
        public enum RasterDataType
        {
            /// <summary>
            /// The values are given explicitly. The conversions below use named cases rather than
            /// numeric casts, so these numbers are only this enum's own identity.
            /// </summary>
            [FriendlyName("Unknown")]
            Unknown = 0,
            [FriendlyName("Byte - unsigned integer 8 bit")]
            Byte = 1,
            [FriendlyName("UInt16 - unsigned integer 16 bit")]
            UInt16 = 2,
            [FriendlyName("Int16 - signed integer 16 bit")]
            Int16 = 3,
            [FriendlyName("UInt32 - unsigned integer 32 bit")]
            UInt32 = 4,
            [FriendlyName("Int32 - signed integer 32 bit")]
            Int32 = 5, 
            [FriendlyName("Float32 - signed floating point 32 bit")]
            Float32 = 6, 
            [FriendlyName("Float64 - signed floating point 64 bit")]
            Float64 = 7, 
            /// <summary>
            /// The C-prefixed complex types have friendly names that carry just the type name,
            /// unlike the described real types above.
            /// </summary>
            [FriendlyName("CInt16")]
            CInt16 = 8,
            [FriendlyName("CInt32")]
            CInt32 = 9, 
            [FriendlyName("CFloat32")]
            CFloat32 = 10, 
            [FriendlyName("CFloat64")]
            CFloat64 = 11,
            /// <summary>
            /// `TypeCount` is carried through both conversions like an ordinary type, mapping to
            /// and from `GDT_TypeCount`.
            /// </summary>
            [FriendlyName("TypeCount")]
            TypeCount = 12, 
        }

        /// <summary>
        /// Describes the band layout of a raster rather than its pixel type. Nothing in this class
        /// converts or inspects it.
        /// </summary>
        public enum RasterTypes
        {
            [FriendlyName("1-band")]
            SingleBand = 0,
            [FriendlyName("RGB")]
            RGB = 1,
            [FriendlyName("ARGB")]
            ARGB = 2,
            [FriendlyName("Gray")]
            Gray = 3,
            /// <summary>A bathymetric surface: depth and its uncertainty (BAG).</summary>
            [FriendlyName("Depths")]
            DEPTHS = 4
        }

        /// <summary>
        /// Member names are lowercase so that `RasterResamplingDataTypeToString` can return the
        /// same word. For example, `cubicspline` gives "cubicspline".
        /// </summary>
        public enum RasterResamplingTypes
        {
            [FriendlyName("No resampling")]
            none = 0,
            [FriendlyName("Nearest neighbour resampling")]
            near = 1,
            [FriendlyName("Bilinear resampling")]
            bilinear = 2,
            [FriendlyName("Cubic resampling")]
            cubic = 3,
            [FriendlyName("Cubic spline resampling")]
            cubicspline = 4,
            [FriendlyName("Lanczos resampling")]
            lanczos = 5,
            [FriendlyName("Aerage resampling")]
            average = 6,
            [FriendlyName("Mode resampling")]
            mode = 7,
            [FriendlyName("Maximum resampling")]
            max = 8,
            [FriendlyName("minimum resampling")]
            min = 9,
            [FriendlyName("Median resampling")]
            med = 10,
            [FriendlyName("First quartile resampling")]
            q1 = 11,
            [FriendlyName("Third quartile resampling")]
            q4 = 12
        }


        #endregion

        #region static functions

        /// <summary>
        /// converts the represented raster data type to the GDAL based
        /// data type.
        /// </summary>
        /// <param name="dataType">raster datatype</param>
        /// <returns>gdal datatype</returns>
        public static DataType RasterDataTypeToGDTDataType(RasterDataType dataType)
        {
            // Every named member has a case. An integer cast to this enum outside 0..12 reaches
            // the default and throws `ArgumentOutOfRangeException`.
            switch (dataType)
            {
                case RasterDataType.Unknown:
                    return DataType.GDT_Unknown;
                case RasterDataType.Byte:
                    return DataType.GDT_Byte;
                case RasterDataType.UInt16:
                    return DataType.GDT_UInt16;
                case RasterDataType.Int16:
                    return DataType.GDT_Int16;
                case RasterDataType.UInt32:
                    return DataType.GDT_UInt32;
                case RasterDataType.Int32:
                    return DataType.GDT_Int32;
                case RasterDataType.Float32:
                    return DataType.GDT_Float32;
                case RasterDataType.Float64:
                    return DataType.GDT_Float64;
                case RasterDataType.CInt16:
                    return DataType.GDT_CInt16;
                case RasterDataType.CInt32:
                    return DataType.GDT_CInt32;
                case RasterDataType.CFloat32:
                    return DataType.GDT_CFloat32;
                case RasterDataType.CFloat64:
                    return DataType.GDT_CFloat64;
                case RasterDataType.TypeCount:
                    return DataType.GDT_TypeCount;
                default:
                    throw new ArgumentOutOfRangeException("dataType", "Unsupported data type.");
            }
        }

        /// <summary>
        /// converts a GDAL based data type (enumeartion) to a raster enumeration type.
        /// </summary>
        /// <param name="dataType">GDAL based data type</param>
        /// <returns>raster data type</returns>
        public static RasterDataType GDTRasterDataTypeToDataType(DataType dataType)
        {
            // This is the reverse of `RasterDataTypeToGDTDataType`. Any `DataType` value without a
            // case here throws instead of falling back to `Unknown`, so callers must be ready for
            // the exception.
            switch (dataType)
            {
                case DataType.GDT_Unknown:
                    return RasterDataType.Unknown;
                case DataType.GDT_Byte:
                    return RasterDataType.Byte;
                case DataType.GDT_UInt16:
                    return RasterDataType.UInt16;
                case DataType.GDT_Int16:
                    return RasterDataType.Int16;
                case DataType.GDT_UInt32:
                    return RasterDataType.UInt32;
                case DataType.GDT_Int32:
                    return RasterDataType.Int32;
                case DataType.GDT_Float32:
                    return RasterDataType.Float32;
                case DataType.GDT_Float64:
                    return RasterDataType.Float64;
                case DataType.GDT_CInt16:
                    return RasterDataType.CInt16;
                case DataType.GDT_CInt32:
                    return RasterDataType.CInt32;
                case DataType.GDT_CFloat32:
                    return RasterDataType.CFloat32;
                case DataType.GDT_CFloat64:
                    return RasterDataType.CFloat64;
                case DataType.GDT_TypeCount:
                    return RasterDataType.TypeCount;
                default:
                    throw new ArgumentOutOfRangeException("dataType", "Unsupported data type.");
            }
        }

        public static string RasterDataTypeToString(DataType dataType)
        {
            // `DataType` member names start with the four-character "GDT_" prefix, which this
            // strips. For example, `GDT_Float32` becomes "Float32". A value with no enum name
            // formats as its number, and if that number has fewer than four characters `Remove`
            // throws.
            return dataType.ToString().Remove(0, 4);
        }

        public static string RasterResamplingDataTypeToString(RasterResamplingTypes resampleType)
        {
            // `none` has no case of its own and, like any undefined value, falls to the default
            // "none". The other twelve members each return their member name.
            switch (resampleType)
            {
                case RasterResamplingTypes.near:
                    return "near";
                case RasterResamplingTypes.bilinear:
                    return "bilinear";
                case RasterResamplingTypes.cubic:
                    return "cubic";
                case RasterResamplingTypes.cubicspline:
                    return "cubicspline";
                case RasterResamplingTypes.lanczos:
                    return "lanczos";
                case RasterResamplingTypes.average:
                    return "average";
                case RasterResamplingTypes.mode:
                    return "mode";
                case RasterResamplingTypes.max:
                    return "max";
                case RasterResamplingTypes.min:
                    return "min";
                case RasterResamplingTypes.med:
                    return "med";
                case RasterResamplingTypes.q1:
                    return "q1";
                case RasterResamplingTypes.q4:
                    return "q4";
                default:
                    return "none";
            }
        }


        /// <summary>
        /// Function returns true, if any resampling shall be performed.
        /// </summary>
        public static bool PerformResampling(RasterResamplingTypes resamplingType)
        {
            // Only `none` returns false. Every other value returns true, including integers cast
            // to the enum that have no named member.
            if (resamplingType == RasterResamplingTypes.none) return false;

            return true;
        }

        #endregion
    }
}
