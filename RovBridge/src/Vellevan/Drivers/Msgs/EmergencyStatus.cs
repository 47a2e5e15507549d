/*
 * Holds one vehicle-wide emergency snapshot as a protobuf message: an optional Header plus five
 * boolean flags, read and written through the Google.Protobuf runtime. Parser and the stream
 * MergeFrom fill an instance by looping over tags in InternalMergeFrom. WriteTo and CalculateSize
 * walk the same fields in field-number order, skipping every flag that is false and a null Header,
 * so the two must stay in step. Tags that match no case are kept in _unknownFields, so a parse
 * followed by a write carries them through. Instances are mutable with no locking, and Clone
 * deep-copies the Header.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

  /// <summary>
  /// /brief EmergencyStatus
  /// Represents a overall status of the vehicle, based on emergency light source, Overcurrent, Undervoltage, Overvoltage, Battery sensors</summary>
  public sealed class EmergencyStatus : pb::IMessage<EmergencyStatus>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser; its factory lambda builds a new empty EmergencyStatus for each parse, so each
    /// parse starts from default values.
    /// </summary>
    private static readonly pb::MessageParser<EmergencyStatus> _parser = new pb::MessageParser<EmergencyStatus>(() => new EmergencyStatus());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<EmergencyStatus> Parser { get { return _parser; } }
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 selects the first message type declared in the descriptor held by
      // EmergencyStatusReflection, so it must follow the declaration order there.
      get { return global::Vellevan.Drivers.Msgs.EmergencyStatusReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public EmergencyStatus() {
    }

  /// <summary>
  /// Holds wire fields whose tags match no case in InternalMergeFrom; it stays null until one
  /// arrives, and it takes part in equality, hashing, writing, sizing, merging and cloning.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public EmergencyStatus(EmergencyStatus other) : this() {
      // Header is a message and is cloned so the copy and the source can change independently; the
      // bool fields are values and copy directly.
      header_ = other.header_ != null ? other.header_.Clone() : null;
      lightSource_ = other.lightSource_;
      overvoltage_ = other.overvoltage_;
      undervoltage_ = other.undervoltage_;
      overcurrent_ = other.overcurrent_;
      battery_ = other.battery_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public EmergencyStatus Clone() {
      return new EmergencyStatus(this);
    }

    /// <summary>Field number for the "header" field.</summary>
    public const int HeaderFieldNumber = 1;
    private global::Vellevan.Msgs.Common.Header header_;
    /// &lt;memberof Header&gt;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Vellevan.Msgs.Common.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    /// <summary>Field number for the "light_source" field.</summary>
    public const int LightSourceFieldNumber = 2;
    private bool lightSource_;
    /// &lt;description&gt;light source&lt;/description&gt;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool LightSource {
      get { return lightSource_; }
      set {
        lightSource_ = value;
      }
    }

    /// <summary>Field number for the "overvoltage" field.</summary>
    public const int OvervoltageFieldNumber = 3;
    private bool overvoltage_;
    /// &lt;description&gt;overvoltage&lt;/description&gt;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Overvoltage {
      get { return overvoltage_; }
      set {
        overvoltage_ = value;
      }
    }

    /// <summary>Field number for the "undervoltage" field.</summary>
    public const int UndervoltageFieldNumber = 4;
    private bool undervoltage_;
    /// &lt;description&gt;undervoltage&lt;/description&gt;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Undervoltage {
      get { return undervoltage_; }
      set {
        undervoltage_ = value;
      }
    }

    /// <summary>Field number for the "overcurrent" field.</summary>
    public const int OvercurrentFieldNumber = 5;
    private bool overcurrent_;
    /// &lt;description&gt;overcurrent&lt;/description&gt;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Overcurrent {
      get { return overcurrent_; }
      set {
        overcurrent_ = value;
      }
    }

    /// <summary>Field number for the "battery" field.</summary>
    public const int BatteryFieldNumber = 6;
    private bool battery_;
    /// &lt;description&gt;battery&lt;/description&gt;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Battery {
      get { return battery_; }
      set {
        battery_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The as cast turns any argument that is not an EmergencyStatus into null, which the typed
      // overload answers with false.
      return Equals(other as EmergencyStatus);
    }
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(EmergencyStatus other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals counts two null Headers as equal and otherwise defers to Header's own
      // Equals.
      if (!object.Equals(Header, other.Header)) return false;
      if (LightSource != other.LightSource) return false;
      if (Overvoltage != other.Overvoltage) return false;
      if (Undervoltage != other.Undervoltage) return false;
      if (Overcurrent != other.Overcurrent) return false;
      if (Battery != other.Battery) return false;
      // Unknown fields count as well, so two messages with the same known values but different
      // extra wire data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only the non-default fields, matching what the writer emits.
      // Because true hashes to 1, LightSource and Overvoltage both true give 1 ^ 1 ^ 1 = 1, the
      // same hash as one flag alone; Equals still tells such messages apart.
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      if (LightSource != false) hash ^= LightSource.GetHashCode();
      if (Overvoltage != false) hash ^= Overvoltage.GetHashCode();
      if (Undervoltage != false) hash ^= Undervoltage.GetHashCode();
      if (Overcurrent != false) hash ^= Overcurrent.GetHashCode();
      if (Battery != false) hash ^= Battery.GetHashCode();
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
      // Each raw tag is the field number shifted left three bits, OR'd with the wire type: 10 is
      // field 1 with type 2 (length-delimited message), and 16, 24, 32, 40 and 48 are fields 2 to
      // 6 with type 0 (varint).
      if (header_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      if (LightSource != false) {
        output.WriteRawTag(16);
        output.WriteBool(LightSource);
      }
      if (Overvoltage != false) {
        output.WriteRawTag(24);
        output.WriteBool(Overvoltage);
      }
      if (Undervoltage != false) {
        output.WriteRawTag(32);
        output.WriteBool(Undervoltage);
      }
      if (Overcurrent != false) {
        output.WriteRawTag(40);
        output.WriteBool(Overcurrent);
      }
      if (Battery != false) {
        output.WriteRawTag(48);
        output.WriteBool(Battery);
      }
      // Unknown fields are written after all known ones, whatever their position in the input was.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (header_ != null) {
        // Every field number here is at most 15, so each tag fits in one byte; ComputeMessageSize
        // adds the Header's length prefix to its body size.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      if (LightSource != false) {
        // A true bool is a single varint byte, so each set flag costs 2 bytes; all five flags set
        // with no Header gives 10.
        size += 1 + 1;
      }
      if (Overvoltage != false) {
        size += 1 + 1;
      }
      if (Undervoltage != false) {
        size += 1 + 1;
      }
      if (Overcurrent != false) {
        size += 1 + 1;
      }
      if (Battery != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(EmergencyStatus other) {
      // A null source leaves this message unchanged instead of throwing.
      if (other == null) {
        return;
      }
      // The Header is merged field by field into the existing one, which is created first if
      // missing, rather than being replaced.
      if (other.header_ != null) {
        if (header_ == null) {
          Header = new global::Vellevan.Msgs.Common.Header();
        }
        Header.MergeFrom(other.Header);
      }
      // Only true is copied across, so a merge can set a flag but never clear one that is already
      // true.
      if (other.LightSource != false) {
        LightSource = other.LightSource;
      }
      if (other.Overvoltage != false) {
        Overvoltage = other.Overvoltage;
      }
      if (other.Undervoltage != false) {
        Undervoltage = other.Undervoltage;
      }
      if (other.Overcurrent != false) {
        Overcurrent = other.Overcurrent;
      }
      if (other.Battery != false) {
        Battery = other.Battery;
      }
      // Unknown fields from both messages are combined rather than one set replacing the other.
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
            // Tags with no matching case, including a known field number sent with another wire
            // type, are stored rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A second Header entry on the wire merges into the one already read instead of
            // replacing it.
            if (header_ == null) {
              Header = new global::Vellevan.Msgs.Common.Header();
            }
            input.ReadMessage(Header);
            break;
          }
          case 16: {
            // When a bool field appears more than once, each read overwrites the last, so the
            // final value wins.
            LightSource = input.ReadBool();
            break;
          }
          case 24: {
            Overvoltage = input.ReadBool();
            break;
          }
          case 32: {
            Undervoltage = input.ReadBool();
            break;
          }
          case 40: {
            Overcurrent = input.ReadBool();
            break;
          }
          case 48: {
            Battery = input.ReadBool();
            break;
          }
        }
      }
    }
    
  }

}

#endregion Designer generated code
