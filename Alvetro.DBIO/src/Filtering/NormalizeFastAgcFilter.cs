/*
 * Scales intensities toward a fixed level of 5000 by dividing each value by a moving average of
 * recent intensities, giving automatic gain control over one scan. The window is nPoints /
 * numberOfGates samples and is fixed on the first call. The filter and the result array are reused
 * on later calls.
 */
using System;

using Alvetro.Utils;

namespace Alvetro.DBIO.Filtering
{
   public class NormalizeFastAgcFilter : INormalizeFilter
   {
      private double[] normArray;
      private int[] resultArray;
      private int _numberOfGates = -1;
      private int _windowSizeSamples = -1;
      private double _rmsTargetI = double.MinValue;
      private MovingFilter movingFilter;

      public NormalizeFastAgcFilter(int numberOfGates = 5)
      {
         this._numberOfGates = numberOfGates;
         this._rmsTargetI = 5000;
      }

      public int[] NormalizeIntensity(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg)
      {
         AdjustNormArray(nPoints);

         // Window size and filter are set only once, so later scans with another nPoints keep the
         // first window. For example, 1000 points and 5 gates give 200.
         if (movingFilter == null)
         {
            this._windowSizeSamples = Convert.ToInt32(nPoints / this._numberOfGates);
            movingFilter = new MovingFilter(_windowSizeSamples);
         }

         for (int i = 0; i < _windowSizeSamples; i++)
         {
            movingFilter.Add(intensity[i]);
         }
         // The first window shares one factor taken from its own average. An average of 2500 gives
         // factor 2, so 3000 becomes 6000.
         double factor = _rmsTargetI / movingFilter.Average;
         for (int i = 0; i < _windowSizeSamples; i++)
         {
            resultArray[i] = Convert.ToInt32(intensity[i] * factor);
         }

         for (int i = _windowSizeSamples; i < nPoints; i++)
         {
            movingFilter.Add(intensity[i]);
            factor = _rmsTargetI / movingFilter.Average;
            resultArray[i] = Convert.ToInt32(intensity[i] * factor);
         }
         // The same array instance is returned on every call and is overwritten by the next one.
         return resultArray;
      }

      private void AdjustNormArray(int nPoints)
      {
         if (normArray == null)
         {
            normArray = new double[nPoints];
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
