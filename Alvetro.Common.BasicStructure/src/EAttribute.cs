/*
 * Base model for per-record attributes. An attribute carries a name, byte size and DbType, plus
 * running min and max statistics and internal buffer coordinates. Static helpers convert between
 * DbType, type-name strings, byte sizes and the concrete typed subclasses. They also convert a
 * whole attribute list to and from EAttributeDTO objects through AttributesInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Alvetro.Common.BasicStructure
{
    public abstract class EAttribute
    {
        /// <summary>
        /// Index handed to the record's typed get and set calls; internal, so only this assembly
        /// assigns it. CopyMembers carries it and BufferByteOffset to copies.
        /// </summary>
        internal int BufferIndex { get; set; }
        internal int BufferByteOffset { get; set; }

        public string name { get; set; } = "";
        public string description { get; set; }
        /// <summary>
        /// min and max start at the extreme sentinels. double.MinValue is the most negative double,
        /// so any real value replaces it.
        /// </summary>
        public double min { get; set; }
        public double max { get; set; }
        public int size { get; set; }
        public DbType type { get; set; }

        public EAttribute(string name, int size, DbType type)
        {
            this.name = name;
            this.size = size;
            this.type = type;
            this.description = "";

            min = double.MaxValue;
            max = double.MinValue;
        }

        public abstract EAttribute Copy();

        public abstract double GetValueAsDouble(DatabaseRecord record);
        public abstract void SetValueAsDouble(DatabaseRecord record, double value);

        public abstract int SerializeAttributeValueToByteArray(DatabaseRecord record, byte[] byteArray, int offset);
        public abstract double[] DeserializeByteArrayToDoubleArray(byte[] byteArray, int numPoints, int offset, int bytes);

        /// <summary>
        /// Returns 0 for every DbType not listed, such as strings.
        /// </summary>
        public static int GetAttributeTypeSize(DbType type)
        {
            switch (type)
            {
                case DbType.Byte:
                case DbType.SByte:
                    return 1;
                case DbType.Int16:
                case DbType.UInt16:
                    return 2;
                case DbType.Int32:
                case DbType.Single:
                case DbType.UInt32:
                    return 4;
                case DbType.Double:
                case DbType.Int64:
                case DbType.UInt64:
                    return 8;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Sizes are widened to the storage class: signed bytes and 16-bit types go into an int
        /// attribute, 64-bit integers into a double, so values may lose range or precision.
        /// </summary>
        public static EAttribute NewAttributeByTypeSize(string name, DbType type)
        {
            switch (type)
            {
                case DbType.Byte:
                    return new EAttributeByte(name);
                case DbType.Int16:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.Int32:
                case DbType.UInt32:
                    return new EAttributeInt(name);
                case DbType.Single:
                    return new EAttributeFloat(name);
                case DbType.Double:
                case DbType.Int64:
                case DbType.UInt64:
                    return new EAttributeDouble(name);
                default:
                    throw new ArgumentException("Unsupported attribute type");
            }
        }
        /// <summary>
        /// Unlisted types yield "error". TypenameToType does not map that back, so it lands on
        /// AnsiString.
        /// </summary>
        public static string GetAttributeTypename(DbType type)
        {
            switch (type)
            {
                case DbType.SByte:
                    return "int8";
                case DbType.Int16:
                    return "int16";
                case DbType.Int32:
                    return "int32";
                case DbType.Int64:
                    return "int64";


                case DbType.Byte:
                    return "uint8";
                case DbType.UInt16:
                    return "uint16";
                case DbType.UInt32:
                    return "uint32";
                case DbType.UInt64:
                    return "uint64";

                case DbType.Single:
                    return "float";
                case DbType.Double:
                    return "double";


                default:
                    return "error";
            }
        }
        /// <summary>
        /// Inverse of GetAttributeTypename for all ten listed names. Matching is case-sensitive.
        /// </summary>
        public static DbType TypenameToType(string typeName)
        {
            switch (typeName)
            {
                case "int8":
                    return DbType.SByte;
                case "int16":
                    return DbType.Int16;
                case "int32":
                    return DbType.Int32;
                case "int64":
                    return DbType.Int64;


                case "uint8":
                    return DbType.Byte;
                case "uint16":
                    return DbType.UInt16;
                case "uint32":
                    return DbType.UInt32;
                case "uint64":
                    return DbType.UInt64;

                case "float":
                    return DbType.Single;
                case "double":
                    return DbType.Double;


                // AnsiString serves as the unknown marker; NewAttributeByTypeSize rejects it with
                // ArgumentException.
                default:
                    return DbType.AnsiString;
            }
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Returns a copy that keeps buffer position and description but restarts the statistics,
        /// so the next serialization pass collects fresh min and max values.
        /// </summary>
        public static EAttribute CopyAttributeWithDefaultMinMax(EAttribute att)
        {
            var ret = att.Copy();
            ret.min = double.MaxValue;
            ret.max = double.MinValue;

            return ret;
        }

        /// <summary>
        /// An unknown TypeName throws through NewAttributeByTypeSize. Widening also means a round
        /// trip can change names: a DTO typed "int16" becomes an EAttributeInt with type Int32, so
        /// ConvertToDTO later reports "int32". Min and Max replace the constructor's sentinels.
        /// </summary>
        public static AttributesInfo CreateFromDTO(List<EAttributeDTO> attributesDTO)
        {
            List<EAttribute> attributes = new List<EAttribute>();
            foreach (var item in attributesDTO)
            {
                var att = NewAttributeByTypeSize(item.Name, TypenameToType(item.TypeName));
                att.description = item.Description;

                att.min = item.Min;
                att.max = item.Max;

                attributes.Add(att);
            }

            AttributesInfo att_info = new AttributesInfo(attributes);
            return att_info;
        }

        /// <summary>
        /// Walks Attributes_Excl_XYZ in order; type names come from GetAttributeTypename.
        /// </summary>
        public static List<EAttributeDTO> ConvertToDTO(AttributesInfo attributesInfo)
        {
            List<EAttributeDTO> attributesDTO = new List<EAttributeDTO>();
            foreach (var item in attributesInfo.Attributes_Excl_XYZ)
            {
                var dto = new EAttributeDTO()
                {
                    Name = item.name,
                    Description = item.description,
                    Min = item.min,
                    Max = item.max,
                    TypeName = GetAttributeTypename(item.type)
                };
                attributesDTO.Add(dto);
            }

            return attributesDTO;
        }

        /// <summary>
        /// Copies everything except name, size and type, which the subclass Copy methods already
        /// pass to the constructor.
        /// </summary>
        public void CopyMembers(EAttribute att)
        {
            description = att.description;
            min = att.min;
            max = att.max;
            BufferIndex = att.BufferIndex;
            BufferByteOffset = att.BufferByteOffset;
        }
    }

    /// <summary>
    /// Typed layer over EAttribute; the GetValue and SetValue pair lets callers work without the
    /// double conversion.
    /// </summary>
    public abstract class EAttribute<T> : EAttribute
    {
        public EAttribute(string name, int size, DbType type) : base(name, size, type)
        {
        }

        public abstract T GetValue(DatabaseRecord record);
        public abstract void SetValue(DatabaseRecord record, T value);
    }

    /// <summary>
    /// Transfer shape for one attribute; TypeName holds the strings GetAttributeTypename produces.
    /// </summary>
    public class EAttributeDTO
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string TypeName { get; set; }
    }
}
