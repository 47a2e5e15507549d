/*
 * Drives a PRO4 vehicle over the serial link inherited from SerialCommunication. Outgoing frames
 * come from three paths: HandleRequest routes named requests through CommunicationHandler,
 * DoThrust and the lock methods fill fixed-layout frames by hand, and a poller thread sends
 * emptyRequest when the link is quiet. Most senders stamp the static timeOfLastRequest, which both
 * throttles HandleRequest and tells the poller when to send. A private state-machine parser can
 * turn incoming bytes into response payload objects. The navigation region loops on PRO4ROV.Status
 * to steer toward a waypoint.
 */
using System;
using System.Threading;

using NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Handlers;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information
{
    class ROVCommunication : SerialCommunication
    {
        /// <summary>
        /// These three are static, so every instance shares one thrust limit, one light level and
        /// one request clock. IlluminationHandler reads and writes Light directly.
        /// </summary>
        public static int MaxThrusterPower = 90;
        public static byte Light = 0x00;
        public static DateTime timeOfLastRequest = DateTime.Now;

        public enum LOCKER_ACTIONS
        {
            ASCEND,
            DESCEND,
            TURN_RIGHT_SOFT,
            TURN_LEFT_SOFT,
            NONE
        };

        public static LOCKER_ACTIONS LockerActionRequired = LOCKER_ACTIONS.NONE;
        public bool IsDepthLocked = false;
        public bool IsHeadingLocked = false;
        private PIDController headingController;
        private PIDController depthController;
        private Int16 pidControllerPortThrust = 0;
        private Int16 pidControllerStarboardThrust = 0;
        private Int16 pidControllerVerticalThrust = 0;
        private Int16 actualPortThrust = 0;
        private Int16 actualStarboardThrust = 0;
        private Int16 actualVerticalThrust = 0;
        /// <summary>
        /// Minimum gap that HandleRequest keeps between frames; requests that arrive sooner are
        /// dropped, not queued.
        /// </summary>
        private const int timeBetweenRequestHandlingMilliseconds = 17;
        /// <summary>
        /// Keep-alive frame that PollSensor writes unchanged.
        /// </summary>
        private byte[] emptyRequest = { 0xFA, 0xAF, 0x01, 0x04, 0x00, 0x00, 0x50, 0x00 };
        private bool isPolling = false;
        private bool keepPollingSensor;
        /// <summary>
        /// The poller writes only after this many idle seconds and checks every
        /// timeBetweenPollMilliseconds. A quiet link therefore gets a frame roughly every 0.5 to
        /// 0.55 s.
        /// </summary>
        private const double secondsBeforePolling = 0.5;
        /// <summary>
        /// Also used as the loop delay in Navigate2Waypoint and as the turn thrust value in
        /// AdjustHeading, so changing it changes both.
        /// </summary>
        private const int timeBetweenPollMilliseconds = 50;
        /// <summary>
        /// Reused frame for DoThrust: bytes 0-6 are the header set in Initialize, 7-12 the thrust
        /// data, and 13 the payload checksum.
        /// </summary>
        private byte[] runThrustRequest = new byte[14];
        /// <summary>
        /// Reused by every DoThrust call, so its Data holds the most recent thrust triple.
        /// </summary>
        private NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestPropulsionPayload requestPayload = new NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestPropulsionPayload();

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
            LOCK_DEPTH,
            UNLOCK_DEPTH,
            LOCK_HEADING,
            UNLOCK_HEADING,
            EMPTY,
            CSR_GRAB,
            RESET
        };

        /// <summary>
        /// Wires two PID controllers to this class's getters and setters and writes the fixed
        /// header of runThrustRequest. The header bytes are set only here, so DoThrust sends zeros
        /// in bytes 0-6 unless Initialize ran first.
        /// </summary>
        private void Initialize()
        {
            // The heading loop reads GetHeading, aims at GetTargetHeading and outputs through
            // SetSternThrusterPower. The depth loop below does the same with GetDepth,
            // GetTargetDepth and SetVerticalThrusterPower.
            headingController = new PIDController(1.0, 0.2, 0.2, 360, 0, 30, -30, 10, 0, GetHeading, GetTargetHeading, SetSternThrusterPower, PIDController.PID_TYPE.HEADING_HOLDER);
            depthController = new PIDController(1.0, 0.2, 0.2, 5000, 0, 30, -30, 10, 15, GetDepth, GetTargetDepth, SetVerticalThrusterPower, PIDController.PID_TYPE.DEPTH_HOLDER);

            runThrustRequest[0] = 0xFA;     //sync bytes
            runThrustRequest[1] = 0xAF;     //sync bytes
            runThrustRequest[2] = 0x01;     //flags 0x01 (non looping requests) 
            runThrustRequest[3] = 0x04;     //rov address / flags  0x04 rov destination
            runThrustRequest[4] = 0x00;     //CSR address
            runThrustRequest[5] = 0x06;     //length of payload
            // Worked check of the header XOR: FA ^ AF ^ 01 ^ 04 ^ 00 ^ 06 = 0x56.
            runThrustRequest[6] = 0x56;     //header checksum (XOR for all data in header)
        }

        private double GetHeading()
        {
            return PRO4ROV.Status.Attitude.Heading;
        }

        private double GetTargetHeading()
        {
            // Fixed target for the PID loop. The navigation region computes its bearing with the
            // GetTargetHeading(Vector) overload instead.
            return 90;
        }

        private void SetSternThrusterPower(double thrustPower)
        {
            // Port and starboard get equal and opposite values, and the casts truncate toward
            // zero: 20.7 gives port 20 and starboard -20.
            pidControllerPortThrust = (Int16)thrustPower;
            pidControllerStarboardThrust = (Int16)(-thrustPower);
        }

        private double GetDepth()
        {
            return PRO4ROV.Status.Position.Depth;
        }

        private double GetTargetDepth()
        {
            return 1000;
        }

        private void SetVerticalThrusterPower(double thrusterPower)
        {
            pidControllerVerticalThrust = (Int16)thrusterPower;
        }

        public void DoThrust()
        {
            // Sends the actual* thrust fields. The payload's six data bytes and its checksum are
            // copied into bytes 7-13 of the reused frame.
            requestPayload.TripleThrusterRequest(actualPortThrust, actualStarboardThrust, actualVerticalThrust);
            Buffer.BlockCopy(requestPayload.Data, 0, runThrustRequest, 7, 6);
            runThrustRequest[13] = requestPayload.Checksum;  //payload checksum (XOR for all data in payload section)
            // Unlike HandleRequest, this path ignores the 17 ms throttle and leaves
            // timeOfLastRequest unchanged.
            Write(runThrustRequest, runThrustRequest.Length);
        }

        public void HandleRequest(string handlerType, ROV_REQUESTS rovRequest, bool rovRespond = true)
        {
            // Within 17 ms of the last stamped frame from any path, the request is dropped
            // silently: no handler is built and nothing is written.
            if (((DateTime.Now - timeOfLastRequest).TotalMilliseconds > timeBetweenRequestHandlingMilliseconds))
            {
                // The string picks the handler. Only "illumination" builds a real request; other
                // names write NullHandler's single zero byte.
                CommunicationHandler handler = CommunicationHandler.GetCommunicationRequestHandler(handlerType, rovRequest);
                byte[] request = handler.HandleRequest(rovRespond);
                Write(request, request.Length);
                // The clock is stamped after the write even when Write returned false, so a failed
                // send still holds off the next request and the poller.
                timeOfLastRequest = DateTime.Now;
            }
        }

        public void LockCurrentDepth()
        {
        }

        public void LockCurrentHeading()
        {
        }

        public void LockSpecificDepth(Int16 depthToLock)
        {
            // BitConverter uses the machine's byte order. On a little-endian host 1000 becomes E8
            // 03, and those two bytes fill positions 7 and 8.
            byte[] numInBytes = BitConverter.GetBytes(depthToLock);
            byte checksum = Utility.Checksum(numInBytes, numInBytes.Length);

            byte[] depthMessage = new byte[10];
            depthMessage[0] = 0xFA;               //sync 0
            depthMessage[1] = 0xAF;               //sync 1
            depthMessage[2] = 0x01;               //flags 0x01 (non looping requests)
            depthMessage[3] = 0x04;               //rov address / flags bit 0 & 1 0x04 to rov     223 for yolink
            depthMessage[4] = 0x0B;               //CSR for lock depth
            depthMessage[5] = 0x02;               //payload length
            // Worked XOR: FA ^ AF ^ 01 ^ 04 ^ 0B ^ 02 = 0x59. The heading frame differs only in
            // CSR 0x0D, which gives 0x5F.
            depthMessage[6] = 0x59;               //header checksum (xor for all data in header)
            Buffer.BlockCopy(numInBytes, 0, depthMessage, 7, 2);
            depthMessage[9] = checksum;           //payload checksum
            Write(depthMessage, depthMessage.Length);
            // Set after Write whether or not the write succeeded.
            IsDepthLocked = true;
            timeOfLastRequest = DateTime.Now;
        }

        /// <summary>
        /// Same 10-byte layout as LockSpecificDepth, sent to CSR 0x0D with the heading as a 16-bit
        /// value.
        /// </summary>
        public void LockSpecificHeading(Int16 headingToLock)
        {
            byte[] numInBytes = BitConverter.GetBytes(headingToLock);
            byte checksum = Utility.Checksum(numInBytes, numInBytes.Length);

            byte[] headingMessage = new byte[10];
            headingMessage[0] = 0xFA;               //sync 0
            headingMessage[1] = 0xAF;               //sync 1
            headingMessage[2] = 0x01;               //flags 0x01 (non looping requests)
            headingMessage[3] = 0x04;               //rov address / flags bit 0 & 1 0x04 to rov     223 for yolink
            headingMessage[4] = 0x0D;               //CSR for lock heading
            headingMessage[5] = 0x02;               //payload length
            headingMessage[6] = 0x5F;               //header checksum (xor for all data in header)
            Buffer.BlockCopy(numInBytes, 0, headingMessage, 7, 2);
            headingMessage[9] = checksum;           //payload checksum
            Write(headingMessage, headingMessage.Length);
            IsHeadingLocked = true;
            timeOfLastRequest = DateTime.Now;
        }

        public void StartPollingSensor()
        {
            // isPolling keeps a second Start call from launching another poller while one is
            // running.
            if (!isPolling)
            {
                isPolling = true;
                // A new Thread is a foreground thread by default, so it keeps the process alive
                // until StopPollingSensor clears keepPollingSensor.
                Thread sensorPoller = new Thread(PollSensor) { Name = "VideoRay Sensor Poller" };
                sensorPoller.Start();
            }
        }

        private void PollSensor()
        {
            keepPollingSensor = true;
            while (keepPollingSensor)
            {
                if ((DateTime.Now - timeOfLastRequest).TotalSeconds > secondsBeforePolling)
                {
                    // Sends only when no stamped frame has gone out for 0.5 s, so steady command
                    // traffic suppresses the keep-alive.
                    Write(emptyRequest, emptyRequest.Length);
                    timeOfLastRequest = DateTime.Now;
                }
                Thread.Sleep(timeBetweenPollMilliseconds);
            }
        }

        public void StopPollingSensor()
        {
            // The poller sees the cleared flag at its next loop check, up to one 50 ms sleep
            // later.
            keepPollingSensor = false;
            isPolling = false;
        }

        #region ParseMethods
        private enum ROV_PARSER_STATES
        {
            UNSYNC,         //not synchronized
            SYNC,           //sync has finished, next step is to handle header
            HEADER,         //handle the header information
            PAYLOAD,        //depending on the header, expect certain number of bytes to
            XSUM            //check to see if the running checksum has come out properly
        };

        private ROV_PARSER_STATES parseState;

        private uint index;
        private byte checksum;
        private bool abort = false;

        /// <summary>
        /// Uses the same byte-at-a-time framing as SerialCommunication.Parse, but on a buffer and
        /// size limit passed in. The parser state stays in the fields above between calls. The
        /// header is rebuilt from the buffer on every byte, so its Length and Id are meaningful
        /// only once all seven header bytes are stored.
        /// </summary>
        private void Parse(byte data, byte[] responseBuffer, int maxSize)
        {
            Header header = new Header();
            header.FromByteArray(responseBuffer);

            switch (parseState)
            {
                case ROV_PARSER_STATES.UNSYNC:
                    {
                        // Both 0xFA and 0xFD are accepted as the first sync byte, and the running
                        // XOR starts from it.
                        if (data == 0xFA || data == 0xFD)
                        {
                            index = 0;
                            checksum = data;
                            responseBuffer[index++] = data;
                            parseState = ROV_PARSER_STATES.SYNC;
                        }
                        break;
                    }
                case ROV_PARSER_STATES.SYNC:
                    {
                        if (data == 0xAF || data == 0xDF)
                        {
                            checksum ^= data;
                            responseBuffer[index++] = data;
                            parseState = ROV_PARSER_STATES.HEADER;
                        }
                        else
                        {
                            // A wrong second byte drops back to UNSYNC without being retested as a
                            // first sync byte. Input FA FA AF therefore never reaches HEADER.
                            parseState = ROV_PARSER_STATES.UNSYNC;
                        }
                        break;
                    }
                case ROV_PARSER_STATES.HEADER:
                    {
                        responseBuffer[index++] = data;
                        // Byte 6 is the header checksum. It is compared with the XOR of bytes 0-5
                        // before it is folded in.
                        if (index == 7)
                        {
                            if (data == checksum)
                            {
                                if (header.Length > 0)
                                {
                                    parseState = ROV_PARSER_STATES.PAYLOAD;
                                }
                                else
                                {
                                    parseState = ROV_PARSER_STATES.XSUM;
                                }
                            }
                            else
                            {
                                parseState = ROV_PARSER_STATES.UNSYNC;
                            }
                        }
                        // When the checksum matched, XORing it into itself leaves 0, so the
                        // payload checksum starts fresh; for example 0x56 ^ 0x56 = 0.
                        checksum ^= data;
                        break;
                    }
                case ROV_PARSER_STATES.PAYLOAD:
                    {
                        // AcceptId returns true for both arguments, so every payload byte is
                        // stored.
                        if (AcceptId(header.Id, (header.Sync[0] == 0xFD)))
                        {
                            responseBuffer[index++] = data;
                        }
                        else
                        {
                            ++index;
                        }

                        checksum ^= data;
                        // Once index reaches maxSize, the frame is abandoned.
                        if (index >= maxSize)
                        {
                            parseState = ROV_PARSER_STATES.UNSYNC;
                        }

                        // The payload ends after header.Length bytes. With Length 3, bytes land at
                        // 7, 8 and 9, and index 10 moves to XSUM.
                        if (index == (7 + header.Length))
                        {
                            parseState = ROV_PARSER_STATES.XSUM;
                        }
                        break;
                    }
                case ROV_PARSER_STATES.XSUM:
                    {
                        if ((data == checksum) && (AcceptId(header.Id, (header.Sync[0] == 0xFA))))
                        {
                            // Passes the buffer from the payload's start. A checksum mismatch
                            // discards the frame, and both outcomes return to UNSYNC.
                            Handle(header, responseBuffer.SubArray(7, -1));
                        }
                        parseState = ROV_PARSER_STATES.UNSYNC;
                        break;
                    }
                default:
                    {
                        parseState = ROV_PARSER_STATES.UNSYNC;
                        break;
                    }
            }
        }

        private bool AcceptId(byte id, bool isResponse)
        {
            if (isResponse)
            {
                return true;
            }
            else
            {
                return true;
            }
        }

        private void Handle(Header header, byte[] payloadData)
        {
            // The first payload byte is the device type; the rest is the data.
            ProcessResponse(header.Id, header.Flags, header.CSRAddress, header.Length, ResponseDeviceType(payloadData), ResponsePayloadData(payloadData));
        }

        private byte ResponseDeviceType(byte[] payload)
        {
            return payload[0];
        }

        private byte[] ResponsePayloadData(byte[] payload)
        {
            return payload.SubArray(1, -1);
        }

        private void ProcessResponse(byte id, byte flag, byte csrAddress, byte length, byte deviceType, byte[] payloadData)
        {
            // The device type byte split off earlier is counted in length, hence length - 1 for
            // the remaining data.
            payloadData = payloadData.SubArray(0, length - 1);
            ResponsePayload response = null;

            // Flags with the high bit clear go to device-specific parsing keyed by flag and device
            // type. With the high bit set they go to custom parsing keyed by CSR address. For
            // example, 0x04 is device-specific and 0x84 is custom.
            if (ResponseIsDeviceSpecific(flag))
            {
                response = ResponsePayload.GetDeviceSpecificResponsePayload(flag, deviceType, payloadData);
            }
            else
            {
                response = ResponsePayload.GetCustomResponsePayload(csrAddress, deviceType, payloadData);
            }
            response.ProcessResponse();
        }

        private bool ResponseIsDeviceSpecific(byte flag)
        {
            return ((flag & 0b10000000) == 0);
        }

        #endregion

        #region LongRangeCommunication
        public void StopPRO4ResponseListener()
        {
        }
        #endregion

        #region Autonomy/Navigation
        /// <summary>
        /// Blocks the calling thread until DestinationReached is true or Abort is called from
        /// another thread. It unlocks heading and depth and returns at once if already at the
        /// target. Otherwise it locks the target depth, converted to millibar, and the bearing to
        /// the target, then waits 5 s. After that it alternates turning and moving forward, with a
        /// 50 ms pause each cycle.
        /// </summary>
        public void Navigate2Waypoint(double targetEasting, double targetNorthing, double targetDepth)
        {
            Helper_Classes.Vector target = new Helper_Classes.Vector(targetEasting, targetNorthing, targetDepth);

            // Cleared on entry, so an Abort called before this method starts has no effect.
            abort = false;
            // These go through HandleRequest, so each unlock first waits for the 17 ms window to
            // pass.
            WaitForRequestWindow();
            HandleRequest("lock", ROV_REQUESTS.UNLOCK_HEADING);
            WaitForRequestWindow();
            HandleRequest("lock", ROV_REQUESTS.UNLOCK_DEPTH);

            if (DestinationReached(target))
            {
                return;
            }

            Int16 millibarFromTarget = (Int16)Utility.Convert.DepthToMillibar(target.Z);
            LockSpecificDepth(millibarFromTarget);
            // The bearing is locked once here. The loop then corrects drift with direct turn
            // frames rather than relocking.
            Int16 targetHeading = GetTargetHeading(target);
            LockSpecificHeading(targetHeading);
            Thread.Sleep(5000);

            while (!(DestinationReached(target) || abort))
            {
                Int16 headingAdjustment = GetHeadingAdjustmentToTarget(target);
                // Outside the -4..4 degree deadband, the vehicle turns this cycle and skips the
                // forward request.
                if (AdjustHeading(headingAdjustment))
                {
                    Thread.Sleep(timeBetweenPollMilliseconds);
                    continue;
                }

                HandleRequest("movement", ROV_REQUESTS.MOVE_FORWARD);
                Thread.Sleep(timeBetweenPollMilliseconds);
            }

            // After the loop, the shared thrust limit is left at 60 for every later request.
            MaxThrusterPower = 60;

            WaitForRequestWindow();
            HandleRequest("lock", ROV_REQUESTS.UNLOCK_HEADING);
            WaitForRequestWindow();
            HandleRequest("lock", ROV_REQUESTS.UNLOCK_DEPTH);
        }

        private void WaitForRequestWindow()
        {
            // Spins in 1 ms sleeps until the 17 ms throttle window has passed, so the next
            // HandleRequest call is not dropped.
            while ((DateTime.Now - timeOfLastRequest).TotalMilliseconds <= timeBetweenRequestHandlingMilliseconds)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Tolerance for the horizontal test in DestinationReached, in the same units as Latitude
        /// and Longitude.
        /// </summary>
        private const double proximity = 0.05;

        private bool DestinationReached(Helper_Classes.Vector target)
        {
            // target.X is compared with Latitude and target.Y with Longitude, each within ±0.05.
            // Depth must match exactly, with no tolerance.
            if (PRO4ROV.Status.Position.Latitude - target.X <= proximity && PRO4ROV.Status.Position.Latitude - target.X >= -proximity)
            {
                if (PRO4ROV.Status.Position.Longitude - target.Y <= proximity && PRO4ROV.Status.Position.Longitude - target.Y >= -proximity)
                {
                    if (PRO4ROV.Status.Position.Depth - target.Z == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool AdjustHeading(Int16 headingAdjustment)
        {
            // Int16 values from -4 to 4 count as on course; 5 or -5 and beyond trigger a turn.
            if (headingAdjustment < 5 && headingAdjustment > -5)
            {
                return false;
            }

            NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestPropulsionPayload payload = new NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information.RequestPropulsionPayload();
            if (headingAdjustment > 0)
            {
                // timeBetweenPollMilliseconds (50) is passed as a thrust value. A positive
                // adjustment therefore sends (50, -50) and a negative one (-50, 50).
                payload.SternThrusterRequest(timeBetweenPollMilliseconds, (Int16)(-50));
            }
            else
            {
                payload.SternThrusterRequest((Int16)(-50), timeBetweenPollMilliseconds);
            }
            // Built and written directly with id 0x01 and flags 0x04, bypassing HandleRequest's
            // throttle. Stamping the clock still holds off the poller.
            byte[] turnRequest = CommunicationHandler.BuildRequest(payload, 0x01, 0x04);
            Write(turnRequest, turnRequest.Length);
            timeOfLastRequest = DateTime.Now;
            return true;
        }

        private Int16 GetTargetHeading(Helper_Classes.Vector targetPosition)
        {
            Helper_Classes.Vector currentPosition = new Helper_Classes.Vector(PRO4ROV.Status.Position.Latitude, PRO4ROV.Status.Position.Longitude);
            Helper_Classes.Vector adjustedPosition = targetPosition - currentPosition;
            // Atan2(X, Y) measures the angle from the +Y axis toward +X, which is then converted
            // to degrees. An offset of (1, 1) gives 45, and (-1, 0) gives -90, which is shifted to
            // 270.
            double angleToTarget = (Math.Atan2(adjustedPosition.X, adjustedPosition.Y)) * (180 / Math.PI);
            if (angleToTarget < 0)
            {
                angleToTarget += 360;
            }
            // The cast truncates, so 45.9 becomes 45.
            return (Int16)angleToTarget;
        }

        private Int16 GetHeadingAdjustmentToTarget(Helper_Classes.Vector targetPosition)
        {
            Helper_Classes.Vector currentPosition = new Helper_Classes.Vector(PRO4ROV.Status.Position.Latitude, PRO4ROV.Status.Position.Longitude);
            Helper_Classes.Vector adjustedPosition = targetPosition - currentPosition;
            // Bearing minus current heading is wrapped once into -180..180, so the sign picks the
            // shorter turn. Bearing 10 with heading 350 gives -340, which is corrected to 20.
            double angleToTarget = (Math.Atan2(adjustedPosition.X, adjustedPosition.Y) * (180 / Math.PI)) - PRO4ROV.Status.Attitude.Heading;
            if (angleToTarget > 180)
            {
                angleToTarget -= 360;
            }

            if (angleToTarget < -180)
            {
                angleToTarget += 360;
            }
            return (Int16)angleToTarget;
        }

        public void NavigateRoute()
        {
        }

        public void ObserveWaypoint(Helper_Classes.Vector circleCenter, double radius)
        {
            MoveToEdge(circleCenter, radius);
            StartObserving();
        }

        private void MoveToEdge(Helper_Classes.Vector circleCenter, double radius)
        {
            Helper_Classes.Vector currentPosition = new Helper_Classes.Vector(1, 1, 1);
            Helper_Classes.Vector closestPoint = GetClosestPointOnCircle(currentPosition, circleCenter, radius);
            GetDistanceBetweenPoints(currentPosition, closestPoint);
        }

        /// <summary>
        /// Takes the current position of the ROV and finds the point on the circle that the circle will intersect with.
        /// </summary>
        /// <param name="currentPosition">Current position of the ROV.</param>
        /// <param name="circleCenter">The circle we will be intersecting.</param>
        /// <param name="radius">The radius of the circle we will be intersecting.</param>
        /// <returns>The point on the circle that we will attempt to reach</returns>
        public Helper_Classes.Vector GetClosestPointOnCircle(Helper_Classes.Vector currentPosition, Helper_Classes.Vector circleCenter, double radius)
        {
            // Squared offsets from the center along each axis. The root of their sum is the
            // distance used to scale the offset to length radius.
            double xComp = (currentPosition.X - circleCenter.X) * (currentPosition.X - circleCenter.X);
            double yComp = (currentPosition.Y - circleCenter.Y) * (currentPosition.Y - circleCenter.Y);
            double zComp = (currentPosition.Z - circleCenter.Z) * (currentPosition.Z - circleCenter.Z);

            // The result is center + radius × unit offset: center (0,0,0), position (3,4,0) and
            // radius 1 give (0.6, 0.8, 0). If the position equals the center, the distance is 0
            // and each coordinate becomes NaN.
            double x = circleCenter.X + radius * ((currentPosition.X - circleCenter.X) / Math.Sqrt(xComp + yComp + zComp));
            double y = circleCenter.Y + radius * ((currentPosition.Y - circleCenter.Y) / Math.Sqrt(xComp + yComp + zComp));
            double z = circleCenter.Z + radius * ((currentPosition.Z - circleCenter.Z) / Math.Sqrt(xComp + yComp + zComp));

            return new Helper_Classes.Vector(x, y, z);
        }

        private double GetDistanceBetweenPoints(Helper_Classes.Vector currentPosition, Helper_Classes.Vector pointOnCircle)
        {
            // Uses X and Y only and ignores Z, so the distance from (0,0,0) to (3,4,9) is 5.
            return Math.Sqrt((pointOnCircle.X - currentPosition.X) * (pointOnCircle.X - currentPosition.X) + (pointOnCircle.Y - currentPosition.Y) * (pointOnCircle.Y - currentPosition.Y));
        }

        private void StartObserving()
        {
        }
        public void Abort()
        {
            // Navigate2Waypoint reads this at its next loop check, about one 50 ms cycle later.
            abort = true;
        }

        public void SetMaxThrusterPower(int maxThrusterPower)
        {
            // Static, so this changes the limit for all instances. Navigate2Waypoint overwrites it
            // with 60 when it finishes.
            ROVCommunication.MaxThrusterPower = maxThrusterPower;
        }
        #endregion
    }
}
