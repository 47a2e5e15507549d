#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
using grpc = global::Grpc.Core;
namespace Vellevan.Msgs.GrpcChannel {

  /// <summary>Holder for reflection information generated from vellevan/msgs/ServiceArguments.proto</summary>
  public static class ServiceArgumentsReflection {

    #region Descriptor
    /// <summary>File descriptor for vellevan/msgs/ServiceArguments.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ServiceArgumentsReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiBoeXJvL21zZ3MvU2VydmljZUFyZ3VtZW50cy5wcm90bxIWaHlyby5tc2dz",
            "LmdycGNfY2hhbm5lbBoZZ29vZ2xlL3Byb3RvYnVmL2FueS5wcm90byJWChBT",
            "ZXJ2aWNlQXJndW1lbnRzEhIKCmNhbGxlcl91cmkYASABKAkSGAoQbWVzc2Fn",
            "ZV9mdWxsbmFtZRgCIAEoCRIUCgxtZXNzYWdlX2hhc2gYAyABKAQyWAoLR1JQ",
            "Q1NlcnZpY2USSQoDUnVuEiguaHlyby5tc2dzLmdycGNfY2hhbm5lbC5TZXJ2",
            "aWNlQXJndW1lbnRzGhQuZ29vZ2xlLnByb3RvYnVmLkFueSIAMAFiBnByb3Rv",
            "Mw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.AnyReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.GrpcChannel.ServiceArguments), global::Vellevan.Msgs.GrpcChannel.ServiceArguments.Parser, new[]{ "CallerUri", "MessageFullname", "MessageHash" }, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  public sealed class ServiceArguments : pb::IMessage<ServiceArguments>, pb::IBufferMessage {
    private static readonly pb::MessageParser<ServiceArguments> _parser = new pb::MessageParser<ServiceArguments>(() => new ServiceArguments());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ServiceArguments> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Vellevan.Msgs.GrpcChannel.ServiceArgumentsReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ServiceArguments() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ServiceArguments(ServiceArguments other) : this() {
      callerUri_ = other.callerUri_;
      messageFullname_ = other.messageFullname_;
      messageHash_ = other.messageHash_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ServiceArguments Clone() {
      return new ServiceArguments(this);
    }

    /// <summary>Field number for the "caller_uri" field.</summary>
    public const int CallerUriFieldNumber = 1;
    private string callerUri_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string CallerUri {
      get { return callerUri_; }
      set {
        callerUri_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "message_fullname" field.</summary>
    public const int MessageFullnameFieldNumber = 2;
    private string messageFullname_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string MessageFullname {
      get { return messageFullname_; }
      set {
        messageFullname_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "message_hash" field.</summary>
    public const int MessageHashFieldNumber = 3;
    private ulong messageHash_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ulong MessageHash {
      get { return messageHash_; }
      set {
        messageHash_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ServiceArguments);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ServiceArguments other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (CallerUri != other.CallerUri) return false;
      if (MessageFullname != other.MessageFullname) return false;
      if (MessageHash != other.MessageHash) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (CallerUri.Length != 0) hash ^= CallerUri.GetHashCode();
      if (MessageFullname.Length != 0) hash ^= MessageFullname.GetHashCode();
      if (MessageHash != 0UL) hash ^= MessageHash.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (CallerUri.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(CallerUri);
      }
      if (MessageFullname.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(MessageFullname);
      }
      if (MessageHash != 0UL) {
        output.WriteRawTag(24);
        output.WriteUInt64(MessageHash);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (CallerUri.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CallerUri);
      }
      if (MessageFullname.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(MessageFullname);
      }
      if (MessageHash != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(MessageHash);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ServiceArguments other) {
      if (other == null) {
        return;
      }
      if (other.CallerUri.Length != 0) {
        CallerUri = other.CallerUri;
      }
      if (other.MessageFullname.Length != 0) {
        MessageFullname = other.MessageFullname;
      }
      if (other.MessageHash != 0UL) {
        MessageHash = other.MessageHash;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            CallerUri = input.ReadString();
            break;
          }
          case 18: {
            MessageFullname = input.ReadString();
            break;
          }
          case 24: {
            MessageHash = input.ReadUInt64();
            break;
          }
        }
      }
    }
  }


  #endregion

  #region Services
  /// <summary>
  /// //------------------------
  /// // GRPC Messages
  /// //------------------------
  /// </summary>
  public static class GRPCService
  {
    static readonly string __ServiceName = "vellevan.msgs.grpc_channel.GRPCService";

    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context) {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage) {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage) {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    static readonly grpc::Marshaller<global::Vellevan.Msgs.GrpcChannel.ServiceArguments> __Marshaller_vellevan_msgs_grpc_channel_ServiceArguments = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Vellevan.Msgs.GrpcChannel.ServiceArguments.Parser));
    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Any> __Marshaller_google_protobuf_Any = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Any.Parser));

    static readonly grpc::Method<global::Vellevan.Msgs.GrpcChannel.ServiceArguments, global::Google.Protobuf.WellKnownTypes.Any> __Method_Run = new grpc::Method<global::Vellevan.Msgs.GrpcChannel.ServiceArguments, global::Google.Protobuf.WellKnownTypes.Any>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "Run",
        __Marshaller_vellevan_msgs_grpc_channel_ServiceArguments,
        __Marshaller_google_protobuf_Any);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor {
      get { return global::Vellevan.Msgs.GrpcChannel.ServiceArgumentsReflection.Descriptor.Services[0]; }
    }

    /// <summary>Client for GRPCService</summary>
    public class GRPCServiceClient : grpc::ClientBase<GRPCServiceClient>
    {
      /// <summary>Creates a new client for GRPCService</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public GRPCServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for GRPCService that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public GRPCServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected GRPCServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected GRPCServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      public virtual grpc::AsyncServerStreamingCall<global::Google.Protobuf.WellKnownTypes.Any> Run(global::Vellevan.Msgs.GrpcChannel.ServiceArguments request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return Run(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncServerStreamingCall<global::Google.Protobuf.WellKnownTypes.Any> Run(global::Vellevan.Msgs.GrpcChannel.ServiceArguments request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_Run, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override GRPCServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new GRPCServiceClient(configuration);
      }
    }
  }
  #endregion

}

#endregion Designer generated code
