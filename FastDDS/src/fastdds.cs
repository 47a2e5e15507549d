/*
 * Exposes native library constants, default objects and a few helper functions to C# through one
 * static class, and every member reads from or calls into fastddsPINVOKE. Numeric and string
 * values declared as static readonly fields are fetched once, when the class is first initialized.
 * Members written as properties call their native getter again on every read. Properties that
 * return object types turn the native pointer into a wrapper, or into null when the pointer is
 * zero. The static methods pass wrapper handles to native functions and then check
 * SWIGPendingException, so a native error becomes a C# exception right after the call that raised
 * it.
 */
namespace FastDDS {
  using System;

/// <summary>
/// Has only static members and keeps no C# state of its own; each value comes from a native getter,
/// so changing a value here means changing the native side.
/// </summary>
public class fastdds {
  /// <summary>
  /// Returns the native answer unchanged and queries it on every call with no caching, so the C#
  /// side never decides this flag itself.
  /// </summary>
  public static bool has_statistics() {
    return fastddsPINVOKE.has_statistics();
  }

  public static nullopt_t nullopt {
    get {
      // The native getter gives a raw address, and the wrapper type is chosen here on the C# side.
      global::System.IntPtr cPtr = fastddsPINVOKE.nullopt_get();
      // A zero pointer becomes null rather than a wrapper around address zero, so callers must
      // check for null. A non-zero pointer is wrapped with false as the ownership flag. In the
      // usual SWIG wrapper convention, that means disposing or finalizing this wrapper does not
      // free the native object. Every pointer-returning property below that checks for zero
      // follows this same pattern, and each read builds a new wrapper.
      return (cPtr == global::System.IntPtr.Zero) ? null : new nullopt_t(cPtr, false);
    } 
  }

  /// <summary>
  /// Static readonly fields are assigned by the type initializer the first time the class is used,
  /// so each of these native getters runs once. If the native library cannot be loaded, that first
  /// use fails with a TypeInitializationException, and every later use of the class fails the same
  /// way.
  /// </summary>
  public static readonly int FASTCDR_VERSION_MAJOR = fastddsPINVOKE.FASTCDR_VERSION_MAJOR_get();
  public static readonly int FASTCDR_VERSION_MINOR = fastddsPINVOKE.FASTCDR_VERSION_MINOR_get();
  public static readonly int FASTCDR_VERSION_MICRO = fastddsPINVOKE.FASTCDR_VERSION_MICRO_get();
  /// <summary>
  /// The three integer parts above and this string are read through separate getters, so a version
  /// check can compare the integers without parsing text.
  /// </summary>
  public static readonly string FASTCDR_VERSION_STR = fastddsPINVOKE.FASTCDR_VERSION_STR_get();
  /// <summary>
  /// These two flags are exposed as int rather than bool, so the C# side keeps whatever integer the
  /// native side reports, and callers compare against that integer.
  /// </summary>
  public static readonly int HAVE_CXX11 = fastddsPINVOKE.HAVE_CXX11_get();
  public static readonly int FASTCDR_IS_BIG_ENDIAN_TARGET = fastddsPINVOKE.FASTCDR_IS_BIG_ENDIAN_TARGET_get();

  /// <summary>
  /// Read once like the version fields. The long double size is whatever the native build reports,
  /// not anything measured in C#.
  /// </summary>
  public static readonly int FASTCDR_HAVE_FLOAT128 = fastddsPINVOKE.FASTCDR_HAVE_FLOAT128_get();
  public static readonly int FASTCDR_SIZEOF_LONG_DOUBLE = fastddsPINVOKE.FASTCDR_SIZEOF_LONG_DOUBLE_get();

  /// <summary>
  /// Exposed as uint so they combine with | and &amp; against other uint masks without signed
  /// conversions.
  /// </summary>
  public static readonly uint BIT0 = fastddsPINVOKE.BIT0_get();
  public static readonly uint BIT1 = fastddsPINVOKE.BIT1_get();
  public static readonly uint BIT2 = fastddsPINVOKE.BIT2_get();
  public static readonly uint BIT3 = fastddsPINVOKE.BIT3_get();
  public static readonly uint BIT4 = fastddsPINVOKE.BIT4_get();
  public static readonly uint BIT5 = fastddsPINVOKE.BIT5_get();
  public static readonly uint BIT6 = fastddsPINVOKE.BIT6_get();
  public static readonly uint BIT7 = fastddsPINVOKE.BIT7_get();

  /// <summary>
  /// Locator kind and port markers are ints fixed at class initialization. IsAddressDefined and
  /// IsLocatorValid below test whole Locator_t objects on the native side, not these fields.
  /// </summary>
  public static readonly int LOCATOR_KIND_INVALID = fastddsPINVOKE.LOCATOR_KIND_INVALID_get();
  public static readonly int LOCATOR_PORT_INVALID = fastddsPINVOKE.LOCATOR_PORT_INVALID_get();
  public static readonly int LOCATOR_KIND_RESERVED = fastddsPINVOKE.LOCATOR_KIND_RESERVED_get();
  public static readonly int LOCATOR_KIND_UDPv4 = fastddsPINVOKE.LOCATOR_KIND_UDPv4_get();
  public static readonly int LOCATOR_KIND_UDPv6 = fastddsPINVOKE.LOCATOR_KIND_UDPv6_get();
  public static readonly int LOCATOR_KIND_TCPv4 = fastddsPINVOKE.LOCATOR_KIND_TCPv4_get();
  public static readonly int LOCATOR_KIND_TCPv6 = fastddsPINVOKE.LOCATOR_KIND_TCPv6_get();

