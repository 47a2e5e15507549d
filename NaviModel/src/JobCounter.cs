/*
 * Runs a set of point jobs on the shared command manager and reports once when all of them have
 * finished. Each job streams points from its iterator into its writer and ends by recording one
 * entry in a shared error list. When the n-th entry arrives, the completion callback receives the
 * whole list through GlobalSingleton.MF_BeginInvoke.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using ZenbeDex;
using Alvetro.MGeodesy;
using Alvetro.Utils;

namespace NaviModel
{
    public class JobCounter {
        class SomeJob {
            JobCounter jc;
            IPointIterator job;
            IPointEater writer;
            public SomeJob(JobCounter jc, IPointIterator job, IPointEater writer) {
                this.jc = jc;
                this.job = job;
                this.writer = writer;
            }
            public void run(progressCallback cb) {
                string e = null;

                try {
                    // If job.run throws, writer.done is skipped and the exception message becomes
                    // the entry. Either way, end is called exactly once per run.
                    e = job.run(cb, writer);
                    writer.done();
                } catch (Exception ex) {
                    e = "Unexpected error: " + ex.Message;
                }

                jc.end(e);
            }
        }

        int n;
        List<string> errors = new List<string>();
        public JobCounter(int n, Action<List<string>> ondone) {
            this.n = n;
            this.ondone = ondone;
        }

        Action<List<string>> ondone;
        internal void start(IPointIterator j, string name, IPointEater writer) {
            var job = new SomeJob(this, j, writer);
            GlobalSingleton.CmdManager.Add(name, new Alvetro.Utils.simpleCommand((o, cb) => {
                job.run(cb);
            }));
        }

        public void end(string error) {
            lock (errors) {
                // Entries are added under the lock and may be null. The callback fires when the
                // count equals n, so it fires only once even if more jobs end later.
                errors.Add(error);
                if (errors.Count == n) {
                    GlobalSingleton.MF_BeginInvoke(() => {
                        ondone(errors);
                    });
                }
            }
        }
    }
}
