/*
 * Bridges Vellevan data sources found over mDNS into the host's polling IConnection interface,
 * where each getMessage call returns at most one item. Queued attribute packages come first, then
 * one decoded LCM message, then one read from the next gRPC stream in round-robin order. Discovery
 * runs on a separate thread, started by getMessage at the RovControl polling interval. It compares
 * what it finds with the applied gRPC and LCM sets and queues replacement sets, which the polling
 * thread later applies through GrpcConnect and LcmConnect. Decoded protobuf messages go to Fillers
 * by full message name, with a descriptor-based fallback for other types.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

using Google.Protobuf;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

using LCM;

using Zeroconf;

using NaviModel;
using NaviModel.NaviScan.Instruments;
using SelroNor;
using Alvetro.Utils;
using System.Runtime.InteropServices;
using Alvetro.Common;
using Alvetro.Common.AlertCenter;

namespace RovBridge.Velvorio
{
    public class VelvorioConnection : IConnection
    {
        /// <summary>
        /// True once a gRPC set has been applied by CheckGrpcConnection, even an empty one;
        /// getStatus, isConnected and close only touch channel while it is set, and close clears
        /// it.
        /// </summary>
        protected bool GRPC;
        /// <summary>
        /// One entry per started stream, read round-robin by getMessage through idx; replaced, not
        /// cleared, on each reconnect.
        /// </summary>
        protected List<GrpcCall> calls;

        /// <summary>
        /// GrpcConnect reassigns this for every endpoint, so it refers to the channel created last;
        /// status, connectivity and shutdown look only at that one.
        /// </summary>
        protected Grpc.Core.Channel channel;
        /// <summary>
        /// Position in calls of the next stream to read; getMessage advances it after each read and
        /// resets it to 0 once it passes the end, which is also the only point where pending
        /// connection sets are applied while gRPC is active.
        /// </summary>
        int idx;

        /// <summary>
        /// Server-streaming descriptor for the Run method of vellevan.GRPCService: the request is a
        /// ServiceArguments naming the wanted message and its definition hash, and each response is
        /// an Any whose Value bytes GetGrpcMessage parses with the call's descriptor.
        /// </summary>
        public static readonly Method<Vellevan.Msgs.GrpcChannel.ServiceArguments, Any> VelvorioMethod = new Method<Vellevan.Msgs.GrpcChannel.ServiceArguments, Any>(
            type: MethodType.ServerStreaming,
            serviceName: "vellevan.GRPCService",
            name: "Run",
            requestMarshaller: Marshallers.Create(
                    serializer: request => request.ToByteArray(),
                    deserializer: Vellevan.Msgs.GrpcChannel.ServiceArguments.Parser.ParseFrom),
            responseMarshaller: Marshallers.Create(
                    serializer: response => response.ToByteArray(),
                    deserializer: Google.Protobuf.WellKnownTypes.Any.Parser.ParseFrom));
        

        /// <summary>
        /// State of one open stream: the call, the descriptor used to parse its payloads, that
        /// descriptor's full name as the dispatch key, the source uri, and the MoveNext task still
        /// being waited on, or null when none is outstanding.
        /// </summary>
        public class GrpcCall
        {
            public AsyncServerStreamingCall<Any> call;
            public MessageDescriptor descriptor;
            public string type;
            public string uri;
            public Task<bool> pending;
        }

        /// <summary>
        /// Returns the Current response of the stream at idx, or null. InvalidOperationException
        /// yields null without an alert; an index beyond calls, after calls was replaced by a
        /// shorter list, raises an info alert; any other exception raises an error alert.
        /// </summary>
        Any ReadAny()
        {
            try
            {
                return calls[idx].call.ResponseStream.Current;
            }
            catch (InvalidOperationException ioex)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                AlertAbout.Info("517-235g", "gRPC call index removed.");
            }
            catch (Exception e)
            {
                AlertAbout.Error("517-751", e.Message);
            }
            return null;
        }

        /// <summary>
        /// Non-blocking read of at most one message from the stream at idx. The first visit starts
        /// MoveNext and returns null; later visits return null until that task finishes. A faulted
        /// or cancelled task, or a false result meaning the stream has ended, also yields null.
        /// </summary>
        object GetGrpcMessage()
        {
            try
            {
                // MoveNext is not awaited; its task is kept until it completes, and while it is
                // pending nothing is read from the stream.
                GrpcCall current = calls[idx];
                if (current.pending == null)
                {
                    current.pending = current.call.ResponseStream.MoveNext();
                }
                if (!current.pending.IsCompleted)
                {
                    return null;
                }
                // pending is cleared before the result is checked, so the next visit to this call
                // starts a new MoveNext whether this one succeeded, failed or reported the end.
                Task<bool> moved = current.pending;
                current.pending = null;
                if (moved.Status != TaskStatus.RanToCompletion || !moved.Result)
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                AlertAbout.Error("517-750", e.Message);
                return null;
            }
            
            Any any = ReadAny();

            if (any == null)
                return null;

            // The payload is parsed with the call's own descriptor and the Any's type URL is not
            // consulted, so the stream has to carry the message type requested in GetCall.
            IMessage message = calls[idx].descriptor.Parser.ParseFrom(any.Value);

            // Known types are dispatched by full name to the matching Fillers method; some go
            // through the static Fillers members and some through the fillers instance field.
            if (calls[idx].type == Vellevan.Common.Msgs.BoolStamped.Descriptor.FullName)
            {
                return Fillers.FillKeyValue((Vellevan.Common.Msgs.BoolStamped)message, calls[idx].uri);
            }
            else if (calls[idx].type == Vellevan.Msgs.Geometry.TransformStampedArray.Descriptor.FullName)
            {
                return Fillers.FillKeyValue((Vellevan.Msgs.Geometry.TransformStampedArray)message, calls[idx].uri);
            }
            else if (calls[idx].type == Vellevan.Perception.Msgs.Obstacles.Descriptor.FullName)
            {
                return fillers.FillObstacle((Vellevan.Perception.Msgs.Obstacles)message, calls[idx].uri);
            }
            else if (calls[idx].type == Vellevan.Perception.Msgs.ObstaclesStamped.Descriptor.FullName)
            {
                return fillers.FillObstacle((Vellevan.Perception.Msgs.ObstaclesStamped)message, calls[idx].uri);
            }
            else if (calls[idx].type == Vellevan.Msgs.Navigation.RigidBodyState.Descriptor.FullName)
            {
                return fillers.FillKeyValue((Vellevan.Msgs.Navigation.RigidBodyState)message, calls[idx].uri);
            }
            else if (calls[idx].type == Vellevan.Msgs.Sensors.Image.Descriptor.FullName)
            {
                return Fillers.FillImage((Vellevan.Msgs.Sensors.Image)message, calls[idx].uri);
            }
            else if (calls[idx].type == Vellevan.Msgs.Sensors.SonarData.Descriptor.FullName)
            {
                return fillers.FillAcousticImage((Vellevan.Msgs.Sensors.SonarData)message, calls[idx].uri);
            }
            // Any other type, including those resolved through GetDescriptor, is passed on
            // generically with the uri tagged as gRPC.
            return Fillers.FillUnknown(message, "", calls[idx].uri + " (gRPC) ");
        }

        /// <summary>
        /// Maps the name of a protobuf FieldType to the number written into GrpcMessageDefinition;
        /// the numbers match CppType below. Bytes and String share 9, and any name not listed, such
        /// as SInt32, Fixed64, SFixed32 or Group, yields 0.
        /// </summary>
        protected static int GetCppType(string type)
        {
            int i = 0;
            switch (type) {
                case "Int32":
                    i = 1;
                    break;
                case "Int64":
                    i = 2;
                    break;
                case "UInt32":
                    i = 3;
                    break;
                case "UInt64":
                    i = 4;
                    break;
                case "Double":
                    i = 5;
                    break;
                case "Float":
                    i = 6;
                    break;
                case "Bool":
                    i = 7;
                    break;
                case "Enum":
                    i = 8;
                    break;
                case "Bytes":
                    i = 9;
                    break;
                case "String":
                    i = 9;
                    break;
                case "Message":
                    i = 10;
                    break;
            }
            return i;
        }

        /// <summary>
        /// Named form of the codes that GetCppType returns as plain ints.
        /// </summary>
        private enum CppType : ushort
        {
            CPPTYPE_INT32 = 1,
            CPPTYPE_INT64 = 2,
            CPPTYPE_UINT32 = 3,
            CPPTYPE_UINT64 = 4,
            CPPTYPE_DOUBLE = 5,
            CPPTYPE_FLOAT = 6,
            CPPTYPE_BOOL = 7,
            CPPTYPE_ENUM = 8,
            CPPTYPE_STRING = 9,
            CPPTYPE_MESSAGE = 10,
        };

        /// <summary>
        /// Builds a text definition of a message: its full name, a line opening message Name, one
        /// line per field and a closing brace. Each field line holds a label code, the GetCppType
        /// code, the name and the number, and a message-typed field is followed by its own
        /// definition, nested recursively. For a message pkg.Foo with only field 1, double x, the
        /// result is "pkg.Foo\nmessage Foo {\n 1 5 x = 1;\n}\n".
        /// </summary>
        protected static string GrpcMessageDefinition(MessageDescriptor descriptor)
        {
            string msgDef = descriptor.FullName + "\nmessage " + descriptor.Name + " {\n";

            // Fields are visited by number from 1 upward and the loop stops at the first number
            // with no field, so for fields 1, 2 and 4 only 1 and 2 are written; this order and
            // stopping rule shape the text and therefore the hash.
            for (int i = 1; ; i++)
            {
                FieldDescriptor fieldDescr = descriptor.FindFieldByNumber(i);
                if (fieldDescr == null) break;
                string l = " 1";
                // Label codes are 1 optional, 2 required, 3 repeated; required is checked first,
                // so only one applies, and proto3 fields, which are never required, get 1 unless
                // repeated.
                if (fieldDescr.IsRequired)
                {
                    l = " 2";
                }
                else if (fieldDescr.IsRepeated)
                {
                    l = " 3";
                }
                string type = GetCppType(fieldDescr.FieldType.ToString()).ToString();
                msgDef = msgDef + l + " " + type + " " + fieldDescr.Name + " = " + fieldDescr.FieldNumber + ";\n";
                // The code is compared as text because type already holds the ToString of the
                // number.
                if (type == "10")
                {
                    msgDef = msgDef + " " + GrpcMessageDefinition(fieldDescr.MessageType);
                }
            }

            return msgDef + "}\n";
        }

        /// <summary>
        /// Folds the ASCII bytes of a definition into a 64-bit value starting at 37: each step
        /// multiplies the running value by 54059 and XORs in the byte times 76963, since &amp;
        /// binds tighter than ^. For the single character A (65): 37 * 54059 = 2000183, 65 * 76963
        /// = 5002595, and 2000183 ^ 5002595 = 5427284. Non-ASCII characters are encoded as ? before
        /// hashing.
        /// </summary>
        protected static ulong GrpcHash(string msgDef)
        {
            ulong defDimHash = 37;
            // The mask has all 64 bits set, so the & steps leave values unchanged; products wrap
            // modulo 2^64 when arithmetic is unchecked, the C# default.
            ulong mask = 0xffffffffffFFFFFF;
            foreach (byte b in Encoding.ASCII.GetBytes(msgDef))
            {
                ulong op = b;
                defDimHash = (defDimHash * 54059 & mask ^ op * 76963 & mask) & mask;
            }
            
            return defDimHash;
        }

        /// <summary>
        /// Opens one server stream for a message type: the full name, the GrpcHash of its
        /// definition and inputUri as caller are sent, and the returned GrpcCall has no pending
        /// read yet. A failure to start the call raises an error alert and returns null.
        /// </summary>
        GrpcCall GetCall(MessageDescriptor descriptor, Grpc.Core.DefaultCallInvoker invoker, string uri)
        {
            string messageDef = GrpcMessageDefinition(descriptor);
            ulong hashVal = GrpcHash(messageDef);

            Vellevan.Msgs.GrpcChannel.ServiceArguments args = new Vellevan.Msgs.GrpcChannel.ServiceArguments
            {
                CallerUri = inputUri,
                MessageFullname = descriptor.FullName,
                MessageHash = hashVal
            };
            AsyncServerStreamingCall<Any> call;
            try
            {
                // No host override and default call options, so the stream has no deadline.
                call = invoker.AsyncServerStreamingCall(VelvorioMethod, null, new CallOptions(), args);
            }
            catch (Exception e)
            {
                AlertAbout.Error("517-175", descriptor.FullName + ": " + e.Message);
                return null;
            }
            return new GrpcCall
            {
                call = call,
                descriptor = descriptor,
                type = descriptor.FullName,
                uri = uri
            };
        }

        /// <summary>
        /// Queues a Remove attribute for all gRPC sources and drops the previous call list; idx
        /// keeps its value, and getMessage resets it when it is beyond the new list.
        /// </summary>
        private void clearGRPCCallsAndAttributes()
        {
            QueueAttribute("Remove", "gRPC", string.Empty, 0, string.Empty);

            calls = new List<GrpcCall>();
        }

        /// <summary>
        /// Create calls to a new gRPC server connection from a received dictionary.
        /// </summary>
        /// <param name="messages">
        /// A dictionary where the server ip:port is the key and the value a list where:
        /// 0 is the message type and
        /// 1 is the message uri.
        /// </param>
        protected virtual void GrpcConnect(Dictionary<string, List<string>> messages)
        {
            // Every apply starts from scratch: the previous calls are dropped and the Remove
            // attribute is queued before any new attribute, so consumers see the removal first.
            clearGRPCCallsAndAttributes();

            // Uris already handled; when two endpoints advertise the same uri, only the first key
            // enumerated is connected and reported.
            List<string> uris = new List<string>();

            foreach (string ip in messages.Keys)
            {
                if (!uris.Contains(messages[ip][1]))
                {
                    uris.Add(messages[ip][1]);

                    // Each endpoint gets its own channel without transport security; the channel
                    // field is overwritten, so after the loop it holds the last one.
                    channel = new Channel(ip, ChannelCredentials.Insecure);
                    DefaultCallInvoker invoker = new DefaultCallInvoker(channel);

                    // The seven known types use their generated descriptors directly; anything
                    // else is resolved through GetDescriptor, lower-cased first because
                    // GetDescriptor compares lower-cased names.
                    if (messages[ip][0] == Vellevan.Common.Msgs.BoolStamped.Descriptor.FullName)
                    {
                        calls.Add(GetCall(Vellevan.Common.Msgs.BoolStamped.Descriptor, invoker, messages[ip][1]));
                    }
                    else if (messages[ip][0] == Vellevan.Msgs.Geometry.TransformStampedArray.Descriptor.FullName)
                    {
                        calls.Add(GetCall(Vellevan.Msgs.Geometry.TransformStampedArray.Descriptor, invoker, messages[ip][1]));
                    }
                    else if (messages[ip][0] == Vellevan.Perception.Msgs.Obstacles.Descriptor.FullName)
                    {
                        calls.Add(GetCall(Vellevan.Perception.Msgs.Obstacles.Descriptor, invoker, messages[ip][1]));
                    }
                    else if (messages[ip][0] == Vellevan.Perception.Msgs.ObstaclesStamped.Descriptor.FullName)
                    {
                        calls.Add(GetCall(Vellevan.Perception.Msgs.ObstaclesStamped.Descriptor, invoker, messages[ip][1]));
                    }
                    else if (messages[ip][0] == Vellevan.Msgs.Navigation.RigidBodyState.Descriptor.FullName)
                    {
                        calls.Add(GetCall(Vellevan.Msgs.Navigation.RigidBodyState.Descriptor, invoker, messages[ip][1]));
                    }
                    else if (messages[ip][0] == Vellevan.Msgs.Sensors.Image.Descriptor.FullName)
                    {
                        calls.Add(GetCall(Vellevan.Msgs.Sensors.Image.Descriptor, invoker, messages[ip][1]));
                    }
                    else if (messages[ip][0] == Vellevan.Msgs.Sensors.SonarData.Descriptor.FullName)
                    {
                        calls.Add(GetCall(Vellevan.Msgs.Sensors.SonarData.Descriptor, invoker, messages[ip][1]));
                    }
                    else
                    {
                        MessageDescriptor msgDescriptor = GetDescriptor(messages[ip][0].ToLower());

                        if (msgDescriptor != null)
                        {
                            calls.Add(GetCall(msgDescriptor, invoker, messages[ip][1]));
                        }
                        else
                        {
                            // An unrecognised type opens no stream, but its attribute is still
                            // queued below.
                            AlertAbout.Error("517-956", messages[ip][0] + " is not a recognised message (" + messages[ip][1] + ")");
                        }
                    }

                    // The key has to be host:port, and the part after the colon has to parse as an
                    // int for the attribute.
                    string[] ip_port = ip.Split(':');

                    QueueAttribute(messages[ip][0], "gRPC", ip_port[0], Int32.Parse(ip_port[1]), messages[ip][1]);
                }
            }
        }

        /// <summary>
        /// Applies one queued gRPC set from the discovery thread per call; GRPC becomes true even
        /// when the set is empty, which leaves calls empty. Callers check the queue is not empty
        /// first, since a failed TryDequeue sets grpcMessages to null.
        /// </summary>
        protected void CheckGrpcConnection()
        {
            grpcConnections.TryDequeue(out grpcMessages);
            GrpcConnect(grpcMessages);
            GRPC = true;
        }

        /// <summary>
        /// Rebuilds the LCM side from lcmMessages: resets the buffer and queues a Remove attribute,
        /// closes any previous LCM instance, then subscribes to all known topics at once. LCM_ is
        /// cleared when there are no topics or setup throws, and the per-topic attributes are
        /// queued in either case.
        /// </summary>
        protected virtual void LcmConnect()
        {
            clearLCMBufferAndAttributes();

            // All topics are received on this one multicast URL; the ip and port in each LcmCall
            // only feed the attributes.
            string[] url = { "udpm://239.255.76.67:7667?ttl=1" };
            try
            {
                myLcm?.Close();

                myLcm = new LCM.LCM(url);

                List<string> topicArray = new List<string>(lcmMessages.Keys);

                if (lcmMessages.Count > 0)
                {
                    // LCM treats the channel argument as a regular expression, so joining with |
                    // subscribes to every topic in one call; the subscriber's exact-name check
                    // drops any other channel the pattern happens to match.
                    string topics = string.Join("|", topicArray);
                    // The subscriber keeps the queue object that clearLCMBufferAndAttributes just
                    // created, which is why the buffer is replaced before subscribing.
                    myLcm.Subscribe(topics, new LcmSubscriber(ref buffer, topicArray));
                }
                else
                    LCM_ = false;
            }
            catch (Exception e)
            {
                AlertAbout.Error("517-325", e.Message);
                LCM_ = false;
            }

            foreach (string ch in lcmMessages.Keys)
            {
                // port is text here, so the overload that parses it is used.
                QueueAttribute(lcmMessages[ch].type, "LCM", lcmMessages[ch].ip, lcmMessages[ch].port, ch);
            }
        }

        /// <summary>
        /// One raw LCM payload and the channel it arrived on, as queued by LcmSubscriber.
        /// </summary>
        public class LcmData
        {
            public byte[] byteArray;
            public string channel;
        }

        /// <summary>
        /// Copies payloads of the listed channels into the shared ConcurrentQueue, which
        /// GetLcmMessage empties one item at a time from getMessage.
        /// </summary>
        internal class LcmSubscriber : LCMSubscriber
        {
            ConcurrentQueue<LcmData> buffer;
            readonly List<string> supportedUri;

            public LcmSubscriber(ref ConcurrentQueue<LcmData> buffer, List<string> supportedUri)
            {
                this.buffer = buffer;
                this.supportedUri = supportedUri;
            }
            public void MessageReceived(LCM.LCM lcm, string channel, LCMDataInputStream dins)
            {
                if (supportedUri.Contains(channel))
                {
                    // All remaining bytes are copied into a new array, so the queued entry no
                    // longer needs the input stream.
                    byte[] byteArray = new byte[dins.Available];
                    dins.ReadFully(byteArray);

                    buffer.Enqueue(new LcmData { byteArray = byteArray, channel = channel });
                }
            }
        }

        /// <summary>
        /// Replacing the queue discards payloads still buffered from the previous topic set.
        /// </summary>
        private void clearLCMBufferAndAttributes()
        {
            QueueAttribute("Remove", "LCM", string.Empty, 0, string.Empty);

            buffer = new ConcurrentQueue<LcmData>();
        }

        /// <summary>
        /// Decodes at most one buffered LCM payload per call, choosing the parser from the type
        /// recorded for its channel in lcmMessages. Types not matched by any branch use the
        /// descriptor that discovery resolved, and a channel with neither raises an error naming
        /// the channel. Returns null when the buffer is empty, which lets getMessage move on to
        /// gRPC.
        /// </summary>
        object GetLcmMessage()
        {
            // Count is checked first so an empty buffer returns null without dequeuing.
            if (buffer.Count > 0)
            {
                buffer.TryDequeue(out LcmData lcmData);
                byte[] byteArray = lcmData.byteArray;
                string channel = lcmData.channel;

                // The type comes from the set currently applied, so a payload is read as the type
                // discovery last advertised for that topic.
                string type = lcmMessages[channel].type;
                if (type == Vellevan.Common.Msgs.BoolStamped.Descriptor.FullName)
                {
                    Vellevan.Common.Msgs.BoolStamped c = Vellevan.Common.Msgs.BoolStamped.Parser.ParseFrom(byteArray);
                    return Fillers.FillKeyValue(c, channel);
                }
                else if (type == Vellevan.Msgs.Geometry.TransformStampedArray.Descriptor.FullName)
                {
                    Vellevan.Msgs.Geometry.TransformStampedArray c = Vellevan.Msgs.Geometry.TransformStampedArray.Parser.ParseFrom(byteArray);
                    return Fillers.FillKeyValue(c, channel);
                }
                else if (type == Vellevan.Msgs.Navigation.RigidBodyState.Descriptor.FullName)
                {
                    Vellevan.Msgs.Navigation.RigidBodyState c = Vellevan.Msgs.Navigation.RigidBodyState.Parser.ParseFrom(byteArray);
                    return fillers.FillKeyValue(c, channel);
                }
                else if (type == Vellevan.Msgs.Sensors.Image.Descriptor.FullName)
                {
                    Vellevan.Msgs.Sensors.Image c = Vellevan.Msgs.Sensors.Image.Parser.ParseFrom(byteArray);
                    return Fillers.FillImage(c, channel);
                }
                else if (type == Vellevan.Msgs.Sensors.ImageStream.Descriptor.FullName)
                {
                }
                else if (type == Vellevan.Msgs.Sensors.SonarData.Descriptor.FullName)
                {
                    Vellevan.Msgs.Sensors.SonarData c = Vellevan.Msgs.Sensors.SonarData.Parser.ParseFrom(byteArray);
                    return fillers.FillAcousticImage(c, channel);
                }
                else if (type == Vellevan.Perception.Msgs.Obstacles.Descriptor.FullName)
                {
                    Vellevan.Perception.Msgs.Obstacles c = Vellevan.Perception.Msgs.Obstacles.Parser.ParseFrom(byteArray);
                    return fillers.FillObstacle(c, channel);
                }
                else if (type == Vellevan.Perception.Msgs.ObstaclesStamped.Descriptor.FullName)
                {
                    Vellevan.Perception.Msgs.ObstaclesStamped c = Vellevan.Perception.Msgs.ObstaclesStamped.Parser.ParseFrom(byteArray);
                    return fillers.FillObstacle(c, channel);
                }
                else if (lcmMessages[channel].descriptor != null)
                {
                    return Fillers.FillUnknown(lcmMessages[channel].descriptor.Parser.ParseFrom(byteArray), "", channel + " (LCM) ");
                }
                else
                {
                    AlertAbout.Error("517-127", channel);
                }
            }
            return null;
        }

        /// <summary>
        /// One advertised LCM topic: the advertiser's ip and port, kept as text and parsed when
        /// queued as an attribute, the message full name, and the descriptor discovery resolved for
        /// the generic fallback.
        /// </summary>
        public class LcmCall
        {
            public string ip;
            public string port;
            public string type;
            public MessageDescriptor descriptor;
        }

        /// <summary>
        /// Sent as CallerUri in every stream request.
        /// </summary>
        private readonly string inputUri = "/alvetro";

        protected LCM.LCM myLcm;
        /// <summary>
        /// Hand-off from the discovery thread to the polling thread: DiscoverVellevanServices
        /// enqueues whole sets and getMessage applies them one per call.
        /// </summary>
        protected ConcurrentQueue<Dictionary<string, List<string>>> grpcConnections = new ConcurrentQueue<Dictionary<string, List<string>>>();
        /// <summary>
        /// The gRPC set currently applied: key host:port, value [message full name, uri]. Replaced
        /// only by CheckGrpcConnection; the discovery thread reads it to compare against new scans.
        /// </summary>
        protected Dictionary<string, List<string>> grpcMessages = new Dictionary<string, List<string>>();
        /// <summary>
        /// The LCM set currently applied, keyed by topic; replaced only when getMessage dequeues
        /// from lcmConnections.
        /// </summary>
        Dictionary<string, LcmCall> lcmMessages = new Dictionary<string, LcmCall>();
        ConcurrentQueue<Dictionary<string, LcmCall>> lcmConnections = new ConcurrentQueue<Dictionary<string, LcmCall>>();
        protected ConcurrentQueue<LcmData> buffer;
        /// <summary>
        /// True once an LCM set has been dequeued; LcmConnect clears it again when there are no
        /// topics or setup fails, and close clears it after closing myLcm.
        /// </summary>
        bool LCM_;
        
        private readonly Fillers fillers = new Fillers();

        /// <summary>
        /// Attribute packages waiting to be returned; getMessage hands these out one per call
        /// before any data message.
        /// </summary>
        readonly ConcurrentQueue<AttributePackage> attributeQueue = new ConcurrentQueue<AttributePackage>();

        /// <summary>
        /// Longest wait, in milliseconds, for the mDNS resolve before the delay is reported.
        /// </summary>
        const int autoDiscoverTimeoutMs = 9000;
        /// <summary>
        /// Floor, in seconds, for the RovControl polling interval that spaces discovery runs; a
        /// lower configured value is raised on the model object itself.
        /// </summary>
        const int minConnectionPollRate = 10;

        /// <summary>
        /// Consecutive discovery runs with no gRPC or LCM services respectively; the second empty
        /// run in a row queues an empty set, so a single missed scan keeps the current sources.
        /// </summary>
        int grpcMissingTimes = 0;
        int lcmMissingTimes = 0;

        /// <summary>
        /// Start time of the last discovery run; its default, DateTime.MinValue, makes the first
        /// getMessage start discovery at once.
        /// </summary>
        DateTime discoveryTime;

        /// <summary>
        /// buffer, calls and channel stay null until the first LCM or gRPC set is applied; until
        /// then LCM_ and GRPC are false, so they are not read.
        /// </summary>
        public VelvorioConnection()
        {
            grpcMessages.Clear();
            lcmMessages.Clear();
        }

        /// <summary>
        /// Runs on its own thread; scans mDNS for Vellevan channels and queues a new set only when it
        /// differs from the current one, leaving the polling thread to apply it.
        /// </summary>
        void DiscoverVellevanServices()
        {
            // Look for Vellevan services:
            string ip;
            Dictionary<string, List<string>> newGrpcMessages = new Dictionary<string, List<string>>();
            Dictionary<string, LcmCall> newLcmMessages = new Dictionary<string, LcmCall>();
            
            bool newAdvert = false;

            // When a test server is present it replaces discovery: every uri it reports becomes a
            // local gRPC endpoint whose port is the part of the key after the first underscore,
            // the set is queued without comparison, and the method returns without scanning.
            if (TestRobotForm.iConnectionTestServer != null)
            {
                foreach(KeyValuePair<string, string> uri_type in TestRobotForm.iConnectionTestServer.GetUriType())
                {
                    string[] uri_url = uri_type.Key.Split('_');

                    newGrpcMessages.Add("127.0.0.1:" + uri_url[1], new List<string>{ uri_type.Value, uri_type.Key });
                }
                grpcConnections.Enqueue(newGrpcMessages);
                discoveryTime = discoveryTime.AddHours(1); // Set the discoveryTime to the very far future, to not auto-add the Fake server.
                return;
            }
            // Browses for the _vellevan_channel._udp service type with a 4 second scan, 2 retries
            // and 2000 ms between retries.
            var t = ZeroconfResolver.ResolveAsync("_vellevan_channel._udp.local.", TimeSpan.FromSeconds(4), 2, 2000);
            // A timeout only raises an info alert; reading Result below still blocks until the
            // resolve finishes.
            if (!t.Wait(autoDiscoverTimeoutMs))
            {
                AlertAbout.Info("517-234vf", "AutoDiscover did not return in time.");
            }
            var results = t.Result;                           // Wait for timeout, or until the first reply

            foreach (var hosts_key_value in results)
            {
                foreach (KeyValuePair<string, IService> services_key_value in hosts_key_value.Services)
                {
                    // Only the first property set of each service is read; a service without a
                    // "protocol" key is skipped.
                    if (services_key_value.Value.Properties.First().TryGetValue("protocol", out string protocol) && protocol == "grpc")
                    {
                        // The endpoint key is host:port; when the same address is advertised
                        // twice, the first entry is kept.
                        ip = hosts_key_value.IPAddress + ":" + services_key_value.Value.Port;

                        if (string.IsNullOrEmpty(hosts_key_value.IPAddress) || string.IsNullOrEmpty(services_key_value.Value.Port.ToString()))
                        {
                            AlertAbout.Info("517-g46", "Discovered gRPC service with no IP or Port.");
                        }
                        else if (!newGrpcMessages.ContainsKey(ip) && services_key_value.Value.Properties.First().ContainsKey("type"))
                        {
                            // The value is [type property, service name up to its first dot], the
                            // same [type, uri] shape the test-server path builds.
                            newGrpcMessages.Add(ip, new List<string>{ services_key_value.Value.Properties.First()["type"], services_key_value.Value.Name.Split('.')[0] });
                        }
                    }
                    // protocol is still in scope here; when the service had no protocol key it is
                    // null and neither branch runs.
                    if (protocol == "lcm")
                    {
                        if (string.IsNullOrEmpty(hosts_key_value.IPAddress) || string.IsNullOrEmpty(services_key_value.Value.Port.ToString()))
                        {
                            AlertAbout.Info("517-g47", "Discovered LCM service with no IP or Port.");
                        }
                        else if (services_key_value.Value.Properties.First().ContainsKey("topic") && services_key_value.Value.Properties.First().ContainsKey("type") && !newLcmMessages.ContainsKey(services_key_value.Value.Properties.First()["topic"]))
                        {
                            // LCM entries are keyed by topic, so a second advert of the same
                            // topic, from any host, is ignored.
                            LcmCall lcm = new LcmCall
                            {
                                ip = hosts_key_value.IPAddress,
                                port = services_key_value.Value.Port.ToString(),
                                type = services_key_value.Value.Properties.First()["type"]
                            };
                            newLcmMessages.Add(services_key_value.Value.Properties.First()["topic"], lcm);
                        }
                    }
                }
            }

            // Check if there's any new ones, compared to the current dictionary
            newAdvert = false;
            if (newGrpcMessages.Count > 0)
            {
                foreach (string ip_port in newGrpcMessages.Keys)
                {
                    if (!grpcMessages.ContainsKey(ip_port))
                    {
                        // newItem turns true when the uri is already in the current set, so only
                        // an unmatched uri marks an advert.
                        bool newItem = false;
                        foreach (string current_ip_port in grpcMessages.Keys)
                        {
                            if (newGrpcMessages[ip_port][1] == grpcMessages[current_ip_port][1]) // Compare the uri's
                            {
                                newItem = true;
                                break;
                            }
                        }
                        if (!newItem)
                        {
                            newAdvert = true;
                        }
                    }
                }

                foreach (string current_ip_port in grpcMessages.Keys)
                {
                    if (!newGrpcMessages.ContainsKey(current_ip_port))
                    {
                        // Likewise missingItem turns true when the current uri still appears in
                        // the new scan.
                        bool missingItem = false;
                        foreach (string ip_port in newGrpcMessages.Keys)
                        {
                            if (grpcMessages[current_ip_port][1] == newGrpcMessages[ip_port][1])
                            {
                                missingItem = true;
                                break;
                            }
                        }
                        if (!missingItem)
                        {
                            newAdvert = true;
                        }
                    }
                }

                if (newAdvert)
                {
                    AlertAbout.Info("517-687", "Found new gRPC connection(s)");
                    // The whole new set is queued, not just the differences; the polling thread
                    // applies it in place of the current one.
                    grpcConnections.Enqueue(newGrpcMessages);
                }
                grpcMissingTimes = 0;
            }
            else
            {
                if (++grpcMissingTimes >= 2)
                {
                    // The polling thread applies the empty set, which clears the calls.
                    if (grpcMessages.Count > 0)
                    {
                        grpcConnections.Enqueue(new Dictionary<string, List<string>>());
                    }
                    grpcMissingTimes = 0;
                }
            }

            // Do the same for LCM
            newAdvert = false;
            // LCM sets are compared by topic name only, so a change of type, host or port for an
            // existing topic queues nothing.
            if (newLcmMessages.Count > 0)
            {
                foreach (string topicName in newLcmMessages.Keys)
                {
                    if (!lcmMessages.ContainsKey(topicName))
                    {
                        newAdvert = true;
                    }
                }

                foreach (string current_topicName in lcmMessages.Keys)
                {
                    if (!newLcmMessages.ContainsKey(current_topicName))
                    {
                        newAdvert = true;
                    }
                }
                if (newAdvert)
                {
                    // Descriptors are resolved only for a set that will be queued; an unresolved
                    // type leaves descriptor null and raises an error, but its topic is still
                    // queued.
                    foreach (string topicName in newLcmMessages.Keys)
                    {
                        MessageDescriptor descriptionType = GetDescriptor(newLcmMessages[topicName].type.ToLower());

                        if (descriptionType != null)
                        {
                            newLcmMessages[topicName].descriptor = descriptionType;
                        }
                        else
                        {
                            AlertAbout.Error("517-689", newLcmMessages[topicName].type + " is not a recognised message (" + topicName + ")");
                        }
                    }
                    AlertAbout.Info("517-688", "Found new LCM connection(s)");
                    lcmConnections.Enqueue(newLcmMessages);
                }
                lcmMissingTimes = 0;
            }
            else
            {
                if (++lcmMissingTimes >= 2)
                {
                    // The polling thread applies the empty set, which clears the buffer and topics.
                    if (lcmMessages.Count > 0)
                    {
                        lcmConnections.Enqueue(new Dictionary<string, LcmCall>());
                    }
                    lcmMissingTimes = 0;
                }
            }
        }

        /// <summary>
        /// Resolves a lower-cased full message name to its descriptor. Eight wrapper types from
        /// Google.Protobuf.WellKnownTypes are matched directly; anything else by reflecting over
        /// the executing assembly for types with a public static MessageDescriptor property named
        /// Descriptor whose lower-cased full name equals type. Returns null when nothing matches;
        /// when several match, the last one enumerated wins.
        /// </summary>
        MessageDescriptor GetDescriptor(string type)
        {
            MessageDescriptor descriptionType = null;
            if (type == Google.Protobuf.WellKnownTypes.BoolValue.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.BoolValue.Descriptor;
            }
            else if (type == Google.Protobuf.WellKnownTypes.DoubleValue.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.DoubleValue.Descriptor;
            }
            else if (type == Google.Protobuf.WellKnownTypes.FloatValue.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.FloatValue.Descriptor;
            }
            else if (type == Google.Protobuf.WellKnownTypes.Int32Value.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.Int32Value.Descriptor;
            }
            else if (type == Google.Protobuf.WellKnownTypes.Int64Value.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.Int64Value.Descriptor;
            }
            else if (type == Google.Protobuf.WellKnownTypes.UInt32Value.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.UInt32Value.Descriptor;
            }
            else if (type == Google.Protobuf.WellKnownTypes.UInt64Value.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.UInt64Value.Descriptor;
            }
            else if (type == Google.Protobuf.WellKnownTypes.StringValue.Descriptor.FullName.ToLower()) {
                descriptionType = Google.Protobuf.WellKnownTypes.StringValue.Descriptor;
            }
            else
            {
                // The scan covers every type on each call: once per unrecognised gRPC type on each
                // apply, and once per topic whenever a changed LCM set is found.
                foreach (System.Type classType in Assembly.GetExecutingAssembly().GetTypesSafe())
                {
                    // A message class is matched by its descriptor's full name: the C# namespaces here are not the proto packages.
                    PropertyInfo descriptor = classType.GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static);
                    if (descriptor?.PropertyType == typeof(MessageDescriptor) && descriptor.GetValue(null, null) is MessageDescriptor d && d.FullName.ToLower() == type)
                    {
                        descriptionType = d;
                    }
                }
            }
            return descriptionType;
        }

        /// <summary>
        /// Overload for ports kept as text, as in LcmCall; the text has to parse as an int.
        /// </summary>
        void QueueAttribute(string type, string protocol, string ip, string port, string uri)
        {
            QueueAttribute(type, protocol, ip, Int32.Parse(port), uri);
        }

        /// <summary>
        /// Maps a message full name to the attribute kind reported to the host and queues an
        /// AttributePackage with the protocol, address, uri and the sensor sequence fillers gives
        /// for that uri. Both obstacle types share Obstacle, Remove passes through unchanged, and
        /// any other name, BoolStamped and TransformStampedArray included, becomes LiveData.
        /// </summary>
        void QueueAttribute(string type, string protocol, string ip, int port, string uri)
        {
            string attributeType;
            if (type == Vellevan.Msgs.Navigation.RigidBodyState.Descriptor.FullName)
            {
                attributeType = "RigidBodyState";
            }
            else if (type == Vellevan.Msgs.Sensors.Image.Descriptor.FullName)
            {
                attributeType = "Image";
            }
            else if (type == Vellevan.Msgs.Sensors.SonarData.Descriptor.FullName)
            {
                attributeType = Wedge.s_GetTypeName();
            }
            else if (type == Vellevan.Perception.Msgs.ObstaclesStamped.Descriptor.FullName || 
                    type == Vellevan.Perception.Msgs.Obstacles.Descriptor.FullName)
            {
                attributeType = "Obstacle";
            }
            else if (type == "Remove")
            {
                attributeType = type;
            }
            else
            {
                attributeType = "LiveData";
            }

            byte sensorSeq = (byte)fillers.GetSensorSeq(uri);

            AttributePackage ap = new AttributePackage(attributeType, protocol, ip, port, uri, sensorSeq);

            attributeQueue.Enqueue(ap);
        }

        public void sendMessage(byte[] a)
        {
        }

        /// <summary>
        /// Reports only the gRPC side, from the channel created last; returns an empty string when
        /// no gRPC set has been applied or the state is none of the listed values.
        /// </summary>
        public string getStatus()
        {
            if (GRPC)
            {
                switch(channel.State)
                {
                    case ChannelState.Connecting:
                        return "Connecting";
                    case ChannelState.Idle:
                        return "Idle";
                    case ChannelState.Ready:
                        return "Ready";
                    case ChannelState.Shutdown:
                        return "Shutdown";
                    case ChannelState.TransientFailure:
                        return "TransientFailure";
                    default:
                        AlertAbout.Error("517-568", channel.State.ToString());
                        break;
                }
            }
            return "";
        }

        /// <summary>
        /// True when the last gRPC channel is Ready; otherwise, with LCM active, true when the LCM
        /// instance has any subscription. A gRPC channel that is not Ready falls through to the LCM
        /// check.
        /// </summary>
        public bool isConnected()
        {
            if (GRPC && channel.State == ChannelState.Ready)
            {
                return true;
            }
            else if (LCM_)
            {
                return myLcm.NumSubscriptions > 0;
            }
            else
                return false;
        }

        /// <summary>
        /// Shutdown of the last channel is started but not awaited; myLcm is closed only while LCM_
        /// is set.
        /// </summary>
        public void close()
        {
            if (GRPC)
            {
                channel.ShutdownAsync();
                GRPC = false;
            }
            if (LCM_)
            {
                myLcm.Close();
                LCM_ = false;
            }
        }

        /// <summary>
        /// Called repeatedly by the host; each call returns at most one item. It may first start a
        /// discovery thread, then returns by priority a queued attribute, a decoded LCM message, or
        /// the result of reading the gRPC stream at idx. Pending connection sets are applied only
        /// when none of those returned, that is, once the round over calls has wrapped.
        /// </summary>
        public object getMessage()
        {
            List<RovControl> rovs = GlobalSingleton.DataModel?.getSelectables<RovControl>();
            if (rovs != null)
            {
                // Discovery needs exactly one RovControl to take its interval from; with none or
                // several only an error is raised and no discovery starts, but queued items are
                // still returned.
                if (rovs.Count == 1)
                {
                    if (rovs.First().connectionPollingRate_s < minConnectionPollRate)
                    {
                        rovs.First().connectionPollingRate_s = minConnectionPollRate;
                    }
                    // With the interval at 10 s and the last run started at time T, the first poll
                    // later than T plus 10 s starts a new thread.
                    if (discoveryTime.AddSeconds(rovs.First().connectionPollingRate_s) < DateTime.UtcNow)
                    {
                        // This will make all the advert occur after the poll time passes, instead of instantly
                        Thread discoverThread = new Thread(new ThreadStart(this.DiscoverVellevanServices));
                        discoverThread.Start();
                        discoveryTime = DateTime.UtcNow;
                    }
                }
                else
                {
                    AlertAbout.Error("517-569", "Multiple RovControl not supported");
                }
            }
            else
            {
                AlertAbout.Error("517-570", "RovControl not found");
            }

            if (!attributeQueue.IsEmpty)
            {
                AttributePackage ap;
                attributeQueue.TryDequeue(out ap);
                return ap;
            }
            else
            {
                if (LCM_)
                {
                    object mess = GetLcmMessage();

                    if (mess != null)
                        return mess;
                }
                if (GRPC)
                {
                    // A read of the stream at idx is returned even when it is null, so each call
                    // advances the round by one stream; only after idx passes the end is it reset
                    // and the code below reached.
                    if (idx < calls.Count)
                    {
                        object mess = GetGrpcMessage();
                        idx++;
                        return mess;
                    }
                    else
                    {
                        idx = 0;
                    }
                }

                // New sets are applied only here, when no attribute, LCM message or gRPC read
                // returned above.
                if (!grpcConnections.IsEmpty)
                {
                    CheckGrpcConnection();
                }
                if (!lcmConnections.IsEmpty)
                {
                    // LCM_ is set before LcmConnect, which clears it again if there are no topics
                    // or setup fails.
                    lcmConnections.TryDequeue(out lcmMessages);
                    LCM_ = true;
                    LcmConnect();
                }
            }

            return null;
        }

        public void SendMessage(RequestStatus s, object request)
        {
        }

        public void getCommands(ActionEater ae)
        {
        }
    }
}
