using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelroNor;
namespace NaviModel.NaviEdit.PxFormats
{
	/// <summary>
	/// Holds the units of measure by number and the per-grid unit assignments for a block.
	/// </summary>
	public class NeBinGridDefinitionUnits
	{
		// Units
		Dictionary<int, NeBinGridUnitOfMeasure> units = new Dictionary<int, NeBinGridUnitOfMeasure>();

		// Bin Units
		List<NeBinGridUnit> binGridUnits = new List<NeBinGridUnit>();

		// Default ctor
		public NeBinGridDefinitionUnits()
			: base()
		{
			;
		} // Default

		/// <summary>
		/// Two separate queries; each result is empty independently if its query fails.
		/// </summary>
		public NeBinGridDefinitionUnits(NaviEditBlock block)
			: base()
		{
			// Generate the dictionaries from the database.
			units = GenerateUnitsDictionary(block);
			binGridUnits = GenerateBinGridUnitsList(block);

		} // Ctor

		// Define properties to access data
		public int Count
		{
			get
			{
				// Counts bin grid unit rows, not the units of measure.
				return binGridUnits.Count;
			} // Get
		} // Count

		public Dictionary<int, NeBinGridUnitOfMeasure> UnitsOfMeasure
		{
			get
			{
				return units;
			} // Get
		} // Units

		public List<NeBinGridUnit> BinGridUnitList
		{
			get
			{
				return binGridUnits;
			} // Get
		} // BiGridDefList

		// Generate bin grid units list
		List<NeBinGridUnit> GenerateBinGridUnitsList(NaviEditBlock block)
		{
			// Block ID.
			int id = ((NaviEditEntry)block).ID;

			// Generate a dictionary of units from the database.
			List<NeBinGridUnit> gridUnitList = new List<NeBinGridUnit>();

			// Build and execute the command for the block.
			SqlCommand dbCom;

			SqlDataReader reader;
			// Every column is read as a short, so all of them must be smallint and non-null.
			dbCom = NEDBAccess.GetDBData(((NaviEditEntry)block).db.SqlConnectionHandler, out reader, "SELECT * FROM BinGridUnit WHERE BlockID=" + id);

			try
			{
				// Arguments
				Object[] valArray = new Object[12];

				// Loop through and grab units
				while (reader.Read())
				{
					// Column 0 is skipped; the row needs at least 12 columns.
					reader.GetValues(valArray);

					NeBinGridUnit unit = new NeBinGridUnit();

					unit.Number = (short)valArray.GetValue(1);
					// Each field here holds a short read from the database, not a coordinate.
					unit.OriginI = (short)valArray.GetValue(2);
					unit.OriginJ = (short)valArray.GetValue(3);
					unit.OriginEasting = (short)valArray.GetValue(4);
					unit.OriginNorthing = (short)valArray.GetValue(5);
					unit.BinScale = (short)valArray.GetValue(6);
					unit.WidthI = (short)valArray.GetValue(7);
					unit.WidthJ = (short)valArray.GetValue(8);
					unit.MapBearingJ = (short)valArray.GetValue(9);
					unit.NodeIncI = (short)valArray.GetValue(10);
					unit.NodeIncJ = (short)valArray.GetValue(11);

					gridUnitList.Add(unit);

				} // While.

			}
			catch (Exception)
			{
				// A failure on any row discards every row read so far.
				gridUnitList.Clear();
			}
			finally
			{
				// Clean Up
				if (reader != null)
					reader.Dispose();

				if (dbCom != null)
					dbCom.Dispose();
			} // Finally

			return gridUnitList;

		} // GenerateBinGridUnitsList

