#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {
#region Messages
/// <summary>
/// One board's monitoring snapshot. Every field is a value type with no presence tracking, so a
/// reading of exactly zero cannot be told apart from a reading that was never set.
/// </summary>
public sealed class SVP5BoardMonitoring : pb::IMessage<SVP5BoardMonitoring>
    , pb::IBufferMessage
{
    /// <summary>
    /// The parser's factory makes a fresh empty instance for each parse, so parsed messages never
    /// share state.
    /// </summary>
    private static readonly pb::MessageParser<SVP5BoardMonitoring> _parser = new pb::MessageParser<SVP5BoardMonitoring>(() => new SVP5BoardMonitoring());
    /// <summary>
    /// Stays null until a tag outside the switch in InternalMergeFrom is read. Every member that
    /// touches it checks for null first or goes through UnknownFieldSet helpers.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<SVP5BoardMonitoring> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
        // Index 0 selects this message from the MessageTypes list of
        // SVP5BoardReflection.Descriptor, and index 1 is used by SVP5BoardsMonitoring below.
        get { return global::Vellevan.Drivers.Msgs.SVP5BoardReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SVP5BoardMonitoring() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SVP5BoardMonitoring(SVP5BoardMonitoring other) : this() {
      // All thirteen fields are long or float values, so assigning them gives a fully independent
      // copy. Only the unknown-field set needs an explicit clone.
      timestamp_ = other.timestamp_;
      boardId_ = other.boardId_;
      firmwareVersion_ = other.firmwareVersion_;
      positive3V_ = other.positive3V_;
      positive5V_ = other.positive5V_;
      positive15V_ = other.positive15V_;
      negative15V_ = other.negative15V_;
      positive24V_ = other.positive24V_;
      inputVoltage_ = other.inputVoltage_;
      inputCurrent_ = other.inputCurrent_;
      gfdMonitor_ = other.gfdMonitor_;
      cpuTemperature_ = other.cpuTemperature_;
      watchdog_ = other.watchdog_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SVP5BoardMonitoring Clone() {
      return new SVP5BoardMonitoring(this);
    }

    /// <summary>Field number for the "timestamp" field.</summary>
    public const int TimestampFieldNumber = 1;
    /// <summary>
    /// Wire tag for field 1 as a varint is (1 &lt;&lt; 3) | 0 = 8, which is the value
    /// InternalWriteTo writes and InternalMergeFrom matches.
    /// </summary>
    private long timestamp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public long Timestamp {
      get { return timestamp_; }
      set {
        timestamp_ = value;
      }
    }

    /// <summary>Field number for the "board_id" field.</summary>
    public const int BoardIdFieldNumber = 2;
    private long boardId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public long BoardId {
      get { return boardId_; }
      set {
        boardId_ = value;
      }
    }

    /// <summary>Field number for the "firmware_version" field.</summary>
    public const int FirmwareVersionFieldNumber = 3;
    /// <summary>
    /// Float fields travel as fixed32, which is wire type 5. For field 3 the tag is (3 &lt;&lt; 3)
    /// | 5 = 29, the value used in the write and read switches.
    /// </summary>
    private float firmwareVersion_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float FirmwareVersion {
      get { return firmwareVersion_; }
      set {
        firmwareVersion_ = value;
      }
    }

    /// <summary>Field number for the "positive_3_v" field.</summary>
    public const int Positive3VFieldNumber = 4;
    private float positive3V_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float Positive3V {
      get { return positive3V_; }
      set {
        positive3V_ = value;
      }
    }

    /// <summary>Field number for the "positive_5_v" field.</summary>
    public const int Positive5VFieldNumber = 5;
    private float positive5V_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float Positive5V {
      get { return positive5V_; }
      set {
        positive5V_ = value;
      }
    }

    /// <summary>Field number for the "positive_15_v" field.</summary>
    public const int Positive15VFieldNumber = 6;
    private float positive15V_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float Positive15V {
      get { return positive15V_; }
      set {
        positive15V_ = value;
      }
    }

    /// <summary>Field number for the "negative_15_v" field.</summary>
    public const int Negative15VFieldNumber = 7;
    private float negative15V_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float Negative15V {
      get { return negative15V_; }
      set {
        negative15V_ = value;
      }
    }

    /// <summary>Field number for the "positive_24_v" field.</summary>
    public const int Positive24VFieldNumber = 8;
    private float positive24V_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float Positive24V {
      get { return positive24V_; }
      set {
        positive24V_ = value;
      }
    }

    /// <summary>Field number for the "input_voltage" field.</summary>
    public const int InputVoltageFieldNumber = 9;
    private float inputVoltage_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float InputVoltage {
      get { return inputVoltage_; }
      set {
        inputVoltage_ = value;
      }
    }

    /// <summary>Field number for the "input_current" field.</summary>
    public const int InputCurrentFieldNumber = 10;
    private float inputCurrent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float InputCurrent {
      get { return inputCurrent_; }
      set {
        inputCurrent_ = value;
      }
    }

    /// <summary>Field number for the "gfd_monitor" field.</summary>
    public const int GfdMonitorFieldNumber = 11;
    private float gfdMonitor_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float GfdMonitor {
      get { return gfdMonitor_; }
      set {
        gfdMonitor_ = value;
      }
    }

    /// <summary>Field number for the "cpu_temperature" field.</summary>
    public const int CpuTemperatureFieldNumber = 12;
    private float cpuTemperature_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float CpuTemperature {
      get { return cpuTemperature_; }
      set {
        cpuTemperature_ = value;
      }
    }

    /// <summary>Field number for the "watchdog" field.</summary>
    public const int WatchdogFieldNumber = 13;
    /// <summary>
    /// Field 13 gives tag (13 &lt;&lt; 3) | 5 = 109. It is the last field whose tag still fits in
    /// one byte, because field numbers up to 15 need only a single tag byte.
    /// </summary>
    private float watchdog_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float Watchdog {
      get { return watchdog_; }
      set {
        watchdog_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      // The "as" cast yields null for any object of another type, and the typed Equals then
      // returns false.
      return Equals(other as SVP5BoardMonitoring);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(SVP5BoardMonitoring other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared in declaration order, and the method returns false at the first
      // mismatch.
      if (Timestamp != other.Timestamp) return false;
      if (BoardId != other.BoardId) return false;
      // Floats are compared through BitwiseSingleEqualityComparer rather than with ==. Identical
      // NaN readings therefore count as equal, and 0 and -0 count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(FirmwareVersion, other.FirmwareVersion)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive3V, other.Positive3V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive5V, other.Positive5V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive15V, other.Positive15V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Negative15V, other.Negative15V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive24V, other.Positive24V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(InputVoltage, other.InputVoltage)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(InputCurrent, other.InputCurrent)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(GfdMonitor, other.GfdMonitor)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(CpuTemperature, other.CpuTemperature)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Watchdog, other.Watchdog)) return false;
      // Unknown fields must also match. The static object.Equals treats two null sets as equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      // XORs the hashes of non-zero fields into a seed of 1, so an all-zero message with no
      // unknown fields hashes to 1.
      int hash = 1;
      if (Timestamp != 0L) hash ^= Timestamp.GetHashCode();
      if (BoardId != 0L) hash ^= BoardId.GetHashCode();
      // A value of -0F passes the != 0F test as false and adds nothing to the hash, just as in the
      // write path.
      if (FirmwareVersion != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(FirmwareVersion);
      if (Positive3V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive3V);
      if (Positive5V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive5V);
      if (Positive15V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive15V);
      if (Negative15V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Negative15V);
      if (Positive24V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive24V);
      if (InputVoltage != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(InputVoltage);
      if (InputCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(InputCurrent);
      if (GfdMonitor != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(GfdMonitor);
      if (CpuTemperature != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(CpuTemperature);
      if (Watchdog != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Watchdog);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      // Produces JSON for logging and debugging. Fields holding zero are omitted, matching the
      // wire encoding.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes back into InternalWriteTo below, so that method alone decides the
      // byte layout.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Zero values are skipped. For example, Timestamp = 0 and BoardId = 7 emit only the bytes
      // 16, 7 for BoardId.
      if (Timestamp != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Timestamp);
      }
      if (BoardId != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(BoardId);
      }
      if (FirmwareVersion != 0F) {
        // 29 is the tag for field 3 as fixed32. It is followed by exactly four little-endian bytes
        // from WriteFloat.
        output.WriteRawTag(29);
        output.WriteFloat(FirmwareVersion);
      }
      if (Positive3V != 0F) {
        output.WriteRawTag(37);
        output.WriteFloat(Positive3V);
      }
      if (Positive5V != 0F) {
        output.WriteRawTag(45);
        output.WriteFloat(Positive5V);
      }
      if (Positive15V != 0F) {
        output.WriteRawTag(53);
        output.WriteFloat(Positive15V);
      }
      if (Negative15V != 0F) {
        output.WriteRawTag(61);
        output.WriteFloat(Negative15V);
      }
      if (Positive24V != 0F) {
        output.WriteRawTag(69);
        output.WriteFloat(Positive24V);
      }
      if (InputVoltage != 0F) {
        output.WriteRawTag(77);
        output.WriteFloat(InputVoltage);
      }
      if (InputCurrent != 0F) {
        output.WriteRawTag(85);
        output.WriteFloat(InputCurrent);
      }
      if (GfdMonitor != 0F) {
        output.WriteRawTag(93);
        output.WriteFloat(GfdMonitor);
      }
      if (CpuTemperature != 0F) {
        output.WriteRawTag(101);
        output.WriteFloat(CpuTemperature);
      }
      if (Watchdog != 0F) {
        output.WriteRawTag(109);
        output.WriteFloat(Watchdog);
      }
      // Unknown fields are re-emitted after all known fields. This keeps data from senders with a
      // wider schema during a read-then-write round trip.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      // Must equal the number of bytes InternalWriteTo produces. Each float costs one tag byte
      // plus four data bytes, so eleven non-zero floats come to 55 bytes.
      int size = 0;
      if (Timestamp != 0L) {
        // Int64 values are varints of 1 to 10 bytes. For example, a BoardId of 7 costs 1 + 1 = 2
        // bytes, and any negative Timestamp costs 1 + 10 = 11 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Timestamp);
      }
      if (BoardId != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(BoardId);
      }
      if (FirmwareVersion != 0F) {
        size += 1 + 4;
      }
      if (Positive3V != 0F) {
        size += 1 + 4;
      }
      if (Positive5V != 0F) {
        size += 1 + 4;
      }
      if (Positive15V != 0F) {
        size += 1 + 4;
      }
      if (Negative15V != 0F) {
        size += 1 + 4;
      }
      if (Positive24V != 0F) {
        size += 1 + 4;
      }
      if (InputVoltage != 0F) {
        size += 1 + 4;
      }
      if (InputCurrent != 0F) {
        size += 1 + 4;
      }
      if (GfdMonitor != 0F) {
        size += 1 + 4;
      }
      if (CpuTemperature != 0F) {
        size += 1 + 4;
      }
      if (Watchdog != 0F) {
        size += 1 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(SVP5BoardMonitoring other) {
      // Merging a null message changes nothing.
      if (other == null) {
        return;
      }
      // Only non-zero fields in other overwrite this one. If BoardId is 5 here and 0 in other, it
      // stays 5, so a merge can never reset a field to zero.
      if (other.Timestamp != 0L) {
        Timestamp = other.Timestamp;
      }
      if (other.BoardId != 0L) {
        BoardId = other.BoardId;
      }
      if (other.FirmwareVersion != 0F) {
        FirmwareVersion = other.FirmwareVersion;
      }
      if (other.Positive3V != 0F) {
        Positive3V = other.Positive3V;
      }
      if (other.Positive5V != 0F) {
        Positive5V = other.Positive5V;
      }
      if (other.Positive15V != 0F) {
        Positive15V = other.Positive15V;
      }
      if (other.Negative15V != 0F) {
        Negative15V = other.Negative15V;
      }
      if (other.Positive24V != 0F) {
        Positive24V = other.Positive24V;
      }
      if (other.InputVoltage != 0F) {
        InputVoltage = other.InputVoltage;
      }
      if (other.InputCurrent != 0F) {
        InputCurrent = other.InputCurrent;
      }
      if (other.GfdMonitor != 0F) {
        GfdMonitor = other.GfdMonitor;
      }
      if (other.CpuTemperature != 0F) {
        CpuTemperature = other.CpuTemperature;
      }
      if (other.Watchdog != 0F) {
        Watchdog = other.Watchdog;
      }
      // The other message's unknown fields are added to this message's set, which is created if it
      // is still null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls InternalMergeFrom below. Fields already set are overwritten only when
      // their tags appear in the input.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed is kept rather than dropped. That includes a known field number
            // arriving with another wire type, such as field 3 sent as a varint with tag 24
            // instead of 29.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // If a tag appears more than once, each read overwrites the last, so the final
            // occurrence wins.
            Timestamp = input.ReadInt64();
            break;
          }
          case 16: {
            BoardId = input.ReadInt64();
            break;
          }
          case 29: {
            FirmwareVersion = input.ReadFloat();
            break;
          }
          case 37: {
            Positive3V = input.ReadFloat();
            break;
          }
          case 45: {
            Positive5V = input.ReadFloat();
            break;
          }
          case 53: {
            Positive15V = input.ReadFloat();
            break;
          }
          case 61: {
            Negative15V = input.ReadFloat();
            break;
          }
          case 69: {
            Positive24V = input.ReadFloat();
            break;
          }
          case 77: {
            InputVoltage = input.ReadFloat();
            break;
          }
          case 85: {
            InputCurrent = input.ReadFloat();
            break;
          }
          case 93: {
            GfdMonitor = input.ReadFloat();
            break;
          }
          case 101: {
            CpuTemperature = input.ReadFloat();
            break;
          }
          case 109: {
            Watchdog = input.ReadFloat();
            break;
          }
        }
      }
    }
  }

/// <summary>
/// A list of board snapshots carried as repeated field 1. Its only known content is the Boards
/// list.
/// </summary>
public sealed class SVP5BoardsMonitoring : pb::IMessage<SVP5BoardsMonitoring>
    , pb::IBufferMessage
{
    private static readonly pb::MessageParser<SVP5BoardsMonitoring> _parser = new pb::MessageParser<SVP5BoardsMonitoring>(() => new SVP5BoardsMonitoring());
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// The codec pairs tag (1 &lt;&lt; 3) | 2 = 10, meaning length-delimited, with the element
    /// parser. The same codec instance drives writing, sizing and reading of the list.
    /// </summary>
    private static readonly pb::FieldCodec<global::Vellevan.Drivers.Msgs.SVP5BoardMonitoring> _repeated_boards_codec
        = pb::FieldCodec.ForMessage(10, global::Vellevan.Drivers.Msgs.SVP5BoardMonitoring.Parser);
    /// <summary>
    /// The list is created once and is never null. It is replaced only in the copy constructor,
    /// which the readonly modifier allows.
    /// </summary>
    private readonly pbc::RepeatedField<global::Vellevan.Drivers.Msgs.SVP5BoardMonitoring> boards_ = new pbc::RepeatedField<global::Vellevan.Drivers.Msgs.SVP5BoardMonitoring>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<SVP5BoardsMonitoring> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
        get { return global::Vellevan.Drivers.Msgs.SVP5BoardReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SVP5BoardsMonitoring() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SVP5BoardsMonitoring(SVP5BoardsMonitoring other) : this() {
      // RepeatedField.Clone clones each element message, so the copy shares no board objects with
      // the original.
      boards_ = other.boards_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SVP5BoardsMonitoring Clone() {
      return new SVP5BoardsMonitoring(this);
    }

    /// <summary>Field number for the "boards" field.</summary>
    public const int BoardsFieldNumber = 1;
    /// <summary>
    /// There is no setter, so callers add, remove or clear entries on the returned list in place.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pbc::RepeatedField<global::Vellevan.Drivers.Msgs.SVP5BoardMonitoring> Boards {
      get { return boards_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as SVP5BoardsMonitoring);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(SVP5BoardsMonitoring other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The lists are compared element by element in order. The same boards in a different order
      // are not equal.
      if(!boards_.Equals(other.boards_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // The list's hash is always mixed in, including when the list is empty.
      hash ^= boards_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each board is written as tag 10, then its length, then its bytes. An empty list writes
      // nothing.
      boards_.WriteTo(ref output, _repeated_boards_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      // For each board, the codec adds one tag byte, the varint length prefix and the board's own
      // CalculateSize.
      size += boards_.CalculateSize(_repeated_boards_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(SVP5BoardsMonitoring other) {
      if (other == null) {
        return;
      }
      // Entries from other are appended, not replaced. Merging a list of 3 boards into a list of 2
      // leaves 5.
      boards_.Add(other.boards_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads until ReadTag returns 0. Tags other than 10 fall to the unknown-field set.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Each occurrence of tag 10 parses one length-delimited board and appends it, so
            // boards keep their order on the wire.
            boards_.AddEntriesFrom(ref input, _repeated_boards_codec);
            break;
          }
        }
      }
    }
  }

#endregion

}

#endregion Designer generated code
