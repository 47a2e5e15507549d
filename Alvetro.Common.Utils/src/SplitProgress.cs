using Alvetro.Common.MGeometry;
using System.Linq;

namespace Alvetro.Common.Utils
{
	/// <summary>
	/// Maps a job's local progress in 0..1 onto a slice [p0, p1] of the parent's range. Slices are
	/// given by end points, so stages must be started in rising order.
	/// </summary>
	public class SplitProgress
	{
        //public name given to this job
        public string name;
        //progress of the parent job
        private progressCallback parentcp;
        //progress data
        private double p0, p1;
        public SplitProgress(string name, progressCallback cb)
        {
            this.name = name;
            // Substitutes a no-op so parentcp is never null.
            this.parentcp = cb ?? nullprogress;
        }

		void nullprogress(double f, string m)
		{
            
		}
		/// <summary>
		/// start a new stage using progress accumulated for this stage
		/// </summary>
		/// <param name="progressWhenFinished">The progress that represents 1.0 in the stage</param>
		public progressCallback startStage(double progressWhenFinished)
		{
			// Reports the end of the previous stage before moving on, so the parent sees each
			// boundary even if a stage never reports 1.0.
			parentcp(p1,name);
			p0 = p1;
			p1 = progressWhenFinished;
			
			// Returns this object's cb; its stage bounds move on the next start call.
			return cb;
		}

		/// <summary>
		/// start a new stage using progress accumulated for this stage
		/// </summary>
		/// <param name="name">A new name for the stage</param>
		/// <param name="progressWhenFinished">The progress represented when the stage is finished</param>
		public geometryProgress start(double progressWhenFinished, string name)
		{
			p0 = p1;
			p1 = progressWhenFinished;
            // Wraps the stage so callers get a one-argument callback that always reports with this
            // fixed name. The immediate 0 report announces the start of the stage.
            NamedProgress np = new NamedProgress(name, this.cb);
            np.cb(0);
            return new geometryProgress(np.cb);
        }
        /// <summary>
        /// The return function for the progress work. Is given 
        /// </summary>
        /// <param name="frac">A value from [0..1] local to this stage. NOT the same as the parent.</param>
        /// <param name="message">The overall job message</param>
        public void cb(double frac, string message)
        {
            // Linear mapping. For example, with p0 0.4, p1 0.6 and frac 0.5, the parent gets 0.5.
            double work_done = (p1 - p0) * frac + p0;
            string newName = this.name;
            if (message != null)
            {
                newName += " > " + message;
            }
            parentcp(work_done, newName);
        }

        class NamedProgress
        {
            private progressCallback parentcb;
            private string name;
            public NamedProgress(string name, progressCallback cb)
            {
                this.parentcb = cb;
                this.name = name;
            }
            public void cb(double frac)
            {
                parentcb(frac, this.name);
            }
        }
    }
}
