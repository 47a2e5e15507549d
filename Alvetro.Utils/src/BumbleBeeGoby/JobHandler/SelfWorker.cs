/*
 * Runs the chosen computation on local thread-pool tasks and feeds their results to the shared
 * result queue. The constructor picks the IComputation by reflection, matching FunctionID's name
 * against types in the Computation namespace. AddSelfWorkingTask starts a task only while free
 * slots remain; otherwise it sends the ID to the failed-task queue so it can be dispatched
 * elsewhere. StartSelfWorker must run on its own thread: it waits for any running task, moves its
 * result to the result queue, and repeats until RunSelfWorking is false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Utils.BumbleBeeGoby.Computation;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using Alvetro.Utils.BumbleBeeGoby.Log;

namespace Alvetro.Utils.BumbleBeeGoby.JobHandler
{
    public class SelfWorker
    {
        private LogARA _log;

        public bool RunSelfWorking
        {
            get { return _selfWorking; }
            set { _selfWorking = value; }
        }

        public int MaxSelfWorkerThreads
        {
            get { return _cores; }
        }

        public int SelfWorkingTaskThreads
        {
            get { return _selfComputingTasks.Count; }
        }
        
        private IComputation _computation;
        private bool _selfWorking = true;
        private int _cores = 1;
        private List<Task<TaskResult>> _selfComputingTasks = new List<Task<TaskResult>>();

        private BlockingCollection<TaskResult> _resultQueue;
        private BlockingCollection<int> _failedTaskQueue;
        
        public SelfWorker(LogARA Log, FunctionID FunctionID, BlockingCollection<TaskResult> ResultQueue, BlockingCollection<int> FailedTaskQueue)
        {
            _log = Log;
            // One core is left free: 8 processors give 7 slots, and a single processor still gets
            // 1.
            if (Environment.ProcessorCount > 1)
            {
                _cores = Environment.ProcessorCount - 1;
            }

            _resultQueue = ResultQueue;
            _failedTaskQueue = FailedTaskQueue;

            Assembly asm = Assembly.GetAssembly(typeof(IComputation));
            Type[] asmTypes = asm.GetExportedTypes();
            string computationClassPrefix = "Alvetro.Utils.BumbleBeeGoby.Computation.";
            for (int i = 0; i < asmTypes.Length; i++)
            {
                string className = asmTypes[i].ToString();
                int lastPeriodLoc = className.LastIndexOf('.') + 1; //need to be after the last periodchar
                // For a type named Alvetro.Utils.BumbleBeeGoby.Computation.EdgeDetect, the text up
                // to and including the last period equals the prefix; types in deeper namespaces
                // do not match.
                if (className.Substring(0,lastPeriodLoc).Equals(computationClassPrefix))
                {
                    try
                    {
                        if (className.Substring(lastPeriodLoc, className.Length - lastPeriodLoc).Equals(FunctionID.ToString()))
                        {
                            // If no type matches, _computation stays null, and each task started
                            // later throws inside its try block and yields a null result.
                            _computation = asm.CreateInstance( className ) as IComputation;
                        }
                    }
                    catch
                    {
                        _selfWorking = false;
                    }
                    
                    
                }
            }
        }
        /// <summary>
        /// Runs the self working loop, it waits for running compute tasks and puts their results into the result queue
        /// </summary>
        public void StartSelfWorker()
        {
            while (_selfWorking)
            {
                if (_selfComputingTasks.Count > 0)
                {
                    int compId;
                    // The list is copied because AddSelfWorkingTask can append while WaitAny runs.
                    // compId still indexes the live list correctly, since additions go only to the
                    // end and only this loop removes entries.
                    Task[] taskArray = _selfComputingTasks.ToArray();

                    compId = Task.WaitAny(taskArray);

                    lock (_selfComputingTasks)
                    {
                        // Result does not throw here, because the task delegate catches every
                        // exception and returns a TaskResult.
                        _resultQueue.Add(_selfComputingTasks[compId].Result);
                        _selfComputingTasks.RemoveAt(compId);
                    }
                }
                else
                {
                    // When idle, the loop polls every half second, so a newly added task may wait
                    // up to 500 ms to be noticed.
                    Thread.Sleep(500);
                }
                
            }
        }

        public bool AddSelfWorkingTask(int TaskID, byte[] Data)
        {
            // With 3 slots and 3 tasks running, the ID goes to the failed queue and false is
            // returned.
            if (_selfComputingTasks.Count < _cores)
            {
                var thisTask = Task<TaskResult>.Factory.StartNew(() =>
                {
                    try
                    {
                        return _computation.GetCompute(TaskID, Data);
                    }
                    catch
                    {
                        // A null result marks the task failed, so ResultHelper retries it or,
                        // after 5 failures, counts it done.
                        return new TaskResult(TaskID, null);
                    }
                });
                lock (_selfComputingTasks)
                {
                    _selfComputingTasks.Add(thisTask);
                }

                return true;
            }
            _failedTaskQueue.Add(TaskID); //I work, but got too much to do :(
            return false; //I got too much to do, busy busy busy
        }
    }
}
