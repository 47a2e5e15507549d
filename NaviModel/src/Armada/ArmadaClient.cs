/*
 * Wraps a generated gRPC backend stub so that the rest of the program can send commands, read and
 * write instrument states and settings, query status changes and events, run SQL text and upload
 * action messages through plain method calls. Each method builds a protobuf request from its
 * arguments, makes one unary call and returns the reply. On a successful call it stamps
 * lastCommunication with the current UTC time. On a gRPC RpcException it raises an alert with a
 * fixed code and returns a newly built default message or an empty list instead of throwing. Most
 * calls come in matching blocking and async forms, and the instrument list calls also update the
 * shared name field.
 */
using Alvetro.Common;
using Alvetro.Common.AlertCenter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Armada
{
    /// <summary>
    /// Callers cannot tell a failed call from an empty reply by the return value alone. A failure
    /// shows only as a status field in the reply or as lastCommunication not advancing across the
    /// call.
    /// </summary>
    public class ArmadaClient
    {
        /// <summary>
        /// Backend name copied from the Name field of the last successful instrument list reply. It
        /// stays empty until GetOnlineInstrList, GetInstrList or GetInstrListAsync succeeds.
        /// </summary>
        public string name = string.Empty;
        /// <summary>
        /// UTC time of the most recent successful backend call. Only success paths write it, so a
        /// value that stops advancing means calls are failing or not being made.
        /// </summary>
        public DateTime lastCommunication;
        /// <summary>
        /// Stub supplied by the caller. Every request in this class goes through it, and it is
        /// never replaced after construction.
        /// </summary>
        private readonly ArmadaProtocol.ArmadaBackend.ArmadaBackendClient client;
        private Random rnd = new Random();

        /// <summary>
        /// Constructor for meta client
        /// </summary>
        /// <param name="client"></param>
        public ArmadaClient(ArmadaProtocol.ArmadaBackend.ArmadaBackendClient client)
        {
            this.client = client;
            // MinValue marks that no call has succeeded yet, so an elapsed-time check against it
            // reads as a very long silence.
            lastCommunication = DateTime.MinValue;
        }

        /// <summary>
        /// Execute a command on the armada backend
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public ArmadaProtocol.RequestStatus ExecuteCommand(string instrument, string name, string value)
        {
            try
            {
                // Every command is sent as a LidarCommand with an empty unit and a zero range,
                // whatever the instrument; only instrument, name and value come from the caller.
                // Assigning null to a string field of a protobuf message throws
                // ArgumentNullException, which the RpcException handler below does not catch.
                var c = new ArmadaProtocol.Command
                {
                    Instrument = instrument,
                    Name = name,
                    Type = ArmadaProtocol.eType.LidarCommand,
                    Value = value,
                    Unit = string.Empty,
                    Min = 0,
                    Max = 0
                };
                // Blocking call; the calling thread waits here for the backend's reply.
                var answer = client.ExecuteCommand(c);
                // Stamped only after the reply arrives, so a call that throws leaves the previous
                // time in place.
                lastCommunication = DateTime.UtcNow;
                return answer;
            }
            catch (Grpc.Core.RpcException e)
            {
                // The failure is reported through the alert center rather than thrown, and the
                // code string identifies this call site in the alert.
                AlertAbout.Error("AB_566779", $"Could not execute command {name} on {instrument}: {e}");
            }
            // Reached only after a caught RpcException. The default-constructed status holds
            // protobuf defaults, so callers must inspect it rather than expect an exception.
            return new ArmadaProtocol.RequestStatus();
        }

        /// <summary>
        /// Execute a command on the armada backend
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.RequestStatus> ExecuteCommandAsync(string instrument, string name, string value)
        {
            try
            {
                // Built exactly as in ExecuteCommand; the two differ only in awaiting the call and
                // in the alert code.
                var c = new ArmadaProtocol.Command
                {
                    Instrument = instrument,
                    Name = name,
                    Type = ArmadaProtocol.eType.LidarCommand,
                    Value = value,
                    Unit = string.Empty,
                    Min = 0,
                    Max = 0
                };
                // The caller's thread is free while waiting, and lastCommunication is written only
                // after the await resumes with a reply.
                var answer = await client.ExecuteCommandAsync(c);
                lastCommunication = DateTime.UtcNow;
                return answer;
            }
            catch (Grpc.Core.RpcException e)
            {
                // Same handling as the blocking version: alert, then fall through to a default
                // status.
                AlertAbout.Error("AB_5645672", $"Could not execute command {name} on {instrument}: {e}");
            }
            return new ArmadaProtocol.RequestStatus();
        }

        /// <summary>
        /// Get instrument status changes for the given list of instruments.
        /// </summary>
        /// <param name="instruments"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.InstrumentAndStatusList> GetInstrumentStatusChangesAsync(List<string> instruments, DateTime startTime, DateTime endTime)
        {
            // Starts as an empty list so that a failed call returns an object with no entries
            // rather than null.
            var statusList = new ArmadaProtocol.InstrumentAndStatusList();
            try
            {
                // The implicit DateTime to DateTimeOffset conversion uses a zero offset for Utc
                // kind and the local offset for Local or Unspecified kind. The same clock reading
                // therefore gives different milliseconds depending on Kind, for example 1970-01-01
                // 00:00:01 with Utc kind becomes 1000. NumCells is not set here, so the request
                // carries the protobuf default of zero.
                var c = new ArmadaProtocol.InstrumentAndTimeinterval
                {
                    Starttime = ((DateTimeOffset)startTime).ToUnixTimeMilliseconds(),
                    Endtime = ((DateTimeOffset)endTime).ToUnixTimeMilliseconds()
                };
                // Instruments is a repeated field filled one entry at a time. A null list throws
                // NullReferenceException here, which is not caught, while an empty list sends a
                // request naming no instruments.
                foreach (var instrument in instruments)
                {
                    c.Instruments.Add(instrument);
                }
                // Replaces the empty placeholder only when the call succeeds.
                statusList = await client.GetInstrumentStatusChangesAsync(c);
                lastCommunication = DateTime.UtcNow;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_9857432", $"Could not get instrument status from Armada backend: {e}");
            }
            return statusList;
        }
        /// <summary>
        /// I'm using this rather than the async because there seem to be lots of issues with screen updates.  
        /// The app does not work optimally when I use async calls.
        /// </summary>
        /// <param name="instruments"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public ArmadaProtocol.InstrumentAndStatusList GetInstrumentStatusChanges(List<string> instruments, DateTime startTime, DateTime endTime, int numCells)
        {
            var statusList = new ArmadaProtocol.InstrumentAndStatusList();
            try
            {
                // Times are converted the same Kind-dependent way as in the async version, and
                // numCells is passed through to the request unchanged.
                var c = new ArmadaProtocol.InstrumentAndTimeinterval
                {
                    Starttime = ((DateTimeOffset)startTime).ToUnixTimeMilliseconds(),
                    Endtime = ((DateTimeOffset)endTime).ToUnixTimeMilliseconds(),
                    NumCells = numCells
                };
                // Copies instrument names in the caller's order; duplicates are sent as given.
                foreach (var instrument in instruments)
                {
                    c.Instruments.Add(instrument);
                }
                // Blocking call; the reply replaces the empty placeholder list.
                statusList = client.GetInstrumentStatusChanges(c);
                lastCommunication = DateTime.UtcNow;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_9857433", $"Could not get instrument status from Armada backend: {e}");
            }
            return statusList;
        }

        /// <summary>
        /// Fetches a data summary for one instrument over a time range. On failure the returned
        /// String wrapper is freshly built and its value holds the protobuf default.
        /// </summary>
        public ArmadaProtocol.String GetSummary(string instrument, DateTime startTime, DateTime endTime)
        {
            var summary = new ArmadaProtocol.String();
            try
            {
                // Start and end become Unix milliseconds through the same Kind-dependent
                // conversion used by the status change queries.
                var c = new ArmadaProtocol.InstrumentAndTime
                {
                    Instrument = instrument,
                    Starttime = ((DateTimeOffset)startTime).ToUnixTimeMilliseconds(),
                    Endtime = ((DateTimeOffset)endTime).ToUnixTimeMilliseconds()
                };
                summary = client.GetDataSummary(c);
                lastCommunication = DateTime.UtcNow;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_98234", $"Could not get data summary from Armada backend: {e}");
            }
            return summary;
        }
        /// <summary>
        /// The parameter is one string placed in the Instrument_ field and sent as is.
        /// </summary>
        public ArmadaProtocol.Response GetLatestData(string instruments)
        {
            var response = new ArmadaProtocol.Response();
            // Preset to Error so that a failed call returns a response the caller can recognise.
            // A freshly built Response would otherwise carry the enum's zero value.
            response.Status = ArmadaProtocol.eResponseStatus.Error;
            try
            {
                var c = new ArmadaProtocol.Instrument
                {
                    Instrument_ = instruments
                };
                // On success the preset response is replaced entirely, so Status then comes from
                // the backend.
                response = client.GetLatestData(c);
                lastCommunication = DateTime.UtcNow;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_98235", $"Could not get latest data from Armada backend: {e}");
            }
            return response;
        }

        /// <summary>
        /// I'm using this rather than the async because there seem to be lots of issues with screen updates.  
        /// The app does not work optimally when I use async calls.
        /// </summary>
        /// <param name="instruments"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public ArmadaProtocol.InstrumentEventsList GetInstrumentEvents(List<string> instruments, List<ArmadaProtocol.eLogLevel> levels, DateTime startTime, DateTime endTime, int numCells)
        {
            // Starts empty so that a failed call returns a list with no events rather than null.
            var eventsList = new ArmadaProtocol.InstrumentEventsList();
            try
            {
                // Built like the status change request, with NumCells from the caller and log
                // levels added below.
                var c = new ArmadaProtocol.InstrumentAndLevelAndTimeinterval
                {
                    Starttime = ((DateTimeOffset)startTime).ToUnixTimeMilliseconds(),
                    Endtime = ((DateTimeOffset)endTime).ToUnixTimeMilliseconds(),
                    NumCells = numCells
                };
                foreach (var instrument in instruments)
                {
                    c.Instruments.Add(instrument);
                }
                // Levels are copied in the caller's order. A null list throws here and is not
                // caught, and an empty list sends no levels.
                foreach (var loglevel in levels)
                {
                    c.Levels.Add(loglevel);
                }
                // Blocking call; on success the reply replaces the empty placeholder.
                eventsList = client.GetInstrumentEvents(c);
                lastCommunication = DateTime.UtcNow;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_982312", $"Could not get instrument events from Armada backend: {e}");
            }
            return eventsList;
        }

        /// <summary>
        /// Reduces a state reply to its string value. A failed call, a non-OK status and a
        /// genuinely empty value all give an empty string, so callers cannot tell them apart.
        /// </summary>
        public string GetState(string instrument, string name)
        {
            try
            {
                var state = new ArmadaProtocol.State
                {
                    Instrument = instrument,
                    Name = name
                };
                var value = client.GetState(state);
                lastCommunication = DateTime.UtcNow;
                // Only a ResponseOk status exposes the value. Any other status is reduced to an empty
                // string with no alert.
                if (ArmadaProtocol.eResponseStatus.ResponseOk == value.Status)
                {
                    return value.StateValue.Value;
                }
                return string.Empty;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_456345", $"Could not get {name} value from {instrument}: {e}");
            }
            return string.Empty;
        }
        // currently only supports LidarSetting
        public string GetSetting(string instrument, string name)
        {
            // Same reduction as GetState: an OK status exposes the setting's value, and anything
            // else, including a failed call, becomes an empty string.
            try
            {
                var setting = new ArmadaProtocol.Setting
                {
                    Instrument = instrument,
                    Name = name,
                };
                var value = client.GetSetting(setting);
                lastCommunication = DateTime.UtcNow;
                if (ArmadaProtocol.eResponseStatus.ResponseOk == value.Status)
                {
                    // The value sits two levels deep, inside the setting's description and then
                    // its value message.
                    return value.SettingDescription.SettingValue.Value;
                }
                return string.Empty;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_456346", $"Could not get {name} value from {instrument}: {e}");
            }
            return string.Empty;
        }

        /// <summary>
        /// Set the value of a setting.
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public ArmadaProtocol.RequestStatus SetSetting(string instrument, string name, string value)
        {
            try
            {
                // The request nests the Setting that identifies instrument and name inside the
                // SettingValue that carries the new value.
                var c = new ArmadaProtocol.SettingValue
                {
                    Setting = new ArmadaProtocol.Setting
                    {
                        Instrument = instrument,
                        Name = name
                    },
                    Value = value
                };
                // Returned as is. Only transport failures are caught, so whether the backend
                // accepted the value has to be read from this status.
                var status = client.SetSetting(c);
                lastCommunication = DateTime.UtcNow;
                return status;
            }
            catch (Grpc.Core.RpcException e)
            {
                // The alert names the intended value, so a rejected write can be traced to what
                // was sent.
                AlertAbout.Error("AB_456347", $"Could not set {name} value to {value} on {instrument}: {e}");
            }
            return new ArmadaProtocol.RequestStatus();
        }
        /// <summary>
        /// Get the value of a state return
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.StateResponse> GetStateAsync(string instrument, string name)
        {
            // Unlike GetState, this returns the whole StateResponse, so the caller checks Status
            // itself.
            try
            {
                var state = new ArmadaProtocol.State
                {
                    Instrument = instrument,
                    Name = name
                };
                var value = await client.GetStateAsync(state);
                lastCommunication = DateTime.UtcNow;
                return value;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_456348", $"Could not get {name} value from {instrument}: {e}");
            }
            // A protobuf submessage field is null until set, so the fallback fills StateValue.
            // Callers can then read StateValue.Value after a failure without a null check and get
            // the default value.
            return new ArmadaProtocol.StateResponse { StateValue = new ArmadaProtocol.StateValue() };
        }

        // currently only supports LidarSetting
        public async Task<ArmadaProtocol.SettingsResponse> GetSettingAsync(string instrument, string name)
        {
            // Returns the full SettingsResponse; callers read Status and the nested value
            // themselves.
            try
            {
                var setting = new ArmadaProtocol.Setting
                {
                    Instrument = instrument,
                    Name = name,
                };
                var value = await client.GetSettingAsync(setting);
                lastCommunication = DateTime.UtcNow;
                return value;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_456350", $"Could not get {name} value from {instrument}: {e}");
            }
            // Each nested message is created so that SettingDescription.SettingValue.Value can be
            // read on the failure result, as with the fallback in GetStateAsync.
            return new ArmadaProtocol.SettingsResponse { SettingDescription = new ArmadaProtocol.SettingDescription { SettingValue = new ArmadaProtocol.SettingValue() } };
        }
        /// <summary>
        /// Set the value of a setting.
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.RequestStatus> SetSettingAsync(string instrument, string name, string value)
        {
            try
            {
                // Same nesting as SetSetting: the Setting names the target and the outer message
                // carries the value.
                var c = new ArmadaProtocol.SettingValue
                {
                    Setting = new ArmadaProtocol.Setting
                    {
                        Instrument = instrument,
                        Name = name
                    },
                    Value = value
                };
                // Awaited; acceptance must still be read from the returned status.
                var status = await client.SetSettingAsync(c);
                lastCommunication = DateTime.UtcNow;
                return status;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_4563234", $"Could not set {name} value to {value} on {instrument}: {e}");
            }
            return new ArmadaProtocol.RequestStatus();
        }

        /// <summary>
        /// Execute a SQL statement on the armada backend
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.sqlReturnRows> ExecuteSQLStatementAsync(string sqlStatement)
        {
            try
            {
                // The statement text is passed through unchanged in the Sql field, and the rows
                // come back as the backend's result message.
                var c = new ArmadaProtocol.sqlStatement
                {
                    Sql = sqlStatement,
                };
                var results = await client.ExecuteSQLStringAsync(c);
                lastCommunication = DateTime.UtcNow;
                return results;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_456555", $"Could not execute SQL statement: {e}");
            }
            // On failure an empty row message is returned, the same shape as a query that matched
            // nothing.
            return new ArmadaProtocol.sqlReturnRows();
        }

        public ArmadaProtocol.sqlReturnRows ExecuteSQLStatement(string sqlStatement)
        {
            try
            {
                // Blocking counterpart of ExecuteSQLStatementAsync with the same request and
                // fallback.
                var c = new ArmadaProtocol.sqlStatement
                {
                    Sql = sqlStatement,
                };
                var results = client.ExecuteSQLString(c);
                lastCommunication = DateTime.UtcNow;
                return results;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_456559", $"Could not execute SQL statement: {e}");
            }
            return new ArmadaProtocol.sqlReturnRows();
        }
        /// <summary>
        /// Example request for timeout and also passing in a value
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public ArmadaProtocol.Response GetHeartbeat(string val)
        {
            // The only method here that catches every exception type. It alerts at warning level
            // rather than error level, so a missing heartbeat never throws to the caller.
            try
            {
                var value = new ArmadaProtocol.String { Val = val };
                // The deadline is five seconds from now in UTC. If the backend does not answer in
                // time, gRPC fails the call with a deadline-exceeded RpcException, which lands in
                // the handler below.
                var response = client.GetHeartbeat(value, deadline: DateTime.UtcNow.AddSeconds(5));
                lastCommunication = DateTime.UtcNow;
                return response;
            }
            catch(Exception e)
            {
                AlertAbout.Warning("AB_294758", $"No heartbeat from Armada Backend: {e}");
            }
            // An empty Response signals a missed heartbeat. Its Status holds the enum's zero
            // value, unlike GetLatestData, which presets Error.
            return new ArmadaProtocol.Response();
        }

        public ArmadaProtocol.ListOfInstruments GetOnlineInstrList()
        {
            try
            {
                // The request is the protocol's empty message. The reply lists the instruments
                // that are online and also carries the backend's name.
                var req = new ArmadaProtocol.empty();
                var response = client.GetListOfOnlineInstruments(req);
                // Updates the shared name field as a side effect before stamping
                // lastCommunication.
                name = response.Name;
                lastCommunication = DateTime.UtcNow;
                return response;
            }
            catch (Grpc.Core.RpcException e)
            {
                // On failure name keeps its previous value and an empty instrument list is
                // returned.
                AlertAbout.Error("AB_834669", $"Could not get list of online instruments from Armada Backend: {e}");
            }
            return new ArmadaProtocol.ListOfInstruments();
        }
        public ArmadaProtocol.ListOfInstruments GetInstrList()
        {
            try
            {
                var req = new ArmadaProtocol.empty();
                // Same flow as GetOnlineInstrList but through the call for all instruments, and it
                // also refreshes name.
                var response = client.GetListOfInstruments(req);
                name = response.Name;
                lastCommunication = DateTime.UtcNow;
                return response;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834670", $"Could not get list of instruments from Armada Backend: {e}");
            }
            return new ArmadaProtocol.ListOfInstruments();
        }
        public async Task<ArmadaProtocol.ListOfInstruments> GetInstrListAsync()
        {
            try
            {
                var req = new ArmadaProtocol.empty();
                // Async form of GetInstrList; name and lastCommunication are written after the
                // await resumes.
                var response = await client.GetListOfInstrumentsAsync(req);
                name = response.Name;
                lastCommunication = DateTime.UtcNow;
                return response;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834671", $"Could not get list of instruments from Armada Backend: {e}");
            }
            return new ArmadaProtocol.ListOfInstruments();
        }
        public List<ArmadaProtocol.Command> GetListOfCommands(string instrument)
        {
            try
            {
                // The single instrument name goes in the Instrument_ field of an Instrument
                // message.
                var req = new ArmadaProtocol.Instrument();
                req.Instrument_ = instrument;
                var response = client.GetListOfCommands(req);
                var commands = new List<ArmadaProtocol.Command>();
                // Copies the repeated field into a plain List that callers can change without
                // touching the reply. The command messages themselves are the same objects.
                foreach (var command in response.Command)
                {
                    commands.Add(command);
                }
                // Stamped after the copy, so the time reflects a reply that was fully received and
                // read.
                lastCommunication = DateTime.UtcNow;
                return commands;

            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834672", $"Could not get list of commands for {instrument} from Armada Backend: {e}");
            }
            // A failed call and an instrument with no commands both yield an empty list.
            return new List<ArmadaProtocol.Command>();
        }
        public async Task<List<ArmadaProtocol.Command>> GetListOfCommandsAsync(string instrument)
        {
            try
            {
                var req = new ArmadaProtocol.Instrument();
                req.Instrument_ = instrument;
                // Async form of GetListOfCommands with the same copy into a List.
                var response = await client.GetListOfCommandsAsync(req);
                var commands = new List<ArmadaProtocol.Command>();
                foreach (var command in response.Command)
                {
                    commands.Add(command);
                }
                lastCommunication = DateTime.UtcNow;
                return commands;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834673", $"Could not get list of commands for {instrument} from Armada Backend: {e}");
            }
            return new List<ArmadaProtocol.Command>();
        }
        public List<ArmadaProtocol.StateValue> GetListOfStates(string instrument)
        {
            try
            {
                var req = new ArmadaProtocol.Instrument();
                req.Instrument_ = instrument;
                var response = client.GetListOfStates(req);
                var states = new List<ArmadaProtocol.StateValue>();
                // Copies each state value from the reply's State field into a new List.
                foreach (var value in response.State)
                {
                    states.Add(value);
                }
                lastCommunication = DateTime.UtcNow;
                return states;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834542", $"Could not get list of states from {instrument} from Armada Backend: {e}");
            }
            // An empty list here may mean either a failed call or an instrument with no states.
            return new List<ArmadaProtocol.StateValue>();
        }
        public async Task<List<ArmadaProtocol.StateValue>> GetListOfStatesAsync(string instrument)
        {
            try
            {
                var req = new ArmadaProtocol.Instrument();
                req.Instrument_ = instrument;
                // Async form of GetListOfStates; the copy and stamp run after the await.
                var response = await client.GetListOfStatesAsync(req);
                var states = new List<ArmadaProtocol.StateValue>();
                foreach (var value in response.State)
                {
                    states.Add(value);
                }
                lastCommunication = DateTime.UtcNow;
                return states;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834543", $"Could not get list of states from {instrument} from Armada Backend: {e}");
            }
            return new List<ArmadaProtocol.StateValue>();
        }
        public List<ArmadaProtocol.SettingDescription> GetListOfSettings(string instrument)
        {
            try
            {
                var req = new ArmadaProtocol.Instrument();
                req.Instrument_ = instrument;
                var response = client.GetListOfSettings(req);
                var states = new List<ArmadaProtocol.SettingDescription>();
                // Copies each setting description from the reply's Setting field into a new List.
                foreach (var value in response.Setting)
                {
                    states.Add(value);
                }
                lastCommunication = DateTime.UtcNow;
                return states;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834544", $"Could not get list of settings from {instrument} from Armada Backend: {e}");
            }
            // An empty list here may mean either a failed call or an instrument with no settings.
            return new List<ArmadaProtocol.SettingDescription>();
        }
        public async Task<List<ArmadaProtocol.SettingDescription>> GetListOfSettingsAsync(string instrument)
        {
            try
            {
                var req = new ArmadaProtocol.Instrument();
                req.Instrument_ = instrument;
                // Async form of GetListOfSettings with the same copy and fallback.
                var response = await client.GetListOfSettingsAsync(req);
                var states = new List<ArmadaProtocol.SettingDescription>();
                foreach (var value in response.Setting)
                {
                    states.Add(value);
                }
                lastCommunication = DateTime.UtcNow;
                return states;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_834545", $"Could not get list of settings from {instrument} from Armada Backend: {e}");
            }
            return new List<ArmadaProtocol.SettingDescription>();
        }

        /// <summary>
        /// Upload an action list
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.RequestStatus> ExecuteUploadActionListAsync(ArmadaProtocol.UsvActionList value)
        {
            try
            {
                // The caller builds the whole action list message, and it is forwarded unchanged.
                var answer = await client.ExecuteUploadActionListAsync(value);
                lastCommunication = DateTime.UtcNow;
                return answer;
            }
            catch (Grpc.Core.RpcException e)
            {
                // The alert embeds the message's ToString text, which for protobuf messages is its
                // JSON form, so large lists make long alerts.
                AlertAbout.Error("AB_234567432", $"Could not upload action list: {value}. {e}");
            }
            return new ArmadaProtocol.RequestStatus();
        }
        /// <summary>
        /// Upload PC comms signal message
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.RequestStatus> ExecuteUploadPCommsSignalAsync(ArmadaProtocol.PCommsSignalMessage value)
        {
            try
            {
                // Forwards the caller's signal message unchanged, with the same stamp and fallback
                // as the other uploads.
                var answer = await client.ExecuteUploadPCommsSignalAsync(value);
                lastCommunication = DateTime.UtcNow;
                return answer;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_234567234", $"Could not upload PC comms signal: {value}.  {e}");
            }
            return new ArmadaProtocol.RequestStatus();
        }

        /// <summary>
        /// Single instrument action
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<ArmadaProtocol.RequestStatus> ExecuteUploadActionAsync(ArmadaProtocol.UsvAction value)
        {
            try
            {
                // Forwards a single action message unchanged.
                var answer = await client.ExecuteUploadActionAsync(value);
                lastCommunication = DateTime.UtcNow;
                return answer;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_23425734", $"Could not upload action: {value}.  {e}");
            }
            return new ArmadaProtocol.RequestStatus();
        }

        public async Task<ArmadaProtocol.RequestStatus> ExecuteUploadActionListControlAsync(ArmadaProtocol.ActionListControl c)
        {
            try
            {
                // Forwards the control message unchanged; any effect it has on an uploaded action
                // list is up to the backend.
                var answer = await client.ExecuteUploadActionListControlAsync(c);
                lastCommunication = DateTime.UtcNow;
                return answer;
            }
            catch (Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_23425735", $"Could not upload action list control: {c}.  {e}");
            }
            return new ArmadaProtocol.RequestStatus();
        }

        public async Task<ArmadaProtocol.ListOfNameAndValue> GetChangedStatesAndSettingsAsync(string instrument, long revision)
        {
            try
            {
                // Asks for states and settings changed since the given revision, and the revision
                // number is passed through unchanged.
                var req = new ArmadaProtocol.InstrumentAndRevision();
                req.Instrument = instrument;
                req.Revision = revision;
                // Same five-second deadline as GetHeartbeat, but only RpcException is caught here,
                // so a timeout becomes an error alert.
                var response = await client.GetChangedStatesAndSettingsAsync(req, deadline: DateTime.UtcNow.AddSeconds(5.0));
                lastCommunication = DateTime.UtcNow;
                return response;
            }
            catch(Grpc.Core.RpcException e)
            {
                AlertAbout.Error("AB_937693756", $"Could not get changes in state and settings for {instrument}: {e}");
            }
            // A failure yields an empty change list, the same as a reply reporting no changes
            // since the revision.
            return new ArmadaProtocol.ListOfNameAndValue();
        }
    }
}
