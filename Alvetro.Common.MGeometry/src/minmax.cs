/*
 * Accumulators for the smallest and largest values seen, for ints and doubles, starting from
 * sentinel extremes that any added value replaces.
 */
namespace Alvetro.Common.MGeometry
{

    // structures

    public class minmax
    {

        public int min = int.MaxValue;
        public int max = int.MinValue;
        public int w
        {
            // Before any add, min and max still hold their sentinels, so w is meaningful only
            // after at least one add.
            get { return this.max - this.min; }
        }


        public void add(int z)
        {
            if (z < this.min)
                this.min = z;
            if (z > this.max)
                this.max = z;
        }



        public void add(minmax r)
        {
            if (r.min < this.min)
                this.min = r.min;
            if (r.max > this.max)
                this.max = r.max;
        }


    }


    // ***********************

    public class minmaxd
    {
        public double min = 1e300;
        public double max = -1e300;

        public void add(double z)
        {
            if (z < this.min)
                this.min = z;
            if (z > this.max)
                this.max = z;
        }

        public bool isValid()
        {
            // Empty is detected by min still equaling its sentinel, and center and width are
            // meaningful only when this returns true.
            return (this.min != 1e300);
        }

        public double center { get { return (this.min + this.max) * 0.5; } }

        public double width { get { return this.max - this.min; } }
    }


}
