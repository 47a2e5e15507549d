/*
 * Defines the protobuf message classes for an optical link: a link status record, per-emitter
 * status and power records, and two list messages that carry a shared Header plus a repeated
 * emitter field. Bluecomm200Reflection builds one file descriptor in its static constructor, and
 * each message's static Descriptor property returns an entry from it by position. Every message
 * follows the same cycle. Parser creates an empty instance, and InternalMergeFrom fills it tag by
 * tag. InternalWriteTo and CalculateSize walk the same fields in the same order, so the size they
 * report matches the bytes they write. Unrecognised fields are kept in _unknownFields so they are
 * written back out unchanged.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

  /// <summary>
  /// Holds the file-level descriptor shared by all five message classes below; the classes read it
  /// through their static Descriptor properties.
  /// </summary>
  public static class Bluecomm200Reflection {

    /// <summary>
    /// Assigned once, in the static constructor, so any read of Descriptor sees a fully built
    /// value.
    /// </summary>
    private static pbr::FileDescriptor descriptor;
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    /// <summary>
    /// The runtime runs this once, before the first access to Descriptor. The message classes
    /// depend on that, because each of their Descriptor getters indexes into the result.
    /// </summary>
    static Bluecomm200Reflection() {
      // The base64 text is a serialized file descriptor. Its message and field layout must stay in
      // step with the property-name arrays passed below and with the tag numbers used in each
      // class's read and write methods.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiNoeXJvL2RyaXZlcnMvbXNncy9CbHVlY29tbTIwMC5wcm90bxIRaHlyby5k",
            "cml2ZXJzLm1zZ3MaHWh5cm8vbXNncy9jb21tb24vSGVhZGVyLnByb3RvIuQC",
            "Cg1PcHRpY2FsU3RhdHVzEigKBmhlYWRlchgBIAEoCzIYLmh5cm8ubXNncy5j",
            "b21tb24uSGVhZGVyEgoKAmlkGAIgASgFEg0KBXN0YXRlGAMgASgFEhkKEXRy",
            "YW5zbWlzc2lvbl9iYW5kGAQgASgFEhYKDnJlY2VwdGlvbl9iYW5kGAUgASgF",
            "EhcKD3NlbnRfdGhyb3VnaHB1dBgGIAEoARIbChNyZWNlaXZlZF90aHJvdWdo",
            "cHV0GAcgASgBEhkKEWNvcnJlbGF0aW9uX3ZhbHVlGAggASgFEhgKEGhvdXNp",
            "bmdfaHVtaWRpdHkYCSABKAESGwoTaG91c2luZ190ZW1wZXJhdHVyZRgKIAEo",
            "ARIWCg5zeXN0ZW1fdm9sdGFnZRgLIAEoARIRCgl0ZG1hX21vZGUYDCABKAUS",
            "FAoMZmVjX2NvcnJlY3RzGA0gASgFEhIKCmZlY19lcnJvcnMYDiABKAUifQoN",
            "RW1pdHRlclN0YXR1cxISCgplbWl0dGVyX2lkGAEgASgFEhMKC3Bvd2VyX2xl",
            "dmVsGAIgASgFEhEKCXNvdXJjZV9pZBgDIAEoBRIXCg9wY2JfdGVtcGVyYXR1",
            "cmUYBCABKAESFwoPbGVkX3RlbXBlcmF0dXJlGAUgASgBInEKEUVtaXR0ZXJT",
            "dGF0dXNMaXN0EigKBmhlYWRlchgBIAEoCzIYLmh5cm8ubXNncy5jb21tb24u",
            "SGVhZGVyEjIKCGVtaXR0ZXJzGAIgAygLMiAuaHlyby5kcml2ZXJzLm1zZ3Mu",
            "RW1pdHRlclN0YXR1cyI3CgxFbWl0dGVyUG93ZXISEgoKZW1pdHRlcl9pZBgB",
            "IAEoBRITCgtwb3dlcl9sZXZlbBgCIAEoBSKAAQoQRW1pdHRlclBvd2VyTGlz",
            "dBIoCgZoZWFkZXIYASABKAsyGC5oeXJvLm1zZ3MuY29tbW9uLkhlYWRlchIP",
            "CgdkZXN0X2lkGAIgASgFEjEKCGVtaXR0ZXJzGAMgAygLMh8uaHlyby5kcml2",
            "ZXJzLm1zZ3MuRW1pdHRlclBvd2VyYgZwcm90bzM="));
      // The dependency array supplies the Header descriptor because three of the messages embed a
      // Header. The order of the type-info array fixes the MessageTypes indices 0 to 4 that
      // OpticalStatus, EmitterStatus, EmitterStatusList, EmitterPower and EmitterPowerList use.
      // Reordering it would make a class report another message's descriptor.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.OpticalStatus), global::Vellevan.Drivers.Msgs.OpticalStatus.Parser, new[]{ "Header", "Id", "State", "TransmissionBand", "ReceptionBand", "SentThroughput", "ReceivedThroughput", "CorrelationValue", "HousingHumidity", "HousingTemperature", "SystemVoltage", "TdmaMode", "FecCorrects", "FecErrors" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.EmitterStatus), global::Vellevan.Drivers.Msgs.EmitterStatus.Parser, new[]{ "EmitterId", "PowerLevel", "SourceId", "PcbTemperature", "LedTemperature" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.EmitterStatusList), global::Vellevan.Drivers.Msgs.EmitterStatusList.Parser, new[]{ "Header", "Emitters" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.EmitterPower), global::Vellevan.Drivers.Msgs.EmitterPower.Parser, new[]{ "EmitterId", "PowerLevel" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.EmitterPowerList), global::Vellevan.Drivers.Msgs.EmitterPowerList.Parser, new[]{ "Header", "DestId", "Emitters" }, null, null, null, null)
          }));
    }

  }

}
#region Messages
namespace Vellevan.Drivers.Msgs {
  /// <summary>
  /// AvComm optical link status
  /// </summary>
  public sealed class OpticalStatus : pb::IMessage<OpticalStatus>, pb::IBufferMessage {
    /// <summary>
    /// One shared parser per class; its factory returns a fresh empty OpticalStatus, which
    /// ParseFrom then fills through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<OpticalStatus> _parser = new pb::MessageParser<OpticalStatus>(() => new OpticalStatus());
    /// <summary>
    /// Stays null until a tag not handled in InternalMergeFrom is read. It is then written back
    /// after the known fields, and it takes part in equality and hashing.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// The wire tag is the field number shifted left three bits, ORed with the wire type. For this
    /// field that gives 1 &lt;&lt; 3 | 2 = 10, the value used in the read and write switches.
    /// </summary>
    public const int HeaderFieldNumber = 1;
    /// <summary>
    /// Null means the header is absent. Write, size and hash all skip it in that case, and merging
    /// creates one on demand.
    /// </summary>
    private global::Vellevan.Msgs.Common.Header header_;
    public Vellevan.Msgs.Common.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    /// <summary>
    /// Sent as a varint with tag 2 &lt;&lt; 3 | 0 = 16; a value of 0 is never written, so on the
    /// wire it cannot be told apart from an unset id.
    /// </summary>
    public const int IdFieldNumber = 2;
    private int id_;
    /// <summary>
    /// Optical link id
    /// </summary>
    public int Id {
      get { return id_; }
      set {
        id_ = value;
      }
    }

    /// <summary>
    /// The setter accepts any int32; nothing here checks that it is one of the listed states.
    /// </summary>
    public const int StateFieldNumber = 3;
    private int state_;
    /// <summary>
    /// Link state
    /// 0- Not Connected
    /// 1- Connecting
    /// 2- Connected
    /// 3- Searching
    /// </summary>
    public int State {
      get { return state_; }
      set {
        state_ = value;
      }
    }

    public const int TransmissionBandFieldNumber = 4;
    private int transmissionBand_;
    /// <summary>
    /// 1- upper 
    /// 0 - lower
    /// </summary>
    public int TransmissionBand {
      get { return transmissionBand_; }
      set {
        transmissionBand_ = value;
      }
    }

    public const int ReceptionBandFieldNumber = 5;
    private int receptionBand_;
    public int ReceptionBand {
      get { return receptionBand_; }
      set {
        receptionBand_ = value;
      }
    }

    /// <summary>
    /// A double uses wire type 1, a fixed 8 bytes, so its tag is 6 &lt;&lt; 3 | 1 = 49 and its size
    /// never depends on the value.
    /// </summary>
    public const int SentThroughputFieldNumber = 6;
    private double sentThroughput_;
    /// <summary>
    /// UTP Engine
    /// 
    /// sent throughput [Mbpps ]
    /// </summary>
    public double SentThroughput {
      get { return sentThroughput_; }
      set {
        sentThroughput_ = value;
      }
    }

    public const int ReceivedThroughputFieldNumber = 7;
    private double receivedThroughput_;
    /// <summary>
    /// received throughput [Mbpps ]
    /// </summary>
    public double ReceivedThroughput {
      get { return receivedThroughput_; }
      set {
        receivedThroughput_ = value;
      }
    }

    /// <summary>
    /// Sent as a plain int32 varint; no range check is applied to the documented 0 to 10 scale.
    /// </summary>
    public const int CorrelationValueFieldNumber = 8;
    private int correlationValue_;
    /// <summary>
    /// correlation value [ 0 -10]
    /// </summary>
    public int CorrelationValue {
      get { return correlationValue_; }
      set {
        correlationValue_ = value;
      }
    }

    public const int HousingHumidityFieldNumber = 9;
    private double housingHumidity_;
    /// <summary>
    /// Housing Humidity [%]
    /// </summary>
    public double HousingHumidity {
      get { return housingHumidity_; }
      set {
        housingHumidity_ = value;
      }
    }

    public const int HousingTemperatureFieldNumber = 10;
    private double housingTemperature_;
    /// <summary>
    /// Housing Temperature [C]
    /// </summary>
    public double HousingTemperature {
      get { return housingTemperature_; }
      set {
        housingTemperature_ = value;
      }
    }

    public const int SystemVoltageFieldNumber = 11;
    private double systemVoltage_;
    /// <summary>
    /// System Voltage [V]                       
    /// </summary>
    public double SystemVoltage {
      get { return systemVoltage_; }
      set {
        systemVoltage_ = value;
      }
    }

    public const int TdmaModeFieldNumber = 12;
    private int tdmaMode_;
    /// <summary>
    /// tdma mode:
    ///              on/off
    ///              master/slave
    /// </summary>
    public int TdmaMode {
      get { return tdmaMode_; }
      set {
        tdmaMode_ = value;
      }
    }

    public const int FecCorrectsFieldNumber = 13;
    private int fecCorrects_;
    /// <summary>
    /// Frame Error Correct
    /// </summary>
    public int FecCorrects {
      get { return fecCorrects_; }
      set {
        fecCorrects_ = value;
      }
    }

    public const int FecErrorsFieldNumber = 14;
    private int fecErrors_;
    /// <summary>
    /// Frame Error Correct [0-10 %]
    /// </summary>
    public int FecErrors {
      get { return fecErrors_; }
      set {
        fecErrors_ = value;
      }
    }


    /// <summary>
    /// Entry point for decoding: Parser.ParseFrom(bytes) builds a new instance and runs
    /// InternalMergeFrom on it.
    /// </summary>
    public static pb::MessageParser<OpticalStatus> Parser { get { return _parser; } }

    /// <summary>
    /// Index 0 must match this class's position in the type-info array built in
    /// Bluecomm200Reflection.
    /// </summary>
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Vellevan.Drivers.Msgs.Bluecomm200Reflection.Descriptor.MessageTypes[0]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public OpticalStatus() {
    }

    /// <summary>
    /// Copy constructor behind Clone. Scalars are copied by value, the header is cloned rather than
    /// shared, and the unknown fields are cloned, so changes to the copy do not reach the original.
    /// </summary>
    public OpticalStatus(OpticalStatus other) : this() {
      header_ = other.header_ != null ? other.header_.Clone() : null;
      id_ = other.id_;
      state_ = other.state_;
      transmissionBand_ = other.transmissionBand_;
      receptionBand_ = other.receptionBand_;
      sentThroughput_ = other.sentThroughput_;
      receivedThroughput_ = other.receivedThroughput_;
      correlationValue_ = other.correlationValue_;
      housingHumidity_ = other.housingHumidity_;
      housingTemperature_ = other.housingTemperature_;
      systemVoltage_ = other.systemVoltage_;
      tdmaMode_ = other.tdmaMode_;
      fecCorrects_ = other.fecCorrects_;
      fecErrors_ = other.fecErrors_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public OpticalStatus Clone() {
      return new OpticalStatus(this);
    }

    /// <summary>
    /// The as-cast yields null for any other type, and the typed Equals returns false for null.
    /// </summary>
    public override bool Equals(object other) {
      return Equals(other as OpticalStatus);
    }

    /// <summary>
    /// Compares field by field in field-number order and stops at the first difference. Header uses
    /// object.Equals, so two null headers count as equal, while a null header never equals an empty
    /// one.
    /// </summary>
    public bool Equals(OpticalStatus other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(Header, other.Header)) return false;
      if (Id != other.Id) return false;
      if (State != other.State) return false;
      if (TransmissionBand != other.TransmissionBand) return false;
      if (ReceptionBand != other.ReceptionBand) return false;
      if (SentThroughput != other.SentThroughput) return false;
      if (ReceivedThroughput != other.ReceivedThroughput) return false;
      if (CorrelationValue != other.CorrelationValue) return false;
      if (HousingHumidity != other.HousingHumidity) return false;
      if (HousingTemperature != other.HousingTemperature) return false;
      if (SystemVoltage != other.SystemVoltage) return false;
      if (TdmaMode != other.TdmaMode) return false;
      if (FecCorrects != other.FecCorrects) return false;
      if (FecErrors != other.FecErrors) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts at 1 and XORs in the hash of every field that differs from its default. For example,
    /// an instance with only Id = 5 set hashes to 1 ^ 5 = 4, since an int's hash is its value.
    /// Skipping zero fields keeps the result consistent with Equals.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      if (Id != 0) hash ^= Id.GetHashCode();
      if (State != 0) hash ^= State.GetHashCode();
      if (TransmissionBand != 0) hash ^= TransmissionBand.GetHashCode();
      if (ReceptionBand != 0) hash ^= ReceptionBand.GetHashCode();
      if (SentThroughput != 0D) hash ^= SentThroughput.GetHashCode();
      if (ReceivedThroughput != 0D) hash ^= ReceivedThroughput.GetHashCode();
      if (CorrelationValue != 0) hash ^= CorrelationValue.GetHashCode();
      if (HousingHumidity != 0D) hash ^= HousingHumidity.GetHashCode();
      if (HousingTemperature != 0D) hash ^= HousingTemperature.GetHashCode();
      if (SystemVoltage != 0D) hash ^= SystemVoltage.GetHashCode();
      if (TdmaMode != 0) hash ^= TdmaMode.GetHashCode();
      if (FecCorrects != 0) hash ^= FecCorrects.GetHashCode();
      if (FecErrors != 0) hash ^= FecErrors.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// Renders the message as JSON text for logs and debugging.
    /// </summary>
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Routes through WriteRawMessage, which calls the InternalWriteTo below on the buffered write
    /// context.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// Writes fields in ascending field number and skips null or zero values. A message with every
    /// field at its default therefore encodes to zero bytes. Unknown fields come last.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (header_ != null) {
        // Tag 10 marks field 1 as length-delimited; WriteMessage then writes the header's length
        // followed by its bytes.
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      if (Id != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(Id);
      }
      if (State != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(State);
      }
      if (TransmissionBand != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(TransmissionBand);
      }
      if (ReceptionBand != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(ReceptionBand);
      }
      if (SentThroughput != 0D) {
        // Tag 49 = 6 << 3 | 1 marks the 64-bit wire type, followed by the 8 raw bytes of the
        // double.
        output.WriteRawTag(49);
        output.WriteDouble(SentThroughput);
      }
      if (ReceivedThroughput != 0D) {
        output.WriteRawTag(57);
        output.WriteDouble(ReceivedThroughput);
      }
      if (CorrelationValue != 0) {
        // Tag 64 = 8 << 3 | 0 marks a varint.
        output.WriteRawTag(64);
        output.WriteInt32(CorrelationValue);
      }
      if (HousingHumidity != 0D) {
        output.WriteRawTag(73);
        output.WriteDouble(HousingHumidity);
      }
      if (HousingTemperature != 0D) {
        output.WriteRawTag(81);
        output.WriteDouble(HousingTemperature);
      }
      if (SystemVoltage != 0D) {
        output.WriteRawTag(89);
        output.WriteDouble(SystemVoltage);
      }
      if (TdmaMode != 0) {
        output.WriteRawTag(96);
        output.WriteInt32(TdmaMode);
      }
      if (FecCorrects != 0) {
        output.WriteRawTag(104);
        output.WriteInt32(FecCorrects);
      }
      if (FecErrors != 0) {
        output.WriteRawTag(112);
        output.WriteInt32(FecErrors);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Must use the same skip conditions as InternalWriteTo, or the length prefix written by an
    /// enclosing message would be wrong. Every tag here is below 128, so it takes one byte. For
    /// example, Id = 300 adds 1 + 2 = 3 bytes, and each non-zero double adds 1 + 8 = 9.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (header_ != null) {
        // ComputeMessageSize counts the header's varint length prefix as well as its body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      if (Id != 0) {
        // ComputeInt32Size sign-extends negative values, so any negative int32 costs 10 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Id);
      }
      if (State != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(State);
      }
      if (TransmissionBand != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(TransmissionBand);
      }
      if (ReceptionBand != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ReceptionBand);
      }
      if (SentThroughput != 0D) {
        size += 1 + 8;
      }
      if (ReceivedThroughput != 0D) {
        size += 1 + 8;
      }
      if (CorrelationValue != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(CorrelationValue);
      }
      if (HousingHumidity != 0D) {
        size += 1 + 8;
      }
      if (HousingTemperature != 0D) {
        size += 1 + 8;
      }
      if (SystemVoltage != 0D) {
        size += 1 + 8;
      }
      if (TdmaMode != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(TdmaMode);
      }
      if (FecCorrects != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FecCorrects);
      }
      if (FecErrors != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FecErrors);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// A null argument does nothing. Non-zero fields of other overwrite this one's, and zero fields
    /// leave the current value in place, so merging can never reset a field to 0. For example,
    /// merging State = 0 into State = 2 keeps 2.
    /// </summary>
    public void MergeFrom(OpticalStatus other) {
      if (other == null) {
        return;
      }
      // The header is merged into the existing instance rather than replaced, so header fields
      // that other leaves at their defaults keep this message's values.
      if (other.header_ != null) {
        if (header_ == null) {
          // Created through the setter so that MergeFrom has a target to merge into.
          Header = new global::Vellevan.Msgs.Common.Header();
        }
        Header.MergeFrom(other.Header);
      }
      if (other.Id != 0) {
        Id = other.Id;
      }
      if (other.State != 0) {
        State = other.State;
      }
      if (other.TransmissionBand != 0) {
        TransmissionBand = other.TransmissionBand;
      }
      if (other.ReceptionBand != 0) {
        ReceptionBand = other.ReceptionBand;
      }
      if (other.SentThroughput != 0D) {
        SentThroughput = other.SentThroughput;
      }
      if (other.ReceivedThroughput != 0D) {
        ReceivedThroughput = other.ReceivedThroughput;
      }
      if (other.CorrelationValue != 0) {
        CorrelationValue = other.CorrelationValue;
      }
      if (other.HousingHumidity != 0D) {
        HousingHumidity = other.HousingHumidity;
      }
      if (other.HousingTemperature != 0D) {
        HousingTemperature = other.HousingTemperature;
      }
      if (other.SystemVoltage != 0D) {
        SystemVoltage = other.SystemVoltage;
      }
      if (other.TdmaMode != 0) {
        TdmaMode = other.TdmaMode;
      }
      if (other.FecCorrects != 0) {
        FecCorrects = other.FecCorrects;
      }
      if (other.FecErrors != 0) {
        FecErrors = other.FecErrors;
      }
      // Combines both unknown-field sets; neither side's unrecognised data is dropped.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Reads into the existing instance. Values already set survive unless the stream carries the
    /// same field.
    /// </summary>
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of the input. The switch matches whole tags,
    /// including the wire type, so a known field number sent with an unexpected wire type goes to
    /// default and is kept as an unknown field.
    /// </summary>
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Skips over the field's value and stores it, so the message can be re-serialized
            // without losing it.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // If field 1 appears more than once, each occurrence merges into the same Header instead
          // of replacing it.
          case 10: {
            if (header_ == null) {
              Header = new global::Vellevan.Msgs.Common.Header();
            }
            input.ReadMessage(Header);
            break;
          }
          case 16: {
            Id = input.ReadInt32();
            break;
          }
          case 24: {
            State = input.ReadInt32();
            break;
          }
          case 32: {
            TransmissionBand = input.ReadInt32();
            break;
          }
          case 40: {
            ReceptionBand = input.ReadInt32();
            break;
          }
          // Case 49 reads 8 bytes as a double, matching the fixed-width encoding written in
          // InternalWriteTo.
          case 49: {
            SentThroughput = input.ReadDouble();
            break;
          }
          case 57: {
            ReceivedThroughput = input.ReadDouble();
            break;
          }
          case 64: {
            CorrelationValue = input.ReadInt32();
            break;
          }
          // Humidity, temperature and voltage (tags 73, 81, 89) follow the same 64-bit pattern,
          // with field numbers 9, 10 and 11.
          case 73: {
            HousingHumidity = input.ReadDouble();
            break;
          }
          case 81: {
            HousingTemperature = input.ReadDouble();
            break;
          }
          case 89: {
            SystemVoltage = input.ReadDouble();
            break;
          }
          case 96: {
            TdmaMode = input.ReadInt32();
            break;
          }
          case 104: {
            FecCorrects = input.ReadInt32();
            break;
          }
          case 112: {
            FecErrors = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Optical Emitter data ( e.g. beacons )
  /// </summary>
  public sealed class EmitterStatus : pb::IMessage<EmitterStatus>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser producing empty EmitterStatus instances. EmitterStatusList also uses it,
    /// through its codec, to decode each list element.
    /// </summary>
    private static readonly pb::MessageParser<EmitterStatus> _parser = new pb::MessageParser<EmitterStatus>(() => new EmitterStatus());
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// This message has no header, so its first field, the emitter id, takes number 1 and tag 1
    /// &lt;&lt; 3 | 0 = 8.
    /// </summary>
    public const int EmitterIdFieldNumber = 1;
    private int emitterId_;
    /// <summary>
    /// Emitter Id
    /// </summary>
    public int EmitterId {
      get { return emitterId_; }
      set {
        emitterId_ = value;
      }
    }

    public const int PowerLevelFieldNumber = 2;
    private int powerLevel_;
    /// <summary>
    /// Power level [0 - 15 ]
    /// </summary>
    public int PowerLevel {
      get { return powerLevel_; }
      set {
        powerLevel_ = value;
      }
    }

    public const int SourceIdFieldNumber = 3;
    /// <summary>
    /// Stored as a raw int; the routing codes listed above are not enforced by the setter.
    /// </summary>
    private int sourceId_;
    /// <summary>
    /// Source Identification ( where it is routed from within the system)
    /// 0 - Internal
    /// 1 - Serial port 0
    /// 2 - Serial port 1
    /// 3 - Ethernet 0
    /// </summary>
    public int SourceId {
      get { return sourceId_; }
      set {
        sourceId_ = value;
      }
    }

    public const int PcbTemperatureFieldNumber = 4;
    /// <summary>
    /// A double, sent with tag 4 &lt;&lt; 3 | 1 = 33 as 8 fixed bytes.
    /// </summary>
    private double pcbTemperature_;
    /// <summary>
    /// PCB Temperature [0-10 C] 
    /// </summary>
    public double PcbTemperature {
      get { return pcbTemperature_; }
      set {
        pcbTemperature_ = value;
      }
    }

    public const int LedTemperatureFieldNumber = 5;
    private double ledTemperature_;
    /// <summary>
    /// LED Temperature [0-10 C]                   
    /// </summary>
    public double LedTemperature {
      get { return ledTemperature_; }
      set {
        ledTemperature_ = value;
      }
    }


    public static pb::MessageParser<EmitterStatus> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 1 in the shared descriptor's message list.
      get { return global::Vellevan.Drivers.Msgs.Bluecomm200Reflection.Descriptor.MessageTypes[1]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public EmitterStatus() {
    }

    /// <summary>
    /// Every field is a value type, so the only deep copy needed is of the unknown fields.
    /// </summary>
    public EmitterStatus(EmitterStatus other) : this() {
      emitterId_ = other.emitterId_;
      powerLevel_ = other.powerLevel_;
      sourceId_ = other.sourceId_;
      pcbTemperature_ = other.pcbTemperature_;
      ledTemperature_ = other.ledTemperature_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public EmitterStatus Clone() {
      return new EmitterStatus(this);
    }

    public override bool Equals(object other) {
      return Equals(other as EmitterStatus);
    }

    /// <summary>
    /// No header is involved, so equality comes down to the five values plus the unknown fields.
    /// </summary>
    public bool Equals(EmitterStatus other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (EmitterId != other.EmitterId) return false;
      if (PowerLevel != other.PowerLevel) return false;
      if (SourceId != other.SourceId) return false;
      if (PcbTemperature != other.PcbTemperature) return false;
      if (LedTemperature != other.LedTemperature) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Same XOR scheme as the other messages. For example, EmitterId = 3 and PowerLevel = 4 alone
    /// give 1 ^ 3 ^ 4 = 6.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      if (EmitterId != 0) hash ^= EmitterId.GetHashCode();
      if (PowerLevel != 0) hash ^= PowerLevel.GetHashCode();
      if (SourceId != 0) hash ^= SourceId.GetHashCode();
      if (PcbTemperature != 0D) hash ^= PcbTemperature.GetHashCode();
      if (LedTemperature != 0D) hash ^= LedTemperature.GetHashCode();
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
    /// <summary>
    /// The write order follows the field numbers 1 to 5; zero or 0.0 values are omitted.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (EmitterId != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(EmitterId);
      }
      if (PowerLevel != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(PowerLevel);
      }
      if (SourceId != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(SourceId);
      }
      if (PcbTemperature != 0D) {
        output.WriteRawTag(33);
        output.WriteDouble(PcbTemperature);
      }
      if (LedTemperature != 0D) {
        output.WriteRawTag(41);
        output.WriteDouble(LedTemperature);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// For example, EmitterId = 3, PowerLevel = 15 and PcbTemperature = 25.0 give (1 + 1) + (1 + 1)
    /// + (1 + 8) = 13 bytes.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (EmitterId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(EmitterId);
      }
      if (PowerLevel != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PowerLevel);
      }
      if (SourceId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SourceId);
      }
      if (PcbTemperature != 0D) {
        size += 1 + 8;
      }
      if (LedTemperature != 0D) {
        size += 1 + 8;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Only non-zero values from other are copied, so a power level cannot be merged down to 0.
    /// </summary>
    public void MergeFrom(EmitterStatus other) {
      if (other == null) {
        return;
      }
      if (other.EmitterId != 0) {
        EmitterId = other.EmitterId;
      }
      if (other.PowerLevel != 0) {
        PowerLevel = other.PowerLevel;
      }
      if (other.SourceId != 0) {
        SourceId = other.SourceId;
      }
      if (other.PcbTemperature != 0D) {
        PcbTemperature = other.PcbTemperature;
      }
      if (other.LedTemperature != 0D) {
        LedTemperature = other.LedTemperature;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// The parse loop keys on tags 8, 16, 24, 33 and 41. Anything else goes to the unknown-field
    /// set.
    /// </summary>
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            EmitterId = input.ReadInt32();
            break;
          }
          case 16: {
            PowerLevel = input.ReadInt32();
            break;
          }
          case 24: {
            SourceId = input.ReadInt32();
            break;
          }
          case 33: {
            PcbTemperature = input.ReadDouble();
            break;
          }
          case 41: {
            LedTemperature = input.ReadDouble();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Pairs an optional Header with an ordered sequence of EmitterStatus entries.
  /// </summary>
  public sealed class EmitterStatusList : pb::IMessage<EmitterStatusList>, pb::IBufferMessage {
    private static readonly pb::MessageParser<EmitterStatusList> _parser = new pb::MessageParser<EmitterStatusList>(() => new EmitterStatusList());
    private pb::UnknownFieldSet _unknownFields;

    public const int HeaderFieldNumber = 1;
    private global::Vellevan.Msgs.Common.Header header_;
    public Vellevan.Msgs.Common.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    public const int EmittersFieldNumber = 2;
    /// <summary>
    /// Tag 18 = 2 &lt;&lt; 3 | 2. Each element is written as its own length-delimited entry under
    /// field 2, and the codec decodes it through EmitterStatus.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::Vellevan.Drivers.Msgs.EmitterStatus> _repeated_emitters_codec
        = pb::FieldCodec.ForMessage(18, global::Vellevan.Drivers.Msgs.EmitterStatus.Parser);
    /// <summary>
    /// Readonly, with only a getter exposed, so callers add, remove or clear entries on this one
    /// list instead of assigning a new one.
    /// </summary>
    private readonly pbc::RepeatedField<global::Vellevan.Drivers.Msgs.EmitterStatus> emitters_ = new pbc::RepeatedField<global::Vellevan.Drivers.Msgs.EmitterStatus>();
    /// <summary>
    /// Emitters
    /// </summary>
    public pbc::RepeatedField<global::Vellevan.Drivers.Msgs.EmitterStatus> Emitters {
      get { return emitters_; }
    }


    public static pb::MessageParser<EmitterStatusList> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::Vellevan.Drivers.Msgs.Bluecomm200Reflection.Descriptor.MessageTypes[2]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public EmitterStatusList() {
    }

    /// <summary>
    /// The list is copied with RepeatedField.Clone and the header is cloned, so the new instance
    /// holds its own list object.
    /// </summary>
    public EmitterStatusList(EmitterStatusList other) : this() {
      header_ = other.header_ != null ? other.header_.Clone() : null;
      emitters_ = other.emitters_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public EmitterStatusList Clone() {
      return new EmitterStatusList(this);
    }

    public override bool Equals(object other) {
      return Equals(other as EmitterStatusList);
    }

    public bool Equals(EmitterStatusList other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(Header, other.Header)) return false;
      // RepeatedField equality compares element by element in order, so the same entries in a
      // different order are not equal.
      if(!emitters_.Equals(other.emitters_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      // Hashed even when empty, unlike the scalar fields, because the list field itself is never
      // null.
      hash ^= emitters_.GetHashCode();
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
      if (header_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      // Writes one tagged entry per element, in list order; an empty list writes nothing.
      emitters_.WriteTo(ref output, _repeated_emitters_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (header_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      // Adds, for each element, its tag byte, its length prefix and its encoded body.
      size += emitters_.CalculateSize(_repeated_emitters_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    public void MergeFrom(EmitterStatusList other) {
      if (other == null) {
        return;
      }
      if (other.header_ != null) {
        if (header_ == null) {
          Header = new global::Vellevan.Msgs.Common.Header();
        }
        Header.MergeFrom(other.Header);
      }
      // Appends other's entries after the existing ones instead of replacing them. For example,
      // merging 2 entries into a list of 3 gives 5.
      emitters_.Add(other.emitters_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (header_ == null) {
              Header = new global::Vellevan.Msgs.Common.Header();
            }
            input.ReadMessage(Header);
            break;
          }
          case 18: {
            // Decodes the entry at the current position and appends it, so entries end up in the
            // order they appear on the wire.
            emitters_.AddEntriesFrom(ref input, _repeated_emitters_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// adjusts power emitters
  /// </summary>
  public sealed class EmitterPower : pb::IMessage<EmitterPower>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser for EmitterPower, which EmitterPowerList's codec uses to decode each element.
    /// </summary>
    private static readonly pb::MessageParser<EmitterPower> _parser = new pb::MessageParser<EmitterPower>(() => new EmitterPower());
    private pb::UnknownFieldSet _unknownFields;

    public const int EmitterIdFieldNumber = 1;
    private int emitterId_;
    /// <summary>
    /// Sent with tag 8. An id of 0 is omitted on the wire and reads back as 0.
    /// </summary>
    public int EmitterId {
      get { return emitterId_; }
      set {
        emitterId_ = value;
      }
    }

    public const int PowerLevelFieldNumber = 2;
    private int powerLevel_;
    /// <summary>
    /// Power level [0 - 15 ]
    /// </summary>
    public int PowerLevel {
      get { return powerLevel_; }
      set {
        powerLevel_ = value;
      }
    }


    public static pb::MessageParser<EmitterPower> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 3 in the shared descriptor's message list.
      get { return global::Vellevan.Drivers.Msgs.Bluecomm200Reflection.Descriptor.MessageTypes[3]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public EmitterPower() {
    }

    public EmitterPower(EmitterPower other) : this() {
      emitterId_ = other.emitterId_;
      powerLevel_ = other.powerLevel_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public EmitterPower Clone() {
      return new EmitterPower(this);
    }

    public override bool Equals(object other) {
      return Equals(other as EmitterPower);
    }

    public bool Equals(EmitterPower other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (EmitterId != other.EmitterId) return false;
      if (PowerLevel != other.PowerLevel) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// For example, EmitterId = 2 and PowerLevel = 7 give 1 ^ 2 ^ 7 = 4.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      if (EmitterId != 0) hash ^= EmitterId.GetHashCode();
      if (PowerLevel != 0) hash ^= PowerLevel.GetHashCode();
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
    /// <summary>
    /// An entry with EmitterId = 0 and PowerLevel = 0 encodes to no bytes at all, apart from any
    /// unknown fields.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (EmitterId != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(EmitterId);
      }
      if (PowerLevel != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(PowerLevel);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// For example, EmitterId = 2 and PowerLevel = 7 each take a 1-byte tag plus a 1-byte varint, 4
    /// bytes in total.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (EmitterId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(EmitterId);
      }
      if (PowerLevel != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PowerLevel);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Because zero values are skipped, merging cannot lower PowerLevel to 0; assign the property
    /// directly to do that.
    /// </summary>
    public void MergeFrom(EmitterPower other) {
      if (other == null) {
        return;
      }
      if (other.EmitterId != 0) {
        EmitterId = other.EmitterId;
      }
      if (other.PowerLevel != 0) {
        PowerLevel = other.PowerLevel;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            EmitterId = input.ReadInt32();
            break;
          }
          case 16: {
            PowerLevel = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Carries an optional Header, a destination id and an ordered sequence of EmitterPower entries.
  /// </summary>
  public sealed class EmitterPowerList : pb::IMessage<EmitterPowerList>, pb::IBufferMessage {
    private static readonly pb::MessageParser<EmitterPowerList> _parser = new pb::MessageParser<EmitterPowerList>(() => new EmitterPowerList());
    private pb::UnknownFieldSet _unknownFields;

    public const int HeaderFieldNumber = 1;
    private global::Vellevan.Msgs.Common.Header header_;
    public Vellevan.Msgs.Common.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    public const int DestIdFieldNumber = 2;
    /// <summary>
    /// Field 2, tag 16; a value of 0 is omitted from the output and excluded from the hash.
    /// </summary>
    private int destId_;
    /// <summary>
    /// op-decode serial port id
    /// </summary>
    public int DestId {
      get { return destId_; }
      set {
        destId_ = value;
      }
    }

    public const int EmittersFieldNumber = 3;
    /// <summary>
    /// Tag 26 = 3 &lt;&lt; 3 | 2: each EmitterPower entry is written as a separate length-delimited
    /// field 3.
    /// </summary>
    private static readonly pb::FieldCodec<global::Vellevan.Drivers.Msgs.EmitterPower> _repeated_emitters_codec
        = pb::FieldCodec.ForMessage(26, global::Vellevan.Drivers.Msgs.EmitterPower.Parser);
    private readonly pbc::RepeatedField<global::Vellevan.Drivers.Msgs.EmitterPower> emitters_ = new pbc::RepeatedField<global::Vellevan.Drivers.Msgs.EmitterPower>();
    /// <summary>
    /// Emitters sequence
    /// </summary>
    public pbc::RepeatedField<global::Vellevan.Drivers.Msgs.EmitterPower> Emitters {
      get { return emitters_; }
    }


    public static pb::MessageParser<EmitterPowerList> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 4, the last entry in the shared descriptor's message list.
      get { return global::Vellevan.Drivers.Msgs.Bluecomm200Reflection.Descriptor.MessageTypes[4]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public EmitterPowerList() {
    }

    /// <summary>
    /// Copies DestId by value and clones both the header and the emitter list.
    /// </summary>
    public EmitterPowerList(EmitterPowerList other) : this() {
      header_ = other.header_ != null ? other.header_.Clone() : null;
      destId_ = other.destId_;
      emitters_ = other.emitters_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public EmitterPowerList Clone() {
      return new EmitterPowerList(this);
    }

    public override bool Equals(object other) {
      return Equals(other as EmitterPowerList);
    }

    /// <summary>
    /// Header, DestId, the ordered emitter list and the unknown fields must all match for two lists
    /// to be equal.
    /// </summary>
    public bool Equals(EmitterPowerList other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(Header, other.Header)) return false;
      if (DestId != other.DestId) return false;
      if(!emitters_.Equals(other.emitters_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      if (DestId != 0) hash ^= DestId.GetHashCode();
      hash ^= emitters_.GetHashCode();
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
    /// <summary>
    /// Writes the header, then DestId, then one entry per emitter, in ascending field number.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (header_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      if (DestId != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(DestId);
      }
      emitters_.WriteTo(ref output, _repeated_emitters_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Mirrors InternalWriteTo. The header and DestId are counted only when present or non-zero,
    /// while the list is always asked for its size, which is 0 when it is empty.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (header_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      if (DestId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DestId);
      }
      size += emitters_.CalculateSize(_repeated_emitters_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Header and DestId follow the usual merge rules, while the emitter entries are appended after
    /// the current ones.
    /// </summary>
    public void MergeFrom(EmitterPowerList other) {
      if (other == null) {
        return;
      }
      if (other.header_ != null) {
        if (header_ == null) {
          Header = new global::Vellevan.Msgs.Common.Header();
        }
        Header.MergeFrom(other.Header);
      }
      if (other.DestId != 0) {
        DestId = other.DestId;
      }
      emitters_.Add(other.emitters_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Tags 10, 16 and 26 are handled. Repeated 26 entries accumulate, while a repeated 16
    /// overwrites DestId with the last value read.
    /// </summary>
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (header_ == null) {
              Header = new global::Vellevan.Msgs.Common.Header();
            }
            input.ReadMessage(Header);
            break;
          }
          case 16: {
            DestId = input.ReadInt32();
            break;
          }
          case 26: {
            emitters_.AddEntriesFrom(ref input, _repeated_emitters_codec);
            break;
          }
        }
      }
    }

  }

}
#endregion
