/*
 * Declares a filter that may replace the point count and per-point arrays through ref parameters.
 */
namespace Alvetro.DBIO.Filtering
{
	public interface INadirCutoffFilter
	{
		void NadirCutoffFilter(ref int nPoints, ref int[] x_cm, ref int[] y_cm, ref int[] intensity, ref int[] range_usec, ref int[] angle_udeg);
	}
}
