/*
 * Exchanges a comma-separated text protocol with a vehicle mission interface over the inherited
 * network connection. Outgoing commands go through SendMessageNMEA, which appends the vehicle ID
 * and a per-connection running command counter and closes the frame with a checksum and CR LF.
 * Incoming text is fed to RalnotraMessageInterpreter.onReceiveMessage, which buffers it, cuts out
 * each complete "$...*XX\r\n" frame, checks its XOR checksum and splits it on commas.
 * RelayMessageToCorrectPlace then reads the talker and message ID from the first field and raises
 * the matching typed event with one of the message classes below. Most problems become AlertAbout
 * alerts; the GLI case is the exception.
 */
using Alvetro.Common;
using Alvetro.Common.AlertCenter;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.MissionTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Client for the vehicle mission interface: outgoing commands are framed as
    /// "$EM&lt;fields&gt;,&lt;vehicleID&gt;,&lt;commandID&gt;*&lt;checksum&gt;\r\n", and incoming
    /// text is split into messages by RalnotraMessageInterpreter.
    /// </summary>
    public class RalnotraNetworkConnection : NetworkConnection
    {
        /// <summary>
        /// Public, static and writable, so one value is shared by every connection instance.
        /// </summary>
        public static string protocolVersion = "0";

        /// <summary>
        /// Keeps unframed text between calls in buffer, so one instance must receive a stream's
        /// chunks in order. The events below are raised synchronously from inside onReceiveMessage,
        /// on the caller's thread.
        /// </summary>
        public class RalnotraMessageInterpreter
        {
            #region Fields
            /// <summary>
            /// Holds text received so far that does not yet contain a full frame; each successful
            /// match replaces it with whatever followed that frame.
            /// </summary>
            protected string buffer = string.Empty;
            /// <summary>
            /// Group 1 is the text between a '$' and the next '*', group 2 the two-character
            /// checksum, and group 3 all text after the closing CR LF. Without Singleline, '.' does
            /// not match a newline, so group 1 cannot cross a line break, while (?:.|\n)* lets
            /// group 3 keep any number of further lines. Text before the matched '$' is in no
            /// group, so it is dropped once a frame matches.
            /// </summary>
            private System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(
    @"\$(.*?)\*([0-9a-zA-Z]{2})\r\n((?:.|\n)*)",
    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant
);
            #endregion

            #region Events
            /// <summary>
            /// Subscribe to get notified about incoming vehicle connection status messages
            /// </summary>
            public event VehicleConnectionStatusEvent VehicleConnectionStatusEvent;

            /// <summary>
            /// Subscribe to get notified about incoming mission list information messages
            /// </summary>
            public event MissionListInformationEvent MissionListInformationEvent;

            /// <summary>
            /// Subscribe to get notified about incoming survey mission status messages
            /// </summary>
            public event SurveyMissionStatusEvent SurveyMissionStatusEvent;

            /// <summary>
            /// Subscribe to get notified about incoming garage location messages
            /// </summary>
            public event GarageLocationEvent GarageLocationEvent;

            /// <summary>
            /// Subscribe to get notified about incoming mission load failed messages
            /// </summary>
            public event MissionLoadFailedEvent MissionLoadFailedEvent;

            /// <summary>
            /// Subscribe to get notified about incoming mission list changed messages
            /// </summary>
            public event MissionListChangedEvent MissionListChangedEvent;

            /// <summary>
            /// Subscribe to get notified about incoming acknowlegdement of reception messages
            /// </summary>
            public event AcknowledgementOfReceptionEvent AcknowledgementOfReceptionEvent;
            #endregion

            #region Methods
            /// <summary>
            /// Call this method if a new string has been received from the connection
            /// in order to run an event that notifies all subscribers about it
            /// </summary>
            public void onReceiveMessage(string s)
            {
                // Appending before matching lets a frame split across several reads be completed
                // by a later call.
                buffer += s;
                bool success;
                // Repeats until no complete frame is left, so one chunk holding several frames
                // dispatches each in turn; e.g. "$A*..\r\n$B*..\r\n$C" handles two frames and
                // leaves "$C" in buffer for the next call.
                do
                {
                    var match = rx.Match(buffer);
                    success = match.Success;
                    if (success)
                    {
                        string messageWithoutChecksum = match.Groups[1].Value; // "952120,2021/08/31,08:09:25.902"
                        string checksumReference = match.Groups[2].Value; // "2D"
                        string currentBuffer = match.Groups[3].Value; // ""

                        // The buffer moves past the frame even when its checksum fails, so a
                        // corrupt frame is skipped rather than retried.
                        buffer = currentBuffer;
                        // Split keeps empty entries, so ",," still yields a positional field and
                        // indices stay aligned with the protocol layout.
                        var messageFields = messageWithoutChecksum.Split(',');
                        // Frames whose checksum does not match are dropped without any alert.
                        if (MessageMatchesChecksum(messageWithoutChecksum, checksumReference))
                            RelayMessageToCorrectPlace(messageFields);
                    }
                }
                while (success);
            }

            /// <summary>
            /// Trims buffer to begin just after the first '$' unless that '$' is already at index
            /// 0, then returns the text from the start of the trimmed buffer through the first CR
            /// LF, leaving buffer in its trimmed state.
            /// </summary>
            private string extractMessage()
            {
                var index = buffer.IndexOf("$");
                if (index != 0)
                    buffer = buffer.Substring(index + 1);
                var endIndex = buffer.IndexOf("\r\n", StringComparison.InvariantCulture);
                return buffer.Substring(0, endIndex + 2);
            }

            /// <summary>
            /// Returns whether the split frame has at least count fields and raises an error alert
            /// keyed "InsufficientFields" plus the message ID when it has not. count is a long so
            /// the MLS case can pass a size computed from a large received mission count without
            /// int overflow.
            /// </summary>
            private bool HasFields(string[] messageFields, long count, string messageID)
            {
                if (messageFields.Length >= count)
                    return true;
                AlertAbout.Error("InsufficientFields" + messageID, "Not enough fields for " + messageID + ".");
                return false;
            }

            /// <summary>
            /// Expects the fields of one checksum-verified frame: field 0 is a two-character talker
            /// ID followed by the message ID (e.g. "XXSMS" gives "XX" and "SMS"), field 1 the
            /// protocol version, and most layouts end with vehicle ID then command ID. Virtual so a
            /// derived interpreter can route messages differently.
            /// </summary>
            protected virtual void RelayMessageToCorrectPlace(string[] messageFields)
            {
                // Guards the Substring calls below, which would throw on a first field shorter
                // than two characters.
                if (messageFields.Length < 2 || messageFields[0].Length < 2)
                {
                    AlertAbout.Error("InsufficientFieldsHeader", "Not enough fields for message header.");
                    return;
                }
                string TalkerID = messageFields[0].Substring(0, 2);
                string MessageID = messageFields[0].Substring(2);
                string ProtocolVersion = messageFields[1];
                // Only MessageID selects the branch; the protocol version is stored in the header
                // but not compared with anything here.
                var RALNOTRAMessageHeader = new RALNOTRAMessageHeader(TalkerID, MessageID, ProtocolVersion);
                switch (RALNOTRAMessageHeader.MessageID)
                {
                    // Survey Mission
                    case "SMS":
                        {
                            // SMS needs 20 fields: indices 2 to 6 are operation mode, mission ID,
                            // short name, full name and route ID, 18 is the vehicle ID and 19 the
                            // command ID.
                            if (!HasFields(messageFields, 20, "SMS"))
                                break;
                            int intCommandID;
                            if (int.TryParse(messageFields[19], NumberStyles.Integer, CultureInfo.InvariantCulture, out intCommandID))
                            {
                                // Fields 7 to 17 are not read; each of the eleven numeric pose,
                                // velocity, attitude and charge values is passed as -1.
                                var message = new SurveyMissionStatusMessage(
                                messageFields[2],
                                messageFields[3],
                                messageFields[4],
                                messageFields[5],
                                messageFields[6],
                                -1,
                                -1,
                                -1,
                                -1,
                                -1,
                                -1,
                                -1,
                                -1,
                                -1,
                                -1,
                                -1,
                                messageFields[18],
                                intCommandID);
                                SurveyMissionStatusEvent?.Invoke(message);
                            }
                            else
                            {
                                AlertAbout.Error("TryParseFailedSMS", "TryParseFailed in SMS");
                            }
                            break;
                        }
                    // Mission List Status
                    case "MLS":
                        {
                            // MLS layout: field 2 is the mission count, then four fields per
                            // mission (ID, short name, full name, OK flag) starting at index 3,
                            // then vehicle ID and command ID.
                            int missionListBegin = 3;
                            int missionLength = 4;
                            var missionIDs = new List<string>();
                            var missionShortNames = new List<string>();
                            var missionFullNames = new List<string>();
                            var missionOKs = new List<bool>();
                            int _missionCount = -1;
                            if (!HasFields(messageFields, 3, "MLS"))
                                break;
                            // TryParse sets _missionCount to 0 on failure, so its initial -1 is
                            // always overwritten; the failure itself is handled by the else branch
                            // below.
                            if (int.TryParse(messageFields[2],  out _missionCount))
                            {
                                // Example: a count of 2 needs 3 + 2*4 + 2 = 13 fields, with
                                // missions at 3 to 10, the vehicle ID at 11 and the command ID at
                                // 12. A negative count is rejected; when the size check fails,
                                // HasFields raises its own alert before the invalid-count alert.
                                if (_missionCount < 0 || !HasFields(messageFields, missionListBegin + (long)_missionCount * missionLength + 2, "MLS"))
                                {
                                    AlertAbout.Error("InvalidMissionCountMLS", "Invalid mission count in MLS");
                                    break;
                                }
                                // i advances inside the body, four fields per mission, so the
                                // lists stay parallel: entry k of each list comes from fields 3+4k
                                // to 6+4k.
                                for (int i = missionListBegin; i < missionListBegin + _missionCount * missionLength;)
                                {
                                    missionIDs.Add(messageFields[i++]);
                                    missionShortNames.Add(messageFields[i++]);
                                    missionFullNames.Add(messageFields[i++]);
                                    // Only the exact string "Y" counts as OK; "y", "N" or an empty
                                    // field give false.
                                    missionOKs.Add(messageFields[i++] == "Y");
                                }
                                // The vehicle ID and command ID follow directly after the last
                                // mission block.
                                string vehicleID = messageFields[missionListBegin + _missionCount * missionLength];
                                int intCommandID;
                                if (int.TryParse(messageFields[missionListBegin + _missionCount * missionLength + 1], out intCommandID))
                                {
                                    var message = new MissionListInformationMessage(
                                    _missionCount,
                                    missionIDs,
                                    missionShortNames,
                                    missionFullNames,
                                    missionOKs,
                                    vehicleID,
                                    intCommandID);
                                    MissionListInformationEvent?.Invoke(message);
                                }
                                else
                                {
                                    AlertAbout.Error("TryParseFailedSMS", "TryParseFailed in MLS");
                                }
                            }
                            else
                            {
                                AlertAbout.Error("TryParseFailedSMS", "TryParseFailed in MLS");
                            }
                            
                            break;
                        }
                    // Mission Load Failed
                    case "MLF":
                        {
                            // MLF needs 6 fields: error code at 2, error details at 3, vehicle ID
                            // at 4 and command ID at 5.
                            if (!HasFields(messageFields, 6, "MLF"))
                                break;
                            int intCommandID;
                            if (int.TryParse(messageFields[5], out intCommandID))
                            {
                                var message = new MissionLoadFailedMessage(
                                messageFields[2],
                                messageFields[3],
                                messageFields[4],
                                intCommandID);
                                MissionLoadFailedEvent?.Invoke(message);
                            }
                            else
                            {
                                AlertAbout.Error("TryParseFailedMLF", "TryParseFailed in MLF");
                            }
                            break;
                        }
                    // Mission List Changed
                    case "MLC":
                        {
                            // MLC needs 8 fields: change type, mission ID, short name, full name
                            // and vehicle ID at 2 to 6, command ID at 7.
                            if (!HasFields(messageFields, 8, "MLC"))
                                break;
                            int intCommandID;
                            if (int.TryParse(messageFields[7], out intCommandID))
                            {
                                var message = new MissionListChangedMessage(
                                messageFields[2],
                                messageFields[3],
                                messageFields[4],
                                messageFields[5],
                                messageFields[6],
                                intCommandID);
                                MissionListChangedEvent?.Invoke(message);
                            }
                            else
                            {
                                AlertAbout.Error("TryParseFailedMLC", "TryParseFailed in MLC");
                            }
                            break;
                        }
                    // Vehicle Connection Status
                    case "VCS":
                        {
                            // VCS needs 8 fields: Ethernet state at 2, acoustic state at 3, two
                            // Y/N permission flags at 4 and 5, vehicle ID at 6 and command ID at
                            // 7.
                            if (!HasFields(messageFields, 8, "VCS"))
                                break;
                            int intCommandID;
                            if (int.TryParse(messageFields[7], out intCommandID))
                            {
                                // Both flags are true only for exactly "Y"; any other text,
                                // including "y", gives false.
                                var message = new VehicleConnectionStatusMessage(
                                messageFields[2],
                                messageFields[3],
                                messageFields[4] == "Y",
                                messageFields[5] == "Y" ? true : false,
                                messageFields[6],
                                intCommandID);
                                VehicleConnectionStatusEvent?.Invoke(message);
                            }
                            else
                            {
                                AlertAbout.Error("TryParseFailedMIS", "TryParseFailed in MIS");
                            }
                            break;
                        }
                    // Garage Location Information
                    case "GLI":
                        {
                            // GLI needs 9 fields: garage ID, data age, latitude, longitude,
                            // heading, vehicle ID and command ID at 2 to 8. Only the age and the
                            // command ID are converted; coordinates and heading stay text.
                            if (!HasFields(messageFields, 9, "GLI"))
                                break;
                            // Unlike the other cases this uses double.Parse and int.Parse, so a
                            // malformed age or command ID throws FormatException out through
                            // onReceiveMessage instead of raising an alert; by then the buffer has
                            // already moved past this frame.
                            var message = new GarageLocationMessage(
                                    messageFields[2],
                                    double.Parse(messageFields[3], CultureInfo.InvariantCulture),
                                    messageFields[4],
                                    messageFields[5],
                                    messageFields[6],
                                    messageFields[7],
                                    int.Parse(messageFields[8])
                                    );
                            GarageLocationEvent?.Invoke(message);
                            break;
                        }
                    // Acknowledgement of reception
                    case "ACK":
                        {
                            // ACK has two accepted shapes: with 4 or 5 fields, field 2 is the Y/N
                            // success flag and field 3 the command ID; with 6 or more, fields 3
                            // and 4 are error code and error info and field 5 the command ID.
                            // Fewer than 4 fields only raises an alert.
                            AcknowledgementOfReceptionMessage message = null;
                            if (messageFields.Length < 4)
                            {
                                AlertAbout.Error("InsufficientFieldsACK", "Not enough fields for ACK with length < 7.");
                            }
                            else if(messageFields.Length < 6)
                            {
                                int intCommandID;
                                if(int.TryParse(messageFields[3], out intCommandID))
                                {
                                    // The short form carries no error details, so both strings are
                                    // empty rather than null.
                                    message = new AcknowledgementOfReceptionMessage(
                                        messageFields[2] == "Y",
                                        string.Empty,
                                        string.Empty,
                                        intCommandID
                                        );
                                }
                                else
                                {
                                    AlertAbout.Error("TryParseFailedACK", "TryParseFailed in ACK for messageFields[4]");
                                }
                            }
                            else if(messageFields.Length >= 6)
                            {
                                int intCommandID;
                                if (int.TryParse(messageFields[5], out intCommandID))
                                {
                                    message = new AcknowledgementOfReceptionMessage(
                                        messageFields[2] == "Y",
                                        messageFields[3],
                                        messageFields[4],
                                        intCommandID
                                        );
                                }
                                else
                                {
                                    AlertAbout.Error("TryParseFailedACK", "TryParseFailed in ACK for messageFields[6]");
                                }
                            }
                            // message stays null after any failure above, so the event fires only
                            // for a fully parsed ACK.
                            if(message != null)
                                AcknowledgementOfReceptionEvent?.Invoke(message);
                            break;
                        }
                    // Any other message ID ends here, including a known one in different casing,
                    // since the string switch is case-sensitive; the alert is stamped with local
                    // time and the frame is discarded.
                    default:
                        Alvetro.Common.AlertCenter.AlertAbout.Error(
                            "RelayMessageToCorrectPlace_MessageID",
                            "Parsing error of MessageID in RelayMessageToCorrectPlace",
                            DateTime.Now);
                        break;
                }
            }

            /// <summary>
            /// XORs the code of every character of the frame body into one byte and compares its
            /// two-digit uppercase hex form with the received pair using case-sensitive Equals, so
            /// the pair must be uppercase hex to match. Example: body "AB" gives 0x41 ^ 0x42 =
            /// 0x03, so the frame must end "*03". The byte cast keeps only the low eight bits of
            /// each char.
            /// </summary>
            private bool MessageMatchesChecksum(string message, string checksumReference)
            {
                // remove the $ and * from NMEA message: 
                var trimmedMessage = message.TrimStart('$').TrimEnd('*');
                byte checksum = 0;
                foreach (char character in trimmedMessage)
                {
                    checksum ^= (byte)character;
                }
                return checksum.ToString("X2").Equals(checksumReference);
            }
            #endregion
        }

        #region Fields
        /// <summary>
        /// Per-connection counter starting at 0; SendMessageNMEA writes its current value into each
        /// frame and then increments it, so successive frames carry 0, 1, 2 and so on.
        /// </summary>
        private int commandID;
        #endregion

        #region Constructors
        public RalnotraNetworkConnection()
        {

        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds "$EM", then each element of message followed by a comma, then vehicleID, a comma
        /// and the command ID, then "*", the checksum of everything built so far, and CR LF, and
        /// hands the frame to SendMessage. Example: {"HLT"} and "V1" with commandID 5 give
        /// "$EMHLT,V1,5*&lt;checksum&gt;\r\n" and leave commandID at 6. Elements are inserted as
        /// they are, so each must already be a single field.
        /// </summary>
        public int SendMessageNMEA(string[] message, string vehicleID)
        {
            string NMEAString = "$EM";
            foreach (var s in message)
            {
                NMEAString += s + ",";
            }

            NMEAString += vehicleID+ ",";
            // Post-increment: the frame carries the value before the increment.
            NMEAString += commandID++;
            NMEAString += "*"+calculateChecksum(NMEAString);
            NMEAString += "\r\n";
            SendMessage(NMEAString);
            // Returns the incremented counter, one more than the command ID just written into the
            // frame (6 in the example above).
            return commandID;
        }

        /// <summary>
        /// Overrides the base connection's error hook and only raises an alert, chosen by whether
        /// the TCP link is currently up and whether the error is a SocketException; the alert text
        /// holds the exception message and stack trace. It neither reconnects nor rethrows.
        /// </summary>
        protected override void onError(Exception e)
        {
            if (IsConnected) // TCP Connection
            {
                if (e is SocketException)
                {
                    //not handled
                    AlertAbout.Error(
                        "SocketExceptionConnected",
                        "There is TCP connection to Carus, but this error occurred: " + e.Message + "\r\n" + e.StackTrace);
                }
                else
                {
                    AlertAbout.Error(
                        "OtherExceptionConnected",
                        "There is TCP connection to Carus, but this error occurred: " + e.Message + "\r\n" + e.StackTrace);
                }
            }
            else // NO TCP Connection
            {
                if (e is SocketException)
                {
                    //not handled
                    AlertAbout.Error(
                        "SocketExceptionConnected",
                        "There is NO TCP connection to Carus, and this error occurred: " + e.Message + "\r\n" + e.StackTrace);
                }
                else
                {
                    AlertAbout.Error(
                        "OtherExceptionDisconnected",
                        "There is NO TCP connection to Carus, and this error occurred: " + e.Message + "\r\n" + e.StackTrace);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents a RALNOTRA message header
    /// </summary>
    public class RALNOTRAMessageHeader
    {
        /// <summary>
        /// Two-character sender prefix taken from the start of field 0.
        /// </summary>
        public string TalkerID;
        /// <summary>
        /// The rest of field 0 after the talker ID; RelayMessageToCorrectPlace switches on this
        /// value.
        /// </summary>
        public string MessageID;
        /// <summary>
        /// Field 1 of the frame, kept as text.
        /// </summary>
        public string ProtocolVersion;
        public RALNOTRAMessageHeader(string talkerID, string messageID, string protocolVersion)
        {
            this.TalkerID = talkerID;
            this.MessageID = messageID;
            this.ProtocolVersion = protocolVersion;
        }
    }
    /// <summary>
    /// Message that provides an update on the current mission started at Scamp and the current vehicle pose
    /// </summary>
    public class SurveyMissionStatusMessage
    {
        /// <summary>
        /// OperationMode through RouteID are filled from SMS fields 2 to 6, in that order.
        /// </summary>
        public string OperationMode;
        public string MissionID;
        public string ShortMissionName;
        public string FullMissionName;
        public string RouteID;
        /// <summary>
        /// When built by the interpreter, Latitude through StateOfCharge all hold -1.
        /// </summary>
        public double Latitude;             //Degree
        public double Longitude;            //Degree
        public double Depth;                //meter
        public double Altitude;             //meter
        public double VelocityNorth;        //meter per second
        public double VelocityEast;         //meter per second
        public double VelocityDown;         //meter per second
        public double Heading;              //degree
        public double Pitch;                //degree
        public double Roll;                 //degree
        public double StateOfCharge; 
        /// <summary>
        /// Taken from SMS field 18; CommandID comes from field 19, parsed with the invariant
        /// culture.
        /// </summary>
        public string VehicleID;
        public int CommandID;


        public SurveyMissionStatusMessage(
        string operationMode,
        string missionID,
        string shortMissionName,
        string fullMissionName,
        string routeID,
        double latitude,            //Degree
        double longitude,           //Degree
        double depth,               //meter
        double altitude,            //meter
        double velocityNorth,       //meter per second
        double velocityEast,        //meter per second
        double velocityDown,        //meter per second
        double heading,             //degree
        double pitch,               //degree
        double roll,                //degree
        double stateOfCharge,
        string vehicleID,
        int commandID)
        {
            this.OperationMode = operationMode;
            this.MissionID = missionID;
            this.ShortMissionName = shortMissionName;
            this.FullMissionName = fullMissionName;
            this.RouteID = routeID;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Depth = depth;
            this.Altitude = altitude;
            this.VelocityNorth = velocityNorth;
            this.VelocityEast = velocityEast;
            this.VelocityDown = velocityDown;
            this.Heading = heading;
            this.Pitch = pitch;
            this.Roll = roll;
            this.StateOfCharge = stateOfCharge;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message that communicates all missions that can currently be started from Scamp
    /// </summary>
    public class MissionListInformationMessage
    {
        /// <summary>
        /// Equals the length of each of the four lists when built from an MLS frame.
        /// </summary>
        public int MissionCount;
        /// <summary>
        /// The four lists are parallel: index k in each describes the same mission, in the order
        /// received.
        /// </summary>
        public List<string> MissionIDs;
        public List<string> MissionShortNames;
        public List<string> MissionFullNames;
        /// <summary>
        /// true only where the received flag was exactly "Y".
        /// </summary>
        public List<bool> MissionOKs;
        public string VehicleID;
        public int CommandID;
        public MissionListInformationMessage(
        int missionCount,
        List<string> missionIDs,
        List<string> missionShortNames,
        List<string> missionFullNames,
        List<bool> missionOKs,
        string vehicleID,
        int commandID)
        {
            this.MissionCount = missionCount;
            this.MissionIDs = missionIDs;
            this.MissionShortNames = missionShortNames;
            this.MissionFullNames = missionFullNames;
            this.MissionOKs = missionOKs;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message that informs about an issue loading a mission file
    /// </summary>
    public class MissionLoadFailedMessage
    {
        public string ErrorCode;
        public string ErrorDetails;
        public string VehicleID;
        public int CommandID;
        public MissionLoadFailedMessage(
        string errorCode,
        string errorDetails,
        string vehicleID,
        int commandID)
        {
            this.ErrorCode = errorCode;
            this.ErrorDetails = errorDetails;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message that informs Scamp about a change in the mission list
    /// </summary>
    public class MissionListChangedMessage
    {
        public string ChangeType;
        public string MissionID;
        public string ShortMissionName;
        public string FullMissionName;
        public string VehicleID;
        public int CommandID;
        public MissionListChangedMessage(
        string changeType,
        string missionID,
        string shortMissionName,
        string fullMissionName,
        string vehicleID,
        int commandID)
        {
            this.ChangeType = changeType;
            this.MissionID = missionID;
            this.ShortMissionName = shortMissionName;
            this.FullMissionName = fullMissionName;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Per-vehicle status held as parallel lists, where index k of each list belongs to
    /// VehicleIDs[k]; NumberOfVehicles is stored as given and not checked against the list lengths.
    /// </summary>
    public class MissionInterfaceStatusMessage
    {
        public int NumberOfVehicles;
        public List<string> VehicleIDs;
        public List<string> EthernetStates;
        public List<string> AcousticStates;
        public List<bool> MissionListModifyAlloweds;
        public List<bool> MissionExecutionControlAlloweds;
        public int CommandID;
        public MissionInterfaceStatusMessage(
        int numberOfVehicles,
        List<string> vehicleIDs,
        List<string> ethernetStates,
        List<string> acousticStates,
        List<bool> missionListModifyAlloweds,
        List<bool> missionExecutionControlAlloweds,
        int commandID)
        {
            NumberOfVehicles = numberOfVehicles;
            VehicleIDs = vehicleIDs;
            EthernetStates = ethernetStates;
            AcousticStates = acousticStates;
            MissionListModifyAlloweds = missionListModifyAlloweds;
            MissionExecutionControlAlloweds = missionExecutionControlAlloweds;
            CommandID = commandID;
        }
    }
    /// <summary>
    /// Filled from a VCS frame: the two states are kept as received text, while the two permission
    /// flags are true only for "Y".
    /// </summary>
    public class VehicleConnectionStatusMessage
    {
        public string EthernetState;
        public string AcousticState;
        public bool MissionListModifyAllowed;
        public bool MissionExecutionControlAllowed;
        public string VehicleID;
        public int CommandID;
        public VehicleConnectionStatusMessage(
        string ethernetState,
        string acousticState,
        bool missionListModifyAllowed,
        bool missionExecutionControlAllowed,
        string vehicleID,
        int commandID)
        {
            this.EthernetState = ethernetState;
            this.AcousticState = acousticState;
            this.MissionListModifyAllowed = missionListModifyAllowed;
            this.MissionExecutionControlAllowed = missionExecutionControlAllowed;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message that indicates if the mission is correct
    /// </summary>
    public class AcknowledgementOfReceptionMessage
    {
        /// <summary>
        /// Indicate if mission is correct
        /// </summary>
        public bool Success;
        /// <summary>
        /// Empty string when the ACK used the short four- or five-field form; the same holds for
        /// ErrorInfo.
        /// </summary>
        public string ErrorCode;

        /// <summary>
        /// More detail information about the incorrect mission
        /// </summary>
        public string ErrorInfo;
        public int CommandID;
        public AcknowledgementOfReceptionMessage(
        bool success,   //false or true
        string errorCode, 
        string errorInfo,
        int commandID)
        {
            this.Success = success;
            this.ErrorCode = errorCode;
            this.ErrorInfo = errorInfo;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message to delete a mission
    /// </summary>
    public class DeleteMissionMessage
    {
        /// <summary>
        /// Numeric here, while the MLS parser keeps mission IDs as strings, so a value from
        /// MissionListInformationMessage.MissionIDs has to be converted before use.
        /// </summary>
        public int MissionID;
        public bool ClearAll;
        public string VehicleID;
        public int CommandID;
        public DeleteMissionMessage(
        int missionID,      //recieved from Mission List Status message
        bool clearAll,
        string vehicleID,
        int commandID)
        {
            this.MissionID = missionID;
            this.ClearAll = clearAll;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message to ask the UUV to stop what is doing and move to a position in the water and stay still
    /// </summary>
    public class GoToPointMessage
    {
        /// <summary>
        /// Coordinates and depth are stored as given; no range is checked.
        /// </summary>
        public double Latitude;             //Degree
        public double Longitude;            //Degree
        public double Depth;                //meter
        public string VehicleID;
        public int CommandID;
        public GoToPointMessage(
        double latitude,
        double longitude,
        double depth, 
        string vehicleID,
        int commandID)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Depth = depth;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message to ask the UUV to stop moving
    /// </summary>
    public class HaltMessage
    {
        public string VehicleID;
        public int CommandID;
        public HaltMessage(string vehicleID, int commandID)
        {
            VehicleID = vehicleID;
            CommandID = commandID;
        }
    }
    /// <summary>
    /// Message that communicates the filename and URI of a mission to Scamp for transfer
    /// </summary>
    public class LoadMissionMessage
    {
        public string Path;
        public string FilesToUpload;
        public string VehicleID;
        public int CommandID;
        public LoadMissionMessage(
        string path,    //"C:\ssi\filename.mforge"
        string filesToUpload,
        string vehicleID,
        int commandID)
        {
            this.Path = path;
            this.FilesToUpload = filesToUpload;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message that communicate nudge according to the current transect
    /// </summary>
    public class NudgeControlMessage
    {
        /// <summary>
        /// The ±2.0 m range noted on both translations is not enforced by this class; values are
        /// stored as given.
        /// </summary>
        public double NorthTranslation;               //2.0...-2.0 meter
        public double EastTranslation;                //2.0...-2.0 meter
        public double Depth;                            //meter
        public string VehicleID;
        public int CommandID;
        public NudgeControlMessage(
        double northTranslation,
        double eastTranslation,
        double depth,
        string vehicleID,
        int commandID)
        {
            this.NorthTranslation = northTranslation;
            this.EastTranslation = eastTranslation;
            this.Depth = depth;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message to check that the system is alive
    /// </summary>
    public class RequestForStatusInformationMISMessage
    {
        /// <summary>
        /// Carries only a command ID and no vehicle ID, unlike the other request types.
        /// </summary>
        public int CommandID;
        public RequestForStatusInformationMISMessage(int commandID)
        {
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message to request an Mission List Status update
    /// </summary>
    public class RequestForStatusInformationMLSMessage
    {
        public string VehicleID;
        public int CommandID;
        public RequestForStatusInformationMLSMessage(string vehicleID, int commandID)
        {
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message to request an Survey Mission Status Update
    /// </summary>
    public class RequestForStatusInformationSMSMessage
    {
        public string VehicleID;
        public int CommandID;
        public RequestForStatusInformationSMSMessage(string vehicleID, int commandID)
        {
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Message that commands the UUV to start the selected mission either from home position (RunFromHomeCharging and RunFromHomeUnderwaterParking), garage position,
    /// or anywhere closer than maximum distance from the vehicle’s position. All missions MUST 
    /// start from normal inactive mode of the vehicle, i.e. Normal mode initiated by pressing 
    /// the OK button on the transport panel.
    /// </summary>
    public class StartMissionMessage
    {
        public string MissionID;
        public string StartPoint;
        public string RouteID;
        public string VehicleID;
        public int CommandID;
        public StartMissionMessage(string missionID, string startPoint, string routeID, string vehicleID, int commandID)
        {
            this.MissionID = missionID;
            this.StartPoint = startPoint;
            this.RouteID = routeID;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Built from a GLI frame: only AgeOfData and CommandID are numeric, while latitude, longitude
    /// and heading stay in their received text form, so consumers must parse them with a suitable
    /// culture.
    /// </summary>
    public class GarageLocationMessage
    {
        public string GarageID;
        public double AgeOfData;
        public string Latitude;       //Degree
        public string Longitude;      //Degree
        public string Heading;        //Degree
        public string VehicleID;   
        public int CommandID;
        public GarageLocationMessage(string garageID, double ageOfData, string latitude, string longitude, string heading, string vehicleID, int commandID)
        {
            this.GarageID = garageID;
            this.AgeOfData = ageOfData;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Heading = heading;
            this.VehicleID = vehicleID;
            this.CommandID = commandID;
        }
    }

    /// <summary>
    /// Exception type that only forwards its message to Exception.
    /// </summary>
    public class ParsingError : Exception
    {
        public ParsingError(string message) : base(message) { }
    }
}
