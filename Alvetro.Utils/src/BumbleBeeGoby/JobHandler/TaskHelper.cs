/*
 * Decides which tasks of the shared job list go out next and brings back the ones that never
 * finished. GetNextWorkTasks serves tasks from the failed queue before new ones, walking new tasks
 * in list order through _nextTask. It files every issued ID under a deadline 120 seconds after the
 * current whole second. TaskTimeoutCheck, run by a timer, takes each batch whose deadline has
 * passed and puts its unfinished tasks back on the failed queue. A task is retried until it is
 * done or has come back from that queue too often. A running average of batch sizes is exposed as
 * AverageTaskProvided.
 */
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Alvetro.Utils.BumbleBeeGoby.JobHandler
{
    public class TaskHelper : IDisposable
    {
        #region Private Variables & Properties
        /// <summary>
        /// Index of the first task never issued; every task below it has been handed out at least
        /// once.
        /// </summary>
        private int _nextTask;
        private int _taskLeft;
        /// <summary>
        /// Set once a call finds nothing left to issue, and cleared again when a due batch is
        /// processed.
        /// </summary>
        private bool _allTasksWorking;
        private double _averageTaskProvided;
        private int _timesProvidedTasks;
        private List<WorkTask> _job;
        private int _maxPrep;
        private BlockingCollection<int> _failedTaskQueue;
        /// <summary>
        /// Maps a deadline, at whole-second precision, to the IDs issued in the second 120 seconds
        /// before it.
        /// </summary>
        private Dictionary<DateTime,List<int>> _workingTasksDict;
        #endregion

        #region Public Properties
        public bool AllTasksWorking => _allTasksWorking;
        public double AverageTaskProvided => _averageTaskProvided;
        public BlockingCollection<int> FailedTaskQueue => _failedTaskQueue;
        #endregion

        #region Preparation
        ManualResetEvent _prepTasks = new ManualResetEvent(true);
        List<WorkTask> _preparedList = new List<WorkTask>();
        #endregion

        public TaskHelper(List<WorkTask> Job)
        {
            _nextTask = 0;
            _job = Job;
            // Half the list length as it is at construction.
            _maxPrep = _job.Count / 2;
            _failedTaskQueue = new BlockingCollection<int>();
            _workingTasksDict = new Dictionary<DateTime, List<int>>();
        }
        
        public List<WorkTask> GetNextWorkTasks(int Size, int ConnectedWorkersBees = 0)
        {
            var timeout = DateTime.Now;
            // The time is truncated to whole seconds, so batches given out within the same second
            // share one key and one list. TaskTimeoutCheck handles every key up to the current second.
            timeout = new DateTime(timeout.Year, timeout.Month, timeout.Day, timeout.Hour, timeout.Minute, timeout.Second, timeout.Kind);
            // Deadline key. For example, a call at 10:00:05.7 files its IDs under 10:02:05.
            var timeOutStamp= timeout.AddSeconds(120);

            List<int> workingTasks;
            lock (_workingTasksDict)
            {
                // An existing list for this deadline is extended, so batches from the same second
                // are checked together.
                if (!_workingTasksDict.TryGetValue(timeOutStamp, out workingTasks))
                {
                    workingTasks = new List<int>();
                }
            }

            var sendArray = new List<WorkTask>();
            // Counts new tasks not yet issued plus failed ones waiting. For example, 100 tasks,
            // _nextTask 60 and 3 failed gives 43.
            var remaining = _job.Count - _nextTask + _failedTaskQueue.Count;

            double maxTask;
            if (ConnectedWorkersBees != 0)
            {
                // Integer share per worker, with the caller counted as one more, scaled by a tenth
                // of Size. With 100 remaining, 4 workers and Size 10: 100/5 = 20, times 1.0 = 20.
                // Size 5 gives 10. With 3 remaining and 4 workers: 3/5 = 0, raised to 1.
                maxTask = (remaining / (ConnectedWorkersBees + 1)) * ((double)Size / 10);
                if (maxTask < 1) { maxTask = 1; }
            }
            else
            {
                // Without a worker count, the caller gets up to Size tasks.
                maxTask = Size;
            }

            for (int i = 0; i < maxTask; i++)
            {
                if (remaining == 0)
                {
                    // Nothing is left to issue until a timeout check puts tasks back.
                    _allTasksWorking = true;
                    break;
                }
                else if (_failedTaskQueue.Count > 0)
                {
                    var taskId = 0;
                    // If another consumer took the ID first, this pass issues nothing.
                    if (_failedTaskQueue.TryTake(out taskId))
                    {
                        lock (_job)
                        {
                            var tmpTask = _job[taskId];

                            // A task from the failed queue is resent while it has failed fewer
                            // than five times; the sixth time it comes back, it is marked done
                            // without a result. The counter rises either way, and the ID is still
                            // filed under the deadline, where the timeout check skips done tasks.
                            if(tmpTask.Failed < 5)
                            {
                                sendArray.Add(tmpTask);
                            }
                            else
                            {
                                tmpTask.Done = true;
                            }
                            tmpTask.Failed++;
                        }

                        workingTasks.Add(taskId);
                        remaining -= 1;
                    }
                }
                else
                {
                    lock (_job)
                    {
                        sendArray.Add(_job[_nextTask]);
                    }

                    workingTasks.Add(_nextTask);
                    _nextTask++;
                    remaining -= 1;
                }
            }

            lock (_workingTasksDict)
            {
                // Written back because the list may be new for this deadline.
                _workingTasksDict[timeOutStamp] = workingTasks;
            }

            if(_timesProvidedTasks == 0)
            {
                _timesProvidedTasks++;
                _averageTaskProvided = sendArray.Count;
            }
            else
            {
                // Running mean over all calls, empty batches included. For example, an average of
                // 4 after 2 calls and a batch of 7 gives (4*2+7)/3 = 5.
                _averageTaskProvided = ((_averageTaskProvided * _timesProvidedTasks) + sendArray.Count) / ++_timesProvidedTasks;
            }

            return sendArray;
        }

        /// <summary>
        /// Loops without end, reading file contents ahead into _preparedList, taking from the
        /// failed queue first and then from new tasks. Each pass waits up to 500 ms whenever
        /// _prepTasks is reset.
        /// </summary>
        public void PrepWorkTasks(FileHelper FileHelper)
        {
            while (true)
            {
                _taskLeft = _job.Count - _nextTask;
                _prepTasks.WaitOne(500);

                if (_preparedList.Count < _maxPrep && 
                    (_taskLeft > 0 || _failedTaskQueue.Count > 0))
                {
                    if(_failedTaskQueue.Count > 0)
                    {
                        var taskId = 0;
                        if (_failedTaskQueue.TryTake(out taskId))
                        {
                            lock(_job)
                            {
                                var task = _job[taskId];
                                if(task.Failed < 5)
                                {
                                    var data = FileHelper.Read(Encoding.Unicode.GetString(task.Data));
                                    _preparedList.Add(new WorkTask(taskId, data));
                                }
                                else
                                {
                                    task.Done = true;
                                }
                                task.Failed++;
                            }
                        }
                    }
                    else
                    {
                        WorkTask task = null;
                        lock (_job)
                        {
                            task = _job[_nextTask];
                        }
                        if (task != null)
                        {
                            var data = FileHelper.Read(Encoding.Unicode.GetString(task.Data));
                            lock (_preparedList)
                            {
                                _preparedList.Add(new WorkTask(task.ID, data));
                            }
                            _nextTask++;
                            _taskLeft--;
                        }
                    }

                    WorkTask preperationComplete = null;
                    lock (_preparedList)
                    {
                        _preparedList.Add(preperationComplete);
                    }

                    if (_preparedList.Count == _maxPrep || _taskLeft == 0 || _failedTaskQueue.Count == 0)
                    {
                        _prepTasks.Reset();
                    }
                }
            }
        }
        #region Static

        /// <summary>
        /// Timer callback, and state must be a TaskHelper. Every batch whose deadline is at or
        /// before the current whole second is checked.
        /// </summary>
        public static void TaskTimeoutCheck(object state)
        {
            TaskHelper taskHelper;
            lock(state)
            {
                taskHelper = state as TaskHelper;
            }

            var timeNow = DateTime.Now;
            // Truncated the same way as the keys, so a deadline counts as due from the start of
            // its second.
            timeNow = new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, timeNow.Hour, timeNow.Minute, timeNow.Second, timeNow.Kind);

            lock (taskHelper._workingTasksDict)
            {
                // Due keys are collected first because a Dictionary cannot be changed while it is
                // being enumerated.
                var dueBatches = new List<KeyValuePair<DateTime, List<int>>>();
                foreach (var batch in taskHelper._workingTasksDict)
                {
                    if (batch.Key <= timeNow)
                    {
                        dueBatches.Add(batch);
                    }
                }

                foreach (var batch in dueBatches)
                {
                    foreach (var taskId in batch.Value)
                    {
                        WorkTask task;
                        lock (taskHelper._job)
                        {
                            task = taskHelper._job[taskId];
                        }
                        // Only unfinished tasks are queued again; a task whose result came in, or
                        // that hit the retry limit, is left alone.
                        if (!task.Done)
                        {
                            Console.WriteLine("Failed task, trying to resend {0}", task.ID);
                            taskHelper._failedTaskQueue.Add(taskId);
                        }
                    }
                    taskHelper._workingTasksDict.Remove(batch.Key);
                    // Cleared for every due batch, even one with nothing requeued, so the
                    // controller and SendTasks start asking for work again.
                    taskHelper._allTasksWorking = false;
                }
            }
        }
        #endregion
        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the failed queue shared with the other components. FailedTaskQueue returns null
        /// afterwards, and a repeated call skips it.
        /// </summary>
        protected internal void Dispose(bool itIsSafeToAlsoFreeManagedObjects)
        {
            if (_failedTaskQueue != null)
            {
                _failedTaskQueue.Dispose();
                _failedTaskQueue = null;
            }
        }

        ~TaskHelper()
        {
            Dispose(false);
        }
        #endregion
    }
}
