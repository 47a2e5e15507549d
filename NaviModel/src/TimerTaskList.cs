/*
 * Collects TimerTask objects and runs each one once, in the order added, when execute is called,
 * then empties the list.
 */
using System.Collections.Generic;

namespace NaviModel
{
    public class TimerTaskList
    {
        private List<TimerTask> v = new List<TimerTask>();

        public void Add(TimerTask t)
        {
            if (t == null) return;
            v.Add(t);
        }

        public void execute()
        {
            foreach (var t in v)
            {
                t.execute();
            }

            v.Clear();
        }
    }

    public class TimerTask
    {
        /// <summary>
        /// Does nothing by default; subclasses supply the work.
        /// </summary>
        public virtual void execute()
        {
        }
    }
}
