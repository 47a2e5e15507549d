/*
 * Defines an enum of EPSG format codes, each mapped to a fixed integer.
 */
namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {
        /// <summary>
        /// Members carry explicit numeric values, so renaming a member is safe, but changing a
        /// value alters the integer any stored or converted code refers to.
        /// </summary>
        public enum EPSG_Format
        {
            Integer = 0x1,
            FloatingPoint = 0x2,
            Engineering = 0x3,
            Text = 0x4,
            Boolean = 0x5,
            RelativeTime = 0xa,
            DateAndTime = 0xb,
            JulianDayAndTime = 0xc,
            Degree_H = 0x14,
            Degree_Minute = 0x15,
            Degree_Minute_H = 0x16,
            D_M_S = 0x17,
            D_M_S_H = 0x18,
            H_Degree = 0x19,
            H_Degree_Minute = 0x1a,
            H_Degree_Minute_Second = 0x1b,
            Sexagesimal_DM = 0x1c,
            Sexagesimal_DMS = 0x1d,
            Sexagesimal_DMSss = 0x1e
        }
    }
}
