/*
 * Tracks the worker connections accepted by a TCP listener on port 31415 and hands them out by IP
 * address. The constructor shares one dictionary, the caller's free-worker queue and the result
 * queue with the listener, which runs on a background task and fills them as workers connect.
 * Callers fetch entries with GetWorkerBee, a periodic call to WorkerBeeTimeoutCheck evicts idle
 * ones, and Dispose stops the listener, disposes every entry and disposes the shared free-worker
 * queue.
 */
using Alvetro.Utils.BumbleBeeGoby.Communication.Sockets;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using Alvetro.Utils.BumbleBeeGoby.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Alvetro.Utils.BumbleBeeGoby.Communication
{
    public class ConnectionManager : IDisposable
    {
        private LogARA _log;
        private BlockingCollection<IPAddress> _freeWorkerQueue;
        /// <summary>
        /// Keyed by worker IP and written by the listener task, so it is a concurrent dictionary
        /// rather than a plain one.
        /// </summary>
        private ConcurrentDictionary<IPAddress, WorkerBeeInfo> _connectedWorkerBees;
        private TCPListener _listener;

        public int ConnectedWorkerBees { get { return _connectedWorkerBees.Count; } }

        public ConnectionManager(LogARA Log, BlockingCollection<IPAddress> FreeWorkerQueue,
            BlockingCollection<TaskResult> ResultQueue)
        {
            _log = Log;
            _connectedWorkerBees = new ConcurrentDictionary<IPAddress, WorkerBeeInfo>();
            _freeWorkerQueue = FreeWorkerQueue;

            _listener = new TCPListener(Log);
            // The listener blocks, so it runs on its own task; the constructor returns at once and
            // workers may not be registered yet.
            Task.Factory.StartNew(() => { _listener.ListenForWorkerConnections(_connectedWorkerBees, _freeWorkerQueue,
                ResultQueue, 31415); });
        }

        public WorkerBeeInfo GetWorkerBee(IPAddress WorkerIP)
        {
            WorkerBeeInfo result;

            try
            {
                // The indexer throws when the IP is unknown; the catch below turns that into a
                // null result.
                result = _connectedWorkerBees[WorkerIP];

                if (result.Connected)
                {
                    _log.LogEntry("Someone requested WorkerBee " + result.WorkerIP.ToString());
                    return result;
                }
                else
                {
                    _log.LogEntry("Someone requested WorkerBee " + result.WorkerIP.ToString() + ", but WorkerBee wasn't connected");
                    // Stale entries are removed on lookup, so a second request for the same
                    // disconnected IP also returns null.
                    _connectedWorkerBees.TryRemove(result.WorkerIP, out result);
                    return null;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// The signature matches System.Threading.TimerCallback; state must be the
        /// ConnectionManager to check.
        /// </summary>
        public static void WorkerBeeTimeoutCheck(object state)
        {
            ConnectionManager connectionManager;

            lock (state) { connectionManager = state as ConnectionManager; }

            // Enumerating a ConcurrentDictionary tolerates removals made during the loop,
            // including those made by the loop itself.
            foreach (KeyValuePair<IPAddress, WorkerBeeInfo> keyValuePair in connectionManager._connectedWorkerBees)
            {
                WorkerBeeInfo workerBeeInfo = keyValuePair.Value;

                // An entry idle for more than ten minutes expires; for example one last seen at
                // 12:00 UTC is removed on any check after 12:10.
                if (workerBeeInfo.LastConnectionUtc.AddMinutes(10) < DateTime.UtcNow)
                {
                    // Only the caller whose TryRemove succeeds disposes the entry, so a concurrent
                    // removal cannot dispose it twice.
                    if (connectionManager._connectedWorkerBees.TryRemove(workerBeeInfo.WorkerIP, out workerBeeInfo))
                        workerBeeInfo.Dispose();
                }
            }
        }


        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected internal void Dispose(Boolean itIsSafeToAlsoFreeManagedObjects)
        {
            // The listener is stopped first so that no new workers are added while the dictionary
            // is emptied.
            _listener.StopListening();

            foreach (KeyValuePair<IPAddress, WorkerBeeInfo> workerBeeInfo in _connectedWorkerBees)
            {
               workerBeeInfo.Value.Dispose();
            }
            _connectedWorkerBees.Clear();
            // The free-worker queue is passed in by the caller but is disposed here, so it must
            // not be used after this manager is disposed.
            _freeWorkerQueue.Dispose();
        }

        ~ConnectionManager()
        {
            Dispose(false);
        }
        #endregion
    }
}
