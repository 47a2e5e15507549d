/*
 * Simulates the vehicle side of an NMEA-style mission interface for local testing. Two
 * SYNEFENTesting instances, one per vehicle, each show an editable form of their simulated state,
 * and both share one TcpServer on loopback port 7001. Text read from a client goes to the
 * interpreter, which picks the vehicle by the ID in the second-to-last field and dispatches on the
 * message ID to change that vehicle's mission list, mode and flags and to queue replies.
 * SendMessageNMEA builds and queues each reply, and the client handler writes the queue out after
 * each message it reads. SynefenMockWrap starts everything on construction and stops it on
 * removal.
 */
using Alvetro.Common.AlertCenter;
using SelroNor;
using static SelroNor.ESelectable;
using NaviModel.MissionPlan.Testing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static NaviModel.MissionPlan.Testing.SYNEFENTesting;

namespace NaviModel.MissionPlan.Testing
{
    /// <summary>
    /// Wires the two simulated vehicles to one shared server and interpreter; startTesting must run
    /// before stopTesting, which uses the fields it sets.
    /// </summary>
    public class SYNEFENMock
    {
        //one for each vehicle!
        SYNEFENTesting fiona;
        SYNEFENTesting doris;

        /// <summary>
        /// The interpreter holds both vehicles and the server holds the interpreter, so a reply for
        /// either vehicle goes back through the same queue.
        /// </summary>
        public void startTesting()
        {
            fiona = new SYNEFENTesting() { vehicle = vehicleNames.Fiona };
            doris = new SYNEFENTesting() { vehicle = vehicleNames.Doris };

            TcpServer fionaServer = new TcpServer();
            RalnotraMessageInterpreterRalnotraMessages fionaInterpreter = new RalnotraMessageInterpreterRalnotraMessages();
            fiona.server = fionaServer;
            doris.server = fionaServer; //same serven as fiona.
            fionaServer.interpreter = fionaInterpreter;
            // The interpreter needs both references to route by vehicle ID: "20" selects Fiona and
            // "21" selects Doris.
            fionaInterpreter.Fiona = fiona;
            fionaInterpreter.Doris = doris;

            fiona.startTesting();
            doris.startTesting();
        }
        /// <summary>
        /// Both calls clear the running flag of the same shared server.
        /// </summary>
        public void stopTesting()
        {
            fiona.StopTesting();
            doris.StopTesting();
        }
    }
    public class SYNEFENTesting : SelroNor.AutoForm.Host
    {
        /// <summary>
        /// Must be set before startTesting, which uses it to start listening.
        /// </summary>
        public TcpServer server;
        /// <summary>
        /// Set by the interpreter from each incoming message, so replies carry the ID the client
        /// last used for this vehicle; it is null until the first message arrives.
        /// </summary>
        public string VehicleID;
        public vehicleNames vehicle = vehicleNames.Fiona;
        public bool EthernetState = false;
        public AcousticStates AcousticState = AcousticStates.D;
        public bool MissionListModify = false;
        public bool MissionExecutionControl = false;

        public string currentMissionID;
        public string currentRouteID;

        public string currentMissionName;

        /// <summary>
        /// The three mission lists are parallel by index: entry i of each describes the same
        /// mission, and the Send methods index missionIDs and missionOks up to missionNames' count.
        /// </summary>
        public List<string> missionIDs = new List<string>();
        public List<string> missionNames = new List<string>();
        public List<bool> missionOks = new List<bool>();
        /// <summary>
        /// Comma-joined copies of the lists, kept only for display in the form; code that changes
        /// the lists has to refresh these as well.
        /// </summary>
        public string missionIDsString;
        public string missionNamesString;
        public string missionOksString;

        /// <summary>
        /// Holds the command ID parsed from the last load request.
        /// </summary>
        public int CommandIDsThatInitiatedTheChange;
        /// <summary>
        /// Single-letter mode sent in survey status; the interpreter sets M on start and N on halt,
        /// and N is the only mode in which go-to-point and nudge are acknowledged.
        /// </summary>
        public operationsModes mode = operationsModes.O;


        public enum vehicleNames
        {
            Fiona,
            Doris,
            Greta
        }

        public enum AcousticStates
        {
            A,
            E,
            D
        }

        public enum operationsModes
        {
            O,
            M,
            N,
            E
        }

