/*
 * Holds one UnitOfMeasure row. NeBinGridDefinitionUnits keys these by unitNumber and fills null
 * columns with empty strings, with -1 for the base unit number and the EPSG code, and with NaN for
 * conversion factors A to D.
 */
using System.Data.SqlClient;
using SelroNor;

namespace NaviModel.NaviEdit.PxFormats
{
	public class NeBinGridUnitOfMeasure
	{
		public int unitNumber { get; set; }
		public string unitName { get; set; }
		public string unitTypeName { get; set; }
		public int unitFormatRef { get; set; }
		public int unitBaseUnitNumber { get; set; }
		public double unitConversionFactorA { get; set; }
		public double unitConversionFactorB { get; set; }
		public double unitConversionFactorC { get; set; }
		public double unitConversionFactorD { get; set; }
		public string unitDescription { get; set; }
		public int unitEpsgCode { get; set; }
		public string unitSourceDesc { get; set; }
		public string unitSourceVersionDetails { get; set; }
		public string unitSourceUnitCode { get; set; }

	} // NeBinGridUnitOfMeasure

} // Ns
