using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace Alvetro.Utils
{
    /// <summary>
    /// Small helpers shared by all parts: display names of enum values, colour and time conversions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The text shown for an enum value instead of its identifier.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class FriendlyNameAttribute : Attribute
        {
            public string Name { get; }

            public FriendlyNameAttribute(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// The FriendlyName given to the enum value, else its identifier.
        /// </summary>
        public static string FriendlyName(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            FriendlyNameAttribute a = field?.GetCustomAttribute<FriendlyNameAttribute>();
            return a != null ? a.Name : name;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local time is converted to UTC first, any other is taken
        /// as UTC.
        /// </summary>
        public static double ToUnixTime(this DateTime t)
        {
            if (t.Kind == DateTimeKind.Local)
                t = t.ToUniversalTime();
            return (t - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// ISO 8601 basic format, e.g. 20240131T235959, which is safe in file names.
        /// </summary>
        public static string ToISO8601File(this DateTime t)
        {
            return t.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The complementary colour (each channel 255 - value), alpha kept.
        /// </summary>
        public static Color Inverse(this Color c)
        {
            return Color.FromArgb(c.A, 255 - c.R, 255 - c.G, 255 - c.B);
        }

        /// <summary>
        /// The colour with alpha a (0..255).
        /// </summary>
        public static Color WithAlpha(this Color c, int a)
        {
            return Color.FromArgb(a, c.R, c.G, c.B);
        }

        /// <summary>
        /// Width and height of the text in whole pixels as drawn with g.DrawString, without the
        /// padding MeasureString adds (typographic layout).
        /// </summary>
        public static MeasureStringMetrics MeasureStringBetter(Graphics g, string s, Font f)
        {
            SizeF size = g.MeasureString(s ?? "", f, new PointF(0, 0), StringFormat.GenericTypographic);
            return new MeasureStringMetrics() { w = (int)Math.Ceiling(size.Width), h = (int)Math.Ceiling(size.Height) };
        }
    }

    /// <summary>
    /// Size of a measured text in pixels.
    /// </summary>
    public struct MeasureStringMetrics
    {
        public int w;
        public int h;
    }
}