        public SYNEFENTesting()
        {
        }

        /// <summary>
        /// Builds the form: each ref binding lets the form read and write the field directly, so an
        /// edit there changes what the next reply reports.
        /// </summary>
        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            v.Section("Mission Interface status");
            v.RadioEnum("Vehcile", ref vehicle);
            v.Check2("IsConnected", ref EthernetState);
            v.RadioEnum("Acoustic Link", ref AcousticState);
            v.Check2("Mission List Modify", ref MissionListModify);
            v.Check2("Mission Execution Allowed", ref MissionExecutionControl);

            v.Section("Mission list information");
            v.String("names", ref missionNamesString, null, true, null, true);
            v.String("Ids", ref missionIDsString, null, true, null, true);
            v.String("Oks", ref missionOksString, null, true, null, true);

            v.Section("Survey mission status");
            v.String("Current Mission Id", ref currentMissionID, null, true, null, true);
            v.String("Current Route ID", ref currentRouteID, null, true, null, true);

            v.RadioEnum("Mode", ref mode);
            v.String("Name", ref currentMissionName, null, true, null, true);

            v.Section("Commands");
            v.Button("Send MissionListInformation with missions that are not okay.", () =>
            {
                // Marks every mission as not okay; with two missions missionOksString becomes
                // "False, False".
                missionOks = Enumerable.Repeat(false, missionNames.Count).ToList();
                missionOksString = string.Join(", ", Enumerable.Repeat(false, missionNames.Count).ToList());
                // Sends one MLF per mission in the list with error code V and a fixed command ID,
                // so with an empty list nothing is sent.
                sendMissionLoadFailed("V", "Mission validation failed", "999999999");
            });
        }

        public void SendMissionSurveyStatusMessage(string commandIdThatInitiatedTheChange)
        {
            string idString = "SMS";
            string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
            // 18 fields: ID, version, mode letter, mission ID, the mission name twice, route ID,
            // then eleven "Not used" fill-ins.
            string[] messageString = { idString, protocolVersionString, mode.ToString(), currentMissionID, currentMissionName, currentMissionName, currentRouteID, "Not used", "Not used", "Not used" , "Not used" , "Not used" , "Not used" , "Not used" , "Not used" , "Not used", "Not used", "Not used" };
            server.SendMessageNMEA(messageString, VehicleID, commandIdThatInitiatedTheChange);
        }

        public void SendVehicleConnectionStatusMessage(string commandIdThatInitiatedTheChange)
        {
            string idString = "VCS";
            string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
            // The Ethernet flag becomes E or N, the acoustic state is sent as its enum name A, E
            // or D, and the two permission flags become Y or N.
            string ethernetStateString = EthernetState ? "E" : "N";
            string acousticStateString = AcousticState.ToString();

            string missionListModifyString = MissionListModify ? "Y" : "N";

            string missionExecutionControlString = MissionExecutionControl ? "Y" : "N";

            string[] messageString = { idString, protocolVersionString, ethernetStateString, acousticStateString, missionListModifyString, missionExecutionControlString };
            server.SendMessageNMEA(messageString, VehicleID, commandIdThatInitiatedTheChange);
        }

        /// <summary>
        /// Replies with the mission list: ID, version and count, then four fields per mission, so
        /// two missions give 3 + 8 = 11 fields.
        /// </summary>
        public void SendMissionListInformationMessage(string commandIdThatInitiatedTheChange)
        {
            List<string> result = new List<string>();
            string idString = "MLS";
            string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
            int size = missionNames.Count;
            result.Add(idString);
            result.Add(protocolVersionString);
            result.Add("" + size);
            // Each mission adds its ID, its name, the name again in the third slot, and Y or N
            // from missionOks; missionIDs and missionOks must hold at least as many entries as
            // missionNames.
            for (int i = 0; i < size; i++)
            {
                result.Add(missionIDs[i]);
                result.Add(missionNames[i]);
                result.Add(missionNames[i]);
                result.Add(missionOks[i] ? "Y" : "N");
            }
            server.SendMessageNMEA(result.ToArray(), VehicleID, commandIdThatInitiatedTheChange);
        }

