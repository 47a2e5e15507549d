/*
 * Builds coordinate operations (transformations between reference systems) and keeps them in a
 * shared static dictionary keyed by ID. Operations come from parsed WKT, database rows or user
 * copies and factory calls, and every path except the database constructors draws a fresh user ID
 * and registers itself on construction. saveConversion writes an operation back to WKT at a chosen
 * level of detail. The source and destination properties resolve the stored system IDs through
 * ReferenceSystem.referenceSystems. The getConversion and getReverseConversion methods turn the
 * operation into a CoordinateOperationMethod for computation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Data.Common;

namespace Alvetro.MGeodesy.Definitions
{
	public class CoordinateOperation
	{
		/// <summary>
		/// Returns null when there is no AUTHORITY child, the code is not an integer, or the METHOD
		/// authority code does not parse. A code already mapped through cl returns the existing
		/// operation, so repeated references share one object.
		/// </summary>
		internal static CoordinateOperation create(Geodesy.WKT data, Geodesy.CustumLoadIDs cl)
		{
			//look for Authority tags the define a valid ID
			Geodesy.WKT id = data.getChild("AUTHORITY");

			//grab the object that define the coordinate operation
			CoordinateOperation co = null;

			int code;
			if (id != null)
				if (Int32.TryParse(id.getParameter(0), out code))
				{
					//check if operation already exists
					if (coordinateOperations.TryGetValue(cl.getID(typeof(CoordinateOperation), code), out co))
						return co;

					//check if operation is supported
					int methodCode = 0;
					if (!Int32.TryParse(data.getChild("METHOD", 0).getChild("AUTHORITY", 0).getParameter(0), out methodCode))
						return null;

					//create base object
					co = new CoordinateOperation();
					// The private constructor has already assigned a new user ID, so this records
					// the mapping from the WKT code to that ID for later lookups.
					cl.add(typeof(CoordinateOperation), code, co.ID);

					co.name = data.name;
					//collect area
					try
					{
						// A missing AREA node makes the chain throw, which is swallowed, and area
						// stays 0.
						Int32.TryParse(data.getChild("AREA", 0).getChild("AUTHORITY", 0).getParameter(0), out co.area);
					}
					catch (Exception)
					{
					}
					//collect source and destination systems
					Geodesy.WKT system = data.getChild("SRC", 0);
					if (system != null)
						co.sourceSystem = ReferenceSystem.create(system, cl).ID;

					system = data.getChild("DST", 0);
					if (system != null)
						co.destinationSystem = ReferenceSystem.create(system, cl).ID;

					//store this method as this is supported
					co.opMethod = methodCode;


					//collect all the parameters
					int paramCount = 0;
					Geodesy.WKT param;
					// Post-increment reads children 0, 1, 2… until getChild returns null.
					// methodCode is reused here to hold each parameter's code. Parameters without
					// an integer AUTHORITY or a parseable invariant-culture number are skipped.
					while ((param = data.getChild("PARAMETER", paramCount++)) != null)
					{
						Geodesy.WKT paramId = param.getChild("AUTHORITY", 0);
						if (paramId == null || !Int32.TryParse(paramId.getParameter(0), out methodCode))
							continue;

						double value;
						if (!Double.TryParse(param.getParameter(0), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
							continue;
						else
							co.opParams.Add(new CoordinateOperationMethod.opParam(methodCode, value));
					}

					return co;
				}
			return null;
		}

		/// <summary>
		/// A Reduced save writes only the type and AUTHORITY. Other levels also write METHOD, AREA
		/// and PARAMETER nodes, and names appear only on a Full save.
		/// </summary>
		internal Geodesy.WKT saveConversion(Geodesy.saveAmount amount)
		{
			Geodesy.WKT root = new Geodesy.WKT();

			root.type = "TF";

			//write name
			if (amount == Geodesy.saveAmount.Full)
				root.name = name;

			//write ID
			root.addChild("AUTHORITY", "EPSG").addOptions(ID.ToString());

			//if this is user defined operation - save all
			if (ID > 32767 && ID < 65535)
				amount = Geodesy.saveAmount.Full;



			//only write to try "deep save"
			if (amount != Geodesy.saveAmount.Reduced)
			{


				//write transformation method with a reference
				Geodesy.WKT node;

				//save the OP method name on a full save
				String method = "";
				if (amount == Geodesy.saveAmount.Full)
				{
					method = CoordinateOperationMethod.wktNameFromOpCode(opMethod);
				}

				node = root.addChild("METHOD", method);
				node.addChild("AUTHORITY", "EPSG").addOptions(opMethod.ToString());

				//write area if any
				Geodesy.Area a;
				if (Geodesy.Area.areas.TryGetValue(area, out a))
					root.addChild("AREA", a.name).addChild("AUTHORITY", "EPSG").addOptions(a.ID.ToString());


				//write all parameters
				foreach (CoordinateOperationMethod.opParam para in opParams)
				{
					method = "";
					if (amount == Geodesy.saveAmount.Full)
						method = para.wktName;

					node = root.addChild("PARAMETER", method);
					node.addOptions(para.svalue);
					node.addChild("AUTHORITY", "EPSG").addOptions(para.code.ToString());
				}
			}

			//return the result
			return root;

		}

		/// <summary>
		/// Produces "(ID) name", followed by a space and the area text when area is found in
		/// Geodesy.Area.areas.
		/// </summary>
		override public string ToString()
		{
			String extra = "";
			Geodesy.Area a;
			if (Geodesy.Area.areas.TryGetValue(area, out a))
				extra = " " + a.ToString();

			return "(" + ID.ToString() + ") " + name + extra;
		}

		/// <summary>
		/// Has no initializer here. The constructors that call Add need it to be assigned first.
		/// </summary>
		public static Dictionary<int, CoordinateOperation> coordinateOperations;
		public int ID { get; set; }
		public String name { get; set; }

		public String type;
		public int area;
		public String scope = "";
		public double accuracy;
		public List<CoordinateOperationMethod.opParam> opParams = new List<CoordinateOperationMethod.opParam>(); //list of params
		public int opMethod;
		public String remarks = "";
		/// <summary>
		/// -1 marks no system. source and destination then find no entry and return null.
		/// </summary>
		protected int sourceSystem = -1;
		protected int destinationSystem = -1;

		//hide constructor for users
		private CoordinateOperation()
		{
			// Registering here makes every object built through this constructor, including create
			// and both factories, visible to find.
			this.ID = Geodesy.GetNextUserId();
			coordinateOperations.Add(ID, this);
		}

		/// <summary>
		/// Copies the definition under a new user ID. Each parameter becomes a new opParam with the
		/// same code, value and unit, so editing the copy's list leaves the original's list
		/// untouched.
		/// </summary>
		public CoordinateOperation(CoordinateOperation other)
		{
			this.ID = Geodesy.GetNextUserId();

			this.name = "User Defined (" + other.name + ")";
			this.type = other.type;
			this.sourceSystem = other.sourceSystem;
			this.destinationSystem = other.destinationSystem;
			this.area = other.area;
			this.scope = "";
			this.accuracy = other.accuracy;
			this.opMethod = other.opMethod;

			//copy parameters
			foreach (CoordinateOperationMethod.opParam p in other.opParams)
			{ 
				CoordinateOperationMethod.opParam parm = new CoordinateOperationMethod.opParam(p.code, p.value);
				parm.UnitOfMeasure = p.UnitOfMeasure;
				this.opParams.Add(parm);
			}

			this.remarks = "User defined";

			coordinateOperations.Add(ID, this);
		}

		//deserializers
		internal CoordinateOperation(SimpleSQLReader.SQLRow dr)
		{
			// Reads fixed column positions and skips the others. Unlike the other constructors, it
			// does not register in coordinateOperations.
			this.ID = dr.getColumn_int(0);
			this.name = dr.getColumn_string(1);
			this.type = dr.getColumn_string(2);
			this.sourceSystem = dr.getColumn_int(3);
			this.destinationSystem = dr.getColumn_int(4);
			this.area = dr.getColumn_int(7);
			this.scope = dr.getColumn_string(8);
			this.accuracy = dr.getColumn_double(9);
			this.opMethod = dr.getColumn_int(10);
			this.remarks = dr.getColumn_string(13);
		}
		internal CoordinateOperation(DbDataReader record)
		{
			this.ID = record.GetInt32(0);
			this.name = record.GetString(1);
			this.type = record.GetString(2);

			// Null columns fall back to 0 for method and area, -1 for the systems, and empty
			// strings for text.
			this.opMethod = record.IsDBNull(3) ? 0 : record.GetInt32(3);
			this.sourceSystem = record.IsDBNull(4) ? -1 : record.GetInt32(4);
			this.destinationSystem = record.IsDBNull(5) ? -1 : record.GetInt32(5);
			this.area = record.IsDBNull(6) ? 0 : record.GetInt32(6);

			this.scope = record.IsDBNull(7) ? "" : record.GetString(7);
			this.accuracy = record.IsDBNull(8) ? 0 : record.GetDouble(8);

			this.remarks = record.IsDBNull(9) ? "" : record.GetString(9);
		}

		internal void AddVal(SimpleSQLReader.SQLRow dr)
		{
			// Appends one parameter row. The value text comes from column 3, or column 4 when that
			// is null.
			CoordinateOperationMethod.opParam parm = new CoordinateOperationMethod.opParam();
			parm.code = dr.getColumn_int(2);
			parm.svalue = dr.getColumn_string(3);
			if (parm.svalue == null)
				parm.svalue = dr.getColumn_string(4);
			parm.UnitOfMeasure = dr.getColumn_int(5);
			opParams.Add(parm);
		}

		internal void AddVal(DbDataReader record)
		{
			CoordinateOperationMethod.opParam parm = new CoordinateOperationMethod.opParam();
			parm.code = record.GetInt32(2);
			// A null numeric column means the value is taken as text from column 4 and no unit is
			// read. Otherwise the double and, when present, its unit are stored.
			if (record.IsDBNull(3))
				parm.svalue = record.GetString(4);
			else
			{
				parm.value = record.GetDouble(3);
				if (!record.IsDBNull(5))
					parm.UnitOfMeasure = record.GetInt32(5);
			}
			opParams.Add(parm);
		}

		public string Info
		{
			get
			{
				String res = "";
				if (!String.IsNullOrEmpty(this.remarks))
					res += "Remarks:\n" + this.remarks.Replace(". ", ".\n");

				if (!String.IsNullOrEmpty(this.remarks) && !String.IsNullOrEmpty(this.scope))
					res += "\n\n";

				if (!String.IsNullOrEmpty(this.scope))
					res += "Scope:\n" + this.scope.Replace(". ", ".\n");

				return res;
			}
		}
		public string OpMethodString
		{
			get
			{
				return CoordinateOperationMethod.nameFromOpCode(this.opMethod);
			}
		}

		public String HumanReadableID
		{
			get
			{
				// Codes below 32768 are shown as numbers, and anything higher is shown as "User
				// Defined".
				if (ID < 32768)
					return ID.ToString();
				else
					return "User Defined";
			}
		}

		public String AreaString
		{
			get
			{
				try
				{
					// A missing area key throws KeyNotFoundException, which is turned into an
					// empty string.
					return Geodesy.Area.areas[area].ToString();
				}
				catch (Exception)
				{
					return "";
				}

			}
		}

		public List<CoordinateOperationMethod.opParam> OpParamsTrans
		{
			get
			{
				// Returns an empty list when the method name contains "unsupported". Otherwise it
				// returns a new list ordered by parameter name.
				if (this.OpMethodString.ToLower().Contains("unsupported"))
					return new List<CoordinateOperationMethod.opParam>();

				return opParams.OrderBy(param => param.name).ToList();
			}
		}

		public List<CoordinateOperationMethod.opParam> OpParamsSorted
		{
			get
			{
				List<CoordinateOperationMethod.opParam> res = new List<CoordinateOperationMethod.opParam>();
				if (this.OpMethodString.ToLower().Contains("unsupported"))
					return res;

				// Groups parameters as rotation, then translation, then scale. A name matching
				// none of these is left out, and one matching several appears several times.
				res.AddRange(opParams.Where(x => x.name.ToLower().Contains("rotation")));
				res.AddRange(opParams.Where(x => x.name.ToLower().Contains("translation")));
				res.AddRange(opParams.Where(x => x.name.ToLower().Contains("scale")));

				return res;
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			CoordinateOperation other = obj as CoordinateOperation;
			if (other == null)
				return false;

			// Equal means the same method, the same parameter count, and each of other's parameter
			// codes found in this list with an exactly equal value. Names, IDs and systems are not
			// compared.
			if (this.opMethod != other.opMethod)
				return false;

			if (this.opParams.Count != other.opParams.Count)
				return false;

			for (int i = 0; i < opParams.Count; i++)
			{
				double val;
				if (tryGetOpParam(other.opParams[i].code, out val) == false)
					return false;

				if (val != other.opParams[i].value)
					return false;
			}

			return true;

		}

		/// <summary>
		/// Registers an operation with method code 9606 and no parameters, world area and accuracy
		/// 1.
		/// </summary>
		public static CoordinateOperation createDummyHelmert(ReferenceSystem source, ReferenceSystem dest)
		{
			CoordinateOperation res = new CoordinateOperation();
			res.name = source.name + " to " + dest.name + " (dummy)";
			res.type = "";
			res.sourceSystem = source.ID;
			res.destinationSystem = dest.ID;
			res.area = Geodesy.Area.World.ID;
			res.scope = "";
			res.accuracy = 1;
			res.opMethod = 9606;

			res.remarks = "";
			return res;
		}

		public static CoordinateOperation createCustomOperation(ReferenceSystem source, ReferenceSystem dest, int opMethod, List<CoordinateOperationMethod.opParam> opParams, string customName)
		{
			CoordinateOperation res = new CoordinateOperation();
			res.name = customName;
			res.type = "";
			if (source != null)
				res.sourceSystem = source.ID;

			if (dest != null)
				res.destinationSystem = dest.ID;

			res.area = Geodesy.Area.World.ID;
			res.scope = "";
			res.accuracy = 1;
			res.opMethod = opMethod;
			// Stores the caller's list itself, so later changes to that list change this
			// operation. A null source or dest leaves that side at -1.
			res.opParams = opParams;

			if (source != null && dest != null)
				res.remarks = "Custom transformation from: " + source.name + " to: " + dest.name;
			else
				res.remarks = "Custom transformation";
			return res;
		}

		/// <summary>
		/// A NaN val counts as a match without incrementing cnt. Otherwise cnt is incremented and
		/// the stored value must be within 0.00001. For example, 1.0 against 1.000005 differs by
		/// 0.000005 and passes.
		/// </summary>
		protected bool testParam(double val, int id, ref int cnt)
		{
			if (double.IsNaN(val))
				return true;
			cnt++;

			double local;

			if (!this.tryGetOpParam(id, out local))
				return false;

			return Math.Abs(val - local) < 0.00001;
		}

		protected bool tryGetOpParam(int id, out double res)
		{
			// Uses the first parameter with a matching code. When none matches, it returns false
			// with res set to 0.
			foreach (CoordinateOperationMethod.opParam p in this.opParams)
			{
				if (p.code == id)
				{
					res = p.value;
					return true;
				}
			}
			res = 0;
			return false;
		}

		public bool supported()
		{
			return CoordinateOperationMethod.supportedMethod(opMethod);
		}

		public static List<CoordinateOperation> find(ReferenceSystem system)
		{
			List<CoordinateOperation> res = new List<CoordinateOperation>();

			foreach (KeyValuePair<int, CoordinateOperation> constCO in CoordinateOperation.coordinateOperations)
			{
				// Unsupported operations are skipped. An operation whose source and destination
				// are both the given system is added twice.
				if (constCO.Value.supported())
				{
					if (constCO.Value.destination == system)
						res.Add(constCO.Value);
					if (constCO.Value.source == system)
						res.Add(constCO.Value);
				}
			}

			return res;
		}

		public ReferenceSystem source
		{
			get
			{
				ReferenceSystem other = null;
				ReferenceSystem.referenceSystems.TryGetValue(sourceSystem, out other);
				return other;
			}
		}

		public ReferenceSystem destination
		{
			get
			{
				ReferenceSystem other = null;
				ReferenceSystem.referenceSystems.TryGetValue(destinationSystem, out other);
				return other;
			}
		}

		public CoordinateOperationMethod getConversion(Ellipsoid ellipse)
		{
			// The last argument selects direction: false here for forward, true in the reverse
			// overloads.
			return CoordinateOperationMethod.getMethod(this.opParams, this, ellipse, false);
		}

		public CoordinateOperationMethod getConversion(Datum dtm)
		{
			Ellipsoid ellipse = null;
			// A null datum passes a null ellipsoid through to getMethod.
			if (dtm != null)
				ellipse = dtm.ellipsoid;

			return CoordinateOperationMethod.getMethod(this.opParams, this, ellipse, false);
		}

		public CoordinateOperationMethod getReverseConversion(Ellipsoid ellipse)
		{
			return CoordinateOperationMethod.getMethod(this.opParams, this, ellipse, true);
		}

		public CoordinateOperationMethod getReverseConversion(Datum dt)
		{
			Ellipsoid ellipse = null;
			if (dt != null)
				ellipse = dt.ellipsoid;

			return getReverseConversion(ellipse);
		}
	}
}
