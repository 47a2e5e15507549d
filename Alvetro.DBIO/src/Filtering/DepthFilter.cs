/*
 * Marks each point of a scan deleted when its depth lies outside a minimum/maximum band in
 * centimetres. Both limits are editable on a dynamic grid, which keeps them ordered, and are saved
 * through the serializer.
 */
using System.Windows.Forms;
using SelroNor;


namespace Alvetro.DBIO.Filtering
{
	public class DepthFilter :ScanFilterBase
	{
		public double MinThreshold_cm;
		public double MaxThreshold_cm;
		public DepthFilter()
		{
			MinThreshold_cm = -500;
			MaxThreshold_cm = 0;
		}

		public DepthFilter(double minThreshold_cm, double maxThreshold_cm)
		{
			MinThreshold_cm = minThreshold_cm;
			MaxThreshold_cm = maxThreshold_cm;
		}

		public override ScanToFilter DoFilter(ScanToFilter scanToFilter)
		{
			var minThreshold_sclaed_cm = MinThreshold_cm;
			var maxThreshold_sclaed_cm = MaxThreshold_cm;
			foreach (var R in scanToFilter.DbRawPoints)
			{
				var z = R.depth_cm;

				// Points inside the band, bounds included, get deleted set to false, so an earlier
				// deletion is cleared. With the defaults -500 and 0, depth -600 and depth 10 are
				// deleted and -200 is kept.
				R.deleted = (z > maxThreshold_sclaed_cm || z < minThreshold_sclaed_cm);
			}
			return scanToFilter;
		}

		public override string ToString()
		{
			return "Min/Max depth";
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			var m = dgc.addIntWithXYUnit("Min. threshold", "MinThreshold_cm", 0.01f, "Define min. depth threshold value for each point");
			// Keeps the minimum below the maximum after an edit: setting the minimum to 50 while
			// the maximum is 0 lifts the maximum to 150.
			m.onChanged += (() =>
			{
				if (MinThreshold_cm >= MaxThreshold_cm)
					MaxThreshold_cm = MinThreshold_cm + 100;
			});

			var m1 = dgc.addIntWithXYUnit("Max. threshold", "MaxThreshold_cm", 0.01f, "Define max. depth threshold value for each point");
			// Mirror rule: setting the maximum to -600 while the minimum is -500 lowers the
			// minimum to -700.
			m1.onChanged += (() =>
			{
				if (MaxThreshold_cm <= MinThreshold_cm)
					MinThreshold_cm = MaxThreshold_cm - 100;
			});
		}

		public override void Serialize(Common.ESerializer.ESerializer ser)
		{
			ser.SerializeDouble(ref MinThreshold_cm, "minThresHoldCm",     0.0f);
			ser.SerializeDouble(ref MaxThreshold_cm, "maxThresHoldCm",     1.0f);
		}

		public static string s_GetTypeName(){return "DepthFilter";}
		public override string GetTypeName(){return s_GetTypeName();}
	}

}
