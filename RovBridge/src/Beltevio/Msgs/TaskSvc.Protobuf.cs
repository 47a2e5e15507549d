#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace Beltevio.Msgs {
  public static class TaskSvc
  {
    static readonly string __ServiceName = "beltevio.msgs.TaskSvc";

    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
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
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.String> __Marshaller_beltevio_msgs_String = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.String.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.TaskParameters> __Marshaller_beltevio_msgs_TaskParameters = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.TaskParameters.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.Bool> __Marshaller_beltevio_msgs_Bool = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.Bool.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.TaskStatus> __Marshaller_beltevio_msgs_TaskStatus = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.TaskStatus.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.TaskParametersList> __Marshaller_beltevio_msgs_TaskParametersList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.TaskParametersList.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.VectorParameter> __Marshaller_beltevio_msgs_VectorParameter = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.VectorParameter.Parser));

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.String> __Method_hook_finished_event = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.String>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "hook_finished_event",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_String);

    static readonly grpc::Method<global::Beltevio.Msgs.TaskParameters, global::Beltevio.Msgs.Bool> __Method_verify_parameters = new grpc::Method<global::Beltevio.Msgs.TaskParameters, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "verify_parameters",
        __Marshaller_beltevio_msgs_TaskParameters,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskStatus> __Method_get_task_state = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "get_task_state",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_TaskStatus);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskParametersList> __Method_get_parameters = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskParametersList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "get_parameters",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_TaskParametersList);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_initialize_task = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "initialize_task",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.VectorParameter, global::Beltevio.Msgs.Bool> __Method_start_task = new grpc::Method<global::Beltevio.Msgs.VectorParameter, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "start_task",
        __Marshaller_beltevio_msgs_VectorParameter,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_suspend_task = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "suspend_task",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.VectorParameter, global::Beltevio.Msgs.Bool> __Method_resume_task = new grpc::Method<global::Beltevio.Msgs.VectorParameter, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "resume_task",
        __Marshaller_beltevio_msgs_VectorParameter,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_stop_task = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "stop_task",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_abort_task = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "abort_task",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_reset_task = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "reset_task",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_switch_on_task = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "switch_on_task",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Google.Protobuf.WellKnownTypes.Empty> __Method_terminate_proc = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "terminate_proc",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_google_protobuf_Empty);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::Beltevio.Msgs.TaskSvcReflection.Descriptor.Services[0]; }
    }

    /// <summary>Client for TaskSvc</summary>
    public class TaskSvcClient : grpc::ClientBase<TaskSvcClient>
    {
      /// <summary>Creates a new client for TaskSvc</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public TaskSvcClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for TaskSvc that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public TaskSvcClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected TaskSvcClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected TaskSvcClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      public virtual grpc::AsyncServerStreamingCall<global::Beltevio.Msgs.String> hook_finished_event(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return hook_finished_event(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncServerStreamingCall<global::Beltevio.Msgs.String> hook_finished_event(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_hook_finished_event, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool verify_parameters(global::Beltevio.Msgs.TaskParameters request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return verify_parameters(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool verify_parameters(global::Beltevio.Msgs.TaskParameters request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_verify_parameters, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> verify_parametersAsync(global::Beltevio.Msgs.TaskParameters request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return verify_parametersAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> verify_parametersAsync(global::Beltevio.Msgs.TaskParameters request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_verify_parameters, null, options, request);
      }
      public virtual global::Beltevio.Msgs.TaskStatus get_task_state(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_task_state(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.TaskStatus get_task_state(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_get_task_state, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskStatus> get_task_stateAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_task_stateAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskStatus> get_task_stateAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_get_task_state, null, options, request);
      }
      public virtual global::Beltevio.Msgs.TaskParametersList get_parameters(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_parameters(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.TaskParametersList get_parameters(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_get_parameters, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskParametersList> get_parametersAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_parametersAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskParametersList> get_parametersAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_get_parameters, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool initialize_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return initialize_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool initialize_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_initialize_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> initialize_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return initialize_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> initialize_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_initialize_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool start_task(global::Beltevio.Msgs.VectorParameter request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return start_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool start_task(global::Beltevio.Msgs.VectorParameter request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_start_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> start_taskAsync(global::Beltevio.Msgs.VectorParameter request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return start_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> start_taskAsync(global::Beltevio.Msgs.VectorParameter request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_start_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool suspend_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return suspend_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool suspend_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_suspend_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> suspend_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return suspend_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> suspend_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_suspend_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool resume_task(global::Beltevio.Msgs.VectorParameter request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return resume_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool resume_task(global::Beltevio.Msgs.VectorParameter request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_resume_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> resume_taskAsync(global::Beltevio.Msgs.VectorParameter request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return resume_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> resume_taskAsync(global::Beltevio.Msgs.VectorParameter request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_resume_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool stop_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stop_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool stop_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_stop_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> stop_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stop_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> stop_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_stop_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool abort_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return abort_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool abort_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_abort_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> abort_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return abort_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> abort_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_abort_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool reset_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return reset_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool reset_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_reset_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> reset_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return reset_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> reset_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_reset_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool switch_on_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return switch_on_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool switch_on_task(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_switch_on_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> switch_on_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return switch_on_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> switch_on_taskAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_switch_on_task, null, options, request);
      }
      public virtual global::Google.Protobuf.WellKnownTypes.Empty terminate_proc(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return terminate_proc(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Google.Protobuf.WellKnownTypes.Empty terminate_proc(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_terminate_proc, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> terminate_procAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return terminate_procAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> terminate_procAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_terminate_proc, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override TaskSvcClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new TaskSvcClient(configuration);
      }
    }
  }
}
#endregion
