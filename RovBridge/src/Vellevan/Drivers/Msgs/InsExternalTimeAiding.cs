/*
 * Defines a protobuf message that carries two optional Header sub-messages, a UTC time and a local
 * time, and supports copying, equality, hashing, JSON diagnostics, size calculation,
 * serialization, merging and parsing. On parse, InternalMergeFrom reads tags until input ends and
 * fills each Header, creating it when absent. Any other tag is kept in _unknownFields, which
 * InternalWriteTo writes back after the known fields. CalculateSize counts the same fields and
 * tags that InternalWriteTo writes.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

#region Messages
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
public sealed partial class InsExternalTimeAiding : pb::IMessage<InsExternalTimeAiding>
    , pb::IBufferMessage
{
  /// <summary>
  /// One shared parser; its factory gives each parse a fresh empty instance to merge into.
  /// </summary>
  private static readonly pb::MessageParser<InsExternalTimeAiding> _parser = new pb::MessageParser<InsExternalTimeAiding>(() => new InsExternalTimeAiding());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<InsExternalTimeAiding> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Index 3 selects this message's position in InsExternalAidingReflection's file descriptor, so
    // it depends on the order of messages in that file.
    get { return global::Vellevan.Drivers.Msgs.InsExternalAidingReflection.Descriptor.MessageTypes[3]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public InsExternalTimeAiding() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public InsExternalTimeAiding(InsExternalTimeAiding other) : this() {
    // Clone deep-copies each Header, so later edits to the copy's headers leave the source
    // untouched; a null field stays null.
    utcTime_ = other.utcTime_ != null ? other.utcTime_.Clone() : null;
    localTime_ = other.localTime_ != null ? other.localTime_.Clone() : null;
    // Unknown fields are copied as well, so a cloned message re-serializes any fields this type
    // does not recognise.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public InsExternalTimeAiding Clone() {
    return new InsExternalTimeAiding(this);
  }

  /// <summary>Field number for the "utc_time" field.</summary>
  public const int UtcTimeFieldNumber = 1;
  private global::Vellevan.Msgs.Common.Header utcTime_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Vellevan.Msgs.Common.Header UtcTime {
    get { return utcTime_; }
    set {
      // No null check: null marks the field absent, so it is skipped when writing and in the size.
      utcTime_ = value;
    }
  }

  /// <summary>Field number for the "local_time" field.</summary>
  public const int LocalTimeFieldNumber = 2;
  private global::Vellevan.Msgs.Common.Header localTime_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Vellevan.Msgs.Common.Header LocalTime {
    get { return localTime_; }
    set {
      localTime_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as InsExternalTimeAiding);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(InsExternalTimeAiding other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // object.Equals treats two nulls as equal and a single null as unequal; otherwise Header's own
    // Equals decides.
    if (!object.Equals(UtcTime, other.UtcTime)) return false;
    if (!object.Equals(LocalTime, other.LocalTime)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // Starts at 1 and XORs in each present part, so a message with both headers null and no
    // unknown fields hashes to 1.
    int hash = 1;
    if (utcTime_ != null) hash ^= UtcTime.GetHashCode();
    if (localTime_ != null) hash ^= LocalTime.GetHashCode();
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
    // WriteRawMessage hands off to InternalWriteTo below.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (utcTime_ != null) {
      // Tag 10 is field 1 shifted left by 3 with wire type 2 (length-delimited): 1*8+2; tag 18 for
      // field 2 is 2*8+2. An empty but non-null Header is still written, as a zero-length
      // sub-message.
      output.WriteRawTag(10);
      output.WriteMessage(UtcTime);
    }
    if (localTime_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(LocalTime);
    }
    if (_unknownFields != null) {
      // Unknown fields go last, after the known fields.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (utcTime_ != null) {
      // One byte for the tag, since 10 and 18 are below 128 and fit in a single varint byte, plus
      // ComputeMessageSize, which includes the length prefix.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(UtcTime);
    }
    if (localTime_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(LocalTime);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(InsExternalTimeAiding other) {
    // A null source leaves this message unchanged.
    if (other == null) {
      return;
    }
    if (other.utcTime_ != null) {
      // An existing header is merged field by field rather than replaced; when absent, a new
      // Header is merged into, so other's instance is never shared.
      if (utcTime_ == null) {
        UtcTime = new global::Vellevan.Msgs.Common.Header();
      }
      UtcTime.MergeFrom(other.UtcTime);
    }
    if (other.localTime_ != null) {
      if (localTime_ == null) {
        LocalTime = new global::Vellevan.Msgs.Common.Header();
      }
      LocalTime.MergeFrom(other.LocalTime);
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    // ReadRawMessage hands off to InternalMergeFrom below.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Unrecognised tags, including field 1 or 2 arriving with another wire type, are kept
          // rather than dropped.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // If the field appears more than once, later occurrences merge into the same Header
          // instead of replacing it.
          if (utcTime_ == null) {
            UtcTime = new global::Vellevan.Msgs.Common.Header();
          }
          input.ReadMessage(UtcTime);
          break;
        }
        case 18: {
          if (localTime_ == null) {
            LocalTime = new global::Vellevan.Msgs.Common.Header();
          }
          input.ReadMessage(LocalTime);
          break;
        }
      }
    }
  }
}

#endregion

}

#endregion Designer generated code
