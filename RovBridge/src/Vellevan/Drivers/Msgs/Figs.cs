/*
 * Builds the protobuf file descriptor for a group of device status messages and defines
 * FigsMotorStatus, the readings of one propulsion unit. FigsReflection's static constructor
 * decodes the embedded descriptor bytes and links them with the Header and Geometry descriptors
 * and with the CLR types and property names of the three messages it lists;
 * FigsMotorStatus.Descriptor then reads the first entry from that descriptor. FigsMotorStatus
 * reads through InternalMergeFrom's tag loop and writes through InternalWriteTo and CalculateSize
 * in field-number order, skipping zero numbers and null sub-messages. Tags it does not match are
 * kept in _unknownFields and written back out.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

/// <summary>Holder for reflection information generated from the Figs message file.</summary>
public static class FigsReflection {

  /// <summary>File descriptor for the Figs message file.</summary>
  public static pbr::FileDescriptor Descriptor {
    // The first access to any FigsReflection member runs the static constructor once, so the
    // descriptor is built before any caller can read it.
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  static FigsReflection() {
    // The base64 text decodes to the serialized descriptor; if FromGeneratedCode cannot parse
    // those bytes, type initialization fails and every later use of FigsReflection throws
    // TypeInitializationException.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChxoeXJvL2RyaXZlcnMvbXNncy9GaWdzLnByb3RvEhFoeXJvLmRyaXZlcnMu",
          "bXNncxodaHlyby9tc2dzL2NvbW1vbi9IZWFkZXIucHJvdG8aIWh5cm8vbXNn",
          "cy9nZW9tZXRyeS9HZW9tZXRyeS5wcm90byKbAgoPRmlnc01vdG9yU3RhdHVz",
          "EigKBmhlYWRlchgBIAEoCzIYLmh5cm8ubXNncy5jb21tb24uSGVhZGVyEgoK",
          "AmlkGAIgASgFEhAKCGh1bWlkaXR5GAMgASgBEhMKC3RlbXBlcmF0dXJlGAQg",
          "ASgBEg8KB3ZvbHRhZ2UYBSABKAESMQoMaW5jbGlub21ldGVyGAYgASgLMhsu",
          "aHlyby5tc2dzLmdlb21ldHJ5LlZlY3RvcjMSFAoMdGFyZ2V0X3NwZWVkGAcg",
          "ASgBEhQKDGFjdHVhbF9zcGVlZBgIIAEoARIVCg1hdmVyYWdlX3NwZWVkGAkg",
          "ASgBEhEKCW1pbl9zcGVlZBgKIAEoARIRCgltYXhfc3BlZWQYCyABKAEilwEK",
          "D0ZpZ3NSb3RvclN0YXR1cxIoCgZoZWFkZXIYASABKAsyGC5oeXJvLm1zZ3Mu",
          "Y29tbW9uLkhlYWRlchIKCgJpZBgCIAEoBRIQCghodW1pZGl0eRgDIAEoARIT",
          "Cgt0ZW1wZXJhdHVyZRgEIAEoARIPCgd2b2x0YWdlGAUgASgBEhYKDnN1cHBs",
          "eV92b2x0YWdlGAYgASgBItEBCgpGaWdzVmVjdG9yEigKBmhlYWRlchgBIAEo",
          "CzIYLmh5cm8ubXNncy5jb21tb24uSGVhZGVyEjYKEW1lYXN1cmVtZW50X3Zh",
          "bHVlGAIgASgLMhsuaHlyby5tc2dzLmdlb21ldHJ5LlZlY3RvcjISHgoWZWxl",
          "Y3Ryb2RlX3BvbGFyaXphdGlvbhgDIAEoARIxCgxpbmNsaW5vbWV0ZXIYBCAB",
          "KAsyGy5oeXJvLm1zZ3MuZ2VvbWV0cnkuVmVjdG9yMxIOCgZsZW5ndGgYBSAB",
          "KAViBnByb3RvMw=="));
    // The dependency array gives the Header and geometry descriptors that the messages refer to,
    // and reading them here initializes those reflection classes first. The type-info entries must
    // follow the order of the messages in the descriptor, and each property-name array must follow
    // its fields in order, since they are paired by position.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, global::Vellevan.Msgs.Geometry.GeometryReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.FigsMotorStatus), global::Vellevan.Drivers.Msgs.FigsMotorStatus.Parser, new[]{ "Header", "Id", "Humidity", "Temperature", "Voltage", "Inclinometer", "TargetSpeed", "ActualSpeed", "AverageSpeed", "MinSpeed", "MaxSpeed" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.FigsRotorStatus), global::Vellevan.Drivers.Msgs.FigsRotorStatus.Parser, new[]{ "Header", "Id", "Humidity", "Temperature", "Voltage", "SupplyVoltage" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.FigsVector), global::Vellevan.Drivers.Msgs.FigsVector.Parser, new[]{ "Header", "MeasurementValue", "ElectrodePolarization", "Inclinometer", "Length" }, null, null, null, null)
        }));
  }

}

#region Messages
/// <summary>
/// /brief FigsMotorStatus
/// Represents a propulsion system unit measurements.
/// </summary>
public sealed class FigsMotorStatus : pb::IMessage<FigsMotorStatus>, pb::IBufferMessage {
  /// <summary>
  /// Shared parser; its factory lambda creates a new empty FigsMotorStatus for each parse, so
  /// parsed messages start from default values.
  /// </summary>
  private static readonly pb::MessageParser<FigsMotorStatus> _parser = new pb::MessageParser<FigsMotorStatus>(() => new FigsMotorStatus());

  /// <summary>
  /// Holds wire fields whose tags match no case in InternalMergeFrom; it stays null until one
  /// arrives, and it takes part in equality, hashing, writing, sizing, merging and cloning.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<FigsMotorStatus> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Index 0 fits FigsMotorStatus being the first entry in the type-info array of FigsReflection;
    // FigsRotorStatus and FigsVector follow at positions 1 and 2.
    get { return global::Vellevan.Drivers.Msgs.FigsReflection.Descriptor.MessageTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FigsMotorStatus() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FigsMotorStatus(FigsMotorStatus other) : this() {
    // Header and Inclinometer are messages and are cloned so the copy is independent; the int and
    // double fields copy by value.
    header_ = other.header_ != null ? other.header_.Clone() : null;
    id_ = other.id_;
    humidity_ = other.humidity_;
    temperature_ = other.temperature_;
    voltage_ = other.voltage_;
    inclinometer_ = other.inclinometer_ != null ? other.inclinometer_.Clone() : null;
    targetSpeed_ = other.targetSpeed_;
    actualSpeed_ = other.actualSpeed_;
    averageSpeed_ = other.averageSpeed_;
    minSpeed_ = other.minSpeed_;
    maxSpeed_ = other.maxSpeed_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FigsMotorStatus Clone() {
    return new FigsMotorStatus(this);
  }

  /// <summary>Field number for the "header" field.</summary>
  public const int HeaderFieldNumber = 1;
  private global::Vellevan.Msgs.Common.Header header_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Vellevan.Msgs.Common.Header Header {
    get { return header_; }
    set {
      header_ = value;
    }
  }

  /// <summary>Field number for the "id" field.</summary>
  public const int IdFieldNumber = 2;
  /// <summary>
  /// Carried on the wire as a varint int32, so a negative Id takes the 10-byte form.
  /// </summary>
  private int id_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int Id {
    get { return id_; }
    set {
      id_ = value;
    }
  }

  /// <summary>Field number for the "humidity" field.</summary>
  public const int HumidityFieldNumber = 3;
  private double humidity_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double Humidity {
    get { return humidity_; }
    set {
      humidity_ = value;
    }
  }

  /// <summary>Field number for the "temperature" field.</summary>
  public const int TemperatureFieldNumber = 4;
  private double temperature_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double Temperature {
    get { return temperature_; }
    set {
      temperature_ = value;
    }
  }

  /// <summary>Field number for the "voltage" field.</summary>
  public const int VoltageFieldNumber = 5;
  private double voltage_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double Voltage {
    get { return voltage_; }
    set {
      voltage_ = value;
    }
  }

  /// <summary>Field number for the "inclinometer" field.</summary>
  public const int InclinometerFieldNumber = 6;
  /// <summary>
  /// Null means the inclinometer reading is absent; it is then neither written nor hashed.
  /// </summary>
  private global::Vellevan.Msgs.Geometry.Vector3 inclinometer_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Vellevan.Msgs.Geometry.Vector3 Inclinometer {
    get { return inclinometer_; }
    set {
      inclinometer_ = value;
    }
  }

  /// <summary>Field number for the "target_speed" field.</summary>
  public const int TargetSpeedFieldNumber = 7;
  private double targetSpeed_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double TargetSpeed {
    get { return targetSpeed_; }
    set {
      targetSpeed_ = value;
    }
  }

  /// <summary>Field number for the "actual_speed" field.</summary>
  public const int ActualSpeedFieldNumber = 8;
  private double actualSpeed_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double ActualSpeed {
    get { return actualSpeed_; }
    set {
      actualSpeed_ = value;
    }
  }

  /// <summary>Field number for the "average_speed" field.</summary>
  public const int AverageSpeedFieldNumber = 9;
  private double averageSpeed_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double AverageSpeed {
    get { return averageSpeed_; }
    set {
      averageSpeed_ = value;
    }
  }

  /// <summary>Field number for the "min_speed" field.</summary>
  public const int MinSpeedFieldNumber = 10;
  private double minSpeed_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double MinSpeed {
    get { return minSpeed_; }
    set {
      minSpeed_ = value;
    }
  }

  /// <summary>Field number for the "max_speed" field.</summary>
  public const int MaxSpeedFieldNumber = 11;
  private double maxSpeed_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public double MaxSpeed {
    get { return maxSpeed_; }
    set {
      maxSpeed_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    // The as cast turns any argument that is not a FigsMotorStatus into null, which the typed
    // overload answers with false.
    return Equals(other as FigsMotorStatus);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(FigsMotorStatus other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // object.Equals counts two null sub-messages as equal and otherwise defers to the
    // sub-message's own Equals.
    if (!object.Equals(Header, other.Header)) return false;
    if (Id != other.Id) return false;
    // Doubles are compared by bit pattern, so NaN equals NaN and 0.0 differs from -0.0, unlike the
    // == operator.
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Humidity, other.Humidity)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Temperature, other.Temperature)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Voltage, other.Voltage)) return false;
    if (!object.Equals(Inclinometer, other.Inclinometer)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(TargetSpeed, other.TargetSpeed)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ActualSpeed, other.ActualSpeed)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(AverageSpeed, other.AverageSpeed)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(MinSpeed, other.MinSpeed)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(MaxSpeed, other.MaxSpeed)) return false;
    // Unknown fields count as well, so equal readings with different extra wire data do not
    // compare equal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // Starts at 1 and XORs in only fields the writer would emit. The != 0D test is false for -0.0
    // too, so 0.0 and -0.0 both add nothing here while Equals still separates them; unequal
    // messages may share a hash.
    int hash = 1;
    if (header_ != null) hash ^= Header.GetHashCode();
    if (Id != 0) hash ^= Id.GetHashCode();
    if (Humidity != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Humidity);
    if (Temperature != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Temperature);
    if (Voltage != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Voltage);
    if (inclinometer_ != null) hash ^= Inclinometer.GetHashCode();
    if (TargetSpeed != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(TargetSpeed);
    if (ActualSpeed != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ActualSpeed);
    if (AverageSpeed != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(AverageSpeed);
    if (MinSpeed != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(MinSpeed);
    if (MaxSpeed != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(MaxSpeed);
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
    if (header_ != null) {
      // Tag 10 is field 1 with wire type 2 (length-delimited) and tag 16 is field 2 with type 0
      // (varint); the doubles use type 1 (64-bit), so humidity's tag is 3 << 3 | 1 = 25 and
      // max_speed's is 11 << 3 | 1 = 89.
      output.WriteRawTag(10);
      output.WriteMessage(Header);
    }
    if (Id != 0) {
      output.WriteRawTag(16);
      output.WriteInt32(Id);
    }
    // The != 0D test skips both 0.0 and -0.0, so a negative zero is not written and reads back as
    // 0.0, while NaN passes the test and is written.
    if (Humidity != 0D) {
      output.WriteRawTag(25);
      output.WriteDouble(Humidity);
    }
    if (Temperature != 0D) {
      output.WriteRawTag(33);
      output.WriteDouble(Temperature);
    }
    if (Voltage != 0D) {
      output.WriteRawTag(41);
      output.WriteDouble(Voltage);
    }
    if (inclinometer_ != null) {
      // Tag 50 is field 6 with wire type 2; WriteMessage writes the Vector3's length before its
      // body.
      output.WriteRawTag(50);
      output.WriteMessage(Inclinometer);
    }
    if (TargetSpeed != 0D) {
      output.WriteRawTag(57);
      output.WriteDouble(TargetSpeed);
    }
    if (ActualSpeed != 0D) {
      output.WriteRawTag(65);
      output.WriteDouble(ActualSpeed);
    }
    if (AverageSpeed != 0D) {
      output.WriteRawTag(73);
      output.WriteDouble(AverageSpeed);
    }
    if (MinSpeed != 0D) {
      output.WriteRawTag(81);
      output.WriteDouble(MinSpeed);
    }
    if (MaxSpeed != 0D) {
      output.WriteRawTag(89);
      output.WriteDouble(MaxSpeed);
    }
    if (_unknownFields != null) {
      // Unknown fields are written after all known ones, whatever their position in the input was.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (header_ != null) {
      // Every field number here is at most 15, so each tag fits in one byte; ComputeMessageSize
      // includes the sub-message's length prefix.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
    }
    if (Id != 0) {
      // ComputeInt32Size gives 1 to 5 bytes for non-negative values and 10 for negatives, which
      // are sign-extended to 64 bits; Id 300, for example, costs 1 + 2 = 3 bytes.
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Id);
    }
    if (Humidity != 0D) {
      // Each set double costs one tag byte plus 8 fixed bytes, so a message with only Humidity and
      // Voltage set is 18 bytes long.
      size += 1 + 8;
    }
    if (Temperature != 0D) {
      size += 1 + 8;
    }
    if (Voltage != 0D) {
      size += 1 + 8;
    }
    if (inclinometer_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Inclinometer);
    }
    if (TargetSpeed != 0D) {
      size += 1 + 8;
    }
    if (ActualSpeed != 0D) {
      size += 1 + 8;
    }
    if (AverageSpeed != 0D) {
      size += 1 + 8;
    }
    if (MinSpeed != 0D) {
      size += 1 + 8;
    }
    if (MaxSpeed != 0D) {
      size += 1 + 8;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(FigsMotorStatus other) {
    // A null source leaves this message unchanged instead of throwing.
    if (other == null) {
      return;
    }
    // The Header is merged into the existing one, which is created first if missing, rather than
    // being replaced.
    if (other.header_ != null) {
      if (header_ == null) {
        Header = new global::Vellevan.Msgs.Common.Header();
      }
      Header.MergeFrom(other.Header);
    }
    // Only non-zero values are copied across, so merging a message whose reading is 0 keeps this
    // message's current value; a merge cannot reset a field to zero.
    if (other.Id != 0) {
      Id = other.Id;
    }
    if (other.Humidity != 0D) {
      Humidity = other.Humidity;
    }
    if (other.Temperature != 0D) {
      Temperature = other.Temperature;
    }
    if (other.Voltage != 0D) {
      Voltage = other.Voltage;
    }
    // The Inclinometer vector is merged field by field into the existing one, which is created
    // first if missing.
    if (other.inclinometer_ != null) {
      if (inclinometer_ == null) {
        Inclinometer = new global::Vellevan.Msgs.Geometry.Vector3();
      }
      Inclinometer.MergeFrom(other.Inclinometer);
    }
    if (other.TargetSpeed != 0D) {
      TargetSpeed = other.TargetSpeed;
    }
    if (other.ActualSpeed != 0D) {
      ActualSpeed = other.ActualSpeed;
    }
    if (other.AverageSpeed != 0D) {
      AverageSpeed = other.AverageSpeed;
    }
    if (other.MinSpeed != 0D) {
      MinSpeed = other.MinSpeed;
    }
    if (other.MaxSpeed != 0D) {
      MaxSpeed = other.MaxSpeed;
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
          // A repeated scalar field overwrites the earlier value, so the last occurrence wins.
          Id = input.ReadInt32();
          break;
        }
        case 25: {
          // Doubles arrive as fixed 64-bit little-endian values under wire type 1.
          Humidity = input.ReadDouble();
          break;
        }
        case 33: {
          Temperature = input.ReadDouble();
          break;
        }
        case 41: {
          Voltage = input.ReadDouble();
          break;
        }
        case 50: {
          // A second Inclinometer entry merges into the vector already read rather than replacing
          // it.
          if (inclinometer_ == null) {
            Inclinometer = new global::Vellevan.Msgs.Geometry.Vector3();
          }
          input.ReadMessage(Inclinometer);
          break;
        }
        case 57: {
          TargetSpeed = input.ReadDouble();
          break;
        }
        case 65: {
          ActualSpeed = input.ReadDouble();
          break;
        }
        case 73: {
          AverageSpeed = input.ReadDouble();
          break;
        }
        case 81: {
          MinSpeed = input.ReadDouble();
          break;
        }
        case 89: {
          MaxSpeed = input.ReadDouble();
          break;
        }
      }
    }
  }

}
#endregion

}

#endregion Designer generated code
