using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.Threading.Tasks;
using MGeometry = Alvetro.Common.MGeometry.Geometry;

namespace NaviModel
{
    /// <summary>
    /// Smooths each edge polyline on a background task; update() is polled and adopts results when
    /// the job is done.
    /// </summary>
    public class SmoothLines
    {
        // Settings can be changed by external objects. Since they are (derivably) immutable 
        // we needn't write a getter.
        public class Settings
        {
            public int strength = 20;
            public bool equals(Settings s)
            {
                if (strength != s.strength)
                    return false;
                return true;
            }
            public Settings clone()
            {
                return new Settings() { strength = strength };
            }
        }
        public Settings settings = new Settings();
        public List<List<EVector3D>> lines = new List<List<EVector3D>>();
        public int revision = 0;

        // The user of this class have the responsibility to ensure that the 
        // edges list is immutable. Try to pass in a copy.
        public List<List<EVector3D>> edges;

        private class Job
        {
            public List<List<EVector3D>> edges;
            public Settings settings;
            public bool stopRequest = false;
            public List<List<EVector3D>> lines = null;
            public bool done = false;
            public void stop()
            {
                stopRequest = true;
            }
            public void run()
            {
                lines = new List<List<EVector3D>>();
                // stopRequest is never read here, so a stopped job runs to completion but its
                // result is discarded once job is replaced.
                foreach (var v in edges)
                {
                    lines.Add(MGeometry.smooth(v, settings.strength));
                }
                done = true;
            }
        }
        private Job job = null;

        public void update(List<List<EVector3D>> edges, Settings currentSettings)
        {
            // Equality is by reference, so a new list with identical contents still triggers a
            // recalculation.
            if (this.edges == edges && settings.equals(currentSettings))
                return;

            if (jobRunningFor(edges, currentSettings))
            {
                // Results are adopted only from a job started with the same edges list and equal
                // settings.
                if (job.done) // we hare just informed of state
                {
                    settings = job.settings;
                    this.edges = job.edges;
                    lines = job.lines;
                    revision++;
                    job = null;
                }
                return;
            }
            job?.stop();

            // Launch a new job
            job = new Job();
            // Cloned so the job's settings can't be changed underneath it by the caller.
            job.settings = currentSettings.clone(); // Prepare the job launch by setting setting parameters
            job.edges = edges;
            Task.Factory.StartNew(job.run); // Launch task
        }

        private bool jobRunningFor(List<List<EVector3D>> edges, Settings userSettings)
        {
            if (job == null)
                return false;
            if (job.edges != edges)
                return false;
            if (!job.settings.equals(userSettings))
                return false;
            return true;
        }
    }
}
