/*
 * Accepts TCP connections on a port and registers each remote IP address as a worker in a shared
 * dictionary. It starts result listening for each new worker and queues its address as free.
 * ListenForWorkerConnections blocks in a polling loop until StopListening clears the flag from
 * another thread. A connection from an IP that already has a connected entry is refused by closing
 * the new socket. Any exception ends the loop and is logged.
 */
namespace Alvetro.Utils.BumbleBeeGoby.Communication.Sockets
{
    using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
    using Alvetro.Utils.BumbleBeeGoby.Log;
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class TCPListener
    {
        private LogARA _log;
        /// <summary>
        /// Set on entering the loop and cleared only by StopListening; the loop reads it once per
        /// pass.
        /// </summary>
        private bool _listening;
        private TcpListener _connectionListener;

        public bool Listening => _listening;

        public TCPListener(LogARA Log)
        {
            _log = Log;
        }

        public void ListenForWorkerConnections(ConcurrentDictionary<IPAddress, WorkerBeeInfo> WorkersConnected, BlockingCollection<IPAddress> FreeWorkerQueue, BlockingCollection<TaskResult> ResultQueue, int Port = 31415)
        {
            _listening = true;
            try
            {
                var endPoint = new IPEndPoint(IPAddress.Any, Port);
                _connectionListener = new TcpListener(endPoint);

                _connectionListener.Start(10);
                while (_listening)
                {
                    // Polling Pending with a 20 ms sleep keeps the thread out of a blocking
                    // accept, so a cleared flag is seen within about one pass.
                    if (_connectionListener.Pending())
                    {
                        var client = _connectionListener.AcceptTcpClient();
                        var ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address;

                        // Drops a stale entry for this IP so a reconnecting worker can replace it.
                        if (WorkersConnected.ContainsKey(ip) && !WorkersConnected[ip].Connected)
                        {
                            WorkerBeeInfo w = null;
                            WorkersConnected.TryRemove(ip, out w);
                        }

                        if (!WorkersConnected.ContainsKey(ip) || !WorkersConnected[ip].Connected)
                        {
                            var newWorker = new WorkerBeeInfo(_log, client, FreeWorkerQueue);
                            // TryAdd fails if another entry for this IP appeared meanwhile, so the
                            // unused worker is disposed.
                            if (WorkersConnected.TryAdd(ip, newWorker))
                            {
                                newWorker.ListenForResults(ResultQueue);
                                _log.LogEntry("Added worker " + ip.ToString() + " to the WorkerDictionary");
                                // The worker is queued as free only after its result listening has
                                // started.
                                FreeWorkerQueue.Add(ip);
                            }
                            else
                            {
                                newWorker.Dispose();
                            }
                        }
                        else
                        {
                            client.Close();
                        }

                    }
                    Thread.Sleep(20);
                }

                _connectionListener.Stop();
            }
            catch (Exception ex)
            {
                _log.LogEntry("Exception: " + ex.Message + " in " + ex.StackTrace);
            }
        }

        public void StopListening()
        {
            _listening = false;
        }
    }
}
