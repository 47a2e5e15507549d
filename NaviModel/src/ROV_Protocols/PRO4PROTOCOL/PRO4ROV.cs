using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Handlers;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Helper_Classes;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV_Information;

using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL
{
    internal class PRO4ROV
    {
        public bool IsSerialCommunicationOpen;

        static internal PRO4ROVStatus Status = new PRO4ROVStatus();

        public bool IsDepthLocked;
        public bool IsHeadingLocked;

        /// <summary>The serial port that the communication is active on.</summary>
        public string Port = "";

        // User thrust is total thrust inputted by the user
        public short UserPortThrust;
        public short UserStarboardThrust;
        public short UserVerticalThrust;

        public int MaxThrusterPower = 60;

        // PID thrust is thrust modification made by the PID controllers
        private short pidControllerPortThrust;
        private short pidControllerStarboardThrust;
        private short pidControllerVerticalThrust;

        // Auto thrust is the thrust modification made for constant distance observations
        private short autoControlPortThrust;
        private short autoControlStarboardThrust;
        private short autoControlVerticalThrust;

        // Final thrust that is sent over a request is a combination of the above thrust values
        private short actualPortThrust;
        private short actualStarboardThrust;
        private short actualVerticalThrust;

        private bool autoNavigationEnabled;

        public DateTime timeOfLastRequest = DateTime.Now;

        // Control constants
        private const int timeBetweenRequestHandlingMilliseconds = 20;
        private bool isPollingSensor = false;
        private bool keepPollingSensor = false;
        private const double secondsBeforePolling = 0.5;
        private const int timeBetweenPollMilliseconds = 50;

        private const double closeDistanceMeters = 25;
        private const short closeDistanceThrust = 20;
        private const short longDistanceThrust = 50;

        private bool autoNavigationAborted;

        SerialCommunication serialCommunication;

        public PIDController HeadingController;
        public PIDController DepthController;

        Thread runThread;
        private readonly object loopLock = new object();
        // Set up run thread for background cycling requests
        BackgroundWorker runWorker;

        /// <summary>An array that holds the request bytes for a thrust request.</summary>
        byte[] runThrustRequest = new byte[14];

        public double PidTargetHeading = 0; // nord
        public double pidTargetDepth = 0; // should indeed start at zero.

        public enum ROV_REQUESTS
        {
            MOVE_FORWARD,
            MOVE_BACKWARD,
            TURN_RIGHT_HARD,
            TURN_LEFT_HARD,
            TURN_RIGHT_SOFT,
            TURN_LEFT_SOFT,
            MOVE_FORWARD_RIGHT,
            MOVE_FORWARD_LEFT,
            MOVE_BACKWARD_RIGHT,
            MOVE_BACKWARD_LEFT,
            ASCEND,
            DESCEND,
            NO_MOVEMENT,
            LIGHT_UP,
            LIGHT_DOWN,
            LIGHT_ON,
            LIGHT_OFF,
            MANIP_OPEN,
            MANIP_CLOSE,
            MANIP_STATIONARY,
            LOCK_CURRENT_DEPTH,
            LOCK_SPECIFIC_DEPTH,
            UNLOCK_DEPTH,
            LOCK_CURRENT_HEADING,
            LOCK_SPECIFIC_HEADING,
            UNLOCK_HEADING,
            EMPTY,
            CSR_GRAB,
            RESET
        }

        byte[] emptyRequest = { 0xFA, 0xAF, 0x01, 0x04, 0x00, 0x00, 0x50, 0x00 };

        RequestPropulsionPayload requestThrustPayload = new RequestPropulsionPayload();

        public PRO4ROV()
        {
        }

        /// <summary>Checks that a connection to the ROV exists.</summary>
        /// <returns>If the ROV is found.</returns>
        public bool Exists()
        {
            // This is true whenever any serial port is present, whether or not the ROV is attached
            // to it.
            if (SerialCommunication.GetSerialPorts().Length == 0)
                return false;
            return true;
        }

        /// <summary>Initializes the ROV components to a known state (i.e. sets status to zero).</summary>
        public bool InitializeComponents()
        {
            try
            {
                serialCommunication = new SerialCommunication();
                serialCommunication.ResponseParsed += SerialCommunicationTemp_ResponseParsed;

                ////////// HEADING CONTROLLER
                // Second constructor is specifically for keeping a set heading
                HeadingController = new PIDController(
                    1.0,
                    0.2,
                    0.2,
                    360,
                    0,
                    50,
                    -50,
                    5,
                    0,
                    GetHeading,
                    GetPIDTargetHeading,   // Heading I want to keep
                    SetSternThrusterPower,
                    PIDController.PID_TYPE.HEADING_HOLDER);

                ////////// DEPTH CONTROLLER
                DepthController = new PIDController(
                    2.2,
                    0.3,
                    0.2,
                    50000,
                    0,
                    100,
                    -100,
                    0,
                    35,
                    GetDepth,
                    GetTargetDepth,
                    SetVerticalThrusterPower,
                    PIDController.PID_TYPE.DEPTH_HOLDER);

                //////////////////////////////////////////////////////////

                runThrustRequest[0] = 0xFA;
                runThrustRequest[1] = 0xAF;
                runThrustRequest[2] = 0x01;
                runThrustRequest[3] = 0x04;
                runThrustRequest[4] = 0x00;
                runThrustRequest[5] = 0x06;
                runThrustRequest[6] = 0x56;

                // Always opens the first port listed; with no ports the index throws and the catch
                // returns false, leaving the controllers built but nothing open.
                OpenCommunication(SerialCommunication.GetSerialPorts()[0]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>Gets the serial ports that are available.</summary>
        /// <returns>A list of active serial port on the system</returns>
        public string[] GetSerialPorts()
        {
            string[] ports = SerialCommunication.GetSerialPorts();
            // With no ports, the result holds a single message string instead of being empty, so
            // callers cannot use the length to detect that case.
            if (ports.Length == 0)
                return new string[1] { "No serial ports detected." };
            return ports;
        }

        /// <summary>If the communication to the ROV is established.</summary>
        /// <returns>If the communication to the ROV is established.</returns>
        public bool Connected()
        {
            return serialCommunication.IsOpen();
        }

        /// <summary>Opens communication to the ROV.</summary>
        /// <returns>If communication was opened successfully.</returns>
        public bool OpenCommunication(string port)
        {
            if (Connected())
                return false;
            Port = port;
            IsSerialCommunicationOpen = serialCommunication.Open(port, 115200);
            return IsSerialCommunicationOpen;
        }

        /// <summary>Closes the communication to the ROV.</summary>
        /// <returns>If communication was successfuly closed.</returns>
        public bool CloseCommunication()
        {
            // Close returns success, so the open flag is its inverse.
            IsSerialCommunicationOpen = !serialCommunication.Close();
            return !IsSerialCommunicationOpen;
        }

        /// <summary>Starts the external thread that controls regular requests.</summary>
        public void StartLooping()
        {
            runWorker = new BackgroundWorker();
            runWorker.WorkerSupportsCancellation = true;
            runWorker.DoWork += (sender, args) =>
            {
                while (!runWorker.CancellationPending)
                {
                    lock (loopLock)
                    {
                        if (runWorker.CancellationPending)
                            break;
                        Loop();
                    }
                    // 140 / 4 is integer division, giving a 35 ms pause, the same period as Run.
                    Thread.Sleep(140 / 4);
                }
            };
            runWorker.RunWorkerCompleted += (sender, args) =>
            {
                Console.WriteLine("Loop thread killed");
            };
            runWorker.RunWorkerAsync();
        }

        private void Loop()
        {
            // Order matters: inputs are combined before they are clamped and sent, and the request
            // time is stamped only after the write.
            CombineThrustInputs();
            ClampThrusterValues();
            DoThrust();
            timeOfLastRequest = DateTime.Now;
        }

        /// <summary>Stops the external thread that controls regular requests.</summary>
        public void StopLooping()
        {
            if (runWorker == null)
                return;
            runWorker.CancelAsync();
        }

        /// <summary>Stops the ROV from sending and receiving requests.</summary>
        public void Stop()
        {
            // The BackgroundWorker loop started by StartLooping is stopped through TurnOff, which
            // calls StopLooping; a Run thread, if any, is aborted after it.
            if (runThread == null && runWorker == null)
                return;
            TurnOff();
            runThread?.Abort();
            runThread = null;
        }

        private void Run()
        {
            while (true)
            {
                CombineThrustInputs();
                ClampThrusterValues();
                DoThrust();
                timeOfLastRequest = DateTime.Now;
                Thread.Sleep(35);
            }
        }

        /// <summary>Fetches the current heading.</summary>
        /// <returns>The current heading.</returns>
        private double GetHeading()
        {
            return Status.Attitude.Heading;
        }

        /// <summary>Fetches the current target heading that the PID controller is controlling against.</summary>
        /// <returns>The current target heading.</returns>
        private double GetPIDTargetHeading()
        {
            return PidTargetHeading;
        }

        /// <summary>Set the sternport and starboard thruster power based on the input thrust power.</summary>
        /// <param name="thrustPower">Thruster power modification.</param>
        private void SetSternThrusterPower(double thrustPower)
        {
            // Port and starboard get opposite signs so the heading correction turns the ROV in
            // place without adding forward thrust; for example an output of 12 gives port 12 and
            // starboard -12.
            pidControllerPortThrust = (short)thrustPower;
            pidControllerStarboardThrust = (short)(-thrustPower);
        }

        /// <summary>Get the current depth from current ROV status.</summary>
        /// <returns>The depth of the ROV in mBar.</returns>
        private double GetDepth()
        {
            return Status.Position.MBar;
        }

        /// <summary>Returns the target depth that the depth controller should keep the ROV at.</summary>
        private double GetTargetDepth()
        {
            return pidTargetDepth;
        }

        /// <summary>Sets the vertical thruster power based on the depth controller computations.</summary>
        /// <param name="thrusterPower"></param>
        private void SetVerticalThrusterPower(double thrusterPower)
        {
            // The sign is inverted, so a positive depth controller output becomes negative
            // vertical thrust.
            pidControllerVerticalThrust = (short)(-thrusterPower);
        }

        /// <summary>Combines all thrust inputs into the actual thrust input to be sent to the ROV.</summary>
        private void CombineThrustInputs()
        {
            // While auto navigation runs, user thrust is left out entirely, so stick input cannot
            // fight the route; only PID and auto thrust reach the thrusters.
            if (autoNavigationEnabled)
            {
                // Sums are cast to short with no limit applied here, and ClampThrusterValues
                // leaves them unchanged, so the ROV receives whatever the three sources add up to.
                actualPortThrust = (short)(pidControllerPortThrust + autoControlPortThrust);
                actualStarboardThrust = (short)(pidControllerStarboardThrust + autoControlStarboardThrust);
                actualVerticalThrust = (short)(pidControllerVerticalThrust + autoControlVerticalThrust);
            }
            else
            {
                actualPortThrust = (short)(UserPortThrust + pidControllerPortThrust + autoControlPortThrust);
                actualStarboardThrust = (short)(UserStarboardThrust + pidControllerStarboardThrust + autoControlStarboardThrust);
                actualVerticalThrust = (short)(UserVerticalThrust + pidControllerVerticalThrust + autoControlVerticalThrust);
            }
        }

        private void ClampThrusterValues()
        {
        }

        /// <summary>Sends a thrust request to the ROV and updates the status.</summary>
        private void DoThrust()
        {
            requestThrustPayload.TripleThrusterRequest(actualPortThrust, actualStarboardThrust, actualVerticalThrust);
            // The six thrust payload bytes go at offsets 7 to 12, after the seven header bytes set
            // in InitializeComponents, and the checksum fills the last of the 14 bytes; a payload
            // longer than six bytes would not fit this buffer.
            Buffer.BlockCopy(requestThrustPayload.Data, 0, runThrustRequest, 7, 6);
            runThrustRequest[13] = requestThrustPayload.Checksum;
            serialCommunication.Write(runThrustRequest, runThrustRequest.Length);
        }

        /// <summary>Handle a single request with the given arguments.</summary>
        /// <param name="handlerType">The type of handler that the request is going to impact.</param>
        /// <param name="rovRequest">The request that should be sent to the ROV.</param>
        /// <param name="rovRespond">Whether or not the ROV should try to respond or not.</param>
        private void HandleRequest(string handlerType, ROVCommunication.ROV_REQUESTS rovRequest, bool rovRespond = true)
        {
            byte[] request = CommunicationHandler.GetCommunicationRequestHandler(handlerType, rovRequest).HandleRequest(rovRespond);
            serialCommunication.Write(request, request.Length);
            timeOfLastRequest = DateTime.Now;
        }

        /// <summary>Turns the lights up one level of brightness.</summary>
        public void TurnLightsUp()
        {
            HandleRequest("illumination", ROVCommunication.ROV_REQUESTS.LIGHT_UP);
        }


        /// <summary>Turns the lights down one level of brightness.</summary>
        public void TurnLightsDown()
        {
            HandleRequest("illumination", ROVCommunication.ROV_REQUESTS.LIGHT_DOWN);
        }


        /// <summary>Turns the lights on.</summary>
        public void TurnLightsOn()
        {
            HandleRequest("illumination", ROVCommunication.ROV_REQUESTS.LIGHT_ON);
        }


        /// <summary>Turns the lights off.</summary>
        public void TurnLightsOff()
        {
            HandleRequest("illumination", ROVCommunication.ROV_REQUESTS.LIGHT_OFF);
        }


        /// <summary>Locks the current depth of the ROV automatically.</summary>
        /// <remarks>
        /// Old VideoRay commands do not support this. However new ones allow for it and the protocol supports it.
        /// However, the cRio doesn't know how to deal with setting that value, so a later command for updating the firmware would need to be established.
        /// </remarks>
        public void LockCurrentDepth()
        {
            LockCurrentDepthVideoRaySpecific();
        }


        /// <summary>Locks the current depth of the ROV automatically.</summary>
        public void LockCurrentDepthVideoRaySpecific()
        {
            // Depth in mBar is truncated to a short and sent little-endian on this platform;
            // values beyond the short range wrap.
            byte[] ratData = BitConverter.GetBytes((short)Status.Position.MBar);
            byte ratChecksum = Utility.Checksum(ratData, ratData.Length);
            // Eight bytes of framing around the data: seven header bytes before it and one
            // checksum byte after it, so two data bytes give a 10-byte request.
            byte[] ratRequest = new byte[8 + ratData.Length];
            ratRequest[0] = 0xFA;
            ratRequest[1] = 0xAF;
            ratRequest[2] = 0x01;
            ratRequest[3] = 0x04;
            ratRequest[4] = 0x0B;
            ratRequest[5] = 0x02;
            ratRequest[6] = 0x59;
            Buffer.BlockCopy(ratData, 0, ratRequest, 7, ratData.Length);
            ratRequest[ratRequest.Length - 1] = ratChecksum;
            serialCommunication.Write(ratRequest, ratRequest.Length);
            IsDepthLocked = true;
        }


        /// <summary>Locks the depth to the provided depth.</summary>
        /// <param name="depthToLock">Depth to lock. Units are serialized depth sensor data.</param>
        /// <remarks>
        /// Old VideoRay commands do not support this. However new ones allow for it and the protocol supports it.
        /// However, the cRio doesn't know how to deal with setting that value, so a later command for updating the firmware would need to be established.
        /// </remarks>
        public void LockSpecificDepth(double depthToLock)
        {
            LockSpecificDepthVideoRaySpecific((short)depthToLock);
        }


        /// <summary>Locks the depth to the provided depth.</summary>
        /// <param name="depthToLock">Depth to lock. Units are serialized depth sensor data.</param>
        public void LockSpecificDepthVideoRaySpecific(short depthToLock)
        {
            byte[] ratData = BitConverter.GetBytes(depthToLock);
            byte ratChecksum = Utility.Checksum(ratData, ratData.Length);
            byte[] ratRequest = new byte[] { 0xFA, 0xAF, 0x01, 0x04, 0x0B, 0x02, 0x59, ratData[0], ratData[1], ratChecksum };
            serialCommunication.Write(ratRequest, ratRequest.Length);
            IsDepthLocked = true;
        }


        /// <summary>Locks the current heading of the ROV automatically.</summary>
        /// <remarks>
        /// Old VideoRay commands do not support this. However new ones allow for it and the protocol supports it.
        /// However, the cRio doesn't know how to deal with setting that value, so a later command for updating the firmware would need to be established.
        /// </remarks>
        public void LockCurrentHeading()
        {
            LockCurrentHeadingVideoRaySpecific();
        }


        /// <summary>Locks the current heading of the ROV automatically.</summary>
        public void LockCurrentHeadingVideoRaySpecific()
        {
            byte[] ratData = BitConverter.GetBytes((short)Status.Attitude.Heading);
            byte ratChecksum = Utility.Checksum(ratData, ratData.Length);
            byte[] ratRequest = new byte[] { 0xFA, 0xAF, 0x01, 0x04, 0x0D, 0x02, 0x5F, ratData[0], ratData[1], ratChecksum };
            // The array initializer already holds the data and checksum, so these two steps write
            // the same values again.
            Buffer.BlockCopy(ratData, 0, ratRequest, 7, ratData.Length);
            ratRequest[ratRequest.Length - 1] = ratChecksum;
            serialCommunication.Write(ratRequest, ratRequest.Length);
            IsHeadingLocked = true;
        }


        /// <summary>Locks the heading to the provided heading.</summary>
        /// <param name="headingToLock">Heading to lock. Units are serialized heading sensor data.</param>
        /// <remarks>
        /// Old VideoRay commands do not support this. However new ones allow for it and the protocol supports it.
        /// However, the cRio doesn't know how to deal with setting that value, so a later command for updating the firmware would need to be established.
        /// </remarks>
        public void LockSpecificHeading(double headingToLock)
        {
            LockSpecificHeadingVideoRaySpecific((short)headingToLock);
        }


        /// <summary>Locks the heading to the provided heading.</summary>
        /// <param name="headingToLock">Heading to lock. Units are serialized heading sensor data.</param>
        public void LockSpecificHeadingVideoRaySpecific(short headingToLock)
        {
            byte[] ratData = BitConverter.GetBytes(headingToLock);
            byte ratChecksum = Utility.Checksum(ratData, ratData.Length);
            byte[] ratRequest = new byte[] { 0xFA, 0xAF, 0x01, 0x04, 0x0D, 0x02, 0x5F, ratData[0], ratData[1], ratChecksum };
            Buffer.BlockCopy(ratData, 0, ratRequest, 7, ratData.Length);
            ratRequest[ratRequest.Length - 1] = ratChecksum;
            serialCommunication.Write(ratRequest, ratRequest.Length);
            IsHeadingLocked = true;
            timeOfLastRequest = DateTime.Now;
        }


        /// <summary>Unlocks the depth of the ROV.</summary>
        public void UnlockDepth()
        {
            // For newer Newton versions with depth hold
            DepthController.TurnPIDControllerOff();

            // For older Newton version without depth hold
            byte[] ratRequest = { 0xFA, 0xAF, 0x01, 0x04, 0x0B, 0x02, 0x59, 0xFF, 0xFF, 0x00 };
            serialCommunication.Write(ratRequest, ratRequest.Length);
            IsDepthLocked = false;
        }


        /// <summary>Unlocks the heading of the ROV.</summary>
        public void UnlockHeading()
        {
            // For newer Newton versions with heading hold
            HeadingController.TurnPIDControllerOff();

            // For older Newton versions without depth hold
            byte[] ratRequest = { 0xFA, 0xAF, 0x01, 0x04, 0x0D, 0x02, 0x5F, 0xFF, 0xFF, 0x00 };
            serialCommunication.Write(ratRequest, ratRequest.Length);
            IsHeadingLocked = false;
        }


        /// <summary>Opens the ROV manipulator in a slightly less vulgar way.</summary>
        public void OpenManipulator()
        {
            HandleRequest("manipulator", ROVCommunication.ROV_REQUESTS.MANIP_OPEN);
        }


        /// <summary>Closes the ROV manipulator in a slightly less vulgar way.</summary>
        public void CloseManipulator()
        {
            HandleRequest("manipulator", ROVCommunication.ROV_REQUESTS.MANIP_CLOSE);
        }


        /// <summary>Holds the ROV manipulator stationary.</summary>
        public void StationaryManipulator()
        {
            HandleRequest("manipulator", ROVCommunication.ROV_REQUESTS.MANIP_STATIONARY);
        }


        /// <summary>Starts polling the ROV for the sensor data.</summary>
        public void StartPollingSensor()
        {
            // The flag is set on the calling thread before the poller starts, so a second call
            // returns at once instead of starting another thread.
            if (isPollingSensor)
                return;
            isPollingSensor = true;
            Thread pollSensorThread = new Thread(PollSensor) {Name = "VideoRay Sensor Poller"};
            pollSensorThread.Start();
        }

        /// <summary>Loops indefinitely until told to stop polling for the sensor data.</summary>
        private void PollSensor()
        {
            keepPollingSensor = true;
            while (keepPollingSensor)
            {
                // This only refreshes the timestamp once 0.5 s passes with no request; it sends
                // nothing itself.
                if ((DateTime.Now - timeOfLastRequest).TotalSeconds > secondsBeforePolling)
                {
                    timeOfLastRequest = DateTime.Now;
                }
                Thread.Sleep(timeBetweenPollMilliseconds);
            }
        }

        /// <summary>Tells the sensor polling loop to stop.</summary>
        public void StopPollingSensor()
        {
            keepPollingSensor = false;
            isPollingSensor = false;
        }

        private void SerialCommunicationTemp_ResponseParsed(byte id, byte flags, byte csrAddress, byte length, byte deviceType, byte[] payloadData)
        {
            ResponsePayload response;
            if (ResponseIsDeviceSpecific(flags))
            {
                response = ResponsePayload.GetDeviceSpecificResponsePayload(flags, deviceType, payloadData);
            }
            else
            {
                response = ResponsePayload.GetCustomResponsePayload(csrAddress, deviceType, payloadData);
            }
            response.ProcessResponse();
        }

        private bool ResponseIsDeviceSpecific(byte flags)
        {
            // Bit 0x80 clear in the flags selects a device-specific payload; set, the CSR address
            // chooses a custom payload.
            return ((flags & 0x80) == 0);
        }

        /// <summary>Navigates to a specific distance at the current depth. Currently assumes the current heading is correct to the destination.</summary>
        /// <param name="destination">Destination position in (line, number) that the ROV will try navigate to.</param>
        private void Navigate2Waypoint(EVector3D destination)
        {
            // Safety unlock before potentially playing with locking
            UnlockDepth();
            UnlockHeading();

            // The position is read once before the loop; the loop condition checks that value and
            // refreshes it only at the end of each pass.
            EVector3D currentPosition = Status.Position.GetCurrentLatLonPosE3();
            if (DestinationReached(currentPosition, destination))
                return;

            LockCurrentDepthVideoRaySpecific();

            double requiredHeading = GetHeadingOfTarget(currentPosition, destination);
            LockSpecificHeading(requiredHeading);
            // The fixed 2.5 s wait blocks this thread and ignores abort requests while it runs.
            Thread.Sleep(2500);     // Give the ROV time to rotate

            bool acceptableProximity = false;
            // Within 25 m both side thrusters use 20 instead of 50; the flag ensures the switch to
            // slow thrust happens only once per leg.
            if (Utility.GreatCircleDistance(currentPosition, destination) <= closeDistanceMeters)
            {
                autoControlPortThrust = closeDistanceThrust;
                autoControlStarboardThrust = closeDistanceThrust;
                acceptableProximity = true;
            }
            else
            {
                autoControlPortThrust = longDistanceThrust;
                autoControlStarboardThrust = longDistanceThrust;
            }
            while (!DestinationReached(currentPosition, destination))
            {
                if (autoNavigationAborted) break;
                if (Utility.GreatCircleDistance(currentPosition, destination) <= closeDistanceMeters && !acceptableProximity)
                {
                    autoControlPortThrust = closeDistanceThrust;
                    autoControlStarboardThrust = closeDistanceThrust;
                    acceptableProximity = true;
                }
                currentPosition = Status.Position.GetCurrentLatLonPosE3();
                requiredHeading = GetHeadingOfTarget(currentPosition, destination);
                LockSpecificHeading(requiredHeading);
                Thread.Sleep(250);
            }

            // Reset auto thrust controls after we've finished our journey
            autoControlPortThrust = 0;
            autoControlStarboardThrust = 0;

            // Reset heading to original when we stop navigation for safety
            UnlockHeading();
        }

        /// <summary>Checks to see if the destination has been reached or not.</summary>
        /// <param name="source">The source position.</param>
        /// <param name="target">The postion of the destination.</param>
        /// <returns>If the target has been reached.</returns>
        private bool DestinationReached(EVector3D source, EVector3D target)
        {
            double distance = Utility.GreatCircleDistance(source, target);
            // A great-circle distance is never negative, so in practice this tests for 2 m or
            // less.
            return distance <= 2 && distance >= -2;
        }

        /// <summary>Gets the heading of a target position with respect to a source position.</summary>
        /// <param name="source">The source position.</param>
        /// <param name="target">The position of the destination.</param>
        /// <returns>The heading of the target.</returns>
        private double GetHeadingOfTarget(EVector3D source, EVector3D target)
        {
            EVector3D direction = target - source;
            // Atan2(X, Y) measures the angle from the Y axis toward X, giving a compass-style
            // heading; a negative result is moved into 0 to 360, so -90 becomes 270.
            double heading = Math.Atan2(direction.X, direction.Y);
            heading *= (180 / Math.PI);
            if (heading < 0)
                heading += 360;
            return heading;
        }

        /// <summary>Navigates to a specific distance at the current depth. Currently assumes the current heading is correct to the destination.</summary>
        /// <param name="destination">Destination position in (line, number) that the ROV will try navigate to.</param>
        public void StartNavigating2Destination(Vector destination)
        {
            // Only one navigation task runs at a time; the flag is set here, before the thread
            // starts, so a quick second call is ignored.
            if (autoNavigationEnabled)
                return;
            autoNavigationAborted = false;
            autoNavigationEnabled = true;
            Thread navigationThread = new Thread(() => { Navigate2Destination(destination); });
            navigationThread.Start();
        }

        /// <summary>Navigates to a specific distance at the current depth. Currently assumes the current heading is correct to the destination.</summary>
        /// <param name="destination">Destination position in (latitude, longitude) that the ROV will try navigate to.</param>
        private void Navigate2Destination(Vector destination)
        {
            // Safety unlock before potentially playing with locking
            UnlockDepth();
            UnlockHeading();

            Vector currentPosition = Status.Position.GetCurrentLatitudeLongitudePosition();
            if (DestinationReachedLatLon(destination, currentPosition))
            {
                autoNavigationEnabled = false;
                return;
            }

            LockCurrentDepthVideoRaySpecific();

            // Here the first argument is the target and the second is the current position,
            // matching the Vector overload's parameter order.
            double requiredHeading = GetHeadingOfTarget(destination, currentPosition);
            LockSpecificHeading(requiredHeading);
            Thread.Sleep(2500);     // Give the ROV time to rotate

            bool acceptableProximity = false;
            if (Utility.GreatCircleDistance(currentPosition, destination) <= closeDistanceMeters)
            {
                autoControlPortThrust = closeDistanceThrust;
                autoControlStarboardThrust = closeDistanceThrust;
                acceptableProximity = true;
            }
            else
            {
                autoControlPortThrust = longDistanceThrust;
                autoControlStarboardThrust = longDistanceThrust;
            }
            while (!DestinationReachedLatLon(destination, currentPosition))
            {
                if (autoNavigationAborted) break;
                if (Utility.GreatCircleDistance(currentPosition, destination) <= closeDistanceMeters && !acceptableProximity)
                {
                    autoControlPortThrust = closeDistanceThrust;
                    autoControlStarboardThrust = closeDistanceThrust;
                    acceptableProximity = true;
                }
                currentPosition = Status.Position.GetCurrentLatitudeLongitudePosition();
                requiredHeading = GetHeadingOfTarget(destination, currentPosition);
                LockSpecificHeading(requiredHeading);
                Thread.Sleep(250);
            }

            // Reset auto thrust controls after we've finished our journey
            autoControlPortThrust = 0;
            autoControlStarboardThrust = 0;

            // Reset heading to original when we stop navigation for safety
            UnlockDepth();
            UnlockHeading();
            // The flag is cleared at every exit from this method, so StartNavigating2Destination
            // accepts a new request afterwards.
            autoNavigationEnabled = false;
        }

        private double GetHeadingOfTarget(Vector targetPosition, Vector currentPosition)
        {
            Vector direction = targetPosition - currentPosition;
            double heading = Math.Atan2(direction.X, direction.Y);
            heading *= (180 / Math.PI);
            if (heading < 0)
                heading += 360;
            return heading;
        }

        public void NavigateRoute(List<Vector> route)
        {
            foreach (var destination in route)
            {
                // Abort is checked only between legs; each leg also stops early on its own when
                // the abort flag is set.
                if (autoNavigationAborted)
                    return;
                // Each leg clears autoNavigationEnabled when it ends, so it is set again before
                // every leg.
                autoNavigationEnabled = true;
                Navigate2Destination(destination);
            }
        }

        private void NavigateRoute(string nmeaString)
        {

        }

        public void ObservePoint(Vector circleCenter, double radius)
        {
            if (autoNavigationEnabled)
                return;
            autoNavigationAborted = false;
            autoNavigationEnabled = true;
            // Sixteen points put one every 22.5 degrees, starting at angle 0 on the +X side of the
            // centre; the circle is built from plain X and Y offsets.
            var circlePoints = DivideCircleIntoNPoints(circleCenter, radius, 16);
            var closestPointInCircle = GetClosestPoint(circlePoints);
            Navigate2Destination(closestPointInCircle);
            autoNavigationEnabled = true;
            Observe(circleCenter, radius, closestPointInCircle, circlePoints);
            // Observe returns only after an abort, so this call blocks the caller until
            // AbortAutoNavigation is called from another thread.
            autoNavigationEnabled = false;
        }

        private Vector[] DivideCircleIntoNPoints(Vector circleCenter, double radius, int n)
        {
            var points = new Vector[n];
            for (int i = 0; i < n; i++)
            {
                // Degrees are converted to radians; for n = 16, point i = 4 is at 90 degrees, that
                // is pi/2.
                double angle = i * (360.0 / n) * (Math.PI / 180);
                double x = circleCenter.X + radius * Math.Cos(angle);
                double y = circleCenter.Y + radius * Math.Sin(angle);
                points[i] = new Vector(x, y, circleCenter.Z);
            }
            return points;
        }

        private Vector GetClosestPoint(Vector[] points)
        {
            var currentPosition = Status.Position.GetCurrentLatitudeLongitudePosition();
            var closestPoint = points[0];
            // The first point is the fallback; with an empty array points[0] throws before the
            // loop runs.
            double minDistance = double.MaxValue;
            for (int i = 0; i < points.Length; i++)
            {
                double distance = Utility.SquaredDistanceBetweenTwoPoints(currentPosition, points[i]);
                if (distance < minDistance)
                {
                    closestPoint = points[i];
                    minDistance = distance;
                }
            }
            return closestPoint;
        }

        private void Observe(Vector circleCenter, double radius, Vector startPoint, Vector[] points)
        {
            // IndexOf uses Vector equality; if the start point is not found, circling starts from
            // index 0.
            int indexOfPoint = Array.IndexOf(points, startPoint);
            if (indexOfPoint == -1)
                indexOfPoint = 0;
            // This loop leaves only on abort, and the abort flag stays set, so the lateral-thrust
            // loop that follows breaks on its first pass.
            while (true)
            {
                if (autoNavigationAborted) break;
                Vector nextPoint = GetNextPoint(ref indexOfPoint, points);
                ObservePointWithTargetPointAsHeading(circleCenter, nextPoint);
            }
            while (true)
            {
                if (autoNavigationAborted) break;
                ObservePointUsingLateralThrust(circleCenter);
            }
        }

        private Vector GetNextPoint(ref int indexOfCurrentPoint, Vector[] points)
        {
            // The index wraps to 0 after the last point, so the circle repeats with no end.
            indexOfCurrentPoint++;
            if (indexOfCurrentPoint >= points.Length)
            {
                indexOfCurrentPoint = 0;
                return points[indexOfCurrentPoint];
            }
            return points[indexOfCurrentPoint];
        }

        private void ObservePointWithTargetPointAsHeading(Vector circleCenter, Vector targetPosition)
        {
            UnlockHeading();
            var currentPosition = Status.Position.GetCurrentLatitudeLongitudePosition();
            HeadingController.TurnPIDControllerOn();
            // This inner loop does not check the abort flag, so an abort takes effect only once
            // the current point is reached.
            while (!DestinationReachedLatLon(targetPosition, currentPosition))
            {
                currentPosition = Status.Position.GetCurrentLatitudeLongitudePosition();
                LockSpecificHeading(GetHeadingOfTarget(targetPosition, currentPosition));
                Thread.Sleep(timeBetweenPollMilliseconds);
            }
            UnlockHeading();
        }

        private void ObservePointUsingLateralThrust(Vector circleCenter)
        {
            UnlockHeading();
            var currentPosition = Status.Position.GetCurrentLatitudeLongitudePosition();
            LockSpecificHeading(GetHeadingOfTarget(circleCenter, currentPosition));
            HeadingController.TurnPIDControllerOn();
            while (true)
            {
                if (autoNavigationAborted) break;
                currentPosition = Status.Position.GetCurrentLatitudeLongitudePosition();
                LockSpecificHeading(GetHeadingOfTarget(circleCenter, currentPosition));
                Thread.Sleep(timeBetweenPollMilliseconds);
            }
            UnlockHeading();
        }

        /// <summary>Checks to see if the destination has been reached or not.</summary>
        /// <returns>If the target has been reached.</returns>
        private bool DestinationReachedLatLon(Vector targetPosition, Vector currentPosition)
        {
            double distance = Utility.GreatCircleDistance(currentPosition, targetPosition);
            return distance <= 2 && distance >= -2;
        }

        /// <summary>Checks to see if the destination has been reached or not.</summary>
        /// <returns>If the target has been reached.</returns>
        private bool DestinationReachedEastingNorthing(Vector targetPosition, Vector currentPosition)
        {
            double distance = Utility.DistanceBetweenTwoPoints(targetPosition, currentPosition);
            return distance <= 2 && distance >= -2;
        }

        /// <summary>Recovers control of the PRO4ROV away from autonomous controls.</summary>
        public void AbortAutoNavigation()
        {
            autoNavigationAborted = true;
        }

        /// <summary>Fetches the PRO4ROV status.</summary>
        /// <returns></returns>
        public PRO4ROVStatus GetStatus()
        {
            return Status;
        }

        /// <summary>Safely turns the PRO4ROV off.</summary>
        public bool TurnOff()
        {
            try
            {
                // The loop is stopped and the stop request goes out first, with no response
                // expected, and the short pause lets it go out before the lights-off request and
                // before the port closes.
                StopLooping();
                lock (loopLock)
                {
                    HandleRequest("movement", ROVCommunication.ROV_REQUESTS.NO_MOVEMENT, false);
                }
                Thread.Sleep(25);
                HandleRequest("illumination", ROVCommunication.ROV_REQUESTS.LIGHT_OFF, false);
                CloseCommunication();
            }
            catch (Exception curEx)
            {
                Console.WriteLine(curEx.StackTrace);
                return false;
            }
            return true;
        }

        public void SendHandCraftedRequest(byte[] request)
        {
            serialCommunication.Write(request, request.Length);
        }

        public string ToSerializeString()
        {
            return string.Join(",", Port, IsSerialCommunicationOpen);
        }

        /// <summary>
        /// Builds a new, unconnected instance; the recorded open state is copied over but no port
        /// is opened. Fewer than two comma-separated fields throws.
        /// </summary>
        public PRO4ROV FromSerializeString(string serializeString)
        {
            var data = serializeString.Split(',');
            string port = data[0];
            bool isSerialCommunicationOpen = Utility.Convert.StringToBool(data[1]);
            return new PRO4ROV()
            {
                Port = port,
                IsSerialCommunicationOpen = isSerialCommunicationOpen
            };
        }


        /// <summary>
        /// Blocks the calling thread for 30 s, resending the single-thruster request every 50 ms;
        /// the running loop can still send its own thrust requests at the same time.
        /// </summary>
        public void ConstantVerticalThrust(short verticalThrust)
        {
            var requestThrustPayload = new RequestPropulsionPayload();
            requestThrustPayload.SingleThrusterRequest(4, verticalThrust);

            // The header's length field is the payload length minus one, which leaves out the
            // payload's last byte.
            byte[] header = Header.BuildRequestHeader(1, 4, requestThrustPayload.CSRAddress, (byte)(requestThrustPayload.ToByteArray().Length - 1)).ToByteArray();
            byte[] payload = requestThrustPayload.ToByteArray();

            byte[] request = new byte[header.Length + payload.Length];
            Buffer.BlockCopy(header, 0, request, 0, header.Length);
            Buffer.BlockCopy(payload, 0, request, header.Length, payload.Length);

            var stopWatch = DateTime.Now;
            while ((DateTime.Now - stopWatch).TotalSeconds < 30)
            {
                serialCommunication.Write(request, request.Length);
                Thread.Sleep(50);
            }
        }

        public void SetUserVerticalThrust(short verticalThrust)
        {
            UserVerticalThrust = verticalThrust;
        }
    }
}
