/*
 * Scales each intensity by a target over a moving average of recent intensities, with the target
 * recomputed on every call as the root mean square of the whole intensity array. The window is
 * nPoints / numberOfGates and is fixed on the first call together with the moving filter. The
 * result array is reused and returned each time.
 */
using System;

using Alvetro.Utils;

namespace Alvetro.DBIO.Filtering
{
   public class NormalizeFastAgcRmsFilter : INormalizeFilter
   {
      private double[] normArray;
      private int[] resultArray;
      private int _numberOfGates = -1;
      private int _windowSizeSamples = -1;
      private double _rmsTargetI = double.MinValue;
      private MovingFilter movingFilter;

      public NormalizeFastAgcRmsFilter(int numberOfGates = 5)
      {
         this._numberOfGates = numberOfGates;
         this._rmsTargetI = 5000;
      }

      public int[] NormalizeIntensity(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg)
      {
         AdjustNormArray(nPoints);

         // CalcIRms reads intensity.Length, not nPoints, so any entries past nPoints also count
         // toward the target.
         this._rmsTargetI = CalcIRms(intensity);

         if (movingFilter == null)
         {
            this._windowSizeSamples = Convert.ToInt32(nPoints / this._numberOfGates);
            movingFilter = new MovingFilter(_windowSizeSamples);
         }

         for (int i = 0; i < _windowSizeSamples; i++)
         {
            movingFilter.Add(intensity[i]);
         }
         // The first window shares one factor. With an RMS of 4000 and an average of 2000, every
         // point in it is doubled.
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
         return resultArray;
      }

      /// <summary>
      /// Returns sqrt(sum of squares / count); for 2, 4 that is sqrt(20 / 2), about 3.16. An empty
      /// array gives NaN.
      /// </summary>
      private double CalcIRms(int[] intensity)
      {
         double rms = 0;

         foreach (var val in intensity)
         {
            rms += (double)val * val;
         }
         return Math.Sqrt(rms / intensity.Length);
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
