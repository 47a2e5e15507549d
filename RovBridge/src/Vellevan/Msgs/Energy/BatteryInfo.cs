/*
 * Defines two protobuf messages for battery telemetry. BatteryInfo is a flat record: a Header
 * sub-message, a zigzag-encoded address, two unsigned flag words and thirteen float readings.
 * BatteryInfos is a repeated list of BatteryInfo. BatteryInfoReflection builds the shared file
 * descriptor once, and each message's Descriptor property indexes into it by position. Writing
 * goes from WriteTo through the stream back into InternalWriteTo, and reading goes from
 * MergeFrom(CodedInputStream) into InternalMergeFrom. Both omit scalar fields that hold zero, and
 * both carry unrecognised fields in _unknownFields so they survive a read-then-write round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Msgs.Energy {

  /// <summary>Holder for reflection information generated from vellevan/msgs/energy/BatteryInfo.proto</summary>
  public static partial class BatteryInfoReflection {

    #region Descriptor
    /// <summary>File descriptor for vellevan/msgs/energy/BatteryInfo.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property runs the static constructor first if it has not run yet, so the
      // returned descriptor is already built.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static BatteryInfoReflection() {
      // The serialized descriptor is kept as base64 split across string chunks and is decoded to
      // bytes here. FromGeneratedCode parses these bytes and pairs the message types they declare,
      // in order, with the GeneratedClrTypeInfo entries below, so the chunks must stay
      // byte-for-byte intact.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiVoeXJvL21zZ3MvZW5lcmd5L0JhdHRlcnlJbmZvLnByb3RvEhBoeXJvLm1z",
            "Z3MuZW5lcmd5Gh1oeXJvL21zZ3MvY29tbW9uL0hlYWRlci5wcm90byKTAgoL",
            "QmF0dGVyeUluZm8SKAoGaGVhZGVyGAEgASgLMhguaHlyby5tc2dzLmNvbW1v",
            "bi5IZWFkZXISDwoHYWRkcmVzcxgCIAEoERIUCgxzdGF0dXNfZmxhZ3MYAyAB",
            "KA0SEwoLZmF1bHRfZmxhZ3MYBCABKA0SDAoEdGVtcBgFIAEoAhIQCghtYXhf",
            "dGVtcBgGIAEoAhIQCghtaW5fdGVtcBgHIAEoAhIPCgdjdXJyZW50GAggASgC",
            "EhEKCWF2Z19jdXJyZW50GAkgASgCEhEKCW1heF9jdXJyZW50GAogASgCEhEK",
            "CW1pbl9jdXJyZW50GAsgASgCEhMKC3JlbF9jYXBhY2l0eRgMIAEoAhITCgtk",
            "ZXNfY2FwYWNpdHkYDSABKAISEwoLYWJzX2NhcGFjaXR5GA4gASgCEhcKD21h",
            "eF9hYnNfY2FwYWNpdHkYDyABKAISDwoHdm9sdGFnZRgQIAEoAhIZChFjZWxs",
            "X3N0YWNrX3ZvbHRhZ2UYESABKAIiQAoMQmF0dGVyeUluZm9zEjAKBWluZm9z",
            "GAEgAygLMiEuaHlyby5tc2dzLmVuZXJneS5CYXR0ZXJ5SW5mb2IGcHJvdG8z"));
      // The Header descriptor is passed as a dependency because BatteryInfo's first field refers
      // to that message type. Each property-name array lists fields in descriptor order, which
      // lets reflection map every field to its C# property.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.Energy.BatteryInfo), global::Vellevan.Msgs.Energy.BatteryInfo.Parser, new[]{ "Header", "Address", "StatusFlags", "FaultFlags", "Temp", "MaxTemp", "MinTemp", "Current", "AvgCurrent", "MaxCurrent", "MinCurrent", "RelCapacity", "DesCapacity", "AbsCapacity", "MaxAbsCapacity", "Voltage", "CellStackVoltage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.Energy.BatteryInfos), global::Vellevan.Msgs.Energy.BatteryInfos.Parser, new[]{ "Infos" }, null, null, null, null)
          }));
    }
    #endregion
  }
  #region Messages
  public sealed partial class BatteryInfo : pb::IMessage<BatteryInfo>
      , pb::IBufferMessage
  {
    /// <summary>
    /// A static parser shared by all callers; its factory creates a fresh empty BatteryInfo for
    /// each parse.
    /// </summary>
    private static readonly pb::MessageParser<BatteryInfo> _parser = new pb::MessageParser<BatteryInfo>(() => new BatteryInfo());
    /// <summary>
    /// Stays null until input contains a tag this type does not recognise; those fields are written
    /// back out after the known ones.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<BatteryInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 works only because BatteryInfo is the first message registered in
      // BatteryInfoReflection; BatteryInfos uses index 1.
      get { return global::Vellevan.Msgs.Energy.BatteryInfoReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public BatteryInfo() {
      // OnConstruction is a partial hook; if no other part of the class implements it, the call is
      // removed at compile time.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public BatteryInfo(BatteryInfo other) : this() {
      // The Header is cloned so the copy and the source never share a mutable sub-message; a null
      // header stays null.
      header_ = other.header_ != null ? other.header_.Clone() : null;
      // All remaining fields are value types, so plain assignment already gives independent
      // copies.
      address_ = other.address_;
      statusFlags_ = other.statusFlags_;
      faultFlags_ = other.faultFlags_;
      temp_ = other.temp_;
      maxTemp_ = other.maxTemp_;
      minTemp_ = other.minTemp_;
      current_ = other.current_;
      avgCurrent_ = other.avgCurrent_;
      maxCurrent_ = other.maxCurrent_;
      minCurrent_ = other.minCurrent_;
      relCapacity_ = other.relCapacity_;
      desCapacity_ = other.desCapacity_;
      absCapacity_ = other.absCapacity_;
      maxAbsCapacity_ = other.maxAbsCapacity_;
      voltage_ = other.voltage_;
      cellStackVoltage_ = other.cellStackVoltage_;
      // Unrecognised fields are cloned as well, so Clone keeps data this type cannot interpret.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public BatteryInfo Clone() {
      return new BatteryInfo(this);
    }

    /// <summary>Field number for the "header" field.</summary>
    public const int HeaderFieldNumber = 1;
    /// <summary>
    /// Null means the header is absent; InternalWriteTo then writes no bytes for field 1, and the
    /// setter accepts null.
    /// </summary>
    private global::Vellevan.Msgs.Common.Header header_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Vellevan.Msgs.Common.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    /// <summary>Field number for the "address" field.</summary>
    public const int AddressFieldNumber = 2;
    /// <summary>
    /// Serialized as sint32 (zigzag), so small negative numbers stay short: -1 encodes as varint 1,
    /// one byte, where plain int32 would take ten.
    /// </summary>
    private int address_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int Address {
      get { return address_; }
      set {
        address_ = value;
      }
    }

    /// <summary>Field number for the "status_flags" field.</summary>
    public const int StatusFlagsFieldNumber = 3;
    /// <summary>
    /// Written as a plain unsigned varint, so the encoded size grows with the highest set bit, from
    /// one byte up to five.
    /// </summary>
    private uint statusFlags_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint StatusFlags {
      get { return statusFlags_; }
      set {
        statusFlags_ = value;
      }
    }

    /// <summary>Field number for the "fault_flags" field.</summary>
    public const int FaultFlagsFieldNumber = 4;
    private uint faultFlags_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint FaultFlags {
      get { return faultFlags_; }
      set {
        faultFlags_ = value;
      }
    }

    /// <summary>Field number for the "temp" field.</summary>
    public const int TempFieldNumber = 5;
    /// <summary>
    /// Like every float field below, this occupies a fixed 4 bytes on the wire whenever it is
    /// written.
    /// </summary>
    private float temp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Temp {
      get { return temp_; }
      set {
        temp_ = value;
      }
    }

    /// <summary>Field number for the "max_temp" field.</summary>
    public const int MaxTempFieldNumber = 6;
    private float maxTemp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float MaxTemp {
      get { return maxTemp_; }
      set {
        maxTemp_ = value;
      }
    }

    /// <summary>Field number for the "min_temp" field.</summary>
    public const int MinTempFieldNumber = 7;
    private float minTemp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float MinTemp {
      get { return minTemp_; }
      set {
        minTemp_ = value;
      }
    }

    /// <summary>Field number for the "current" field.</summary>
    public const int CurrentFieldNumber = 8;
    private float current_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Current {
      get { return current_; }
      set {
        current_ = value;
      }
    }

    /// <summary>Field number for the "avg_current" field.</summary>
    public const int AvgCurrentFieldNumber = 9;
    private float avgCurrent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float AvgCurrent {
      get { return avgCurrent_; }
      set {
        avgCurrent_ = value;
      }
    }

    /// <summary>Field number for the "max_current" field.</summary>
    public const int MaxCurrentFieldNumber = 10;
    private float maxCurrent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float MaxCurrent {
      get { return maxCurrent_; }
      set {
        maxCurrent_ = value;
      }
    }

    /// <summary>Field number for the "min_current" field.</summary>
    public const int MinCurrentFieldNumber = 11;
    private float minCurrent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float MinCurrent {
      get { return minCurrent_; }
      set {
        minCurrent_ = value;
      }
    }

    /// <summary>Field number for the "rel_capacity" field.</summary>
    public const int RelCapacityFieldNumber = 12;
    private float relCapacity_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float RelCapacity {
      get { return relCapacity_; }
      set {
        relCapacity_ = value;
      }
    }

    /// <summary>Field number for the "des_capacity" field.</summary>
    public const int DesCapacityFieldNumber = 13;
    private float desCapacity_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float DesCapacity {
      get { return desCapacity_; }
      set {
        desCapacity_ = value;
      }
    }

    /// <summary>Field number for the "abs_capacity" field.</summary>
    public const int AbsCapacityFieldNumber = 14;
    private float absCapacity_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float AbsCapacity {
      get { return absCapacity_; }
      set {
        absCapacity_ = value;
      }
    }

    /// <summary>Field number for the "max_abs_capacity" field.</summary>
    public const int MaxAbsCapacityFieldNumber = 15;
    private float maxAbsCapacity_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float MaxAbsCapacity {
      get { return maxAbsCapacity_; }
      set {
        maxAbsCapacity_ = value;
      }
    }

    /// <summary>Field number for the "voltage" field.</summary>
    public const int VoltageFieldNumber = 16;
    private float voltage_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Voltage {
      get { return voltage_; }
      set {
        voltage_ = value;
      }
    }

    /// <summary>Field number for the "cell_stack_voltage" field.</summary>
    public const int CellStackVoltageFieldNumber = 17;
    private float cellStackVoltage_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float CellStackVoltage {
      get { return cellStackVoltage_; }
      set {
        cellStackVoltage_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The `as` cast turns any non-BatteryInfo argument into null, which the typed overload
      // rejects.
      return Equals(other as BatteryInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(BatteryInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two null headers as equal and otherwise calls Header's own Equals.
      if (!object.Equals(Header, other.Header)) return false;
      if (Address != other.Address) return false;
      if (StatusFlags != other.StatusFlags) return false;
      if (FaultFlags != other.FaultFlags) return false;
      // Float fields are compared by bit pattern, so NaN matches an identical NaN, while 0.0 and
      // -0.0 count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Temp, other.Temp)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(MaxTemp, other.MaxTemp)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(MinTemp, other.MinTemp)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Current, other.Current)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(AvgCurrent, other.AvgCurrent)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(MaxCurrent, other.MaxCurrent)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(MinCurrent, other.MinCurrent)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(RelCapacity, other.RelCapacity)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(DesCapacity, other.DesCapacity)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(AbsCapacity, other.AbsCapacity)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(MaxAbsCapacity, other.MaxAbsCapacity)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Voltage, other.Voltage)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(CellStackVoltage, other.CellStackVoltage)) return false;
      // Unrecognised fields are part of equality, so two messages that differ only in unknown data
      // are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // The hash XORs the hashes of non-default fields onto a seed of 1. Equal messages have equal
      // field values and therefore XOR the same terms.
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      if (Address != 0) hash ^= Address.GetHashCode();
      if (StatusFlags != 0) hash ^= StatusFlags.GetHashCode();
      if (FaultFlags != 0) hash ^= FaultFlags.GetHashCode();
      if (Temp != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Temp);
      if (MaxTemp != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(MaxTemp);
      if (MinTemp != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(MinTemp);
      if (Current != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Current);
      if (AvgCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(AvgCurrent);
      if (MaxCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(MaxCurrent);
      if (MinCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(MinCurrent);
      if (RelCapacity != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(RelCapacity);
      if (DesCapacity != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(DesCapacity);
      if (AbsCapacity != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(AbsCapacity);
      if (MaxAbsCapacity != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(MaxAbsCapacity);
      if (Voltage != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Voltage);
      if (CellStackVoltage != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(CellStackVoltage);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Produces a JSON rendering meant for logs and debugging, not for parsing.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo through IBufferMessage, so all field
      // encoding lives in that method.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is (field number << 3) | wire type. Here 10 = 1<<3 | 2, a length-delimited nested
      // message.
      if (header_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      if (Address != 0) {
        // 16 = 2<<3 | 0, a varint. The zigzag encoding here must match ReadSInt32 in
        // InternalMergeFrom.
        output.WriteRawTag(16);
        output.WriteSInt32(Address);
      }
      if (StatusFlags != 0) {
        output.WriteRawTag(24);
        output.WriteUInt32(StatusFlags);
      }
      if (FaultFlags != 0) {
        output.WriteRawTag(32);
        output.WriteUInt32(FaultFlags);
      }
      if (Temp != 0F) {
        // 45 = 5<<3 | 5, fixed32. Because -0.0F != 0F is false, a negative zero is skipped and
        // reads back as +0.
        output.WriteRawTag(45);
        output.WriteFloat(Temp);
      }
      if (MaxTemp != 0F) {
        output.WriteRawTag(53);
        output.WriteFloat(MaxTemp);
      }
      if (MinTemp != 0F) {
        output.WriteRawTag(61);
        output.WriteFloat(MinTemp);
      }
      if (Current != 0F) {
        output.WriteRawTag(69);
        output.WriteFloat(Current);
      }
      if (AvgCurrent != 0F) {
        output.WriteRawTag(77);
        output.WriteFloat(AvgCurrent);
      }
      if (MaxCurrent != 0F) {
        output.WriteRawTag(85);
        output.WriteFloat(MaxCurrent);
      }
      if (MinCurrent != 0F) {
        output.WriteRawTag(93);
        output.WriteFloat(MinCurrent);
      }
      if (RelCapacity != 0F) {
        output.WriteRawTag(101);
        output.WriteFloat(RelCapacity);
      }
      if (DesCapacity != 0F) {
        output.WriteRawTag(109);
        output.WriteFloat(DesCapacity);
      }
      if (AbsCapacity != 0F) {
        output.WriteRawTag(117);
        output.WriteFloat(AbsCapacity);
      }
      if (MaxAbsCapacity != 0F) {
        output.WriteRawTag(125);
        output.WriteFloat(MaxAbsCapacity);
      }
      if (Voltage != 0F) {
        // Field 16 gives 16<<3 | 5 = 133, which is above 127, so the varint tag takes two bytes:
        // 133, then 1.
        output.WriteRawTag(133, 1);
        output.WriteFloat(Voltage);
      }
      if (CellStackVoltage != 0F) {
        output.WriteRawTag(141, 1);
        output.WriteFloat(CellStackVoltage);
      }
      // Unknown fields go out after all known fields, in the order they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // This sum must match exactly what InternalWriteTo emits, because the size is used for
      // length prefixes when this message is nested.
      int size = 0;
      if (header_ != null) {
        // One tag byte plus ComputeMessageSize, which covers the Header's length prefix and its
        // body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      if (Address != 0) {
        // Tag byte plus the zigzag varint length; for example Address = -3 zigzags to 5, giving 1
        // + 1 = 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeSInt32Size(Address);
      }
      if (StatusFlags != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(StatusFlags);
      }
      if (FaultFlags != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(FaultFlags);
      }
      if (Temp != 0F) {
        // One tag byte plus a fixed 4-byte float. A message holding only Temp = 20.5 is therefore
        // 5 bytes.
        size += 1 + 4;
      }
      if (MaxTemp != 0F) {
        size += 1 + 4;
      }
      if (MinTemp != 0F) {
        size += 1 + 4;
      }
      if (Current != 0F) {
        size += 1 + 4;
      }
      if (AvgCurrent != 0F) {
        size += 1 + 4;
      }
      if (MaxCurrent != 0F) {
        size += 1 + 4;
      }
      if (MinCurrent != 0F) {
        size += 1 + 4;
      }
      if (RelCapacity != 0F) {
        size += 1 + 4;
      }
      if (DesCapacity != 0F) {
        size += 1 + 4;
      }
      if (AbsCapacity != 0F) {
        size += 1 + 4;
      }
      if (MaxAbsCapacity != 0F) {
        size += 1 + 4;
      }
      if (Voltage != 0F) {
        // Fields 16 and 17 need two tag bytes, so each costs 6 bytes. Temp plus Voltage alone
        // comes to 5 + 6 = 11 bytes.
        size += 2 + 4;
      }
      if (CellStackVoltage != 0F) {
        size += 2 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(BatteryInfo other) {
      // Merging from null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // The header is merged field by field into the existing one rather than replaced; an empty
      // Header is created first if this message has none.
      if (other.header_ != null) {
        if (header_ == null) {
          Header = new global::Vellevan.Msgs.Common.Header();
        }
        Header.MergeFrom(other.Header);
      }
      // A zero in other counts as unset and never overwrites. If this.Temp is 25 and other.Temp is
      // 0, Temp stays 25.
      if (other.Address != 0) {
        Address = other.Address;
      }
      if (other.StatusFlags != 0) {
        StatusFlags = other.StatusFlags;
      }
      if (other.FaultFlags != 0) {
        FaultFlags = other.FaultFlags;
      }
      if (other.Temp != 0F) {
        Temp = other.Temp;
      }
      if (other.MaxTemp != 0F) {
        MaxTemp = other.MaxTemp;
      }
      if (other.MinTemp != 0F) {
        MinTemp = other.MinTemp;
      }
      if (other.Current != 0F) {
        Current = other.Current;
      }
      if (other.AvgCurrent != 0F) {
        AvgCurrent = other.AvgCurrent;
      }
      if (other.MaxCurrent != 0F) {
        MaxCurrent = other.MaxCurrent;
      }
      if (other.MinCurrent != 0F) {
        MinCurrent = other.MinCurrent;
      }
      if (other.RelCapacity != 0F) {
        RelCapacity = other.RelCapacity;
      }
      if (other.DesCapacity != 0F) {
        DesCapacity = other.DesCapacity;
      }
      if (other.AbsCapacity != 0F) {
        AbsCapacity = other.AbsCapacity;
      }
      if (other.MaxAbsCapacity != 0F) {
        MaxAbsCapacity = other.MaxAbsCapacity;
      }
      if (other.Voltage != 0F) {
        Voltage = other.Voltage;
      }
      if (other.CellStackVoltage != 0F) {
        CellStackVoltage = other.CellStackVoltage;
      }
      // Unknown fields from other are added to this message's set, not substituted for it.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls back into InternalMergeFrom, so all field decoding lives in that
      // method.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, or at the end of a nested message's length limit,
      // which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any unmatched tag is kept, including a known field number arriving with an
            // unexpected wire type, since that forms a different tag value.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated header occurrence in the input merges into the same instance instead of
            // replacing it.
            if (header_ == null) {
              Header = new global::Vellevan.Msgs.Common.Header();
            }
            input.ReadMessage(Header);
            break;
          }
          case 16: {
            // Scalar fields use last-value-wins, so a later occurrence of tag 16 overwrites an
            // earlier one.
            Address = input.ReadSInt32();
            break;
          }
          case 24: {
            StatusFlags = input.ReadUInt32();
            break;
          }
          case 32: {
            FaultFlags = input.ReadUInt32();
            break;
          }
          case 45: {
            // Unlike the write path, a zero read here is still assigned, so explicitly encoded
            // zeros parse correctly.
            Temp = input.ReadFloat();
            break;
          }
          case 53: {
            MaxTemp = input.ReadFloat();
            break;
          }
          case 61: {
            MinTemp = input.ReadFloat();
            break;
          }
          case 69: {
            Current = input.ReadFloat();
            break;
          }
          case 77: {
            AvgCurrent = input.ReadFloat();
            break;
          }
          case 85: {
            MaxCurrent = input.ReadFloat();
            break;
          }
          case 93: {
            MinCurrent = input.ReadFloat();
            break;
          }
          case 101: {
            RelCapacity = input.ReadFloat();
            break;
          }
          case 109: {
            DesCapacity = input.ReadFloat();
            break;
          }
          case 117: {
            AbsCapacity = input.ReadFloat();
            break;
          }
          case 125: {
            MaxAbsCapacity = input.ReadFloat();
            break;
          }
          // ReadTag returns the fully decoded varint, so the two-byte tag for field 16 arrives as
          // the single value 133.
          case 133: {
            Voltage = input.ReadFloat();
            break;
          }
          // 141 = 17<<3 | 5, the two-byte tag for field 17.
          case 141: {
            CellStackVoltage = input.ReadFloat();
            break;
          }
        }
      }
    }

  }

  public sealed partial class BatteryInfos : pb::IMessage<BatteryInfos>
      , pb::IBufferMessage
  {
    /// <summary>
    /// A static parser shared by all callers; its factory creates an empty BatteryInfos for each
    /// parse.
    /// </summary>
    private static readonly pb::MessageParser<BatteryInfos> _parser = new pb::MessageParser<BatteryInfos>(() => new BatteryInfos());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<BatteryInfos> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 ties this type to the second message registered in BatteryInfoReflection.
      get { return global::Vellevan.Msgs.Energy.BatteryInfoReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public BatteryInfos() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public BatteryInfos(BatteryInfos other) : this() {
      // The list is cloned, so adding or removing entries in the copy leaves the source list
      // unchanged.
      infos_ = other.infos_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public BatteryInfos Clone() {
      return new BatteryInfos(this);
    }

    /// <summary>Field number for the "infos" field.</summary>
    public const int InfosFieldNumber = 1;
    /// <summary>
    /// Tag 10 = 1&lt;&lt;3 | 2. Each list element is written as its own tagged, length-prefixed
    /// BatteryInfo and read back through BatteryInfo.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::Vellevan.Msgs.Energy.BatteryInfo> _repeated_infos_codec
        = pb::FieldCodec.ForMessage(10, global::Vellevan.Msgs.Energy.BatteryInfo.Parser);
    /// <summary>
    /// The list is readonly and has no setter. Callers change contents through Infos (Add, Clear,
    /// indexer) and never replace the list itself.
    /// </summary>
    private readonly pbc::RepeatedField<global::Vellevan.Msgs.Energy.BatteryInfo> infos_ = new pbc::RepeatedField<global::Vellevan.Msgs.Energy.BatteryInfo>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Vellevan.Msgs.Energy.BatteryInfo> Infos {
      get { return infos_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as BatteryInfos);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(BatteryInfos other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // List equality compares the count and then each element in order, so the same entries in a
      // different order are unequal.
      if(!infos_.Equals(other.infos_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // The list's hash is always mixed in, even when the list is empty.
      hash ^= infos_.GetHashCode();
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
      // An empty list writes nothing. Otherwise one tag-10 record is emitted per element.
      infos_.WriteTo(ref output, _repeated_infos_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // Uses the same codec as the write path, so the computed size matches the emitted bytes.
      size += infos_.CalculateSize(_repeated_infos_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(BatteryInfos other) {
      if (other == null) {
        return;
      }
      // Merging appends rather than replaces: two entries here plus three from other leave five.
      infos_.Add(other.infos_);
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
            // Each tag-10 occurrence parses one BatteryInfo and appends it, so entries from
            // scattered occurrences accumulate in input order.
            infos_.AddEntriesFrom(ref input, _repeated_infos_codec);
            break;
          }
        }
      }
    }

  }

  #endregion

}

#pragma warning restore 1591, 0612, 3021, 8981
#endregion Designer generated code
