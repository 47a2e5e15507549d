/*
 * Self-checking scenarios for TagLibrary: each static method builds a fresh library, runs add,
 * remove and query calls on it, and returns true only if every description and count matches. Tag
 * set index 0 is always the empty set, and each add or remove returns the index of the resulting
 * set, which the caller must keep in order to chain further calls. Each add that starts from set 0
 * counts as one more tagged point, because the library decrements set 0's count and increments the
 * target set's count.
 */
namespace Alvetro.Utils
{
    public class TagLibraryQuickTest
    {


        public static bool aa()
        {
            var res = true;

            TagLibrary tl = new TagLibrary();

            int itagk = tl.getTagIndex("K");

            int ts = 0;
            // "K" got tag index 0, and adding it to the empty set creates new set 1 containing
            // [0].
            int ts2 = tl.add(itagk, ts);

            var desc0 = tl.getTagsDescription(ts);
            var descK = tl.getTagsDescription(ts2);

            // string.Join over an empty tag list gives "", which is how set 0 is described.
            return res && desc0 == "" && descK == "K";
        }

        public static bool bb()
        {
            var res = true;

            TagLibrary tl = new TagLibrary();

            int itagk = tl.getTagIndex("K");
            int itagq = tl.getTagIndex("Q");

            int ts = 0;
            int tsK = tl.add(itagk, ts);
            int tsQ = tl.add(itagq, ts);
            // Adding Q to set 1 ([0]) builds the sorted list [0,1], which becomes new set 3; sets
            // 1 and 2 remain as single-tag sets.
            int tsKQ = tl.add(itagq, tsK);

            var d0 = tl.getTagsDescription(ts);
            var dK = tl.getTagsDescription(tsK);
            var dQ = tl.getTagsDescription(tsQ);
            var dKQ = tl.getTagsDescription(tsKQ);

            return res && d0 == "" && dK == "K" && dQ == "Q" && dKQ == "K,Q";

        }


        public static bool cc()
        {
            var res = true;

            TagLibrary tl = new TagLibrary();

            int ts = 0;
            // The string overloads register "K" and "Q" on first use, so the indices match the
            // explicit getTagIndex calls in bb.
            int tsK = tl.add("K", ts);
            int tsQ = tl.add("Q", ts);
            int tsKQ = tl.add("Q", tsK);

            var d0 = tl.getTagsDescription(ts);
            var dK = tl.getTagsDescription(tsK);
            var dQ = tl.getTagsDescription(tsQ);
            var dKQ = tl.getTagsDescription(tsKQ);

            return res && d0 == "" && dK == "K" && dQ == "Q" && dKQ == "K,Q";

        }


        public static bool dd()
        {
            var res = true;


            TagLibrary tl = new TagLibrary();
            int tsk = tl.add(new string[] { "A", "B", "C" }, 0);
            var desc = tl.getTagsDescription(tsk);
            // A, B and C pass through sets [0] and [0,1] before reaching [0,1,2]. Each
            // intermediate count returns to 0, so only the final set holds the single point.
            return res && desc == "A,B,C" &&
                tl.getNumberOfPointsWithTag("A") == 1 &&
                tl.getNumberOfPointsWithTag("B") == 1 &&
                tl.getNumberOfPointsWithTag("C") == 1 &&
                tl.getNumberOfPointsWithTags() == 1;
        }

        public static bool ee()
        {
            TagLibrary tl = new TagLibrary();

            int ts = 0;
            // The returned index is discarded on purpose. Each call still moves one point from set
            // 0 into set 1, and the second call is served from addCache.
            tl.add("A", ts);
            // The usual case if we add the same tag to several pointcloud point (ie Tag "Bridge")
            tl.add("A", ts);
            int p1 = tl.getNumberOfPointsWithTag("A");
            int t1 = tl.getNumberOfPointsWithTags();
            return p1 == 2 && t1 == 2;
        }

        public static bool ff()
        {
            TagLibrary tl = new TagLibrary();

            int ts = 0;
            ts = tl.add("A", ts);
            ts = tl.remove("A", ts);
            int p0 = tl.getNumberOfPointsWithTag("A");
            int t0 = tl.getNumberOfPointsWithTags();
            // The remove moves the point back: the count for set 1 goes 1→0 and the count for set
            // 0 goes -1→0.
            return 1 == 1 && p0 == 0 && t0 == 0;
        }

        public static bool gg()
        {
            var res = true;

            TagLibrary tl = new TagLibrary();

            int ts = 0;
            ts = tl.add(new string[] { "B", "C", "D" }, ts);
            ts = tl.add("K", ts);
            // Stored sets are sorted by tag index (B=0, C=1, D=2, K=3, A=4), not by name; only
            // getTagsDescription sorts names alphabetically.
            ts = tl.add("A", ts);
            ts = tl.remove("B", ts);

            var desc = tl.getTagsDescription(ts);
            // getTagSets counts only sets with a positive count, so the abandoned intermediate
            // sets (count 0) and set 0 (count never positive) are excluded.
            return res && desc == "A,C,D,K" && tl.getTags().Count == 4 && tl.getTagSets().Count == 1;
        }



