using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// Ellipsoid/spheroid definition class. Handling eps version of the fully valid ellipsoid statment. or simple class
    /// </summary>
    public class Ellipsoid
    {
        /// <summary>
        /// Known ellipsoids by ID
        /// </summary>
        public static Dictionary<int, Ellipsoid> ellipsoids;

        /// <summary>
        ///  ID
        /// </summary>
        public int ID;

        // set of variables
        /// <summary>
        /// name
        /// </summary>
        public string name;
        /// <summary>
        /// semi-major
        /// </summary>
        public double semiMajor;
        /// <summary>
        /// inv flattening
        /// </summary>
        public double invFlat;
        /// <summary>
        /// semi-minor
        /// </summary>
        public double semiMinor;

        /// <summary>
        /// for source (when available)
        /// </summary>
        private string s_semiMajor, s_invFlat, s_semiMinor;

        /// <summary>
        /// Find ellipsoid by text and parameters
        /// </summary>
        /// <param name="p">text to search for</param>
        /// <param name="semi_major">optional semi major to match</param>
        /// <param name="inv_flat">optional inv flat to match</param>
        /// <returns>null or ellipsoid</returns>
        public static Ellipsoid find(string p, double semi_major = 0, double inv_flat = 0)
        {
            // Loads the shared definitions first so that the ellipsoids dictionary is populated
            // before it is enumerated.
            Geodesy.init();
            // Every word must appear in the name, ignoring case. A null p throws here. An empty p
            // splits into one empty word, which every name contains.
            string[] words = p.ToLower().Split(' ');
            Ellipsoid first = null;
            foreach (KeyValuePair<int, Ellipsoid> e in Ellipsoid.ellipsoids) {
                bool good = true;
                foreach (string word in words) {
                    if (!e.Value.name.ToLower().Contains(word)) {
                        good = false;
                        break;
                    }

                }
                // The length check stops an empty search text from matching every name. With empty
                // text, only the parameter comparison below can select a result.
                if (good && p.Length > 0) {
                    // Remembers the first name match so it can be returned when no entry also
                    // matches the parameters.
                    if (first==null)
                        first = e.Value;
                    // A parameter of 0 means "don't care". A name match whose nonzero parameters
                    // differ is skipped, and the parameter-only check below is skipped with it.
                    if (((e.Value.semiMajor != semi_major) && (semi_major != 0)) ||
                        ((e.Value.invFlat != inv_flat) && (inv_flat != 0)))
                        continue;
                    // The first entry that matches both the words and the given parameters wins
                    // straight away.
                    return e.Value;
                }
                // An exact parameter match replaces any remembered name-only match. With both
                // parameters at 0, only entries whose own values are 0 match here.
                if ((e.Value.semiMajor == semi_major) && (e.Value.invFlat == inv_flat))
                    first = e.Value;
            }
            // Null when nothing matched the name or the parameters.
            return first;
        }



        /// <summary>
        /// True if WGS84
        /// </summary>
        public bool IsWgs84 {
            // Identified by the authority ID alone, not by comparing the axis values.
            get{ return ID==7030; }
        }
        /// <summary>
        /// used by the system to create the old version
        /// </summary>
        /// <param name="dr">what was read</param>
        internal Ellipsoid(SimpleSQLReader.SQLRow dr)
        {
            this.dr = dr;
            // Column 3 is never read. Columns 2, 4 and 5 hold semi-major, inverse flattening and
            // semi-minor.
            ID=dr.getColumn_int(0);
            name=dr.getColumn_string(1);
            semiMajor=dr.getColumn_double(2);
            invFlat = dr.getColumn_double(4);
            semiMinor=dr.getColumn_double(5);
            // The raw column text is kept so that saveConversion can write the values exactly as
            // the source gave them. A null string means the column was absent.
            s_semiMajor=dr.getColumn_string(2);
            s_invFlat=dr.getColumn_string(4);
            s_semiMinor=dr.getColumn_string(5);
            if (s_invFlat == null) {
                // Derived as a/(a-b). For example, a=6378137 and b=6356752.314 give about 298.257.
                // When a equals b, double division gives infinity.
                invFlat = semiMajor / (semiMajor - semiMinor);
            } else {
                if (s_semiMajor != null && s_semiMinor == null) {
                    // Derived as b = a - a/f. For example, a=6378137 and f=298.257223563 give
                    // about 6356752.314.
                    semiMinor = semiMajor - semiMajor / invFlat;
                }
            }
        }

        private SimpleSQLReader.SQLRow dr;

        /// <summary>
        /// used by the system to create the version compatible with version 6.9.3
        /// </summary>
        /// <param name="record">what was read</param>
        internal Ellipsoid(DbDataReader record)
        {
            this.ID = record.GetInt32(0);
            this.name = record.GetString(1);
            // Column 2 holds a unit-of-measure code for the axis lengths.
            int uom = record.GetInt32(2);

            // get conversion to si value
            double scale = 1.0;
            CoordinateSystem.UnitOfMeasurement uomm;
            // An unknown unit code leaves the scale at 1, so the lengths are used as stored.
            if (CoordinateSystem.UnitOfMeasurement.units.TryGetValue(uom, out uomm))
                scale = uomm.convertToSI(1.0);

            // get semi major and scale to meters
            semiMajor = record.GetDouble(3) * scale;
            // When inverse flattening is missing, it is derived from the scaled axes. It is a
            // ratio, so it needs no unit scaling.
            if (record.IsDBNull(4)) {
                semiMinor = record.GetDouble(5) * scale;
                invFlat = semiMajor / (semiMajor - semiMinor);
            } else {
                invFlat = record.GetDouble(4);
                // Derived from the already scaled semi-major, so the semi-minor axis ends up in
                // meters too.
                semiMinor = semiMajor - semiMajor / invFlat;
            }
        }

        /// <summary>
        /// construct from ellipoid
        /// </summary>
        /// <param name="other">to copy</param>
        public Ellipsoid(Ellipsoid other)
        {
            // A copy gets a fresh ID and a fixed name. Only the numeric values are copied, not the
            // source text.
            this.ID=Geodesy.GetNextUserId();
            this.name="User Defined";
            this.semiMajor=other.semiMajor;
            this.semiMinor=other.semiMinor;
            this.invFlat=other.invFlat;
            // Registers the copy in the shared table. Dictionary.Add throws if the ID is already
            // present.
            Ellipsoid.ellipsoids.Add(ID,this);
        }

        /// <summary>
        /// construct from semi major and inverse flattening
        /// </summary>
        /// <param name="semiMajor">semi major</param>
        /// <param name="invFlattening">inverse flattening</param>
        public Ellipsoid(double semiMajor, double invFlattening)
        {
            this.semiMajor=semiMajor;
            this.invFlat=invFlattening;
        }
        /// <summary>
        /// Empty ellipsoid
        /// </summary>
        public Ellipsoid()
        {
        }

        /// <summary>
        /// Create the current WKT
        /// </summary>
        /// <param name="amount"> how much to save</param>
        /// <returns></returns>
        internal Geodesy.WKT saveConversion(Geodesy.saveAmount amount)
        {
            Geodesy.WKT rt = new Geodesy.WKT();
            rt.type = "SPHEROID";
            if (amount == Geodesy.saveAmount.Full) {
                // The name is written only for the full save amount. Other amounts emit just the
                // values and the authority.
                rt.name = name;
            }
            // Uses the source text when present, so the written numbers keep their original
            // form. Otherwise the doubles are written.
            rt.addOptions(new string[] {
                s_semiMajor ?? semiMajor.ToString("R", CultureInfo.InvariantCulture),
                s_invFlat ?? invFlat.ToString("R", CultureInfo.InvariantCulture) });
            rt.addChild("AUTHORITY", "EPSG").addOptions(new string[] { ID.ToString() });
            return rt;
        }

        /// <summary>
        /// make string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return "("+ID.ToString()+") "+ name;
        }

    }
}
