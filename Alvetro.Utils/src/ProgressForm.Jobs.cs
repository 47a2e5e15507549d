using System;
using System.Threading;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// Running a job behind the progress window: Start shows the window and runs the job on a worker thread
    /// (the window closes and onFinished runs on the UI thread when it ends), StartBlocking does the same
    /// and waits for the job.
    /// </summary>
    public partial class ProgressForm
    {
        public enum ThreadStatus { Running, Finished, CANCELED, Aborted }

        /// <summary>Running until the job ends; CANCELED (and Aborted) once the user has stopped it.</summary>
        public volatile ThreadStatus status = ThreadStatus.Running;

        /// <summary>When set, cancelling ends the job through IsCanceld checks only (onProgress throws nothing).</summary>
        public bool bDontThrowExceptions;

        private bool cancelEnabled = true;

        public partial class ThreadInfo
        {
            private int count, done;

            public ProgressForm getForm { get { return form; } }

            public bool IsCanceld { get { return cancelled; } }

            public void onProgress(double pcnt) { onProgress(pcnt, null); }

            /// <summary>The job is n steps; each tick advances one and shows its text.</summary>
            public void Init(int n) { count = n; done = 0; }

            public void tick(string message)
            {
                done++;
                onProgress(count > 0 ? (double)done / count : 0, message);
            }
        }

        /// <summary>Hides the Cancel button: the job can't be stopped halfway.</summary>
        public void DisableCancel()
        {
            cancelEnabled = false;
            if (InvokeRequired) BeginInvoke(new Action(() => cancel.Visible = false));
            else cancel.Visible = false;
        }

        private void markCancelled()
        {
            if (running) return;
            if (status == ThreadStatus.Running) status = ThreadStatus.CANCELED;
        }

        /// <summary>Runs job(args, info) on a worker thread and closes the window when it ends.</summary>
        public void startWorker(Action<object, ThreadInfo> job, object args)
        {
            run(ti => job(args, ti), null);
        }

        private void run(Action<ThreadInfo> job, Action onFinished)
        {
            var ti = new ThreadInfo(this);
            var th = new Thread(() =>
            {
                try { job(ti); if (status == ThreadStatus.Running) status = ThreadStatus.Finished; }
                catch (CancelThreadException) { status = ThreadStatus.CANCELED; }
                catch (ThreadAbortException) { status = ThreadStatus.Aborted; }
                catch (Exception ex) { status = ThreadStatus.Aborted; ECrashLog.sLogMessage("ProgressForm job failed: " + ex); }
                finally { finish(onFinished); }
            }) { IsBackground = true, Name = Text };
            FormClosing += (s, e) => markCancelled();
            cancel.Click += (s, e) => markCancelled();
            th.Start();
        }

        private void finish(Action onFinished)
        {
            Action done = () => { if (!IsDisposed) Close(); onFinished?.Invoke(); };
            if (IsHandleCreated && !IsDisposed) BeginInvoke(done);
            else done();
        }

        /// <summary>Shows the window (owned by owner) and runs the job on a worker thread; returns at once.</summary>
        public static ProgressForm Start(string caption, string text, Action<ThreadInfo> job, bool canCancel, Action onFinished, Form owner)
        {
            var pf = new ProgressForm(caption, text);
            if (!canCancel) pf.DisableCancel();
            pf.Show(owner);
            pf.run(job, onFinished);
            return pf;
        }

        /// <summary>As Start, but modal: returns when the job has ended (check status for a cancel).</summary>
        public static ProgressForm StartBlocking(string caption, string text, Action<ThreadInfo> job, bool canCancel = true, Action onFinished = null, Form owner = null)
        {
            var pf = new ProgressForm(caption, text);
            if (!canCancel) pf.DisableCancel();
            pf.Shown += (s, e) => pf.run(job, onFinished);
            pf.ShowDialog(owner);
            return pf;
        }
    }
}
