#pragma warning disable 0414, 1591, 1573
#region Designer generated code

using grpc = global::Grpc.Core;

namespace NaviModelSLAMrpc {
  public static partial class SLAMPublisher
  {
    static readonly string __ServiceName = "NaviModelSLAMrpc.SLAMPublisher";

    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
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
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    static readonly grpc::Marshaller<global::NaviModelSLAMrpc.MapRequest> __Marshaller_NaviModelSLAMrpc_MapRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMrpc.MapRequest.Parser));
    static readonly grpc::Marshaller<global::NaviModelSLAMrpc.MapReply> __Marshaller_NaviModelSLAMrpc_MapReply = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMrpc.MapReply.Parser));
    static readonly grpc::Marshaller<global::NaviModelSLAMrpc.Empty> __Marshaller_NaviModelSLAMrpc_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMrpc.Empty.Parser));
    static readonly grpc::Marshaller<global::NaviModelSLAMrpc.ImageData> __Marshaller_NaviModelSLAMrpc_ImageData = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMrpc.ImageData.Parser));
    static readonly grpc::Marshaller<global::NaviModelSLAMrpc.PauseRequest> __Marshaller_NaviModelSLAMrpc_PauseRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMrpc.PauseRequest.Parser));
    static readonly grpc::Marshaller<global::NaviModelSLAMrpc.CombinedReply> __Marshaller_NaviModelSLAMrpc_CombinedReply = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMrpc.CombinedReply.Parser));
    static readonly grpc::Marshaller<global::NaviModelSLAMrpc.RecordRequest> __Marshaller_NaviModelSLAMrpc_RecordRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::NaviModelSLAMrpc.RecordRequest.Parser));

    static readonly grpc::Method<global::NaviModelSLAMrpc.MapRequest, global::NaviModelSLAMrpc.MapReply> __Method_getMap = new grpc::Method<global::NaviModelSLAMrpc.MapRequest, global::NaviModelSLAMrpc.MapReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "getMap",
        __Marshaller_NaviModelSLAMrpc_MapRequest,
        __Marshaller_NaviModelSLAMrpc_MapReply);

    static readonly grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.ImageData> __Method_GetStatusImageStream = new grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.ImageData>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetStatusImageStream",
        __Marshaller_NaviModelSLAMrpc_Empty,
        __Marshaller_NaviModelSLAMrpc_ImageData);

    static readonly grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.MapReply> __Method_GetMapStream = new grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.MapReply>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetMapStream",
        __Marshaller_NaviModelSLAMrpc_Empty,
        __Marshaller_NaviModelSLAMrpc_MapReply);

    static readonly grpc::Method<global::NaviModelSLAMrpc.PauseRequest, global::NaviModelSLAMrpc.Empty> __Method_Pause = new grpc::Method<global::NaviModelSLAMrpc.PauseRequest, global::NaviModelSLAMrpc.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "Pause",
        __Marshaller_NaviModelSLAMrpc_PauseRequest,
        __Marshaller_NaviModelSLAMrpc_Empty);

    static readonly grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.Empty> __Method_stop = new grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "stop",
        __Marshaller_NaviModelSLAMrpc_Empty,
        __Marshaller_NaviModelSLAMrpc_Empty);

    static readonly grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.CombinedReply> __Method_GetCombinedStream = new grpc::Method<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.CombinedReply>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetCombinedStream",
        __Marshaller_NaviModelSLAMrpc_Empty,
        __Marshaller_NaviModelSLAMrpc_CombinedReply);

    static readonly grpc::Method<global::NaviModelSLAMrpc.RecordRequest, global::NaviModelSLAMrpc.Empty> __Method_Record = new grpc::Method<global::NaviModelSLAMrpc.RecordRequest, global::NaviModelSLAMrpc.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "Record",
        __Marshaller_NaviModelSLAMrpc_RecordRequest,
        __Marshaller_NaviModelSLAMrpc_Empty);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::NaviModelSLAMrpc.NaviModelSLAMrpcReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for server-side implementations of SLAMPublisher</summary>
    [grpc::BindServiceMethod(typeof(SLAMPublisher), "BindService")]
    public abstract partial class SLAMPublisherBase
    {
      public virtual global::System.Threading.Tasks.Task<global::NaviModelSLAMrpc.MapReply> getMap(global::NaviModelSLAMrpc.MapRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task GetStatusImageStream(global::NaviModelSLAMrpc.Empty request, grpc::IServerStreamWriter<global::NaviModelSLAMrpc.ImageData> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task GetMapStream(global::NaviModelSLAMrpc.Empty request, grpc::IServerStreamWriter<global::NaviModelSLAMrpc.MapReply> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task<global::NaviModelSLAMrpc.Empty> Pause(global::NaviModelSLAMrpc.PauseRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task<global::NaviModelSLAMrpc.Empty> stop(global::NaviModelSLAMrpc.Empty request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task GetCombinedStream(global::NaviModelSLAMrpc.Empty request, grpc::IServerStreamWriter<global::NaviModelSLAMrpc.CombinedReply> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task<global::NaviModelSLAMrpc.Empty> Record(global::NaviModelSLAMrpc.RecordRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Client for SLAMPublisher</summary>
    public partial class SLAMPublisherClient : grpc::ClientBase<SLAMPublisherClient>
    {
      /// <summary>Creates a new client for SLAMPublisher</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public SLAMPublisherClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for SLAMPublisher that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public SLAMPublisherClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected SLAMPublisherClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected SLAMPublisherClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      public virtual global::NaviModelSLAMrpc.MapReply getMap(global::NaviModelSLAMrpc.MapRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return getMap(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::NaviModelSLAMrpc.MapReply getMap(global::NaviModelSLAMrpc.MapRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_getMap, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.MapReply> getMapAsync(global::NaviModelSLAMrpc.MapRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return getMapAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.MapReply> getMapAsync(global::NaviModelSLAMrpc.MapRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_getMap, null, options, request);
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMrpc.ImageData> GetStatusImageStream(global::NaviModelSLAMrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetStatusImageStream(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMrpc.ImageData> GetStatusImageStream(global::NaviModelSLAMrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_GetStatusImageStream, null, options, request);
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMrpc.MapReply> GetMapStream(global::NaviModelSLAMrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetMapStream(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMrpc.MapReply> GetMapStream(global::NaviModelSLAMrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_GetMapStream, null, options, request);
      }
      public virtual global::NaviModelSLAMrpc.Empty Pause(global::NaviModelSLAMrpc.PauseRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return Pause(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::NaviModelSLAMrpc.Empty Pause(global::NaviModelSLAMrpc.PauseRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_Pause, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.Empty> PauseAsync(global::NaviModelSLAMrpc.PauseRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return PauseAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.Empty> PauseAsync(global::NaviModelSLAMrpc.PauseRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_Pause, null, options, request);
      }
      public virtual global::NaviModelSLAMrpc.Empty stop(global::NaviModelSLAMrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stop(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::NaviModelSLAMrpc.Empty stop(global::NaviModelSLAMrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_stop, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.Empty> stopAsync(global::NaviModelSLAMrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stopAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.Empty> stopAsync(global::NaviModelSLAMrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_stop, null, options, request);
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMrpc.CombinedReply> GetCombinedStream(global::NaviModelSLAMrpc.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetCombinedStream(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncServerStreamingCall<global::NaviModelSLAMrpc.CombinedReply> GetCombinedStream(global::NaviModelSLAMrpc.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_GetCombinedStream, null, options, request);
      }
      public virtual global::NaviModelSLAMrpc.Empty Record(global::NaviModelSLAMrpc.RecordRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return Record(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::NaviModelSLAMrpc.Empty Record(global::NaviModelSLAMrpc.RecordRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_Record, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.Empty> RecordAsync(global::NaviModelSLAMrpc.RecordRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return RecordAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::NaviModelSLAMrpc.Empty> RecordAsync(global::NaviModelSLAMrpc.RecordRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_Record, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override SLAMPublisherClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new SLAMPublisherClient(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static grpc::ServerServiceDefinition BindService(SLAMPublisherBase serviceImpl)
    {
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_getMap, serviceImpl.getMap)
          .AddMethod(__Method_GetStatusImageStream, serviceImpl.GetStatusImageStream)
          .AddMethod(__Method_GetMapStream, serviceImpl.GetMapStream)
          .AddMethod(__Method_Pause, serviceImpl.Pause)
          .AddMethod(__Method_stop, serviceImpl.stop)
          .AddMethod(__Method_GetCombinedStream, serviceImpl.GetCombinedStream)
          .AddMethod(__Method_Record, serviceImpl.Record).Build();
    }

    /// <summary>Register the method handlers for the service</summary>
    /// <param name="serviceBinder">Provides mechanism to bind by specifying a method and its handler.</param>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static void BindService(grpc::ServiceBinderBase serviceBinder, SLAMPublisherBase serviceImpl)
    {
      serviceBinder.AddMethod(__Method_getMap, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::NaviModelSLAMrpc.MapRequest, global::NaviModelSLAMrpc.MapReply>(serviceImpl.getMap));
      serviceBinder.AddMethod(__Method_GetStatusImageStream, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.ImageData>(serviceImpl.GetStatusImageStream));
      serviceBinder.AddMethod(__Method_GetMapStream, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.MapReply>(serviceImpl.GetMapStream));
      serviceBinder.AddMethod(__Method_Pause, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::NaviModelSLAMrpc.PauseRequest, global::NaviModelSLAMrpc.Empty>(serviceImpl.Pause));
      serviceBinder.AddMethod(__Method_stop, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.Empty>(serviceImpl.stop));
      serviceBinder.AddMethod(__Method_GetCombinedStream, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::NaviModelSLAMrpc.Empty, global::NaviModelSLAMrpc.CombinedReply>(serviceImpl.GetCombinedStream));
      serviceBinder.AddMethod(__Method_Record, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::NaviModelSLAMrpc.RecordRequest, global::NaviModelSLAMrpc.Empty>(serviceImpl.Record));
    }

  }
}
#endregion
