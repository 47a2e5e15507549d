/*
 * Implements INadirCutoffFilter as a pass-through: nPoints and every array are left unchanged.
 */
namespace Alvetro.DBIO.Filtering
{
    public class NadirCutoffNullFilter : INadirCutoffFilter
    {
        public void NadirCutoffFilter(ref int nPoints, ref int[] x_cm, ref int[] y_cm, ref int[] intensity, ref int[] range_usec, ref int[] angle_udeg)
        {
        }
    }
}
