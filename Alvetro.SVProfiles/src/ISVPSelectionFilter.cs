/*
 * A cloneable filter that works at two levels: choosing which profiles to keep, and trimming one
 * profile's depth-sorted samples.
 */
using System.Collections.Generic;

namespace Alvetro.SVProfiles
{
    public interface ISVPSelectionFilter: System.ICloneable
    {
        string FilterName { get; }

        IEnumerable<ISVProfile> Filter(IEnumerable<ISVProfile> profiles);


        SortedList<double, SVPSamplesAtDepth> Filter(SortedList<double, SVPSamplesAtDepth> profileSortedList);
    }
}
