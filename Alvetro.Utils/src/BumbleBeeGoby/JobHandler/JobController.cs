/*
 * Runs a job by spreading its tasks over remote workers and local threads. The constructor wires
 * the parts together through shared state. TaskHelper and ResultHelper share one task list, while
 * the TaskHelper's failed-task queue and the ResultHelper's result queue are passed on to the
 * CommunicationHandler and the SelfWorker. ComputeJob turns every file in a folder into a task
 * whose data is the file path, then starts result handling, local work and a one-second timeout
 * check. It loops until ResultHelper reports the job done. ComputeContinuously instead serves
 * tasks added through ContinuouslyAddData until LastTask is set.
 */
using Alvetro.Utils.BumbleBeeGoby.Communication;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using Alvetro.Utils.BumbleBeeGoby.JobHandler;
using Alvetro.Utils.BumbleBeeGoby.Log;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Alvetro.Utils.BumbleBeeGoby.JobHandler
{
    public class JobController : IDisposable
    {
        LogARA _log;

        /// <summary>
        /// Task list shared by reference with the helpers. Each task's ID must equal its index,
        /// because the helpers look tasks up by ID.
        /// </summary>
        List<WorkTask> _job;
        FunctionID _functionID;
        TaskHelper _taskHelper;
        Timer _taskCheckTimer;
        FileHelper _fileHelper;
        CommunicationHandler _communicationHandler;
        SelfWorker _selfWorker;
        ResultHelper _resultHelper;

        bool _lastTask = false;

        public int TasksInJob { get => _job.Count; }
        public int DoneTasks { get => _resultHelper.DoneTasks; }
        public int ConnectedWorkers { get => _communicationHandler.ConnectedWorkerBees; }
        public double AverageTaskToWorkers { get => _taskHelper.AverageTaskProvided; }
        /// <summary>
        /// Setting it to true ends the ComputeContinuously loop.
        /// </summary>
        public bool LastTask { set => _lastTask = value; }

        public JobController(LogARA Log, FunctionID FunctionID)
        {
            this._log = Log;
            this._functionID = FunctionID;
            
            _job = new List<WorkTask>();
            _taskHelper = new TaskHelper(_job);
            _resultHelper = new ResultHelper(Log, _job, _taskHelper.FailedTaskQueue);
            _communicationHandler = new CommunicationHandler(Log, _taskHelper, _resultHelper.ResultQueue);
            _selfWorker = new SelfWorker(Log, FunctionID, _resultHelper.ResultQueue, _taskHelper.FailedTaskQueue);
        }

        /// <summary>
        /// Each pass requests workers while tasks are unissued, gives batches to free workers,
        /// fills idle local threads and sleeps 20 ms. Once the job is done it returns true.
        /// </summary>
        public bool ComputeJob(string Path, string ResultExtension, string TaskExtension=null)
        {
            prepareJob(Path, TaskExtension);
            startHelperClasses(Path, ResultExtension);
            
            while (!_resultHelper.JobDone)
            {
                if (!_taskHelper.AllTasksWorking)
                {
                    _communicationHandler.RequestWorkers(_functionID);
                }

                _communicationHandler.SendTasks(_fileHelper);
                selfCompute();

                Thread.Sleep(20);
            }

            return true;
        }

        /// <summary>
        /// Unlike ComputeJob, it runs no local work and does not sleep between passes. It reads
        /// files through the FileHelper created in startHelperClasses.
        /// </summary>
        public bool ComputeContinuously()
        {
            while(!_lastTask)
            {
                if (!_taskHelper.AllTasksWorking)
                {
                    _communicationHandler.RequestWorkers(_functionID);
                }

                _communicationHandler.SendTasks(_fileHelper);
            }

            return true;
        }

        public void ContinuouslyAddData(byte[] Data)
        {
            lock(_job)
            {
                // The ID is the count before adding, which keeps ID equal to index. The lock stops
                // two concurrent adds from taking the same ID.
                _job.Add(new WorkTask(_job.Count, Data));
            }
        }

        /// <summary>Drops the data added so far; the next added data starts again at task ID 0.</summary>
        public void DeleteData()
        {
            lock(_job)
            {
                _job.Clear();
            }
        }

        private void prepareJob(string Path, string TaskExtension=null)
        {
            string[] files = null;
            if (TaskExtension != null)
            {
                // Only files with the given extension are taken; for example, "txt" gives the
                // pattern *.txt. Without an extension, every file in the folder becomes a task.
                files = System.IO.Directory.GetFiles(@Path, "*." + TaskExtension);
            }
            else
            {
                files = System.IO.Directory.GetFiles(@Path);
            }

            for (int i = 0; i < files.Length; i++)
            {
                // The path is stored as UTF-16 bytes, not the file contents. Contents are read
                // only when the task is handed out.
                _job.Add(new WorkTask(i, Encoding.Unicode.GetBytes(files[i])));
            }
        }
        
        private void startHelperClasses(string Path, string ResultExtension)
        {
            _fileHelper = new FileHelper(_log, Path, ResultExtension);

            Task.Factory.StartNew(() => { _resultHelper.Help(_fileHelper); });
            Task.Factory.StartNew(() => { _selfWorker.StartSelfWorker(); });
            // Checks for timed-out task batches every second, starting one second from now.
            _taskCheckTimer = new Timer(TaskHelper.TaskTimeoutCheck, _taskHelper, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private void selfCompute()
        {
            // Asks for exactly as many tasks as there are idle local threads, and with no worker
            // count passed the batch size is that number. For example, 4 threads with 1 busy asks
            // for 3.
            if (_selfWorker.SelfWorkingTaskThreads < _selfWorker.MaxSelfWorkerThreads)
            {
                var tasksToWorkOn = _taskHelper.GetNextWorkTasks(_selfWorker.MaxSelfWorkerThreads - _selfWorker.SelfWorkingTaskThreads);

                foreach (var task in tasksToWorkOn)
                {
                    _selfWorker.AddSelfWorkingTask(task.ID, _fileHelper.Read(Encoding.Unicode.GetString(task.Data)));
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer is disposed before the TaskHelper it checks. The result and file helpers are
        /// only dropped, not disposed.
        /// </summary>
        protected internal void Dispose(bool itIsSafeToAlsoFreeManagedObjects)
        {
            if (itIsSafeToAlsoFreeManagedObjects)
            {
                if (_resultHelper != null)
                {
                    _resultHelper = null;
                }

                if (_fileHelper != null)
                {
                    _fileHelper = null;
                }
            }

            if (_taskCheckTimer != null)
            {
                _taskCheckTimer.Dispose();
                _taskCheckTimer = null;
            }

            if (_communicationHandler != null)
            {
                _communicationHandler.Dispose();
                _communicationHandler = null;
            }

            if (_taskHelper != null)
            {
                _taskHelper.Dispose();
                _taskHelper = null;
            }
        }

        ~JobController()
        {
            Dispose(false);
        }
    }
}
