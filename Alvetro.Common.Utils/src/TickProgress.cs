using Alvetro.Common.MGeometry;

namespace Alvetro.Common.Utils
{
    /// <summary>
    /// Use this to track the number of ticks executed for a job
    /// of X items in total
    /// </summary>
    public class TickProgress
    {
        int ticks;
        int totalticks;
        progressCallback cb;
        /// <summary>
        /// Create a progress tracker for a total of totalticks
        /// </summary>
        public TickProgress(int totalticks, progressCallback cb)
        {
            this.totalticks = totalticks;
            // Substitutes a no-op so cb is never null.
            this.cb = cb ?? noprogress;
        }
        void noprogress(double f, string s)
        {
            
        }
        /// <summary>
        /// Call this to add a tick, assuming a job with one item complete.
        /// </summary>
        public void tick()
        {
            ticks++;
            cb((double)this.ticks / (double)this.totalticks, null);
        }
        /// <summary>
        /// After a completed job where the number of ticks was not reported correctly,
        /// this function can be used to see if progress accounting is compromised
        /// </summary>
        public bool isSuccessfullyEnded()
        {
            return this.ticks == this.totalticks;
        }
    }
}
