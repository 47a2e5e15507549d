/*
 * Creates selection filters; the time range variant throws unless both bounds are UTC and end is
 * not before start.
 */
using System;

namespace Alvetro.SVProfiles
{
    public class SVPSelectFilterFactory
    {
        public ISVPSelectionFilter CreateSelectionAllFilter()
        {
            return new SVPSelectionFilterAcceptAll();
        }

        public ISVPSelectionFilter CreateTimeRangeFilter(DateTime startTime, DateTime endTime)
        {
            return new SVPSelectionFilterTimeRange(startTime, endTime);
        }
    }
}
