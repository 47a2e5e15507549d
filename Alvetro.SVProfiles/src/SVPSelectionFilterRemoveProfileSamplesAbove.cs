/*
 * Selection filter that keeps only profile samples whose depth key is at or beyond a threshold,
 * while profile collections pass through untouched. The threshold is its only state. It is set by
 * the constructor or SetRemoveAboveThreshold, and Clone copies it into an independent filter.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.SVProfiles
{
    public class SVPSelectionFilterRemoveProfileSamplesAbove : ISVPSelectionFilter, ICloneable
    {
        private double _thresholdRemoveSamplesAboveDepth = 0.0;
        
        public SVPSelectionFilterRemoveProfileSamplesAbove(double threshold)
        {
            _thresholdRemoveSamplesAboveDepth = threshold;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new SVPSelectionFilterRemoveProfileSamplesAbove(_thresholdRemoveSamplesAboveDepth);
        }

        #endregion

        #region ISelectionFilter Members

        public string FilterName
        {
            get { return "Remove profile samples above"; }
        }

        /// <summary>
        /// Affects only later Filter calls; samples already removed from a profile are not
        /// restored.
        /// </summary>
        public void SetRemoveAboveThreshold(double threshold_m)
        {
            _thresholdRemoveSamplesAboveDepth = threshold_m;
        }

        public double RemoveAboveThreshold
        {
            get
            {
                return _thresholdRemoveSamplesAboveDepth;
            }
        }

        public IEnumerable<ISVProfile> Filter(IEnumerable<ISVProfile> profiles)
        {
            return profiles;
        }

        /// <summary>
        /// Builds a new list, leaving the input intact while sharing its sample objects. With
        /// threshold 2.0, keys 1.0, 2.0 and 3.0 keep 2.0 and 3.0, because the comparison is
        /// inclusive.
        /// </summary>
        public SortedList<double, SVPSamplesAtDepth> Filter(SortedList<double, SVPSamplesAtDepth> profileSortedList)
        {
            SortedList<double, SVPSamplesAtDepth> newProfileSortedList = new SortedList<double, SVPSamplesAtDepth>();
            foreach (KeyValuePair<double, SVPSamplesAtDepth> kvp in profileSortedList)
            {
                if (kvp.Key >= _thresholdRemoveSamplesAboveDepth)
                {
                    newProfileSortedList.Add(kvp.Key, kvp.Value);
                }
            }
            return newProfileSortedList;
        }
        #endregion
    }
}
