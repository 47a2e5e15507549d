#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace Beltevio.Msgs {
  public static class TaskManagerSvc
  {
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE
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
      #if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor {
      get { return global::Beltevio.Msgs.TaskManagerSvcReflection.Descriptor.Services[0]; }
    }

    static readonly string __ServiceName = "beltevio.msgs.TaskManagerSvc";

    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.TaskManagerStatus> __Marshaller_beltevio_msgs_TaskManagerStatus = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.TaskManagerStatus.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.TaskList> __Marshaller_beltevio_msgs_TaskList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.TaskList.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.String> __Marshaller_beltevio_msgs_String = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.String.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.Bool> __Marshaller_beltevio_msgs_Bool = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.Bool.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.TaskManArgument> __Marshaller_beltevio_msgs_TaskManArgument = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.TaskManArgument.Parser));
    static readonly grpc::Marshaller<global::Beltevio.Msgs.TaskStatusList> __Marshaller_beltevio_msgs_TaskStatusList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Beltevio.Msgs.TaskStatusList.Parser));

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskManagerStatus> __Method_get_status = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskManagerStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "get_status",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_TaskManagerStatus);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskList> __Method_get_list_of_tasks = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "get_list_of_tasks",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_TaskList);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_is_valid_task_name = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "is_valid_task_name",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.TaskManArgument, global::Beltevio.Msgs.Bool> __Method_is_valid_task = new grpc::Method<global::Beltevio.Msgs.TaskManArgument, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "is_valid_task",
        __Marshaller_beltevio_msgs_TaskManArgument,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.String> __Method_get_task_state = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.String>(
        grpc::MethodType.Unary,
        __ServiceName,
        "get_task_state",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_String);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskStatusList> __Method_get_all_task_state = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.TaskStatusList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "get_all_task_state",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_TaskStatusList);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_check_start_preconditions = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "check_start_preconditions",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_check_resume_preconditions = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "check_resume_preconditions",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_initialize_task = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "initialize_task",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.TaskManArgument, global::Beltevio.Msgs.Bool> __Method_start_task = new grpc::Method<global::Beltevio.Msgs.TaskManArgument, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "start_task",
        __Marshaller_beltevio_msgs_TaskManArgument,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_suspend_task = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "suspend_task",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.TaskManArgument, global::Beltevio.Msgs.Bool> __Method_resume_task = new grpc::Method<global::Beltevio.Msgs.TaskManArgument, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "resume_task",
        __Marshaller_beltevio_msgs_TaskManArgument,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_stop_task = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "stop_task",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Google.Protobuf.WellKnownTypes.Empty> __Method_abort_task = new grpc::Method<global::Beltevio.Msgs.String, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "abort_task",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_google_protobuf_Empty);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_reset_task = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "reset_task",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool> __Method_switch_on_task = new grpc::Method<global::Beltevio.Msgs.String, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "switch_on_task",
        __Marshaller_beltevio_msgs_String,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_suspend_all = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "suspend_all",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool> __Method_resume_all = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Beltevio.Msgs.Bool>(
        grpc::MethodType.Unary,
        __ServiceName,
        "resume_all",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_beltevio_msgs_Bool);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Google.Protobuf.WellKnownTypes.Empty> __Method_abort_all = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "abort_all",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_google_protobuf_Empty);

    /// <summary>Client for TaskManagerSvc</summary>
    public class TaskManagerSvcClient : grpc::ClientBase<TaskManagerSvcClient>
    {
      /// <summary>Creates a new client for TaskManagerSvc</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public TaskManagerSvcClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for TaskManagerSvc that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public TaskManagerSvcClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected TaskManagerSvcClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected TaskManagerSvcClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      public virtual global::Beltevio.Msgs.TaskManagerStatus get_status(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_status(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.TaskManagerStatus get_status(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_get_status, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskManagerStatus> get_statusAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_statusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskManagerStatus> get_statusAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_get_status, null, options, request);
      }
      public virtual global::Beltevio.Msgs.TaskList get_list_of_tasks(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_list_of_tasks(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.TaskList get_list_of_tasks(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_get_list_of_tasks, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskList> get_list_of_tasksAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_list_of_tasksAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskList> get_list_of_tasksAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_get_list_of_tasks, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool is_valid_task_name(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return is_valid_task_name(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool is_valid_task_name(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_is_valid_task_name, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> is_valid_task_nameAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return is_valid_task_nameAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> is_valid_task_nameAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_is_valid_task_name, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool is_valid_task(global::Beltevio.Msgs.TaskManArgument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return is_valid_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool is_valid_task(global::Beltevio.Msgs.TaskManArgument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_is_valid_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> is_valid_taskAsync(global::Beltevio.Msgs.TaskManArgument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return is_valid_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> is_valid_taskAsync(global::Beltevio.Msgs.TaskManArgument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_is_valid_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.String get_task_state(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_task_state(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.String get_task_state(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_get_task_state, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.String> get_task_stateAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_task_stateAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.String> get_task_stateAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_get_task_state, null, options, request);
      }
      public virtual global::Beltevio.Msgs.TaskStatusList get_all_task_state(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_all_task_state(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.TaskStatusList get_all_task_state(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_get_all_task_state, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskStatusList> get_all_task_stateAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return get_all_task_stateAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.TaskStatusList> get_all_task_stateAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_get_all_task_state, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool check_start_preconditions(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return check_start_preconditions(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool check_start_preconditions(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_check_start_preconditions, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> check_start_preconditionsAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return check_start_preconditionsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> check_start_preconditionsAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_check_start_preconditions, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool check_resume_preconditions(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return check_resume_preconditions(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool check_resume_preconditions(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_check_resume_preconditions, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> check_resume_preconditionsAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return check_resume_preconditionsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> check_resume_preconditionsAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_check_resume_preconditions, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool initialize_task(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return initialize_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool initialize_task(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_initialize_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> initialize_taskAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return initialize_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> initialize_taskAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_initialize_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool start_task(global::Beltevio.Msgs.TaskManArgument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return start_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool start_task(global::Beltevio.Msgs.TaskManArgument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_start_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> start_taskAsync(global::Beltevio.Msgs.TaskManArgument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return start_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> start_taskAsync(global::Beltevio.Msgs.TaskManArgument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_start_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool suspend_task(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return suspend_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool suspend_task(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_suspend_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> suspend_taskAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return suspend_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> suspend_taskAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_suspend_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool resume_task(global::Beltevio.Msgs.TaskManArgument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return resume_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool resume_task(global::Beltevio.Msgs.TaskManArgument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_resume_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> resume_taskAsync(global::Beltevio.Msgs.TaskManArgument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return resume_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> resume_taskAsync(global::Beltevio.Msgs.TaskManArgument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_resume_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool stop_task(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stop_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool stop_task(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_stop_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> stop_taskAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return stop_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> stop_taskAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_stop_task, null, options, request);
      }
      public virtual global::Google.Protobuf.WellKnownTypes.Empty abort_task(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return abort_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Google.Protobuf.WellKnownTypes.Empty abort_task(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_abort_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> abort_taskAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return abort_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> abort_taskAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_abort_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool reset_task(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return reset_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool reset_task(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_reset_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> reset_taskAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return reset_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> reset_taskAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_reset_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool switch_on_task(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return switch_on_task(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool switch_on_task(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_switch_on_task, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> switch_on_taskAsync(global::Beltevio.Msgs.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return switch_on_taskAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> switch_on_taskAsync(global::Beltevio.Msgs.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_switch_on_task, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool suspend_all(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return suspend_all(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool suspend_all(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_suspend_all, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> suspend_allAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return suspend_allAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> suspend_allAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_suspend_all, null, options, request);
      }
      public virtual global::Beltevio.Msgs.Bool resume_all(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return resume_all(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Beltevio.Msgs.Bool resume_all(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_resume_all, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> resume_allAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return resume_allAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Beltevio.Msgs.Bool> resume_allAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_resume_all, null, options, request);
      }
      public virtual global::Google.Protobuf.WellKnownTypes.Empty abort_all(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return abort_all(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::Google.Protobuf.WellKnownTypes.Empty abort_all(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_abort_all, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> abort_allAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return abort_allAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> abort_allAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_abort_all, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override TaskManagerSvcClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new TaskManagerSvcClient(configuration);
      }
    }

  }
}
#endregion
