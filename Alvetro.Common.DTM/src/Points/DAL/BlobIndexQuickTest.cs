/*
 * Runs quick self-checks of BlobIndex.getBlobsInRange against hand-built sets of z ranges. Each
 * method builds an index from BlobList.ID entries, queries a series of ranges and returns true
 * only if every returned count matches. Because of the && chain, querying stops at the first
 * mismatch. The cases cover one range, two disjoint ranges, two overlapping ranges and one range
 * nested inside another.
 */
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Points.DAL
{
    /// <summary>
    /// Holds no state: each check builds its own index, so the checks can run in any order.
    /// </summary>
    public class BlobIndexQuickTest
    {


        /// <summary>
        /// Uses a single range 10..20. The expected counts treat both stored and queried ranges as
        /// inclusive. A query touching at one end (6..10 or 20..24) is a hit, and one stopping one
        /// short (5..9 or 21..25) is a miss.
        /// </summary>
        public static bool just_one()
        {
            BlobIndex i = new BlobIndex(new List<BlobList.ID>() 
                                    {
                                        new BlobList.ID(0,0, 10, 20)
                                    });
            // Starts true so the result stays true only while every check so far has passed.
            bool ret_val = true;
            ret_val = ret_val && i.getBlobsInRange( 9,  9).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(10, 10).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(11, 11).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(19, 19).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(20, 20).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(21, 21).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(5, 9 ).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(6, 10 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(7, 11 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(8, 12 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(9, 13 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(10,14 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(11,15 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(15,19 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(16,20 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(17,21 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(18,22 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(19,23 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(20,24 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(21,25 ).Length == 0;
            // Queries that enclose the range, match it exactly or sit inside it all count the blob
            // once.
            ret_val = ret_val && i.getBlobsInRange( 9,21 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(10,20 ).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(11,19 ).Length == 1;
            return ret_val;
        }
        /// <summary>
        /// Two disjoint ranges, 10..20 and 30..40, leave a gap 21..29 that must return nothing.
        /// </summary>
        public static bool simple()
        {
            // Both entries share blockID 0 and fileID 0, yet queries covering both expect 2. The
            // index must therefore return one result per entry, not per distinct block.
            BlobIndex i = new BlobIndex(new List<BlobList.ID>() 
                                    {
                                        new BlobList.ID(0,0, 10, 20),
                                        new BlobList.ID(0,0, 30, 40)
                                    });
            bool ret_val = true;
            ret_val = ret_val && i.getBlobsInRange( 9, 9).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(21,21).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(29,29).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(41,41).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(21,29).Length == 0;

            // Any query reaching from the first range into the second returns both, even when it
            // touches only their end points 20 and 30.
            ret_val = ret_val && i.getBlobsInRange(20,30).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(19,31).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(11,39).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(10,40).Length == 2;
            ret_val = ret_val && i.getBlobsInRange( 9,41).Length == 2;

            // A query touching exactly one range's end returns only that range.
            ret_val = ret_val && i.getBlobsInRange(10,10).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(20,20).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(30,30).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(40,40).Length == 1;
            ret_val = ret_val && i.getBlobsInRange( 9,11).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(19,21).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(29,31).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(39,41).Length == 1;
            
            return ret_val;
        }
        /// <summary>
        /// Ranges 10..30 and 20..40 overlap on 20..30. Single-point queries there must return both
        /// ranges, and points outside the overlap only one.
        /// </summary>
        public static bool overlapped()
        {
            BlobIndex i = new BlobIndex(new List<BlobList.ID>() 
                                    {
                                        new BlobList.ID(0,0, 10, 30),
                                        new BlobList.ID(0,0, 20, 40)
                                    });
            bool ret_val = true;
            ret_val = ret_val && i.getBlobsInRange( 9, 9).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(10,10).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(11,11).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(19,19).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(20,20).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(21,21).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(29,29).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(30,30).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(31,31).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(39,39).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(40,40).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(41,41).Length == 0;
            // Wide queries covering the overlap still return each range just once.
            ret_val = ret_val && i.getBlobsInRange(11,39).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(10,40).Length == 2;
            ret_val = ret_val && i.getBlobsInRange( 9,41).Length == 2;
            
            return ret_val;
        }
        /// <summary>
        /// Range 20..30 lies wholly inside 10..40. The single-point counts match the overlapped
        /// case, since only membership in each range matters.
        /// </summary>
        public static bool spanned()
        {
            BlobIndex i = new BlobIndex(new List<BlobList.ID>() 
                                    {
                                        new BlobList.ID(0,0, 10, 40),
                                        new BlobList.ID(0,0, 20, 30)
                                    });
            bool ret_val = true;
            ret_val = ret_val && i.getBlobsInRange( 9, 9).Length == 0;
            ret_val = ret_val && i.getBlobsInRange(10,10).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(11,11).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(19,19).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(20,20).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(21,21).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(29,29).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(30,30).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(31,31).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(39,39).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(40,40).Length == 1;
            ret_val = ret_val && i.getBlobsInRange(41,41).Length == 0;
            // A query strictly inside the inner range also returns the outer range, which reaches
            // past it on both sides.
            ret_val = ret_val && i.getBlobsInRange(21,29).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(20,30).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(19,31).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(11,39).Length == 2;
            ret_val = ret_val && i.getBlobsInRange(10,40).Length == 2;
            ret_val = ret_val && i.getBlobsInRange( 9,41).Length == 2;
            return ret_val;
        }
       
    }
}
