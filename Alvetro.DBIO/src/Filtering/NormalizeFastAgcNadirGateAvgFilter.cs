/*
 * Normalizes intensities on one side of an estimated nadir toward a single target taken from the
 * scan itself. That target is the raw intensity at the point about 20 degrees of accumulated angle
 * from nadir. The nadir index and side come from NadirFilterHelper.EstimateNadirIndex. A moving
 * filter is primed with samples just past nadir and then run across that side, dividing each point
 * by the target over the moving average. Points outside the processed side keep their raw values.
 */
using System;

using Alvetro.Utils;

namespace Alvetro.DBIO.Filtering
{
   public class NormalizeFastAgcNadirGateAvgFilter : INormalizeFilter
   {
      private int[] resultArray;
      private int _nadirFilterSizeSamples;
      private double _targetGateI;
      private MovingFilter movingFilter;

      public NormalizeFastAgcNadirGateAvgFilter(int nadirFilterSizeSamples = 5)
      {
         this._targetGateI = 5000;
         this._nadirFilterSizeSamples = nadirFilterSizeSamples;
      }

      public int[] NormalizeIntensity(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg)
      {
         AdjustNormArray(nPoints);

         // Copying first leaves raw values wherever the loops below do not write.
         Array.Copy(intensity, resultArray, nPoints);

         int nadirIdx;
         bool useLowerIndexProcessing;
         nadirIdx = NadirFilterHelper.EstimateNadirIndex(nPoints, intensity, range_usec, angle_udeg, out useLowerIndexProcessing);
         _targetGateI = CalcTargetI(20, nadirIdx, nPoints, intensity, angle_udeg);


         if (movingFilter == null)
         {
            movingFilter = new MovingFilter(this._nadirFilterSizeSamples);
         }

         // With s as _nadirFilterSizeSamples, the lower-index side primes the filter from nadir +
         // 2s down to nadir + s and then walks down to 0, so nadir + 2s must be below nPoints. The
         // other side primes from nadir - 2s and runs to the end, so nadir - 2s must be at least
         // 0.
         if (useLowerIndexProcessing)
         {
            for (int i = nadirIdx + 2 * this._nadirFilterSizeSamples; i >= nadirIdx + this._nadirFilterSizeSamples; i--)
            {
               movingFilter.Add(intensity[i]);
            }
            for (int i = nadirIdx + this._nadirFilterSizeSamples; i >= 0; i--)
            {
               movingFilter.Add(intensity[i]);
               double factor = _targetGateI / movingFilter.Average;
               resultArray[i] = Convert.ToInt32(intensity[i] * factor);
            }
         }
         else
         {
            for (int i = nadirIdx - 2 * this._nadirFilterSizeSamples; i < nadirIdx - this._nadirFilterSizeSamples; i++)
            {
               movingFilter.Add(intensity[i]);
            }
            for (int i = nadirIdx - this._nadirFilterSizeSamples; i < nPoints; i++)
            {
               movingFilter.Add(intensity[i]);
               double factor = _targetGateI / movingFilter.Average;
               resultArray[i] = Convert.ToInt32(intensity[i] * factor);
            }
         }

         return resultArray;
      }

      /// <summary>
      /// Accumulates absolute angle steps away from nadir until they reach the limit in
      /// microdegrees, counting the steps before it. With 1-degree steps on the upper side, the
      /// total of 20,000,000 is reached at nadir + 19 after 19 counted steps, and intensity[nadir +
      /// 18] is returned. The lower side mirrors this with nadir - n + 1.
      /// </summary>
      private double CalcTargetI(double angleForIntensityCalib_deg, int nadirIdx, int nPoints, int[] intensity, int[] angle_udeg)
      {
         int angleNadir_rad = Math.Abs(angle_udeg[nadirIdx]);
         bool useLowerIndexProcessing = (nPoints - nadirIdx) > nPoints * 0.5;
         int nPointsForIntensityCalib = 0;
         //estimate first point for intensity calibration (points after this use this index intensity value)
         double angleMyDeg = angleForIntensityCalib_deg * 1000000;
         if (useLowerIndexProcessing)
         {
            int angleDelta_udeg = 0;
            for (int i = nadirIdx; i < nPoints - 1; i++)
            {
               angleDelta_udeg += Math.Abs(angle_udeg[i + 1] - angle_udeg[i]);
               if (angleDelta_udeg >= angleMyDeg)
               {
                  break;
               }
               nPointsForIntensityCalib++;
            }
            return intensity[nadirIdx + nPointsForIntensityCalib - 1];
         }
         else
         {
            int angleDelta_udeg = 0;
            for (int i = nadirIdx; i > 0; i--)
            {
               angleDelta_udeg += Math.Abs(angle_udeg[i] - angle_udeg[i - 1]);
               if (angleDelta_udeg >= angleMyDeg)
               {
                  break;
               }
               nPointsForIntensityCalib++;
            }
            return intensity[nadirIdx - nPointsForIntensityCalib + 1];
         }
      }

      private void AdjustNormArray(int nPoints)
      {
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