        public static bool hh()
        {
            TagLibrary tl = new TagLibrary();

            bool ok = true;

            int ts = 0;
            ts = tl.add(new string[] { "B", "C", "D" }, ts);
            ok &= tl.getTagsDescription(ts) == "B,C,D";
            ts = tl.add("K", ts);
            ok &= tl.getTagsDescription(ts) == "B,C,D,K";
            ts = tl.add("A", ts);
            ok &= tl.getTagsDescription(ts) == "A,B,C,D,K";
            ts = tl.remove("B", ts);
            ok &= tl.getTagsDescription(ts) == "A,C,D,K";
            ts = tl.add(new string[] { "L", "M", "N" }, ts);
            ok &= tl.getTagsDescription(ts) == "A,C,D,K,L,M,N";
            // Re-adding tags the set already holds returns the same index through the Contains
            // check, so no counts change.
            ts = tl.add(new string[] { "L", "M", "N" }, ts);
            ok &= tl.getTagsDescription(ts) == "A,C,D,K,L,M,N";

            ok &= tl.getNumberOfPointsWithTags() == 1;
            ok &= tl.getNumberOfPointsWithTag("A") == 1;
            ok &= tl.getNumberOfPointsWithTag("B") == 0;
            ok &= tl.getNumberOfPointsWithTag("C") == 1;
            ok &= tl.getNumberOfPointsWithTag("D") == 1;
            // "E" was never registered. IndexOf yields -1, no set contains -1, and the sum stays 0
            // without adding the name.
            ok &= tl.getNumberOfPointsWithTag("E") == 0;
            ok &= tl.getNumberOfPointsWithTag("F") == 0;
            ok &= tl.getNumberOfPointsWithTag("G") == 0;
            ok &= tl.getNumberOfPointsWithTag("H") == 0;
            ok &= tl.getNumberOfPointsWithTag("I") == 0;
            ok &= tl.getNumberOfPointsWithTag("J") == 0;
            ok &= tl.getNumberOfPointsWithTag("K") == 1;
            ok &= tl.getNumberOfPointsWithTag("L") == 1;
            ok &= tl.getNumberOfPointsWithTag("M") == 1;
            ok &= tl.getNumberOfPointsWithTag("N") == 1;
            ok &= tl.getNumberOfPointsWithTag("O") == 0;

            ts = tl.remove("A", ts);
            ok &= tl.getTagsDescription(ts) == "C,D,K,L,M,N";
            ok &= tl.getNumberOfPointsWithTags() == 1;

            ts = tl.remove("C", ts);
            ok &= tl.getTagsDescription(ts) == "D,K,L,M,N";
            ok &= tl.getNumberOfPointsWithTags() == 1;

            ts = tl.remove("D", ts);
            ok &= tl.getTagsDescription(ts) == "K,L,M,N";
            ok &= tl.getNumberOfPointsWithTags() == 1;

            ts = tl.remove("K", ts);
            ok &= tl.getTagsDescription(ts) == "L,M,N";
            ok &= tl.getNumberOfPointsWithTags() == 1;

            ts = tl.remove("L", ts);
            ok &= tl.getTagsDescription(ts) == "M,N";
            ok &= tl.getNumberOfPointsWithTags() == 1;

            ts = tl.remove("M", ts);
            ok &= tl.getTagsDescription(ts) == "N";
            ok &= tl.getNumberOfPointsWithTags() == 1;

            // Removing the last tag produces an empty list, which matches set 0, so the point
            // returns there and set 0's count goes back to 0.
            ts = tl.remove("N", ts);
            ok &= tl.getTagsDescription(ts) == "";

            ok &= tl.getNumberOfPointsWithTags() == 0;
            ok &= tl.getTags().Count == 0;
            ok &= tl.getTagSets().Count == 0;

            return ok;

        }


        public static bool ii()
        {
            TagLibrary tl = new TagLibrary();

            for (int i = 0; i < 10; i++)
                tl.add("A", 0);
            // Ten adds of "B" from set 0 land in set 2 ([1]), leaving two sets with a count of 10
            // each and a count of -20 on set 0.
            for (int i = 0; i < 10; i++)
                tl.add("B", 0);

            return 1 == 1 && tl.getNumberOfPointsWithTag("A") == 10 && tl.getNumberOfPointsWithTag("B") == 10 && tl.getTags().Count == 2 && tl.getTagSets().Count == 2;
        }


        public static bool jj()
        {
            var res = true;

            TagLibrary tl = new TagLibrary();

            var ts = tl.add("A", 0);
            // Asking about "B" registers it as tag index 1, which set [0] does not contain.
            return res && tl.hasTag("A", ts) && !tl.hasTag("B",ts);

        }

    }
}
