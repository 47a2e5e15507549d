using System.Collections.Generic;

namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    /// <summary>
    /// Cross Check Line Contract.
    /// </summary>
    internal interface ICrossCheckLine
    {
        /// <summary>
        /// Block ID
        /// </summary>
        int BlockID { get; set; }

        /// <summary>
        /// Transducer Depth
        /// </summary>
        double TransducerDepth { get; set; }

        /// <summary>
        /// Data
        /// </summary>
        List<CrossCheckPoint> Data { get; set; }
    }
}
