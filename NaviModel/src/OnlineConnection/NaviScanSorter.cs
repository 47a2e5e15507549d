/*
 * Orders NSChild objects by their sort id for non-generic sorting, while null or non-NSChild
 * objects compare equal to each other and sort after every NSChild.
 */
using NaviModel.NaviScan.Instruments;
using System.Collections;

namespace NaviModel.OnlineConnection
{
  //Helper class to sort Selectables
  internal class NaviScanSorter : IComparer
  {
    public int Compare(object x, object y)
    {
      NSChild nX = x as NSChild;
      NSChild nY = y as NSChild;

      if (nX == null && nY == null) { return 0; }
      if (nX == null) { return 1; }
      if (nY == null) { return -1; }

      return nX.GetSortId().CompareTo(nY.GetSortId());
    }
  }
}
