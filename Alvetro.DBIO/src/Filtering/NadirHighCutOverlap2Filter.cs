/*
 * Trims one ping's parallel sample arrays around an estimated nadir.
 * NadirFilterHelper.EstimateNadirIndex gives the nadir index and which side it lies on. All five
 * arrays are then replaced by the same window of each, so they stay index-aligned, and nPoints is
 * rewritten to the window length.
 */
namespace Alvetro.DBIO.Filtering
{
    public class NadirHighCutOverlap2Filter : INadirCutoffFilter
    {
        public void NadirCutoffFilter(ref int nPoints, ref int[] x_cm, ref int[] y_cm, ref int[] intensity, ref int[] range_usec, ref int[] angle_udeg)
        {
            int nadir_index;
            bool port_side_offset;
            // The branches below read intensity at nadir_index + 1 or nadir_index - 1, so the
            // estimated index needs a neighbour on the chosen side.
            nadir_index = NadirFilterHelper.EstimateNadirIndex(nPoints, intensity, range_usec, angle_udeg, out port_side_offset);
            int amplitude = intensity[nadir_index];

            // On the port side the window starts five samples before nadir and holds nPoints minus
            // nadir_index samples; with 100 points and nadir 40 it holds samples 35 to 94.
            if (port_side_offset)
            {
                amplitude = intensity[nadir_index + 1];
                int SHIFTSAVE = System.Math.Max(0, nadir_index - 5);
                // The start index is held at 0 when nadir_index is below 5.
                nPoints = nPoints - nadir_index; ;

                x_cm = NadirFilterHelper.SubArray(x_cm, SHIFTSAVE, nPoints);
                y_cm = NadirFilterHelper.SubArray(y_cm, SHIFTSAVE, nPoints);
                intensity = NadirFilterHelper.SubArray(intensity, SHIFTSAVE, nPoints);
                range_usec = NadirFilterHelper.SubArray(range_usec, SHIFTSAVE, nPoints);
                angle_udeg = NadirFilterHelper.SubArray(angle_udeg, SHIFTSAVE, nPoints);

            }
            else
            {
                amplitude = intensity[nadir_index - 1];
                // On the other side the leading samples are kept, so the window starts at index 0.
                int SHIFTSAVE = 0;
                // Works out to nadir_index + 5, capped at nPoints. Example: nadir 40 keeps samples 0 to 44.
                nPoints = System.Math.Min(nPoints, nPoints - (nPoints - nadir_index - 5));

                x_cm = NadirFilterHelper.SubArray(x_cm, SHIFTSAVE, nPoints);
                y_cm = NadirFilterHelper.SubArray(y_cm, SHIFTSAVE, nPoints);
                intensity = NadirFilterHelper.SubArray(intensity, SHIFTSAVE, nPoints);
                range_usec = NadirFilterHelper.SubArray(range_usec, SHIFTSAVE, nPoints);
                angle_udeg = NadirFilterHelper.SubArray(angle_udeg, SHIFTSAVE, nPoints);
            }
        }
    }
}
