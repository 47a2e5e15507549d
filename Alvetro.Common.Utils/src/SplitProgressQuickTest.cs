using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.Utils
{
    public class SplitProgressQuickTest
    {
        /// <summary>
        /// job1 runs twice at top level and twice inside job2, giving 4 reports each (16).
        /// startStage adds 3 boundary reports at the top level and 2 in job2, for 21. Progress must
        /// never decrease.
        /// </summary>
        public static bool TestSplitProgress()
        {
            bool ok = true;
            SomeProgressHolder holder = new SomeProgressHolder();
            doSomeWork(holder.onProgress, holder, ref ok);
            ok &= holder.v.Count == 21;
            ok &= holder.v.IsSorted();
            return ok;
        }

        private class SomeProgressHolder
        {
            public double progress { get { return v.Last(); } }
            public void onProgress(double frac, string message)
            {
                v.Add(frac);
            }
            public List<double> v = new List<double>();
        }
        
        static void doSomeWork(progressCallback cb, SomeProgressHolder p, ref bool ok)
        {
            // simulate a progress hierarchy of 3 levels
            // level1: doSomeWork starts by calling and wrapping a progress function around a step that count to 4 and reports progress 
            // level2: Step2 splits its work into two and calls For the steps and reports progress
            SplitProgress sp = new SplitProgress("doSomeWork", cb);
            {
                sp.startStage(0.4);
                job1(sp.cb);
                // Exact equality holds because the last job1 report is frac 1, which maps to
                // exactly p1.
                ok = ok && p.progress == 0.4;
            }
            {
                sp.startStage(0.6);
                job2(sp.cb);
                ok = ok && p.progress == 0.6;
            }
            {
                sp.startStage(1.0);
                job1(sp.cb);
                ok = ok && p.progress == 1;
            }
        }

        private static void job2(progressCallback cb)
        {
            SplitProgress sp = new SplitProgress("step2", cb);
            sp.startStage(0.4);
            job1(sp.cb);
            sp.startStage(1);
            job1(sp.cb);
        }

        private static void job1(progressCallback cb)
        {
            for (int i = 0; i < 4; i++)
                cb((i + 1d) / 4, null);
        }

    }
}
