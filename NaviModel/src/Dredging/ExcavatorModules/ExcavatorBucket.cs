/*
 * Represents a bucket as a VectorHierarchy node that starts with width and height fields of 1 and
 * adds one empty VectorHierarchy child when constructed.
 */
using NaviModel.Dredging.ExcavatorSetup;

namespace NaviModel.Dredging.ExcavatorModules
{
    public class ExcavatorBucket : VectorHierarchy
    {
        private double bucketWidth_m;
        private double bucketHeight_m;
        
        public ExcavatorBucket()
        {
            bucketHeight_m = 1;
            bucketWidth_m = 1;
            InitBucket(bucketHeight_m, bucketWidth_m);
        }

        private void InitBucket(double bucketHeight_m, double bucketWidth_m)
        {
            VectorHierarchy tempVecH = new VectorHierarchy();
            AddChild(new VectorHierarchy());
        }
    }
}
