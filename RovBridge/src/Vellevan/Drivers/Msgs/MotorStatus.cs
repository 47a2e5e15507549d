/*
 * Defines two protobuf messages for reporting motor state: MotorStatus holds a header plus eight
 * scalar readings, and MotorStatusVector holds a list of MotorStatus entries. Each message can be
 * cloned, compared, hashed, sized, written and read, following the protobuf binary format. Writing
 * and reading are reached through WriteTo and MergeFrom, which hand control to the InternalWriteTo
 * and InternalMergeFrom methods. CalculateSize must agree exactly with what InternalWriteTo emits.
 * In both messages, scalar fields left at zero are omitted from the output, and any unrecognized
 * fields read from input are kept and written back out.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

namespace Vellevan.Drivers.Msgs {

  #region Messages
  public sealed class MotorStatus : pb::IMessage<MotorStatus>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser whose factory supplies a fresh empty MotorStatus for each parse, which it then
    /// fills through MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<MotorStatus> _parser = new pb::MessageParser<MotorStatus>(() => new MotorStatus());
    /// <summary>
    /// Stays null until an unrecognized tag is read or merged in, so most instances carry no
    /// unknown-field data at all.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<MotorStatus> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 means this message is the first one declared in the file descriptor; that order
      // and this index must stay in step.
      get { return global::Vellevan.Drivers.Msgs.MotorStatusReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MotorStatus() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MotorStatus(MotorStatus other) : this() {
      // The header is cloned rather than shared, so changing the copy's header leaves the original
      // untouched; the scalar fields are plain value copies.
      header_ = other.header_ != null ? other.header_.Clone() : null;
      activeCurrent_ = other.activeCurrent_;
      motionStatus_ = other.motionStatus_;
      driverTemperature_ = other.driverTemperature_;
      actuatorTemperature_ = other.actuatorTemperature_;
      statusWord_ = other.statusWord_;
      feedbackError_ = other.feedbackError_;
      faultStatus_ = other.faultStatus_;
      encoderFeedback_ = other.encoderFeedback_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MotorStatus Clone() {
      return new MotorStatus(this);
    }

    /// <summary>Field number for the "header" field.</summary>
    public const int HeaderFieldNumber = 1;
    /// <summary>
    /// Null means the header is absent, which differs from an empty Header; an empty Header is
    /// still written, as a tag plus a zero length.
    /// </summary>
    private global::Vellevan.Msgs.Common.Header header_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Vellevan.Msgs.Common.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    /// <summary>Field number for the "active_current" field.</summary>
    public const int ActiveCurrentFieldNumber = 2;
    private float activeCurrent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float ActiveCurrent {
      get { return activeCurrent_; }
      set {
        activeCurrent_ = value;
      }
    }

    /// <summary>Field number for the "motion_status" field.</summary>
    public const int MotionStatusFieldNumber = 3;
    /// <summary>
    /// Stored as a signed int and written as a varint, so a negative value takes 10 bytes on the
    /// wire, while small positive values take 1 or 2.
    /// </summary>
    private int motionStatus_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int MotionStatus {
      get { return motionStatus_; }
      set {
        motionStatus_ = value;
      }
    }

    /// <summary>Field number for the "driver_temperature" field.</summary>
    public const int DriverTemperatureFieldNumber = 4;
    private int driverTemperature_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int DriverTemperature {
      get { return driverTemperature_; }
      set {
        driverTemperature_ = value;
      }
    }

    /// <summary>Field number for the "actuator_temperature" field.</summary>
    public const int ActuatorTemperatureFieldNumber = 5;
    private float actuatorTemperature_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float ActuatorTemperature {
      get { return actuatorTemperature_; }
      set {
        actuatorTemperature_ = value;
      }
    }

    /// <summary>Field number for the "status_word" field.</summary>
    public const int StatusWordFieldNumber = 6;
    private int statusWord_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int StatusWord {
      get { return statusWord_; }
      set {
        statusWord_ = value;
      }
    }

    /// <summary>Field number for the "feedback_error" field.</summary>
    public const int FeedbackErrorFieldNumber = 7;
    /// <summary>
    /// The only 64-bit field; it is written as fixed eight bytes rather than as a varint.
    /// </summary>
    private double feedbackError_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double FeedbackError {
      get { return feedbackError_; }
      set {
        feedbackError_ = value;
      }
    }

    /// <summary>Field number for the "fault_status" field.</summary>
    public const int FaultStatusFieldNumber = 8;
    private int faultStatus_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int FaultStatus {
      get { return faultStatus_; }
      set {
        faultStatus_ = value;
      }
    }

    /// <summary>Field number for the "encoder_feedback" field.</summary>
    public const int EncoderFeedbackFieldNumber = 9;
    private int encoderFeedback_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int EncoderFeedback {
      get { return encoderFeedback_; }
      set {
        encoderFeedback_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The as cast yields null for any object that is not a MotorStatus, and the typed overload
      // then returns false.
      return Equals(other as MotorStatus);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(MotorStatus other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two null headers as equal and a null against a non-null header as
      // unequal.
      if (!object.Equals(Header, other.Header)) return false;
      // Floats are compared by their bits, so NaN equals a NaN with the same bits, while 0.0 and
      // -0.0 count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(ActiveCurrent, other.ActiveCurrent)) return false;
      if (MotionStatus != other.MotionStatus) return false;
      if (DriverTemperature != other.DriverTemperature) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(ActuatorTemperature, other.ActuatorTemperature)) return false;
      if (StatusWord != other.StatusWord) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(FeedbackError, other.FeedbackError)) return false;
      if (FaultStatus != other.FaultStatus) return false;
      if (EncoderFeedback != other.EncoderFeedback) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Fields at their default are skipped, so a default instance hashes to 1, and equal messages
      // always produce equal hashes.
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      if (ActiveCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(ActiveCurrent);
      if (MotionStatus != 0) hash ^= MotionStatus.GetHashCode();
      if (DriverTemperature != 0) hash ^= DriverTemperature.GetHashCode();
      if (ActuatorTemperature != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(ActuatorTemperature);
      if (StatusWord != 0) hash ^= StatusWord.GetHashCode();
      if (FeedbackError != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(FeedbackError);
      if (FaultStatus != 0) hash ^= FaultStatus.GetHashCode();
      if (EncoderFeedback != 0) hash ^= EncoderFeedback.GetHashCode();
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
      // WriteRawMessage calls back into InternalWriteTo below, so that method holds the actual
      // field encoding.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag byte is the field number shifted left by three, OR'd with the wire type; for
      // example, 10 = 1<<3 | 2 marks field 1 as length-delimited.
      if (header_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      if (ActiveCurrent != 0F) {
        // 21 = 2<<3 | 5, the fixed 32-bit wire type. A value of -0.0 compares equal to 0F, so it
        // is not written.
        output.WriteRawTag(21);
        output.WriteFloat(ActiveCurrent);
      }
      if (MotionStatus != 0) {
        // 24 = 3<<3 | 0, the varint wire type; the other int fields (32, 48, 64, 72) follow the
        // same pattern for fields 4, 6, 8 and 9.
        output.WriteRawTag(24);
        output.WriteInt32(MotionStatus);
      }
      if (DriverTemperature != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(DriverTemperature);
      }
      if (ActuatorTemperature != 0F) {
        // 45 = 5<<3 | 5: field 5, fixed 32-bit.
        output.WriteRawTag(45);
        output.WriteFloat(ActuatorTemperature);
      }
      if (StatusWord != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(StatusWord);
      }
      if (FeedbackError != 0D) {
        // 57 = 7<<3 | 1: field 7, fixed 64-bit.
        output.WriteRawTag(57);
        output.WriteDouble(FeedbackError);
      }
      if (FaultStatus != 0) {
        output.WriteRawTag(64);
        output.WriteInt32(FaultStatus);
      }
      if (EncoderFeedback != 0) {
        output.WriteRawTag(72);
        output.WriteInt32(EncoderFeedback);
      }
      // Unknown fields are emitted after all the known ones, which preserves data this class does
      // not model.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Each branch mirrors a branch in InternalWriteTo; if one side changes without the other,
      // the computed size no longer matches the bytes written.
      int size = 0;
      if (header_ != null) {
        // One tag byte plus ComputeMessageSize, which already includes the header's length prefix.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      if (ActiveCurrent != 0F) {
        // One tag byte plus a fixed four-byte float.
        size += 1 + 4;
      }
      if (MotionStatus != 0) {
        // For example, MotionStatus = 300 needs a two-byte varint, giving 1 + 2 = 3; a negative
        // value gives 1 + 10 = 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(MotionStatus);
      }
      if (DriverTemperature != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DriverTemperature);
      }
      if (ActuatorTemperature != 0F) {
        size += 1 + 4;
      }
      if (StatusWord != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(StatusWord);
      }
      if (FeedbackError != 0D) {
        // One tag byte plus a fixed eight-byte double.
        size += 1 + 8;
      }
      if (FaultStatus != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FaultStatus);
      }
      if (EncoderFeedback != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(EncoderFeedback);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(MotorStatus other) {
      // Merging a null message is a no-op.
      if (other == null) {
        return;
      }
      // The incoming header is merged field by field into the existing one, which is created first
      // if absent, rather than replacing it.
      if (other.header_ != null) {
        if (header_ == null) {
          Header = new global::Vellevan.Msgs.Common.Header();
        }
        Header.MergeFrom(other.Header);
      }
      // Zero values in other are treated as unset, so a merge can never reset a non-zero field
      // back to zero.
      if (other.ActiveCurrent != 0F) {
        ActiveCurrent = other.ActiveCurrent;
      }
      if (other.MotionStatus != 0) {
        MotionStatus = other.MotionStatus;
      }
      if (other.DriverTemperature != 0) {
        DriverTemperature = other.DriverTemperature;
      }
      if (other.ActuatorTemperature != 0F) {
        ActuatorTemperature = other.ActuatorTemperature;
      }
      if (other.StatusWord != 0) {
        StatusWord = other.StatusWord;
      }
      if (other.FeedbackError != 0D) {
        FeedbackError = other.FeedbackError;
      }
      if (other.FaultStatus != 0) {
        FaultStatus = other.FaultStatus;
      }
      if (other.EncoderFeedback != 0) {
        EncoderFeedback = other.EncoderFeedback;
      }
      // Unknown fields from both messages are combined rather than overwritten.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed below is stored in _unknownFields instead of being dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If field 1 appears more than once, each occurrence is merged into the same Header
            // object.
            if (header_ == null) {
              Header = new global::Vellevan.Msgs.Common.Header();
            }
            input.ReadMessage(Header);
            break;
          }
          case 21: {
            // When a scalar tag repeats, the later value overwrites the earlier one, so the last
            // occurrence wins.
            ActiveCurrent = input.ReadFloat();
            break;
          }
          case 24: {
            MotionStatus = input.ReadInt32();
            break;
          }
          case 32: {
            DriverTemperature = input.ReadInt32();
            break;
          }
          case 45: {
            ActuatorTemperature = input.ReadFloat();
            break;
          }
          case 48: {
            StatusWord = input.ReadInt32();
            break;
          }
          case 57: {
            FeedbackError = input.ReadDouble();
            break;
          }
          case 64: {
            FaultStatus = input.ReadInt32();
            break;
          }
          case 72: {
            EncoderFeedback = input.ReadInt32();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// A message whose only field is a repeated list of MotorStatus, stored under field number 1.
  /// </summary>
  public sealed class MotorStatusVector : pb::IMessage<MotorStatusVector>, pb::IBufferMessage {
    private static readonly pb::MessageParser<MotorStatusVector> _parser = new pb::MessageParser<MotorStatusVector>(() => new MotorStatusVector());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<MotorStatusVector> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 means this is the second message in the file descriptor.
      get { return global::Vellevan.Drivers.Msgs.MotorStatusReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MotorStatusVector() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MotorStatusVector(MotorStatusVector other) : this() {
      // The list is cloned rather than shared, so adding or removing entries on the copy leaves
      // the original list unchanged.
      motorStatusVector_ = other.motorStatusVector_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MotorStatusVector Clone() {
      return new MotorStatusVector(this);
    }

    /// <summary>Field number for the "motorStatusVector_" field.</summary>
    public const int MotorStatusVector_FieldNumber = 1;
    /// <summary>
    /// Codec tag 10 = 1&lt;&lt;3 | 2; each element is written as its own length-delimited record
    /// under field 1.
    /// </summary>
    private static readonly pb::FieldCodec<global::Vellevan.Drivers.Msgs.MotorStatus> _repeated_motorStatusVector_codec
        = pb::FieldCodec.ForMessage(10, global::Vellevan.Drivers.Msgs.MotorStatus.Parser);
    /// <summary>
    /// This field is readonly and never null; the property below has no setter, so callers change
    /// the list in place.
    /// </summary>
    private readonly pbc::RepeatedField<global::Vellevan.Drivers.Msgs.MotorStatus> motorStatusVector_ = new pbc::RepeatedField<global::Vellevan.Drivers.Msgs.MotorStatus>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Vellevan.Drivers.Msgs.MotorStatus> MotorStatusVector_ {
      get { return motorStatusVector_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as MotorStatusVector);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(MotorStatusVector other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Lists are compared element by element, in order.
      if(!motorStatusVector_.Equals(other.motorStatusVector_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // The list is hashed even when empty, unlike the scalar fields of MotorStatus.
      hash ^= motorStatusVector_.GetHashCode();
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
      // An empty list writes nothing; otherwise each element is written with tag 10.
      motorStatusVector_.WriteTo(ref output, _repeated_motorStatusVector_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // Counts the tag, length prefix and body for every element, matching the write above.
      size += motorStatusVector_.CalculateSize(_repeated_motorStatusVector_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(MotorStatusVector other) {
      if (other == null) {
        return;
      }
      // Appends other's entries after the existing ones instead of replacing the list.
      motorStatusVector_.Add(other.motorStatusVector_);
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
            // Each occurrence of tag 10 adds the entries read through the codec, so entries from
            // repeated records accumulate in input order.
            motorStatusVector_.AddEntriesFrom(ref input, _repeated_motorStatusVector_codec);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
