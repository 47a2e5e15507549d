/*
 * Implements a text protocol over TCP and UDP. Packets of the form
 * "$CALTATEC,<type>,<subtype>,<name>,KEY=VALUE ...*FF" are parsed into, and built from,
 * onlinePacket objects. A server side turns on TCP listeners with AllowConnections; each listener
 * owns a UDP responder on port 9800 that answers a G,1 request with a G,2 reply advertising its
 * TCP port, Name and repoName. A client side calls SearchServers, which waits out a timeout while
 * BroadcastSearcher objects collect replies, then calls connect on a chosen searchResult. Accepted
 * and outgoing connections share the locked connections list, which feeds the send methods and the
 * connection events, and a static logger writes leveled entries to a file or the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;

using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;

using System.IO;
using System.Windows;
using System.Reflection;

namespace Alvetro.Utils.AlvetroIO{

    public class AlvetroOnline : IDisposable {
        /// <summary>
        /// Static and set by every constructor, so it stays null until the first AlvetroOnline is
        /// built. The IPv6 responders join this group and GetAllSearchIPs reads its address, so an
        /// instance must exist before either runs.
        /// </summary>
        public static IPEndPoint MulticastIP;

        private readonly ISearchResultService _searchResultService;

        public AlvetroOnline()
        {
            _searchResultService = new SearchResultService();
            MulticastIP=new IPEndPoint(IPAddress.Parse("FF02::4549:5641"),9800);
            packageType2HMR = populatePackageTypeDictionary();
        }

        /// <summary>
        /// Holds every live TCP connection, accepted or outgoing. Every access in this class locks
        /// on the list itself, and entries leave it through disconnect, disconnectAll or the
        /// connection's onClose event.
        /// </summary>
        public List<ITcpConnection> connections=new List<ITcpConnection>();

        /// <summary>
        /// One protocol message: a request letter, a numeric subtype and string values under
        /// uppercase keys, convertible to and from the wire text.
        /// </summary>
        public class onlinePacket{
            public char reqType=(char)0;
            public string rawPacket=string.Empty;
            /// <summary>
            /// A reqType of 0 with a subType of -1 means the text never matched the header pattern.
            /// </summary>
            public int subType=-1;

            /// <summary>
            /// parsePacket, setValue and setDoubleValue store keys uppercased, which is what lets
            /// getValue find them whatever case the caller uses.
            /// </summary>
            public Dictionary<string, string> keyVal = new Dictionary<string, string>();

            public onlinePacket(packetType t) {
                type=t;
            }
            public onlinePacket(char type, int subtype) {
                this.reqType=type;
                this.subType=subtype;
            }
            onlinePacket(int t) {
                type=(packetType)t;
            }
            public onlinePacket(string msg) {
                parsePacket(msg);
            }
            private static char[] firstSplit=new char[] { ',' };
            /// <summary>
            /// Checks the header groups in order: group 1 must equal "$CALTATEC", group 2 must be
            /// one character (the request letter) and group 3 must parse as an int subtype. The
            /// optional group 4 is a ",name" field that is ignored, and the last group is the body.
            /// Any failed check returns with only rawPacket set and no values.
            /// </summary>
            void parsePacket(string msg) {

                rawPacket=msg;

                System.Text.RegularExpressions.GroupCollection groups=null;
                // For "$CALTATEC,G,2, PORT=5000 NAME=x" the optional name group cannot be followed
                // by another comma, so it is skipped and the body becomes " PORT=5000 NAME=x".
                Regex headRegex=new Regex(@"([^,]*),([^,]*),([^,]*)(,[^,]*)?,(.*)");

                if(headRegex.IsMatch(rawPacket)) {
                    Match m=headRegex.Match(rawPacket);

                    if(m.Success) {
                        groups = m.Groups;
                    }
                } else {
                    return;
                }
                
                if(groups.Count < 5) {
                    return;
                }

                if(groups[1].ToString().CompareTo("$CALTATEC")!=0) {
                    return;
                }

                if(groups[2].Length!=1) {
                    return;
                }
                // When parsing fails, int.TryParse writes 0 into subType, so a rejected packet can
                // end with subType 0 rather than -1.
                if(int.TryParse(groups[3].ToString(), out this.subType)==false) {
                    return;
                }


                // Lowercase letters are normalised, so "g" on the wire compares equal to 'G' in
                // the UDP responder.
                this.reqType = groups[2].ToString().ToUpper()[0];
                
                // Each repetition captures a key (no '=' or whitespace) and a value that runs up
                // to whitespace followed by the next key. Values may therefore contain spaces: in
                // "NAME=my box REPO=x" the greedy value backs off until whitespace follows, giving
                // NAME="my box" and REPO="x".
                Regex keyValueRegex=new Regex(@"(([^=\s]+)=([^=]*)(?:\s+|$))+");
                string allBodyString=groups[groups.Count - 1].ToString();
                // For C,10 (RAWDATA) the body ends at the first quote-asterisk pair and keeps the
                // closing quote, so an asterisk inside the quoted value survives. Every other type
                // is cut at its first '*', which drops the trailer.
                if(reqType=='C' && subType==10) {
                    int endIdx=allBodyString.IndexOf("\"*");
                    if(endIdx > -1) {
                        allBodyString=allBodyString.Substring(0, endIdx + 1);
                    }
                } else {
                    int endIdx=allBodyString.IndexOf('*');
                    if(endIdx > -1) {
                        allBodyString=allBodyString.Substring(0, endIdx);
                    }
                }

                // Only the first match is used. Because the group repeats, its Captures hold every
                // pair in order, with keys and values at the same index, and a repeated key keeps
                // its last value.
                if(keyValueRegex.IsMatch(allBodyString)) {
                    System.Text.RegularExpressions.Match m=keyValueRegex.Match(allBodyString);
                    Group keyGroup=m.Groups[2];
                    Group valGroup=m.Groups[3];

                    CaptureCollection keyCollection=keyGroup.Captures;
                    CaptureCollection valueCollection=valGroup.Captures;
                    for(int i=0; i<keyCollection.Count; ++i) {
                        string key=keyCollection[i].ToString().ToUpper();
                        string val=valueCollection[i].ToString();
                        // Trim removes padding, and also a trailing CRLF when the body had no '*'.
                        // The surrounding double quotes are then stripped.
                        val=val.Trim();
                        val=val.Trim(new char[] { '\"' });
                        this.keyVal[key]=val;
                    }
                }

            }
            public override string ToString() {
                return createPacket();
            }
            /// <summary>
            /// Returns '*' followed by the two hex digits of 0xff, so every built packet ends with
            /// "*FF\r\n".
            /// </summary>
            string calcCRCStr(string str) {
                char c1='*';
                byte b=0xff;
                return c1.ToString()+ b.ToString("X2");
            }

            /// <summary>
            /// Writes the header, the name from packageType2HMR, the pairs separated by single
            /// spaces in the dictionary's enumeration order, then the trailer and CRLF. Values are
            /// written as they are, without quoting. Example: reqType 'C', subType 3 and LAT=1.00
            /// give "$CALTATEC,C,3,POS,LAT=1.00*FF\r\n".
            /// </summary>
            public string createPacket() {
                string tstr=String.Empty;
                // Types absent from packageType2HMR get an empty name field, giving two adjacent
                // commas, e.g. "$CALTATEC,G,2,,".
                if(packageType2HMR.TryGetValue(this.type, out tstr)==false) {
                    tstr=String.Empty;
                }

                string str="$CALTATEC,"+reqType.ToString()+","+subType.ToString()+","+tstr+",";

                int i=0;
                foreach(KeyValuePair<string, string> kv in keyVal) {
                    if(i==0) {
                        str+= kv.Key+"="+kv.Value;
                    } else {
                        str+= " "+kv.Key+"="+kv.Value;
                    }
                    i++;
                }
                str+= calcCRCStr(str)+"\r\n";

                return str;
            }

            /// <summary>
            /// Returns defVal when the key is absent or stored with a null value.
            /// </summary>
            public string getValue(string key, string defVal) {
                string val=getValue(key);
                if(val!=null) {
                    return val;
                }
                return defVal;
            }
            /// <summary>
            /// The key is uppercased before the lookup; null means absent.
            /// </summary>
            public string getValue(string key) {
                string val="";
                if(keyVal.TryGetValue(key.ToUpper(), out val)) {
                    return val;
                }
                return null;
            }
            public void setValue(string key, string value) {
                keyVal[key.ToUpper()]=value;
            }
            public void setDoubleValue(string key, double value) {
                setDoubleValue(key, value, null);
            }
            /// <summary>
            /// The float is widened to double and gets the same default "F2" format.
            /// </summary>
            public void setFloatValue(string key, float value) {
                setDoubleValue(key, (double)value, null);
            }
            /// <summary>
            /// Formats with the invariant culture, so the decimal separator is '.' whatever the
            /// machine locale. A null format means "F2", so 3.14159 is stored as "3.14".
            /// </summary>
            public void setDoubleValue(string key, double value, string format) {
                if(format==null) {
                    format="F2";
                }
                keyVal[key.ToUpper()]=value.ToString(format, CultureInfo.InvariantCulture);
            }
            /// <summary>
            /// Packs the request letter's character code into bits 16 and up and the subtype into
            /// the low 16 bits, matching the packetType values. For example 'R' is 0x52, so
            /// Request_ProjectLocation 0x520001 means R,1, and C,10 is 0x43000a. The setter splits
            /// a value the same way.
            /// </summary>
            public packetType type {
                get {
                    return (packetType)(((int)reqType << 16)+subType);
                }set {
                    int t=(int)value;
                    this.subType=t&0xffff;
                    this.reqType=(char)((t >> 16));
                }
            }

        }

        /// <summary>
        /// Setting it also changes the REPO text that each existing discovery responder advertises,
        /// skipping listeners that are null. Name, by contrast, is read only when a listener is
        /// created.
        /// </summary>
        public string repoName {
            get {
                return _repoName;
            }
            set {
                _repoName = value;
                tcpserverV4?.SetRepoName(_repoName);
                tcpserverV6?.SetRepoName(_repoName);
                udpserverV4?.SetRepoName(_repoName);
            }
        }

        /// <summary>
        /// A discovered server: the endpoint given at construction plus the packet. Equality comes
        /// from IPEndPoint, so two results with the same address and port are equal whatever their
        /// packets hold.
        /// </summary>
        public class searchResult:IPEndPoint, IComparable{
            public onlinePacket pkt;
            public override string ToString() {
                return pkt.getValue("NAME", string.Empty)+" "+pkt.getValue("REPO", string.Empty)+"("+Address?.ToString()+")";
            }
            public string logicName=string.Empty;

            public searchResult(IPEndPoint remote, onlinePacket pkt):base(remote.Address, remote.Port) {
                this.pkt=pkt;
                this.logicName=pkt.getValue("NAME", string.Empty);
            }

            /// <summary>
            /// Orders results by an ordinal comparison of ToString, that is by name, then repo,
            /// then address text.
            /// </summary>
            public int CompareTo(object obj) {
                return string.Compare(ToString(), obj.ToString(), StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// A TCP listening socket that passes accepted sockets to onNewClient and owns a UDP
        /// responder advertising the port it bound.
        /// </summary>
        private class tcpListener:AlvetroSocket {
            udpListener udp;
            public delegate void onConnection(Socket sock, IPEndPoint remote);

            public void Dispose() {
                this.udp.Close();
                this.udp=null;
                this.Close();
            }

            public void SetRepoName(string repoName)
            {
                udp.RepoName = repoName;
            }

            public event onConnection onNewClient;

            /// <summary>
            /// The AlvetroSocket base calls this for each accepted socket. With no subscriber,
            /// nothing is done with the socket here.
            /// </summary>
            protected override void onAcceptConnection(Socket sock, IPEndPoint remote) {
                if(onNewClient!=null) {
                    onNewClient.Invoke(sock, remote);
                }
            }
            public tcpListener() {

            }
            /// <summary>
            /// Multicast variant: it creates a multicast group at the given address and port, and
            /// its responder adds IP=&lt;that address&gt; to every reply. After creation, mcaddr's
            /// port is replaced by the local port, and sendToAll's multicast goes to that endpoint.
            /// </summary>
            public class udpV4:tcpListener {
                public IPEndPoint mcaddr;
                public udpV4(IPAddress addr, int port, string Name, string repoName) {
                    mcaddr=new IPEndPoint(addr, port);
                    createMulticastGroup(mcaddr);
                    mcaddr.Port=this.localEndPoint().Port;

                    // The responder's address family follows the family of the multicast address.
                    if(addr.AddressFamily==AddressFamily.InterNetwork) {
                        udp=new udpListener.V4(addr, this.localEndPoint().Port, Name, repoName);
                    } else {
                        udp=new udpListener.V6(addr, this.localEndPoint().Port, Name, repoName);
                    }


                }
            }
            /// <summary>
            /// Binds TCP on every IPv4 address at the given port and listens. The responder reports
            /// the port read back from localEndPoint(), i.e. the port actually bound, not the
            /// argument.
            /// </summary>
            public class V4:tcpListener {
                public V4(int port, string Name, string repoName) {
                    IPEndPoint t=new IPEndPoint(IPAddress.Any, port);
                    this.bind(connTypes.TCP, t);
                    this.listen();


                    udp=new udpListener.V4(this.localEndPoint().Port, Name, repoName);

                }
            }
            /// <summary>
            /// IPv6 counterpart of V4, bound on IPv6Any.
            /// </summary>
            public class V6:tcpListener {

                public V6(int port, string Name, string repoName) {
                    IPEndPoint t=new IPEndPoint(IPAddress.IPv6Any, port);
                    this.bind(connTypes.TCP, t);
                    this.listen();

                    udp=new udpListener.V6(this.localEndPoint().Port, Name, repoName);

                }
            }

            /// <summary>
            /// Discovery responder that replies to G,1 requests with its listener's TCP port, name
            /// and repo.
            /// </summary>
            class udpListener:AlvetroSocket {
                public string RepoName = "unset";

                string n="unset";
                int port=0;
                /// <summary>
                /// When set, each reply adds IP=&lt;address&gt;.
                /// </summary>
                IPAddress ipOverride=null;

                public udpListener(int TCPport, string name, string repo) {
                    this.RepoName=repo;
                    this.n=name;
                    this.port=TCPport;
                }

                /// <summary>
                /// Decodes the datagram as ASCII and parses it, ignoring anything that is not a G,1
                /// request, including text that fails to parse. The reply goes back to the sender's
                /// endpoint with an empty name field, as in "$CALTATEC,G,2, PORT=5000 NAME=a
                /// REPO=b\r\n". parsePacket accepts that form, and Trim removes the leading space
                /// and the CRLF from the last value.
                /// </summary>
                protected override void onReadData(byte[] bytes, IPEndPoint remote) {
                    string msg=System.Text.Encoding.ASCII.GetString(bytes);

                    onlinePacket pkt=new onlinePacket(msg);

                    if(pkt.reqType!='G') {
                        return;
                    }
                    if(pkt.subType!=1) {
                        return;
                    }

                    string sendStr;
                    if(ipOverride==null) {
                        sendStr="$CALTATEC,G,2, PORT="+port.ToString()+" NAME="+n+" REPO="+RepoName+"\r\n";
                    } else {
                        sendStr="$CALTATEC,G,2, PORT="+port.ToString()+" NAME="+n+" REPO="+RepoName+" IP="+ipOverride.ToString()+"\r\n";

                    }

                    sendTo(sendStr, remote);
                }

                /// <summary>
                /// Both IPv4 constructors bind UDP port 9800 on every IPv4 address, whatever the
                /// TCP port is.
                /// </summary>
                public class V4:udpListener {
                    public V4(int TCPport, string name, string repo):base(TCPport, name, repo) {
                        this.bind(connTypes.UDP, new IPEndPoint(IPAddress.Any, 9800));
                    }
                    public V4(IPAddress ip, int TCPport, string name, string repo):base(TCPport, name, repo) {
                        this.bind(connTypes.UDP, new IPEndPoint(IPAddress.Any, 9800));
                        this.ipOverride=ip;
                    }
                }
                /// <summary>
                /// The IPv6 responders also join the static MulticastIP group, so they receive
                /// requests sent to that group.
                /// </summary>
                public class V6:udpListener {
                    public V6(int TCPport, string name, string repo):base(TCPport, name, repo) {
                        this.bind(connTypes.UDP, new IPEndPoint(IPAddress.IPv6Any, 9800));
                        this.joinMulticastGroup(MulticastIP);
                    }
                    public V6(IPAddress ip, int TCPport, string name, string repo):base(TCPport, name, repo) {
                        this.bind(connTypes.UDP, new IPEndPoint(IPAddress.IPv6Any, 9800));
                        this.joinMulticastGroup(MulticastIP);
                        this.ipOverride=ip;
                    }
                }
            }
        }

        /// <summary>
        /// One listener per address family. Each is null while connections are not allowed or when
        /// its creation failed.
        /// </summary>
        private tcpListener tcpserverV4=null;
        private tcpListener tcpserverV6=null;
        private tcpListener.udpV4 udpserverV4=null;

        private string _repoName = "unset";

        /// <summary>
        /// Port for new listeners. Set TcpPort before AllowConnections or AllowMulticastMonitors,
        /// because listeners read it only when they are created.
        /// </summary>
        private ushort m_AllowConnectionsOnPort=0;

        /// <summary>
        /// Guards both search methods, so a call made while a search is running returns an empty
        /// list at once. It is a plain bool field, not a lock.
        /// </summary>
        private bool m_bIsSearchingForServers=false;

        /// <summary>
        /// Advertised as NAME by the responders and read only when a listener is created.
        /// </summary>
        public string Name = "unset";

        public enum Protocols
        {
            SceneServer=1,
            NaviPacRemoteAccess = 2,
            NaviSuiteDeepLearning = 3,
            NaviScan = 4,
            NaviSuitePhotogrammetry =5,
            OceanBottomNodeServer =6,
            VSlamCamera = 7,
            DDS = 8
        }

        /// <summary>
        /// Each value is the request letter's character code shifted left by 16, plus the subtype,
        /// as produced by onlinePacket.type and packetTypeFromString.
        /// </summary>
        public enum packetType {
            Request_ProjectLocation =0x520001,
            Request_ObjectName=0x520002,
            Request_ENV=0x520003,
            Request_ObjectNameRefresh=0x520004,

            Answer_ProjectLocation=0x410001,
            Answer_ObjectName=0x410002,
            Answer_ENV=0x410003,

            Continuous_Position=0x430003,
            Continuous_Anchor=0x430004,
            Continuous_Waypoint=0x430005,
            Continuous_Runline=0x430006,
            Continuous_Vessel=0x430007,
            Continuous_MLB=0x430008,
            Continuous_Event=0x430009,
            Continuous_Raw=0x43000a,
            Continuous_Depth=0x43000b,
            Continuous_Angle=0x43000c,
            Continuous_Cable=0x43000d,
            Continuous_TDP=0x43000e,
            Continuous_TARGET=0x43000f,
            Continuous_EXCAV=0x430010,
            Continuous_ADCP=0x430011,
            Continuous_PipeTrack=0x430012,
            Continuous_NamedValue=0x430013,

            POLY_PLine=0x500001,
            POLY_Vertex=0x500002,
            Poly_Polygon=0x500003,

            Continuous_StreamerContainer=0x500004,
            Continuous_StreamerBird=0x500005,

            DataSource=0x440010,

            Global_RequestServer=0x470001,
            Global_ServerInfo=0x470002,
            Global_SetEnv=0x470003,
            Test_Dongle=0x540001,
        }

        public delegate void connectionDelegate(IPEndPoint remote, ITcpConnection con);
        public delegate void packetDelegate(IPEndPoint remote, onlinePacket pkt);
        public event connectionDelegate onNewConnection;
        public event connectionDelegate onConnectionClosed;
        public event packetDelegate onPacketReceived;

        //Maps a packetType to a String 'HMR'
        public static Dictionary<packetType, string> packageType2HMR = populatePackageTypeDictionary();

        /// <summary>
        /// Turns a letter plus one or two decimal digits into a packetType: "C10" gives (0x43
        /// &lt;&lt; 16) + 10 = 0x43000a. Any other length throws OverflowException, and the digits
        /// are not checked further.
        /// </summary>
        static packetType packetTypeFromString(string s) {
            Int32 i=(Int32)s[0];
            i=i << 16;
            if(s.Length==2) {
                i+= s[1]-'0';
            } else if(s.Length==3) {
                i+= (s[1]-'0')*10;
                i+= s[2]-'0';
            } else {
                throw new OverflowException("Package Type not supported value must be with in range [1..99]");
            }
            return (packetType)i;
        }

        /// <summary>
        /// Built for the static field and again by each constructor. Types with no entry here get
        /// an empty name field in createPacket.
        /// </summary>
        static Dictionary<packetType, string> populatePackageTypeDictionary() {
            return new Dictionary<packetType, string>
            {

                { packetTypeFromString("R1"), "PROJECT LOCATION"},{packetTypeFromString("R2"), "OBJECT NAME"},{packetTypeFromString("R3"), "GETENV"},{packetTypeFromString("R4"), "OBJECT NAME REFRESH"},
                { packetTypeFromString("A1"), "PROJECT LOCATION"},{packetTypeFromString("A2"), "OBJECT NAME"},{packetTypeFromString("A3"), "ENV"},
                { packetTypeFromString("C3"), "POS"},
                { packetTypeFromString("C4"), "ANCHOR"},
                { packetTypeFromString("C5"), "WAYPOINT"},
                { packetTypeFromString("C6"), "RUNLINE"},
                { packetTypeFromString("C7"), "VESSEL"},
                { packetTypeFromString("C8"), "MLB"},
                { packetTypeFromString("C9"), "EVENT"},
                { packetTypeFromString("C10"), "RAWDATA"},
                { packetTypeFromString("C11"),"DEPTH"},
                { packetTypeFromString("C12"), "ANGLE"},
                { packetTypeFromString("C13"), "CABLE"},
                { packetTypeFromString("C14"), "TDP"},
                { packetTypeFromString("C15"), "TARGET"},
                { packetTypeFromString("C16"), "EXCAV"},
                { packetTypeFromString("C17"), "ADCP"},
                { packetTypeFromString("C18"), "PIPETRACK"},
                { packetTypeFromString("C19"), "NAMEVAL"},
                { packetTypeFromString("P1"), "PLINE"},
                { packetTypeFromString("P2"), "VERTEX"},
                { packetTypeFromString("P3"), "POLYGON"},
                { packetTypeFromString("D0"), "DATASOURCE"},
                { packetTypeFromString("B1"), "BROADCAST"},
                { packetTypeFromString("G3"), "SETENV"},
            };
        }

        /// <summary>
        /// Stops both TCP listeners together with their responders, closes every connection without
        /// flushing, then disposes the multicast listener.
        /// </summary>
        public void Dispose() {
            this.AllowConnections=false;
            this.disconnectAll();
            if(udpserverV4!=null) {
                udpserverV4.Dispose();
                udpserverV4=null;
            }


        }

        /// <summary>
        /// Reports only whether the IPv4 listener exists.
        /// </summary>
        public bool AllowConnections {
            get {
                return (tcpserverV4!=null);
            }
            // Every assignment first tears down both listeners, so assigning true again rebinds
            // them with the current TcpPort, Name and repoName. Creation failures are swallowed
            // for each family separately: if IPv4 binding fails, the getter returns false even
            // while IPv6 listens.
            set {
                //close incomming connections
                if(tcpserverV4!=null) {
                    tcpserverV4.Dispose();
                    tcpserverV4=null;
                }
                if(tcpserverV6!=null) {
                    tcpserverV6.Dispose();
                    tcpserverV6=null;
                }

                //we add allow
                if(value) {
                    try {
                        tcpserverV4=new tcpListener.V4(this.m_AllowConnectionsOnPort, Name, this.repoName);
                        tcpserverV4.onNewClient+= tcpserver_onConnect;

                    } catch(Exception) {
                    }
                    try {
                        tcpserverV6=new tcpListener.V6(this.m_AllowConnectionsOnPort, Name, this.repoName);
                        tcpserverV6.onNewClient+=tcpserver_onConnect;
                    } catch(Exception) {
                    }
                }
            }
        }
        /// <summary>
        /// Replaces any existing multicast listener. On failure udpserverV4 stays null, and
        /// sendToAll then skips multicast.
        /// </summary>
        public void AllowMulticastMonitors(IPAddress multicastAdress) {
            if(udpserverV4!=null) {
                udpserverV4.Dispose();
                udpserverV4=null;
            }

            try {
                udpserverV4=new tcpListener.udpV4(multicastAdress, m_AllowConnectionsOnPort, Name, this.repoName);

            } catch(Exception) {
            }

        }
        public ushort TcpPort {
            get {
                return m_AllowConnectionsOnPort;
            }set {
                this.m_AllowConnectionsOnPort=value;
            }
        }

        /// <summary>
        /// Default targets for SearchServers(): the limited broadcast address, the multicast group
        /// and IPv4 loopback.
        /// </summary>
        public List<IPAddress> GetAllSearchIPs() {
            List<IPAddress> searchIPs = new List<IPAddress>();
            searchIPs.Add(IPAddress.Broadcast);
            searchIPs.Add(MulticastIP.Address);
            searchIPs.Add(IPAddress.Loopback);

            return searchIPs;
        }

        /// <summary>
        /// Overloads without a timeout wait 1000 ms, and every overload except SearchServers(int)
        /// goes through doSearchServers2.
        /// </summary>
        public List<searchResult> SearchServers() {
            return doSearchServers2(1000, GetAllSearchIPs());
        }
        public List<searchResult> SearchServers(IPAddress addr, int timeout_ms) {
            return doSearchServers2(timeout_ms, new List<IPAddress>() { addr });
        }
        public List<searchResult> SearchServers(IPAddress addr) {
            return doSearchServers2(1000, new List<IPAddress>() { addr });
        }

        public List<searchResult> SearchServers(List<IPAddress> addr) {
            return doSearchServers2(1000, addr);
        }
        public List<searchResult> SearchServers(List<IPAddress> addr, int timeout_ms) {
            return doSearchServers2(timeout_ms, addr); 
        }
        /// <summary>
        /// Searches the limited broadcast address only, through doSearchServers.
        /// </summary>
        public List<searchResult> SearchServers(int timeout_ms) {
            return doSearchServers(timeout_ms, IPAddress.Broadcast);
        }

        /// <summary>
        /// Runs a default search and returns the first result whose address text equals remoteIP's
        /// and whose NAME equals remoteName exactly. Returns null when nothing matches or when
        /// another search was already running.
        /// </summary>
        public searchResult SearchServer(IPAddress remoteIP, string remoteName) {
            var servers = SearchServers();
            IPAddress remote = remoteIP;
            
            foreach (var server in servers)
            {
                if(string.Compare(server.Address.ToString(), remote.ToString(), StringComparison.InvariantCulture)==0) {
                    if(server.pkt.keyVal.TryGetValue("NAME", out var serverName)) {
                        if(serverName==remoteName) {
                            return server;

                        }
                    }
                }
            }


            return null;
        }

        /// <summary>
        /// Delegates to the same service that every BroadcastSearcher receives.
        /// </summary>
        public searchResult CreateSearchResult(onlinePacket pkt, bool ignorePing = false)
        {
            return _searchResultService.CreateSearchResult(pkt, ignorePing);
        }

        /// <summary>
        /// On success the connection is added to the list and announced through onNewConnection
        /// before true is returned. blockReading is raised across Connect and registration and
        /// lowered afterwards, whether or not Connect succeeded.
        /// </summary>
        public bool connect(searchResult remote){
            TcpConnection tcpConnection=new TcpConnection(true, remote);
            tcpConnection.blockReading = true;
            bool res=tcpConnection.Connect(remote);
            if(res) {
                newConnection(tcpConnection);
            }
            tcpConnection.blockReading = false;

            return res;
        }
        public void disconnect(IPEndPoint remote) {
            disconnect(remote, false);
        }
        /// <summary>
        /// Unknown endpoints are ignored. The connection leaves the list under the lock, and Close
        /// runs after the lock is released.
        /// </summary>
        public void disconnect(IPEndPoint remote, bool doFlush) {
            var connection=findConnection(remote);

            if(connection==null) {
                return;
            }

            lock(connections) {
                connections.Remove(connection);
            }

            connection.Close(doFlush);
        }
        public void disconnectAll() {
            disconnectAll(false);
        }
        /// <summary>
        /// Each pass closes the entry at index 0 and removes it, so the loop ends when the list is
        /// empty. Close runs with the lock held; Monitor locks are re-entrant, so code on this
        /// thread that locks connections again does not block.
        /// </summary>
        public void disconnectAll(bool doFlush) {
            lock(connections) {
                while(connections.Count>0) {
                    ITcpConnection c=connections[0];
                    c.Close(doFlush);
                    connections.Remove(c);
                }
            }
        }

        /// <summary>
        /// Builds the text once and sends the same string to every TCP connection, and also to the
        /// group endpoint when a multicast listener exists.
        /// </summary>
        public void sendToAll(onlinePacket pkt) {
            string message=pkt.createPacket();
            lock(connections) {
                foreach(ITcpConnection i in connections) {
                    i.Send(message);
                }
            }
            if(udpserverV4!=null) {
                this.udpserverV4.sendTo(message, this.udpserverV4.mcaddr);
            }
        }
        /// <summary>
        /// Skips connections whose remote endpoint equals conToSkip by address and port. Unlike
        /// sendToAll, it sends nothing by multicast.
        /// </summary>
        public void sendToAllButOne(onlinePacket pkt, IPEndPoint conToSkip) {
            string message=pkt.createPacket();
            lock(connections) {
                foreach(ITcpConnection i in connections) {
                    if (!i.GetRemoteEndPoint().Equals(conToSkip)) {
                        i.Send(message);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no connection matches remote.
        /// </summary>
        public void sendToOne(onlinePacket packet, IPEndPoint remote) {
            ITcpConnection connection=findConnection(remote);
            if(connection==null) {
                return;
            }

            connection.Send(packet.createPacket());
        }

        /// <summary>
        /// A null connection or packet is ignored.
        /// </summary>
        public void sendToOne(onlinePacket packet, ITcpConnection connection) {
            if(connection == null) {
                return;
            }
            if(packet == null) {
                return;
            }

            if(connection!=null) {
                connection.Send(packet.createPacket());
            }
        }





        List<searchResult> doSearchServers(int timeout_ms, IPAddress remote_ip) {
            List<IPAddress> ips=new List<IPAddress>();
            ips.Add(remote_ip);
            return doSearchServers(timeout_ms, ips);
        }
        /// <summary>
        /// Starts one BroadcastSearcher per distinct local address and blocks the caller for
        /// timeout_ms. It then gathers each searcher's results, keeping only the first of any equal
        /// endpoints, and closes the searcher. With more than one enabled interface, the local
        /// addresses come from the interfaces; otherwise the IPv4 and IPv6 wildcards are used. Both
        /// loopbacks are always added.
        /// </summary>
        List<searchResult> doSearchServers(int timeout_ms, List<IPAddress> remote_ip) {
            List<searchResult> res=new List<searchResult>();
            if(m_bIsSearchingForServers) {
                return res;
            } else {
                m_bIsSearchingForServers=true;
            }

            try {
                List<IPAddress> server_ips = new List<IPAddress>();
                if (AlvetroSocket.GetNumberOfEnabledInterfaces()>1)
                {
                    List<IPAddress> ips = AlvetroSocket.GetIPAdressesFromInterface(AlvetroSocket.GetNetworkInterfaces());
                    server_ips.AddRange(ips);
                } else {
                    server_ips.Add(IPAddress.Any);
                    server_ips.Add(IPAddress.IPv6Any);
                }
                server_ips.Add(IPAddress.Loopback);
                server_ips.Add(IPAddress.IPv6Loopback);

                List<BroadcastSearcher> searchers=new List<BroadcastSearcher>();
                foreach(IPAddress ip in server_ips.Distinct()) {
                    searchers.Add(new BroadcastSearcher(ip, remote_ip, _searchResultService));
                }

                // Results are read only once, after this wait ends.
                Thread.Sleep(timeout_ms);

                foreach(BroadcastSearcher se in searchers) {
                    foreach(searchResult re in se.res) {
                        bool found=false;
                        foreach(searchResult r in res) {
                            if (r.Equals(re))
                            {
                                found=true;
                            }
                        }
                        if(!found)
                            res.Add(re);
                    }
                    se.Close();
                }
            } finally {
                // Cleared in finally so that an exception does not make every later search return
                // empty.
                m_bIsSearchingForServers=false;
            }
            return res;
        }
        /// <summary>
        /// Same steps as doSearchServers, except that the loopback addresses are added before the
        /// interface or wildcard addresses. Distinct keeps first occurrences, so the searchers are
        /// created in a different order.
        /// </summary>
        List<searchResult> doSearchServers2(int timeout_ms, List<IPAddress> remote_ip) {
            List<searchResult> res=new List<searchResult>();
            if(m_bIsSearchingForServers) {
                return res;
            } else {
                m_bIsSearchingForServers=true;
            }
            try {
                List<IPAddress> server_ips=new List<IPAddress>();
                server_ips.Add(IPAddress.Loopback);
                server_ips.Add(IPAddress.IPv6Loopback);

                if (AlvetroSocket.GetNumberOfEnabledInterfaces()>1) {
                    List<IPAddress> ips = AlvetroSocket.GetIPAdressesFromInterface(AlvetroSocket.GetNetworkInterfaces());
                    server_ips.AddRange(ips);
                } else {
                    server_ips.Add(IPAddress.Any);
                    server_ips.Add(IPAddress.IPv6Any);
                }


                List<BroadcastSearcher> searchers = new List<BroadcastSearcher>();
                foreach (IPAddress ip in server_ips.Distinct()) {
                    searchers.Add(new BroadcastSearcher(ip, remote_ip, _searchResultService));
                }

                Thread.Sleep(timeout_ms);

                foreach (BroadcastSearcher se in searchers) {
                    foreach (searchResult re in se.res) {
                        bool found = false;
                        foreach (searchResult r in res) {
                            if (r.Equals(re)) {
                                found = true;
                            }
                        }
                        if (!found) {
                            res.Add(re);
                        }
                    }
                    se.Close();
                }
            } finally {
                m_bIsSearchingForServers=false;
            }
            return res;
        }

        /// <summary>
        /// Returns the first connection whose remote endpoint equals remote, or null.
        /// </summary>
        ITcpConnection findConnection(IPEndPoint remote) {
            lock(this.connections) {
                foreach(ITcpConnection c in this.connections) {
                    if(c.GetRemoteEndPoint().Equals(remote)) {
                        return c;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Handler shared by both TCP listeners: it wraps the accepted socket and registers it the
        /// same way as an outgoing connection.
        /// </summary>
        void tcpserver_onConnect(Socket socket, IPEndPoint remote) {
            ITcpConnection con=new TcpConnection(socket);
            newConnection(con);
        }
        /// <summary>
        /// The Add and both subscriptions happen together under the lock; onNewConnection is raised
        /// after the lock is released.
        /// </summary>
        void newConnection(ITcpConnection connection) {
            lock(this.connections) {
                this.connections.Add(connection);
                connection.onClose+= OnCloseConnection;
                connection.onRead += OnReadConnection;

            }
            if(onNewConnection!=null) {
                onNewConnection.Invoke(connection.GetRemoteEndPoint(), connection);
            }
        }

        /// <summary>
        /// Passes each received packet to onPacketReceived, dropping the connection argument. With
        /// no subscriber, the packet is discarded.
        /// </summary>
        void OnReadConnection(ITcpConnection connection, IPEndPoint remote, onlinePacket packet)
        {
            if (onPacketReceived == null)
            {
                return;
            }

            onPacketReceived(remote, packet);
        }

        /// <summary>
        /// Removing an entry that disconnect already removed does nothing. onConnectionClosed is
        /// raised after the lock is released.
        /// </summary>
        void OnCloseConnection(ITcpConnection connection) {
            lock(this.connections) {
                this.connections.Remove(connection);
            }
            if(onConnectionClosed!=null) {
                onConnectionClosed.Invoke(connection.GetRemoteEndPoint(), connection);
            }
        }
    }

    /// <summary>
    /// Static leveled logger that writes nothing until LogLevel is set to a recognised level.
    /// </summary>
    public class AlvetroOnlineLogger
    {

        /// <summary>
        /// Null when the log file could not be opened, in which case Append writes to the console
        /// instead.
        /// </summary>
        static StreamWriter sw = null;
        static string logFile="";
        static string logLevel = "OFF";
         

        public static void Debug(string message)
        {
            Append(message, Priority.DEBUG);
        }
        public static void Info(string message)
        {
            Append(message, Priority.INFO);
        }
        public static void Warning(string message)
        {
            Append(message, Priority.WARNING);
        }
        public static void Error(string message)
        {
            Append(message, Priority.ERROR);
        }
        public static void Fatal(string message)
        {
            Append(message, Priority.FATAL);
        }
        
        public static string LogLevel {
            get {
                return logLevel;
            }
            set {
                logLevel = value;
            }
        }

        /// <summary>
        /// Opens or creates the log file in the entry assembly's directory, named with
        /// DateTime.Now.ToStringTT(). Any failure, such as GetEntryAssembly returning null, is
        /// swallowed and leaves sw null.
        /// </summary>
        static AlvetroOnlineLogger()
        {
            try
            {
                logFile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\ALVETROOnline" + DateTime.Now.ToStringTT() + ".log";
                if (!File.Exists(logFile))
                    File.Create(logFile).Close();
            

                sw = File.AppendText(logFile);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Lower values are more severe; an entry is written when its value is at or below the
        /// threshold chosen by LogLevel.
        /// </summary>
        public enum Priority
        {
            OFF=150,
            DEBUG = 100,
            INFO = 75,
            WARNING = 50,
            ERROR = 25,
            FATAL = 0,
        }


        /// <summary>
        /// LogLevel is matched case-sensitively against DEBUG, INFO, WARN, ERROR and FATAL; the
        /// accepted spelling is "WARN", not the enum name WARNING, and any other text turns logging
        /// off. Example: LogLevel "INFO" sets the threshold to 75, so Warning (50) and Info (75)
        /// entries are written and Debug (100) is not.
        /// </summary>
        public static void Append(string message, Priority level)
        {  
            int priority = (int)Priority.OFF;
            switch (logLevel)
            {
                case "DEBUG":
                    priority = 100;
                    break;
                case "INFO":
                    priority = 75;
                    break;
                case "WARN":
                    priority = 50;
                    break;
                case "ERROR":
                    priority = 25;
                    break;
                case "FATAL":
                    priority = 0;
                    break;
                default:
                    priority = (int)Priority.OFF;
                    break;
            }


            if (priority != (int)Priority.OFF && (int)level <= priority)
             { 
                try
                {
                    if (sw == null)
                    {
                        Console.WriteLine("Log Entry: {0}", DateTime.Now.ToString("HH:mm:ss.fff"));
                        Console.WriteLine("->{0}", message);
                        Console.WriteLine("-------------------------------");
                    }
                    else
                    {
                        // Locking on the writer keeps concurrent entries from interleaving, and
                        // Flush sends each entry to the file immediately. Write errors are
                        // swallowed.
                        lock (sw)
                        {
                            sw.WriteLine("Log Entry: {0}", DateTime.Now.ToString("HH:mm:ss.fff"));
                            sw.WriteLine("->{0}", message);
                            sw.WriteLine("-------------------------------");
                            sw.Flush();
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }

}
