/*
 * Keeps the mean of the last 60 values using a circular buffer and a running sum.
 */
namespace Alvetro.Common.MGeometry
{
    public class RunningAverage
    {

        private int cnt = 0;
        private double sum = 0;
        private bool full = false;
        private double[] z = new double[60];

        public void add(double val)
        {

            // Once the buffer has wrapped, the value about to be overwritten leaves the sum, so
            // after 61 adds the sum covers adds 2 through 61.
            if (this.full)
                sum -= z[cnt];

            sum += val;
            z[cnt++] = val;

            if (cnt == z.Length)
            {
                this.full = true;
                cnt = 0;
            }
        }

        public double getAverage()
        {
            int nowLast = this.getnum();

            if (nowLast == 0)
                return double.NaN;
            else
                return (sum / (nowLast));
        }

        public int getnum()
        {
            if (this.full == true)
                return z.Length;
            else
                return this.cnt;


        }

    }
}
