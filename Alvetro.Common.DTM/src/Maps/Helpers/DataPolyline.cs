/*
 * Holds a named polyline of 3D points with a database id and a type. It round-trips through a '|'
 * separated text form: id, name, numeric type, then one field per point.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Maps.Helpers
{
    public class DataPolyline
    {
        public enum polyType : int
        {
            Unknown = 0,
            CleanedArea = 1
        }

        public int db_id = -1;
        public string name;
        public List<EVector3D> points = new List<EVector3D>();
        public polyType type = polyType.Unknown;


        public DataPolyline()
        {

        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(db_id.ToString() + "|"); // 0
            sb.Append(name + "|"); // 1
            sb.Append(((int)type).ToString());

            foreach (var p in points)
                sb.Append("|" + p.ToString());

            return sb.ToString();
        }

        public static DataPolyline FromString(string s)
        {
            string[] a = s.Split(new char[] { '|' });
            var p = new DataPolyline();

            // Fewer than three fields or an unparsable id returns an object with id -1, no name
            // and no points.
            if (a.Length < 3) return p;
            if (!int.TryParse(a[0], out p.db_id)) return p;

            p.name = a[1];
            // A type that fails to parse becomes 0, which is Unknown.
            int.TryParse(a[2], out int type);
            p.type = (DataPolyline.polyType)type;

            for (int i = 3; i < a.Length; i++)
                p.points.Add(EVector3D.FromString(a[i]));


            return p;
        }
    }


}
