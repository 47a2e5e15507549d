/*
 * Answers which blobs may hold points in a z-order range, given blob ids that carry zlow and zhigh
 * bounds. The constructor sorts the ids by zlow into parallel arrays and builds a running maximum
 * of zhigh. getBlobsInRange uses findLowIdx to skip blobs that start above the range. It then
 * walks downward until that running maximum shows that no earlier blob can reach the range.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Points.DAL
{
    public class BlobIndex
    {
        protected long[] zlow;
        protected long[] zhigh;
        /// <summary>
        /// zHighBelow[u] is the largest zhigh among entries 0..u, so zhigh values 10, 50, 30 give
        /// 10, 50, 50; it never decreases, which lets the downward walk stop early.
        /// </summary>
        protected long[] zHighBelow;
        protected BlobList.ID[] IDs;

        public BlobIndex(List<BlobList.ID> v)
        {
            IDs = v.OrderBy(k => k.zlow).ToArray();

            zlow =  IDs.Select(k => k.zlow).ToArray();
            
            zhigh = IDs.Select(k => k.zhigh).ToArray();
            zHighBelow = new long[IDs.Length];
            long highest = long.MinValue;
            for(int u = 0; u < IDs.Length; u++)
            {
                if(zhigh[u] > highest)
                {
                    highest = zhigh[u];
                }
                zHighBelow[u] = highest;
            }
        }

        /// <summary>
        /// Resolve what blocks has points in z-order between
        /// zlow and zhigh
        /// </summary>
        public BlobList getBlobsInRange(long low, long high)
        {
            BlobList blocks = new BlobList();
            // findLowIdx needs at least two entries to bisect, so a single blob is tested for
            // overlap with [low, high] directly.
            if(IDs.Length < 2)
            {
                if (IDs.Length == 0){
                    return blocks;
                }
                if (high < zlow[0])
                {
                    return blocks;
                }
                if(low > zhigh[0])
                {
                    return blocks;
                }
                blocks.Add(IDs[0]);
                return blocks;

            }

            int lowidx = this.findLowIdx(high);
            if (lowidx == 0)
            {
                blocks.Add(IDs[0]);
                return blocks;
            }
            if (lowidx > 0)
            {
                // Starts at the last blob whose zlow is at or below high. Example: blobs [0,10],
                // [5,50], [20,30], [40,60] give zHighBelow 10, 50, 50, 60; low 35, high 45 gives
                // lowidx 3. [40,60] is kept, [20,30] is rejected, [5,50] is kept, and the walk
                // stops at index 0 because 10 < 35.
                lowidx--;
                while (zHighBelow[lowidx] >= low)
                {
                    if(zlow[lowidx] <= high && zhigh[lowidx] >= low)
                    {
                        blocks.Add(IDs[lowidx]);
                    }
                    
                    lowidx--;
                    if (lowidx == -1)
                    {
                        break;
                    }
                }
            }
            // The walk collects blobs in descending index order, so this sort restores ascending
            // zlow.
            blocks.IDs = blocks.IDs.OrderBy(x => x.zlow).ToList();
            return blocks;
        }

        /// <summary>
        /// Binary search for first zlow where zh is between zlow and zhigh
        /// Assume zlow is sorted.
        /// </summary>
        /// <param name="zh">high z-value</param>
        /// <returns>
        /// array index to lowest blob starting at or below zh
        /// Returns -1 if zh is below zlow[0] (no match)
        /// Returns idx to last matching zlow
        /// </returns>
        private int findLowIdx(long zh)
        {
            // A key below zlow[0] means no blob starts low enough.
            if (zh < zlow[0]) return -1;



            int first, last;
            first = 0;
            last = zlow.Length-1;


            // The loop keeps zlow[first] <= zh and returns the count of entries with zlow <= zh,
            // which is the index just past the last such entry. With zlow 0, 5, 20, 40, zh 45
            // returns 4 and zh 10 returns 2.
            while (true)
            {
                if (first + 1 == last)
                {
                    if(zh < zlow[first])
                    {
                        return first;
                    }
                    if(zh < zlow[last])
                    {
                        return last;
                    }
                    return last + 1;
                }

                int middle = (first + last) / 2;

                if (zlow[middle] > zh)
                {
                    last = middle;
                }
                else
                {
                    first = middle;
                }
            }
        }


    }
}
