/*
 * Produces every index from iBeg to iEnd exactly once, coarsest first. It gives the midpoint, then
 * the points between those already given, and halves the stride each pass. For example, iBeg=0 and
 * iEnd=6 yields 3, 1, 5, 0, 2, 4, 6.
 */
namespace Alvetro.Common.MGeometry
{
    public class ForkIterator
    {
        int iBeg;
        int iEnd;
        int cur;
        int step;
        public ForkIterator(int iBeg, int iEnd)
        {
            this.iBeg = iBeg;
            this.iEnd = iEnd;
            step = 0x4000_0000;
            cur = iEnd;
            // An empty range leaves cur at iEnd, which is below iBeg, so next returns false at
            // once.
            if (iBeg > iEnd)
                return;
            for (; ; )
            {
                cur = iBeg + (step >> 1) - 1;
                if (cur <= iEnd)
                    break;
                step = step >> 1;
            }
        }
        public bool next(ref int val)
        {
            if (cur <= iEnd)
            {
                if (cur < iBeg)
                    return false;
                val = cur;
                cur += step;
                return true;
            }
            // A pass has ended, so the stride halves and restarts at its first offset; once it
            // reaches 1, the stride-2 pass has already covered every index.
            step = step >> 1;
            if (step == 1)
            {
                val = int.MinValue;
                return false;
            }
            cur = iBeg + (step >> 1) - 1;
            val = cur;
            cur += step;
            return true;
        }
    }
}
