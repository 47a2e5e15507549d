/*
 * Connects the navigation model to a vehicle over two kinds of link and turns what arrives into
 * typed objects. MerlinWebSocketConnection reads JSON pushed over a WebSocket into a concurrent
 * queue and sends missions and commands as REST calls on pool threads. NssConnection reads framed
 * binary packets from a TCP client and decodes a few message types into objects. NoConnection
 * answers every call with nothing. Callers poll getMessage for decoded packages and type-check the
 * result. The remaining classes are the packages, requests and sensor records these connections
 * produce or consume.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NaviScanCommunication.Instruments;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using NaviScanCommunication;

namespace NaviModel
{
    /// <summary>
    /// WebSocket plus REST link: the socket feeds onMessage, and outgoing requests go through the
    /// shared MerlinRest instance, each on its own Task.
    /// </summary>
    class MerlinWebSocketConnection : IConnection
    {
        WebSocketWrapper ws;
        RovControl rovc;

        public MerlinRest rest = new MerlinRest();
        /// <summary>
        /// Written by the socket callback and by DoLoad on pool threads, and read by getMessage on
        /// the caller's thread, so it has to be a concurrent queue.
        /// </summary>
        ConcurrentQueue<Object> received = new ConcurrentQueue<object>();

        public MerlinWebSocketConnection(RovControl rovc, String uri)
        {
            this.rovc = rovc;
            rest.url = uri.Trim();
            String wsurl = uri;
            wsurl = wsurl.Replace("http://", "ws://");
            wsurl = wsurl.Replace("https://", "wss://");
            wsurl += "/ws";
            this.ws = WebSocketWrapper.Create(wsurl);
            ws.OnMessage(onMessage);
            ws.Connect();
        }

        public string getStatus()
        {
            if (ws == null)
                return "NOT CONNETED";
            return ws.state;
        }

        /// <summary>
        /// Runs once per text frame. It parses the frame, switches on the lower-cased "package"
        /// field and enqueues one typed object. Any exception inside is logged and the frame is
        /// dropped: a frame that is not a JSON object, a missing field or a value that will not
        /// convert. Nothing is thrown to the socket.
        /// </summary>
        private void onMessage(string json, WebSocketWrapper arg2)
        {
            try
            {
                JObject p = JsonConvert.DeserializeObject(json) as JObject;
                JToken package = p["package"];
                if (package == null)
                {
                    json = alertError(json);
                    return;
                }
                string type = package.ToString().ToLower();
                if (type == "pointcloud")
                {
                    // double 64 binærd encoding
                    byte[] rawdata = Convert.FromBase64String(p["points"].ToString());
                    // Integer division drops any tail shorter than eight bytes, so 50 decoded
                    // bytes give 6 doubles and only the first 48 bytes are copied. BlockCopy uses
                    // the machine's byte order.
                    double[] data = new double[rawdata.Length / 8];
                    Buffer.BlockCopy(rawdata, 0, data, 0, data.Length * 8);
                    MerlinPointCloud pc = new MerlinPointCloud();
                    pc.xyz = data;
                    pc.name = p["name"].ToString();
                    received.Enqueue(pc);
                }
                else if (type == "keyvaluelist")
                {
                    KeyValueList kv = new KeyValueList();
                    // A missing or non-value "time_utc" becomes DateTime.MinValue through getTime.
                    kv.time = getTime(p["time_utc"] as JValue);
                    kv.category = p["category"].ToString();

                    // Each entry must be an object with name, unit and value. One bad entry throws
                    // and the whole list is lost, not only that entry.
                    foreach (JToken item in (p["items"] as JArray))
                    {
                        JObject o = (JObject)item;
                        KeyValueList.item e = getEntry(o);
                        kv.items.Add(e);
                    }

                    received.Enqueue(kv);

                }
                else if (type == "keymessagelist")
                {
                    // Parses the frame a second time, straight into KeyMessageList. Properties
                    // match its fields by name, and "package" has no field to land in.
                    var p3 = JsonConvert.DeserializeObject<KeyMessageList>(json);
                    received.Enqueue(p3);
                }
                else
                {
                    if (type == "response")
                    {
                        int id = 0;
                        // Only a request_id that parses as an int produces a Response. "response"
                        // and "error" must both be present, or the frame ends in the catch.
                        if (int.TryParse(p["request_id"].ToString(), out id))
                        {
                            Response r = new Response();
                            // The id is narrowed to 16 bits to match Response.request_id.
                            r.request_id = (ushort)id;
                            r.state = p["response"].ToString();
                            r.message = p["error"].ToString();
                            received.Enqueue(r);
                            return;
                        }
                        AlertAbout.Warning("7847212", "No id in response package " + json.Substring(0, Math.Min(40, json.Length)));
                    }
                    AlertAbout.Warning("6512742", "Unknown websocket message " + json.Substring(0, Math.Min(40, json.Length)));
                }
            }
            catch (Exception e)
            {
                AlertAbout.Error("856_323", "Error receiving message. " + e.Message);
            }
        }

        /// <summary>
        /// Flattens the frame for the alert. Newlines become spaces, runs of spaces shrink until
        /// the length stops changing, and spaces after commas and colons and inside brackets are
        /// removed. Example: "{\n  \"a\": 1 }" becomes "{\"a\":1}". Only the first 100 characters
        /// are logged.
        /// </summary>
        static private string alertError(string json)
        {
            json = json.Replace("\n", " ");
            // A single pass turns four spaces into two, so the loop repeats until a pass changes
            // nothing.
            while (true)
            {
                string s2 = json.Replace("  ", " ");
                if (s2.Length == json.Length)
                    break;
                json = s2;
            }
            json = json.Replace(", ", ",");
            json = json.Replace(": ", ":");
            json = json.Replace("{ ", "{");
            json = json.Replace("[ ", "[");
            json = json.Replace(" }", "}");
            AlertAbout.Error("E695432", "No package in json message. " + json.Substring(0, Math.Min(100, json.Length)));
            return json;
        }

        private DateTime getTime(JValue j)
        {
            if (j == null)
                return DateTime.MinValue;
            // The value is formatted with a compact date pattern and then parsed by
            // EUtil.parseTimeForgiving.
            DateTime time = EUtil.parseTimeForgiving(j.ToString("yyyyMMddHHmmssfff"));
            // Relabels the result as UTC without shifting it: the ticks stay the same, so 12:00
            // stays 12:00.
            time = new DateTime(time.Ticks, DateTimeKind.Utc);
            return time;
        }

        public void close()
        {
            ws?.Close();
        }

        /// <summary>
        /// Never blocks. It returns one queued package, or null when the queue is empty. Callers
        /// poll it and test the runtime type.
        /// </summary>
        public object getMessage()
        {
            object o;
            if (received.TryDequeue(out o))
                return o;
            return null;
        }

        /// <summary>
        /// Missing "name", "unit" or "value" fields throw here and are caught in onMessage.
        /// </summary>
        private KeyValueList.item getEntry(JObject item)
        {
            return new KeyValueList.item()
            {
                name = item["name"].ToString(),
                unit = item["unit"].ToString(),
                val = (double)(JToken)(JValue)item["value"], // hold utenfor double parenesesen må vi caste manuelt for å få castet til Double istdf.
            };
        }

        public bool isConnected()
        {
            if (ws == null)
                return false;
            return ws.IsConnected;
        }

        public void sendMessage(byte[] a)
        {
        }

        /// <summary>
        /// Dispatches on the runtime type of r. Types not listed are ignored without any report.
        /// Each handler returns before its HTTP call finishes, and the outcome is reported through
        /// the RequestStatus passed on to MerlinRest.
        /// </summary>
        public void SendMessage(RequestStatus status, object r)
        {
            if (r is SendMissionToVehicle)
                SendMissionToVehicle(status, r as SendMissionToVehicle);
            else if (r is UpdateMission)
                UpdateMission(status, r as UpdateMission);
            else if (r is LoadMission)
                StartLoad(status, r as LoadMission);
            else if (r is StartMission)
            {
                Start(status, r as StartMission);
            }
            else if (r is GotoGhost)
            {
                GotoGhost(status, r as GotoGhost);
            }
        }

        /// <summary>
        /// Body of the START command. Json.NET writes the two public fields under these names.
        /// </summary>
        class StartQ
        {
            public string mission_id;
            public int hash_code;
        }

        private void Start(RequestStatus s, StartMission mission)
        {
            // Serialized on the caller's thread, so the mission is read before the pool task
            // starts.
            string json = getStartJson(mission.rovm);
            System.Threading.Tasks.Task.Run(() =>
            {
                post("commands/START", json, s);
            }
            );
        }

        private string getStartJson(Mission rovm)
        {
            // The hash is taken over the same text that SendMissionToVehicle and UpdateMission
            // hash before they replace their placeholder. The two values match when the mission
            // produces the same text both times.
            string json = getMissionJson(rovm);

            var startq = new StartQ()
            {
                mission_id = rovm.Id,
                hash_code = getHashCode(json)
            };
            return JsonConvert.SerializeObject(startq);
        }

        private void GotoGhost(RequestStatus s, GotoGhost gg)
        {
            var gotoG = new JsonRovMissionClasses.JGotoGhost(gg);

            // The request body is built from JGotoGhost, not from the GotoGhost object directly.
            string json = JsonConvert.SerializeObject(gotoG, Formatting.Indented);
            System.Threading.Tasks.Task.Run(() =>
            {
                post("commands/GHOST", json, s);
            }
            );
        }

        private void SendMissionToVehicle(RequestStatus s, SendMissionToVehicle m)
        {
            string json = getMissionJson(m.rovm);
            // The hash covers the text with the quoted placeholder still in it. The placeholder is
            // then replaced by the bare number, so the uploaded JSON holds an integer where the
            // tag string was.
            json = json.Replace("\"HASH_CODE_TAG\"", getHashCode(json).ToString());
            System.Threading.Tasks.Task.Run(() =>
            {
                post("missions/upload", json, s);
            }
            );
        }

        private void UpdateMission(RequestStatus s, UpdateMission m)
        {
            string json = getMissionJson(m.rovm);
            // Same hashing and replacement as the upload, sent to the update endpoint.
            json = json.Replace("\"HASH_CODE_TAG\"", getHashCode(json).ToString());
            System.Threading.Tasks.Task.Run(() =>
            {
                post("missions/update", json, s);
            }
            );
        }

        private void StartLoad(RequestStatus s, LoadMission k)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                DoLoad(s, k);
            }
            );
        }

        /// <summary>
        /// The reply comes back through the receive queue, not as a return value. The LoadMission
        /// is enqueued with result set to the GET body, or to null when rest.get returns null, and
        /// getMessage later hands it out.
        /// </summary>
        private void DoLoad(RequestStatus status, LoadMission command)
        {
            command.result = rest.get("missions/current", status)?.ToString();
            received.Enqueue(command);
        }

        /// <summary>
        /// Logs the path and the body before posting, so the exact payload appears in the log even
        /// if the call fails.
        /// </summary>
        private void post(string command, string json, RequestStatus status)
        {
            GlobalSingleton.LogMessage(command);
            GlobalSingleton.LogMessage(json);
            rest.post(command, json, status);
        }

        private static string getMissionJson(Mission rovm)
        {
            // Mission text goes through the action-list format, and every upload, update and start
            // uses this same conversion.
            var acts = ActionFormat.getMissionAsActionList(rovm);
            return JsonUtil.getJsonString(acts);
        }

        private int getHashCode(string s)
        {
            return Geometry.calculateHash(System.Text.Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// Adds two submenus. Each is given a builder that fills it when called with its own
        /// ActionEater.
        /// </summary>
        public void getCommands(ActionEater ae)
        {
            ae.add("Get", getGetMenu);
            ae.add("Commands", getCommandsMenu);
        }

        /// <summary>
        /// Fills the menu from the vehicle's own list of commands. START and GHOST are skipped
        /// because they carry mission or pose data and are sent through SendMessage. Any failure is
        /// swallowed, and the menu keeps whatever entries were added before it.
        /// </summary>
        private void getCommandsMenu(ActionEater ae)
        {
            try
            {
                JObject r = rest.get("commands", null);
                if (r != null)
                {
                    foreach (JToken command in r["commands"])
                    {
                        string name = command["command"].ToString();
                        if (
                            name == "START" ||
                            name == "GHOST")
                            continue;
                        ae.add(name, new Command(rovc, rest, name).execute);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Generic command bound to one name. Executing it registers a request with rovc and posts
        /// an empty JSON object to commands/&lt;name&gt;.
        /// </summary>
        class Command
        {
            MerlinRest rest;
            string command;
            RovControl rovc;

            public Command(RovControl rovc, MerlinRest rest, string command)
            {
                this.rest = rest;
                this.command = command;
                this.rovc = rovc;
            }

            internal void execute()
            {
                // The request is registered before the post starts, so its status object exists
                // when MerlinRest reports on it.
                RequestStatus status = rovc.addRequest(command, 0);
                System.Threading.Tasks.Task.Run(() =>
                {
                    post(status);
                });
            }

            private void post(RequestStatus status)
            {
                rest.post("commands/" + command, "{}", status);
            }
        }

        /// <summary>
        /// Each entry runs a GET on one endpoint and logs the reply. The first argument is the
        /// label the request is registered under.
        /// </summary>
        private void getGetMenu(ActionEater ae)
        {
            ae.add("Behaviors", () =>
            {
                fireget("Behaviors", "behaviors");
            });
            ae.add("Commands", () =>
            {
                fireget("Commands", "commands");
            });
            ae.add("Datastreams", () =>
            {
                fireget("Datastreams", "datastreams");
            });
            ae.add("Connection", () =>
            {
                fireget("Connetion", "connection");
            });
            ae.add("UTM", () =>
            {
                fireget("UTM", "utm");
            });
            ae.add("Version", () =>
            {
                fireget("Version", "version");
            });

        }

        private void fireget(string name, string command)
        {
            // Random.Next with an exclusive upper bound gives request ids from 0 to 9999.
            RequestStatus status = rovc.addRequest(name, DataModel.random.Next(0, 10000));
            System.Threading.Tasks.Task.Run(() =>
            {
                get(command, status);
            });
        }

        private void get(string command, RequestStatus status)
        {
            // The reply is only logged. A null reply is skipped.
            JObject r = rest.get(command, status);
            if (r != null)
                GlobalSingleton.LogMessage(r.ToString());
        }
    }

    class NoConnection : IConnection
    {
        public void close()
        {
        }

        public object getMessage()
        {
            return null;
        }

        public string getStatus()
        {
            return "Disconnected";
        }

        public bool isConnected()
        {
            return false;
        }

        public void sendMessage(byte[] a)
        {
        }

        public void SendMessage(RequestStatus s, object r)
        {
        }

        public void getCommands(ActionEater ae)
        {
        }
    }

    /// <summary>
    /// Binary TCP link through ETcpClient. Each packet begins with a 32-bit MessageType, and the
    /// body layout depends on that type.
    /// </summary>
    class NssConnection : IConnection
    {
        ETcpClient connection;

        public NssConnection(string ip_port)
        {
            connection = new ETcpClient(ip_port, null);
        }

        public void close()
        {
            connection.close();
        }

        public void sendMessage(byte[] a)
        {
            connection.sendMessage(a);
        }

        /// <summary>
        /// Returns null when nothing is waiting. Four message types are decoded into objects, and
        /// any other type is returned as the raw byte array, so callers must check both cases.
        /// </summary>
        public object getMessage()
        {


            var buf = connection.getMessage();
            if (buf == null)
                return null;
            var type = (MessageType)BitConverter.ToInt32(buf, 0);
            switch (type)
            {
                case MessageType.PROJECT_SPECIFIC_SENSOR_UPDATES_START:
                    {
                        var m = new MessageInterpreter(buf);
                        var h = new MessageHeader();
                        var methane = new Methane();
                        m.getobj(h);
                        m.getobj(methane);
                        // Leftover bytes mean the body is longer than the decoded layout. An alert
                        // is raised, but the object is still returned.
                        if (!m.atEnd())
                        {
                            AlertAbout.Error("78562280_" + type.ToString(), "Packet size mismatch");
                        }
                        return methane;
                    }
                case MessageType.MULTIBEAM_SCAN_DATA_UPD:
                    {
                        var m = new MessageInterpreter(buf);
                        var h = new MessageHeader();
                        var msc = new MultibeamScan2();
                        m.getobj(h);
                        m.getobj(msc);
                        if (!m.atEnd())
                        {
                            AlertAbout.Error("90463265_" + type.ToString(), "Packet size mismatch");
                        }
                        return msc;
                    }
                case MessageType.GENERIC_SENSORS_UPDATES_START:
                    {
                        var m = new MessageInterpreter(buf);
                        var h = new MessageHeader();
                        m.getMessageHeader(h);
                        var v = new Navigation();
                        m.getULong(ref v.unix_time_millis);
                        m.getDouble(ref v.easting_m);
                        m.getDouble(ref v.northing_m);
                        m.getDouble(ref v.z_pos_m);
                        m.getDouble(ref v.heading_deg);
                        m.getDouble(ref v.roll_deg);
                        m.getDouble(ref v.pitch_deg);
                        // Values inside these ranges are taken as geographic coordinates rather
                        // than metres and converted through the data model's geodesy. Easting is
                        // passed as the first component. Example: 10.5 and 59.9 pass both checks
                        // and are converted, while easting 500000 fails the first check and is
                        // kept. A null conversion result keeps the raw values.
                        if (-180 <= v.easting_m && v.easting_m <= 180)
                            if (-90 <= v.northing_m && v.northing_m <= 90)
                            {

                                double latrad = v.easting_m;
                                double lonrad = v.northing_m;

                                EVector2D geo = GlobalSingleton.DataModel.GetGeodesy().WGS84LonLat2EN_m(new EVector2D(latrad, lonrad));
                                if (geo != null)
                                {
                                    v.easting_m = geo.x;
                                    v.northing_m = geo.y;
                                }
                            }
                        return v;
                    }
                case MessageType.DEVICE_PARAMETER_SPEC_RPL:
                    {
                        var r = new MessageInterpreter(buf);
                        var hh = new MessageHeader();
                        r.getMessageHeader(hh);
                        var ss = new SensorSettings();
                        // After the sensor come four 16-bit counts. The int and float counts then
                        // decide how many parameters of each kind are decoded, ints first.
                        r.getSensor(ss.sensor);
                        ushort intos = (ushort)ss.parameters.OfType<SensorSettings.IntParam>().Count();
                        ushort flots = (ushort)ss.parameters.OfType<SensorSettings.FloatParam>().Count();
                        ushort statuses = 0;
                        ushort texts = 0;
                        r.getUShort(ref intos);
                        r.getUShort(ref flots);
                        r.getUShort(ref statuses);
                        r.getUShort(ref texts);
                        for (int i = 0; i < intos; i++)
                        {
                            var p = new SensorSettings.IntParam();
                            r.getIntParam(p);
                            ss.parameters.Add(p);
                        }
                        for (int i = 0; i < flots; i++)
                        {
                            var p = new SensorSettings.FloatParam();
                            r.getFloatParam(p);
                            ss.parameters.Add(p);
                        }

                        return ss;
                    }
            }
            return buf;
        }

        public string getStatus()
        {
            return connection.getStatus();
        }

        public bool isConnected()
        {
            return connection.isConnected();
        }

        public void SendMessage(RequestStatus s, object r)
        {
            if (r is SendMissionToVehicle)
            {
                SendMissionToVehicle(r as SendMissionToVehicle);
            }
            if (r is StartMission)
            {
                Start(r as StartMission);
            }
        }

        private int SendMissionToVehicle(SendMissionToVehicle o)
        {
            return 0;
        }

        /// <summary>
        /// Frame layout: 4-byte type, 4-byte total length, 2-byte request_id, then the payload. The
        /// length counts the 10 header bytes, so a 6-byte payload gives 16. BitConverter uses the
        /// machine's byte order.
        /// </summary>
        public void sendMessage(MessageType type, UInt16 request_id, byte[] data)
        {
            var a = new List<byte>();
            a.AddRange(BitConverter.GetBytes((int)(UInt32)type));
            a.AddRange(BitConverter.GetBytes((int)(UInt32)(data.Length + 10)));
            a.AddRange(BitConverter.GetBytes((UInt16)(request_id))); // request_id
            a.AddRange(data);
            connection?.sendMessage(a.ToArray());
        }

        private int Start(StartMission o)
        {
            return 0;
        }

        public void getCommands(ActionEater ae)
        {
            ae.add("SUBSCRIBE_SENSORS_UPDATES", onSubscribeUpdates);
        }

        /// <summary>
        /// Builds the packet by hand rather than through sendMessage. It is three 4-byte integers,
        /// twelve bytes in all, with no request_id field.
        /// </summary>
        private void onSubscribeUpdates()
        {
            var a = new List<byte>();
            a.AddRange(BitConverter.GetBytes(1));
            a.AddRange(BitConverter.GetBytes((((int)12))));
            a.AddRange(BitConverter.GetBytes(0x10000000));
            connection.sendMessage(a.ToArray());
        }

    }

    /// <summary>
    /// Plain holder for sensor attributes, set once in the constructor.
    /// </summary>
    public class AttributePackage
    {
        public string sensorType;
        public string protocol;
        public string ip;
        public int port;
        public string uri;
        public byte sensorSeq;

        public AttributePackage(string sensorType, string protocol, string ip, int port, string uri, byte sensorSeq)
        {
            this.sensorType = sensorType;
            this.protocol = protocol;
            this.ip = ip;
            this.port = port;
            this.uri = uri;
            this.sensorSeq = sensorSeq;
        }
    }

    public class ImagePackage
    {
        public string id;
        public byte[,,] img;

        public ImagePackage(string id, byte[,,] img)
        {
            this.id = id;
            this.img = img;
        }
    }

    /// <summary>
    /// Filled by Json.NET from "keymessagelist" frames. The field names must match the JSON
    /// property names.
    /// </summary>
    public class KeyMessageList
    {
        public string category;
        public List<Item> items = new List<Item>();
        public class Item
        {
            public string name;
            public string message;
            public Dictionary<string, string> attributes = new Dictionary<string, string>();
        }

    }

    /// <summary>
    /// Same shape as KeyValueList, except each value is an untyped object.
    /// </summary>
    public class KeyObjectList
    {
        public DateTime time;
        public string category;
        public List<item> items = new List<item>();

        [System.Diagnostics.DebuggerDisplay("{name}={val}{unit}")]

        public class item
        {
            public string name;
            public Object val;
            public string unit;
            public item()
            {
            }
        }
    }

    /// <summary>
    /// Built field by field in onMessage from "keyvaluelist" frames. The time is UTC, or MinValue
    /// when absent.
    /// </summary>
    public class KeyValueList
    {
        public DateTime time;
        public string category;
        public List<item> items = new List<item>();

        /// <summary>
        /// Shows an item in the debugger as name=valueunit, so name "depth", val 12.5 and unit "m"
        /// display as "depth=12.5m".
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{name}={val}{unit}")]

        public class item
        {
            public string name;
            public Double val;
            public string unit;
        }
    }

    /// <summary>
    /// Point cloud from a "pointcloud" frame. Coordinates are stored interleaved as x, y, z, so 7
    /// doubles give 2 points and the seventh is ignored.
    /// </summary>
    class MerlinPointCloud : IScanProvider
    {
        public double[] xyz;
        public string name;

        public int getNumberOfPoints()
        {
            return xyz.Length / 3;
        }

        /// <summary>
        /// Point i reads elements 3i, 3i+1 and 3i+2. An index at or past the point count throws.
        /// </summary>
        public void getPoint(int index, PointInfo xyz_m)
        {
            xyz_m.x = xyz[index * 3];
            xyz_m.y = xyz[index * 3 + 1];
            xyz_m.z = xyz[index * 3 + 2];
        }

        public bool IsLogging()
        {
            return false;
        }

        public bool getScanInfo(ScanInfo si)
        {
            return false;
        }
    }

    class Methane : IReadable
    {
        public UInt64 unix_time_millis;
        public double methane_ppmv;
        public double methane_raw;
        public double temperature;
        public double transmission_health;
        public double leakage_humidity;
        /// <summary>
        /// The read order must match the field order on the wire: one unsigned 64-bit time followed
        /// by five doubles.
        /// </summary>
        public void read(MessageInterpreter c)
        {
            c.getULong(ref unix_time_millis);
            c.getDouble(ref methane_ppmv);
            c.getDouble(ref methane_raw);
            c.getDouble(ref temperature);
            c.getDouble(ref transmission_health);
            c.getDouble(ref leakage_humidity);

        }
    }

    public struct SensorPosition
    {
        public double latitude_rad;
        public double longitude_rad;
        public float northing_m;
        public float easting_m;
        public float depth_m;
        public float heading_rad;
        public float roll_rad;
        public float pitch_rad;
        public byte zone;
        public bool north;

        /// <summary>
        /// Fields are read in declaration order, doubles first, then floats, then zone and
        /// hemisphere flag.
        /// </summary>
        internal void read(MessageInterpreter c)
        {
            c.getDouble(ref latitude_rad);
            c.getDouble(ref longitude_rad);
            c.getFloat(ref northing_m);
            c.getFloat(ref easting_m);
            c.getFloat(ref depth_m);
            c.getFloat(ref heading_rad);
            c.getFloat(ref roll_rad);
            c.getFloat(ref pitch_rad);
            c.getByte(ref zone);
            c.getBool(ref north);
        }
    }

    /// <summary>
    /// Multibeam scan whose points are integer offsets from the sensor position carried in the same
    /// packet.
    /// </summary>
    public class MultibeamScan2 : IReadable, IScanProvider
    {
        public UInt64 unix_time_millis;
        public SensorPosition sensorpos;
        public UInt32 number_of_points;
        public int[] ptsx;
        public int[] ptsy;
        public int[] ptsz;
        public UInt16[] intensity_and_quality;

        public int getNumberOfPoints()
        {
            return (int)number_of_points;
        }

        public void getPoint(int index, PointInfo xyz_m)
        {
            // Offsets are scaled by 0.00001 and added to the sensor position, so ptsx 150000 puts
            // the point 1.5 east of sensorpos.easting_m.
            xyz_m.x = ptsx[index] * 0.00001 + sensorpos.easting_m;
            xyz_m.y = ptsy[index] * 0.00001 + sensorpos.northing_m;
            xyz_m.z = ptsz[index] * 0.00001 + sensorpos.depth_m;
        }

        public bool IsLogging()
        {
            return true;
        }

        public void read(MessageInterpreter c)
        {
            c.getULong(ref unix_time_millis);
            sensorpos.read(c);
            c.getUInt(ref number_of_points);

            var xs = new List<int>();
            var ys = new List<int>();
            var zs = new List<int>();


            var iqs = new List<UInt16>();
            // Stops at the announced count or at the end of the buffer, whichever comes first.
            for (uint i = 0; i < number_of_points && !c.atEnd(); i++)
            {
                int px = 0, py = 0, pz = 0;
                UInt16 iq = 0;
                c.getInt(ref px);
                c.getInt(ref py);
                c.getInt(ref pz);
                c.getUShort(ref iq);
                xs.Add(px);
                ys.Add(py);
                zs.Add(pz);
                iqs.Add(iq);
            }
            this.ptsx = xs.ToArray();
            this.ptsy = ys.ToArray();
            this.ptsz = zs.ToArray();
            this.intensity_and_quality = iqs.ToArray();
            // The stored count is replaced by the number actually read. If the header says 100 but
            // data for 60 arrives, the count becomes 60 and matches the arrays.
            number_of_points = (UInt32)xs.Count;
        }

        public bool getScanInfo(ScanInfo si)
        {
            return false;
        }
    }

    /// <summary>
    /// Older scan layout with a relative time, mount pose and flat position fields ahead of the
    /// points. The points decode the same way as in MultibeamScan2.
    /// </summary>
    public class MultibeamScan : IReadable, IScanProvider
    {
        public Int32 rel_time;
        public UInt64 unix_time_millis;
        //sensorpos mnt pos
        public float mnt_x;
        public float mnt_y;
        public float mnt_z;
        public float mnt_roll;
        public float mnt_pitch;
        public float mnt_heading;
        //sensorpos
        public double northing;
        public double easting;
        public float z;
        public float heading;
        public float roll;
        public float pitch;


        public UInt32 number_of_points;
        public int[] ptsx;
        public int[] ptsy;
        public int[] ptsz;
        public UInt16[] intensity_and_quality;

        public int getNumberOfPoints()
        {
            return (int)number_of_points;
        }

        public void getPoint(int index, PointInfo xyz_m)
        {
            // The same 0.00001 scaling, added to the easting, northing and z fields.
            xyz_m.x = ptsx[index] * 0.00001 + easting;
            xyz_m.y = ptsy[index] * 0.00001 + northing;
            xyz_m.z = ptsz[index] * 0.00001 + z;
        }
        public bool IsLogging()
        {
            return true;
        }

        /// <summary>
        /// Reads relative time, absolute time, six mount floats, northing and easting as doubles,
        /// then four floats and the point count, in that order.
        /// </summary>
        public void read(MessageInterpreter c)
        {
            c.getInt(ref rel_time);
            c.getULong(ref unix_time_millis);
            c.getFloat(ref mnt_x);
            c.getFloat(ref mnt_y);
            c.getFloat(ref mnt_z);
            c.getFloat(ref mnt_roll);
            c.getFloat(ref mnt_pitch);
            c.getFloat(ref mnt_heading);
            c.getDouble(ref northing);
            c.getDouble(ref easting);
            c.getFloat(ref z);
            c.getFloat(ref heading);
            c.getFloat(ref roll);
            c.getFloat(ref pitch);
            c.getUInt(ref number_of_points);

            var xs = new List<int>();
            var ys = new List<int>();
            var zs = new List<int>();


            var iqs = new List<UInt16>();
            for (uint i = 0; i < number_of_points && !c.atEnd(); i++)
            {
                int px = 0, py = 0, pz = 0;
                UInt16 iq = 0;
                c.getInt(ref px);
                c.getInt(ref py);
                c.getInt(ref pz);
                c.getUShort(ref iq);
                xs.Add(px);
                ys.Add(py);
                zs.Add(pz);
                iqs.Add(iq);
            }
            this.ptsx = xs.ToArray();
            this.ptsy = ys.ToArray();
            this.ptsz = zs.ToArray();
            this.intensity_and_quality = iqs.ToArray();
            number_of_points = (UInt32)xs.Count;
        }

        public bool getScanInfo(ScanInfo si)
        {
            return false;
        }
    }

    /// <summary>
    /// Pose decoded by NssConnection. Easting and northing may already have been converted from
    /// geographic values there.
    /// </summary>
    public class Navigation
    {
        public UInt64 unix_time_millis;
        public double easting_m;
        public double northing_m;
        public double z_pos_m;
        public double heading_deg;
        public double roll_deg;
        public double pitch_deg;
    }

    /// <summary>
    /// Inside this class Object names the nested struct, not System.Object, so the list holds box
    /// sizes and offsets.
    /// </summary>
    public class ObjectsPackage
    {
        public UInt64 unix_time_millis;
        public int id;
        public List<Object> objects = new List<Object>();

        public struct Object
        {
            public double forward_m;
            public double side_m;
            public double down_m;
            public double height_m;
            public double width_m;
        }

        public ObjectsPackage(int id)
        {
            this.id = id;
        }
    }

    public class ObstaclesPackage
    {
        public UInt64 unix_time_millis;
        public int id;
        public List<Obstacle> obstacles = new List<Obstacle>();

        public struct Obstacle
        {
            public double forward_m;
            public double side_m;
            public double size;
        }

        public ObstaclesPackage(int id)
        {
            this.id = id;
        }
    }

    /// <summary>
    /// Reply to a REST request, read from a "response" frame, with the id narrowed to 16 bits.
    /// </summary>
    class Response
    {
        public UInt16 request_id;
        public string message;
        public string state;
    }

    /// <summary>
    /// Tracks one outgoing request. It is created through rovc.addRequest and handed to MerlinRest
    /// to report on.
    /// </summary>
    public class RequestStatus
    {
        public int request_id;
        public String status;
        public estate state;
    }

    public class Request : RequestStatus
    {
        public String name;

        public DateTime time_of_request;
        public DateTime time_of_reply;

    }

    /// <summary>
    /// Empty base for commands passed as object to SendMessage, where they are dispatched by
    /// runtime type.
    /// </summary>
    public class KMessage
    {
    }

    public class SendMissionToVehicle : KMessage
    {
        public Mission rovm;
    }

    public class UpdateMission : KMessage
    {
        public Mission rovm;
    }

    public class StartMission : KMessage
    {
        public Mission rovm;
    }

    /// <summary>
    /// The result is filled with the current mission text by DoLoad before the object is queued
    /// back.
    /// </summary>
    public class LoadMission : KMessage
    {
        public string result;
    }

    /// <summary>
    /// Target pose for the GHOST command, converted through JGotoGhost before sending.
    /// </summary>
    public class GotoGhost : KMessage
    {
        public double e;
        public double n;
        public double z;
        public double roll;
        public double pitch;
        public double heading;
    }

    /// <summary>
    /// Parameter description decoded from DEVICE_PARAMETER_SPEC_RPL. The parameters list mixes
    /// IntParam and FloatParam entries, ints first.
    /// </summary>
    public class SensorSettings
    {
        public Sensor sensor = new Sensor();
        public List<Parameter> parameters = new List<Parameter>();

        public class Sensor
        {
            public byte type;
            public byte seq;
        }

        public class Parameter
        {
            public UInt32 param_id;
            public bool writable;
        }

        public class IntParam : Parameter
        {
            public Int64 min;
            public Int64 max;
        }

        public class FloatParam : Parameter
        {
            public double min;
            public double max;
        }
    }
}
