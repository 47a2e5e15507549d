/*
 * Leaves intensities unchanged by returning the input array itself rather than a copy.
 */
namespace Alvetro.DBIO.Filtering
{
   public class NormalizeNullFilter : INormalizeFilter
   {
      public int[] NormalizeIntensity(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg)
      {
         //-------------------------------

         return intensity;

         //-------------------------------
      }
   }
}
