/*
 * Provides the client side of a gRPC service with two unary calls: get_status sends an Empty and
 * get_node_status sends a String, and both are answered with an FDIMessage. Static marshallers
 * convert each message type to bytes and back through two shared helpers. Static Method objects
 * bind each call name to its request and response marshallers. FDISvcClient wraps those Method
 * objects in blocking and async forms. The overloads that take headers, a deadline and a token
 * pack them into CallOptions before reaching the CallInvoker.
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

#region Messages

#endregion Messages
#pragma warning restore 1591, 0612, 3021
#endregion Designer generated code

#pragma warning disable 0414, 1591
#region Grpc

namespace Beltevio.Msgs {
/// <summary>
/// All state here is static and is built once, when the class is first touched. The marshaller
/// fields must stay declared above the Method fields that use them, because static field
/// initializers run in text order and a later marshaller would still be null.
/// </summary>
public static class FDISvc
{
  /// <summary>
  /// Combined with each method name to form the call path, e.g. "/beltevio.msgs.FDISvc/get_status".
  /// It must match the name the server registers, or every call fails as unimplemented.
  /// </summary>
  static readonly string __ServiceName = "beltevio.msgs.FDISvc";
  /// <summary>
  /// Writes a message into the call's payload. A message that implements IBufferMessage has its
  /// size set first and is then written straight into the context's buffer writer, and Complete()
  /// with no arguments closes the payload. Any other message is turned into one byte array and
  /// handed over whole.
  /// </summary>
  private static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
  {
    if (message is pb::IBufferMessage)
    {
      // The size comes from CalculateSize before any bytes are written, so the writer knows the
      // payload length in advance.
      context.SetPayloadLength(message.CalculateSize());
      global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
      context.Complete();
      // Without this return the byte-array path below would also run and complete the payload a
      // second time.
      return;
    }
    context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
  }
  /// <summary>
  /// Parses the received payload with the parser given for T. Buffer messages are read from a
  /// ReadOnlySequence over the received data; other messages are read from a new byte array copy of
  /// the payload.
  /// </summary>
  private static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : pb::IMessage<T>
  {
    // The answer is read from a per-type static field, so the reflection test runs once per
    // message type rather than once per call.
    if (__Helper_MessageCache<T>.IsBufferMessage)
    {
      return parser.ParseFrom(context.PayloadAsReadOnlySequence());
    }
    return parser.ParseFrom(context.PayloadAsNewBuffer());
  }

  /// <summary>
  /// There is one marshaller per message type, each pairing the shared serializer with that type's
  /// parser. The FDIMessage marshaller serves the replies of both methods.
  /// </summary>
  static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
  static readonly grpc::Marshaller<global::Beltevio.Msgs.FDIMessage> __Marshaller_beltevio_msgs_FDIMessage = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.FDIMessage.Parser));
  static readonly grpc::Marshaller<global::Beltevio.Msgs.String> __Marshaller_beltevio_msgs_String = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.String.Parser));

  /// <summary>
  /// A unary call sends one request and receives one response. The call path is the service name
  /// plus get_status; it sends an Empty and expects an FDIMessage back.
  /// </summary>
  static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.FDIMessage> __Method_get_status = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.FDIMessage>(
      grpc::MethodType.Unary,
      __ServiceName,
      "get_status",
      __Marshaller_google_protobuf_Empty,
      __Marshaller_beltevio_msgs_FDIMessage);

  /// <summary>
  /// Differs from get_status only by its name and by taking a String instead of an Empty.
  /// </summary>
  static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.FDIMessage> __Method_get_node_status = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.FDIMessage>(
      grpc::MethodType.Unary,
      __ServiceName,
      "get_node_status",
      __Marshaller_beltevio_msgs_String,
      __Marshaller_beltevio_msgs_FDIMessage);

  /// <summary>Service descriptor</summary>
  public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
  {
    // Index 0 assumes this service is the first one in the file descriptor read from
    // FDISvcReflection.
    get { return global::Beltevio.Msgs.FDISvcReflection.Descriptor.Services[0]; }
  }

  /// <summary>Client for FDISvc</summary>
  public class FDISvcClient : grpc::ClientBase<FDISvcClient>
  {
    /// <summary>Creates a new client for FDISvc</summary>
    /// <param name="channel">The channel to use to make remote calls.</param>
    public FDISvcClient(grpc::ChannelBase channel) : base(channel)
    {
    }
    /// <summary>Creates a new client for FDISvc that uses a custom <c>CallInvoker</c>.</summary>
    /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
    public FDISvcClient(grpc::CallInvoker callInvoker) : base(callInvoker)
    {
    }
    /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
    protected FDISvcClient() : base()
    {
    }
    /// <summary>Protected constructor to allow creation of configured clients.</summary>
    /// <param name="configuration">The client configuration.</param>
    protected FDISvcClient(ClientBaseConfiguration configuration) : base(configuration)
    {
    }

    /// <summary>
    /// Headers, deadline and token default to none. They are packed into CallOptions and passed to
    /// the overload below, so every form of the call funnels into one invoker call.
    /// </summary>
    public virtual global::Beltevio.Msgs.FDIMessage get_status(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return get_status(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual global::Beltevio.Msgs.FDIMessage get_status(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
    {
      // Blocks the calling thread until the reply arrives, and a failed call surfaces as an
      // RpcException. The null host lets the channel use its default target.
      return CallInvoker.BlockingUnaryCall(__Method_get_status, null, options, request);
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.FDIMessage> get_statusAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return get_statusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.FDIMessage> get_statusAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
    {
      // Returns at once; awaiting the AsyncUnaryCall yields the reply.
      return CallInvoker.AsyncUnaryCall(__Method_get_status, null, options, request);
    }
    public virtual global::Beltevio.Msgs.FDIMessage get_node_status(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return get_node_status(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual global::Beltevio.Msgs.FDIMessage get_node_status(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_get_node_status, null, options, request);
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.FDIMessage> get_node_statusAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      return get_node_statusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.FDIMessage> get_node_statusAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_get_node_status, null, options, request);
    }
    /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
    protected override FDISvcClient NewInstance(ClientBaseConfiguration configuration)
    {
      // ClientBase calls this when it builds a reconfigured copy, so the copy stays an
      // FDISvcClient.
      return new FDISvcClient(configuration);
    }
  }

  /// <summary>
  /// Each closed type T gets its own static field, computed on first use.
  /// </summary>
  static class __Helper_MessageCache<T>
  {
    /// <summary>
    /// True when T implements IBufferMessage; the check goes through TypeInfo.
    /// </summary>
    public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(pb::IBufferMessage)).IsAssignableFrom(typeof(T));
  }

}
}
#endregion
#pragma warning restore 0414, 1591
