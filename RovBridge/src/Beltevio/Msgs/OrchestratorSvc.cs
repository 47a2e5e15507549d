/*
 * Declares the reply message OrchCommandReply and the client side of an orchestrator gRPC service.
 * OrchestratorSvcReflection rebuilds a file descriptor from embedded bytes, linked to the Empty
 * and BaseReflection descriptors, and OrchCommandReply reads its own descriptor from it.
 * OrchCommandReply carries a success flag and an error text, and writes, sizes, merges and parses
 * itself in the protobuf wire format. OrchestratorSvc binds five calls to marshallers: switch_to,
 * start_mission_xml and start_mission_file send a String, abort_mission sends an Empty, and all
 * four are answered with an OrchCommandReply, while stream_state sends an Empty and gets back a
 * stream of String messages.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using grpc = global::Grpc.Core;
using Grpc.Core;
using System;
using System.Threading;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace Beltevio.Msgs {
/// <summary>
/// OrchCommandReply.Descriptor and OrchestratorSvc.Descriptor both index into the FileDescriptor
/// held here, so the positions they use must match the order inside the embedded descriptor.
/// </summary>
public static class OrchestratorSvcReflection {
  #region Descriptor
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  /// <summary>
  /// Assigned only in the static constructor, so it is set before any read of Descriptor returns.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// The runtime runs this once, before Descriptor is first read, so decoding and linking happen a
  /// single time.
  /// </summary>
  static OrchestratorSvcReflection() {
    // The serialized descriptor is split across string pieces, which are joined and then decoded
    // from base64 into the raw bytes that FromGeneratedCode parses.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "Ci5oeXJvL21zZ3MvZGVjaXNpb25fbGF5ZXIvT3JjaGVzdHJhdG9yU3ZjLnBy",
          "b3RvEgxoeWRyb25lLm1zZ3MaG2dvb2dsZS9wcm90b2J1Zi9lbXB0eS5wcm90",
          "bxojaHlyby9tc2dzL2RlY2lzaW9uX2xheWVyL0Jhc2UucHJvdG8iNgoQT3Jj",
          "aENvbW1hbmRSZXBseRIPCgdzdWNjZXNzGAEgASgIEhEKCWVycm9yX21zZxgC",
          "IAEoCTL+AgoPT3JjaGVzdHJhdG9yU3ZjEkMKCXN3aXRjaF90bxIULmh5ZHJv",
          "bmUubXNncy5TdHJpbmcaHi5oeWRyb25lLm1zZ3MuT3JjaENvbW1hbmRSZXBs",
          "eSIAEksKEXN0YXJ0X21pc3Npb25feG1sEhQuaHlkcm9uZS5tc2dzLlN0cmlu",
          "ZxoeLmh5ZHJvbmUubXNncy5PcmNoQ29tbWFuZFJlcGx5IgASTAoSc3RhcnRf",
          "bWlzc2lvbl9maWxlEhQuaHlkcm9uZS5tc2dzLlN0cmluZxoeLmh5ZHJvbmUu",
          "bXNncy5PcmNoQ29tbWFuZFJlcGx5IgASSQoNYWJvcnRfbWlzc2lvbhIWLmdv",
          "b2dsZS5wcm90b2J1Zi5FbXB0eRoeLmh5ZHJvbmUubXNncy5PcmNoQ29tbWFu",
          "ZFJlcGx5IgASQAoMc3RyZWFtX3N0YXRlEhYuZ29vZ2xlLnByb3RvYnVmLkVt",
          "cHR5GhQuaHlkcm9uZS5tc2dzLlN0cmluZyIAMAFiBnByb3RvMw=="));
    // The dependency array must hold the descriptors of the imported files so that type references
    // resolve. The type info maps message index 0 to OrchCommandReply, its parser and its
    // properties Success and ErrorMsg, which reflection looks up by these names.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::Beltevio.Msgs.BaseReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::Beltevio.Msgs.OrchCommandReply), global::Beltevio.Msgs.OrchCommandReply.Parser, new[]{ "Success", "ErrorMsg" }, null, null, null, null)
        }));
  }
  #endregion

}
#region Messages
/// <summary>
/// Implementing IBufferMessage lets the gRPC helpers take the buffer path, writing into and parsing
/// from buffers without an extra byte array.
/// </summary>
public sealed class OrchCommandReply : pb::IMessage<OrchCommandReply>
    , pb::IBufferMessage
{
  /// <summary>
  /// One shared parser whose factory makes a fresh empty reply for each parse.
  /// </summary>
  static readonly pb::MessageParser<OrchCommandReply> _parser = new pb::MessageParser<OrchCommandReply>(() => new OrchCommandReply());
  /// <summary>
  /// Holds fields read from the wire that this type does not know. It stays null until one arrives,
  /// and it is kept so those fields are written back out unchanged.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// The OrchestratorSvc marshaller uses this parser to read replies.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<OrchCommandReply> Parser { get { return _parser; } }

  /// <summary>
  /// Index 0 relies on OrchCommandReply being the first message in the file descriptor.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::Beltevio.Msgs.OrchestratorSvcReflection.Descriptor.MessageTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>
  /// Field numbers fix the wire tags: a tag is the field number shifted left three bits, plus the
  /// wire type.
  /// </summary>
  public const int SuccessFieldNumber = 1;
  /// <summary>
  /// false and the empty string are the proto3 defaults; a field holding its default is not written
  /// at all.
  /// </summary>
  bool success_;
  public const int ErrorMsgFieldNumber = 2;
  string errorMsg_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public OrchCommandReply() {
  }

  /// <summary>
  /// The string is shared, since strings are immutable. The unknown fields are cloned, so the copy
  /// can change them without touching the source.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public OrchCommandReply(OrchCommandReply other) : this() {
    success_ = other.success_;
    errorMsg_ = other.errorMsg_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public OrchCommandReply Clone() {
    return new OrchCommandReply(this);
  }

  /// <summary>
  /// Any bool is accepted; false is the default and is not written.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Success {
    get { return success_; }
    set {
      success_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string ErrorMsg {
    get { return errorMsg_; }
    set {
      // A null value is refused, because CheckNotNull throws ArgumentNullException. So ErrorMsg is
      // never null, and the Length checks below need no null test.
      errorMsg_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    // An object that is not an OrchCommandReply, or null, becomes null through as and compares
    // unequal.
    return Equals(other as OrchCommandReply);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(OrchCommandReply other) {
    // Null compares unequal, and the same instance compares equal without checking any fields.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Value equality: both fields must match, and so must any unknown fields.
    if (Success != other.Success) return false;
    if (ErrorMsg != other.ErrorMsg) return false;
    // The static object.Equals treats two null unknown-field sets as equal, so replies without
    // unknown fields compare by their known fields alone.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // The hash starts at 1 and XORs in only non-default fields. A default reply therefore hashes
    // to 1, and equal replies hash alike.
    int hash = 1;
    if (Success != false) hash ^= Success.GetHashCode();
    if (ErrorMsg.Length != 0) hash ^= ErrorMsg.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    // Renders the reply as JSON text for logs and debugging.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // Routes through the buffer writer, which ends up in InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  /// <summary>
  /// Writes fields in field-number order and skips defaults, so a reply with Success false and an
  /// empty ErrorMsg produces zero bytes.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (Success != false) {
      // Tag 8 is field 1 with wire type 0 (varint): 1 << 3 | 0 = 8.
      output.WriteRawTag(8);
      output.WriteBool(Success);
    }
    if (ErrorMsg.Length != 0) {
      // Tag 18 is field 2 with wire type 2 (length-delimited): 2 << 3 | 2 = 18.
      output.WriteRawTag(18);
      output.WriteString(ErrorMsg);
    }
    // Unknown fields are written last, after the known ones.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  /// <summary>
  /// The result must agree byte for byte with InternalWriteTo, because the gRPC serializer sets
  /// this size as the payload length before writing.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (Success != false) {
      // One tag byte, plus one byte for the bool value.
      size += 1 + 1;
    }
    if (ErrorMsg.Length != 0) {
      // One tag byte, plus the length prefix and the UTF-8 bytes. For example, "fail" gives 1 + 1
      // + 4 = 6 bytes.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ErrorMsg);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// Only fields that hold non-default values in other overwrite this reply, so a merge can never
  /// reset Success to false or clear ErrorMsg. A null other is ignored.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(OrchCommandReply other) {
    if (other == null) {
      return;
    }
    if (other.Success != false) {
      Success = other.Success;
    }
    if (other.ErrorMsg.Length != 0) {
      ErrorMsg = other.ErrorMsg;
    }
    // Unknown fields from both sides are combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    // Reads through the buffer parser, which ends up in InternalMergeFrom below.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // Reads tags until ReadTag returns 0 at the end of input. A field that appears twice keeps its
    // last value.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        // Any other tag is stored in the unknown-field set instead of failing the parse. This
        // includes field 1 or 2 sent with an unexpected wire type, since their tag values differ
        // from 8 and 18.
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          Success = input.ReadBool();
          break;
        }
        case 18: {
          // ReadString returns a string, never null, so the setter's null check passes.
          ErrorMsg = input.ReadString();
          break;
        }
      }
    }
  }
}

#endregion


#endregion Designer generated code

#pragma warning disable 0414, 1591
#region Grpc

/// <summary>
/// The Method objects below bind each call name to its marshallers. The marshallers are declared
/// above them because static fields initialize in text order.
/// </summary>
public static class OrchestratorSvc
{
  static readonly string __ServiceName = "beltevio.msgs.OrchestratorSvc";
  /// <summary>
  /// Buffer messages are sized first and then written into the context's writer; other messages are
  /// copied into one byte array.
  /// </summary>
  private static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
  {
    if (message is pb::IBufferMessage)
    {
      context.SetPayloadLength(message.CalculateSize());
      global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
      context.Complete();
      return;
    }
    context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
  }
  /// <summary>
  /// Uses the sequence parser for buffer messages; otherwise it parses a new byte array copy of the
  /// payload.
  /// </summary>
  private static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : pb::IMessage<T>
  {
    if (__Helper_MessageCache<T>.IsBufferMessage)
    {
      return parser.ParseFrom(context.PayloadAsReadOnlySequence());
    }
    return parser.ParseFrom(context.PayloadAsNewBuffer());
  }

  /// <summary>
  /// One marshaller per message type the service uses, shared by every method that sends or
  /// receives that type.
  /// </summary>
  static readonly grpc::Marshaller<global::Beltevio.Msgs.String> __Marshaller_beltevio_msgs_String = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.String.Parser));
  static readonly grpc::Marshaller<global::Beltevio.Msgs.OrchCommandReply> __Marshaller_beltevio_msgs_OrchCommandReply = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.OrchCommandReply.Parser));
  static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));

  /// <summary>
  /// switch_to, start_mission_xml and start_mission_file share one shape, String in and
  /// OrchCommandReply out, and differ only by the name in the call path.
  /// </summary>
  static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.OrchCommandReply> __Method_switch_to = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.OrchCommandReply>(
      grpc::MethodType.Unary,
      __ServiceName,
      "switch_to",
      __Marshaller_beltevio_msgs_String,
      __Marshaller_beltevio_msgs_OrchCommandReply);

  static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.OrchCommandReply> __Method_start_mission_xml = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.OrchCommandReply>(
      grpc::MethodType.Unary,
      __ServiceName,
      "start_mission_xml",
      __Marshaller_beltevio_msgs_String,
      __Marshaller_beltevio_msgs_OrchCommandReply);

  static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.OrchCommandReply> __Method_start_mission_file = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.OrchCommandReply>(
      grpc::MethodType.Unary,
      __ServiceName,
      "start_mission_file",
      __Marshaller_beltevio_msgs_String,
      __Marshaller_beltevio_msgs_OrchCommandReply);

  /// <summary>
  /// Takes an Empty, so the request carries no fields and only the method name tells the server
  /// what to do.
  /// </summary>
  static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.OrchCommandReply> __Method_abort_mission = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.OrchCommandReply>(
      grpc::MethodType.Unary,
      __ServiceName,
      "abort_mission",
      __Marshaller_google_protobuf_Empty,
      __Marshaller_beltevio_msgs_OrchCommandReply);

  /// <summary>
  /// A server-streaming call: one Empty request goes out, then any number of String messages come
  /// back until the server ends the call.
  /// </summary>
  static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.String> __Method_stream_state = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.String>(
      grpc::MethodType.ServerStreaming,
      __ServiceName,
      "stream_state",
      __Marshaller_google_protobuf_Empty,
      __Marshaller_beltevio_msgs_String);

  /// <summary>Service descriptor</summary>
  public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
  {
    // Index 0 relies on this service being the first one in the descriptor built by
    // OrchestratorSvcReflection.
    get { return global::Beltevio.Msgs.OrchestratorSvcReflection.Descriptor.Services[0]; }
  }

  /// <summary>Client for OrchestratorSvc</summary>
  public class OrchestratorSvcClient : grpc::ClientBase<OrchestratorSvcClient>
  {
    /// <summary>Creates a new client for OrchestratorSvc</summary>
    /// <param name="channel">The channel to use to make remote calls.</param>
    public OrchestratorSvcClient(grpc::ChannelBase channel) : base(channel)
    {
    }
    /// <summary>Creates a new client for OrchestratorSvc that uses a custom <c>CallInvoker</c>.</summary>
    /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
    public OrchestratorSvcClient(grpc::CallInvoker callInvoker) : base(callInvoker)
    {
    }
    /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
    protected OrchestratorSvcClient() : base()
    {
    }
    /// <summary>Protected constructor to allow creation of configured clients.</summary>
    /// <param name="configuration">The client configuration.</param>
    protected OrchestratorSvcClient(ClientBaseConfiguration configuration) : base(configuration)
    {
    }

    /// <summary>
    /// Headers, deadline and token are packed into CallOptions and passed on, so each form of the
    /// call reaches the invoker through the same overload.
    /// </summary>
    public virtual global::Beltevio.Msgs.OrchCommandReply switch_to(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return switch_to(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual global::Beltevio.Msgs.OrchCommandReply switch_to(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      // Blocks until the reply arrives, and a failed call surfaces as an RpcException. The null
      // host lets the channel use its default target.
      return CallInvoker.BlockingUnaryCall(__Method_switch_to, null, options, request);
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> switch_toAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return switch_toAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> switch_toAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      // Returns at once; awaiting the AsyncUnaryCall yields the reply.
      return CallInvoker.AsyncUnaryCall(__Method_switch_to, null, options, request);
    }
    public virtual global::Beltevio.Msgs.OrchCommandReply start_mission_xml(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return start_mission_xml(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual global::Beltevio.Msgs.OrchCommandReply start_mission_xml(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_start_mission_xml, null, options, request);
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> start_mission_xmlAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return start_mission_xmlAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> start_mission_xmlAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_start_mission_xml, null, options, request);
    }
    public virtual global::Beltevio.Msgs.OrchCommandReply start_mission_file(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return start_mission_file(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual global::Beltevio.Msgs.OrchCommandReply start_mission_file(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_start_mission_file, null, options, request);
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> start_mission_fileAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return start_mission_fileAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> start_mission_fileAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_start_mission_file, null, options, request);
    }
    /// <summary>
    /// The caller still passes a request object, which the Empty marshaller writes as zero bytes.
    /// </summary>
    public virtual global::Beltevio.Msgs.OrchCommandReply abort_mission(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return abort_mission(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual global::Beltevio.Msgs.OrchCommandReply abort_mission(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_abort_mission, null, options, request);
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> abort_missionAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return abort_missionAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.OrchCommandReply> abort_missionAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_abort_mission, null, options, request);
    }
    /// <summary>
    /// The stream has only this async form; there is no blocking overload.
    /// </summary>
    public virtual grpc::AsyncServerStreamingCall<global::Beltevio.Msgs.String> stream_state(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return stream_state(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual grpc::AsyncServerStreamingCall<global::Beltevio.Msgs.String> stream_state(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
    {
      // Returns as soon as the call starts. Read ResponseStream with MoveNext until it returns
      // false at the end of the stream, and dispose the call to end it early. A deadline or a
      // cancelled token ends the whole stream, not a single message.
      return CallInvoker.AsyncServerStreamingCall(__Method_stream_state, null, options, request);
    }
    /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
    protected override OrchestratorSvcClient NewInstance(ClientBaseConfiguration configuration)
    {
      // ClientBase calls this when it builds a reconfigured copy, so the copy stays an
      // OrchestratorSvcClient.
      return new OrchestratorSvcClient(configuration);
    }
  }

  /// <summary>
  /// Each closed type T gets its own static field, so the IBufferMessage check runs once per
  /// message type.
  /// </summary>
  static class __Helper_MessageCache<T>
  {
    public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(pb::IBufferMessage)).IsAssignableFrom(typeof(T));
  }

}
#endregion
}
#pragma warning restore 0414, 1591
