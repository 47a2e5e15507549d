using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM
{
    /// <summary>
    /// Nested progress: start(n, text) opens a level of n steps inside the current step, tick()
    /// ends one step, start(text) opens a level driven by the returned callback, end() closes the
    /// level (the outermost one reports 1). The whole is reported to the callback as one
    /// fraction; a null callback reports nothing.
    /// </summary>
    public class ProgressHandler
    {
        class Level
        {
            public double n;
            public double done;
            public string text;
        }

        readonly progressCallback cb;
        readonly List<Level> levels = new List<Level>();

        public ProgressHandler(progressCallback cb)
        {
            this.cb = cb;
        }

        public void start(int n, string text)
        {
            levels.Add(new Level { n = n > 0 ? n : 1, text = text });
            send();
        }

        public progressCallback start(string text)
        {
            Level l = new Level { n = 1, text = text };
            levels.Add(l);
            send();
            return (frac, t) =>
            {
                l.done = frac < 0 ? 0 : (frac > 1 ? 1 : frac);
                send();
            };
        }

        public void tick()
        {
            if (levels.Count == 0) return;
            Level l = levels[levels.Count - 1];
            if (l.done < l.n) l.done++;
            send();
        }

        public void end()
        {
            if (levels.Count == 0) return;
            levels.RemoveAt(levels.Count - 1);
            // Closing the outermost level ends the whole task.
            if (levels.Count == 0)
            {
                if (cb != null) cb(1, "");
                return;
            }
            send();
        }

        void send()
        {
            if (cb == null) return;
            double frac = 0, width = 1;
            string text = "";
            foreach (Level l in levels)
            {
                frac += width * l.done / l.n;
                width /= l.n;
                if (!string.IsNullOrEmpty(l.text)) text = l.text;
            }
            cb(frac, text);
        }
    }
}
