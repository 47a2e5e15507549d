namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Nested progress: a scope of <c>count</c> steps; start() opens a child scope that covers the
    /// current step, tick() ends a step. Every report goes to the root's callback as the fraction of
    /// the whole job, with the names of the open scopes as text ("Export/Contours/Building").
    /// </summary>
    public class ProgressScope
    {
        private readonly string name;
        private readonly int count;
        private readonly ProgressScope parent;
        private readonly progressCallback callback;
        private int ticks;

        public ProgressScope(string name, int count, ProgressScope parent, progressCallback cb)
        {
            this.name = name;
            this.count = count < 1 ? 1 : count;
            this.parent = parent;
            callback = cb;
        }

        /// <summary>Child scope covering the current step of this one.</summary>
        public ProgressScope start(string name, int count = 1)
        {
            return new ProgressScope(name, count, this, null);
        }

        /// <summary>One step of this scope is done.</summary>
        public void tick()
        {
            if (ticks < count)
                ticks++;
            report(0, null);
        }

        /// <summary>Fraction (0..1) of the current step done.</summary>
        public void onSimpleProgress(double fraction)
        {
            report(fraction, null);
        }

        public void onProgressCallback(double fraction, string text)
        {
            report(fraction, text);
        }

        private void report(double fraction, string text)
        {
            if (fraction < 0) fraction = 0;
            if (fraction > 1) fraction = 1;
            double done = System.Math.Min(1.0, (ticks + (ticks < count ? fraction : 0)) / count);
            string path = string.IsNullOrEmpty(text) ? name : name + "/" + text;
            if (parent != null)
                parent.report(done, path);
            else
                callback?.Invoke(done, path);
        }
    }
}
