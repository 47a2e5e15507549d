/*
 * Lets through every Nth call. A counter advances on each Tic and wraps modulo the frequency, and
 * a call returns true when the counter read zero before advancing, which includes the first call.
 */
namespace NaviModel.ROV_Protocols.Controllers
    {
    public class ROvClock
        {
        private int ticFrequency;
        private int ticCounter;
        public ROvClock()
            {
            ticFrequency = 1;
            }
        public ROvClock(int ticFrequency)
            {
            this.ticFrequency = ticFrequency;
            }
        /// <summary>
        /// Uses the given frequency instead of the stored one; with 3, successive calls return
        /// true, false, false, true.
        /// </summary>
        public bool Tic(int ticFrequency)
            {
            if (ticCounter++ == 0)
                {
                ticCounter %= ticFrequency;
                return true;
                }
            else
                {
                ticCounter %= ticFrequency;
                return false;
                }
            }
        public bool Tic()
            {
            if (ticCounter++ == 0)
                {
                ticCounter %= ticFrequency;
                return true;
                }
            else
                {
                ticCounter %= ticFrequency;
                return false;
                }
            }
        }
    }