  public static SWIGTYPE_p_std__arrayT_unsigned_char_2_t c_VendorId_Unknown { 
    get {
      // Unlike the object getters that check for zero, this one always builds a wrapper and passes
      // true as the ownership flag. Each read therefore produces a new wrapper that owns its
      // pointer and releases it when disposed or finalized, so keep one instance rather than
      // reading repeatedly in a loop.
      return new SWIGTYPE_p_std__arrayT_unsigned_char_2_t(fastddsPINVOKE.c_VendorId_Unknown_get(), true);
    } 
  }

  public static SWIGTYPE_p_std__arrayT_unsigned_char_2_t c_VendorId_eProsima { 
    get {
      // Same owning-wrapper pattern as c_VendorId_Unknown: a new owned wrapper on each read, with
      // no null check.
      return new SWIGTYPE_p_std__arrayT_unsigned_char_2_t(fastddsPINVOKE.c_VendorId_eProsima_get(), true);
    } 
  }

  public static SWIGTYPE_p_std__arrayT_unsigned_char_2_t c_VendorId_rti_connext { 
    get {
      return new SWIGTYPE_p_std__arrayT_unsigned_char_2_t(fastddsPINVOKE.c_VendorId_rti_connext_get(), true);
    } 
  }

  public static SWIGTYPE_p_std__arrayT_unsigned_char_2_t c_VendorId_opendds { 
    get {
      // Same owning-wrapper pattern; a C# cast is not involved, so the two-byte array stays an
      // opaque wrapper.
      return new SWIGTYPE_p_std__arrayT_unsigned_char_2_t(fastddsPINVOKE.c_VendorId_opendds_get(), true);
    } 
  }

  public static Endianness_t DEFAULT_ENDIAN { 
    get {
      // The native int is cast straight to Endianness_t. A C# enum cast does not validate its
      // input, so a value with no matching member still passes through unchanged.
      return (Endianness_t)fastddsPINVOKE.DEFAULT_ENDIAN_get();
    } 
  }

  /// <summary>
  /// Each read returns a distinct C# object over the native pointer, so comparing two reads by
  /// reference does not tell whether the versions match.
  /// </summary>
  public static ProtocolVersion_t c_ProtocolVersion_2_0 { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_ProtocolVersion_2_0_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new ProtocolVersion_t(cPtr, false);
    } 
  }

