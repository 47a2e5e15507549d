/*
 * Declares an intensity normalizer over parallel per-point arrays that returns an intensity array.
 */
namespace Alvetro.DBIO.Filtering
{
	public interface INormalizeFilter
	{
		int[] NormalizeIntensity(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg);
	}
}