        /// <summary>
        /// Replies with a fixed garage location; every value is a constant string.
        /// </summary>
        public void SendGarageLocationMessage(string commandIdThatInitiatedTheChange)
        {
            string idString = "GLI";
            string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
            string deploymentDeckDepth = "5";
            string trueNorthAngle = "5.5";
            string latitude = "-10.5";
            string longitude = "-1.5";
            string altitude = "-5.5";
            string[] messageString = { idString, protocolVersionString, deploymentDeckDepth, trueNorthAngle, latitude, longitude, altitude };
            server.SendMessageNMEA(messageString, VehicleID, commandIdThatInitiatedTheChange);
        }
        /// <summary>
        /// Positive acknowledgement; no command ID is passed, so SendMessageNMEA falls back to its
        /// own counter.
        /// </summary>
        public void sendAcknowledgementOfReception()
        {
            string idString = "ACK";
            string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
            string result = "Y";
            string[] messageString = { idString, protocolVersionString, result };
            server.SendMessageNMEA(messageString, VehicleID);
        }
        /// <summary>
        /// Negative acknowledgement carrying an error code and text; every call here passes code A.
        /// </summary>
        public void sendAcknowledgementOfReceptionError(string errorCode, string errorInfo)
        {
            string idString = "ACK";
            string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
            string result = "N";
            string[] messageString = { idString, protocolVersionString, result, errorCode, errorInfo };
            server.SendMessageNMEA(messageString, VehicleID);
        }

        /// <summary>
        /// Sends one MLC per mission currently in the list, with operation A when added is true and
        /// R otherwise; the name also fills the type field.
        /// </summary>
        public void sendMissionListChangedCommands(bool added, string commandIdThatInitiatedTheChange)
        {
            for (int i = 0; i < missionNames.Count; i++)
            {
                string idString = "MLC";
                string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
                string operationString = added ? "A" : "R";
                string missionIdString = missionIDs[i];
                string missionNameString = missionNames[i];
                string missionTypeString = missionNames[i];
                string[] messageString = { idString, protocolVersionString, operationString, missionIdString, missionNameString, missionTypeString };
                server.SendMessageNMEA(messageString, VehicleID, commandIdThatInitiatedTheChange);
            }
        }

        /// <summary>
        /// Sends one MLF per mission in the list, not one per failure: with three missions a failed
        /// load is reported three times, and with none it is not reported at all.
        /// </summary>
        public void sendMissionLoadFailed(string errorCode, string errorDetails, string commandIdThatInitiatedTheChange)
        {
            for (int i = 0; i < missionNames.Count; i++)
            {
                string idString = "MLF";
                string protocolVersionString = RalnotraNetworkConnection.protocolVersion;
                string[] messageString = { idString, protocolVersionString, errorCode, errorDetails };
                server.SendMessageNMEA(messageString, VehicleID, commandIdThatInitiatedTheChange);
            }
        }

        /// <summary>
        /// Shows the form with storeWhenOk false, so OK stops the server instead of saving;
        /// StartServer blocks, so it runs on a pool thread.
        /// </summary>
        public void startTesting()
        {
            var form = new SelroNor.AutoForm(this, "MockRov", optionWidth: 300, storeWhenOk: false);
            form.Show(GlobalSingleton.MF, onOK: OnOkClicked);

            Task.Run(() => { server.StartServer(7001); });
        }
        void OnOkClicked(SelroNor.AutoForm.Host h)
        {
            server.StopServer();
        }

        public void LoadMissionReceived()
        {
        }

