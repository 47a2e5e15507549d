/*
 * Projection is the coordinate-operation type for map projections, built from a database row or a
 * data reader. find looks through the loaded coordinate operations for a projection by name terms
 * and parameter values. It returns at once when the parameters match with enough weight, and
 * otherwise returns the projection with the shortest name that contains every term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using Alvetro.MGeodesy.Definitions;
using System.Data.Common;
using static Alvetro.MGeodesy.Definitions.SimpleSQLReader;

namespace Alvetro.MGeodesy.Definitions
{
    public class Projection : CoordinateOperation
    {

        internal Projection(SQLRow dr)
            :
            base(dr)
        {
        }
        internal Projection(DbDataReader record)
            :
            base(record)
        {
        }

        public static Projection find(string projectionName, double scale = double.NaN, double Easting = double.NaN, double Northing = double.NaN, double LongDeg = double.NaN, double LatDeg = double.NaN, int UTMZone = Int32.MinValue)
        {
            // A name such as "UTM zone 32 (north)" becomes "UTM zone 32 N". It is then split into
            // the terms "utm", "zone", "32" and "n".
            if (projectionName.Contains("UTM") && projectionName.Contains("north"))
            {
                projectionName = projectionName.Replace("(north)", "");
                projectionName += "N";
            }
            string[] terms = projectionName.ToLower().Split(' ');
            // The operation tables are loaded before they are searched.
            Geodesy.init();
            if (projectionName.ToLower() == "transverse mecator" || //Wrong EPSG name
                projectionName.ToLower() == "transverse mercator")//correct EPSG name
            {
                List<CoordinateOperation> trans = new List<CoordinateOperation>();
                foreach (var cP in coordinateOperations)
                    if (cP.Value.opMethod == 9807)
                        trans.Add(cP.Value);
            }
            Projection best = null;
            foreach (var cP in coordinateOperations)
            {
                if (cP.Value is Projection)
                {
                    Projection p = (Projection)cP.Value;
                    bool match = true;
                    foreach (string term in terms)
                        if (!p.name.ToLower().Contains(term))
                        {
                            match = false;
                            break;
                        }
                    if (match)
                    {
                        // Among name matches, the one with the shortest name wins, because extra
                        // words make a name less specific.
                        if (best == null || best.name.Length > p.name.Length)
                            best = p;
                    }

                    int weight = 0;
                    // When all five testParam checks pass and the accumulated weight is above 1,
                    // this projection is returned at once, ahead of any name match.
                    if (p.testParam(LatDeg, 8801, ref weight) &&
                        p.testParam(LongDeg, 8802, ref weight) &&
                        p.testParam(scale, 8805, ref weight) &&
                        p.testParam(Easting, 8806, ref weight) &&
                        p.testParam(Northing, 8807, ref weight) && weight > 1
                    )
                        return p;

                }
            }
            return best;
        }
    }
}
