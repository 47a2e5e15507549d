/*
 * Multiplies each point's X, Y and Z by separate scale factors, all 1 by default. The factors are
 * editable on a grid and saved through the serializer, and only the Z factor is also exposed as a
 * property.
 */
using Alvetro.Common.BasicStructure;
using SelroNor;

namespace Alvetro.DBIO.Filtering
{
	public class ScaleFilter : ScanFilterBase
	{
		private double _xScale = 1;
		private double _yScale = 1;
		private double _zScale = 1;

		public ScaleFilter()
		{
		}

		/// <summary>
		/// Takes whole-number factors, though the fields and their serialization hold doubles.
		/// </summary>
		public ScaleFilter(int xScale, int yScale, int zScale)
		{
			_xScale = xScale;
			_yScale = yScale;
			_zScale = zScale;
		}

		public static string s_GetTypeName(){return "ScaleFilter";}
		public override string GetTypeName(){return s_GetTypeName();	}

		public override ScanToFilter DoFilter(ScanToFilter s)
		{
			foreach (var databaseRecord in s.DbRawPoints)
			{
				// With factors 1, 1 and 100, a point at (10, 20, 0.5) moves to (10, 20, 50).
				databaseRecord.ModifyPosition(databaseRecord.X * _xScale, databaseRecord.Y * _yScale, databaseRecord.Z * _zScale);
			}
			return s;
		}

		public double ZScale{get{return _zScale;}set{_zScale = value;	}}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addInt("Easting scale", "_xScale", "", 1, "Scale applied to Easting");
			dgc.addInt("Northing scale", "_yScale", "", 1, "Scale applied to Northing");
			dgc.addInt("Depth scale", "_zScale", "", 1, "Scale applied to Depth");
		}

		public override void Serialize(Common.ESerializer.ESerializer ser)
		{
			ser.SerializeDouble(ref _xScale, "xScale", 1);
			ser.SerializeDouble(ref _yScale, "yScale", 1);
			ser.SerializeDouble(ref _zScale, "zScale", 1);
		}

		public override string ToString()
		{
			return "Apply scale";
		}
	}
}