        public void StopTesting()
        {
            server.StopServer();
        }
    }

    /// <summary>
    /// Listens on loopback, gives each connection its own task, and keeps one outgoing queue shared
    /// by all clients and both vehicles.
    /// </summary>
    public class TcpServer
    {
        public RalnotraMessageInterpreterRalnotraMessages interpreter;
        /// <summary>
        /// Starts true and only StopServer changes it; nothing sets it back, so a stopped
        /// instance's loops end at their next check.
        /// </summary>
        bool running = true;
        /// <summary>
        /// Fallback command ID for messages sent without one; it starts at 0 and rises by one per
        /// such message across both vehicles.
        /// </summary>
        int commandID;

        /// <summary>
        /// Blocks the calling thread until the loop ends or an exception is raised; errors are
        /// reported through AlertAbout and the listener is stopped in finally.
        /// </summary>
        public void StartServer(int port)
        {
            TcpListener server = null;
            try
            {
                // Bound to loopback only, so only clients on the same machine can connect.
                IPAddress localAddress = IPAddress.Parse("127.0.0.1");
                server = new TcpListener(localAddress, port);
                server.Start();

                // AcceptTcpClient blocks, so a cleared running flag is seen here only after
                // another client connects.
                while (running)
                {
                    TcpClient client = server.AcceptTcpClient();
                    // Handle client in a new Task
                    Task.Run(() => HandleClient(client));
                }

                return;
            }
            catch (Exception e)
            {
                AlertAbout.Error("PXGEOtestingError", "An error occurred: " + e.Message, null);
            }
            finally
            {
                server?.Stop(); // Make sure the server is stopped if an exception occurs
            }
        }

        public void StopServer()
        {
            running = false; // This will stop the server loop
        }

        /// <summary>
        /// Filled by SendMessageNMEA and emptied by HandleClient.
        /// </summary>
        Queue<string> writeBuffer = new Queue<string>();

        /// <summary>
        /// Polls the client every 10 ms. For each read it passes the received text to the
        /// interpreter and then writes out every queued reply, so replies queued at other times,
        /// such as by the form button, go out after the next incoming message.
        /// </summary>
        void HandleClient(TcpClient client)
        {
            NetworkStream stream = client.GetStream();

            while (running)
            {
                try
                {
                    // Available is polled instead of blocking on Read, so the loop can notice
                    // running going false.
                    if (client.Available > 0)
                    {
                        // Read and interpret the incoming message
                        byte[] data = new byte[client.Available];
                        int bytesRead = stream.Read(data, 0, data.Length);
                        // Each read decodes as ASCII whatever bytes were available at that moment,
                        // which may be part of a message or several messages.
                        string message = Encoding.ASCII.GetString(data, 0, data.Length);
                        interpreter.onReceiveMessage(message);

                        // Send all messages in the buffer
                        while(writeBuffer.Count > 0)
                        {
                            var messageToSend = writeBuffer.Dequeue();
                            byte[] response = Encoding.ASCII.GetBytes(messageToSend);
                            stream.Write(response, 0, response.Length);
                        }
                    }
                    // The loop ends only when running is false; an exception is reported and
                    // polling continues.
                    Thread.Sleep(10); // Short delay before checking for new messages again
                }
                catch (Exception e)
                {
                    AlertAbout.Error("SynefenMockServerError", "An error occurred while handling client request: " + e.Message, null);
                }
            }
        }

        /// <summary>
        /// Builds one line: "$MS" joined directly to the first field, every field followed by a
        /// comma, then the vehicle ID and a comma for all but ACK, then the command ID, "*", a
        /// two-digit hex checksum and CR LF. For fields {"VCS", P, "E", "A", "Y", "N"}, vehicle
        /// "20" and command "5" the line is "$MSVCS,P,E,A,Y,N,20,5*hh" plus CR LF, where hh is the
        /// checksum.
        /// </summary>
        public void SendMessageNMEA(string[] message, string vehicleID, string commandIdThatInitiatedTheChange = null)
        {
            string messageBeginning = "$MS";
            // Send the message that will indicate the changes in thingymajig
            foreach (string i in message)
            {
                messageBeginning += i + ",";
            }
            if (message[0] != "ACK") // All byt the acknowledgment means category is vehicle. 
            {
                messageBeginning += vehicleID + ",";
            }
            if(commandIdThatInitiatedTheChange != null)
            {
                messageBeginning += commandIdThatInitiatedTheChange;
            }
            else
            {
                // A null command ID uses the counter; the current value is appended before the
                // increment.
                messageBeginning += commandID++;
            }

            // The checksum covers the text built so far, before "*" is appended.
            messageBeginning += "*" + calculateChecksum(messageBeginning);
            messageBeginning += "\r\n"; // Add CR+LF
            writeBuffer.Enqueue(messageBeginning);
        }

        /// <summary>
        /// XORs the byte value of every character after the leading '$' and returns the result as
        /// two uppercase hex digits; for "AB" that is 0x41 ^ 0x42 = 0x03, giving "03".
        /// </summary>
        string calculateChecksum(string message)
        {
            string messageWithoutDolllarMarkAndChecksum = message.TrimStart('$').TrimEnd('*');
            byte checksum = 0;
            foreach (var c in messageWithoutDolllarMarkAndChecksum)
            {
                checksum ^= (byte)c;
            }
            return checksum.ToString("X2");
        }
    }
    /// <summary>
    /// Overrides RelayMessageToCorrectPlace to route one message's fields to a vehicle and act on
    /// its message ID.
    /// </summary>
    public class RalnotraMessageInterpreterRalnotraMessages : RalnotraNetworkConnection.RalnotraMessageInterpreter
    {
        public SYNEFENTesting Fiona;
        public SYNEFENTesting Doris;
        /// <summary>
        /// The vehicle chosen by the latest message; an ID other than "20" or "21" leaves the
        /// previous choice in place.
        /// </summary>
        SYNEFENTesting synefenTesting;
        
        protected override void RelayMessageToCorrectPlace(string[] messageFields)
        {
            // The last two fields are the vehicle ID and the command ID that replies echo.
            var vehicleId = messageFields[messageFields.Length - 2];
            if(vehicleId == "20")
            {
                synefenTesting = Fiona;
            }
            else if(vehicleId == "21")
            {
                synefenTesting = Doris;
            }

            synefenTesting.VehicleID = vehicleId;

            // The first field is split after two characters; for example "RQV" gives "RQ" and "V".
            string idString = messageFields[0].Substring(0, 2);
            string commandIdString = messageFields[0].Substring(2);
            string protocolVersionString = messageFields[1];

            RALNOTRAMessageHeader messageHeaderString = new RALNOTRAMessageHeader(idString, commandIdString, protocolVersionString);
            // When the second field is one of these module names, the protocol version moves to
            // the third field and the module is appended after a comma to the second header
            // argument.
            if ((messageFields[1] == "MIS") || (messageFields[1] == "MLS") || (messageFields[1] == "SMS") || (messageFields[1] == "VCS"))
            {
                string moduleIdString = messageFields[1];
                protocolVersionString = messageFields[2];
                messageHeaderString = new RALNOTRAMessageHeader(idString, commandIdString + "," + moduleIdString, protocolVersionString);
            }
            string commandIdThatInitiatedTheChange = messageFields[messageFields.Length - 1];
            switch (messageHeaderString.MessageID)
            {
                // Status requests reply with the matching message and echo the requester's command
                // ID.
                case "RQV,MLS":
                    synefenTesting.SendMissionListInformationMessage(commandIdThatInitiatedTheChange);
                    break; // SEND MLS
                case "RQV,SMS":
                    synefenTesting.SendMissionSurveyStatusMessage(commandIdThatInitiatedTheChange);
                    break; // SEND SMS
                case "RQV,VCS":
                    synefenTesting.SendVehicleConnectionStatusMessage(commandIdThatInitiatedTheChange);
                    break; // SEND VCS
                case "RQV,GLI":
                    synefenTesting.SendGarageLocationMessage(commandIdThatInitiatedTheChange);
                    break; // SEND GLI
                // Load is allowed only while MissionListModify is set; otherwise it gets a
                // negative ACK with code A.
                case "LDM":
                    if (synefenTesting.MissionListModify)
                    {
                        synefenTesting.sendAcknowledgementOfReception();
                        // Acknowledges first, then reads mission names from every XML file in the
                        // folder of the given path. The file's own existence is checked before
                        // that.
                        LoadMissionMessage missionImported = new LoadMissionMessage(messageFields[2], messageFields[3], messageFields[4], Int32.Parse(messageFields[5]));
                        // Fields 2 to 4 are taken as strings and field 5 is parsed as an int, so a
                        // non-numeric field 5 throws before this check.
                        if (!System.IO.File.Exists(missionImported.Path))
                        {
                            synefenTesting.sendMissionLoadFailed("F", "Failed to find file at path", commandIdThatInitiatedTheChange);
                            break;
                        }
                        // Keeps the previous list so the duplicate check below can compare against
                        // it.
                        var oldMissionNames = synefenTesting.missionNames;
                        var newMissionNames = ReadMissionNamesFromFolder(missionImported.Path);
                        synefenTesting.missionNames = newMissionNames;
                        // Mission IDs equal the names, and both fields now refer to the same list
                        // object, so changing one list changes the other.
                        synefenTesting.missionIDs = newMissionNames;
                        synefenTesting.missionOks = Enumerable.Repeat(true, newMissionNames.Count).ToList();
                        synefenTesting.missionNamesString = string.Join(",", newMissionNames);
                        synefenTesting.missionIDsString = string.Join(",", newMissionNames);
                        synefenTesting.missionOksString = string.Join(", ", synefenTesting.missionOks);

                        synefenTesting.CommandIDsThatInitiatedTheChange = missionImported.CommandID;

                        // A load that adds no name not already present counts as a duplicate. The
                        // new list has already been stored by this point.
                        if (!newMissionNames.Except(oldMissionNames).Any())
                        {
                            synefenTesting.sendMissionLoadFailed("E", "Mission already exists", commandIdThatInitiatedTheChange);
                            break;
                        }

                        synefenTesting.sendMissionListChangedCommands(true, commandIdThatInitiatedTheChange);
                    }
                    else
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed to modify missions.");
                    }
                    break; // LOAD MISSION

                // Delete gets a negative ACK with code A unless MissionListModify is set. Its
                // fields are an int (or -1 when field 2 is empty), Y read as true, a string, and
                // an int command ID.
                case "DLM":
                    if (synefenTesting.MissionListModify)
                    {
                        synefenTesting.sendAcknowledgementOfReception();
                        DeleteMissionMessage missionDeleted = new DeleteMissionMessage(((messageFields[2] == "") ? (-1) : Int32.Parse(messageFields[2])), ((messageFields[3] == "Y") ? (true) : (false)), messageFields[4], Int32.Parse(messageFields[5]));
                        // The removal notices must go out before the lists are cleared, because
                        // the notice method walks the current lists; they echo the parsed command
                        // ID instead of the last field.
                        synefenTesting.sendMissionListChangedCommands(false, missionDeleted.CommandID.ToString());
                        // Every mission is removed, whatever the parsed fields say.
                        synefenTesting.missionNames.Clear();
                        synefenTesting.missionIDs.Clear();
                        synefenTesting.missionOks.Clear();

                    }
                    else
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed to modify missions.");
                    }
                    break; // DELETE MISSION

                // Start needs MissionExecutionControl; it sets mode M and takes the current
                // mission and route from the parsed message.
                case "STM":
                    if (!synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because MissionExecutionControl is not allowed.");
                        break;
                    }
                    synefenTesting.sendAcknowledgementOfReception();
                    StartMissionMessage mssionStarted = new StartMissionMessage(messageFields[2], messageFields[3], messageFields[4], messageFields[5], Int32.Parse(messageFields[6]));
                    synefenTesting.mode = operationsModes.M;
                    synefenTesting.currentMissionID = mssionStarted.MissionID;
                    synefenTesting.currentRouteID = mssionStarted.RouteID;
                    // The mission ID must be in missionIDs; otherwise IndexOf returns -1 and the
                    // indexer throws.
                    int indexOfMissionId = synefenTesting.missionIDs.IndexOf(mssionStarted.MissionID);
                    synefenTesting.currentMissionName = synefenTesting.missionNames[indexOfMissionId];         
                    
                    break; // START MISSION

                // Halt needs MissionExecutionControl and switches the mode to N, which go-to-point
                // and nudge require.
                case "HLT":
                    if (!synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because MissionExecutionControl is not allowed.");
                        break;
                    }
                    synefenTesting.sendAcknowledgementOfReception();
                    HaltMessage missionHalted = new HaltMessage(messageFields[2], Int32.Parse(messageFields[3]));
                    synefenTesting.mode = operationsModes.N;
                    break; // HALT SURVEY
                // Acknowledged only in mode N with MissionExecutionControl set; each other
                // combination gets a negative ACK with code A naming the missing conditions.
                case "GTP":
                    if (synefenTesting.mode == operationsModes.N && synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReception();
                    }
                    else if(synefenTesting.mode != operationsModes.N && !synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because it's not in Nudge mode AND missionExecutionControl is not allowed.");
                    }
                    else if (synefenTesting.mode != operationsModes.N && synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because it's not in Nudge mode.");
                        break;
                    }
                    else if(synefenTesting.mode == operationsModes.N && !synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because MissionExecutionControl is not allowed.");
                        break;
                    }
                    // Coordinates are parsed with the invariant culture, so "1.5" is read with a
                    // dot as decimal separator whatever the machine's locale.
                    GoToPointMessage goToPoint = new GoToPointMessage(Double.Parse(messageFields[2], System.Globalization.CultureInfo.InvariantCulture), Double.Parse(messageFields[3], System.Globalization.CultureInfo.InvariantCulture), Double.Parse(messageFields[4], System.Globalization.CultureInfo.InvariantCulture), messageFields[5], Int32.Parse(messageFields[6]));
                    break; // GO STATION TOW POINT

                // Same permission rules as go-to-point.
                case "NDG":
                    if (synefenTesting.mode == operationsModes.N && synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReception();
                    }
                    else if(synefenTesting.mode != operationsModes.N && !synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because it's not in Nudge mode AND missionExecutionControl is not allowed.");
                    }
                    else if (synefenTesting.mode != operationsModes.N && synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because it's not in Nudge mode.");
                        break;
                    }
                    else if(synefenTesting.mode == operationsModes.N && !synefenTesting.MissionExecutionControl)
                    {
                        synefenTesting.sendAcknowledgementOfReceptionError("A", "Not allowed, because MissionExecutionControl is not allowed.");
                        break;
                    }
                    NudgeControlMessage nudge = new NudgeControlMessage(Double.Parse(messageFields[2], System.Globalization.CultureInfo.InvariantCulture), Double.Parse(messageFields[3], System.Globalization.CultureInfo.InvariantCulture), Double.Parse(messageFields[4], System.Globalization.CultureInfo.InvariantCulture), messageFields[5], Int32.Parse(messageFields[6]));
                    break; // NUDGE
                // Any other message ID raises an alert and sends no reply.
                default:
                    AlertAbout.Error("RelayMessageToCorrectPlace_MessageID", "Parsing error of MessageID in RelayMessageToCorrectPlace", DateTime.Now);
                    break;
            }
        }

        /// <summary>
        /// Returns the name attribute of every Mission element in every file of the given path's
        /// folder, in file and document order and keeping duplicates; Mission elements without a
        /// name are skipped.
        /// </summary>
        static List<string> ReadMissionNamesFromFolder(string filePath)
        {
            List<string> missionNames = new List<string>();
            string folderPath = System.IO.Path.GetDirectoryName(filePath);

            if (System.IO.Directory.Exists(folderPath))
            {
                // No search pattern is given, so every file is tried as XML; a file that fails to
                // load is logged and skipped.
                string[] xmlFiles = System.IO.Directory.GetFiles(folderPath);

                foreach (string file in xmlFiles)
                {
                    try
                    {
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        // A null resolver keeps the loader from fetching external resources such
                        // as DTDs.
                        doc.XmlResolver = null;
                        doc.Load(file);

                        foreach (System.Xml.XmlNode node in doc.GetElementsByTagName("Mission"))
                        {
                            if (node.Attributes["name"] != null)
                            {
                                // Access the 'name' attribute
                                string missionName = node.Attributes["name"].Value;
                                missionNames.Add(missionName);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Error processing file " + file + ": " + e.Message);
                    }
                }
            }
            else
            {
                // A missing folder gives an empty list.
                System.Console.WriteLine("Folder not found.");
            }
            return missionNames;
        }

        /// <summary>
        /// Cuts to at most 8 characters and pads with spaces to exactly 8: "MISSION12" gives
        /// "MISSION1", and "abc" gives "abc" plus five spaces.
        /// </summary>
        static public string TruncateOrPadDosFilename(string filename)
        {
            return filename.Substring(0, Math.Min(filename.Length, 8)).PadRight(8);
        }
    }

    /// <summary>
    /// Selectable wrapper whose lifetime drives the mock: construction starts both vehicles and
    /// their server, and removal stops them.
    /// </summary>
    public class SynefenMockWrap : ENMSelectable
    {
        SYNEFENMock synefenMock;
        public SynefenMockWrap()
        {
            synefenMock = new SYNEFENMock();
            synefenMock.startTesting();
        }

        /// <summary>
        /// The base handler runs first, then both vehicles' stop calls clear the shared server's
        /// running flag.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);

            synefenMock.stopTesting();
        }
    }
}
