/*
 * Reports progress as "progress:" log lines, at most one per 200 ms unless the fraction reaches 1.
 * setStage maps each stage's local 0..1 fraction onto the slice of the overall run it was given;
 * until it is called, the slice is 0..1.
 */
using System;
using System.Globalization;
using Alvetro.Utils;

namespace NaviModel
{
    class ConsoleProgress
    {
        private int lastprogresstick = 0;
        private double f0 = 0;
        private double f1 = 1;
        private string message = "";

        public ConsoleProgress()
        {
        }

        private bool fireProgress(double frac)
        {
            int t = Environment.TickCount;
            int dt = t - lastprogresstick;
            if (dt > 200 || frac >= 1 || dt < 0)
            {
                lastprogresstick = t;
                return true;
            }
            return false;
        }

        public void onProgress(double frac, string mm)
        {
            if (fireProgress(frac))
            {
                // Maps the stage-local fraction into the stage's slice: for a stage from 0.3 to
                // 0.8, frac 0.5 logs 0.55.
                double f = (f1 - f0) * frac + f0;
                Log.message("progress:" + f.ToString("F8", CultureInfo.InvariantCulture));
            }
        }

        public void setStage(string name, double fracbeg, double fracend)
        {
            Log.message("stage:" + name);
            message = name;
            f0 = fracbeg;
            f1 = fracend;
        }
    }
}
