/*
 * Gives the current UTC time as whole milliseconds since the Unix epoch, used to timestamp socket
 * events.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace NaviSuiteCommunication
{
    public class NaviSuiteComUtils
    {
        /// <summary>
        /// Subtracts a fixed tick count and divides by 10,000 ticks per millisecond, and the
        /// integer division drops sub-millisecond ticks.
        /// </summary>
        public static long GetMilliSecondsSinceUnixEpocUtc()
        { return (DateTime.UtcNow.Ticks - 621355968000000000) / (TimeSpan.TicksPerSecond / 1000); }
    }
}
