using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    /// <summary>
    /// Serialises all writes onto one pool thread, so callers of NewMessage never block on the
    /// socket and packets go out in enqueue order.
    /// </summary>
    internal class MSSTransportOutgoingHandler : IMSSTransportHandler, IDisposable
    {
        /// <summary>
        /// Queue for outgoing MSS messages
        /// </summary>
        private readonly ConcurrentQueue<byte[]> outgoingMessageQueue = new ConcurrentQueue<byte[]>();

        /// <summary>
        /// Flag to indicate if the thread handling MSS message I/O has been initialized
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Flag to indicate if the thread handling MSS message I/O has been disposed
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Interface to MSS connection
        /// </summary>
        private readonly IMSSConnection connection;

        /// <summary>
        /// Stream used to send and receive MSS messages
        /// </summary>
        private NetworkStream stream;

        /// <summary>
        /// Signals connection to MSS server/client
        /// </summary>
        private readonly AutoResetEvent connectedSignal = new AutoResetEvent(false);

        /// <summary>
        /// Signals outgoing MSS message to process
        /// </summary>
        private readonly AutoResetEvent messageSignal = new AutoResetEvent(false);

        /// <summary>
        /// Constructor for MSS Transport Handler
        /// </summary>
        public MSSTransportOutgoingHandler(IMSSConnection connection)
        {
            //Setup
            this.connection = connection;
        }

        /// <summary>
        /// Safe to call from any thread and before connection. Messages queue up until the stream
        /// is connected and are sent in order.
        /// </summary>
        public void NewMessage(byte[] message)
        {
            //Queue new message
            outgoingMessageQueue.Enqueue(message);

            //Signal new message to send
            messageSignal.Set();
        }

        /// <summary>
        /// Process outgoing MSS messages from server/client
        /// </summary>
        /// <param name="state"></param>
        private void ProcessOutgoingQueue(object state)
        {
            //Check if MSS transport is disposed - if not then continue
            while (true)
            {
                //Catch any exception during outgoing message processing
                try
                {
                    //Check if connected - if not then wait for signal (save CPU cycles by using a condition instead of a busy loop)
                    if (!connection.IsConnected())
                        connectedSignal.WaitOne();

                    //Check if messages are available - if not wait for signal (save CPU cycles by using a condition instead of a busy loop)
                    if (!outgoingMessageQueue.Any())
                        messageSignal.WaitOne();

                    //Check if MSS transport is disposed - if it is - then break from loop and exit thread
                    if (isDisposed)
                        break;

                    //Check if messages are available - if not then exit immediately
                    byte[] message;
                    // If the stream is not writable, the message is still dequeued and silently
                    // discarded.
                    if (outgoingMessageQueue.TryDequeue(out message))
                    {
                        //Check if we can send messages
                        if (stream.CanWrite)
                            stream.Write(message, 0, message.Length);
                        // Continues without waiting, so a backlog is written back to back until
                        // the queue is empty.
                        continue;
                    }

                    //We never received a message - wait for next one
                    messageSignal.WaitOne();

                    //Check if MSS transport is disposed - if it is - then break from loop and exit thread
                    if (isDisposed)
                        break;
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Initializes the MSS Transport Handler
        /// </summary>
        public void Initialize()
        {
            //Check if already initialized - if so then exit immediately
            if (isInitialized)
                return;

            //Initialize by starting threads
            try
            {
                //Start thread to send outgoing messages
                ThreadPool.QueueUserWorkItem(ProcessOutgoingQueue);
            }
            finally
            {
                //Set initialized flag
                isInitialized = true;

                //Reset disposed flag (handle the case where we are reinitializing since also restarting)
                isDisposed = false;
            }
        }

        /// <summary>
        /// Signal the connection to the MSS server/client and provides a stream used to send and receive MSS messages
        /// </summary>
        public void SignalConnected(NetworkStream stream)
        {
            //Setup
            this.stream = stream;

            //Signal connected to MSS server/client
            connectedSignal.Set();
        }

        /// <summary>
        /// Cleans up the MSS Transport Handler
        /// </summary>
        public void Dispose()
        {
            //Set status
            isDisposed = true;
            isInitialized = false;

            //Trigger all threads to wakeup and exit
            connectedSignal.Set();
            // Unlike the incoming handler, Dispose does not sleep here, so the send thread may
            // still be finishing a Write when Dispose returns.
            messageSignal.Set();
        }
    }
}
