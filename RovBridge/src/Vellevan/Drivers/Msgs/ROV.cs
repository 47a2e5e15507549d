/*
 * Defines two protobuf message types: a per-board record of three int64 and eleven float readings,
 * and a container holding a repeated list of those records. Each type writes itself through
 * InternalWriteTo and reads through InternalMergeFrom, and CalculateSize must count exactly the
 * bytes InternalWriteTo emits. Scalar fields equal to zero are neither written nor counted, and
 * MergeFrom from another message copies only non-zero scalars, so a zero in the source never
 * overwrites a value. Unrecognized tags are kept in _unknownFields and carried through writing,
 * cloning, merging, equality and hashing. The container parses each nested entry with the
 * per-board Parser through a field codec.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace Vellevan.Drivers.Msgs {

  #region Messages

  /// <summary>
  /// Monitoring variables for a single board
  /// </summary>
  public sealed class RS485BoardMonitoring : pb::IMessage<RS485BoardMonitoring>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory yields an empty instance; parsing creates one through this
    /// factory and then merges the input bytes into it.
    /// </summary>
    private static readonly pb::MessageParser<RS485BoardMonitoring> _parser = new pb::MessageParser<RS485BoardMonitoring>(() => new RS485BoardMonitoring());
    /// <summary>
    /// Stays null until an unrecognized tag is read or merged in, which is why every use below
    /// checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    public static pb::MessageParser<RS485BoardMonitoring> Parser { get { return _parser; } }

    /// <summary>
    /// Index 0 ties this class to the first message type in the RS485IOBoardsReflection descriptor;
    /// the container uses index 1, so the order of message types there must stay in step with these
    /// indexes.
    /// </summary>
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Vellevan.Drivers.Msgs.RS485IOBoardsReflection.Descriptor.MessageTypes[0]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }


    public RS485BoardMonitoring() {

    }

    /// <summary>
    /// Copies each scalar field and clones the unknown-field set so the two instances do not share
    /// it; any field added to the message must also be added here or clones will lose it.
    /// </summary>
    public RS485BoardMonitoring(RS485BoardMonitoring other) : this() {
      timestamp_ = other.timestamp_;
      boardId_ = other.boardId_;
      protocolVersion_ = other.protocolVersion_;
      firmwareVersion_ = other.firmwareVersion_;
      positive3V_ = other.positive3V_;
      positive5V_ = other.positive5V_;
      positive9V_ = other.positive9V_;
      positive12V_ = other.positive12V_;
      positive15V_ = other.positive15V_;
      negative15V_ = other.negative15V_;
      positive24V_ = other.positive24V_;
      inputCurrent_ = other.inputCurrent_;
      gfd_ = other.gfd_;
      cpuTemperature_ = other.cpuTemperature_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Produces an independent instance through the copy constructor.
    /// </summary>
    public RS485BoardMonitoring Clone() {
      return new RS485BoardMonitoring(this);
    }

    /// <summary>Field number for the "timestamp" field.</summary>
    public const int TimestampFieldNumber = 1;
    /// <summary>
    /// The three int64 fields are written as varints, so their tags are field number times 8 plus
    /// wire type 0: field 1 gives 8, field 2 gives 16, field 3 gives 24.
    /// </summary>
    private long timestamp_;

    public long Timestamp {
      get { return timestamp_; }
      set {
        timestamp_ = value;
      }
    }

    /// <summary>Field number for the "board_id" field.</summary>
    public const int BoardIdFieldNumber = 2;
    private long boardId_;

    public long BoardId {
      get { return boardId_; }
      set {
        boardId_ = value;
      }
    }

    /// <summary>Field number for the "protocol_version" field.</summary>
    public const int ProtocolVersionFieldNumber = 3;
    private long protocolVersion_;

    public long ProtocolVersion {
      get { return protocolVersion_; }
      set {
        protocolVersion_ = value;
      }
    }

    /// <summary>Field number for the "firmware_version" field.</summary>
    public const int FirmwareVersionFieldNumber = 4;
    /// <summary>
    /// The float fields use the fixed 4-byte wire type 5, so each tag is field number times 8 plus
    /// 5; for example field 4 gives 37 and field 5 gives 45.
    /// </summary>
    private float firmwareVersion_;

    public float FirmwareVersion {
      get { return firmwareVersion_; }
      set {
        firmwareVersion_ = value;
      }
    }

    /// <summary>Field number for the "positive_3v" field.</summary>
    public const int Positive3VFieldNumber = 5;
    private float positive3V_;

    public float Positive3V {
      get { return positive3V_; }
      set {
        positive3V_ = value;
      }
    }

    /// <summary>Field number for the "positive_5v" field.</summary>
    public const int Positive5VFieldNumber = 6;
    private float positive5V_;

    public float Positive5V {
      get { return positive5V_; }
      set {
        positive5V_ = value;
      }
    }

    /// <summary>Field number for the "positive_9v" field.</summary>
    public const int Positive9VFieldNumber = 7;
    private float positive9V_;

    public float Positive9V {
      get { return positive9V_; }
      set {
        positive9V_ = value;
      }
    }

    /// <summary>Field number for the "positive_12v" field.</summary>
    public const int Positive12VFieldNumber = 8;
    private float positive12V_;

    public float Positive12V {
      get { return positive12V_; }
      set {
        positive12V_ = value;
      }
    }

    /// <summary>Field number for the "positive_15v" field.</summary>
    public const int Positive15VFieldNumber = 9;
    private float positive15V_;

    public float Positive15V {
      get { return positive15V_; }
      set {
        positive15V_ = value;
      }
    }

    /// <summary>Field number for the "negative_15v" field.</summary>
    public const int Negative15VFieldNumber = 10;
    private float negative15V_;

    public float Negative15V {
      get { return negative15V_; }
      set {
        negative15V_ = value;
      }
    }

    /// <summary>Field number for the "positive_24v" field.</summary>
    public const int Positive24VFieldNumber = 11;
    private float positive24V_;

    public float Positive24V {
      get { return positive24V_; }
      set {
        positive24V_ = value;
      }
    }

    /// <summary>Field number for the "input_current" field.</summary>
    public const int InputCurrentFieldNumber = 12;
    private float inputCurrent_;

    public float InputCurrent {
      get { return inputCurrent_; }
      set {
        inputCurrent_ = value;
      }
    }

    /// <summary>Field number for the "gfd" field.</summary>
    public const int GfdFieldNumber = 13;
    private float gfd_;

    public float Gfd {
      get { return gfd_; }
      set {
        gfd_ = value;
      }
    }

    /// <summary>Field number for the "cpu_temperature" field.</summary>
    public const int CpuTemperatureFieldNumber = 14;
    private float cpuTemperature_;

    public float CpuTemperature {
      get { return cpuTemperature_; }
      set {
        cpuTemperature_ = value;
      }
    }

    /// <summary>
    /// The as-cast turns any object that is not this message type into null, which the typed
    /// overload answers with false.
    /// </summary>
    public override bool Equals(object other) {
      return Equals(other as RS485BoardMonitoring);
    }

    public bool Equals(RS485BoardMonitoring other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Timestamp != other.Timestamp) return false;
      if (BoardId != other.BoardId) return false;
      if (ProtocolVersion != other.ProtocolVersion) return false;
      // Floats are compared by bit pattern, so NaN equals a NaN with identical bits and 0.0
      // differs from -0.0, unlike the == operator.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(FirmwareVersion, other.FirmwareVersion)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive3V, other.Positive3V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive5V, other.Positive5V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive9V, other.Positive9V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive12V, other.Positive12V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive15V, other.Positive15V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Negative15V, other.Negative15V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Positive24V, other.Positive24V)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(InputCurrent, other.InputCurrent)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Gfd, other.Gfd)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(CpuTemperature, other.CpuTemperature)) return false;
      // Two messages that match in every known field still differ if they carry different
      // unrecognized fields.
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts from 1 and XORs in the hash of each non-zero field, so fields at their default add
    /// nothing; equal messages produce equal hashes because Equals compares the same fields.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      if (Timestamp != 0L) hash ^= Timestamp.GetHashCode();
      if (BoardId != 0L) hash ^= BoardId.GetHashCode();
      if (ProtocolVersion != 0L) hash ^= ProtocolVersion.GetHashCode();
      if (FirmwareVersion != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(FirmwareVersion);
      if (Positive3V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive3V);
      if (Positive5V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive5V);
      if (Positive9V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive9V);
      if (Positive12V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive12V);
      if (Positive15V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive15V);
      if (Negative15V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Negative15V);
      if (Positive24V != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Positive24V);
      if (InputCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(InputCurrent);
      if (Gfd != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Gfd);
      if (CpuTemperature != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(CpuTemperature);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Hands the stream to WriteRawMessage, which reaches the buffer-based InternalWriteTo below.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    /// <summary>
    /// Emits fields in ascending field-number order, each as its tag followed by its value, and
    /// skips any field equal to zero; -0.0 also compares equal to 0F here, so it is skipped and
    /// reads back as 0.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Timestamp != 0L) {
        // Tag 8 is field 1 with varint wire type; a Timestamp of 300 is written as tag byte 8 and
        // then the two varint bytes of 300.
        output.WriteRawTag(8);
        output.WriteInt64(Timestamp);
      }
      if (BoardId != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(BoardId);
      }
      if (ProtocolVersion != 0L) {
        output.WriteRawTag(24);
        output.WriteInt64(ProtocolVersion);
      }
      if (FirmwareVersion != 0F) {
        // Tag 37 is field 4 with fixed32 wire type, followed by exactly four bytes of the float.
        output.WriteRawTag(37);
        output.WriteFloat(FirmwareVersion);
      }
      if (Positive3V != 0F) {
        output.WriteRawTag(45);
        output.WriteFloat(Positive3V);
      }
      if (Positive5V != 0F) {
        output.WriteRawTag(53);
        output.WriteFloat(Positive5V);
      }
      if (Positive9V != 0F) {
        output.WriteRawTag(61);
        output.WriteFloat(Positive9V);
      }
      if (Positive12V != 0F) {
        output.WriteRawTag(69);
        output.WriteFloat(Positive12V);
      }
      if (Positive15V != 0F) {
        output.WriteRawTag(77);
        output.WriteFloat(Positive15V);
      }
      if (Negative15V != 0F) {
        output.WriteRawTag(85);
        output.WriteFloat(Negative15V);
      }
      if (Positive24V != 0F) {
        output.WriteRawTag(93);
        output.WriteFloat(Positive24V);
      }
      if (InputCurrent != 0F) {
        output.WriteRawTag(101);
        output.WriteFloat(InputCurrent);
      }
      if (Gfd != 0F) {
        output.WriteRawTag(109);
        output.WriteFloat(Gfd);
      }
      if (CpuTemperature != 0F) {
        // Tag 117 is field 14 (14 times 8 is 112) plus wire type 5.
        output.WriteRawTag(117);
        output.WriteFloat(CpuTemperature);
      }
      // Unrecognized fields are written after the known ones.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Mirrors InternalWriteTo condition by condition; a mismatch would make the reported size
    /// differ from the bytes actually written.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (Timestamp != 0L) {
        // One tag byte plus the varint length of the value; a Timestamp of 300 needs 2 varint
        // bytes, giving 3, while any negative int64 takes 10 varint bytes, giving 11.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Timestamp);
      }
      if (BoardId != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(BoardId);
      }
      if (ProtocolVersion != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ProtocolVersion);
      }
      if (FirmwareVersion != 0F) {
        // One byte for a tag below 128 plus four fixed bytes, so every present float adds 5.
        size += 1 + 4;
      }
      if (Positive3V != 0F) {
        size += 1 + 4;
      }
      if (Positive5V != 0F) {
        size += 1 + 4;
      }
      if (Positive9V != 0F) {
        size += 1 + 4;
      }
      if (Positive12V != 0F) {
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
      if (InputCurrent != 0F) {
        size += 1 + 4;
      }
      if (Gfd != 0F) {
        size += 1 + 4;
      }
      if (CpuTemperature != 0F) {
        size += 1 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// A null source leaves this message unchanged; otherwise only non-zero scalars from the source
    /// replace the values here.
    /// </summary>
    public void MergeFrom(RS485BoardMonitoring other) {
      if (other == null) {
        return;
      }
      if (other.Timestamp != 0L) {
        Timestamp = other.Timestamp;
      }
      if (other.BoardId != 0L) {
        BoardId = other.BoardId;
      }
      if (other.ProtocolVersion != 0L) {
        ProtocolVersion = other.ProtocolVersion;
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
      if (other.Positive9V != 0F) {
        Positive9V = other.Positive9V;
      }
      if (other.Positive12V != 0F) {
        Positive12V = other.Positive12V;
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
      if (other.InputCurrent != 0F) {
        InputCurrent = other.InputCurrent;
      }
      if (other.Gfd != 0F) {
        Gfd = other.Gfd;
      }
      if (other.CpuTemperature != 0F) {
        CpuTemperature = other.CpuTemperature;
      }
      // Combines the unrecognized fields of both messages instead of replacing the ones already
      // held.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of the input and dispatches on the full tag,
    /// so a known field number arriving with an unexpected wire type falls to the default branch.
    /// </summary>
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      switch(tag) {
          // Unrecognized tags are stored rather than dropped, so they survive a later write.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // If the same field appears more than once in the input, the last value read wins.
            Timestamp = input.ReadInt64();
            break;
          }
          case 16: {
            BoardId = input.ReadInt64();
            break;
          }
          case 24: {
            ProtocolVersion = input.ReadInt64();
            break;
          }
          case 37: {
            // Reads four fixed bytes as a float; the float cases below follow the same pattern
            // with their own tags.
            FirmwareVersion = input.ReadFloat();
            break;
          }
          case 45: {
            Positive3V = input.ReadFloat();
            break;
          }
          case 53: {
            Positive5V = input.ReadFloat();
            break;
          }
          case 61: {
            Positive9V = input.ReadFloat();
            break;
          }
          case 69: {
            Positive12V = input.ReadFloat();
            break;
          }
          case 77: {
            Positive15V = input.ReadFloat();
            break;
          }
          case 85: {
            Negative15V = input.ReadFloat();
            break;
          }
          case 93: {
            Positive24V = input.ReadFloat();
            break;
          }
          case 101: {
            InputCurrent = input.ReadFloat();
            break;
          }
          case 109: {
            Gfd = input.ReadFloat();
            break;
          }
          case 117: {
            CpuTemperature = input.ReadFloat();
            break;
          }
        }
    }

  }

  /// <summary>
  /// A set of monitoring variables for RS485BoardMonitoring objects
  /// </summary>
  public sealed class RS485BoardsMonitoring : pb::IMessage<RS485BoardsMonitoring>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Parser for the container; each parse starts from an empty list of boards.
    /// </summary>
    private static readonly pb::MessageParser<RS485BoardsMonitoring> _parser = new pb::MessageParser<RS485BoardsMonitoring>(() => new RS485BoardsMonitoring());
    private pb::UnknownFieldSet _unknownFields;

    public static pb::MessageParser<RS485BoardsMonitoring> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 1 is the second message type in the same descriptor.
      get { return global::Vellevan.Drivers.Msgs.RS485IOBoardsReflection.Descriptor.MessageTypes[1]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }


    public RS485BoardsMonitoring() {

    }

    /// <summary>
    /// Clones the boards list and the unknown-field set so the copy has its own collections.
    /// </summary>
    public RS485BoardsMonitoring(RS485BoardsMonitoring other) : this() {
      boards_ = other.boards_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public RS485BoardsMonitoring Clone() {
      return new RS485BoardsMonitoring(this);
    }

    /// <summary>Field number for the "boards" field.</summary>
    public const int BoardsFieldNumber = 1;
    /// <summary>
    /// Tag 10 is field 1 with length-delimited wire type 2; the codec writes each board as tag,
    /// byte length and body, and reads a body with the per-board Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::Vellevan.Drivers.Msgs.RS485BoardMonitoring> _repeated_boards_codec
        = pb::FieldCodec.ForMessage(10, global::Vellevan.Drivers.Msgs.RS485BoardMonitoring.Parser);
    /// <summary>
    /// Created once and never reassigned; callers change the contents through Boards rather than
    /// replacing the list.
    /// </summary>
    private readonly pbc::RepeatedField<global::Vellevan.Drivers.Msgs.RS485BoardMonitoring> boards_ = new pbc::RepeatedField<global::Vellevan.Drivers.Msgs.RS485BoardMonitoring>();

    /// <summary>
    /// Has no setter, so entries are added, removed or cleared on the returned list itself.
    /// </summary>
    public pbc::RepeatedField<global::Vellevan.Drivers.Msgs.RS485BoardMonitoring> Boards {
      get { return boards_; }
    }

    public override bool Equals(object other) {
      return Equals(other as RS485BoardsMonitoring);
    }

    public bool Equals(RS485BoardsMonitoring other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Lists are equal only when they have the same length and pairwise equal entries in the same
      // order.
      if(!boards_.Equals(other.boards_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      // Unlike the scalar fields, the list hash is always mixed in, including when it is empty.
      hash ^= boards_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes one tagged, length-prefixed record per entry; an empty list writes nothing.
      boards_.WriteTo(ref output, _repeated_boards_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      // Sums tag, length prefix and body size per entry; for example, one board with only a
      // Timestamp of 300 has a 3-byte body, so it adds 1 + 1 + 3 = 5.
      size += boards_.CalculateSize(_repeated_boards_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    public void MergeFrom(RS485BoardsMonitoring other) {
      if (other == null) {
        return;
      }
      // Appends the source's boards after the existing ones instead of replacing the list, so
      // merging twice duplicates entries.
      boards_.Add(other.boards_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Each occurrence of tag 10 holds one board record and is appended, so boards spread
            // across the input accumulate in order.
            boards_.AddEntriesFrom(ref input, _repeated_boards_codec);
            break;
          }
        }
    }

  }

  #endregion

}
