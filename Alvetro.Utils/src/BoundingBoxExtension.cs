/*
 * Returns a new EBoundingBox, built from the given one by its copy constructor and then scaled by
 * s.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public static class BoundingBoxExtension
    {
        public static EBoundingBox scale(this EBoundingBox bb, double s)
        {
            EBoundingBox n = new EBoundingBox(bb);
            n.Scale(s);
            return n;
        }
        
    }


}
