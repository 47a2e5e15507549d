/*
 * Masks the samples on one side of the estimated nadir without cutting anything. nPoints and the
 * array lengths stay the same, and only intensity entries are overwritten, with the value of the
 * sample next to nadir.
 */
namespace Alvetro.DBIO.Filtering
{
    public class NadirHighCutOverlapFilter : INadirCutoffFilter
    {
        public void NadirCutoffFilter(ref int nPoints, ref int[] x_cm, ref int[] y_cm, ref int[] intensity, ref int[] range_usec, ref int[] angle_udeg)
        {
            int nadir_index;
            bool port_side_offset;
            nadir_index = NadirFilterHelper.EstimateNadirIndex(nPoints, intensity, range_usec, angle_udeg, out port_side_offset);
            int angle = angle_udeg[nadir_index];
            int amplitude = intensity[nadir_index];

            int numOfMissing = 0;

            // Port side: indices 0 to nadir_index - 1 take intensity[nadir_index + 1]; with nadir
            // 40, intensity[41] is written over indices 0 to 39.
            if (port_side_offset)
            {
                amplitude = intensity[nadir_index + 1];
                for (int a = 0; a < nadir_index; a++)
                {
                    intensity[a] = amplitude;
                    numOfMissing++;
                }
            }
            else
            {
                // The other side copies the sample just before nadir over nadir itself and every
                // later sample.
                amplitude = intensity[nadir_index - 1];
                for (int a = nadir_index; a < nPoints; a++)
                {
                    intensity[a] = amplitude;
                    numOfMissing++;
                }
            }
        }
    }
}
