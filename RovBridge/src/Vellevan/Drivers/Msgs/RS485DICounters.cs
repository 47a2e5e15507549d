/*
 * Defines two protobuf message types for the Google.Protobuf runtime. RS485DICounters holds eight
 * int64 scalars: a timestamp, a board id, four counters and two encoders. RS485DIBoardsCounters
 * wraps a repeated list of RS485DICounters under field 1. Both follow proto3 rules, so a scalar
 * equal to zero is never written, never overwrites anything in a merge and is skipped in the hash.
 * Writing goes WriteTo → WriteRawMessage → InternalWriteTo, and parsing goes
 * MergeFrom(CodedInputStream) → ReadRawMessage → InternalMergeFrom, so the tag values in
 * InternalWriteTo, CalculateSize and InternalMergeFrom must stay in step. Unrecognised tags are
 * kept in _unknownFields and written back out, so they survive a parse-and-write round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

  #region Messages
  /// <summary>
  /// Every scalar here is a proto3 int64, so a field that was never set and a field set to 0 look
  /// the same, and nothing in the type tells them apart.
  /// </summary>
  public sealed class RS485DICounters : pb::IMessage<RS485DICounters>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One shared parser for the type; its factory gives every parse a fresh instance with all
    /// fields at zero.
    /// </summary>
    private static readonly pb::MessageParser<RS485DICounters> _parser = new pb::MessageParser<RS485DICounters>(() => new RS485DICounters());
    /// <summary>
    /// Holds fields read from the wire whose tag matched no case in InternalMergeFrom. It stays
    /// null until the first such field arrives, which is why each use below checks for null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<RS485DICounters> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // The index is zero-based, so this is the third message type registered in
      // RS485IOBoardsReflection's file descriptor.
      get { return global::Vellevan.Drivers.Msgs.RS485IOBoardsReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public RS485DICounters() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public RS485DICounters(RS485DICounters other) : this() {
      // Scalars are copied by value; the unknown-field set is cloned because it is the only
      // reference-typed member of this class.
      timestamp_ = other.timestamp_;
      boardId_ = other.boardId_;
      counter1_ = other.counter1_;
      counter2_ = other.counter2_;
      encoder1_ = other.encoder1_;
      encoder2_ = other.encoder2_;
      counter3_ = other.counter3_;
      counter4_ = other.counter4_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public RS485DICounters Clone() {
      // Goes through the copy constructor, so changing the clone's fields afterwards leaves this
      // instance as it was.
      return new RS485DICounters(this);
    }

    /// <summary>Field number for the "timestamp" field.</summary>
    public const int TimestampFieldNumber = 1;
    private long timestamp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long Timestamp {
      get { return timestamp_; }
      set {
        timestamp_ = value;
      }
    }

    /// <summary>Field number for the "board_id" field.</summary>
    public const int BoardIdFieldNumber = 2;
    private long boardId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long BoardId {
      get { return boardId_; }
      set {
        boardId_ = value;
      }
    }

    /// <summary>Field number for the "counter1" field.</summary>
    public const int Counter1FieldNumber = 3;
    private long counter1_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long Counter1 {
      get { return counter1_; }
      set {
        counter1_ = value;
      }
    }

    /// <summary>Field number for the "counter2" field.</summary>
    public const int Counter2FieldNumber = 4;
    private long counter2_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long Counter2 {
      get { return counter2_; }
      set {
        counter2_ = value;
      }
    }

    /// <summary>Field number for the "encoder1" field.</summary>
    public const int Encoder1FieldNumber = 5;
    private long encoder1_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long Encoder1 {
      get { return encoder1_; }
      set {
        encoder1_ = value;
      }
    }

    /// <summary>Field number for the "encoder2" field.</summary>
    public const int Encoder2FieldNumber = 6;
    private long encoder2_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long Encoder2 {
      get { return encoder2_; }
      set {
        encoder2_ = value;
      }
    }

    /// <summary>Field number for the "counter3" field.</summary>
    public const int Counter3FieldNumber = 7;
    private long counter3_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long Counter3 {
      get { return counter3_; }
      set {
        counter3_ = value;
      }
    }

    /// <summary>Field number for the "counter4" field.</summary>
    public const int Counter4FieldNumber = 8;
    private long counter4_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long Counter4 {
      get { return counter4_; }
      set {
        counter4_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // Any object that is not an RS485DICounters, and null itself, becomes null through the as
      // cast and so compares false.
      return Equals(other as RS485DICounters);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(RS485DICounters other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Timestamp != other.Timestamp) return false;
      if (BoardId != other.BoardId) return false;
      if (Counter1 != other.Counter1) return false;
      if (Counter2 != other.Counter2) return false;
      if (Encoder1 != other.Encoder1) return false;
      if (Encoder2 != other.Encoder2) return false;
      if (Counter3 != other.Counter3) return false;
      if (Counter4 != other.Counter4) return false;
      // Two messages with identical known fields still differ if one carried unknown fields and
      // the other did not; object.Equals treats two null sets as equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Zero fields are left out, matching the wire form where zero is never written; because 0L
      // hashes to 0, the XOR would change nothing anyway. Example: with only BoardId = 5 set, the
      // hash is 1 ^ 5 = 4.
      if (Timestamp != 0L) hash ^= Timestamp.GetHashCode();
      if (BoardId != 0L) hash ^= BoardId.GetHashCode();
      if (Counter1 != 0L) hash ^= Counter1.GetHashCode();
      if (Counter2 != 0L) hash ^= Counter2.GetHashCode();
      if (Encoder1 != 0L) hash ^= Encoder1.GetHashCode();
      if (Encoder2 != 0L) hash ^= Encoder2.GetHashCode();
      if (Counter3 != 0L) hash ^= Counter3.GetHashCode();
      if (Counter4 != 0L) hash ^= Counter4.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Renders the message as JSON text for logs and debugging.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the buffer-based path, which ends up in InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag byte is the field number shifted left by 3, with wire type 0 (varint). Timestamp,
      // field 1, gives 8 and Counter4, field 8, gives 64. Fields go out in field-number order and
      // zero fields are skipped, so a message with every field at zero and no unknown fields
      // serializes to zero bytes.
      if (Timestamp != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Timestamp);
      }
      if (BoardId != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(BoardId);
      }
      if (Counter1 != 0L) {
        output.WriteRawTag(24);
        output.WriteInt64(Counter1);
      }
      if (Counter2 != 0L) {
        output.WriteRawTag(32);
        output.WriteInt64(Counter2);
      }
      if (Encoder1 != 0L) {
        output.WriteRawTag(40);
        output.WriteInt64(Encoder1);
      }
      if (Encoder2 != 0L) {
        output.WriteRawTag(48);
        output.WriteInt64(Encoder2);
      }
      if (Counter3 != 0L) {
        output.WriteRawTag(56);
        output.WriteInt64(Counter3);
      }
      if (Counter4 != 0L) {
        output.WriteRawTag(64);
        output.WriteInt64(Counter4);
      }
      // Unknown fields are written after the known ones, so a parse-then-write cycle keeps them.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must total exactly the bytes InternalWriteTo emits, because the runtime uses this size as
      // the length prefix when the message is nested, as it is inside RS485DIBoardsCounters.
      int size = 0;
      if (Timestamp != 0L) {
        // The 1 is the tag byte; every tag here is below 128 and fits in one varint byte. Example:
        // Timestamp = 300 needs a 2-byte varint, adding 3 in all, while any negative value takes
        // 10 varint bytes, adding 11.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Timestamp);
      }
      if (BoardId != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(BoardId);
      }
      if (Counter1 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Counter1);
      }
      if (Counter2 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Counter2);
      }
      if (Encoder1 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Encoder1);
      }
      if (Encoder2 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Encoder2);
      }
      if (Counter3 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Counter3);
      }
      if (Counter4 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Counter4);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(RS485DICounters other) {
      // A null source leaves this message unchanged.
      if (other == null) {
        return;
      }
      // Only non-zero source values overwrite. Merging a message whose Counter1 is 0 therefore
      // never clears this Counter1; to reset a field, set it directly.
      if (other.Timestamp != 0L) {
        Timestamp = other.Timestamp;
      }
      if (other.BoardId != 0L) {
        BoardId = other.BoardId;
      }
      if (other.Counter1 != 0L) {
        Counter1 = other.Counter1;
      }
      if (other.Counter2 != 0L) {
        Counter2 = other.Counter2;
      }
      if (other.Encoder1 != 0L) {
        Encoder1 = other.Encoder1;
      }
      if (other.Encoder2 != 0L) {
        Encoder2 = other.Encoder2;
      }
      if (other.Counter3 != 0L) {
        Counter3 = other.Counter3;
      }
      if (other.Counter4 != 0L) {
        Counter4 = other.Counter4;
      }
      // Combines both unknown-field sets, either or both of which may be null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parses into this instance without clearing it first, so fields that are absent from the
      // input keep their current values.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. A tag that appears twice
      // simply overwrites the earlier value, so the last occurrence wins.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag without a case, including a known field number sent with another wire type
            // (field 3 as type 2 arrives as 26), is stored here rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Each case value is the field number << 3 with wire type 0, the same bytes
          // InternalWriteTo writes.
          case 8: {
            Timestamp = input.ReadInt64();
            break;
          }
          case 16: {
            BoardId = input.ReadInt64();
            break;
          }
          case 24: {
            Counter1 = input.ReadInt64();
            break;
          }
          case 32: {
            Counter2 = input.ReadInt64();
            break;
          }
          case 40: {
            Encoder1 = input.ReadInt64();
            break;
          }
          case 48: {
            Encoder2 = input.ReadInt64();
            break;
          }
          case 56: {
            Counter3 = input.ReadInt64();
            break;
          }
          case 64: {
            Counter4 = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Carries a list of per-board RS485DICounters messages under field 1; that list is its only
  /// known field.
  /// </summary>
  public sealed class RS485DIBoardsCounters : pb::IMessage<RS485DIBoardsCounters>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<RS485DIBoardsCounters> _parser = new pb::MessageParser<RS485DIBoardsCounters>(() => new RS485DIBoardsCounters());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<RS485DIBoardsCounters> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Zero-based index 3, so this is the fourth message type in RS485IOBoardsReflection's
      // descriptor.
      get { return global::Vellevan.Drivers.Msgs.RS485IOBoardsReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public RS485DIBoardsCounters() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public RS485DIBoardsCounters(RS485DIBoardsCounters other) : this() {
      // The list is cloned, so adding or removing boards on the copy leaves the original's list
      // untouched.
      boards_ = other.boards_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public RS485DIBoardsCounters Clone() {
      return new RS485DIBoardsCounters(this);
    }

    /// <summary>Field number for the "boards" field.</summary>
    public const int BoardsFieldNumber = 1;
    /// <summary>
    /// Codec for the boards list: 10 is field 1 with wire type 2 (length-delimited), and each
    /// element is parsed with RS485DICounters.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::Vellevan.Drivers.Msgs.RS485DICounters> _repeated_boards_codec
        = pb::FieldCodec.ForMessage(10, global::Vellevan.Drivers.Msgs.RS485DICounters.Parser);
    /// <summary>
    /// Readonly with a getter only, so callers change the contents but never swap the list; the
    /// codec calls below always see this same instance.
    /// </summary>
    private readonly pbc::RepeatedField<global::Vellevan.Drivers.Msgs.RS485DICounters> boards_ = new pbc::RepeatedField<global::Vellevan.Drivers.Msgs.RS485DICounters>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Vellevan.Drivers.Msgs.RS485DICounters> Boards {
      get { return boards_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as RS485DIBoardsCounters);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(RS485DIBoardsCounters other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField equality compares the element count and then each element in order, using
      // RS485DICounters.Equals.
      if(!boards_.Equals(other.boards_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Hashed unconditionally, unlike the scalars; an empty list is a normal value with its own
      // hash.
      hash ^= boards_.GetHashCode();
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
      // Writes one tag-10, length-prefixed entry per element; an empty list writes nothing.
      boards_.WriteTo(ref output, _repeated_boards_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // Each entry counts its tag byte, its length varint and the element's own CalculateSize.
      size += boards_.CalculateSize(_repeated_boards_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(RS485DIBoardsCounters other) {
      if (other == null) {
        return;
      }
      // Appends the source's boards after the existing ones instead of replacing them, so merging
      // the same message twice doubles its entries.
      boards_.Add(other.boards_);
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
            // Adds one RS485DICounters for each tag-10 record read, so entries build up in wire
            // order across repeated records and calls.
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
