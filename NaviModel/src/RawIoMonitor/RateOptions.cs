/*
 * Holds two parallel lists matched by index, pairing each rate label with its value in Hz; index 2
 * pairs "10Hz" with 10, and "Off" pairs with 0.
 */
using System.Collections.Generic;

namespace NaviModel.RawIoMonitor
{
    public class RateOptions
    {
        public static List<string> Freqs = new List<string>
        {
            "Off",
            "1Hz",
            "10Hz",
            "100Hz",
        };

        public static List<int> FreqValues = new List<int>
        {
            0,
            1,
            10,
            100,
        };
    }
}
