/*
 * Carries data to and from a vehicle over UDP on background loops. Outgoing packets are queued and
 * sent by one loop. A polling receiver sorts each incoming datagram by its sender: datagrams from
 * the main remote host go to MSSParser, which fills a queue that a third loop turns into
 * MSSMessage events; datagrams from a second host are ASCII comma-separated sentences that write
 * attitude, inertial, pressure and temperature values straight into the shared ROVStatus.
 * Initialize must run first, since it opens the socket, creates the cancellation token and starts
 * the three loops. Dispose cancels the token, wakes the waiting loops and closes the socket.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    internal class MSSUdpTransport
    {
        public delegate void PacketReceivedDelegate(object sender, MSSMessage message);

        public event PacketReceivedDelegate OnMessageReceived;

        private const string RemoteIPAddress = "192.168.1.64";
        private const string PSONCMS_HEADER = "$PSONCMS";
        private const string PRDID_HEADER = "$PRDID";
        private const string PVRPT_HEADER = "$PVRPT";
        /// <summary>
        /// Weight kept by the previous depth in the exponential smoothing in ParsePVRPTData; each
        /// new reading contributes the remaining 0.05.
        /// </summary>
        private const double ALPHA = 0.95;
        private const int RemotePort = 8444;

        private CancellationTokenSource cancelSource;

        private Task processIncomingQueueTask;

        private Task processOutgoingQueueTask;

        private Task handleIncomingTask;

        private UdpClient client;

        private readonly ConcurrentQueue<byte[]> incomingMessageQueue = new ConcurrentQueue<byte[]>();

        private readonly ConcurrentQueue<byte[]> outgoingMessageQueue = new ConcurrentQueue<byte[]>();

        /// <summary>
        /// Starts signalled, so the sender's first WaitOne returns at once; after that each Set
        /// releases one wait.
        /// </summary>
        private readonly AutoResetEvent outgoingSignal = new AutoResetEvent(true);

        private readonly AutoResetEvent incomingSignal = new AutoResetEvent(true);

        private IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Parse(RemoteIPAddress), RemotePort);

        /// <summary>
        /// Only the port of this endpoint is used; InitializeClient binds it on all local
        /// interfaces.
        /// </summary>
        private IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse("192.168.1.215"), RemotePort);

        private ROVStatus status;

        private bool isInitialized;

        private bool isDisposed;

        public bool Connected = true;

        private CancellationToken cancelToken;

        public MSSUdpTransport(ROVStatus status)
        {
            this.status = status;
        }

        ~MSSUdpTransport()
        {
            Dispose();
        }

        private void InitializeClient()
        {
            // The client must exist before the loops start, because the sender and receiver read
            // it without waiting.
            client = new UdpClient(new IPEndPoint(IPAddress.Any, localEndPoint.Port));
        }

        private void InitializeCancelSource()
        {
            cancelSource = new CancellationTokenSource();
            cancelToken = cancelSource.Token;
        }

        private void StartSender()
        {
            processOutgoingQueueTask = Task.Run(ProcessOutgoingQueue, cancelToken);
        }

        private void StartReceiver()
        {
            handleIncomingTask = Task.Run(HandleIncoming, cancelToken);
            processIncomingQueueTask = Task.Run(ProcessIncomingQueue, cancelToken);
        }

        /// <summary>
        /// Runs until cancellation: it waits on outgoingSignal while the queue is empty, sends one
        /// queued packet per pass, and ignores send errors so a single failure does not stop the
        /// loop.
        /// </summary>
        private void ProcessOutgoingQueue()
        {
            // Packets go to the remote host on a port different from RemotePort; this local
            // shadows the field of the same name.
            var remoteEndPoint = new IPEndPoint(IPAddress.Parse(RemoteIPAddress), 7444);

            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    if (!outgoingMessageQueue.Any())
                    {
                        outgoingSignal.WaitOne();

                        // Dispose sets the signal after cancelling, so this check lets a woken
                        // loop exit instead of trying to dequeue again.
                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }

                    if (outgoingMessageQueue.TryDequeue(out var bufferValue))
                    {
                        client?.Send(bufferValue, bufferValue.Length, remoteEndPoint);
                    }
                    else
                    {
                        outgoingSignal.WaitOne();

                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Polls the socket every 10 ms rather than blocking in Receive; after Dispose closes the
        /// client, the resulting exceptions are caught and the loop exits on the cancelled token.
        /// </summary>
        private void HandleIncoming()
        {
            var remoteEP = new IPEndPoint(IPAddress.Parse(RemoteIPAddress), 7444);

            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    if (client.Available > 0)
                    {
                        // Receive overwrites remoteEP with the actual sender, which is what the
                        // address checks below compare against.
                        var receivedData = client.Receive(ref remoteEP);

                        var srcAddress = IPAddress.Parse("192.168.1.65");

                        var rxAddr = remoteEP.Address;

                        if (rxAddr.Equals(IPAddress.Parse(RemoteIPAddress)))
                        {
                            // The parser may buffer partial data; the consumer loop is woken only
                            // when it reports that a complete block was queued.
                            if (MSSParser.TryGetFullMessageBlock(receivedData, incomingMessageQueue))
                            {
                                incomingSignal.Set();
                            }
                        }
                        else if (rxAddr.Equals(srcAddress))
                        {
                            var udpString = Encoding.ASCII.GetString(receivedData);
                            // Text after '*' is dropped, and the rest is split on commas, so
                            // data[0] is the sentence header such as $PVRPT and the values start
                            // at data[1]; unknown headers are ignored.
                            var str1 = udpString.Split('*');
                            var data = str1[0].Split(',');
                            switch (data[0])
                            {
                                case PSONCMS_HEADER:
                                    ParsePSONCMSData(data);
                                    break;
                                case PRDID_HEADER:
                                    ParsePRDIDData(data);
                                    break;
                                case PVRPT_HEADER:
                                    ParsePVRPTData(data);
                                    break;
                            }
                        }
                    }

                    Thread.Sleep(10);
                }
                catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Consumes parser output: each dequeued block is wrapped in an MSSMessage and
        /// OnMessageReceived is raised on this background thread, so handlers must be safe to run
        /// off the caller's thread.
        /// </summary>
        private void ProcessIncomingQueue()
        {
            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    if (!incomingMessageQueue.Any())
                    {
                        incomingSignal.WaitOne();

                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }

                    if (isDisposed)
                    {
                        break;
                    }

                    if (incomingMessageQueue.TryDequeue(out var data))
                    {
                        var msg = new MSSMessage(data);

                        OnMessageReceived?.Invoke(this, msg);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Steps run in order: socket, then token, then loops, because every loop reads both the
        /// client and cancelToken. The finally block marks the transport initialized even if a step
        /// throws, so a later call returns early.
        /// </summary>
        public void Initialize()
        {
            try
            {
                if (isInitialized)
                {
                    return;
                }

                InitializeClient();

                InitializeCancelSource();

                StartSender();

                StartReceiver();
            }
            finally
            {
                isInitialized = true;
                isDisposed = false;
            }
        }

        public void Connect(byte[] remoteIPAddress, int remotePort, bool connectAsync)
        {
        }

        public void SendMessage(byte[] header, IMSSRequestPayload payload)
        {
            var packet = MSSTransportUtility.CreatePacket(header, payload);
            SendMessage(packet);
        }

        /// <summary>
        /// Returns as soon as the packet is queued; the sender loop transmits it later, and no
        /// result or error reaches the caller.
        /// </summary>
        public void SendMessage(byte[] data)
        {
            outgoingMessageQueue.Enqueue(data);
            outgoingSignal.Set();
        }

        /// <summary>
        /// Cancelling alone cannot wake loops blocked in WaitOne, so both signals are set. The
        /// pause lets the loops see cancellation before this method returns. Exceptions are
        /// swallowed.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
            isInitialized = false;

            try
            {
                cancelSource?.Cancel();
                incomingSignal.Set();
                outgoingSignal.Set();
                client?.Close();
                Thread.Sleep(500);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Fields 1 to 4 are the quaternion, 5 to 7 acceleration, 8 to 10 rate of turn with Y and Z
        /// sign-flipped, 11 to 13 magnetometer, and 14 internal temperature. A short sentence
        /// throws inside the try, so the fields assigned before the missing index stay updated.
        /// </summary>
        private void ParsePSONCMSData(string[] data)
        {
            try
            {
                status.Quaternion0 = Utility.Convert.String2Double(data[1]);
                status.Quaternion1 = Utility.Convert.String2Double(data[2]);
                status.Quaternion2 = Utility.Convert.String2Double(data[3]);
                status.Quaternion3 = Utility.Convert.String2Double(data[4]);

                // Must follow the four quaternion assignments, because SetAttitude reads them back
                // from status.
                SetAttitude();

                status.RawAccelerationX = Utility.Convert.String2Double(data[5]);
                status.RawAccelerationY = Utility.Convert.String2Double(data[6]);
                status.RawAccelerationZ = Utility.Convert.String2Double(data[7]);
                status.RateOfTurnX = Utility.Convert.String2Double(data[8]);
                status.RateOfTurnY = -Utility.Convert.String2Double(data[9]);
                status.RateOfTurnZ = -Utility.Convert.String2Double(data[10]);

                status.RawMagX = Utility.Convert.String2Double(data[11]);
                status.RawMagY = Utility.Convert.String2Double(data[12]);
                status.RawMagZ = Utility.Convert.String2Double(data[13]);

                status.InternalTemperature = Utility.Convert.String2Double(data[14]);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Stores the raw radians, then derives degree values. Heading is negated and wrapped into
        /// 0 to 360; for example 0.5 rad gives -28.65°, then 331.35°. Pitch in degrees is negated
        /// as well.
        /// </summary>
        private void SetAttitude()
        {
            var eulerAngles = EulerAnglesFromRotation(Quaternion2Rotation(GetIMUQuaternion()));
            status.RollRadians = eulerAngles[0, 0];
            status.PitchRadians = eulerAngles[1, 0];
            status.HeadingRadians = eulerAngles[2, 0];

            var attitude2 = new EMatrix(3, 1)
            {
                eulerAngles[0, 0] * 180 / Math.PI,
                eulerAngles[1, 0] * 180 / Math.PI,
                -eulerAngles[2, 0] * 180 / Math.PI
            };

            double heading = attitude2[2, 0];
            if (heading < 0)
            {
                heading += 360;
            }

            status.ROVHeading = heading;
            status.ROVPitch = -attitude2[1, 0];
            status.ROVRoll = attitude2[0, 0];
        }

        private EMatrix GetIMUQuaternion()
        {
            return new EMatrix(4, 1) { { status.Quaternion0 }, { status.Quaternion1 }, { status.Quaternion2 }, { status.Quaternion3 } };
        }

        private EMatrix Quaternion2Rotation(EMatrix quaternion)
        {
            double q0, q1, q2, q3;
            EMatrix p = quaternion;
            q0 = p[0, 0];
            q1 = p[1, 0];
            q2 = p[2, 0];
            q3 = p[3, 0];

            // Normalizing first makes scaled input give the same rotation; for example (2,0,0,0)
            // becomes (1,0,0,0), the identity matrix, and all angles are zero.
            var quaternion1 = quaternion / Math.Sqrt(q0 * q0 + q1 * q1 + q2 * q2 + q3 * q3);
            q0 = quaternion1[0, 0];
            q1 = quaternion1[1, 0];
            q2 = quaternion1[2, 0];
            q3 = quaternion1[3, 0];

            var rotation = new EMatrix(3, 3)
            {
                q0 * q0 + q1 * q1 - q2 * q2 - q3 * q3, 2 * (q1 * q2 - q0 * q3), 2 * (q1 * q3 + q0 * q2),
                2 * (q1 * q2 + q0 * q3), q0 * q0 - q1 * q1 + q2 * q2 - q3 * q3, 2 * (q2 * q3 - q0 * q1),
                2 * (q1 * q3 - q0 * q2), 2 * (q2 * q3 + q0 * q1), q0 * q0 - q1 * q1 - q2 * q2 + q3 * q3
            };

            return rotation;
        }

        private EMatrix EulerAnglesFromRotation(EMatrix rotation)
        {
            // Pitch comes from atan2 with a non-negative second argument, so it lies in -π/2..π/2
            // and cos(pitch) is never negative; dividing by it below keeps the atan2 quadrants of
            // roll and heading.
            double pitch = Math.Atan2(-rotation[2, 0], Math.Sqrt(rotation[0, 0] * rotation[0, 0] + rotation[1, 0] * rotation[1, 0]));
            double roll = Math.Atan2(rotation[2, 1] / Math.Cos(pitch), rotation[2, 2] / Math.Cos(pitch));
            double heading = Math.Atan2(rotation[1, 0] / Math.Cos(pitch), rotation[0, 0] / Math.Cos(pitch));

            return new EMatrix(3, 1) { { roll }, { pitch }, { heading } };
        }

        /// <summary>
        /// Writes pitch, roll and heading in that field order, replacing whatever SetAttitude last
        /// stored in the same status properties.
        /// </summary>
        private void ParsePRDIDData(string[] data)
        {
            try
            {
                status.ROVPitch = Utility.Convert.String2Double(data[1]);
                status.ROVRoll = Utility.Convert.String2Double(data[2]);
                status.ROVHeading = Utility.Convert.String2Double(data[3]);
            }
            catch (Exception)
            {
                
            }

        }

        private void ParsePVRPTData(string[] data)
        {
            try
            {
                var pressure = Utility.Convert.String2Double(data[1]);
                var bias = ROVStatus._PressureDepthBias;

                // A NaN bias is treated as zero so it cannot turn the smoothed depth into NaN.
                if (double.IsNaN(bias))
                {
                    bias = 0;
                }

                status.Pressure_MilliBar2 = pressure;

                // Low-pass filter: with a previous depth of 10 and a new reading converting to 12,
                // the result is 10 × 0.95 + 0.05 × 12 = 10.1.
                status.PressureDepth = status.PressureDepth * ALPHA + (1 - ALPHA) * Utility.Convert.SimplePressure2Depth(pressure - bias);

                status.WaterTemperature = Utility.Convert.String2Double(data[2]);
            }
            catch (Exception)
            {
                
            }
        }
    }
}
