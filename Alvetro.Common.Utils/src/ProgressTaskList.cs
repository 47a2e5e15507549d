using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.Common.Utils
{
/// <summary>
/// Splits overall progress across tasks in proportion to their weights. Disabled tasks are left out
/// entirely. Every task must be added before the first next call.
/// </summary>
public class ProgressTaskList
    {
            /// <summary>
            /// accumulated weights
            /// </summary>
            double sum;
            /// <summary>
            /// fractional progress of measurements complete at start of each step
            /// </summary>
            double p0, p1;
        progressCallback cb;
        /// <summary>
        /// initialize a new task list and associate a progress callback
        /// </summary>
        public ProgressTaskList(progressCallback cb)
        {
            this.cb = cb ?? noprogress;
        }

        List<double> weights = new List<double>();
        List<double> totals = new List<double>();
        /// <summary>
        /// Add a new task to the task list.
        /// </summary>
        /// <param name="weight">divided by the total weights of all tasks, this determines the fraction of the total progress.</param>
        public void addTask(double weight, bool enabled)
        {
            if (enabled)
            {
                weights.Add(weight);
                sum += weight;
                // totals holds the running sum, so task i ends at totals[i] / sum. Weights 1 and 3
                // give end points 0.25 and 1.0.
                totals.Add(sum);
            }

        }

        int cnt = -1;
        /// <summary>
        /// start working on the next task.
        /// </summary>
        /// <returns>the progress function to use for this task. Returned function will call the source callback of
        /// this ProgressTaskList with a progress relative to the total number of task progress.</returns>
        public progressCallback next()
        {
            // Calling next more times than tasks were enabled throws ArgumentOutOfRangeException.
            // With no weight, sum is 0 and the fraction is NaN.
            cnt++;
            p0 = p1;
            p1 = totals[cnt] / sum;

            // Every task shares one callback; reports made after the following next call land in
            // the new task's range.
            return mycb;
        }

        void mycb(double f, string m)
        {
            double work_done = (p1 - p0) * f + p0;
            // The task's message is dropped; only the fraction goes up.
            cb(work_done, null);
        }
        void noprogress(double f, string s)
        {

        }
    }
}
