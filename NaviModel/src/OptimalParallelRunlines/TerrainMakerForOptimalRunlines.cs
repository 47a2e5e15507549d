/*
 * Writes a 100 by 200 grid of "x y z" lines to a fixed .xyz text file, with z 3 everywhere except
 * two rectangles at x 30 to 70 (y 20 to 50 and y 150 to 180), where z is 1.
 */
using System.IO;

namespace NaviModel.OptimalParallelRunlines
{
	public class TerrainMakerForOptimalRunlines
	{
		public static void s_onCreateFlat()
		{
			StreamWriter sw=new StreamWriter("c:\\temp\\flat.xyz");
			for (int iy = 0; iy < 200; iy++)
			{
				for (int ix = 0; ix < 100; ix++)
				{
					int zz = 3;
					if (150 <= iy && iy <= 180 && 30 <= ix && ix <= 70)
					{
						zz = 1;
					}
					if (20 <= iy && iy <= 50 && 30 <= ix && ix <= 70)
					{
						zz = 1;
					}

					sw.WriteLine(ix.ToString() + " " + iy.ToString() + " " + zz.ToString());
				}
			}
			sw.Close();
		}
	}
}
