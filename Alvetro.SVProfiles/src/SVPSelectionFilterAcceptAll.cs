/*
 * Pass-through selection filter: both Filter overloads return their input instance unchanged, so
 * applying it to an SVProfile only rebuilds the profile's statistics.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.SVProfiles
{
    public class SVPSelectionFilterAcceptAll : ISVPSelectionFilter, ICloneable
    {
        #region ISelectionFilter Members

        public string FilterName
        {
            get { return "Accept all filter"; }
        }

        public IEnumerable<ISVProfile> Filter(IEnumerable<ISVProfile> profiles)
        {
            // Only the profile collection overload rejects null; the sample list overload returns
            // whatever it is given.
            if(profiles == null)
            {
                throw new ArgumentNullException("profiles", "Profiles collection cannot be null.");
            }
            return profiles;
        }

        public SortedList<double, SVPSamplesAtDepth> Filter(SortedList<double, SVPSamplesAtDepth> profileSortedList)
        {
            return profileSortedList;
        }
        #endregion
        #region ICloneable Members

        public object Clone()
        {
            return new SVPSelectionFilterAcceptAll();
        }

        #endregion
    }
}
