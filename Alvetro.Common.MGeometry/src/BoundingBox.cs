/*
 * Axis-aligned 3D box stored as six plain min/max fields. It is built from two corner vectors of
 * either vector type or from six numbers, and offers corner and midpoint accessors.
 */
namespace Alvetro.Common.MGeometry
{
    public struct BoundingBox
    {
        public double xmin;
        public double xmax;
        public double ymin;
        public double ymax;
        public double zmin;
        public double zmax;

        /// <summary>
        /// No constructor sorts the values or checks that min is below max; the fields keep
        /// whatever is passed.
        /// </summary>
        public BoundingBox(EVector3 min, EVector3 max)
        {
            xmin = min.x;
            ymin = min.y;
            zmin = min.z;

            xmax = max.x;
            ymax = max.y;
            zmax = max.z;
        }

        public BoundingBox(EVector3D min, EVector3D max)
        {
            xmin = min.x;
            ymin = min.y;
            zmin = min.z;

            xmax = max.x;
            ymax = max.y;
            zmax = max.z;
        }

        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            this.xmin = minX;
            this.ymin = minY;
            this.zmin = minZ;
            this.xmax = maxX;
            this.ymax = maxY;
            this.zmax = maxZ;
        }
        /// <summary>
        /// Each access builds a new vector from the current fields, so later changes to the fields
        /// show up.
        /// </summary>
        public EVector3 MinVector { get { return new EVector3(this.xmin, this.ymin, this.zmin); } }
        public EVector3 MaxVector { get { return new EVector3(this.xmax, this.ymax, this.zmax); } }
        public EVector3 Center {
            get
            {
                // Midpoint on each axis: x from 2 to 6 gives 4.
                return new EVector3((this.xmax + this.xmin) * 0.5, ( this.ymax + this.ymin) * 0.5, (this.zmax + this.zmin) * 0.5);
            }
        }
    }

}
