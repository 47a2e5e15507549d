/*
 * Normalizes each point against a slow per-index average kept across calls, so index i is compared
 * with its own history over successive scans and scaled toward 5000.
 */
using System;

namespace Alvetro.DBIO.Filtering
{
   public class NormalizeNaviScanFilter : INormalizeFilter
   {
      private float[] normArray;
      private int[] resultArray;
      private float normWeightFactor = 0.003f;
      private float normValue = 5000;

      public NormalizeNaviScanFilter()
      {
         this.normWeightFactor = 0.003f;
         this.normValue = 5000;
      }

      public int[] NormalizeIntensity(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg)
      {
         AdjustNormArray(nPoints);
         for (int i = 0; i < nPoints; i++)
         {
            float val = intensity[i];
            // An entry of 0 jumps straight to the new value; otherwise it moves 0.3% toward it.
            // With an average of 2000 and a value of 2100 it becomes 2000.3, and the output is
            // 5000 * 2100 / 2000.3, about 5249.
            normArray[i] += (val - normArray[i]) * ((normArray[i] == 0) ? 1 : this.normWeightFactor);
            resultArray[i] = Convert.ToInt32(this.normValue * val / Math.Max(normArray[i], 1));
         }
         return resultArray;
      }

      private void AdjustNormArray(int nPoints)
      {
         if (normArray == null)
         {
            normArray = new float[nPoints];
         }
         if (normArray.Length != nPoints)
         {
            Array.Resize(ref normArray, nPoints);
         }
         if (resultArray == null)
         {
            resultArray = new int[nPoints];
         }
         if (resultArray.Length != nPoints)
         {
            Array.Resize(ref resultArray, nPoints);
         }
      }
   }
}
