/*
 * Carries tasks to one connected worker over a TCP stream and reads its results and control
 * messages back. Every message begins with an 8-byte header in the machine's byte order: a 4-byte
 * task ID and then either a data length or, when the ID is -1, an instruction code. ReceiveResult
 * runs as a blocking loop on its own thread and pushes results onto the shared result queue.
 * SendTask and SendMessage are called from other threads and keep the sent and received counters
 * that decide when the worker's IP goes back onto the free-worker queue. Dispose ends the loop and
 * closes the socket.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Alvetro.Utils.BumbleBeeGoby.Communication.Consts;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;
using Alvetro.Utils.BumbleBeeGoby.Log;

namespace Alvetro.Utils.BumbleBeeGoby.Communication.Sockets
{
    public class TCPConnection : IDisposable
    {
        #region Variables
        private LogARA _log;
        private bool _listeningForData;
        /// <summary>
        /// Counts only tasks whose header and data were fully written; paired with _resultReceived
        /// to tell how many tasks are still outstanding.
        /// </summary>
        private Int32 _taskSend;
        private Int32 _resultReceived;
        /// <summary>
        /// Starts at 1 and is replaced only when the worker sends a WorkableTaskLimit instruction.
        /// </summary>
        private Int32 _taskLimit = 1;
        private DateTime _lastConnectionUtc;
        private NetworkStream _nStream;
        private TcpClient _tcpSocket;
        private BlockingCollection<IPAddress> _freeWorkerQueue;

        /// <summary>
        /// Set by the receive loop when reading fails; the loop itself keeps running after a
        /// SocketException.
        /// </summary>
        public Boolean ConnectionDead;
        #endregion

        #region Properties
        /// <summary>
        /// Returns if Instance is currently Listening for Data
        /// </summary>
        public Boolean ListeningForData { get { return _listeningForData; } }

        /// <summary>
        /// Returns how many Task can be computed in Parallel
        /// </summary>
        public Int32 TaskLimit { get { return _taskLimit; } }

        /// <summary>
        /// Returns how many Task are send but didn't return yet
        /// </summary>
        public Int32 TaskWorkingOnWorker { get { return _taskSend - _resultReceived; } }
        
        /// <summary>
        /// Returns if Instance is currently waiting for Result
        /// </summary>
        public Boolean ConnectionWorking { get { return _taskSend > _resultReceived; } }

        /// <summary>
        /// UTC of last time something happened
        /// </summary>
        public DateTime LastConnectionUtc { get { return _lastConnectionUtc; } }

        /// <summary>
        /// IP of Worker
        /// </summary>
        public IPAddress WorkerIP { get { return ((IPEndPoint)_tcpSocket.Client.RemoteEndPoint).Address; } }
        #endregion

        /// <summary>
        /// Set Up TCPConnection
        /// </summary>
        public TCPConnection(LogARA Log, TcpClient TcpSocket, BlockingCollection<IPAddress> FreeWorkerQueue)
        {
            _log = Log;
            _freeWorkerQueue = FreeWorkerQueue;
            _tcpSocket = TcpSocket;
            // The stream is taken once and used by both the sending methods and the receive loop.
            _nStream = _tcpSocket.GetStream();
        }

        #region Communication
        /// <summary>
        /// Blocks and Listen for Instance until Disconnect-Call
        /// </summary>
        public void ReceiveResult(BlockingCollection<TaskResult> ResultQueue)
        {
            _listeningForData = true;
            Byte[] msgBuffer = new Byte[BBGValues.MESSAGE_BUFFERSIZE];

            _log.LogEntry("Started recieving results for " + _tcpSocket.Client.RemoteEndPoint.ToString());

            // Polls instead of blocking on Read: when no data is available it sleeps 10 ms, so
            // clearing _listeningForData ends the loop within one pass.
            while (_listeningForData)
            {
                try
                {
                    if (_nStream.DataAvailable)
                    {
                        // ReadPayload returns exactly the requested number of bytes, so the header
                        // is never split across two iterations.
                        msgBuffer = ReadPayload(msgBuffer.Length);

                        // The task ID comes from the leading four bytes; the bytes at offset 4 are
                        // read below as either an instruction or a data length.
                        Int32 taskID = BitConverter.ToInt32(msgBuffer.Take(msgBuffer.Length / 2).ToArray(), 0);

                        // An ID of -1 (all four bytes 255, as written by SendMessage) marks a
                        // control message rather than a result.
                        if (taskID == -1)
                        {
                            // The instruction is narrowed to its low byte before the cast,
                            // matching the narrowing done in SendMessage.
                            switch ((Instructions)(Byte)BitConverter.ToInt32(msgBuffer, 4))
                            {
                                case Instructions.WorkerDone:
                                    _freeWorkerQueue.Add(this.WorkerIP);
                                    UpdateLastConnection();
                                    _log.LogEntry("Got Done from " + _tcpSocket.Client.RemoteEndPoint.ToString() + ". Length of freeWorkerQueue " + _freeWorkerQueue.Count.ToString());
                                    break;

                                case Instructions.WorkableTaskLimit:
                                    // This instruction carries an extra 4-byte body holding the
                                    // new limit, read straight after the header.
                                    Byte[] messageLength = ReadPayload(4);

                                    this._taskLimit = BitConverter.ToInt32(messageLength, 0);
                                    _log.LogEntry("Changed TaskLimit for " + this.WorkerIP.ToString() + " to " + this._taskLimit.ToString() + " tasks");
                                    break;
                            }
                        }
                        else
                        {
                            Int32 taskDataSize = BitConverter.ToInt32(msgBuffer, 4);
                            // A negative length is rejected here; the exception is caught below
                            // and ends the loop with ConnectionDead set.
                            if (taskDataSize < 0) { throw new InvalidDataException("Invalid task data size " + taskDataSize.ToString()); }

                            Byte[] receivedData = ReadPayload(taskDataSize);

                            TaskResult result = new TaskResult(taskID, receivedData);

                            ResultQueue.Add(result);
                            _resultReceived++;

                            // The worker is offered again once more than 90% of its sent tasks
                            // have returned. With 20 sent the threshold is 18, so the 19th and the
                            // 20th result each add its IP to the queue again.
                            if (_resultReceived > (_taskSend - (_taskSend / 10.0)))
                            {
                                _log.LogEntry("Adding " + this.WorkerIP.ToString() + " back to FreeWorkerQueue");
                                _freeWorkerQueue.Add(this.WorkerIP);
                            }

                            UpdateLastConnection();
                            _log.LogEntry("Received task " + result.ID.ToString() + " from " + _tcpSocket.Client.RemoteEndPoint.ToString());
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                catch (SocketException) { ConnectionDead = true; }

                catch (Exception e)
                {
                    // Any other failure, such as a closed stream in ReadPayload, is logged and
                    // stops the loop for good.
                    _log.LogEntry("Exception: " + e.Message + " in " + e.StackTrace);
                    ConnectionDead = true;
                    _listeningForData = false;
                }
            }
        }

        /// <summary>
        /// Send one Task to Worker
        /// </summary>
        public Boolean SendTask(Int32 TaskID, Byte[] TaskData)
        {
            Boolean succes = true;

            try
            {
                Byte[] taskIDByteArray = BitConverter.GetBytes(TaskID);
                // The data length is sent in the header so the receiver knows how many payload
                // bytes follow.
                Byte[] dataLengthByteArray = BitConverter.GetBytes(TaskData.Length);

                Byte[] msgByteBuffer = new Byte[]
                {
                    taskIDByteArray[0], taskIDByteArray[1], taskIDByteArray[2], taskIDByteArray[3],
                    dataLengthByteArray[0], dataLengthByteArray[1], dataLengthByteArray[2], dataLengthByteArray[3]
                };
                _nStream.Write(msgByteBuffer, 0, msgByteBuffer.Length);

                String binLength = "";
                // Logs the length bytes from most to least significant in binary; on a
                // little-endian machine a length of 300 logs as "00000000 00000000 00000001
                // 00101100 ".
                for (Int32 i = dataLengthByteArray.Length; i > 0; i--) { binLength += Convert.ToString(dataLengthByteArray[i - 1], 2).PadLeft(8, '0') + " "; }
                _log.LogEntry("Wrote " + binLength + " (" + TaskData.Length.ToString() + ") to: " + this.WorkerIP.ToString());

                msgByteBuffer = new Byte[BBGValues.DATA_BUFFERSIZE];
                Int32 writtenBytes = 0;

                // The data is copied through a DATA_BUFFERSIZE buffer, and every write sends the
                // whole buffer.
                while (writtenBytes < TaskData.Length)
                {
                    if (writtenBytes + msgByteBuffer.Length > TaskData.Length)
                    {
                        Array.Copy(TaskData, writtenBytes, msgByteBuffer, 0, TaskData.Length - writtenBytes);
                    }
                    else
                    {
                        Array.Copy(TaskData, writtenBytes, msgByteBuffer, 0, msgByteBuffer.Length);
                    }

                    _nStream.Write(msgByteBuffer, 0, msgByteBuffer.Length);
                    writtenBytes += msgByteBuffer.Length;
                }

                // The counter and the timestamp change only after every write succeeded; a failure
                // jumps to the catch and leaves both unchanged.
                _taskSend++;
                UpdateLastConnection();
                _log.LogEntry("Send taskID " + TaskID.ToString() + " with " + TaskData.Length.ToString() + " bytes to " + this._tcpSocket.Client.RemoteEndPoint.ToString());
            }
            catch (Exception e)
            {
                succes = false;
                _log.LogEntry("Exception: " + e.Message + " in " + e.StackTrace);
            }
            return succes;
        }

        /// <summary>
        /// Send one Instructions
        /// </summary>
        public Boolean SendMessage(Instructions Message)
        {
            try
            {
                // Four 0xFF bytes read back as Int32 -1 in either byte order, which ReceiveResult
                // treats as the control-message marker.
                Byte[] TaskIDAsMessage = { 255, 255, 255, 255 };
                // The instruction value is cut to one byte and then widened, so only its low byte
                // reaches the worker.
                Byte[] messageByteArray = BitConverter.GetBytes((Int32)(Byte)Message);
                Byte[] msgByteBuffer = new Byte[] { TaskIDAsMessage[0], TaskIDAsMessage[1], TaskIDAsMessage[2], TaskIDAsMessage[3], messageByteArray[0], messageByteArray[1], messageByteArray[2], messageByteArray[3] };

                _nStream.Write(msgByteBuffer, 0, msgByteBuffer.Length);
            }
            catch (Exception e)
            {
                _log.LogEntry("Exception: " + e.Message + " in " + e.StackTrace);
                return false;
            }
            return true;
        }
        #endregion


        /// <summary>
        /// NetworkStream.Read may return fewer bytes than asked for, so the loop keeps reading
        /// until length bytes have arrived. A length of 0 returns an empty array without reading
        /// anything.
        /// </summary>
        private Byte[] ReadPayload(Int32 length)
        {
            using (MemoryStream payload = new MemoryStream())
            {
                Byte[] chunk = new Byte[Math.Min(length, BBGValues.DATA_BUFFERSIZE)];
                Int32 remaining = length;

                while (remaining > 0)
                {
                    Int32 read = _nStream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    // A read of 0 means the remote side closed the stream; the exception ends
                    // ReceiveResult through its general catch.
                    if (read <= 0) { throw new EndOfStreamException(); }
                    payload.Write(chunk, 0, read);
                    remaining -= read;
                }

                return payload.ToArray();
            }
        }

        /// <summary>
        /// Feeds LastConnectionUtc, which the connection manager's timeout check compares against a
        /// ten-minute limit.
        /// </summary>
        public void UpdateLastConnection()
        {
            _lastConnectionUtc = DateTime.UtcNow;
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected internal void Dispose(Boolean itIsSafeToAlsoFreeManagedObjects)
        {
            // Clearing the flag first makes the receive loop exit on its next pass instead of
            // reading from a stream that is being closed.
            _listeningForData = false;

            if (itIsSafeToAlsoFreeManagedObjects)
            {
                // The EndConnection message is sent only from an explicit Dispose, never from the
                // finalizer, and before the stream is closed because it needs the stream. On a
                // second Dispose the stream is already null, so the send fails and only logs.
                this.SendMessage(Instructions.EndConnection);
            }

            if(_nStream != null)
            {
                _nStream.Close();
                // The fields are nulled so that repeated Dispose calls skip the close calls.
                _nStream = null;
            }

            if (_tcpSocket != null)
            {
                _tcpSocket.Close();
                _tcpSocket = null;
            }

        }

        ~TCPConnection()
        {
            Dispose(false);
        }
        #endregion
    }
}
