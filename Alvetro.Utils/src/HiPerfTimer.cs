/*
 * Measures elapsed time with the Windows performance counter. Start records the start tick, Stop
 * records the end tick, and Duration divides their difference by the counter frequency read once
 * in the constructor. Pause stores the tick at pausing; Resume, or a Stop while still paused,
 * moves the start forward by the paused span so that span is left out of the result. A pauseTime
 * of 0 means "not paused".
 */
using System;

namespace Alvetro.Utils
{
    public class HiPerfTimer
    {
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        private long startTime, stopTime;
        private long freq;
        private long pauseTime;

        // Constructor
        public HiPerfTimer()
        {
            startTime = 0;
            stopTime = 0;
            pauseTime = 0;

            // If the frequency cannot be read the timer cannot work, so construction fails with a
            // Win32Exception.
            if (QueryPerformanceFrequency(out freq) == false)
            {
                // high-performance counter not supported 
                throw new System.ComponentModel.Win32Exception();
            }
        }
        
        public void Start()
        {
            pauseTime = 0;
            System.Threading.Thread.Sleep(0);
            QueryPerformanceCounter(out startTime);
        }

        public void Stop()
        {
            QueryPerformanceCounter(out stopTime);

            // Respect the pauses.
            if (pauseTime!=0)
            {
                // Stopping while paused drops the time since the pause, as if Resume had been
                // called at the moment of stopping.
                startTime += stopTime - pauseTime;
                pauseTime = 0;
            }
        }

        public void Pause()
        {
            QueryPerformanceCounter(out pauseTime);
        }

        public void Resume()
        {
            long now;
            QueryPerformanceCounter(out now);
            // Shifting the start by the paused span keeps stopTime - startTime equal to the
            // running time only.
            startTime += now - pauseTime;
            pauseTime = 0;
        }

        public string DurationHumanReadable
        {
            get
            {
                int[] timebase = { 1, 24, 60, 60, 1000 };
                int[] seg = new int[5];
                String[] text = { "d", "h", "m", "s", "ms" };
                // Example: 3723.456 s rounds to 3723456 ms, which splits into 456 ms, 3 s, 2 m, 1
                // h and 0 d.
                int mul = (int)Math.Round(Duration * 1000);
                int shown = 0;
                string r = "";

                // Works from the smallest unit up: each step keeps the remainder for its unit and
                // carries the quotient on. Index 0 takes whatever is left as days.
                for (int i = 4; i >= 0; i--)
                {
                    seg[i] = i > 0 ? mul % timebase[i] : mul;
                    mul /= timebase[i];
                }

                // Output starts at the first non-zero unit and shows at most three consecutive
                // units, so the example above reads "1h 2m 3s". A zero duration gives an empty
                // string.
                for (int i = 0; i < 5; i++)
                {
                    if (shown < 3)
                        if (seg[i] > 0 || shown > 0)
                        {
                            if (shown > 0) r += " ";
                            r += seg[i] + text[i];
                            shown++;
                        }
                }
                return r;
            }
        }

        /// <summary>
        /// Only meaningful after Start and Stop; until Stop runs, stopTime holds 0 or the previous
        /// stop tick.
        /// </summary>
        public double Duration	// seconds
        {
            get
            {
                return (double)(stopTime - startTime) / (double)freq;
            }
        }

        // Simple performance timer: current time in milliseconds
        public static double GetTime_ms()
        {
            long current_time, frequency;
            QueryPerformanceCounter(out current_time);
            QueryPerformanceFrequency(out frequency);
            // Counter ticks times 1000, divided by ticks per second, gives milliseconds from the
            // counter's own origin, so only differences between two calls are useful.
            return 1000 * (double)current_time / (double)frequency;
        }
    }
}
