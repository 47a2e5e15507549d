using System;

namespace Alvetro.Utils.LiveData
{
    /// <summary>
    /// This now provide uses DateTime.Now for the it's current time.
    /// </summary>
    public class DefaultNowProvider : INowProvider
    {
        /// <summary>
        /// DateTime.Now for current time.
        /// </summary>
        public DateTime Now => DateTime.Now;
    }
}
