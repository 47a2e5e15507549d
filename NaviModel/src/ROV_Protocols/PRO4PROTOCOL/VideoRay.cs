using Alvetro.Common.MGeometry;
using EJoystick.Gamepad;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Handlers;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Helper_Classes;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV_Information;
using System;
using System.ComponentModel;
using System.Threading;
using static NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information.ROVCommunication;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL
{
    /// <summary>
    /// Drives the vehicle over one serial port: a background loop resends the combined thrust every
    /// cycle, while lock, unlock and light commands go out as separate packets on the same link.
    /// </summary>
    class VideoRay
    {
        #region Fields
        // Time constants
        public DateTime timeOfLastRequest = DateTime.Now;
        /// <summary>
        /// HandleRequest drops a request outright, rather than queueing it, when less than this
        /// many milliseconds have passed since timeOfLastRequest.
        /// </summary>
        private const int timeBetweenRequestHandlingMilliseconds = 20; // Min ammount of time between requests

        // Primary PRO4 Pilot Instruments
        public PIDController HeadingController;
        public PIDController DepthController;

        // Communication information
        public int MaxThrustPower = 60;
        public string Port = "";
        public bool SerialCommunicationOpen = false;
        private SerialCommunication serialCommunication;
        private BackgroundWorker backgroundLoopWorker;
        private readonly object loopLock = new object();

        public bool IsDepthLocked = false;
        public bool IsHeadingLocked = false;
        public bool GamepadConnected = false;
        public bool IsSerialCommunicationOpen = false;
        // Gamepad
        private EGamepad gamepad;
        private enum GAMEPAD_BUTTONS
        {
            A,
            B,
            X,
            Y,
            LEFT_BUTTON,
            RIGHT_BUTTON
        }

        // Waypoint navigation
        private const double closeDistanceMetres = 25.0;
        private const short closeDistanceThrust = 20;
        private const short longDistanceThrust = 75;

        // Loop
        private const int sleepLoop_ms = 50;
        private short userPortThrust = 0;
        private short userStarboardThrust = 0;
        private short userVerticalThrust = 0;
        private short pidControllerPortThrust = 0;
        private short pidControllerStarboardThrust = 0;
        private short pidControllerVerticalThrust = 0;
        private short autoControlPortThrust = 0;
        private short autoControlStarboardThrust = 0;
        private short autoControlVerticalThrust = 0;
        private short actualPortThrust = 0;
        private short actualStarboardThrust = 0;
        private short actualVerticalThrust = 0;

        /// <summary>
        /// Static, so every VideoRay instance reads the same status object.
        /// </summary>
        private static PRO4ROVStatus status = new PRO4ROVStatus();
        private bool autoNavigationEnabled = false;
        private bool lightsOn = false;
        private bool autoNavigationAborted = false;

        public double PidTargetHeading = 0.0;
        public double pidTargetDepth = 0.0;

        // Thruster Request variables
        private RequestPropulsionPayload loopPayload = new RequestPropulsionPayload();
        /// <summary>
        /// Fourteen bytes: a seven-byte header, a six-byte payload at offsets 7 to 12 and a
        /// checksum at offset 13, matching the payload length of 6 written at index 5.
        /// </summary>
        private byte[] loopThrustRequest = new byte[14];

        // Easier to sperate these fields
        private bool usingVRHoldHeading = true;
        private bool usingVRHoldDepth = true;

        #endregion
        #region Control Methods and Callbacks

        /// <summary>
        /// Reports only whether any serial port is present, not whether the vehicle answers on it.
        /// </summary>
        public bool Exists()
        {
            if (SerialCommunication.GetSerialPorts().Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false on any exception, including having no serial port when port index 0 is
        /// read, so a false result can leave the controllers built but the link closed.
        /// </summary>
        public bool InitializeComponents()
        {
            try
            {
                this.serialCommunication = new SerialCommunication();
                // The handler is subscribed before the port is opened, so no parsed reply arrives
                // while it is still unsubscribed.
                this.serialCommunication.ResponseParsed += new SerialCommunication.OnResponseParsed(SerialCommunication_ResponseParsed);

                // Initialize the components
                HeadingController = new PIDController(1.0,
                                                      0.2,
                                                      0.2,
                                                      360.0,
                                                      0.0,
                                                      50.0,
                                                      -50.0,
                                                      5.0,
                                                      0.0,
                                                      getHeading,
                                                      getPIDTargetHeading,
                                                      setSternThrusterPower,
                                                      PIDController.PID_TYPE.HEADING_HOLDER);

                DepthController = new PIDController(2.2,
                                                    0.3,
                                                    0.2,
                                                    50000.0,
                                                    0.0,
                                                    100.0,
                                                    -100.0,
                                                    0.0,
                                                    35.0,
                                                    getDepth,
                                                    getTargetDepth,
                                                    setVerticalThrusterPower,
                                                    PIDController.PID_TYPE.DEPTH_HOLDER);
                // The header bytes here are written once and only bytes 7 to 13 are rewritten each
                // loop, so nothing else may reuse this buffer.
                loopThrustRequest[0] = 0xFA; //binary 11111010
                loopThrustRequest[1] = 0xAF; //binary 10101111
                loopThrustRequest[2] = 0x01;
                loopThrustRequest[3] = 0x04;
                loopThrustRequest[4] = 0x00;
                loopThrustRequest[5] = 0x06; //payload length = 6
                loopThrustRequest[6] = 0x56;   //binary 01010110

                // Start Comms
                OpenCommunication(SerialCommunication.GetSerialPorts()[0]);
            }
            catch (Exception e)
            {
                return false;
            }
            // Successfully Initialized
            return true;
        }

        public void InitializeGamepad()
        {
            if (GamepadConnected)
            {
                return;
            }

            try
            {
                // The constructor arguments are passed through as given; a failure is only logged,
                // and GamepadConnected is left unchanged.
                this.gamepad = new EGamepad(25, 2000);
                this.gamepad.Initialize();
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to initialize gamepad.");
            }
        }

        private void SubscribeGamepadEvents()
        {
        }

        private void UnsubscriveGamepadEvents()
        {
        }

        /// <summary>
        /// lightsOn flips even when HandleRequest drops the packet inside its 20 ms window, so the
        /// flag can disagree with the real light state.
        /// </summary>
        private void ToggleLights()
        {
            if (lightsOn)
            {
                HandleRequest("illumination", ROV_REQUESTS.LIGHT_OFF);
                lightsOn = false;
            }
            else
            {
                HandleRequest("illumination", ROV_REQUESTS.LIGHT_ON);
                lightsOn = true;
            }
        }

        private void ToggleDepthLocking()
        {
            if (IsDepthLocked)
            {
                UnlockDepth();
            }
            else
            {
                LockCurrentDepth();
            }
        }

        private void ToggleHeadingLocking()
        {
            if (IsHeadingLocked)
            {
                UnlockHeading();
            }
            else
            {
                LockCurrentHeading();
            }
        }

        public string[] GetSerialPorts()
        {
            string[] serialPorts = SerialCommunication.GetSerialPorts();
            if (serialPorts.Length == 0)
            {
                // Callers always get at least one entry; when no port exists, the single entry is
                // a message rather than a port name.
                return new string[] { "No serial ports detected." };
            }
            return serialPorts;
        }

        public bool Connected()
        {
            return serialCommunication.IsOpen();
        }

        /// <summary>
        /// Does nothing and returns false when a port is already open; the caller has to close it
        /// first.
        /// </summary>
        public bool OpenCommunication(string port)
        {
            if (!Connected())
            {
                this.Port = port;
                this.IsSerialCommunicationOpen = serialCommunication.Open(port, 115200);
                return this.IsSerialCommunicationOpen;
            }
            return false;
        }

        public bool CloseCommunication()
        {
            // The field is stored as the inverse of Close's result, so a successful close leaves
            // IsSerialCommunicationOpen false.
            this.IsSerialCommunicationOpen = !serialCommunication.Close();
            return !this.IsSerialCommunicationOpen;
        }

        /// <summary>
        /// Each call creates a new worker without stopping any earlier one, so calling it twice
        /// runs two send loops on the same port.
        /// </summary>
        public void StartLooping()
        {
            if (!Connected())
            {
                return;
            }

            backgroundLoopWorker = new BackgroundWorker();
            backgroundLoopWorker.WorkerSupportsCancellation = true;
            backgroundLoopWorker.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs args) =>
            {
                // The cancellation check runs once per cycle, so StopLooping takes effect within
                // about one Loop plus 50 ms.
                while (!backgroundLoopWorker.CancellationPending)
                {
                    lock (loopLock)
                    {
                        if (backgroundLoopWorker.CancellationPending)
                            break;
                        Loop();
                    }
                    Thread.Sleep(sleepLoop_ms);
                }
            });
            backgroundLoopWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs args) =>
            {
                Console.WriteLine("Loop thread killed");
            });

            backgroundLoopWorker.RunWorkerAsync();
        }

        public void StopLooping()
        {
            if (backgroundLoopWorker != null)
            {
                backgroundLoopWorker.CancelAsync();
            }
        }

        /// <summary>
        /// This is the loop for the ROV.
        /// </summary>
        private void Loop()
        {
            // Compute the PID's
            if (!usingVRHoldHeading)
            {
                HeadingController.Compute();
            }
            if (!usingVRHoldDepth)
            {
                DepthController.Compute();
            }
            // Thrust
            CombineThrustInputs();
            ClampThrusterValues();
            DoThrust();

            // Sending thrust every cycle also refreshes timeOfLastRequest, which can starve
            // HandleRequest because its 20 ms gap is rarely reached between 50 ms loops.
            timeOfLastRequest = DateTime.Now;
        }

        /// <summary>
        /// In auto navigation the user's thrust is ignored, and the PID thrust is added on top of
        /// the auto thrust rather than replacing it.
        /// </summary>
        private void CombineThrustInputs()
        {
            if (autoNavigationEnabled)
            {
                // The short sums wrap silently; for example, 32767 plus 1 becomes -32768.
                actualPortThrust = (short)(pidControllerPortThrust + autoControlPortThrust);
                actualStarboardThrust = (short)(pidControllerStarboardThrust + autoControlStarboardThrust);
                actualVerticalThrust = (short)(pidControllerVerticalThrust + autoControlVerticalThrust);
            }
            else
            {
                actualPortThrust = (short)(userPortThrust + pidControllerPortThrust);
                actualStarboardThrust = (short)(userStarboardThrust + pidControllerStarboardThrust);
                actualVerticalThrust = (short)(userVerticalThrust + pidControllerVerticalThrust);
            }
        }

        private void ClampThrusterValues()
        {
        }

        /// <summary>
        /// Sends a message to the ROV with the thrusters speeds.
        /// </summary>
        private void DoThrust()
        {
            loopPayload.TripleThrusterRequest(actualPortThrust, actualStarboardThrust, actualVerticalThrust);
            // Copies the six payload bytes into offsets 7 to 12 of the fixed header.
            System.Buffer.BlockCopy(loopPayload.Data, 0, loopThrustRequest, 7, 6);
            loopThrustRequest[13] = loopPayload.Checksum;
            serialCommunication.Write(loopThrustRequest, 14);
        }

        private double getHeading()
        {
            return status.Attitude.Heading;
        }

        private double getPIDTargetHeading()
        {
            return PidTargetHeading;
        }

        private void setSternThrusterPower(double thrustPower)
        {
            // Port and starboard get opposite signs, so a positive output yaws the vehicle instead
            // of driving it forward.
            pidControllerPortThrust = (short)(thrustPower);
            pidControllerStarboardThrust = (short)(-thrustPower);
        }

        private double getDepth()
        {
            return status.Position.MBar;
        }

        private double getTargetDepth()
        {
            return pidTargetDepth;
        }

        private void setVerticalThrusterPower(double thrusterPower)
        {
            // The sign is inverted here, so a positive PID output gives negative vertical thrust.
            pidControllerVerticalThrust = (short)(-thrusterPower);
        }
        #endregion

        #region Requests

        /// <summary>
        /// Constructs and sends a PRO4 + PRO4ROV packet based on the input
        /// </summary>
        /// <param name="handlerType">string rep of what command will be sent </param>
        /// <param name="rovRequest">what the enum string will be, just a list of ROV_REQUEST</param>
        /// <param name="rovRespond">option for whether the asking pc wants responses</param>
        private void HandleRequest(string handlerType, ROVCommunication.ROV_REQUESTS rovRequest, bool rovRespond = true)
        {

            // Requests that arrive inside the minimum gap are dropped, not delayed, and the caller
            // is not told.
            if ((DateTime.Now - timeOfLastRequest).TotalMilliseconds > timeBetweenRequestHandlingMilliseconds)
            {
                byte[] packet = CommunicationHandler.GetCommunicationRequestHandler(handlerType, rovRequest).HandleRequest(rovRespond);
                serialCommunication.Write(packet, packet.Length);
                timeOfLastRequest = DateTime.Now;
            }
        }
        #endregion

        #region Waypoint Methods and Callbacks

        public void UnlockDepth()
        {
            DepthController.TurnPIDControllerOff();
            // Sends 0xFFFF as the setpoint followed by an extra zero byte, in place of the
            // checksum slot, to turn the vehicle-side hold off.
            byte[] packet = new byte[]
            {
                0xFA, //binary 11111010
                0xAF, //binary 10101111
                0x01,
                0x04,
                0x0B,
                0x02,
                0x59, //binary 01011001
                0xFF, //setpoint least bit =255
                0xFF,      //setpoint most bit =255
                0x00    //byte2 = 0 just to turn the navigation off
            };
            serialCommunication.Write(packet, packet.Length);
            IsDepthLocked = false;
        }

        public void LockCurrentDepth()
        {
            LockCurrentDepthVideoRaySpecific();
        }

        public void LockCurrentDepthVideoRaySpecific()
        {
            byte checksumToAdd;
            // Casting to short truncates the fraction and wraps above 32767 mbar; the value is
            // sent in the machine's byte order, which is little-endian on the usual .NET targets.
            byte[] depthToLock = BitConverter.GetBytes((short)status.Position.MBar);
            checksumToAdd = Utility.Checksum(depthToLock, depthToLock.Length);
            // Eight bytes of framing plus two bytes of setpoint makes ten, so the checksum always
            // sits at index 9.
            byte[] packet = new byte[8 + depthToLock.Length]; //payload length = 2
            packet[0] = 0xFA; //binary 11111010
            packet[1] = 0xAF; //binary 10101111
            packet[2] = 0x01;
            packet[3] = 0x04;
            packet[4] = 0x0B;
            packet[5] = 0x02;
            packet[6] = 0x59; //binary 01011001
            System.Buffer.BlockCopy(depthToLock, 0, packet, 7, depthToLock.Length);
            packet[9] = checksumToAdd;
            serialCommunication.Write(packet, packet.Length);
            IsDepthLocked = true;
            usingVRHoldDepth = true;
        }

        public void UnlockHeading()
        {
            HeadingController.TurnPIDControllerOff();
            byte[] unlockPacket = new byte[]
            {
                0xFA, //binary 11111010
                0xAF, //binary 10101111
                0x01,
                0x04,
                0x0D,
                0x02,
                0x5F, //binary 01011111
                0xFF, //setpoint least bit =255
                0xFF,      //setpoint most bit =255
                0x00    //byte2 = 0 just to turn the navigation off
            };
            serialCommunication.Write(unlockPacket, unlockPacket.Length);
            IsHeadingLocked = false;
        }

        public void LockCurrentHeading()
        {
            LockCurrentHeadingVideoRaySpecific();
        }

        public void LockCurrentHeadingVideoRaySpecific()
        {
            byte checksumToAdd = 0x00;
            // Heading is stored in degrees, already divided by ten, and is sent here truncated to
            // whole degrees; for example, 123.7 is sent as 123.
            byte[] headingToLock = BitConverter.GetBytes((short)PRO4ROV.Status.Attitude.Heading);
            checksumToAdd = Utility.Checksum(headingToLock, headingToLock.Length);
            byte[] lockPacket = new byte[8 + headingToLock.Length]; //payload length = 2
            lockPacket[0] = 0xFA; //binary 11111010
            lockPacket[1] = 0xAF; //binary 10101111
            lockPacket[2] = 0x01;
            lockPacket[3] = 0x04;
            lockPacket[4] = 0x0D;
            lockPacket[5] = 0x02;
            lockPacket[6] = 0x5F; //binary 01011111
            System.Buffer.BlockCopy(headingToLock, 0, lockPacket, 7, headingToLock.Length);
            lockPacket[9] = checksumToAdd;
            serialCommunication.Write(lockPacket, lockPacket.Length);
            IsHeadingLocked = true;
            usingVRHoldHeading = true;
            timeOfLastRequest = DateTime.Now;
        }

        public void LockSpecificHeadingVideoRaySpecific(short headingToLock)
        {
            byte checksumToAdd = 0x00;
            byte[] convertedHeading = BitConverter.GetBytes(headingToLock);
            checksumToAdd = Utility.Checksum(convertedHeading, convertedHeading.Length);
            byte[] lockPacket = new byte[10]; //payload length = 2
            lockPacket[0] = 0xFA; //binary 11111010
            lockPacket[1] = 0xAF; //binary 10101111
            lockPacket[2] = 0x01;
            lockPacket[3] = 0x04;
            lockPacket[4] = 0x0D;
            lockPacket[5] = 0x02;
            lockPacket[6] = 0x5F; //binary 01011111
            // Setpoint bytes go to offsets 7 and 8, and their checksum goes to offset 9.
            System.Buffer.BlockCopy(convertedHeading, 0, lockPacket, 7, 2);
            lockPacket[9] = checksumToAdd;
            serialCommunication.Write(lockPacket, lockPacket.Length);
            IsHeadingLocked = true;
            usingVRHoldHeading = true;
            timeOfLastRequest = DateTime.Now;
        }
        #endregion

        #region Serial Communication Event Handlers

        private void SerialCommunication_ResponseParsed(byte id, byte flags, byte csrAddress, byte length, byte deviceType, byte[] payloadData)
        {
            ResponsePayload payload;

            if (ResponseIsDeviceSpecific(flags))
            {
                payload = ResponsePayload.GetDeviceSpecificResponsePayload(flags, deviceType, payloadData);
            }
            else
            {
                payload = ResponsePayload.GetCustomResponsePayload(csrAddress, deviceType, payloadData);
            }
            payload.ProcessResponse();
        }

        private bool ResponseIsDeviceSpecific(byte flags)
        {
            // A clear top bit, 0x80, means a device-specific response; a set top bit routes the
            // reply by CSR address instead.
            return ((flags & 0x80) == 0x00) ? true : false; // Custom response was defined by bit 8 of the flags byte being set. (Custom responses overwrite the original payload style.
        }

        #endregion

        #region Navigation Methods and Callbacks

        /// <summary>
        /// Calculates the difference between the current position and the target position, and sets the heading to be a specific 
        /// heading before stepping forward a bit to ensure that the vehicle will navigate in a straight line to the target
        /// </summary>
        /// <param name="destination">Vector containing the target latitude, longitude and depth of the WP.</param>
        private void Navigate2Waypoint(EVector3D destination)
        {
            // Prepare to Navigate
            UnlockDepth();
            UnlockHeading();

            // Create the delta
            EVector3D currentPosition = status.Position.GetCurrentLatLonPosE3();
            // Depth and heading are already unlocked at this point, so an early return leaves both
            // unlocked.
            if (DestinationReached(currentPosition, destination))
            {
                return;
            }

            // Lock doth to the waypoint depth
            LockCurrentDepthVideoRaySpecific();

            // Lock heading to the desired heading
            double headingToTarget = GetHeadingToTarget(currentPosition, destination);
            LockSpecificHeadingVideoRaySpecific((short)headingToTarget);

            // Give the vehile some time to rotate to its desired heading
            Thread.Sleep(2500);

            // Forward thrust the vehicle at a high speed, until close to the destination
            bool nearToDestination = false;
            if (Utility.GreatCircleDistance(currentPosition, destination) <= closeDistanceMetres)
            {
                autoControlPortThrust = closeDistanceThrust;
                autoControlStarboardThrust = closeDistanceThrust;
                nearToDestination = true;
            }
            else
            {
                autoControlPortThrust = longDistanceThrust;
                autoControlStarboardThrust = longDistanceThrust;
            }

            // Enter the navigation loop. This is a blocking call to ensure that the vehicle does not
            // get a new set of dive commands half-way through navigating to its destination
            while (!DestinationReached(currentPosition, destination) && !autoNavigationAborted)
            {
                // Switches to the slow thrust only once, on first coming within 25 m, and never
                // switches back.
                if(Utility.GreatCircleDistance(currentPosition,destination) <= closeDistanceMetres && !nearToDestination)
                {
                    autoControlPortThrust = closeDistanceThrust;
                    autoControlStarboardThrust = closeDistanceThrust;
                    nearToDestination = true;
                }

                currentPosition = status.Position.GetCurrentLatLonPosE3();
                headingToTarget = GetHeadingToTarget(currentPosition, destination);
                LockSpecificHeadingVideoRaySpecific((short)headingToTarget);
                Thread.Sleep(200);
            }
            // Only the auto thrust is cleared; depth stays locked after the loop ends.
            autoControlPortThrust = 0;
            autoControlStarboardThrust = 0;

            // Finished navigating, reenable mouse heading control.
            UnlockHeading();
        }

        private bool DestinationReached(EVector3D source, EVector3D target)
        {
            double distance = Utility.GreatCircleDistance(source, target);
            // A distance at or under 2.0 counts as arrived.
            return ((distance <= 2.0) && (distance >= -2.0));
        }

        private double GetHeadingToTarget(EVector3D source, EVector3D target)
        {
            EVector3D Delta = target - source;
            // Converts radians to degrees. Delta is target minus source, so for example a target
            // due +Y of the source gives atan2(0, d), which is 0 degrees.
            double headingToTarget = Math.Atan2(Delta.X, Delta.Y) * 57.29577951308232;
            if (headingToTarget < 0)
            {
                //The gyro class gets confused with negative numbers
                headingToTarget = 360.0 + headingToTarget;
            }
            return headingToTarget;
        }
        #endregion

        #region Status

        /// <summary>
        /// Returns the Video Ray Status Object
        /// </summary>
        /// <returns>A Video Ray Status Object, containing all information about the state of the VR</returns>
        public PRO4ROVStatus GetStatus()
        {
            return status;
        }
        #endregion

        #region Close
        public bool TurnOff()
        {
            try
            {
                // The loop is stopped first, and the stop request is sent after its last pass, past
                // the gap that pass started, so no thrust follows it.
                StopLooping();
                lock (loopLock)
                {
                    timeOfLastRequest = DateTime.MinValue;
                    HandleRequest("movement", ROV_REQUESTS.NO_MOVEMENT, false);
                }
                HandleRequest("illumination", ROV_REQUESTS.LIGHT_OFF, false);
                CloseCommunication();
            }
            catch (Exception e)
            {
                return false;
            }
            // Successfully Turned off
            return true;
        }
        #endregion

        #region Serialization

        public string ToSerializationString()
        {
            // Only the port name and the open flag are written, in that order, as two
            // comma-separated fields.
            return string.Join(",", Port, IsSerialCommunicationOpen);
        }
        /// <summary>
        /// Builds a new VideoRay without opening it, so the restored flag does not mean a port is
        /// open; fewer than two fields throws IndexOutOfRangeException.
        /// </summary>
        public VideoRay FromSerializationString(string serializationString)
        {
            string[] arguments = serializationString.Split(',');
            string Port = arguments[0];
            bool isSerialCommunicationOpen = Utility.Convert.StringToBool(arguments[1]);
            VideoRay VR = new VideoRay();
            VR.Port = Port;
            VR.IsSerialCommunicationOpen = isSerialCommunicationOpen;
            return VR;
        }
        #endregion
    }

    class WaypointPosition
    {
        public double Latitude;
        public double Longitude;
        public double Depth;

        public WaypointPosition(double latitude, double longitude, double depth)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Depth = depth;
        }
    }
}
