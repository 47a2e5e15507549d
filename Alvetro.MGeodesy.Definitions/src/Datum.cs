using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;

namespace Alvetro.MGeodesy.Definitions
{
	//deprecated: this class is essentially just a linkage between area and ellipsoid
	//  the EPSG standard uses the the relation between the 2 objects as the important information
	//  The CF/CRS standard does not have a Datum at all.
	//You should NOT rely on this classes behavior, it will most likely be removed at some point in time 
	public class Datum
	{
		public static Dictionary<int, Datum> datums;

		public int ID;
		public string name { get; set; }
		public int ellipsoid_code;
		public int area;
		public String remarks { get; set; }
		public String scope { get; set; }

		/// <param name="p"> Name of the datum </param>
		/// <param name="semi_major">semi major axis length</param>
		/// <param name="inv_flat">inverse flattening</param>
		public static Datum find(string p, double semi_major = 0, double inv_flat = 0)
		{
			// Ensures the static dictionaries are loaded before lookup.
			Geodesy.init();

			Datum res = null;
			// An alias match wins over a name match; with several ellipsoid matches the last one
			// in dictionary order is returned.
			int results = Geodesy.Alias.findAlias("datum", p);
			if (results > 0)
				if (datums.TryGetValue(results, out res))
					return res;

			foreach (KeyValuePair<int, Datum> d in datums)
			{
				if (d.Value.name == p)
					return d.Value;

				Ellipsoid e = d.Value.ellipsoid;
				if (e != null)
					if (e.semiMajor == semi_major && e.invFlat == inv_flat)
						res = d.Value;
			}

			return res;
		}

		public Ellipsoid ellipsoid
		{
			get 
			{
				Ellipsoid res = null;
				Ellipsoid.ellipsoids.TryGetValue(this.ellipsoid_code, out res);

				return res;
			}
		}

		internal Datum(SimpleSQLReader.SQLRow dr)
		{
			this.ID = dr.getColumn_int(0);
			this.name = dr.getColumn_string(1);
			//ignore datum_type
			this.ellipsoid_code = dr.getColumn_int(5);
			//ignore other stuff
			this.area = dr.getColumn_int(7);
			this.scope = dr.getColumn_string(8);
			this.remarks = dr.getColumn_string(9);
		}
		internal Datum(DbDataReader record)
		{
			this.ID = record.GetInt32(0);
			this.name = record.GetString(1);
			this.ellipsoid_code = record.IsDBNull(3) ? 0 : record.GetInt32(3);
			this.area = record.GetInt32(4);
			this.scope = record.IsDBNull(5) ? "" : record.GetString(5);
			this.remarks = record.IsDBNull(6) ? "" : record.GetString(6);
		}

		public Datum(Datum other)
		{
			this.ID = Geodesy.GetNextUserId();

			this.name = "User defined (" + other.name + ")";
			this.ellipsoid_code = other.ellipsoid_code;
			this.area = other.area;
			this.scope = "";
			this.remarks = "";

			datums.Add(ID, this);
		}

		internal Geodesy.WKT saveConversion(Geodesy.saveAmount amount)
		{
			Geodesy.WKT root = new Geodesy.WKT();

			root.type = "DATUM";

			//write name
			if (amount == Geodesy.saveAmount.Full)
				root.name = name;

			//write ID
			root.addChild("AUTHORITY", "EPSG").addOptions(this.ID.ToString());

			//save ellipsoid
			if (amount != Geodesy.saveAmount.Reduced && this.ellipsoid != null)
				root.addChild(this.ellipsoid.saveConversion(amount));

			//return the result
			return root;

		}

		override public string ToString()
		{
			return "(" + ID.ToString() + ") " + name;
		}

		internal static Datum create(Geodesy.WKT wKT)
		{
			Datum res;
			int result;
			// Only known datums are returned; an unknown code gives null and a missing AUTHORITY
			// node throws.
			if (Int32.TryParse(wKT.getChild("AUTHORITY").getParameter(0), out result))
			{
				if (datums.TryGetValue(result, out res))
					return res;
			}

			return null;
		}
	}
}
