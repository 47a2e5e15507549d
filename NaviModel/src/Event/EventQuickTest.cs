/*
 * Runs Event.RoundAndFormat on fixed inputs and returns true only if every result matches its
 * expected string, ignoring case.
 */
using System;

namespace NaviModel.Event
{
    public class EventQuickTest
    {
        public static bool doRoundAndFormatTest()
        {
            bool all = true;
            StringComparison same = StringComparison.InvariantCultureIgnoreCase;
            // Zero-padding: 1 with pattern "XXX.XXX" is expected as "001.000".
            all = all & Event.RoundAndFormat(1,   "XXX.XXX", 3).Equals("001.000", same);
            all = all & Event.RoundAndFormat(1,   "XXX.XXX", 3).Equals("001.000", same);
            all = all & Event.RoundAndFormat(1.1, "XXX.XXX", 3).Equals("001.100", same);
            all = all & Event.RoundAndFormat(11.11, "XXX.XXX", 3).Equals("011.110", same);
            all = all & Event.RoundAndFormat(111.111, "XXX.XXX", 3).Equals("111.111", same);
            // An integer part wider than the pattern is expected in full.
            all = all & Event.RoundAndFormat(1111.1111, "XXX.XXX", 3).Equals("1111.111", same);
            // 111.1116 at 3 decimals is expected to round up to 111.112.
            all = all & Event.RoundAndFormat(111.1116, "XXX.XXX", 3).Equals("111.112", same);
            return all;
        }
    }
}
