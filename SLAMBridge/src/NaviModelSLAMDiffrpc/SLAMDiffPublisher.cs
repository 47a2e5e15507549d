/*
 * Connects four gRPC calls of one remote service, every one of which takes the same empty request
 * message, to client stubs and to a server base class. Protobuf messages are turned into wire
 * bytes and back by shared marshallers, and each call's descriptor combines its name, call type
 * and the request and reply marshallers. The client class turns each method into a blocking, async
 * or server-streaming call on its CallInvoker. The server base class answers every call with
 * Unimplemented until a subclass overrides it, and both BindService overloads map the same
 * descriptors to that subclass's overrides.
 */
#pragma warning disable 0414, 1591, 1573, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace NaviModelSLAMDiffrpc {
  public static partial class SLAMDiffPublisher
  {
    /// <summary>
    /// gRPC routes each call to the path "/" + this name + "/" + method name, so this string must
    /// match exactly on client and server or calls fail with Unimplemented.
    /// </summary>
    static readonly string __ServiceName = "NaviModelSLAMDiffrpc.SLAMDiffPublisher";

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      // Messages that implement IBufferMessage can be written straight into the transport's buffer
      // writer, with no intermediate byte array.
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        // The payload length must be declared before anything is written to the buffer writer, so
        // the transport can size and frame the message.
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        // Complete with no argument ends a payload that was written through the buffer writer;
        // without it the message would never be handed off.
        context.Complete();
        return;
      }
      // Fallback for other messages: the whole message is copied into a new byte array and passed
      // to Complete as the finished payload.
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    /// <summary>
    /// The static field of a generic class is computed once for each message type T, so the
    /// reflection check runs once per type rather than once per message.
    /// </summary>
    static class __Helper_MessageCache<T>
    {
      /// <summary>
      /// True when T implements IBufferMessage, which decides which parse path the deserializer
      /// takes.
      /// </summary>
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        // Parsing the sequence in place avoids copying a payload that may be split across several
        // transport segments.
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      // PayloadAsNewBuffer allocates a contiguous array holding the whole payload before parsing.
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    /// <summary>
    /// Empty is the request of all four calls and also the reply of stop, so this single marshaller
    /// serves both directions.
    /// </summary>
    static readonly grpc::Marshaller<global::NaviModelSLAMDiffrpc.Empty> __Marshaller_NaviModelSLAMDiffrpc_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMDiffrpc.Empty.Parser));
    /// <summary>
    /// getMapDiff and GetMapStream both use this marshaller for their replies.
    /// </summary>
    static readonly grpc::Marshaller<global::NaviModelSLAMDiffrpc.MapDiffReply> __Marshaller_NaviModelSLAMDiffrpc_MapDiffReply = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMDiffrpc.MapDiffReply.Parser));
    static readonly grpc::Marshaller<global::NaviModelSLAMDiffrpc.ImageData> __Marshaller_NaviModelSLAMDiffrpc_ImageData = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMDiffrpc.ImageData.Parser));

    /// <summary>
    /// Unary call: one Empty request yields exactly one MapDiffReply.
    /// </summary>
    static readonly grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.MapDiffReply> __Method_getMapDiff = new grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.MapDiffReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "getMapDiff",
        __Marshaller_NaviModelSLAMDiffrpc_Empty,
        __Marshaller_NaviModelSLAMDiffrpc_MapDiffReply);

    /// <summary>
    /// Server-streaming call: one Empty request opens a stream of ImageData messages that the
    /// server writes until it finishes the call.
    /// </summary>
    static readonly grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.ImageData> __Method_GetStatusImageStream = new grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.ImageData>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetStatusImageStream",
        __Marshaller_NaviModelSLAMDiffrpc_Empty,
        __Marshaller_NaviModelSLAMDiffrpc_ImageData);

    /// <summary>
    /// Same reply type as getMapDiff but streamed, so the client receives a sequence of
    /// MapDiffReply messages instead of one.
    /// </summary>
    static readonly grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.MapDiffReply> __Method_GetMapStream = new grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.MapDiffReply>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetMapStream",
        __Marshaller_NaviModelSLAMDiffrpc_Empty,
        __Marshaller_NaviModelSLAMDiffrpc_MapDiffReply);

    /// <summary>
    /// Unary call that carries no data in either direction.
    /// </summary>
    static readonly grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.Empty> __Method_stop = new grpc::Method<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "stop",
        __Marshaller_NaviModelSLAMDiffrpc_Empty,
        __Marshaller_NaviModelSLAMDiffrpc_Empty);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Index 0 means this service must stay the first service declared in the proto file; adding
      // another service ahead of it would make this return the wrong descriptor.
      get { return global::NaviModelSLAMDiffrpc.NaviModelSLAMDiffrpcReflection.Descriptor.Services[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public partial class SLAMDiffPublisherClient : grpc::ClientBase<SLAMDiffPublisherClient>
    {
      /// <summary>Creates a new client for SLAMDiffPublisher</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public SLAMDiffPublisherClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for SLAMDiffPublisher that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public SLAMDiffPublisherClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected SLAMDiffPublisherClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected SLAMDiffPublisherClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// Packs headers, deadline and cancellation token into CallOptions; a null deadline means the
      /// call has no time limit.
      /// </summary>
      public virtual global::NaviModelSLAMDiffrpc.MapDiffReply getMapDiff(global::NaviModelSLAMDiffrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return getMapDiff(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::NaviModelSLAMDiffrpc.MapDiffReply getMapDiff(global::NaviModelSLAMDiffrpc.Empty request, grpc::CallOptions options)
      {
        // Blocks the calling thread until the reply arrives or the call fails with an
        // RpcException; the null host lets the channel use its own target.
        return CallInvoker.BlockingUnaryCall(__Method_getMapDiff, null, options, request);
      }
      /// <summary>
      /// Returns at once; await the call's ResponseAsync for the reply, or ResponseHeadersAsync for
      /// the headers.
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMDiffrpc.MapDiffReply> getMapDiffAsync(global::NaviModelSLAMDiffrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return getMapDiffAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMDiffrpc.MapDiffReply> getMapDiffAsync(global::NaviModelSLAMDiffrpc.Empty request, grpc::CallOptions options)
      {
        // The returned call object should be disposed once it is no longer needed, so that its
        // resources are released.
        return CallInvoker.AsyncUnaryCall(__Method_getMapDiff, null, options, request);
      }
      /// <summary>
      /// Read replies by calling ResponseStream.MoveNext until it returns false; cancelling the
      /// token or disposing the call ends the stream early.
      /// </summary>
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMDiffrpc.ImageData> GetStatusImageStream(global::NaviModelSLAMDiffrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetStatusImageStream(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMDiffrpc.ImageData> GetStatusImageStream(global::NaviModelSLAMDiffrpc.Empty request, grpc::CallOptions options)
      {
        // Opens the stream without blocking, so the caller decides when and how fast to read
        // messages.
        return CallInvoker.AsyncServerStreamingCall(__Method_GetStatusImageStream, null, options, request);
      }
      /// <summary>
      /// Read it like GetStatusImageStream, but each element is a MapDiffReply.
      /// </summary>
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMDiffrpc.MapDiffReply> GetMapStream(global::NaviModelSLAMDiffrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetMapStream(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMDiffrpc.MapDiffReply> GetMapStream(global::NaviModelSLAMDiffrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_GetMapStream, null, options, request);
      }
      /// <summary>
      /// Blocking form: returns the empty reply once the server has handled the stop request.
      /// </summary>
      public virtual global::NaviModelSLAMDiffrpc.Empty stop(global::NaviModelSLAMDiffrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stop(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::NaviModelSLAMDiffrpc.Empty stop(global::NaviModelSLAMDiffrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_stop, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMDiffrpc.Empty> stopAsync(global::NaviModelSLAMDiffrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stopAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Non-blocking form of stop; await ResponseAsync to learn when the server has answered.
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMDiffrpc.Empty> stopAsync(global::NaviModelSLAMDiffrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_stop, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Internal usage only.")]
      protected override SLAMDiffPublisherClient NewInstance(ClientBaseConfiguration configuration)
      {
        // ClientBase calls this when it derives a client with changed configuration, for example a
        // different host, so a derived client keeps this concrete type.
        return new SLAMDiffPublisherClient(configuration);
      }
    }

    /// <summary>Base class for server-side implementations of SLAMDiffPublisher</summary>
    [grpc::BindServiceMethod(typeof(SLAMDiffPublisher), "BindService")]
    public abstract partial class SLAMDiffPublisherBase
    {
      /// <summary>
      /// Unless a subclass overrides this, the client receives an RpcException with
      /// StatusCode.Unimplemented and an empty detail string.
      /// </summary>
      public virtual global::System.Threading.Tasks.Task<global::NaviModelSLAMDiffrpc.MapDiffReply> getMapDiff(global::NaviModelSLAMDiffrpc.Empty request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// An override writes each ImageData to responseStream; the stream closes when the returned
      /// Task completes, and a fault in the Task ends the call with an error status.
      /// </summary>
      public virtual global::System.Threading.Tasks.Task GetStatusImageStream(global::NaviModelSLAMDiffrpc.Empty request, grpc::IServerStreamWriter<global::NaviModelSLAMDiffrpc.ImageData> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// An override streams MapDiffReply messages through responseStream in the same way
      /// GetStatusImageStream streams images.
      /// </summary>
      public virtual global::System.Threading.Tasks.Task GetMapStream(global::NaviModelSLAMDiffrpc.Empty request, grpc::IServerStreamWriter<global::NaviModelSLAMDiffrpc.MapDiffReply> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// An override returns the empty reply once the stop request has been handled.
      /// </summary>
      public virtual global::System.Threading.Tasks.Task<global::NaviModelSLAMDiffrpc.Empty> stop(global::NaviModelSLAMDiffrpc.Empty request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static grpc::ServerServiceDefinition BindService(SLAMDiffPublisherBase serviceImpl)
    {
      // Registers all four descriptors with the implementation's methods; the resulting definition
      // is what gets added to a server's service list.
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_getMapDiff, serviceImpl.getMapDiff)
          .AddMethod(__Method_GetStatusImageStream, serviceImpl.GetStatusImageStream)
          .AddMethod(__Method_GetMapStream, serviceImpl.GetMapStream)
          .AddMethod(__Method_stop, serviceImpl.stop).Build();
    }

    /// <summary>Register the method handlers using a builder on the given <c>ServiceBinderBase</c>.</summary>
    /// <param name="serviceBinder">Service methods will be bound by calling <c>AddMethod</c> on this object.</param>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static void BindService(grpc::ServiceBinderBase serviceBinder, SLAMDiffPublisherBase serviceImpl)
    {
      // When serviceImpl is null, each method is still registered but with a null handler, so the
      // binder receives the method descriptors without any handler attached.
      serviceBinder.AddMethod(__Method_getMapDiff, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.MapDiffReply>(serviceImpl.getMapDiff));
      serviceBinder.AddMethod(__Method_GetStatusImageStream, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.ImageData>(serviceImpl.GetStatusImageStream));
      serviceBinder.AddMethod(__Method_GetMapStream, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.MapDiffReply>(serviceImpl.GetMapStream));
      serviceBinder.AddMethod(__Method_stop, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::NaviModelSLAMDiffrpc.Empty, global::NaviModelSLAMDiffrpc.Empty>(serviceImpl.stop));
    }

  }
}
#endregion
