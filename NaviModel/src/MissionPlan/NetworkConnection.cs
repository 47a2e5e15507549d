/*
 * Runs at most one background thread per connection. The thread opens a port from the stored URI,
 * writes queued lines one per loop pass, and passes received text to the message interpreter on
 * the main thread through MF_BeginInvoke. SendMessage only enqueues, so nothing is sent until
 * Connect or the uri setter starts the worker. Setting uri stops the worker, discards pending
 * messages and starts a new worker. Failed opens, writes and reads are reported through onError,
 * and the port is reopened on a later pass.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.IO;
using Alvetro.Utils.AlvetroIO;

namespace NaviModel.MissionPlan
{
    public class NetworkConnection
    {
        protected EUri _uri = new EUri("tcp://127.0.0.1:7001");
        public EUri uri
        {
            get
            {
                return new EUri(_uri);
            }
            set
            {
                _uri = new EUri(value);
                StopWorker();
                WriteBuffer = new ConcurrentQueue<string>();
                StartWorker();
            }
        }
        public bool IsConnected
        {
            get
            {
                return (ePort == null ? false : ePort.isOpen());
            }
        }

        private object ThreadLock = new object();
        private ConcurrentQueue<string> WriteBuffer = new ConcurrentQueue<string>();
        public RalnotraNetworkConnection.RalnotraMessageInterpreter ralnotraMessageInterpreter = new RalnotraNetworkConnection.RalnotraMessageInterpreter();
        /// <summary>
        /// The worker receives this field by reference, so StopWorker clearing it ends the loop
        /// after the current pass.
        /// </summary>
        bool keepRunning = false;
        private Thread t = null;
        private AlvetroIO.IOStream ePort = null;

        private int specificInstance;
        private static int instance = 1;
        
        public NetworkConnection()
        {

        }
        protected void WorkerMain(ref bool keepRunning)
        {
            while (keepRunning)
            {
                if (ePort == null)
                {
                    try
                    {
                        // With an empty host no port is opened. The loop polls every 200 ms until
                        // a host is set.
                        if (_uri.Host == "")
                        {
                            Thread.Sleep(200);
                            continue;
                        }                  
                        ePort = AlvetroIO.CreatePort(_uri, System.IO.FileAccess.ReadWrite, System.IO.FileMode.OpenOrCreate);
                    }
                    catch (Exception e)
                    {
                        // A failed open is reported and retried after 200 ms.
                        ePort = null;
                        onError(e);
                        Thread.Sleep(200);
                        continue;
                    }
                }
                //Write
                if (WriteBuffer.Count > 0)
                {
                    try
                    {
                        string msg;
                        // The message is peeked and removed only after WriteLine succeeds. A line
                        // that fails to write stays at the head of the queue and is sent again
                        // after the port reopens.
                        if ((ePort != null) && WriteBuffer.TryPeek(out msg))
                        {
                            ePort.WriteLine(msg);
                            string x;
                            WriteBuffer.TryDequeue(out x);
                        }
                    }
                    catch (Exception e)
                    {
                        if (ePort != null)
                        {
                            onError(e);
                            ePort.Close();
                            ePort = null;
                        }
                        continue;
                    }
                    
                }

                //Read
                try
                {
                    if (ePort != null)
                    {
                        if (ePort.BytesToRead() > 0)
                        {

                            var msg = ePort.ReadExisting();
                            if (msg != null)
                            {
                                // The text is handed over asynchronously, so the worker does not
                                // wait for the interpreter.
                                GlobalSingleton.MF_BeginInvoke(() => ralnotraMessageInterpreter.onReceiveMessage(msg));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (ePort != null)
                    {
                        onError(e);
                        ePort.Close();
                        ePort = null;
                    }
                    continue;
                }

                // The loop sleeps 100 ms only when nothing is queued and nothing is waiting to be
                // read, so steady traffic is not delayed.
                if(WriteBuffer.IsEmpty)
                {
                    if ((ePort == null ? 0 : ePort.BytesToRead()) <= 0)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            if (ePort != null)
            {
                closePort();
            }

        }

        private void closePort()
        {
            ePort.Flush();
            ePort.Close();
            ePort = null;
        }

        protected void StartWorker()
        {
            lock (ThreadLock)
            {
                // Calling Connect while a worker exists does nothing, which keeps the thread count
                // per instance at one.
                if (t != null)
                    return;

                keepRunning = true;
                t = new Thread(() => WorkerMain(ref keepRunning));
                instance++;
                specificInstance = instance;
                t.Start();
            }
        }

        protected void StopWorker()
        {
            lock (ThreadLock)
            {
                // The flag is cleared before the join so the loop can end. The join may still wait
                // out a 200 ms or 100 ms sleep.
                keepRunning = false;
                if (t != null)
                {
                    if (!t.Join(TimeSpan.FromSeconds(3000)))
                    {
                        Console.WriteLine("Disconnect was not possible within 600 seconds");
                        t.Abort();
                    }
                    // Clearing the thread lets a later StartWorker create a new one.
                    t = null;
                }
            }
            
        }
        ~NetworkConnection()
        {
            StopWorker();
        }
        public void Connect()
        {
            StartWorker();
        }

        public void Disconnect()
        {
            StopWorker();
        }

        protected string calculateChecksum(string message)
        {
            // Only leading '$' and trailing '*' are stripped, and the remaining characters are
            // XORed together. For "$AB*", 'A' (0x41) XOR 'B' (0x42) gives "03".
            string aux = message.TrimStart(new char[] { '$' }).TrimEnd(new char[] { '*' });
            byte nmeaChecksum = 0x00;
            foreach (char c in aux)
                nmeaChecksum ^= (byte)c;
            return nmeaChecksum.ToString("X2");
        }


        public virtual void SendMessage(string message)
        {
            WriteBuffer.Enqueue(message);
        }

        protected virtual void onReceiveMessage(string msg)
        {

        }

        protected virtual void onError(Exception e)
        {

        }

    }
}