		// Generate units of measure
		Dictionary<int, NeBinGridUnitOfMeasure> GenerateUnitsDictionary(NaviEditBlock block)
		{
			// Block ID.
			int id = ((NaviEditEntry)block).ID;

			// Generate a dictionary of units from the database.
			Dictionary<int, NeBinGridUnitOfMeasure> unitsDictionary = new Dictionary<int, NeBinGridUnitOfMeasure>();

			// Build and execute the command for the block.
			SqlCommand dbCom;

			SqlDataReader reader;
			// Text columns may be NULL; number, format reference and the numeric keys are read
			// without a null check.
			dbCom = NEDBAccess.GetDBData(((NaviEditEntry)block).db.SqlConnectionHandler, out reader, "SELECT * FROM UnitOfMeasure WHERE BlockID=" + id);

			try
			{
				// Arguments
				Object[] valArray = new Object[15];

				// Loop through and grab units
				while (reader.Read())
				{
					reader.GetValues(valArray);

					// Create the bin grid unit of measure.
					NeBinGridUnitOfMeasure unit = new NeBinGridUnitOfMeasure();

					// Dictionary key; a repeated unit number throws in Add, and the catch then
					// empties the whole dictionary.
					unit.unitNumber = (short)valArray.GetValue(1);
					unit.unitName = string.Empty;
					if ( valArray.GetValue(2) != DBNull.Value )
					{
						unit.unitName = (string)valArray.GetValue(2);
					} // If Not Null

					unit.unitTypeName = string.Empty;
					if (valArray.GetValue(3) != DBNull.Value)
					{
						unit.unitTypeName = (string)valArray.GetValue(3);
					} // If Not Null

					unit.unitFormatRef = (short)valArray.GetValue(4);

					// -1 marks that there is no base unit.
					unit.unitBaseUnitNumber = -1;
					if (valArray.GetValue(5) != DBNull.Value)
					{
						unit.unitBaseUnitNumber = (short)valArray.GetValue(5);
					} // If Not Null

					// NaN marks a missing conversion factor; any arithmetic with it gives NaN.
					unit.unitConversionFactorA = double.NaN;
					if (valArray.GetValue(6) != DBNull.Value)
					{
						unit.unitConversionFactorA = (double)valArray.GetValue(6);
					} // If Not Null

					unit.unitConversionFactorB = double.NaN;
					if (valArray.GetValue(7) != DBNull.Value)
					{
						unit.unitConversionFactorB = (double)valArray.GetValue(7);
					} // If Not Null

					unit.unitConversionFactorC = double.NaN;
					if (valArray.GetValue(8) != DBNull.Value)
					{
						unit.unitConversionFactorC = (double)valArray.GetValue(8);
					} // If Not Null

					unit.unitConversionFactorD = double.NaN;
					if (valArray.GetValue(9) != DBNull.Value)
					{
						unit.unitConversionFactorD = (double)valArray.GetValue(9);
					} // If Not Null

					unit.unitDescription = string.Empty;
					if (valArray.GetValue(10) != DBNull.Value)
					{
						unit.unitDescription = (string)valArray.GetValue(10);
					} // If Not Null

					// -1 marks that there is no EPSG code; this column must be an int, not a
					// smallint.
					unit.unitEpsgCode = -1;
					if (valArray.GetValue(11) != DBNull.Value)
					{
						unit.unitEpsgCode = (int)valArray.GetValue(11);
					} // If Not Null

					unit.unitSourceDesc = string.Empty;
					if (valArray.GetValue(12) != DBNull.Value)
					{
						unit.unitSourceDesc = (string)valArray.GetValue(12);
					} // If Not Null

					unit.unitSourceVersionDetails = string.Empty;
					if (valArray.GetValue(13) != DBNull.Value)
					{
						unit.unitSourceVersionDetails = (string)valArray.GetValue(13);
					} // If Not Null

					unit.unitSourceUnitCode = string.Empty;
					if (valArray.GetValue(14) != DBNull.Value)
					{
						unit.unitSourceUnitCode = (string)valArray.GetValue(14);
					} // If Not Null

					// Now attach the units to the dictionary
					unitsDictionary.Add(unit.unitNumber, unit);

				} // While.

			}
			catch (Exception)
			{
				// Returns an empty dictionary on any error, including a duplicate unit number.
				unitsDictionary.Clear();
			}
			finally
			{
				// Clean Up
				if (reader != null)
					reader.Dispose();

				if (dbCom != null)
					dbCom.Dispose();
			} // Finally

			return unitsDictionary;

		} // GenerateUnitsDictionary

	} // NeBinGridDefinitionUnits

} // Ns
