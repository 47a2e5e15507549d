/*
 * Runs jobs through a JobController and logs their progress and timing to a LogARA log that is
 * started in the constructor and handed to each controller. ComputeDirectory makes its own local
 * controller, runs ComputeJob on a background task, and polls it every 500 ms to report progress
 * until it completes. The storing path instead keeps one controller in _jobController:
 * StartStoringData or StartContinuouslyJob must be called before StoreData or CleanStoredData.
 * Dispose releases that controller.
 */
using Alvetro.Utils.BumbleBeeGoby.JobHandler;
using Alvetro.Utils.BumbleBeeGoby.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Alvetro.Utils.BumbleBeeGoby
{
    public class QueenBee : IDisposable
    {
        private LogARA _log;
        private JobController _jobController;

        public QueenBee()
        {
            _log = new LogARA();
            _log.StartLog();
        }

        /// <summary>
        /// Blocks the caller until the background job completes, then returns ComputeJob's result.
        /// </summary>
        public bool ComputeDirectory(ProgressForm.ThreadInfo ThreadInfo, string Path, FunctionID FunctionID, string ResultExtension, string TaskExtension = null)
        {
            int totalTicks = Environment.TickCount;
            var totalTimer = DateTime.Now;

            var publicTasks = new JobController(_log, FunctionID);

            Task<bool> jobTask = Task<bool>.Factory.StartNew(() =>
            {
                return publicTasks.ComputeJob(Path, ResultExtension, TaskExtension);
            });

            // Keeps its last polled value, so the final log line shows the average from the last
            // poll that had finished tasks, or 0 if there were none.
            int averageMs = 0;
            while (!jobTask.IsCompleted)
            {
                Thread.Sleep(500);

                if (publicTasks.DoneTasks != 0) // avoid dividing by zero
                {
                    // Elapsed milliseconds divided by finished tasks with integer division, e.g.
                    // 12000 ms over 40 tasks gives 300 ms.
                    averageMs = (Environment.TickCount - totalTicks) / publicTasks.DoneTasks;

                    // Reports the fraction done, e.g. 40 of 160 tasks gives 0.25.
                    ThreadInfo.onProgress((double)publicTasks.DoneTasks/publicTasks.TasksInJob,
                        publicTasks.DoneTasks.ToString() + "//" + publicTasks.TasksInJob.ToString() + " ( " + averageMs.ToString() + " ms pr image with " + publicTasks.ConnectedWorkers.ToString() + " workers connected");
                }
            }

            _log.LogEntry("Completed! Took in total " + DateTime.Now.Subtract(totalTimer).ToString());
            _log.LogEntry("Used " + publicTasks.ConnectedWorkers.ToString() + " connected workers. Delivered " + publicTasks.AverageTaskToWorkers.ToString() + " task average to the workers and an average time of " + averageMs.ToString() + " ms");

            return jobTask.Result;
        }


        /// <summary>
        /// Replaces the current _jobController, so later StoreData calls go to this new controller.
        /// </summary>
        public void StartContinuouslyJob(FunctionID FunctionID)
        {
            this._jobController = new JobController(_log, FunctionID);
        }

        public void StartStoringData()
        {
            this._jobController = new JobController(_log, FunctionID.StoreData);
        }

        public void CleanStoredData()
        {
            if (_jobController == null)
                throw new NullReferenceException("StartStoringData haven't been called");

            _jobController.DeleteData();
            // Clearing the field makes later StoreData calls throw until StartStoringData runs
            // again.
            this._jobController = null;
        }

        public void StoreData(string Path, string FileExtension = null)
        {
            if (_jobController == null)
                throw new NullReferenceException("StartStoringData haven't been called");

            string[] files = null;

            if (FileExtension != null)
            {
                // Takes the extension without its dot and lists only files directly inside Path,
                // not in subfolders.
                files = Directory.GetFiles(Path, "*." + FileExtension);
            }
            else
            {
                files = Directory.GetFiles(Path);
            }

            foreach (string file in files)
            {
                // Stores the file path itself as UTF-16 bytes, not the file's contents.
                this._jobController.ContinuouslyAddData(Encoding.Unicode.GetBytes(file));
            }
        }


        public void StoreData(List<byte[]> DataList)
        {
            foreach (var d in DataList)
                StoreData(d);
        }

        public void StoreData(byte[] Data)
        {
            this._jobController.ContinuouslyAddData(Data);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected internal void Dispose(bool itIsSafeToAlsoFreeManagedObjects)
        {
            if (_jobController != null)
            {
                _jobController.Dispose();
                // Clearing the field makes any later Dispose call do nothing.
                this._jobController = null;
            }
        }

        ~QueenBee()
        {
            Dispose(false);
        }
    }
}
