#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace Trackers {
  /// <summary>
	/// this service stream back the tracked objects
	/// </summary>
  public static partial class Trackers
  {
    static readonly string __ServiceName = "Trackers.Trackers";

    static readonly grpc::Marshaller<global::Trackers.Empty> __Marshaller_Trackers_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Trackers.Empty.Parser));
    static readonly grpc::Marshaller<global::Trackers.Objects> __Marshaller_Trackers_Objects = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Trackers.Objects.Parser));
    static readonly grpc::Marshaller<global::Trackers.Obstacles> __Marshaller_Trackers_Obstacles = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Trackers.Obstacles.Parser));
    static readonly grpc::Marshaller<global::Trackers.TopOfPipe> __Marshaller_Trackers_TopOfPipe = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Trackers.TopOfPipe.Parser));

    static readonly grpc::Method<global::Trackers.Empty, global::Trackers.Objects> __Method_GetObjects = new grpc::Method<global::Trackers.Empty, global::Trackers.Objects>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetObjects",
        __Marshaller_Trackers_Empty,
        __Marshaller_Trackers_Objects);

    static readonly grpc::Method<global::Trackers.Empty, global::Trackers.Obstacles> __Method_GetObstacles = new grpc::Method<global::Trackers.Empty, global::Trackers.Obstacles>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetObstacles",
        __Marshaller_Trackers_Empty,
        __Marshaller_Trackers_Obstacles);

    static readonly grpc::Method<global::Trackers.Empty, global::Trackers.TopOfPipe> __Method_GetTopOfPipe = new grpc::Method<global::Trackers.Empty, global::Trackers.TopOfPipe>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "GetTopOfPipe",
        __Marshaller_Trackers_Empty,
        __Marshaller_Trackers_TopOfPipe);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::Trackers.TrackersReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for client</summary>
    public partial class TrackersClient : grpc::ClientBase<TrackersClient>
    {
      /// <summary>Creates a new client for Trackers</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public TrackersClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for Trackers that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public TrackersClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected TrackersClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected TrackersClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// returns tracked objects
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncServerStreamingCall<global::Trackers.Objects> GetObjects(global::Trackers.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetObjects(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// returns tracked objects
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncServerStreamingCall<global::Trackers.Objects> GetObjects(global::Trackers.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_GetObjects, null, options, request);
      }
      /// <summary>
      /// returns obstacle information used by pathfinding and auto stop
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncServerStreamingCall<global::Trackers.Obstacles> GetObstacles(global::Trackers.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetObstacles(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// returns obstacle information used by pathfinding and auto stop
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncServerStreamingCall<global::Trackers.Obstacles> GetObstacles(global::Trackers.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_GetObstacles, null, options, request);
      }
      /// <summary>
      /// returns the tracked object that is the top of the pipe
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncServerStreamingCall<global::Trackers.TopOfPipe> GetTopOfPipe(global::Trackers.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetTopOfPipe(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// returns the tracked object that is the top of the pipe
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncServerStreamingCall<global::Trackers.TopOfPipe> GetTopOfPipe(global::Trackers.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_GetTopOfPipe, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override TrackersClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new TrackersClient(configuration);
      }
    }

    private static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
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

    private static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    private static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

  }
}
#endregion
