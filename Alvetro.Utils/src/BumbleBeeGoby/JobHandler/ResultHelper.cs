/*
 * Drains computed results from a blocking queue until every task in the job is counted done, then
 * sets JobDone. A result with null data sends the task ID back onto the failed-task queue shared
 * with the workers, unless the task's failure count has reached 5; in that case the task is
 * cleared and counted done. A successful result is passed to the FileHelper together with the
 * task's own input bytes decoded as UTF-16 text.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using Alvetro.Utils.BumbleBeeGoby.Log;

namespace Alvetro.Utils.BumbleBeeGoby.JobHandler
{
    public class ResultHelper
    {
        private LogARA _log;
        private int _doneTasks;
        public bool JobDone
        {
            get { return _done; }
        }

        public int DoneTasks
        {
            get { return _doneTasks; }
        }

        private bool _done;
        private List<WorkTask> _job;
        private BlockingCollection<TaskResult> _resultQueue;

        public BlockingCollection<TaskResult> ResultQueue
        {
            get { return _resultQueue; }
        }
        
        private BlockingCollection<int> _failedTaskQueue;
        
        public ResultHelper(LogARA Log, List<WorkTask> Job, BlockingCollection<int> FailedTaskQueue)
        {
            _log = Log;

            _job = Job;
            _resultQueue = new BlockingCollection<TaskResult>();
            _failedTaskQueue = FailedTaskQueue;
        }

        public void Help(FileHelper FileHandler)
        {
            // An empty job skips the loop, so Help returns at once and JobDone is set.
            while (_doneTasks < _job.Count && _job.Count != 0)
            {
                // Take blocks until a producer adds a result, so Help stays here while results are
                // outstanding.
                TaskResult res = _resultQueue.Take();
                int taskID = res.ID;
                if (res.Data == null)
                {
                    if (_job[taskID].Failed < 5)
                    {
                        _failedTaskQueue.Add(res.ID);
                    }
                    else
                    {
                        // The task is given up on, but it is still counted so the loop can end.
                        _job[taskID].Data = null;
                        _job[taskID].Done = true;
                        _doneTasks++;
                    }
                }
                else
                {
                    // A later result for a task already marked done is dropped, so _doneTasks is
                    // never counted twice for one task.
                    if (!_job[taskID].Done)
                    {
                        _log.LogEntry("Task " + taskID + " done, saving " + res.Data.Length + " bytes to file");
                        FileHandler.Write(Encoding.Unicode.GetString(_job[taskID].Data), res.Data);
                        _job[taskID].Done = true;
                        _doneTasks++;
                    }
                }
            }
            _log.LogEntry("ResultHelper says done");
            _done = true;
        }
    }
}
