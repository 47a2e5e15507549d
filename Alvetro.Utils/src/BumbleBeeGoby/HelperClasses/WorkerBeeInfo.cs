/*
 * Wraps one worker's TCP connection. It keeps the worker's IP, exposes the connection's task
 * limit, last-contact time and liveness, and sends tasks or instructions over it. Each operation
 * first checks whether the connection has died; a dead connection is disposed and dropped, after
 * which Connected reports false and sends do nothing. Tasks that fail to send are reported by ID
 * to the failed-task queue so they can be issued again.
 */
using System;
using System.Net.Sockets;

using Alvetro.Utils.BumbleBeeGoby.Communication;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using Alvetro.Utils.BumbleBeeGoby.Communication.Sockets;
using System.Collections.Concurrent;
using System.Net;
using Alvetro.Utils.BumbleBeeGoby.Log;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvetro.Utils.BumbleBeeGoby.Communication.Consts;

namespace Alvetro.Utils.BumbleBeeGoby.HelperClasses
{
    public class WorkerBeeInfo : IDisposable
    {
        #region Private Vars
        private LogARA _log;
        private TCPConnection _connectedWorker;
        /// <summary>
        /// Copied out at construction so the IP stays available for logging after the connection is
        /// dropped.
        /// </summary>
        private IPAddress _workerIP;
        #endregion

        #region Public Properties
        public DateTime LastConnectionUtc { get => _connectedWorker.LastConnectionUtc; }
        /// <summary>
        /// Reads the field once into a local, so a concurrent call that nulls it between the null
        /// check and the ConnectionDead check cannot cause an exception here.
        /// </summary>
        public bool Connected { get { var worker = _connectedWorker; if (worker == null || worker.ConnectionDead) { return false; } return true; } }
        public int TaskLimit { get => _connectedWorker.TaskLimit; }
        public System.Net.IPAddress WorkerIP { get => _workerIP;}
        #endregion

        #region Constructor
        public WorkerBeeInfo(LogARA Log, TcpClient Socket, BlockingCollection<IPAddress> FreeWorkerQueue)
        {
            _log = Log;

            _connectedWorker = new TCPConnection(Log,Socket, FreeWorkerQueue);
            _workerIP = _connectedWorker.WorkerIP;
            // Stamps the contact time at construction, so LastConnectionUtc starts at the moment
            // of connection.
            _connectedWorker.UpdateLastConnection();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts a background receive into the result queue only when the connection is alive and
        /// not already listening, so repeated calls do not start a second reader.
        /// </summary>
        public void ListenForResults(BlockingCollection<TaskResult> ResultQueue)
        {
            if (_connectedWorker != null)
            {
                if (_connectedWorker.ConnectionDead)
                {
                    _connectedWorker.Dispose();
                    _connectedWorker = null;
                }
                else if (!_connectedWorker.ListeningForData)
                {
                    Task.Factory.StartNew(() => _connectedWorker.ReceiveResult(ResultQueue));
                }
            }
        }
        
        /// <summary>
        /// Tasks are sent one at a time in list order. A failed send does not stop the rest; it
        /// only adds that task's ID to the failed queue. The contact time is updated after the loop
        /// even if some sends failed, and the elapsed time is logged in milliseconds.
        /// </summary>
        public void Send(List<WorkTask> TaskList, BlockingCollection<int> FailedTaskQueue)
        {
            if (_connectedWorker != null)
            {
                if (_connectedWorker.ConnectionDead)
                {
                    _connectedWorker.Dispose();
                    _connectedWorker = null;
                }
                else
                {
                    _log.LogEntry("WorkerBee " + WorkerIP.ToString() + " starting send of " + TaskList.Count.ToString() + " tasks");
                    var time = Environment.TickCount;
                    foreach (var task in TaskList)
                    {
                        if (!_connectedWorker.SendTask(task.ID, task.Data))
                        {
                            FailedTaskQueue.Add(task.ID);
                        }
                    }
                    _connectedWorker.UpdateLastConnection();
                    _log.LogEntry(WorkerIP.ToString() + " done sending, took " + (Environment.TickCount - time).ToString() + "ms");
                }
            }
        }
        
        /// <summary>
        /// Returns true only when the connection is alive and the message was sent. It returns
        /// false when there is no connection, when the connection had died (it is then disposed),
        /// or when sending failed.
        /// </summary>
        public Boolean Send(Instructions Message)
        {
            if (_connectedWorker != null)
            {
                if (_connectedWorker.ConnectionDead)
                {
                    _connectedWorker.Dispose();
                    _connectedWorker = null;
                }
                else if (_connectedWorker.SendMessage(Message))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logging happens only on an explicit Dispose. The connection is disposed in both cases
        /// and nulled, so a repeated call does nothing.
        /// </summary>
        protected internal void Dispose(bool itIsSafeToAlsoFreeManagedObjects)
        {
            if (itIsSafeToAlsoFreeManagedObjects)
            {
                _log.LogEntry("disposing of connection " + WorkerIP.ToString());
            }

            if (_connectedWorker != null)
            {
                _connectedWorker.Dispose();
                _connectedWorker = null;
            }
        }

        ~WorkerBeeInfo()
        {
            Dispose(false);
        }
        #endregion
    }
}
