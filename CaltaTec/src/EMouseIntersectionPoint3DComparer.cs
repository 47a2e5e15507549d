using System.Collections.Generic;

namespace CaltaTec
{
      /// <summary>
      /// Sorts higher tree levels first, and within the same level sorts by camera distance,
      /// nearest first.
      /// </summary>
      public class EMouseIntersectionPoint3DComparer : IComparer<EMouseIntersectionPoint3D>
      {
            public int Compare(EMouseIntersectionPoint3D x, EMouseIntersectionPoint3D y)
            {
                  if (x.treeLevel < y.treeLevel)
                        return 1;

                  if (x.treeLevel > y.treeLevel)
                        return -1;

                  return x.m_dCameraDistance_cm.CompareTo(y.m_dCameraDistance_cm);
            }
      }
}