  public static ProtocolVersion_t c_ProtocolVersion_2_1 { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_ProtocolVersion_2_1_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new ProtocolVersion_t(cPtr, false);
    } 
  }

  public static ProtocolVersion_t c_ProtocolVersion_2_2 { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_ProtocolVersion_2_2_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new ProtocolVersion_t(cPtr, false);
    } 
  }

  public static ProtocolVersion_t c_ProtocolVersion_2_3 { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_ProtocolVersion_2_3_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new ProtocolVersion_t(cPtr, false);
    } 
  }

  public static ProtocolVersion_t c_ProtocolVersion { 
    get {
      // Read through its own native getter, separate from the numbered versions above, with the
      // same null-or-wrapper handling.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_ProtocolVersion_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new ProtocolVersion_t(cPtr, false);
    } 
  }

  public static RTPSTime_t c_RTPSTimeInfinite { 
    get {
      // RTPSTime_t constants are a separate type from the Time_t constants further down, which
      // come from different native getters; the two families are not interchangeable as arguments.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_RTPSTimeInfinite_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new RTPSTime_t(cPtr, false);
    } 
  }

  public static RTPSTime_t c_RTPSTimeZero { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_RTPSTimeZero_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new RTPSTime_t(cPtr, false);
    } 
  }

  public static RTPSTime_t c_RTPSTimeInvalid { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_RTPSTimeInvalid_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new RTPSTime_t(cPtr, false);
    } 
  }

  public static bool IsAddressDefined(Locator_t loc) {
    // Passes only the wrapper's native handle, so the check runs entirely in native code.
    bool ret = fastddsPINVOKE.IsAddressDefined(Locator_t.getCPtr(loc));
    // The pending-exception check must come after the native call and before returning. Otherwise
    // an error recorded by the native side during this call would not be raised here and could
    // surface on a later, unrelated call.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool IsLocatorValid(Locator_t loc) {
    // Same forward-then-check sequence as IsAddressDefined. The bool is used only when no native
    // exception is pending.
    bool ret = fastddsPINVOKE.IsLocatorValid(Locator_t.getCPtr(loc));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static EntityId_t c_EntityId_Unknown { 
    get {
      // Object form of entity ids. The ENTITYID_* int fields further down hold numeric forms read
      // once at initialization, and the two sets come from separate native getters.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_Unknown_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_SPDPReader { 
    get {
      // Each entity-id property re-queries its native getter and wraps the result without taking
      // ownership, as described for nullopt.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_SPDPReader_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_SPDPWriter { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_SPDPWriter_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_SEDPPubWriter { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_SEDPPubWriter_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_SEDPPubReader { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_SEDPPubReader_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_SEDPSubWriter { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_SEDPSubWriter_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_SEDPSubReader { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_SEDPSubReader_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_RTPSParticipant { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_RTPSParticipant_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_WriterLiveliness { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_WriterLiveliness_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_ReaderLiveliness { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_ReaderLiveliness_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t participant_stateless_message_writer_entity_id { 
    get {
      // This name drops the c_ prefix but follows the same zero-to-null, non-owning wrapper
      // pattern as the c_EntityId_* properties.
      global::System.IntPtr cPtr = fastddsPINVOKE.participant_stateless_message_writer_entity_id_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t participant_stateless_message_reader_entity_id { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.participant_stateless_message_reader_entity_id_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_TypeLookup_request_writer { 
    get {
      // The four type-lookup ids follow the same pattern, each from its own native getter.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_TypeLookup_request_writer_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_TypeLookup_request_reader { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_TypeLookup_request_reader_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_TypeLookup_reply_writer { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_TypeLookup_reply_writer_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t c_EntityId_TypeLookup_reply_reader { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_EntityId_TypeLookup_reply_reader_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  /// <summary>
  /// These int fields are fixed when the class initializes, unlike the EntityId_t properties, which
  /// read native memory on each access.
  /// </summary>
  public static readonly int ENTITYID_UNKNOWN = fastddsPINVOKE.ENTITYID_UNKNOWN_get();
  public static readonly int ENTITYID_RTPSParticipant = fastddsPINVOKE.ENTITYID_RTPSParticipant_get();
  public static readonly int ENTITYID_SEDP_BUILTIN_TOPIC_WRITER = fastddsPINVOKE.ENTITYID_SEDP_BUILTIN_TOPIC_WRITER_get();
  public static readonly int ENTITYID_SEDP_BUILTIN_TOPIC_READER = fastddsPINVOKE.ENTITYID_SEDP_BUILTIN_TOPIC_READER_get();
  public static readonly int ENTITYID_SEDP_BUILTIN_PUBLICATIONS_WRITER = fastddsPINVOKE.ENTITYID_SEDP_BUILTIN_PUBLICATIONS_WRITER_get();
  public static readonly int ENTITYID_SEDP_BUILTIN_PUBLICATIONS_READER = fastddsPINVOKE.ENTITYID_SEDP_BUILTIN_PUBLICATIONS_READER_get();
  public static readonly int ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_WRITER = fastddsPINVOKE.ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_WRITER_get();
  public static readonly int ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_READER = fastddsPINVOKE.ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_READER_get();
  public static readonly int ENTITYID_SPDP_BUILTIN_RTPSParticipant_WRITER = fastddsPINVOKE.ENTITYID_SPDP_BUILTIN_RTPSParticipant_WRITER_get();
  public static readonly int ENTITYID_SPDP_BUILTIN_RTPSParticipant_READER = fastddsPINVOKE.ENTITYID_SPDP_BUILTIN_RTPSParticipant_READER_get();
  public static readonly int ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_WRITER = fastddsPINVOKE.ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_WRITER_get();
  public static readonly int ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_READER = fastddsPINVOKE.ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_READER_get();
  public static readonly int ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_WRITER = fastddsPINVOKE.ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_WRITER_get();
  public static readonly int ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_READER = fastddsPINVOKE.ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_READER_get();
  public static readonly int ENTITYID_TL_SVC_REQ_WRITER = fastddsPINVOKE.ENTITYID_TL_SVC_REQ_WRITER_get();
  public static readonly int ENTITYID_TL_SVC_REQ_READER = fastddsPINVOKE.ENTITYID_TL_SVC_REQ_READER_get();
  public static readonly int ENTITYID_TL_SVC_REPLY_WRITER = fastddsPINVOKE.ENTITYID_TL_SVC_REPLY_WRITER_get();
  public static readonly int ENTITYID_TL_SVC_REPLY_READER = fastddsPINVOKE.ENTITYID_TL_SVC_REPLY_READER_get();
  /// <summary>
  /// Numeric counterparts of the ds_server_virtual_writer and ds_server_virtual_reader properties
  /// below, read through different getters.
  /// </summary>
  public static readonly int ENTITYID_DS_SERVER_VIRTUAL_WRITER = fastddsPINVOKE.ENTITYID_DS_SERVER_VIRTUAL_WRITER_get();
  public static readonly int ENTITYID_DS_SERVER_VIRTUAL_READER = fastddsPINVOKE.ENTITYID_DS_SERVER_VIRTUAL_READER_get();

  public static EntityId_t ds_server_virtual_writer { 
    get {
      // Same non-owning wrapper pattern as the c_EntityId_* properties, under a name without the
      // c_ prefix.
      global::System.IntPtr cPtr = fastddsPINVOKE.ds_server_virtual_writer_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static EntityId_t ds_server_virtual_reader { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.ds_server_virtual_reader_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public static GuidPrefix_t c_GuidPrefix_Unknown { 
    get {
      // GuidPrefix_t and GUID_t are separate wrapper types, so this prefix cannot stand in for
      // c_Guid_Unknown.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_GuidPrefix_Unknown_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new GuidPrefix_t(cPtr, false);
    } 
  }

  public static GUID_t c_Guid_Unknown { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_Guid_Unknown_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    } 
  }

  public static byte RTPS_KEY_HASH_SIZE { 
    get {
      // A property rather than a readonly field, so each access calls into native code; cache it
      // in a local in hot paths.
      return fastddsPINVOKE.RTPS_KEY_HASH_SIZE_get();
    } 
  }

  public static InstanceHandle_t c_InstanceHandle_Unknown { 
    get {
      // Comes from its own native getter; HANDLE_NIL below returns the same wrapper type through a
      // different getter.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_InstanceHandle_Unknown_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new InstanceHandle_t(cPtr, false);
    } 
  }

  public static void iHandle2GUID(GUID_t guid, InstanceHandle_t ihandle) {
    // Returns nothing, so any result of the conversion can reach the caller only through one of
    // the two objects passed by handle.
    fastddsPINVOKE.iHandle2GUID__SWIG_0(GUID_t.getCPtr(guid), InstanceHandle_t.getCPtr(ihandle));
    // The check follows the void native call so that a native error is still reported even though
    // there is no return value.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public static GUID_t iHandle2GUID(InstanceHandle_t ihandle) {
    // The returned pointer is wrapped with true as the ownership flag, so the caller's GUID_t owns
    // the native result. The wrapper is built before the pending-exception check; if an exception
    // is thrown, that wrapper is never returned and is left to finalization.
    GUID_t ret = new GUID_t(fastddsPINVOKE.iHandle2GUID__SWIG_1(InstanceHandle_t.getCPtr(ihandle)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static RTPSParticipantAllocationAttributes c_default_RTPSParticipantAllocationAttributes { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_default_RTPSParticipantAllocationAttributes_get();
      // Default allocation attributes come back as a non-owning wrapper, or null when the native
      // pointer is zero.
      return (cPtr == global::System.IntPtr.Zero) ? null : new RTPSParticipantAllocationAttributes(cPtr, false);
    } 
  }

  public static bool get_server_client_default_guidPrefix(int id, GuidPrefix_t guid) {
    // The int id goes by value and the prefix object by handle. Since the method returns only a
    // bool, any prefix the native function produces reaches the caller through the same
    // GuidPrefix_t object.
    bool ret = fastddsPINVOKE.get_server_client_default_guidPrefix(id, GuidPrefix_t.getCPtr(guid));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static ushort DEFAULT_ROS2_SERVER_PORT { 
    get {
      // Port defaults are ushort properties queried from native code on each read.
      return fastddsPINVOKE.DEFAULT_ROS2_SERVER_PORT_get();
    } 
  }

  public static ushort DEFAULT_TCP_SERVER_PORT { 
    get {
      return fastddsPINVOKE.DEFAULT_TCP_SERVER_PORT_get();
    } 
  }

  /// <summary>
  /// Encapsulation identifiers are ints fixed at class initialization. The DEFAULT_ and PL_DEFAULT_
  /// fields are read from their own getters, not derived here from the four above.
  /// </summary>
  public static readonly int CDR_BE = fastddsPINVOKE.CDR_BE_get();
  public static readonly int CDR_LE = fastddsPINVOKE.CDR_LE_get();
  public static readonly int PL_CDR_BE = fastddsPINVOKE.PL_CDR_BE_get();
  public static readonly int PL_CDR_LE = fastddsPINVOKE.PL_CDR_LE_get();
  public static readonly int DEFAULT_ENCAPSULATION = fastddsPINVOKE.DEFAULT_ENCAPSULATION_get();
  public static readonly int PL_DEFAULT_ENCAPSULATION = fastddsPINVOKE.PL_DEFAULT_ENCAPSULATION_get();
  /// <summary>
  /// Both limits are captured once at class initialization.
  /// </summary>
  public static readonly int BUILTIN_DATA_MAX_SIZE = fastddsPINVOKE.BUILTIN_DATA_MAX_SIZE_get();
  public static readonly int FASTDDS_STATUS_COUNT = fastddsPINVOKE.FASTDDS_STATUS_COUNT_get();
  /// <summary>
  /// Parameter length constants are plain ints read once, one native getter each, in the order they
  /// appear.
  /// </summary>
  public static readonly int PARAMETER_KEY_HASH_LENGTH = fastddsPINVOKE.PARAMETER_KEY_HASH_LENGTH_get();
  public static readonly int PARAMETER_LOCATOR_LENGTH = fastddsPINVOKE.PARAMETER_LOCATOR_LENGTH_get();
  public static readonly int PARAMETER_PORT_LENGTH = fastddsPINVOKE.PARAMETER_PORT_LENGTH_get();
  public static readonly int PARAMETER_GUID_LENGTH = fastddsPINVOKE.PARAMETER_GUID_LENGTH_get();
  public static readonly int PARAMETER_DOMAINID_LENGTH = fastddsPINVOKE.PARAMETER_DOMAINID_LENGTH_get();
  public static readonly int PARAMETER_PROTOCOL_LENGTH = fastddsPINVOKE.PARAMETER_PROTOCOL_LENGTH_get();
  public static readonly int PARAMETER_VENDOR_LENGTH = fastddsPINVOKE.PARAMETER_VENDOR_LENGTH_get();
  public static readonly int PARAMETER_PRODUCT_VERSION_LENGTH = fastddsPINVOKE.PARAMETER_PRODUCT_VERSION_LENGTH_get();
  public static readonly int PARAMETER_IP4_LENGTH = fastddsPINVOKE.PARAMETER_IP4_LENGTH_get();
  public static readonly int PARAMETER_BOOL_LENGTH = fastddsPINVOKE.PARAMETER_BOOL_LENGTH_get();
  public static readonly int PARAMETER_STATUS_INFO_LENGTH = fastddsPINVOKE.PARAMETER_STATUS_INFO_LENGTH_get();
  public static readonly int PARAMETER_COUNT_LENGTH = fastddsPINVOKE.PARAMETER_COUNT_LENGTH_get();
  public static readonly int PARAMETER_ENTITYID_LENGTH = fastddsPINVOKE.PARAMETER_ENTITYID_LENGTH_get();
  public static readonly int PARAMETER_TIME_LENGTH = fastddsPINVOKE.PARAMETER_TIME_LENGTH_get();
  public static readonly int PARAMETER_BUILTINENDPOINTSET_LENGTH = fastddsPINVOKE.PARAMETER_BUILTINENDPOINTSET_LENGTH_get();
  public static readonly int PARAMETER_NETWORKCONFIGSET_LENGTH = fastddsPINVOKE.PARAMETER_NETWORKCONFIGSET_LENGTH_get();
  public static readonly int PARAMETER_SAMPLEIDENTITY_LENGTH = fastddsPINVOKE.PARAMETER_SAMPLEIDENTITY_LENGTH_get();
  public static readonly int PARAMETER_KIND_LENGTH = fastddsPINVOKE.PARAMETER_KIND_LENGTH_get();
  public static readonly int PARAMETER_PRESENTATION_LENGTH = fastddsPINVOKE.PARAMETER_PRESENTATION_LENGTH_get();

  public static SequenceNumber_t c_SequenceNumber_Unknown { 
    get {
      // Same non-owning wrapper pattern; a zero pointer yields null.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_SequenceNumber_Unknown_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new SequenceNumber_t(cPtr, false);
    } 
  }

  public static bool sort_seqNum(SequenceNumber_t s1, SequenceNumber_t s2) {
    // s1 and s2 are passed to the native comparison in the order given, so swapping the arguments
    // changes which pair is compared. The bool is returned only if no native exception is pending.
    bool ret = fastddsPINVOKE.sort_seqNum(SequenceNumber_t.getCPtr(s1), SequenceNumber_t.getCPtr(s2));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static InstanceHandle_t HANDLE_NIL { 
    get {
      // Same InstanceHandle_t type as c_InstanceHandle_Unknown, from a separate getter; two reads
      // are always distinct C# objects.
      global::System.IntPtr cPtr = fastddsPINVOKE.HANDLE_NIL_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new InstanceHandle_t(cPtr, false);
    } 
  }

  public static int RETCODE_OK { 
    get {
      // Return codes are exposed as int properties, and each access calls the native getter.
      // Compare native results against these values rather than hard-coded numbers, and cache them
      // in locals where they are checked often.
      return fastddsPINVOKE.RETCODE_OK_get();
    } 
  }

  public static int RETCODE_ERROR { 
    get {
      return fastddsPINVOKE.RETCODE_ERROR_get();
    } 
  }

  public static int RETCODE_UNSUPPORTED { 
    get {
      return fastddsPINVOKE.RETCODE_UNSUPPORTED_get();
    } 
  }

  public static int RETCODE_BAD_PARAMETER { 
    get {
      return fastddsPINVOKE.RETCODE_BAD_PARAMETER_get();
    } 
  }

  public static int RETCODE_PRECONDITION_NOT_MET { 
    get {
      return fastddsPINVOKE.RETCODE_PRECONDITION_NOT_MET_get();
    } 
  }

  public static int RETCODE_OUT_OF_RESOURCES { 
    get {
      return fastddsPINVOKE.RETCODE_OUT_OF_RESOURCES_get();
    } 
  }

  public static int RETCODE_NOT_ENABLED { 
    get {
      return fastddsPINVOKE.RETCODE_NOT_ENABLED_get();
    } 
  }

  public static int RETCODE_IMMUTABLE_POLICY { 
    get {
      return fastddsPINVOKE.RETCODE_IMMUTABLE_POLICY_get();
    } 
  }

  public static int RETCODE_INCONSISTENT_POLICY { 
    get {
      return fastddsPINVOKE.RETCODE_INCONSISTENT_POLICY_get();
    } 
  }

  public static int RETCODE_ALREADY_DELETED { 
    get {
      return fastddsPINVOKE.RETCODE_ALREADY_DELETED_get();
    } 
  }

  public static int RETCODE_TIMEOUT { 
    get {
      return fastddsPINVOKE.RETCODE_TIMEOUT_get();
    } 
  }

  public static int RETCODE_NO_DATA { 
    get {
      return fastddsPINVOKE.RETCODE_NO_DATA_get();
    } 
  }

  public static int RETCODE_ILLEGAL_OPERATION { 
    get {
      return fastddsPINVOKE.RETCODE_ILLEGAL_OPERATION_get();
    } 
  }

  public static int RETCODE_NOT_ALLOWED_BY_SECURITY { 
    get {
      return fastddsPINVOKE.RETCODE_NOT_ALLOWED_BY_SECURITY_get();
    } 
  }

  public static string parameter_property_persistence_guid { 
    get {
      // Each read marshals a new C# string from the native getter, so compare these with string
      // equality, not reference equality.
      return fastddsPINVOKE.parameter_property_persistence_guid_get();
    } 
  }

  public static string parameter_property_participant_type { 
    get {
      return fastddsPINVOKE.parameter_property_participant_type_get();
    } 
  }

  public static string parameter_property_ds_version { 
    get {
      return fastddsPINVOKE.parameter_property_ds_version_get();
    } 
  }

  public static string parameter_property_current_ds_version { 
    get {
      return fastddsPINVOKE.parameter_property_current_ds_version_get();
    } 
  }

  public static string parameter_policy_physical_data_host { 
    get {
      return fastddsPINVOKE.parameter_policy_physical_data_host_get();
    } 
  }

  public static string parameter_policy_physical_data_user { 
    get {
      return fastddsPINVOKE.parameter_policy_physical_data_user_get();
    } 
  }

  public static string parameter_policy_physical_data_process { 
    get {
      return fastddsPINVOKE.parameter_policy_physical_data_process_get();
    } 
  }

  public static string parameter_enable_monitor_service { 
    get {
      return fastddsPINVOKE.parameter_enable_monitor_service_get();
    } 
  }

  public static string parameter_policy_type_propagation { 
    get {
      return fastddsPINVOKE.parameter_policy_type_propagation_get();
    } 
  }

  public static DataRepresentationId_t DEFAULT_DATA_REPRESENTATION { 
    get {
      // Cast from int like DEFAULT_ENDIAN, with the same lack of validation by the C# enum cast.
      return (DataRepresentationId_t)fastddsPINVOKE.DEFAULT_DATA_REPRESENTATION_get();
    } 
  }

  public static Time_t c_TimeInfinite { 
    get {
      // Time_t constants, separate from the RTPSTime_t ones above; each read builds a new
      // non-owning wrapper or returns null.
      global::System.IntPtr cPtr = fastddsPINVOKE.c_TimeInfinite_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
  }

  public static Time_t c_TimeZero { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_TimeZero_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
  }

  public static Time_t c_TimeInvalid { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.c_TimeInvalid_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
  }

  public static ushort NOT_ALIVE_INSTANCE_STATE { 
    get {
      // State masks are ushort values fetched on each read; combining them uses ushort arithmetic,
      // which C# promotes to int.
      return fastddsPINVOKE.NOT_ALIVE_INSTANCE_STATE_get();
    } 
  }

  public static ushort ANY_INSTANCE_STATE { 
    get {
      return fastddsPINVOKE.ANY_INSTANCE_STATE_get();
    } 
  }

  public static ushort ANY_SAMPLE_STATE { 
    get {
      return fastddsPINVOKE.ANY_SAMPLE_STATE_get();
    } 
  }

  public static ushort ANY_VIEW_STATE { 
    get {
      return fastddsPINVOKE.ANY_VIEW_STATE_get();
    } 
  }

  public static uint DOMAIN_ID_UNKNOWN { 
    get {
      // Exposed as uint, so comparing it against a signed domain id needs an explicit conversion.
      return fastddsPINVOKE.DOMAIN_ID_UNKNOWN_get();
    } 
  }

  public static int LENGTH_UNLIMITED { 
    get {
      // An int property read per access, unlike the readonly int fields above.
      return fastddsPINVOKE.LENGTH_UNLIMITED_get();
    } 
  }

  public static TopicQos TOPIC_QOS_DEFAULT { 
    get {
      // Default QoS objects are non-owning wrappers, or null when the native pointer is zero, so
      // null-check before passing one on.
      global::System.IntPtr cPtr = fastddsPINVOKE.TOPIC_QOS_DEFAULT_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new TopicQos(cPtr, false);
    } 
  }

  public static string sqlfilter_name { 
    get {
      // A string marshalled from native code on every read.
      return fastddsPINVOKE.sqlfilter_name_get();
    } 
  }

  public static SubscriberQos SUBSCRIBER_QOS_DEFAULT { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.SUBSCRIBER_QOS_DEFAULT_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new SubscriberQos(cPtr, false);
    } 
  }

  public static DataReaderQos DATAREADER_QOS_DEFAULT { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.DATAREADER_QOS_DEFAULT_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new DataReaderQos(cPtr, false);
    } 
  }

  public static DataReaderQos DATAREADER_QOS_USE_TOPIC_QOS { 
    get {
      // Comes from its own getter, separate from DATAREADER_QOS_DEFAULT, so the two wrappers refer
      // to whatever distinct native objects those getters return.
      global::System.IntPtr cPtr = fastddsPINVOKE.DATAREADER_QOS_USE_TOPIC_QOS_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new DataReaderQos(cPtr, false);
    } 
  }

  public static PublisherQos PUBLISHER_QOS_DEFAULT { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.PUBLISHER_QOS_DEFAULT_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new PublisherQos(cPtr, false);
    } 
  }

  public static DataWriterQos DATAWRITER_QOS_DEFAULT { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.DATAWRITER_QOS_DEFAULT_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new DataWriterQos(cPtr, false);
    } 
  }

  public static DataWriterQos DATAWRITER_QOS_USE_TOPIC_QOS { 
    get {
      // Same pairing as the DataReader defaults: a separate getter from DATAWRITER_QOS_DEFAULT,
      // with the same null-or-wrapper handling.
      global::System.IntPtr cPtr = fastddsPINVOKE.DATAWRITER_QOS_USE_TOPIC_QOS_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new DataWriterQos(cPtr, false);
    } 
  }

  public static DomainParticipantFactoryQos PARTICIPANT_FACTORY_QOS_DEFAULT { 
    get {
      // Factory and participant defaults follow the same non-owning wrapper pattern as the other
      // QoS defaults.
      global::System.IntPtr cPtr = fastddsPINVOKE.PARTICIPANT_FACTORY_QOS_DEFAULT_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new DomainParticipantFactoryQos(cPtr, false);
    } 
  }

  public static DomainParticipantQos PARTICIPANT_QOS_DEFAULT { 
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.PARTICIPANT_QOS_DEFAULT_get();
      return (cPtr == global::System.IntPtr.Zero) ? null : new DomainParticipantQos(cPtr, false);
    } 
  }

  public static byte EK_MINIMAL { 
    get {
      // These three are byte properties, each queried from native code on access.
      return fastddsPINVOKE.EK_MINIMAL_get();
    } 
  }

  public static byte EK_COMPLETE { 
    get {
      return fastddsPINVOKE.EK_COMPLETE_get();
    } 
  }

  public static byte EK_BOTH { 
    get {
      return fastddsPINVOKE.EK_BOTH_get();
    } 
  }

  public static byte TK_NONE { 
    get {
      // Type-kind constants are bytes fetched through one native getter per access. Switching on
      // them in C# needs locals or if-chains, because these are properties, not compile-time
      // constants.
      return fastddsPINVOKE.TK_NONE_get();
    } 
  }

  public static byte TK_BOOLEAN { 
    get {
      return fastddsPINVOKE.TK_BOOLEAN_get();
    } 
  }

  public static byte TK_BYTE { 
    get {
      return fastddsPINVOKE.TK_BYTE_get();
    } 
  }

  public static byte TK_INT16 { 
    get {
      return fastddsPINVOKE.TK_INT16_get();
    } 
  }

  public static byte TK_INT32 { 
    get {
      return fastddsPINVOKE.TK_INT32_get();
    } 
  }

  public static byte TK_INT64 { 
    get {
      return fastddsPINVOKE.TK_INT64_get();
    } 
  }

  public static byte TK_UINT16 { 
    get {
      return fastddsPINVOKE.TK_UINT16_get();
    } 
  }

  public static byte TK_UINT32 { 
    get {
      return fastddsPINVOKE.TK_UINT32_get();
    } 
  }

  public static byte TK_UINT64 { 
    get {
      return fastddsPINVOKE.TK_UINT64_get();
    } 
  }

  public static byte TK_FLOAT32 { 
    get {
      return fastddsPINVOKE.TK_FLOAT32_get();
    } 
  }

  public static byte TK_FLOAT64 { 
    get {
      return fastddsPINVOKE.TK_FLOAT64_get();
    } 
  }

  public static byte TK_FLOAT128 { 
    get {
      return fastddsPINVOKE.TK_FLOAT128_get();
    } 
  }

  public static byte TK_INT8 { 
    get {
      return fastddsPINVOKE.TK_INT8_get();
    } 
  }

  public static byte TK_UINT8 { 
    get {
      return fastddsPINVOKE.TK_UINT8_get();
    } 
  }

  public static byte TK_CHAR8 { 
    get {
      return fastddsPINVOKE.TK_CHAR8_get();
    } 
  }

  public static byte TK_CHAR16 { 
    get {
      return fastddsPINVOKE.TK_CHAR16_get();
    } 
  }

  public static byte TK_STRING8 { 
    get {
      return fastddsPINVOKE.TK_STRING8_get();
    } 
  }

  public static byte TK_STRING16 { 
    get {
      return fastddsPINVOKE.TK_STRING16_get();
    } 
  }

  public static byte TK_ALIAS { 
    get {
      return fastddsPINVOKE.TK_ALIAS_get();
    } 
  }

  public static byte TK_ENUM { 
    get {
      return fastddsPINVOKE.TK_ENUM_get();
    } 
  }

  public static byte TK_BITMASK { 
    get {
      return fastddsPINVOKE.TK_BITMASK_get();
    } 
  }

  public static byte TK_ANNOTATION { 
    get {
      return fastddsPINVOKE.TK_ANNOTATION_get();
    } 
  }

  public static byte TK_STRUCTURE { 
    get {
      return fastddsPINVOKE.TK_STRUCTURE_get();
    } 
  }

  public static byte TK_UNION { 
    get {
      return fastddsPINVOKE.TK_UNION_get();
    } 
  }

  public static byte TK_BITSET { 
    get {
      return fastddsPINVOKE.TK_BITSET_get();
    } 
  }

  public static byte TK_SEQUENCE { 
    get {
      return fastddsPINVOKE.TK_SEQUENCE_get();
    } 
  }

  public static byte TK_ARRAY { 
    get {
      return fastddsPINVOKE.TK_ARRAY_get();
    } 
  }

  public static byte TK_MAP { 
    get {
      return fastddsPINVOKE.TK_MAP_get();
    } 
  }

  public static byte TI_STRING8_SMALL { 
    get {
      // Type-identifier discriminators are also byte properties, so the same rule applies: they
      // cannot appear as case labels without first being copied into variables.
      return fastddsPINVOKE.TI_STRING8_SMALL_get();
    } 
  }

  public static byte TI_STRING8_LARGE { 
    get {
      return fastddsPINVOKE.TI_STRING8_LARGE_get();
    } 
  }

  public static byte TI_STRING16_SMALL { 
    get {
      return fastddsPINVOKE.TI_STRING16_SMALL_get();
    } 
  }

  public static byte TI_STRING16_LARGE { 
    get {
      return fastddsPINVOKE.TI_STRING16_LARGE_get();
    } 
  }

  public static byte TI_PLAIN_SEQUENCE_SMALL { 
    get {
      return fastddsPINVOKE.TI_PLAIN_SEQUENCE_SMALL_get();
    } 
  }

  public static byte TI_PLAIN_SEQUENCE_LARGE { 
    get {
      return fastddsPINVOKE.TI_PLAIN_SEQUENCE_LARGE_get();
    } 
  }

  public static byte TI_PLAIN_ARRAY_SMALL { 
    get {
      return fastddsPINVOKE.TI_PLAIN_ARRAY_SMALL_get();
    } 
  }

  public static byte TI_PLAIN_ARRAY_LARGE { 
    get {
      return fastddsPINVOKE.TI_PLAIN_ARRAY_LARGE_get();
    } 
  }

  public static byte TI_PLAIN_MAP_SMALL { 
    get {
      return fastddsPINVOKE.TI_PLAIN_MAP_SMALL_get();
    } 
  }

  public static byte TI_PLAIN_MAP_LARGE { 
    get {
      return fastddsPINVOKE.TI_PLAIN_MAP_LARGE_get();
    } 
  }

  public static byte TI_STRONGLY_CONNECTED_COMPONENT { 
    get {
      return fastddsPINVOKE.TI_STRONGLY_CONNECTED_COMPONENT_get();
    } 
  }

  public static int MEMBER_NAME_MAX_LENGTH { 
    get {
      // Name length limits are int properties read from native code on each access.
      return fastddsPINVOKE.MEMBER_NAME_MAX_LENGTH_get();
    } 
  }

  public static int TYPE_NAME_MAX_LENGTH { 
    get {
      return fastddsPINVOKE.TYPE_NAME_MAX_LENGTH_get();
    } 
  }

  public static uint INVALID_LBOUND { 
    get {
      // The two bound markers differ in width, uint here and byte below, so compare each only
      // against a bound of its own width.
      return fastddsPINVOKE.INVALID_LBOUND_get();
    } 
  }

  public static byte INVALID_SBOUND { 
    get {
      return fastddsPINVOKE.INVALID_SBOUND_get();
    } 
  }

  public static ushort MemberFlagMinimalMask { 
    get {
      // Flag masks are ushort; applying & to a ushort flag set yields an int in C#, which must be
      // cast back before storing as ushort.
      return fastddsPINVOKE.MemberFlagMinimalMask_get();
    } 
  }

  public static ushort TypeFlagMinimalMask { 
    get {
      return fastddsPINVOKE.TypeFlagMinimalMask_get();
    } 
  }

  public static uint ANNOTATION_STR_VALUE_MAX_LEN { 
    get {
      // Annotation value limits are uint properties re-read from native code on every access.
      return fastddsPINVOKE.ANNOTATION_STR_VALUE_MAX_LEN_get();
    } 
  }

  public static uint ANNOTATION_OCTETSEC_VALUE_MAX_LEN { 
    get {
      return fastddsPINVOKE.ANNOTATION_OCTETSEC_VALUE_MAX_LEN_get();
    } 
  }

}

}
