/*
 * Holds one BinGridUnit row of a block as NeBinGridDefinitionUnits reads it. Each value arrives as
 * a short column widened to int, under the same names as NeBinGridDef.
 */
using System.Data.SqlClient;
using SelroNor;

namespace NaviModel.NaviEdit.PxFormats
{
	public class NeBinGridUnit
	{
		public int Number { get; set; }
		public int OriginI { get; set; }
		public int OriginJ { get; set; }
		public int OriginEasting { get; set; }
		public int OriginNorthing { get; set; }
		public int BinScale { get; set; }
		public int WidthI { get; set; }
		public int WidthJ { get; set; }
		public int MapBearingJ { get; set; }
		public int NodeIncI { get; set; }
		public int NodeIncJ { get; set; }

	} // NeBinGridUnit

} // Ns
