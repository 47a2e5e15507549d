#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace ArmadaProtocol {
  public static class ArmadaBackend
  {
    static readonly string __ServiceName = "ArmadaProtocol.ArmadaBackend";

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

    static readonly grpc::Marshaller<global::ArmadaProtocol.String> __Marshaller_ArmadaProtocol_String = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.String.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.Response> __Marshaller_ArmadaProtocol_Response = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.Response.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.Instrument> __Marshaller_ArmadaProtocol_Instrument = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.Instrument.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.ListOfCommands> __Marshaller_ArmadaProtocol_ListOfCommands = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.ListOfCommands.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.ListOfStates> __Marshaller_ArmadaProtocol_ListOfStates = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.ListOfStates.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.ListOfSettings> __Marshaller_ArmadaProtocol_ListOfSettings = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.ListOfSettings.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.ListOfEvents> __Marshaller_ArmadaProtocol_ListOfEvents = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.ListOfEvents.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.State> __Marshaller_ArmadaProtocol_State = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.State.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.StateResponse> __Marshaller_ArmadaProtocol_StateResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.StateResponse.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.Setting> __Marshaller_ArmadaProtocol_Setting = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.Setting.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.SettingsResponse> __Marshaller_ArmadaProtocol_SettingsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.SettingsResponse.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.SettingValue> __Marshaller_ArmadaProtocol_SettingValue = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.SettingValue.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.RequestStatus> __Marshaller_ArmadaProtocol_RequestStatus = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.RequestStatus.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.Command> __Marshaller_ArmadaProtocol_Command = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.Command.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.InstrumentAndRevision> __Marshaller_ArmadaProtocol_InstrumentAndRevision = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.InstrumentAndRevision.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.ListOfNameAndValue> __Marshaller_ArmadaProtocol_ListOfNameAndValue = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.ListOfNameAndValue.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.empty> __Marshaller_ArmadaProtocol_empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.empty.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.ListOfInstruments> __Marshaller_ArmadaProtocol_ListOfInstruments = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.ListOfInstruments.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.sqlStatement> __Marshaller_ArmadaProtocol_sqlStatement = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.sqlStatement.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.sqlReturnRows> __Marshaller_ArmadaProtocol_sqlReturnRows = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.sqlReturnRows.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.UsvActionList> __Marshaller_ArmadaProtocol_UsvActionList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.UsvActionList.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.UsvAction> __Marshaller_ArmadaProtocol_UsvAction = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.UsvAction.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.ActionListControl> __Marshaller_ArmadaProtocol_ActionListControl = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.ActionListControl.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.PCommsSignalMessage> __Marshaller_ArmadaProtocol_PCommsSignalMessage = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.PCommsSignalMessage.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.InstrumentAndTimeinterval> __Marshaller_ArmadaProtocol_InstrumentAndTimeinterval = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.InstrumentAndTimeinterval.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.InstrumentAndStatusList> __Marshaller_ArmadaProtocol_InstrumentAndStatusList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.InstrumentAndStatusList.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval> __Marshaller_ArmadaProtocol_InstrumentAndLevelAndTimeinterval = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.InstrumentEventsList> __Marshaller_ArmadaProtocol_InstrumentEventsList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.InstrumentEventsList.Parser));
    static readonly grpc::Marshaller<global::ArmadaProtocol.InstrumentAndTime> __Marshaller_ArmadaProtocol_InstrumentAndTime = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::ArmadaProtocol.InstrumentAndTime.Parser));

    static readonly grpc::Method<global::ArmadaProtocol.String, global::ArmadaProtocol.Response> __Method_GetHeartbeat = new grpc::Method<global::ArmadaProtocol.String, global::ArmadaProtocol.Response>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetHeartbeat",
        __Marshaller_ArmadaProtocol_String,
        __Marshaller_ArmadaProtocol_Response);

    static readonly grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfCommands> __Method_GetListOfCommands = new grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfCommands>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetListOfCommands",
        __Marshaller_ArmadaProtocol_Instrument,
        __Marshaller_ArmadaProtocol_ListOfCommands);

    static readonly grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfStates> __Method_GetListOfStates = new grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfStates>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetListOfStates",
        __Marshaller_ArmadaProtocol_Instrument,
        __Marshaller_ArmadaProtocol_ListOfStates);

    static readonly grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfSettings> __Method_GetListOfSettings = new grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfSettings>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetListOfSettings",
        __Marshaller_ArmadaProtocol_Instrument,
        __Marshaller_ArmadaProtocol_ListOfSettings);

    static readonly grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfEvents> __Method_GetNewEvents = new grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.ListOfEvents>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetNewEvents",
        __Marshaller_ArmadaProtocol_Instrument,
        __Marshaller_ArmadaProtocol_ListOfEvents);

    static readonly grpc::Method<global::ArmadaProtocol.State, global::ArmadaProtocol.StateResponse> __Method_GetState = new grpc::Method<global::ArmadaProtocol.State, global::ArmadaProtocol.StateResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetState",
        __Marshaller_ArmadaProtocol_State,
        __Marshaller_ArmadaProtocol_StateResponse);

    static readonly grpc::Method<global::ArmadaProtocol.Setting, global::ArmadaProtocol.SettingsResponse> __Method_GetSetting = new grpc::Method<global::ArmadaProtocol.Setting, global::ArmadaProtocol.SettingsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSetting",
        __Marshaller_ArmadaProtocol_Setting,
        __Marshaller_ArmadaProtocol_SettingsResponse);

    static readonly grpc::Method<global::ArmadaProtocol.SettingValue, global::ArmadaProtocol.RequestStatus> __Method_SetSetting = new grpc::Method<global::ArmadaProtocol.SettingValue, global::ArmadaProtocol.RequestStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetSetting",
        __Marshaller_ArmadaProtocol_SettingValue,
        __Marshaller_ArmadaProtocol_RequestStatus);

    static readonly grpc::Method<global::ArmadaProtocol.Command, global::ArmadaProtocol.RequestStatus> __Method_ExecuteCommand = new grpc::Method<global::ArmadaProtocol.Command, global::ArmadaProtocol.RequestStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ExecuteCommand",
        __Marshaller_ArmadaProtocol_Command,
        __Marshaller_ArmadaProtocol_RequestStatus);

    static readonly grpc::Method<global::ArmadaProtocol.InstrumentAndRevision, global::ArmadaProtocol.ListOfNameAndValue> __Method_GetChangedStatesAndSettings = new grpc::Method<global::ArmadaProtocol.InstrumentAndRevision, global::ArmadaProtocol.ListOfNameAndValue>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetChangedStatesAndSettings",
        __Marshaller_ArmadaProtocol_InstrumentAndRevision,
        __Marshaller_ArmadaProtocol_ListOfNameAndValue);

    static readonly grpc::Method<global::ArmadaProtocol.empty, global::ArmadaProtocol.ListOfInstruments> __Method_GetListOfInstruments = new grpc::Method<global::ArmadaProtocol.empty, global::ArmadaProtocol.ListOfInstruments>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetListOfInstruments",
        __Marshaller_ArmadaProtocol_empty,
        __Marshaller_ArmadaProtocol_ListOfInstruments);

    static readonly grpc::Method<global::ArmadaProtocol.empty, global::ArmadaProtocol.ListOfInstruments> __Method_GetListOfOnlineInstruments = new grpc::Method<global::ArmadaProtocol.empty, global::ArmadaProtocol.ListOfInstruments>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetListOfOnlineInstruments",
        __Marshaller_ArmadaProtocol_empty,
        __Marshaller_ArmadaProtocol_ListOfInstruments);

    static readonly grpc::Method<global::ArmadaProtocol.sqlStatement, global::ArmadaProtocol.sqlReturnRows> __Method_ExecuteSQLString = new grpc::Method<global::ArmadaProtocol.sqlStatement, global::ArmadaProtocol.sqlReturnRows>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ExecuteSQLString",
        __Marshaller_ArmadaProtocol_sqlStatement,
        __Marshaller_ArmadaProtocol_sqlReturnRows);

    static readonly grpc::Method<global::ArmadaProtocol.UsvActionList, global::ArmadaProtocol.RequestStatus> __Method_ExecuteUploadActionList = new grpc::Method<global::ArmadaProtocol.UsvActionList, global::ArmadaProtocol.RequestStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ExecuteUploadActionList",
        __Marshaller_ArmadaProtocol_UsvActionList,
        __Marshaller_ArmadaProtocol_RequestStatus);

    static readonly grpc::Method<global::ArmadaProtocol.UsvAction, global::ArmadaProtocol.RequestStatus> __Method_ExecuteUploadAction = new grpc::Method<global::ArmadaProtocol.UsvAction, global::ArmadaProtocol.RequestStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ExecuteUploadAction",
        __Marshaller_ArmadaProtocol_UsvAction,
        __Marshaller_ArmadaProtocol_RequestStatus);

    static readonly grpc::Method<global::ArmadaProtocol.ActionListControl, global::ArmadaProtocol.RequestStatus> __Method_ExecuteUploadActionListControl = new grpc::Method<global::ArmadaProtocol.ActionListControl, global::ArmadaProtocol.RequestStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ExecuteUploadActionListControl",
        __Marshaller_ArmadaProtocol_ActionListControl,
        __Marshaller_ArmadaProtocol_RequestStatus);

    static readonly grpc::Method<global::ArmadaProtocol.PCommsSignalMessage, global::ArmadaProtocol.RequestStatus> __Method_ExecuteUploadPCommsSignal = new grpc::Method<global::ArmadaProtocol.PCommsSignalMessage, global::ArmadaProtocol.RequestStatus>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ExecuteUploadPCommsSignal",
        __Marshaller_ArmadaProtocol_PCommsSignalMessage,
        __Marshaller_ArmadaProtocol_RequestStatus);

    static readonly grpc::Method<global::ArmadaProtocol.InstrumentAndTimeinterval, global::ArmadaProtocol.InstrumentAndStatusList> __Method_GetInstrumentStatusChanges = new grpc::Method<global::ArmadaProtocol.InstrumentAndTimeinterval, global::ArmadaProtocol.InstrumentAndStatusList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetInstrumentStatusChanges",
        __Marshaller_ArmadaProtocol_InstrumentAndTimeinterval,
        __Marshaller_ArmadaProtocol_InstrumentAndStatusList);

    static readonly grpc::Method<global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval, global::ArmadaProtocol.InstrumentEventsList> __Method_GetInstrumentEvents = new grpc::Method<global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval, global::ArmadaProtocol.InstrumentEventsList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetInstrumentEvents",
        __Marshaller_ArmadaProtocol_InstrumentAndLevelAndTimeinterval,
        __Marshaller_ArmadaProtocol_InstrumentEventsList);

    static readonly grpc::Method<global::ArmadaProtocol.InstrumentAndTimeinterval, global::ArmadaProtocol.String> __Method_GetInstrumentStatusString = new grpc::Method<global::ArmadaProtocol.InstrumentAndTimeinterval, global::ArmadaProtocol.String>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetInstrumentStatusString",
        __Marshaller_ArmadaProtocol_InstrumentAndTimeinterval,
        __Marshaller_ArmadaProtocol_String);

    static readonly grpc::Method<global::ArmadaProtocol.InstrumentAndTimeinterval, global::ArmadaProtocol.String> __Method_GetInstrumentEventString = new grpc::Method<global::ArmadaProtocol.InstrumentAndTimeinterval, global::ArmadaProtocol.String>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetInstrumentEventString",
        __Marshaller_ArmadaProtocol_InstrumentAndTimeinterval,
        __Marshaller_ArmadaProtocol_String);

    static readonly grpc::Method<global::ArmadaProtocol.InstrumentAndTime, global::ArmadaProtocol.String> __Method_GetDataSummary = new grpc::Method<global::ArmadaProtocol.InstrumentAndTime, global::ArmadaProtocol.String>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetDataSummary",
        __Marshaller_ArmadaProtocol_InstrumentAndTime,
        __Marshaller_ArmadaProtocol_String);

    static readonly grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.Response> __Method_GetLatestData = new grpc::Method<global::ArmadaProtocol.Instrument, global::ArmadaProtocol.Response>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetLatestData",
        __Marshaller_ArmadaProtocol_Instrument,
        __Marshaller_ArmadaProtocol_Response);

    /// <summary>Descriptor for this service.</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::ArmadaProtocol.ArmadaBackendReflection.Descriptor.Services[0]; }
    }

    /// <summary>Client for ArmadaBackend</summary>
    public class ArmadaBackendClient : grpc::ClientBase<ArmadaBackendClient>
    {
      /// <summary>Creates a new client for ArmadaBackend</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public ArmadaBackendClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for ArmadaBackend that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public ArmadaBackendClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected ArmadaBackendClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected ArmadaBackendClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      public virtual global::ArmadaProtocol.Response GetHeartbeat(global::ArmadaProtocol.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetHeartbeat(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.Response GetHeartbeat(global::ArmadaProtocol.String request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetHeartbeat, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.Response> GetHeartbeatAsync(global::ArmadaProtocol.String request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetHeartbeatAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.Response> GetHeartbeatAsync(global::ArmadaProtocol.String request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetHeartbeat, null, options, request);
      }
      public virtual global::ArmadaProtocol.ListOfCommands GetListOfCommands(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfCommands(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.ListOfCommands GetListOfCommands(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetListOfCommands, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfCommands> GetListOfCommandsAsync(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfCommandsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfCommands> GetListOfCommandsAsync(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetListOfCommands, null, options, request);
      }
      public virtual global::ArmadaProtocol.ListOfStates GetListOfStates(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfStates(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.ListOfStates GetListOfStates(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetListOfStates, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfStates> GetListOfStatesAsync(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfStatesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfStates> GetListOfStatesAsync(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetListOfStates, null, options, request);
      }
      public virtual global::ArmadaProtocol.ListOfSettings GetListOfSettings(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfSettings(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.ListOfSettings GetListOfSettings(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetListOfSettings, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfSettings> GetListOfSettingsAsync(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfSettingsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfSettings> GetListOfSettingsAsync(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetListOfSettings, null, options, request);
      }
      public virtual global::ArmadaProtocol.ListOfEvents GetNewEvents(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetNewEvents(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.ListOfEvents GetNewEvents(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetNewEvents, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfEvents> GetNewEventsAsync(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetNewEventsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfEvents> GetNewEventsAsync(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetNewEvents, null, options, request);
      }
      public virtual global::ArmadaProtocol.StateResponse GetState(global::ArmadaProtocol.State request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetState(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.StateResponse GetState(global::ArmadaProtocol.State request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetState, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.StateResponse> GetStateAsync(global::ArmadaProtocol.State request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetStateAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.StateResponse> GetStateAsync(global::ArmadaProtocol.State request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetState, null, options, request);
      }
      public virtual global::ArmadaProtocol.SettingsResponse GetSetting(global::ArmadaProtocol.Setting request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSetting(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.SettingsResponse GetSetting(global::ArmadaProtocol.Setting request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetSetting, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.SettingsResponse> GetSettingAsync(global::ArmadaProtocol.Setting request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSettingAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.SettingsResponse> GetSettingAsync(global::ArmadaProtocol.Setting request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetSetting, null, options, request);
      }
      public virtual global::ArmadaProtocol.RequestStatus SetSetting(global::ArmadaProtocol.SettingValue request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetSetting(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.RequestStatus SetSetting(global::ArmadaProtocol.SettingValue request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetSetting, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> SetSettingAsync(global::ArmadaProtocol.SettingValue request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetSettingAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> SetSettingAsync(global::ArmadaProtocol.SettingValue request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetSetting, null, options, request);
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteCommand(global::ArmadaProtocol.Command request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteCommand(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteCommand(global::ArmadaProtocol.Command request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ExecuteCommand, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteCommandAsync(global::ArmadaProtocol.Command request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteCommandAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteCommandAsync(global::ArmadaProtocol.Command request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ExecuteCommand, null, options, request);
      }
      public virtual global::ArmadaProtocol.ListOfNameAndValue GetChangedStatesAndSettings(global::ArmadaProtocol.InstrumentAndRevision request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetChangedStatesAndSettings(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.ListOfNameAndValue GetChangedStatesAndSettings(global::ArmadaProtocol.InstrumentAndRevision request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetChangedStatesAndSettings, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfNameAndValue> GetChangedStatesAndSettingsAsync(global::ArmadaProtocol.InstrumentAndRevision request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetChangedStatesAndSettingsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfNameAndValue> GetChangedStatesAndSettingsAsync(global::ArmadaProtocol.InstrumentAndRevision request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetChangedStatesAndSettings, null, options, request);
      }
      public virtual global::ArmadaProtocol.ListOfInstruments GetListOfInstruments(global::ArmadaProtocol.empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfInstruments(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.ListOfInstruments GetListOfInstruments(global::ArmadaProtocol.empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetListOfInstruments, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfInstruments> GetListOfInstrumentsAsync(global::ArmadaProtocol.empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfInstrumentsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfInstruments> GetListOfInstrumentsAsync(global::ArmadaProtocol.empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetListOfInstruments, null, options, request);
      }
      public virtual global::ArmadaProtocol.ListOfInstruments GetListOfOnlineInstruments(global::ArmadaProtocol.empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfOnlineInstruments(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.ListOfInstruments GetListOfOnlineInstruments(global::ArmadaProtocol.empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetListOfOnlineInstruments, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfInstruments> GetListOfOnlineInstrumentsAsync(global::ArmadaProtocol.empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetListOfOnlineInstrumentsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.ListOfInstruments> GetListOfOnlineInstrumentsAsync(global::ArmadaProtocol.empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetListOfOnlineInstruments, null, options, request);
      }
      public virtual global::ArmadaProtocol.sqlReturnRows ExecuteSQLString(global::ArmadaProtocol.sqlStatement request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteSQLString(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.sqlReturnRows ExecuteSQLString(global::ArmadaProtocol.sqlStatement request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ExecuteSQLString, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.sqlReturnRows> ExecuteSQLStringAsync(global::ArmadaProtocol.sqlStatement request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteSQLStringAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.sqlReturnRows> ExecuteSQLStringAsync(global::ArmadaProtocol.sqlStatement request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ExecuteSQLString, null, options, request);
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadActionList(global::ArmadaProtocol.UsvActionList request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadActionList(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadActionList(global::ArmadaProtocol.UsvActionList request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ExecuteUploadActionList, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadActionListAsync(global::ArmadaProtocol.UsvActionList request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadActionListAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadActionListAsync(global::ArmadaProtocol.UsvActionList request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ExecuteUploadActionList, null, options, request);
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadAction(global::ArmadaProtocol.UsvAction request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadAction(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadAction(global::ArmadaProtocol.UsvAction request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ExecuteUploadAction, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadActionAsync(global::ArmadaProtocol.UsvAction request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadActionAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadActionAsync(global::ArmadaProtocol.UsvAction request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ExecuteUploadAction, null, options, request);
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadActionListControl(global::ArmadaProtocol.ActionListControl request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadActionListControl(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadActionListControl(global::ArmadaProtocol.ActionListControl request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ExecuteUploadActionListControl, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadActionListControlAsync(global::ArmadaProtocol.ActionListControl request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadActionListControlAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadActionListControlAsync(global::ArmadaProtocol.ActionListControl request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ExecuteUploadActionListControl, null, options, request);
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadPCommsSignal(global::ArmadaProtocol.PCommsSignalMessage request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadPCommsSignal(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.RequestStatus ExecuteUploadPCommsSignal(global::ArmadaProtocol.PCommsSignalMessage request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ExecuteUploadPCommsSignal, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadPCommsSignalAsync(global::ArmadaProtocol.PCommsSignalMessage request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ExecuteUploadPCommsSignalAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.RequestStatus> ExecuteUploadPCommsSignalAsync(global::ArmadaProtocol.PCommsSignalMessage request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ExecuteUploadPCommsSignal, null, options, request);
      }
      public virtual global::ArmadaProtocol.InstrumentAndStatusList GetInstrumentStatusChanges(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentStatusChanges(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.InstrumentAndStatusList GetInstrumentStatusChanges(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetInstrumentStatusChanges, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.InstrumentAndStatusList> GetInstrumentStatusChangesAsync(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentStatusChangesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.InstrumentAndStatusList> GetInstrumentStatusChangesAsync(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetInstrumentStatusChanges, null, options, request);
      }
      public virtual global::ArmadaProtocol.InstrumentEventsList GetInstrumentEvents(global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentEvents(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.InstrumentEventsList GetInstrumentEvents(global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetInstrumentEvents, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.InstrumentEventsList> GetInstrumentEventsAsync(global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentEventsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.InstrumentEventsList> GetInstrumentEventsAsync(global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetInstrumentEvents, null, options, request);
      }
      public virtual global::ArmadaProtocol.String GetInstrumentStatusString(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentStatusString(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.String GetInstrumentStatusString(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetInstrumentStatusString, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.String> GetInstrumentStatusStringAsync(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentStatusStringAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.String> GetInstrumentStatusStringAsync(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetInstrumentStatusString, null, options, request);
      }
      public virtual global::ArmadaProtocol.String GetInstrumentEventString(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentEventString(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.String GetInstrumentEventString(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetInstrumentEventString, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.String> GetInstrumentEventStringAsync(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetInstrumentEventStringAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.String> GetInstrumentEventStringAsync(global::ArmadaProtocol.InstrumentAndTimeinterval request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetInstrumentEventString, null, options, request);
      }
      public virtual global::ArmadaProtocol.String GetDataSummary(global::ArmadaProtocol.InstrumentAndTime request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetDataSummary(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.String GetDataSummary(global::ArmadaProtocol.InstrumentAndTime request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetDataSummary, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.String> GetDataSummaryAsync(global::ArmadaProtocol.InstrumentAndTime request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetDataSummaryAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.String> GetDataSummaryAsync(global::ArmadaProtocol.InstrumentAndTime request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetDataSummary, null, options, request);
      }
      public virtual global::ArmadaProtocol.Response GetLatestData(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetLatestData(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ArmadaProtocol.Response GetLatestData(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetLatestData, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.Response> GetLatestDataAsync(global::ArmadaProtocol.Instrument request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetLatestDataAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ArmadaProtocol.Response> GetLatestDataAsync(global::ArmadaProtocol.Instrument request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetLatestData, null, options, request);
      }
      protected override ArmadaBackendClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new ArmadaBackendClient(configuration);
      }
    }

  }
}
#endregion
