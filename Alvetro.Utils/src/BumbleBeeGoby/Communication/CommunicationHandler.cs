/*
 * Coordinates the network side of a job. A UDP socket broadcasts that workers are wanted. The
 * free-worker queue is handed to a ConnectionManager, and SendTasks takes ready workers from that
 * queue, asks the TaskHelper for a batch for each one and sends file contents in the background. A
 * timer checks the manager for timed-out workers every two minutes, and the shared result queue
 * passed in goes to the manager for what workers return. Dispose shuts down the timer, the
 * connections and the UDP socket.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Alvetro.Utils.BumbleBeeGoby.Communication.Sockets;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using Alvetro.Utils.BumbleBeeGoby.JobHandler;
using Alvetro.Utils.BumbleBeeGoby.Log;
using Alvetro.Utils.BumbleBeeGoby.Communication.Consts;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;

namespace Alvetro.Utils.BumbleBeeGoby.Communication
{
    public class CommunicationHandler : IDisposable
    {
        public int ConnectedWorkerBees { get { return _connectionManager.ConnectedWorkerBees; } }
        private LogARA _log;
        private Timer _timeOutConnections;
        private BlockingCollection<IPAddress> _freeWorkerBees;
        private UDPSocket _udpSocket;
        private ConnectionManager _connectionManager;
        private TaskHelper _taskHelper;

        /// <summary>
        /// Broadcast throttle. It starts at construction time, so the first RequestWorkers call
        /// after that moment broadcasts.
        /// </summary>
        private DateTime _nextRequestTimeUtc = DateTime.UtcNow;
        private ManualResetEvent _udpListenerStartedEvent = new ManualResetEvent(false);

        public CommunicationHandler(LogARA Log, TaskHelper TaskHelper, BlockingCollection<TaskResult> ResultQueue)
        {
            _log = Log;

            _freeWorkerBees = new BlockingCollection<IPAddress>();
            _udpSocket = new UDPSocket(Log);
            _connectionManager = new ConnectionManager(Log, _freeWorkerBees, ResultQueue);
            // The first check fires two minutes after construction and then every two minutes,
            // with the ConnectionManager as the callback state.
            _timeOutConnections = new Timer(ConnectionManager.WorkerBeeTimeoutCheck, _connectionManager, TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2));
            _taskHelper = TaskHelper;
        }

        /// <summary>
        /// Broadcasts at most once per 500 ms however often it is called. For example, with a
        /// broadcast at 0 ms, calls at 200 and 600 ms send only at 600.
        /// </summary>
        public void RequestWorkers(FunctionID FunctionID)
        {
            if (DateTime.UtcNow > _nextRequestTimeUtc)
            {
                _nextRequestTimeUtc = DateTime.UtcNow.AddMilliseconds(500);
                _udpSocket.BroadcastNeedForWorkers(FunctionID);
            }
        }

        public void SendTasks(FileHelper deleteMe)
        {
            // Runs only while a free worker is queued and tasks remain unissued, so the Take below
            // does not wait. A worker's IP leaves the queue even when its lookup returns null.
            while (_freeWorkerBees.Count > 0 && !_taskHelper.AllTasksWorking)
            {
                var workerBee = _connectionManager.GetWorkerBee(_freeWorkerBees.Take());
                if (workerBee != null)
                {
                    _log.LogEntry("Took WorkerBee " + workerBee.WorkerIP.ToString() + "(" + workerBee.TaskLimit.ToString() + "), current freeWorkerBees length" + _freeWorkerBees.Count);
                    // The batch size is scaled by the worker's own task limit and by how many
                    // workers are connected, as worked out in GetNextWorkTasks.
                    var taskList = _taskHelper.GetNextWorkTasks(workerBee.TaskLimit, _connectionManager.ConnectedWorkerBees);

                    // With nothing to hand out, the worker is sent Cancel rather than left
                    // waiting.
                    if (taskList == null || taskList.Count == 0)
                    {
                        CancelWorker(workerBee);
                        continue;
                    }

                    var sendList = new List<WorkTask>();
                    foreach(var task in taskList)
                    {
                        var data = deleteMe.Read(Encoding.Unicode.GetString(task.Data));
                        sendList.Add(new WorkTask(task.ID, data));
                    }
                    // Sending runs in the background so one slow worker does not hold up this
                    // loop. Tasks that fail to send go to the failed queue to be issued again.
                    Task.Factory.StartNew(() => workerBee.Send(sendList, _taskHelper.FailedTaskQueue));
                }
            }
        }

        /// <summary>
        /// Any exception, including one caused by a null lookup result, is swallowed, so cancelling
        /// an unknown or gone worker does nothing.
        /// </summary>
        public void CancelWorker(IPAddress WorkerIP)
        {
            try
            {
                _connectionManager.GetWorkerBee(WorkerIP).Send(Instructions.Cancel);
            }
            catch
            {
                // Do nothing
            }
        }

        public void CancelWorker(WorkerBeeInfo WorkerBee)
        {
            WorkerBee.Send(Instructions.Cancel);
        }

        /// <summary>
        /// Closes every worker connection by disposing the ConnectionManager, rather than sending
        /// Cancel to each worker.
        /// </summary>
        public void CancelWorker()
        {
            _log.LogEntry("Closing connection to all known Workers");
            _connectionManager.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer goes first so no further timeout check starts on the ConnectionManager while
        /// it is being disposed. Each field is nulled so a repeated call skips it.
        /// </summary>
        protected internal void Dispose(bool itIsSafeToAlsoFreeManagedObjects)
        {
            _log.LogEntry("Trying to close all listeners");

            if (_timeOutConnections != null) { _timeOutConnections.Dispose(); _timeOutConnections = null; }
            if (_connectionManager != null) { _connectionManager.Dispose(); _connectionManager = null; }
            if (_udpListenerStartedEvent != null) { _udpListenerStartedEvent.Dispose(); _udpListenerStartedEvent = null; }
            if (_udpSocket != null) { _udpSocket.Dispose(); _udpSocket = null; }
        }

        ~CommunicationHandler() { Dispose(false); }
    }
}
