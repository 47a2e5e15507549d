/*
 * Stores a 3D vector as one "P" string of x, y and z separated by spaces. Each value is formatted
 * with three decimals in invariant culture and parsed back the same way.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NaviModel
{
    public class NMVector3D : EVector3D, ESerializable
    {
        public NMVector3D() { }
        public NMVector3D(EVector3D p) : base(p) { }

        public void Serialize(ESerializer ser)
        {
            string sPoint = null;
            if(ser.IsSaving())
            {
                // F3 rounds each value to three decimals, for example 1.23456 becomes "1.235".
                // Invariant culture keeps '.' as the decimal separator on every locale.
                string sX = x.ToString("F3", CultureInfo.InvariantCulture);
                string sY = y.ToString("F3", CultureInfo.InvariantCulture);
                string sZ = z.ToString("F3", CultureInfo.InvariantCulture);
                sPoint = sX + " " + sY + " " + sZ;
                ser.SerializeString(ref sPoint, "P");
                return;
            }

            ser.SerializeString(ref sPoint, "P");
            // A component that is missing keeps its current value, while a component that is
            // present but cannot be parsed becomes 0 through TryParse's out argument.
            var sp = sPoint.Split(' ');
            if(sp.Length >= 1)
                Double.TryParse(sp[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
            if (sp.Length >= 2)
                Double.TryParse(sp[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
            if (sp.Length >= 3)
                Double.TryParse(sp[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);
        }


        /// <summary>
        /// Has an empty body, so this type saves and loads no lists.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {

        }

        /// <summary>
        /// Static form of the type name, "V3"; GetTypeName returns the same value.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "V3";
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

    }
}
