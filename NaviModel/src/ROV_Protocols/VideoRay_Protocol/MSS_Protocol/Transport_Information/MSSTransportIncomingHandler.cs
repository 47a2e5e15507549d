using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    /// <summary>
    /// Runs two pool threads after Initialize: one polls the stream and splits the bytes into
    /// message blocks, the other dequeues blocks and invokes the callback. Blocks cross threads
    /// only through the concurrent queue, and messageSignal wakes the consumer.
    /// </summary>
    internal class MSSTransportIncomingHandler : IMSSTransportHandler, IDisposable
    {
        /// <summary>
        /// Queue for incoming MSS messages
        /// </summary>
        private readonly ConcurrentQueue<byte[]> incomingMessageQueue = new ConcurrentQueue<byte[]>();

        /// <summary>
        /// Callback for incoming MSS messages
        /// </summary>
        private readonly Action<MSSMessage> MessageReceivedCallback;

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
        /// Signals incoming MSS message to process
        /// </summary>
        private readonly AutoResetEvent messageSignal = new AutoResetEvent(false);

        /// <summary>
        /// Constructor for MSS Transport Handler
        /// </summary>
        public MSSTransportIncomingHandler(IMSSConnection connection, Action<MSSMessage> MessageReceivedCallback)
        {
            //Setup
            this.connection = connection;
            // The callback runs on the queue-processing thread, so it must marshal to the UI
            // thread itself. An exception it throws is caught there and that message is dropped.
            this.MessageReceivedCallback = MessageReceivedCallback;
        }

        /// <summary>
        /// Temporary buffer holding residual data from an incomplete message block need while reading on the stream
        /// </summary>
        private byte[] tempReceiveBuffer;

        /// <summary>
        /// Receives incoming MSS messages from the MSS server/client
        /// </summary>
        /// <param name="state"></param>
        private void ReceiveIncomingMessages(object state)
        {
            //Check if MSS transport is disposed - if not then continue
            while (true)
            {
                //Catch any exception during incoming message processing
                try
                {
                    //Check if connected - if not then wait for signal (save CPU cycles by using a condition instead of a busy loop)
                    if (!connection.IsConnected())
                        connectedSignal.WaitOne();

                    //Check if MSS transport is disposed - if it is - then break from loop and exit thread
                    if (isDisposed)
                        break;

                    //Check if data is available to read - if it is - then process the data
                    if (stream.CanRead && stream.DataAvailable)
                    {
                        //Get length of available data
                        var available = connection.GetAvailable();
                        // Reads are capped at 2048 bytes per poll. Larger backlogs are drained
                        // over several 25 ms iterations, and blocks split at the cut are rejoined
                        // through tempReceiveBuffer.
                        if (available > 2048)
                            available = 2048;

                        //Build a correctly sized receive buffer
                        var receiveBuffer = new byte[available];
                        // Read may return fewer bytes than GetAvailable reported, so only
                        // bytesRead is trusted below.
                        var bytesRead = stream.Read(receiveBuffer, 0, receiveBuffer.Length);

                        //Process full or residual message block
                        if (bytesRead > 0)
                        {
                            // A short read is trimmed before parsing, so the parser never scans
                            // the zero bytes left at the tail of the buffer.
                            if (bytesRead != receiveBuffer.Length)
                            {
                                //Fewer bytes were read than the buffer holds - copy the data read to a correctly sized buffer and process it
                                var bufferResized = new byte[bytesRead];
                                Buffer.BlockCopy(receiveBuffer, 0, bufferResized, 0, bufferResized.Length);
                                // Every exception in this loop is swallowed and polling continues.
                                // A closed stream therefore makes the loop retry every 25 ms until
                                // IsConnected turns false or the handler is disposed.
                                HandleReceived(bufferResized);
                            }
                            else
                            {
                                //Data received filled the buffer - process full buffer
                                HandleReceived(receiveBuffer);
                            }
                        }
                    }

                    //Sleep current thread before polling the stream again
                    Thread.Sleep(25);
                }
                catch (Exception)
                {
                    Thread.Sleep(25);
                }
            }
        }

        /// <summary>
        /// Merges the residual message block from a previous stream read to the current message block (if it exisits) and handles the concatenated buffer
        /// </summary>
        /// <param name="receiveBuffer"></param>
        private void HandleReceived(byte[] receiveBuffer)
        {
            //If there was no residual data from previous stream read the handle the current message block stand alone
            if (tempReceiveBuffer == null)
            {
                // Residual data always sits in front of the new bytes, because a partial block can
                // only end a previous read.
                HandleMessageBlock(receiveBuffer);
                return;
            }

            //Build combined message block buffer
            var tempReceiveBufferResized = new byte[tempReceiveBuffer.Length + receiveBuffer.Length];
            // Example: 6 residual bytes plus a 10-byte read give a 16-byte buffer, with the
            // residual at 0..5 and the new data at 6..15.
            Buffer.BlockCopy(tempReceiveBuffer, 0, tempReceiveBufferResized, 0, tempReceiveBuffer.Length);
            Buffer.BlockCopy(receiveBuffer, 0, tempReceiveBufferResized, tempReceiveBuffer.Length, receiveBuffer.Length);

            //Handle combined message block buffer
            HandleMessageBlock(tempReceiveBufferResized);
        }

        /// <summary>
        /// Locates, identifies, and enqueues message blocks encoded in the given buffer (and if any incomplete message blocks are found the data is queued in the temporary buffer)
        /// </summary>
        /// <param name="buffer"></param>
        private void HandleMessageBlock(byte[] buffer)
        {
            //Process all message blocks in buffer
            var moreBlocks = true;
            // The buffer handled here is either a fresh read or residual plus fresh data.
            // tempReceiveBuffer is replaced or cleared before this method returns, so the old
            // residual is never appended twice.
            var bufferIndex = 0;
            // Each pass either consumes one complete block or ends the loop, so the loop always
            // terminates as long as GetMessageBlock advances past the block.
            while (moreBlocks)
            {
                //Locate potential message blocks in buffer
                var messageBlock = MSSParser.GetMessageBlock(bufferIndex, buffer);

                //Check if message block was located - if so then enqueue block
                if (messageBlock.FullBlockLocated)
                {
                    //Shift buffer to continue searching for message blocks - since block was compelete we move past the block, which starts after its second sync byte
                    bufferIndex = messageBlock.IndexOfSecondSyncInBlock + 1 + messageBlock.Block.Length;

                    //Enqueue message
                    incomingMessageQueue.Enqueue(messageBlock.Block);

                    //Signal message processing thread that there is a message to process
                    messageSignal.Set();
                }
                //Check if the message sync is located, but the whole block is not
                else if (messageBlock.FirstSyncLocated)
                {
                    //Find the start of the incomplete block
                    var firstSync = messageBlock.IndexOfFirstSyncInBlock;

                    //If the border between a block is incomplete then we might have the first sync byte, but not the second
                    //So check for this and if that is the case then add 1 to the start of the block (we dont want to include the first sync byte in this)
                    if (messageBlock.SecondSyncChecked)
                        firstSync += !messageBlock.SecondSyncLocated ? 1 : 0;

                    //Extract the residual incomplete block
                    var incompleteBlockLength = buffer.Length - firstSync;
                    // Keeps everything from the start of the partial block to the end of the
                    // buffer, to be prefixed to the next read. Example: a 100-byte buffer with a
                    // sync at 90 keeps 10 bytes.
                    tempReceiveBuffer = new byte[incompleteBlockLength];
                    Buffer.BlockCopy(buffer, firstSync, tempReceiveBuffer, 0, incompleteBlockLength);

                    //Done processing internal buffer - data is handled - no more work
                    moreBlocks = false;
                }
                //We could not find anything usefull - so we step out of the loop
                else
                {
                    // No sync was found in the rest of the buffer, so leftover bytes are dropped
                    // rather than kept as residual.
                    tempReceiveBuffer = null;
                    moreBlocks = false;
                }
            }
        }

        /// <summary>
        /// Process any queued messages received from MSS server/client
        /// </summary>
        /// <param name="state"></param>
        private void ProcessIncomingQueue(object state)
        {
            //Check if MSS transport is disposed - if not then continue
            while (true)
            {
                //Check if messages are available - if not wait for signal (save CPU cycles by using a condition instead of a busy loop)
                if (!incomingMessageQueue.Any())
                    messageSignal.WaitOne();

                //Check if MSS transport is disposed - if it is - then break from loop and exit thread
                if (isDisposed)
                    break;

                //Check if new message is available in queue - if so then process it
                byte[] messageBlock;
                // Any() and WaitOne can race with a concurrent Enqueue/Set. The AutoResetEvent
                // stays set in that case, so a missed wake-up only delays a block until the next
                // wait.
                if (incomingMessageQueue.TryDequeue(out messageBlock))
                {
                    try
                    {
                        //Create MSS message object
                        var message = new MSSMessage(messageBlock);

                        //Invoke callback function
                        MessageReceivedCallback(message);
                    }
                    catch (Exception)
                    {
                    }
                    // Loops straight back, so a burst of queued blocks is drained without waiting
                    // on the signal between them.
                    continue;
                }

                //We never received a message - wait for next one
                messageSignal.WaitOne();

                //Check if MSS transport is disposed - if it is - then break from loop and exit thread
                if (isDisposed)
                    break;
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
                //Start thread to receive incoming messages
                ThreadPool.QueueUserWorkItem(ReceiveIncomingMessages);

                //Start thread to handle incoming messages
                ThreadPool.QueueUserWorkItem(ProcessIncomingQueue);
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
            // Clearing isInitialized lets a later Initialize start fresh threads. The events are
            // left undisposed, so a restarted handler can reuse them.
            isInitialized = false;

            //Trigger all threads to wakeup and exit
            connectedSignal.Set();
            // Both events are set so that a thread blocked on either wait wakes up and sees
            // isDisposed. The 500 ms sleep below gives those threads time to leave before a
            // reinitialize.
            messageSignal.Set();

            //Give threads a bit of time to exit gracefully
            Thread.Sleep(500);
        }
    }
}
