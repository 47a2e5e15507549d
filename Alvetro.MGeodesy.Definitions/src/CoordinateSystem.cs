/*
 * Holds coordinate system, axis and unit-of-measure records read from SQL rows or a DbDataReader
 * in static lookup tables. Axes attach themselves to their parent system during construction, so
 * systems must be loaded before their axes. Units convert values to SI through two stored factors
 * and can list every unit linked to them through shared target units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;

namespace Alvetro.MGeodesy.Definitions
{
	public class CoordinateSystem
	{
		public int ID;
		public String name;
		public String type;
		public int axis;
		public String scope;

		override public string ToString()
		{
			return ID.ToString() + " " + name;
		}

		public List<Axis> axisDef = new List<Axis>();
		public static Dictionary<int, CoordinateSystem> systems = new Dictionary<int, CoordinateSystem>();

		public CoordinateSystem(SimpleSQLReader.SQLRow dr)
		{
			this.ID = dr.getColumn_int(0);
			this.name = dr.getColumn_string(1);
			this.type = dr.getColumn_string(2);
			this.axis = dr.getColumn_int(3);
			this.scope = dr.getColumn_string(4);
		}
		public CoordinateSystem(DbDataReader record)
		{
			this.ID = record.GetInt32(0);
			this.name = record.GetString(1);
			this.type = record.GetString(2);
			this.axis = record.GetInt16(3);
			this.scope = record.IsDBNull(4) ? "" : record.GetString(4);
		}

		//unit of measurement
		public class UnitOfMeasurement
		{
			public int id;
			public String name;
			public String type;
			public int target_uom;

			/// <summary>
			/// Computes val × factor_b / factor_c. For example, factor_b 1 and factor_c 1000 turn
			/// 2500 into 2.5. When factor_c is 0 because of a null column, the result is infinity
			/// or NaN.
			/// </summary>
			public double convertToSI(double val)
			{
				return val * factor_b / factor_c;
			}

			public static Dictionary<int, UnitOfMeasurement> units = new Dictionary<int, UnitOfMeasurement>();

			override public string ToString()
			{
				return "(" + id.ToString() + ") " + name;
			}

			private double factor_b;
			private double factor_c;

			public UnitOfMeasurement targetUnit
			{
				get
				{
					UnitOfMeasurement res = null;
					units.TryGetValue(target_uom, out res);
					return res;
				}
			}

			public UnitOfMeasurement(SimpleSQLReader.SQLRow dr)
			{
				this.id = dr.getColumn_int(0);
				this.name = dr.getColumn_string(1);
				this.type = dr.getColumn_string(2);
				this.target_uom = dr.getColumn_int(3);
				this.factor_b = dr.getColumn_double(4);
				this.factor_c = dr.getColumn_double(5);
			}
			internal UnitOfMeasurement(DbDataReader record)
			{
				this.id = record.GetInt32(0);
				this.name = record.GetString(1);
				this.type = record.GetString(2);
				this.target_uom = record.GetInt32(3);
				this.factor_b = record.IsDBNull(4) ? 0 : record.GetDouble(4);
				this.factor_c = record.IsDBNull(5) ? 0 : record.GetDouble(5);
			}

			/// <summary>
			/// Collects units breadth-first, starting with this unit. For each unit in the list, it
			/// adds that unit's target and every unit sharing the same target. The indexed loop
			/// sees entries appended during the scan, and Contains stops duplicates, so the loop
			/// ends.
			/// </summary>
			public List<UnitOfMeasurement> relatedUnits()
			{
				List<UnitOfMeasurement> res = new List<UnitOfMeasurement>();

				res.Add(this);

				for (int i = 0; i < res.Count; i++)
				{
					UnitOfMeasurement test = res[i];

					foreach (KeyValuePair<int, UnitOfMeasurement> pair in units)
					{ 
						if (pair.Key == test.target_uom)
						{
							if (!res.Contains(pair.Value))
								res.Add(pair.Value);
							continue;
						}

						if (pair.Value.target_uom == test.target_uom)
						{
							if (!res.Contains(pair.Value))
								res.Add(pair.Value);
						}

					}
				}

				return res;
			}
		}

		public class Axis
		{
			public static List<Axis> allAxis = new List<Axis>();

			public int coordinateSystem;
			public int nameID;
			public String name;
			public String definition;
			public int uom;
			public int index;

			public Axis(SimpleSQLReader.SQLRow dr)
			{
				// The value in column 0 is read and discarded.
				dr.getColumn_int(0);

				this.coordinateSystem = dr.getColumn_int(1);
				this.nameID = dr.getColumn_int(2);
				this.definition = dr.getColumn_string(3);
				this.name = dr.getColumn_string(4);
				this.uom = dr.getColumn_int(5);
				this.index = dr.getColumn_int(6);

				CoordinateSystem parent;
				// The axis is added only if its system is already in systems. An axis read before
				// its system is left unattached.
				if (CoordinateSystem.systems.TryGetValue(coordinateSystem, out parent))
					parent.axisDef.Add(this);
			}
			public Axis(DbDataReader record)
			{
				this.coordinateSystem = record.GetInt32(1);
				this.nameID = record.GetInt32(2);
				this.definition = record.GetString(3);
				this.name = record.GetString(4);
				this.uom = record.IsDBNull(5) ? 0 : record.GetInt32(5);
				this.index = record.GetInt16(6);

				CoordinateSystem parent;
				if (CoordinateSystem.systems.TryGetValue(coordinateSystem, out parent))
					parent.axisDef.Add(this);
			}

			public UnitOfMeasurement unitOfMeasure
			{
				get 
				{
					UnitOfMeasurement res = null;
					UnitOfMeasurement.units.TryGetValue(this.uom, out res);
					return res;
				}
			}
		}
	}
}
