/*
 * Defines two protobuf message classes, OpticalStatus and EmitterStatus, which hold integer and
 * double readings (OpticalStatus also carries a nested Header) and convert them to and from the
 * protobuf binary wire format. Both classes follow the same path: the static Parser builds an
 * empty instance and fills it through InternalMergeFrom, while WriteTo hands off to
 * InternalWriteTo, whose output length CalculateSize has to predict exactly. Fields holding zero,
 * or a null Header, are skipped when writing, hashing and merging, so zero and absent look the
 * same on the wire. Tags the switch does not recognise are kept in _unknownFields and written back
 * out, so they survive a parse-then-write round trip.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Vellevan.Drivers.Msgs
{
    /// <summary>
    /// Message with a nested Header plus thirteen scalar readings on field numbers 2 through 14.
    /// Equality, hashing, sizing, writing and both merges visit the fields in the same field-number
    /// order.
    /// </summary>
    public sealed class OpticalStatus : IMessage<OpticalStatus>, IEquatable<OpticalStatus>, IDeepCloneable<OpticalStatus>, IBufferMessage
    {
        /// <summary>
        /// Shared static parser. Its factory lambda gives each parse a fresh empty OpticalStatus to
        /// fill, so parsed instances never share state.
        /// </summary>
        private static readonly MessageParser<OpticalStatus> _parser = new MessageParser<OpticalStatus>(() => new OpticalStatus());
        /// <summary>
        /// Holds fields read from the wire whose tags the switch in InternalMergeFrom does not
        /// know. It stays null until the first such field arrives, which is why writing, sizing and
        /// hashing check for null before using it.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        /// <summary>
        /// Each field number, shifted left three bits and combined with a wire type, gives the tag
        /// literal used in InternalWriteTo and InternalMergeFrom. For example, field 1 with wire
        /// type 2 (length-delimited) gives 1&lt;&lt;3|2 = 10.
        /// </summary>
        public const int HeaderFieldNumber = 1;
        /// <summary>
        /// Null means absent: a null Header is not written, adds nothing to the size and is left
        /// out of the hash.
        /// </summary>
        private global::Vellevan.Msgs.Common.Header header_;
        public const int IdFieldNumber = 2;
        private int id_;
        public const int StateFieldNumber = 3;
        private int state_;
        public const int TransmissionBandFieldNumber = 4;
        private int transmissionBand_;
        public const int ReceptionBandFieldNumber = 5;
        private int receptionBand_;
        public const int SentThroughputFieldNumber = 6;
        /// <summary>
        /// Doubles are encoded as fixed 64-bit values, so each nonzero one costs a 1-byte tag plus
        /// 8 bytes whatever its magnitude.
        /// </summary>
        private double sentThroughput_;
        public const int ReceivedThroughputFieldNumber = 7;
        private double receivedThroughput_;
        public const int CorrelationValueFieldNumber = 8;
        private int correlationValue_;
        public const int HousingHumidityFieldNumber = 9;
        private double housingHumidity_;
        public const int HousingTemperatureFieldNumber = 10;
        private double housingTemperature_;
        public const int SystemVoltageFieldNumber = 11;
        private double systemVoltage_;
        /// <summary>
        /// These int32 fields are written as varints, so a value from 1 to 127 takes one byte after
        /// its tag.
        /// </summary>
        public const int TdmaModeFieldNumber = 12;
        private int tdmaMode_;
        public const int FecCorrectsFieldNumber = 13;
        private int fecCorrects_;
        public const int FecErrorsFieldNumber = 14;
        private int fecErrors_;

        [DebuggerNonUserCode]
        public static MessageParser<OpticalStatus> Parser { get { return _parser; } }

        /// <summary>
        /// Index 0 picks the first message type listed by the file descriptor on
        /// Bluecomm200Reflection. JsonFormatter and reflection read field names from this
        /// descriptor, so the index must match this message's position in that list.
        /// </summary>
        [DebuggerNonUserCode]
        public static MessageDescriptor Descriptor { get { return Bluecomm200Reflection.Descriptor.MessageTypes[0]; } }

        [DebuggerNonUserCode]
        MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

        /// <summary>
        /// All fields start at their defaults (0, a null Header, no unknown fields), which is the
        /// state that serializes to zero bytes.
        /// </summary>
        [DebuggerNonUserCode]
        public OpticalStatus()
        {
        }

        /// <summary>
        /// Deep copy: the Header is cloned rather than shared, so changing the copy's Header leaves
        /// the source alone. Scalars are value copies, and the unknown fields go through
        /// UnknownFieldSet.Clone.
        /// </summary>
        [DebuggerNonUserCode]
        public OpticalStatus(OpticalStatus other) : this()
        {
            // The null check keeps an absent Header absent in the copy instead of calling Clone on
            // null.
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
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// Returns an independent copy built by the copy constructor, as IDeepCloneable asks for.
        /// </summary>
        [DebuggerNonUserCode]
        public OpticalStatus Clone()
        {
            return new OpticalStatus(this);
        }

        /// <summary>
        /// The setter stores the given object by reference, with no copy and no null check. Later
        /// changes to that Header object therefore show up in this message, and assigning null
        /// makes the header absent again.
        /// </summary>
        [DebuggerNonUserCode]
        public global::Vellevan.Msgs.Common.Header Header
        {
            get { return header_; }
            set { header_ = value; }
        }

        /// <summary>
        /// Plain scalar accessors with no range checks. Setting 0 makes the field absent on the
        /// wire, since the writer skips zeros.
        /// </summary>
        [DebuggerNonUserCode]
        public int Id
        {
            get { return id_; }
            set { id_ = value; }
        }

        [DebuggerNonUserCode]
        public int State
        {
            get { return state_; }
            set { state_ = value; }
        }

        [DebuggerNonUserCode]
        public int TransmissionBand
        {
            get { return transmissionBand_; }
            set { transmissionBand_ = value; }
        }

        [DebuggerNonUserCode]
        public int ReceptionBand
        {
            get { return receptionBand_; }
            set { receptionBand_ = value; }
        }

        /// <summary>
        /// Any double is accepted, including NaN or infinity. Only a value that compares equal to
        /// 0D is left off the wire.
        /// </summary>
        [DebuggerNonUserCode]
        public double SentThroughput
        {
            get { return sentThroughput_; }
            set { sentThroughput_ = value; }
        }

        [DebuggerNonUserCode]
        public double ReceivedThroughput
        {
            get { return receivedThroughput_; }
            set { receivedThroughput_ = value; }
        }

        [DebuggerNonUserCode]
        public int CorrelationValue
        {
            get { return correlationValue_; }
            set { correlationValue_ = value; }
        }

        [DebuggerNonUserCode]
        public double HousingHumidity
        {
            get { return housingHumidity_; }
            set { housingHumidity_ = value; }
        }

        [DebuggerNonUserCode]
        public double HousingTemperature
        {
            get { return housingTemperature_; }
            set { housingTemperature_ = value; }
        }

        [DebuggerNonUserCode]
        public double SystemVoltage
        {
            get { return systemVoltage_; }
            set { systemVoltage_ = value; }
        }

        [DebuggerNonUserCode]
        public int TdmaMode
        {
            get { return tdmaMode_; }
            set { tdmaMode_ = value; }
        }

        [DebuggerNonUserCode]
        public int FecCorrects
        {
            get { return fecCorrects_; }
            set { fecCorrects_ = value; }
        }

        [DebuggerNonUserCode]
        public int FecErrors
        {
            get { return fecErrors_; }
            set { fecErrors_ = value; }
        }

        /// <summary>
        /// The as-cast turns null, or any argument that is not an OpticalStatus, into null, and the
        /// typed overload answers null with false.
        /// </summary>
        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as OpticalStatus);
        }

        /// <summary>
        /// Compares field by field in field-number order and returns at the first mismatch. Header
        /// uses object.Equals, so two null headers match, while a null header against a non-null
        /// one does not.
        /// </summary>
        [DebuggerNonUserCode]
        public bool Equals(OpticalStatus other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (!object.Equals(Header, other.Header)) return false;
            if (Id != other.Id) return false;
            if (State != other.State) return false;
            if (TransmissionBand != other.TransmissionBand) return false;
            if (ReceptionBand != other.ReceptionBand) return false;
            // Doubles are compared by their 64-bit patterns rather than with ==, so two NaNs with
            // identical bits count as equal and Equals stays reflexive for NaN readings.
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SentThroughput, other.SentThroughput)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ReceivedThroughput, other.ReceivedThroughput)) return false;
            if (CorrelationValue != other.CorrelationValue) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(HousingHumidity, other.HousingHumidity)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(HousingTemperature, other.HousingTemperature)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SystemVoltage, other.SystemVoltage)) return false;
            if (TdmaMode != other.TdmaMode) return false;
            if (FecCorrects != other.FecCorrects) return false;
            if (FecErrors != other.FecErrors) return false;
            // Unknown fields take part in equality, so two messages with the same known values but
            // different unrecognised tags are unequal.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Starts at 1 and XORs in the hash of each nonzero field, so zero fields add nothing,
        /// matching the writer's rule for absence. XOR ignores order and cancels equal values: Id =
        /// 5 and State = 5 give 1 ^ 5 ^ 5 = 1. Equals still tells such messages apart.
        /// </summary>
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            int hash = 1;
            if (header_ != null) hash ^= Header.GetHashCode();
            if (Id != 0) hash ^= Id.GetHashCode();
            if (State != 0) hash ^= State.GetHashCode();
            if (TransmissionBand != 0) hash ^= TransmissionBand.GetHashCode();
            if (ReceptionBand != 0) hash ^= ReceptionBand.GetHashCode();
            // Nonzero doubles are hashed from their bit pattern, in line with the bitwise
            // comparison in Equals.
            if (SentThroughput != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SentThroughput);
            if (ReceivedThroughput != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ReceivedThroughput);
            if (CorrelationValue != 0) hash ^= CorrelationValue.GetHashCode();
            if (HousingHumidity != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(HousingHumidity);
            if (HousingTemperature != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(HousingTemperature);
            if (SystemVoltage != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SystemVoltage);
            if (TdmaMode != 0) hash ^= TdmaMode.GetHashCode();
            if (FecCorrects != 0) hash ^= FecCorrects.GetHashCode();
            if (FecErrors != 0) hash ^= FecErrors.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Produces diagnostic JSON text through the protobuf JsonFormatter, using the descriptor
        /// for field names.
        /// </summary>
        [DebuggerNonUserCode]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        /// <summary>
        /// Entry point for stream output. WriteRawMessage calls back into
        /// IBufferMessage.InternalWriteTo below, so all encoding rules live there.
        /// </summary>
        [DebuggerNonUserCode]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Writes each non-default field in ascending field-number order as a one-byte tag followed
        /// by its value, then any unknown fields. Every tag fits in one byte because field numbers
        /// stay at or below 15: FecErrors is field 14 with varint wire type 0, so its tag is
        /// 14&lt;&lt;3|0 = 112. CalculateSize must count exactly the same fields and bytes, or a
        /// length prefix built from it would not match what is written.
        /// </summary>
        [DebuggerNonUserCode]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (header_ != null)
            {
                // Tag 10 is field 1 with wire type 2. WriteMessage writes the Header's byte
                // length, then its bytes.
                output.WriteRawTag(10);
                output.WriteMessage(Header);
            }
            if (Id != 0)
            {
                output.WriteRawTag(16);
                output.WriteInt32(Id);
            }
            if (State != 0)
            {
                output.WriteRawTag(24);
                output.WriteInt32(State);
            }
            if (TransmissionBand != 0)
            {
                output.WriteRawTag(32);
                output.WriteInt32(TransmissionBand);
            }
            if (ReceptionBand != 0)
            {
                output.WriteRawTag(40);
                output.WriteInt32(ReceptionBand);
            }
            if (SentThroughput != 0D)
            {
                // Tag 49 = 6<<3|1: wire type 1 marks a fixed 64-bit value, which WriteDouble emits
                // as 8 little-endian bytes.
                output.WriteRawTag(49);
                output.WriteDouble(SentThroughput);
            }
            if (ReceivedThroughput != 0D)
            {
                output.WriteRawTag(57);
                output.WriteDouble(ReceivedThroughput);
            }
            if (CorrelationValue != 0)
            {
                output.WriteRawTag(64);
                output.WriteInt32(CorrelationValue);
            }
            if (HousingHumidity != 0D)
            {
                output.WriteRawTag(73);
                output.WriteDouble(HousingHumidity);
            }
            if (HousingTemperature != 0D)
            {
                output.WriteRawTag(81);
                output.WriteDouble(HousingTemperature);
            }
            if (SystemVoltage != 0D)
            {
                output.WriteRawTag(89);
                output.WriteDouble(SystemVoltage);
            }
            if (TdmaMode != 0)
            {
                output.WriteRawTag(96);
                output.WriteInt32(TdmaMode);
            }
            if (FecCorrects != 0)
            {
                output.WriteRawTag(104);
                output.WriteInt32(FecCorrects);
            }
            if (FecErrors != 0)
            {
                output.WriteRawTag(112);
                output.WriteInt32(FecErrors);
            }
            // Unknown fields are appended after the known ones, so tags this class does not
            // recognise are carried through a parse-then-write cycle.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Mirrors InternalWriteTo field by field: 1 tag byte per present field plus the value's
        /// size. Int32 values use varint length, so Id = 300 takes 2 bytes and the field costs 3.
        /// Any negative int32 is sign-extended to 10 bytes and costs 11.
        /// </summary>
        [DebuggerNonUserCode]
        public int CalculateSize()
        {
            int size = 0;
            // An embedded message costs its length-prefix varint plus its own size, both of which
            // ComputeMessageSize works out.
            if (header_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Header);
            if (Id != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Id);
            if (State != 0) size += 1 + CodedOutputStream.ComputeInt32Size(State);
            if (TransmissionBand != 0) size += 1 + CodedOutputStream.ComputeInt32Size(TransmissionBand);
            if (ReceptionBand != 0) size += 1 + CodedOutputStream.ComputeInt32Size(ReceptionBand);
            if (SentThroughput != 0D) size += 1 + 8;
            if (ReceivedThroughput != 0D) size += 1 + 8;
            if (CorrelationValue != 0) size += 1 + CodedOutputStream.ComputeInt32Size(CorrelationValue);
            if (HousingHumidity != 0D) size += 1 + 8;
            if (HousingTemperature != 0D) size += 1 + 8;
            if (SystemVoltage != 0D) size += 1 + 8;
            if (TdmaMode != 0) size += 1 + CodedOutputStream.ComputeInt32Size(TdmaMode);
            if (FecCorrects != 0) size += 1 + CodedOutputStream.ComputeInt32Size(FecCorrects);
            if (FecErrors != 0) size += 1 + CodedOutputStream.ComputeInt32Size(FecErrors);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        /// <summary>
        /// Overlays other onto this message. Nonzero scalars overwrite, and zero scalars leave the
        /// current value in place, so a merge can never reset a field to 0. A null other does
        /// nothing.
        /// </summary>
        [DebuggerNonUserCode]
        public void MergeFrom(OpticalStatus other)
        {
            if (other == null) return;
            // A present Header is merged into the existing one rather than replacing it. One is
            // created first when this message has none, so the result never holds other's Header
            // object itself.
            if (other.header_ != null)
            {
                if (header_ == null)
                {
                    Header = new global::Vellevan.Msgs.Common.Header();
                }
                Header.MergeFrom(other.Header);
            }
            if (other.Id != 0) Id = other.Id;
            if (other.State != 0) State = other.State;
            if (other.TransmissionBand != 0) TransmissionBand = other.TransmissionBand;
            if (other.ReceptionBand != 0) ReceptionBand = other.ReceptionBand;
            if (other.SentThroughput != 0D) SentThroughput = other.SentThroughput;
            if (other.ReceivedThroughput != 0D) ReceivedThroughput = other.ReceivedThroughput;
            if (other.CorrelationValue != 0) CorrelationValue = other.CorrelationValue;
            if (other.HousingHumidity != 0D) HousingHumidity = other.HousingHumidity;
            if (other.HousingTemperature != 0D) HousingTemperature = other.HousingTemperature;
            if (other.SystemVoltage != 0D) SystemVoltage = other.SystemVoltage;
            if (other.TdmaMode != 0) TdmaMode = other.TdmaMode;
            if (other.FecCorrects != 0) FecCorrects = other.FecCorrects;
            if (other.FecErrors != 0) FecErrors = other.FecErrors;
            // Unknown fields from both sides are combined through UnknownFieldSet.MergeFrom, and
            // the result replaces this message's set.
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Parses from a stream into this instance. ReadRawMessage drives InternalMergeFrom below,
        /// so fields already set stay as they are unless the input carries them.
        /// </summary>
        [DebuggerNonUserCode]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads tags until ReadTag returns 0, which marks the end of the current message or input.
        /// A repeated scalar tag overwrites the earlier value, so the last one wins, while a
        /// repeated tag 10 merges into the existing Header. Any other tag goes to the default
        /// branch and is kept as an unknown field. This includes a known field number sent with an
        /// unexpected wire type, such as 18 (field 2, wire type 2).
        /// </summary>
        [DebuggerNonUserCode]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    case 10:
                        if (header_ == null)
                        {
                            Header = new global::Vellevan.Msgs.Common.Header();
                        }
                        input.ReadMessage(Header);
                        break;
                    case 16:
                        Id = input.ReadInt32();
                        break;
                    case 24:
                        State = input.ReadInt32();
                        break;
                    case 32:
                        TransmissionBand = input.ReadInt32();
                        break;
                    case 40:
                        ReceptionBand = input.ReadInt32();
                        break;
                    case 49:
                        SentThroughput = input.ReadDouble();
                        break;
                    case 57:
                        ReceivedThroughput = input.ReadDouble();
                        break;
                    case 64:
                        CorrelationValue = input.ReadInt32();
                        break;
                    case 73:
                        HousingHumidity = input.ReadDouble();
                        break;
                    case 81:
                        HousingTemperature = input.ReadDouble();
                        break;
                    case 89:
                        SystemVoltage = input.ReadDouble();
                        break;
                    case 96:
                        TdmaMode = input.ReadInt32();
                        break;
                    case 104:
                        FecCorrects = input.ReadInt32();
                        break;
                    case 112:
                        FecErrors = input.ReadInt32();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Flat message of three int32 and two double readings on fields 1 to 5, with no nested
    /// message. Its copy constructor and MergeFrom therefore need no nested copy or merge steps;
    /// otherwise it uses the same encoding rules as OpticalStatus.
    /// </summary>
    public sealed class EmitterStatus : IMessage<EmitterStatus>, IEquatable<EmitterStatus>, IDeepCloneable<EmitterStatus>, IBufferMessage
    {
        /// <summary>
        /// As with OpticalStatus, each parse starts from a new empty instance made by this factory.
        /// </summary>
        private static readonly MessageParser<EmitterStatus> _parser = new MessageParser<EmitterStatus>(() => new EmitterStatus());
        private UnknownFieldSet _unknownFields;

        public const int EmitterIdFieldNumber = 1;
        private int emitterId_;
        public const int PowerLevelFieldNumber = 2;
        private int powerLevel_;
        public const int SourceIdFieldNumber = 3;
        private int sourceId_;
        public const int PcbTemperatureFieldNumber = 4;
        private double pcbTemperature_;
        public const int LedTemperatureFieldNumber = 5;
        private double ledTemperature_;

        [DebuggerNonUserCode]
        public static MessageParser<EmitterStatus> Parser { get { return _parser; } }

        /// <summary>
        /// Index 1 selects the second message type in the file descriptor on Bluecomm200Reflection.
        /// It has to match this message's position in that list, as index 0 does for OpticalStatus.
        /// </summary>
        [DebuggerNonUserCode]
        public static MessageDescriptor Descriptor { get { return Bluecomm200Reflection.Descriptor.MessageTypes[1]; } }

        [DebuggerNonUserCode]
        MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

        [DebuggerNonUserCode]
        public EmitterStatus()
        {
        }

        /// <summary>
        /// All fields are value types, so plain assignment gives an independent copy. Only the
        /// unknown field set goes through a clone call.
        /// </summary>
        [DebuggerNonUserCode]
        public EmitterStatus(EmitterStatus other) : this()
        {
            emitterId_ = other.emitterId_;
            powerLevel_ = other.powerLevel_;
            sourceId_ = other.sourceId_;
            pcbTemperature_ = other.pcbTemperature_;
            ledTemperature_ = other.ledTemperature_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public EmitterStatus Clone()
        {
            return new EmitterStatus(this);
        }

        [DebuggerNonUserCode]
        public int EmitterId
        {
            get { return emitterId_; }
            set { emitterId_ = value; }
        }

        [DebuggerNonUserCode]
        public int PowerLevel
        {
            get { return powerLevel_; }
            set { powerLevel_ = value; }
        }

        [DebuggerNonUserCode]
        public int SourceId
        {
            get { return sourceId_; }
            set { sourceId_ = value; }
        }

        [DebuggerNonUserCode]
        public double PcbTemperature
        {
            get { return pcbTemperature_; }
            set { pcbTemperature_ = value; }
        }

        [DebuggerNonUserCode]
        public double LedTemperature
        {
            get { return ledTemperature_; }
            set { ledTemperature_ = value; }
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as EmitterStatus);
        }

        /// <summary>
        /// Same early-exit comparison as OpticalStatus: ints with !=, doubles by bit pattern, then
        /// unknown fields.
        /// </summary>
        [DebuggerNonUserCode]
        public bool Equals(EmitterStatus other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (EmitterId != other.EmitterId) return false;
            if (PowerLevel != other.PowerLevel) return false;
            if (SourceId != other.SourceId) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(PcbTemperature, other.PcbTemperature)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(LedTemperature, other.LedTemperature)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            // XOR of nonzero field hashes seeded with 1, so an all-zero message with no unknown
            // fields hashes to 1.
            int hash = 1;
            if (EmitterId != 0) hash ^= EmitterId.GetHashCode();
            if (PowerLevel != 0) hash ^= PowerLevel.GetHashCode();
            if (SourceId != 0) hash ^= SourceId.GetHashCode();
            if (PcbTemperature != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(PcbTemperature);
            if (LedTemperature != 0D) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(LedTemperature);
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Tags: 8 = 1&lt;&lt;3|0 for the EmitterId varint, 16 and 24 for fields 2 and 3, and 33 =
        /// 4&lt;&lt;3|1 and 41 = 5&lt;&lt;3|1 for the two fixed64 doubles. Zero values are skipped,
        /// so an all-zero message with no unknown fields writes no bytes at all.
        /// </summary>
        [DebuggerNonUserCode]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (EmitterId != 0)
            {
                output.WriteRawTag(8);
                output.WriteInt32(EmitterId);
            }
            if (PowerLevel != 0)
            {
                output.WriteRawTag(16);
                output.WriteInt32(PowerLevel);
            }
            if (SourceId != 0)
            {
                output.WriteRawTag(24);
                output.WriteInt32(SourceId);
            }
            if (PcbTemperature != 0D)
            {
                output.WriteRawTag(33);
                output.WriteDouble(PcbTemperature);
            }
            if (LedTemperature != 0D)
            {
                output.WriteRawTag(41);
                output.WriteDouble(LedTemperature);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Must stay in step with InternalWriteTo. For example, EmitterId = 1, PowerLevel = -1 and
        /// PcbTemperature = 20.5 give (1+1) + (1+10) + (1+8) = 22 bytes.
        /// </summary>
        [DebuggerNonUserCode]
        public int CalculateSize()
        {
            int size = 0;
            if (EmitterId != 0) size += 1 + CodedOutputStream.ComputeInt32Size(EmitterId);
            if (PowerLevel != 0) size += 1 + CodedOutputStream.ComputeInt32Size(PowerLevel);
            if (SourceId != 0) size += 1 + CodedOutputStream.ComputeInt32Size(SourceId);
            if (PcbTemperature != 0D) size += 1 + 8;
            if (LedTemperature != 0D) size += 1 + 8;
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        /// <summary>
        /// Nonzero fields of other overwrite this message's fields. Zeros count as absent and leave
        /// the current values, and a null other does nothing.
        /// </summary>
        [DebuggerNonUserCode]
        public void MergeFrom(EmitterStatus other)
        {
            if (other == null) return;
            if (other.EmitterId != 0) EmitterId = other.EmitterId;
            if (other.PowerLevel != 0) PowerLevel = other.PowerLevel;
            if (other.SourceId != 0) SourceId = other.SourceId;
            if (other.PcbTemperature != 0D) PcbTemperature = other.PcbTemperature;
            if (other.LedTemperature != 0D) LedTemperature = other.LedTemperature;
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads until tag 0. Unmatched tags go to the unknown field set, so InternalWriteTo writes
        /// them back later.
        /// </summary>
        [DebuggerNonUserCode]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    case 8:
                        EmitterId = input.ReadInt32();
                        break;
                    case 16:
                        PowerLevel = input.ReadInt32();
                        break;
                    case 24:
                        SourceId = input.ReadInt32();
                        break;
                    // Case 33 only matches field 4 sent as fixed64. The same field sent under a
                    // different wire type ends up in the unknown fields instead of PcbTemperature.
                    case 33:
                        PcbTemperature = input.ReadDouble();
                        break;
                    case 41:
                        LedTemperature = input.ReadDouble();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }
}
