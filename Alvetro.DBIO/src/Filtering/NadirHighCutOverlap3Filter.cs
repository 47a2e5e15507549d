/*
 * Removes the samples near nadir from a scan by cutting out the run of points whose angle stays
 * within 4 degrees of an estimated nadir index. The nadir is placed where the moving average of
 * range is smallest. The cut bounds come from walking outward from it on angle_udeg. The filter
 * then slides the remaining points down over the gap in all five arrays. NadirFilterHelper also
 * supplies the nadir estimate and processing direction used by the nadir-based normalize filter.
 */
using System;

using Alvetro.Utils;

namespace Alvetro.DBIO.Filtering
{
   public class NadirHighCutOverlap3Filter : INadirCutoffFilter
   {
      /// <summary>
      /// Compacts the arrays in place by sliding the points after the cut range down over it;
      /// nPoints is reduced by the cut length, and the tail beyond it still holds the old values.
      /// </summary>
      public void NadirCutoffFilter(ref int nPoints, ref int[] x_cm, ref int[] y_cm, ref int[] intensity, ref int[] range_usec, ref int[] angle_udeg)
      {
         //-------------------------------

         //Find metrics from data
         bool useLowerIndexProcessing;
         NadirFilterHelper.EstimateNadirIndex(nPoints, intensity, range_usec, angle_udeg, out useLowerIndexProcessing);

         //Find indices of filtering
         int idxBegin, idxEnd;
         // This call estimates nadir again internally. idxBegin is the first point below nadir
         // outside the limit (or 0), and idxEnd is the first point above it outside the limit (or
         // nPoints). With 1-degree steps and nadir at 5, idxBegin is 1 and idxEnd is 9.
         NadirFilterHelper.FilterAngleAroundNadirIndex(4, nPoints, intensity, range_usec, angle_udeg, out idxBegin, out idxEnd);

         //Filter data
         int length = idxEnd - idxBegin;
         for (int i = idxEnd; i < nPoints; i++)
         {
            var j = i - length;
            x_cm[j] = x_cm[i];
            y_cm[j] = y_cm[i];
            intensity[j] = intensity[i];
            range_usec[j] = range_usec[i];
            angle_udeg[j] = angle_udeg[i];
         }
         nPoints -= length;

         //-------------------------------
      }

   }

   //-----------------------------------------------------------------
   public static class NadirFilterHelper
   {
      /// <summary>
      /// Returns a new array of length elements copied from data starting at index.
      /// </summary>
      public static T[] SubArray<T>(this T[] data, int index, int length)
      {
         T[] result = new T[length];
         Array.Copy(data, index, result, 0, length);
         return result;
      }
      /// <summary>
      /// Builds an array of newLength that keeps data[0..startIdx] and then places the elements
      /// from endIdx onward at startIdx + 1, stopping one short of the end of data. newLength must
      /// hold at least startIdx + 1 + data.Length - endIdx - 1 elements.
      /// </summary>
      public static T[] RemoveSubArray<T>(this T[] data, int startIdx, int endIdx, int newLength)
      {
         T[] result = new T[newLength];
         Array.Copy(data, 0, result, 0, startIdx + 1);
         int length = data.Length - endIdx - 1;
         Array.Copy(data, endIdx, result, startIdx + 1, length);
         return result;
      }

