/*
 * Normalizes intensities like an automatic gain control but with a separate target per gate. Each
 * gate's target is the moving average of intensity at that gate's last sample. Every point is
 * scaled by its gate's target over the current moving average. The gate size is recomputed from
 * nPoints on each call, while the moving filter and result array persist across calls.
 */
using System;
using System.Collections.Generic;

using Alvetro.Utils;

namespace Alvetro.DBIO.Filtering
{
   public class NormalizeFastAgcGateAvgFilter : INormalizeFilter
   {
      private double[] normArray;
      private int[] resultArray;
      private int _numberOfGates = -1;
      private int _samplesPerGate = -1;
      private MovingFilter movingFilter;
      private double[] _targetGateI;

      public NormalizeFastAgcGateAvgFilter(int numberOfGates = 5)
      {
         this._numberOfGates = numberOfGates;
         this._targetGateI = new double[numberOfGates];
      }

      public int[] NormalizeIntensity(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg)
      {
         AdjustNormArray(nPoints);

         this._samplesPerGate = Convert.ToInt32(nPoints / this._numberOfGates);

         this._targetGateI = CalcTargetI(_samplesPerGate, nPoints, intensity);

         int idxGate = 0;

         // The filter is created once with the first call's gate size and kept afterwards, even if
         // later calls compute a different gate size.
         if (movingFilter == null)
         {
            movingFilter = new MovingFilter(_samplesPerGate);
         }

         for (int i = 0; i < _samplesPerGate; i++)
         {
            movingFilter.Add(intensity[i]);
         }
         // The whole first gate is scaled with a single factor, its own target over its average.
         double factor = _targetGateI[idxGate] / movingFilter.Average;
         for (int i = 0; i < _samplesPerGate; i++)
         {
            resultArray[i] = Convert.ToInt32(intensity[i] * factor);
         }
         // Each gate uses its own target; points after the last complete gate keep the last
         // target.
         var targetI = _targetGateI[idxGate];

         int endOfGateIdx = _samplesPerGate;
         for (int i = _samplesPerGate; i < nPoints; i++)
         {
            // The target changes at the start of every gate after the first.
            if (i >= endOfGateIdx && idxGate + 1 < _targetGateI.Length)
            {
               endOfGateIdx += _samplesPerGate;
               targetI = _targetGateI[++idxGate];
            }
            movingFilter.Add(intensity[i]);
            factor = targetI / movingFilter.Average;
            resultArray[i] = Convert.ToInt32(intensity[i] * factor);
         }
         return resultArray;
      }

      /// <summary>
      /// Uses its own MovingFilter and records its Average at samples samplesPerGate - 1, 2 *
      /// samplesPerGate - 1 and so on. With 1003 points and 200 per gate that is at 199, 399, ...,
      /// 999, giving five targets, and the last three points take the fifth.
      /// </summary>
      private double[] CalcTargetI(int samplesPerGate, int nPoints, int[] intensity)
      {
         var result = new List<double>();
         var movingFilter = new MovingFilter(samplesPerGate);
         int nextGateIdx = samplesPerGate;

         for (int i = 0; i < nPoints; i++)
         {
            movingFilter.Add(intensity[i]);
            if (i >= nextGateIdx - 1)
            {
               result.Add(movingFilter.Average);
               nextGateIdx += samplesPerGate;
            }
         }
         return result.ToArray();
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