      /// <summary>
      /// Feeds range_usec through a MovingFilter of three samples and keeps the index with the
      /// smallest Average, ignoring the first three samples. That index is moved back by
      /// Convert.ToInt32(1.5), which rounds to 2, and clamped at 0. The out flag is true when more
      /// than half the points lie at or after nadir: with 100 points and nadir 40, 60 &gt; 50 gives
      /// true.
      /// </summary>
      public static int EstimateNadirIndex(int nPoints, int[] intensity, int[] rangeUsec, int[] angleUdeg, out bool useLowerIndexProcessing)
      {
         int movingWindowWithInSamples = 3;
         MovingFilter filter = new MovingFilter(movingWindowWithInSamples);
         //Find estimate minimum overlap
         int minimumOverlapRangeIdx = 0;
         double minimumOverlapRangeVal = Int32.MaxValue;
         for (int i = 0; i < nPoints; i++)
         {
            int val = rangeUsec[i];
            filter.Add(val);
            if (i >= movingWindowWithInSamples)
            {
               double average = filter.Average;
               if (average < minimumOverlapRangeVal)
               {
                  minimumOverlapRangeIdx = i;
                  minimumOverlapRangeVal = average;
               }
            }
         }

         //Find nadir index
         int nadirIdx = Math.Max(minimumOverlapRangeIdx - Convert.ToInt32(movingWindowWithInSamples * 0.5), 0);

         //Estimate intensity calib processing direction (increasing or decreasing index)
         useLowerIndexProcessing = (nPoints - nadirIdx) > nPoints * 0.5;

         return nadirIdx;
      }

      /// <summary>
      /// Converts the limit from degrees to microdegrees (4 becomes 4,000,000) and searches both
      /// ways from the nadir estimate. It returns the cut length idxEnd - idxBegin.
      /// </summary>
      public static int FilterAngleAroundNadirIndex(double angelFilter_deg, int nPoints, int[] intensity, int[] rangeUsec, int[] angleUdeg, out int idxBegin, out int idxEnd)
      {
         bool useLowerIndexProcessing;
         int nadirIdx = EstimateNadirIndex(nPoints, intensity, rangeUsec, angleUdeg, out useLowerIndexProcessing);

         //Filter angle deviation around nadir
         idxBegin = nadirIdx;
         idxEnd = nadirIdx;
         int angleNadir_rad = angleUdeg[nadirIdx];
         int angleMyDeg = Convert.ToInt32(angelFilter_deg * 1000000);
         if (useLowerIndexProcessing)
         {
            idxEnd = NadirFilterHelper.SearchIncIndex(nPoints, angleMyDeg, nadirIdx, angleUdeg);
            idxBegin = NadirFilterHelper.SearchDecIndex(nPoints, angleMyDeg, nadirIdx, angleUdeg);
         }
         else
         {
            idxBegin = NadirFilterHelper.SearchDecIndex(nPoints, angleMyDeg, nadirIdx, angleUdeg);
            idxEnd = NadirFilterHelper.SearchIncIndex(nPoints, angleMyDeg, nadirIdx, angleUdeg);
         }
         return idxEnd - idxBegin;
      }

      /// <summary>
      /// Counts forward from nadirIdx while the angle stays strictly within angleMyDeg of the nadir
      /// angle. It returns the first index that is not within the limit, or nPoints if all are;
      /// nadirIdx itself counts whenever the limit is positive.
      /// </summary>
      private static int SearchIncIndex(int nPoints, int angleMyDeg, int nadirIdx, int[] angleUdeg)
      {
         int resultIndx = nadirIdx;
         int angleNadirOffset = angleUdeg[nadirIdx];
         for (int i = nadirIdx; i < nPoints; i++)
         {
            if (Math.Abs(angleNadirOffset - angleUdeg[i]) >= angleMyDeg)
            {
               break;
            }
            resultIndx++;
         }
         return resultIndx;
      }

      /// <summary>
      /// The mirror of SearchIncIndex: it returns 0 when every point down to 0 is within the
      /// limit.
      /// </summary>
      private static int SearchDecIndex(int nPoints, int angleMyDeg, int nadirIdx, int[] angleUdeg)
      {
         // The walk stops on the first out-of-limit index below nadir and returns it, so that
         // point becomes the first one removed by the caller.
         int resultIndx = nadirIdx;
         int angleNadirOffset = angleUdeg[nadirIdx];
         for (int i = nadirIdx; i >= 0; i--)
         {
            if (Math.Abs(angleNadirOffset - angleUdeg[i]) >= angleMyDeg)
            {
               break;
            }
            resultIndx--;
         }
         return Math.Max(resultIndx, 0);
      }
   }
}
