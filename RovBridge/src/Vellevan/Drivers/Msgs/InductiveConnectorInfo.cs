/*
 * Defines two protobuf message classes and the static holder that builds their shared file
 * descriptor from an embedded serialized descriptor. InductiveConnectorStatus carries eight
 * boolean flags. InductiveConnectorInfo carries four float readings, an optional Header and an
 * embedded InductiveConnectorStatus. Each message's static Descriptor indexes into the holder's
 * MessageTypes, and reading the holder runs its static constructor first. Writing goes WriteTo,
 * then WriteRawMessage, then InternalWriteTo; parsing goes MergeFrom(CodedInputStream), then
 * ReadRawMessage, then InternalMergeFrom. Both paths follow proto3 rules: fields at their default
 * value are not written, and unrecognized fields are kept in _unknownFields so they survive a
 * round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
namespace Vellevan.Drivers.Msgs
{

    /// <summary>Holder for reflection information generated from Vellevan/drivers/msgs/InductiveConnectorInfo.proto</summary>
    public static partial class InductiveConnectorInfoReflection
    {

        #region Descriptor
        /// <summary>File descriptor for Vellevan/drivers/msgs/InductiveConnectorInfo.proto</summary>
        public static pbr::FileDescriptor Descriptor
        {
            // Reading this property on first access runs the static constructor, which also forces
            // the Header descriptor it depends on to load before this one is built.
            get { return descriptor; }
        }
        /// <summary>
        /// Assigned only in the static constructor; FromGeneratedCode either returns a descriptor
        /// or throws, so it is not null once the class has initialized.
        /// </summary>
        private static pbr::FileDescriptor descriptor;

        static InductiveConnectorInfoReflection()
        {
            // The concatenated Base64 text is a serialized FileDescriptorProto that is decoded
            // only to be handed to FromGeneratedCode; its message order and field names must stay
            // in step with the type-info list and the classes below.
            byte[] descriptorData = global::System.Convert.FromBase64String(
                string.Concat(
                    "Ci5oeXJvL2RyaXZlcnMvbXNncy9JbmR1Y3RpdmVDb25uZWN0b3JJbmZvLnBy",
                    "b3RvEhFoeXJvLmRyaXZlcnMubXNncxodaHlyby9tc2dzL2NvbW1vbi9IZWFk",
                    "ZXIucHJvdG8i5gEKGEluZHVjdGl2ZUNvbm5lY3RvclN0YXR1cxIVCg1pbnB1",
                    "dF92b2x0YWdlGAEgASgIEhUKDWlucHV0X2N1cnJlbnQYAiABKAgSGwoTcHJp",
                    "bWFyeV90ZW1wZXJhdHVyZRgDIAEoCBIWCg5wcmltYXJ5X3N5c3RlbRgEIAEo",
                    "CBIWCg5vdXRwdXRfdm9sdGFnZRgFIAEoCBIWCg5vdXRwdXRfY3VycmVudBgG",
                    "IAEoCBIdChVzZWNvbmRhcnlfdGVtcGVyYXR1cmUYByABKAgSGAoQc2Vjb25k",
                    "YXJ5X3N5c3RlbRgIIAEoCCLnAQoWSW5kdWN0aXZlQ29ubmVjdG9ySW5mbxIo",
                    "CgZoZWFkZXIYASABKAsyGC5oeXJvLm1zZ3MuY29tbW9uLkhlYWRlchIXCg9w",
                    "cmltYXJ5X3ZvbHRhZ2UYAiABKAISFwoPcHJpbWFyeV9jdXJyZW50GAMgASgC",
                    "EhkKEXNlY29uZGFyeV92b2x0YWdlGAQgASgCEhkKEXNlY29uZGFyeV9jdXJy",
                    "ZW50GAUgASgCEjsKBnN0YXR1cxgGIAEoCzIrLmh5cm8uZHJpdmVycy5tc2dz",
                    "LkluZHVjdGl2ZUNvbm5lY3RvclN0YXR1c2IGcHJvdG8z"));
            // FromGeneratedCode links the decoded descriptor to its one dependency and binds each
            // message, in array order, to a CLR type, parser and property-name list. That order is
            // why InductiveConnectorStatus reads MessageTypes[0] and InductiveConnectorInfo reads
            // MessageTypes[1]. The names must match the C# properties for reflection-based access
            // such as ToString's JSON output.
            descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
                new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, },
                new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
                        new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InductiveConnectorStatus), global::Vellevan.Drivers.Msgs.InductiveConnectorStatus.Parser, new[]{ "InputVoltage", "InputCurrent", "PrimaryTemperature", "PrimarySystem", "OutputVoltage", "OutputCurrent", "SecondaryTemperature", "SecondarySystem" }, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InductiveConnectorInfo), global::Vellevan.Drivers.Msgs.InductiveConnectorInfo.Parser, new[]{ "Header", "PrimaryVoltage", "PrimaryCurrent", "SecondaryVoltage", "SecondaryCurrent", "Status" }, null, null, null)
                    }));
        }
        #endregion

    }
    #region Messages
    public sealed partial class InductiveConnectorStatus : pb::IMessage<InductiveConnectorStatus>, pb::IBufferMessage
    {
        /// <summary>
        /// One static parser serves all callers; its factory creates an empty instance that parsing
        /// then fills through MergeFrom.
        /// </summary>
        private static readonly pb::MessageParser<InductiveConnectorStatus> _parser = new pb::MessageParser<InductiveConnectorStatus>(() => new InductiveConnectorStatus());
        /// <summary>
        /// Holds fields from parsed input whose tags this class does not recognize; stays null
        /// until one is read, and is written back on serialization so such data is not lost in a
        /// parse-and-write round trip.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<InductiveConnectorStatus> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
            // Index 0 matches this type's position in the type-info array passed to
            // FromGeneratedCode.
            get { return global::Vellevan.Drivers.Msgs.InductiveConnectorInfoReflection.Descriptor.MessageTypes[0]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public InductiveConnectorStatus() {
            // Calls the partial OnConstruction hook so another part of this partial class can run
            // setup; if no part implements it, the call does nothing.
            OnConstruction();
        }

        partial void OnConstruction();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public InductiveConnectorStatus(InductiveConnectorStatus other) : this() {
            inputVoltage_ = other.inputVoltage_;
            inputCurrent_ = other.inputCurrent_;
            primaryTemperature_ = other.primaryTemperature_;
            primarySystem_ = other.primarySystem_;
            outputVoltage_ = other.outputVoltage_;
            outputCurrent_ = other.outputCurrent_;
            secondaryTemperature_ = other.secondaryTemperature_;
            secondarySystem_ = other.secondarySystem_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public InductiveConnectorStatus Clone() {
            return new InductiveConnectorStatus(this);
        }

        /// <summary>Field number for the "input_voltage" field.</summary>
        public const int InputVoltageFieldNumber = 1;
        /// <summary>
        /// Proto3 scalar: false is the default and counts as unset, so a false flag is never
        /// written, hashed or merged. This rule applies in the same way to all eight flags below.
        /// </summary>
        private bool inputVoltage_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool InputVoltage {
            get { return inputVoltage_; }
            set {
                inputVoltage_ = value;
            }
        }

        /// <summary>Field number for the "input_current" field.</summary>
        public const int InputCurrentFieldNumber = 2;
        private bool inputCurrent_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool InputCurrent {
            get { return inputCurrent_; }
            set {
                inputCurrent_ = value;
            }
        }

        /// <summary>Field number for the "primary_temperature" field.</summary>
        public const int PrimaryTemperatureFieldNumber = 3;
        private bool primaryTemperature_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool PrimaryTemperature {
            get { return primaryTemperature_; }
            set {
                primaryTemperature_ = value;
            }
        }

        /// <summary>Field number for the "primary_system" field.</summary>
        public const int PrimarySystemFieldNumber = 4;
        private bool primarySystem_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool PrimarySystem {
            get { return primarySystem_; }
            set {
                primarySystem_ = value;
            }
        }

        /// <summary>Field number for the "output_voltage" field.</summary>
        public const int OutputVoltageFieldNumber = 5;
        private bool outputVoltage_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool OutputVoltage {
            get { return outputVoltage_; }
            set {
                outputVoltage_ = value;
            }
        }

        /// <summary>Field number for the "output_current" field.</summary>
        public const int OutputCurrentFieldNumber = 6;
        private bool outputCurrent_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool OutputCurrent {
            get { return outputCurrent_; }
            set {
                outputCurrent_ = value;
            }
        }

        /// <summary>Field number for the "secondary_temperature" field.</summary>
        public const int SecondaryTemperatureFieldNumber = 7;
        private bool secondaryTemperature_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool SecondaryTemperature {
            get { return secondaryTemperature_; }
            set {
                secondaryTemperature_ = value;
            }
        }

        /// <summary>Field number for the "secondary_system" field.</summary>
        public const int SecondarySystemFieldNumber = 8;
        private bool secondarySystem_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool SecondarySystem {
            get { return secondarySystem_; }
            set {
                secondarySystem_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
            // The as-cast yields null for any other type, and the typed overload turns null into
            // false.
            return Equals(other as InductiveConnectorStatus);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(InductiveConnectorStatus other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            // Compares the fields in field-number order and stops at the first difference. Unknown
            // fields are compared too, so two messages with identical flags but different
            // unrecognized data are not equal.
            if (InputVoltage != other.InputVoltage) return false;
            if (InputCurrent != other.InputCurrent) return false;
            if (PrimaryTemperature != other.PrimaryTemperature) return false;
            if (PrimarySystem != other.PrimarySystem) return false;
            if (OutputVoltage != other.OutputVoltage) return false;
            if (OutputCurrent != other.OutputCurrent) return false;
            if (SecondaryTemperature != other.SecondaryTemperature) return false;
            if (SecondarySystem != other.SecondarySystem) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
            // Starts at 1 and XORs in only the flags that are true. Since true.GetHashCode() is 1,
            // each set flag flips the lowest bit. All flags false with no unknown fields gives 1;
            // InputVoltage alone gives 1 ^ 1 = 0; InputVoltage plus InputCurrent gives 1 again.
            // Equal messages still hash alike, which is what Equals requires.
            int hash = 1;
            if (InputVoltage != false) hash ^= InputVoltage.GetHashCode();
            if (InputCurrent != false) hash ^= InputCurrent.GetHashCode();
            if (PrimaryTemperature != false) hash ^= PrimaryTemperature.GetHashCode();
            if (PrimarySystem != false) hash ^= PrimarySystem.GetHashCode();
            if (OutputVoltage != false) hash ^= OutputVoltage.GetHashCode();
            if (OutputCurrent != false) hash ^= OutputCurrent.GetHashCode();
            if (SecondaryTemperature != false) hash ^= SecondaryTemperature.GetHashCode();
            if (SecondarySystem != false) hash ^= SecondarySystem.GetHashCode();
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
            // Produces diagnostic JSON through the descriptor's property names, which is why the
            // names given to FromGeneratedCode must match these properties.
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
            // Hands off to the buffer-based writer, which ends up in InternalWriteTo below.
            output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
            // Each tag is the field number shifted left three bits, OR wire type 0 (varint): field
            // 1 gives 8, field 2 gives 16, and so on up to field 8 giving 64. A false flag is
            // skipped entirely, so an all-false message writes nothing except any unknown fields.
            if (InputVoltage != false) {
                output.WriteRawTag(8);
                output.WriteBool(InputVoltage);
            }
            if (InputCurrent != false) {
                output.WriteRawTag(16);
                output.WriteBool(InputCurrent);
            }
            if (PrimaryTemperature != false) {
                output.WriteRawTag(24);
                output.WriteBool(PrimaryTemperature);
            }
            if (PrimarySystem != false) {
                output.WriteRawTag(32);
                output.WriteBool(PrimarySystem);
            }
            if (OutputVoltage != false) {
                output.WriteRawTag(40);
                output.WriteBool(OutputVoltage);
            }
            if (OutputCurrent != false) {
                output.WriteRawTag(48);
                output.WriteBool(OutputCurrent);
            }
            if (SecondaryTemperature != false) {
                output.WriteRawTag(56);
                output.WriteBool(SecondaryTemperature);
            }
            if (SecondarySystem != false) {
                output.WriteRawTag(64);
                output.WriteBool(SecondarySystem);
            }
            // Unknown fields are appended after all known fields, whatever their position was in
            // the parsed input.
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
            // Must mirror InternalWriteTo exactly, because the result is used to size buffers and
            // length prefixes. Each true flag costs one tag byte (tags below 128 fit in one varint
            // byte) plus one value byte, so three true flags give 6.
            int size = 0;
            if (InputVoltage != false) {
                size += 1 + 1;
            }
            if (InputCurrent != false) {
                size += 1 + 1;
            }
            if (PrimaryTemperature != false) {
                size += 1 + 1;
            }
            if (PrimarySystem != false) {
                size += 1 + 1;
            }
            if (OutputVoltage != false) {
                size += 1 + 1;
            }
            if (OutputCurrent != false) {
                size += 1 + 1;
            }
            if (SecondaryTemperature != false) {
                size += 1 + 1;
            }
            if (SecondarySystem != false) {
                size += 1 + 1;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(InductiveConnectorStatus other) {
            // A null source is ignored rather than throwing.
            if (other == null) {
                return;
            }
            // Only true values are copied, because a false source flag cannot be told apart from
            // an unset one. Merging can therefore turn a flag on but never off. Example: merging
            // {InputVoltage=true} into {InputCurrent=true} leaves both true.
            if (other.InputVoltage != false) {
                InputVoltage = other.InputVoltage;
            }
            if (other.InputCurrent != false) {
                InputCurrent = other.InputCurrent;
            }
            if (other.PrimaryTemperature != false) {
                PrimaryTemperature = other.PrimaryTemperature;
            }
            if (other.PrimarySystem != false) {
                PrimarySystem = other.PrimarySystem;
            }
            if (other.OutputVoltage != false) {
                OutputVoltage = other.OutputVoltage;
            }
            if (other.OutputCurrent != false) {
                OutputCurrent = other.OutputCurrent;
            }
            if (other.SecondaryTemperature != false) {
                SecondaryTemperature = other.SecondaryTemperature;
            }
            if (other.SecondarySystem != false) {
                SecondarySystem = other.SecondarySystem;
            }
            // The static call returns the combined unknown-field set, which replaces the current
            // reference.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
            // Parses into this existing instance, so fields that are already set and absent from
            // the input keep their values.
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
            uint tag;
            // ReadTag returns 0 at the end of the input or of the current length-limited
            // sub-message, which ends the loop.
            while ((tag = input.ReadTag()) != 0) {
                switch(tag) {
                    // Any tag not listed below is stored in _unknownFields instead of being
                    // rejected. This includes a known field number that arrives with an unexpected
                    // wire type, since that yields a different tag value.
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    // Tag 8 is field 1 as a varint. If a field appears more than once in the
                    // input, the last value read wins.
                    case 8: {
                        InputVoltage = input.ReadBool();
                        break;
                    }
                    case 16: {
                        InputCurrent = input.ReadBool();
                        break;
                    }
                    case 24: {
                        PrimaryTemperature = input.ReadBool();
                        break;
                    }
                    case 32: {
                        PrimarySystem = input.ReadBool();
                        break;
                    }
                    case 40: {
                        OutputVoltage = input.ReadBool();
                        break;
                    }
                    case 48: {
                        OutputCurrent = input.ReadBool();
                        break;
                    }
                    case 56: {
                        SecondaryTemperature = input.ReadBool();
                        break;
                    }
                    case 64: {
                        SecondarySystem = input.ReadBool();
                        break;
                    }
                }
            }
        }
    }

    public sealed partial class InductiveConnectorInfo : pb::IMessage<InductiveConnectorInfo>, pb::IBufferMessage
    {
        /// <summary>
        /// Parser whose factory supplies the empty instance into which input is merged.
        /// </summary>
        private static readonly pb::MessageParser<InductiveConnectorInfo> _parser = new pb::MessageParser<InductiveConnectorInfo>(() => new InductiveConnectorInfo());
        /// <summary>
        /// Unrecognized input fields, as in InductiveConnectorStatus; null until one is read.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<InductiveConnectorInfo> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
            // Index 1 because this type follows InductiveConnectorStatus in the type-info array,
            // so reordering that array would give this class the wrong descriptor.
            get { return global::Vellevan.Drivers.Msgs.InductiveConnectorInfoReflection.Descriptor.MessageTypes[1]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public InductiveConnectorInfo() {
            OnConstruction();
        }

        partial void OnConstruction();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public InductiveConnectorInfo(InductiveConnectorInfo other) : this() {
            // Nested messages are cloned rather than shared, so changing the copy's Header or
            // Status leaves the source untouched; a null reference stays null.
            header_ = other.header_ != null ? other.header_.Clone() : null;
            primaryVoltage_ = other.primaryVoltage_;
            primaryCurrent_ = other.primaryCurrent_;
            secondaryVoltage_ = other.secondaryVoltage_;
            secondaryCurrent_ = other.secondaryCurrent_;
            status_ = other.status_ != null ? other.status_.Clone() : null;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public InductiveConnectorInfo Clone() {
            return new InductiveConnectorInfo(this);
        }

        /// <summary>Field number for the "header" field.</summary>
        public const int HeaderFieldNumber = 1;
        /// <summary>
        /// Reference field: null means absent, and only a non-null Header is written, hashed or
        /// merged. The setter stores the instance as given, so the caller still shares it.
        /// </summary>
        private global::Vellevan.Msgs.Common.Header header_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Vellevan.Msgs.Common.Header Header {
            get { return header_; }
            set {
                header_ = value;
            }
        }

        /// <summary>Field number for the "primary_voltage" field.</summary>
        public const int PrimaryVoltageFieldNumber = 2;
        /// <summary>
        /// Proto3 float: 0 counts as unset and is not written. Negative zero also compares equal to
        /// 0F in the checks below, so it is dropped on write and reads back as positive zero.
        /// </summary>
        private float primaryVoltage_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public float PrimaryVoltage {
            get { return primaryVoltage_; }
            set {
                primaryVoltage_ = value;
            }
        }

        /// <summary>Field number for the "primary_current" field.</summary>
        public const int PrimaryCurrentFieldNumber = 3;
        private float primaryCurrent_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public float PrimaryCurrent {
            get { return primaryCurrent_; }
            set {
                primaryCurrent_ = value;
            }
        }

        /// <summary>Field number for the "secondary_voltage" field.</summary>
        public const int SecondaryVoltageFieldNumber = 4;
        private float secondaryVoltage_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public float SecondaryVoltage {
            get { return secondaryVoltage_; }
            set {
                secondaryVoltage_ = value;
            }
        }

        /// <summary>Field number for the "secondary_current" field.</summary>
        public const int SecondaryCurrentFieldNumber = 5;
        private float secondaryCurrent_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public float SecondaryCurrent {
            get { return secondaryCurrent_; }
            set {
                secondaryCurrent_ = value;
            }
        }

        /// <summary>Field number for the "status" field.</summary>
        public const int StatusFieldNumber = 6;
        /// <summary>
        /// Embedded flag set. As with Header, null means absent, and assigning stores the reference
        /// rather than a copy.
        /// </summary>
        private global::Vellevan.Drivers.Msgs.InductiveConnectorStatus status_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Vellevan.Drivers.Msgs.InductiveConnectorStatus Status {
            get { return status_; }
            set {
                status_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
            return Equals(other as InductiveConnectorInfo);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(InductiveConnectorInfo other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            // object.Equals handles null on either side and otherwise calls the nested message's
            // own Equals. Two absent headers are therefore equal, but an absent header and an
            // empty one are not.
            if (!object.Equals(Header, other.Header)) return false;
            // Floats are compared by bit pattern instead of with ==, so a NaN equals a NaN with
            // identical bits, while 0.0 and -0.0 are not equal.
            if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PrimaryVoltage, other.PrimaryVoltage)) return false;
            if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PrimaryCurrent, other.PrimaryCurrent)) return false;
            if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(SecondaryVoltage, other.SecondaryVoltage)) return false;
            if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(SecondaryCurrent, other.SecondaryCurrent)) return false;
            if (!object.Equals(Status, other.Status)) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
            // Same scheme as InductiveConnectorStatus: start at 1 and XOR in only fields that
            // differ from their default. Float hashes come from the same bitwise comparer used in
            // Equals, which keeps hashing consistent with equality.
            int hash = 1;
            if (header_ != null) hash ^= Header.GetHashCode();
            if (PrimaryVoltage != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PrimaryVoltage);
            if (PrimaryCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PrimaryCurrent);
            if (SecondaryVoltage != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(SecondaryVoltage);
            if (SecondaryCurrent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(SecondaryCurrent);
            if (status_ != null) hash ^= Status.GetHashCode();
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
                // Tag 10 is field 1 with wire type 2 (length-delimited); WriteMessage writes the
                // nested message's size as a varint followed by its bytes.
                output.WriteRawTag(10);
                output.WriteMessage(Header);
            }
            if (PrimaryVoltage != 0F) {
                // Floats use wire type 5 (fixed 32-bit): field 2 gives (2 << 3) | 5 = 21, and
                // fields 3 to 5 give 29, 37 and 45. Each tag is followed by exactly four
                // little-endian bytes.
                output.WriteRawTag(21);
                output.WriteFloat(PrimaryVoltage);
            }
            if (PrimaryCurrent != 0F) {
                output.WriteRawTag(29);
                output.WriteFloat(PrimaryCurrent);
            }
            if (SecondaryVoltage != 0F) {
                output.WriteRawTag(37);
                output.WriteFloat(SecondaryVoltage);
            }
            if (SecondaryCurrent != 0F) {
                output.WriteRawTag(45);
                output.WriteFloat(SecondaryCurrent);
            }
            if (status_ != null) {
                // Tag 50 is field 6, length-delimited. An empty but non-null Status is still
                // written as a tag plus a zero length, so its presence survives a round trip.
                output.WriteRawTag(50);
                output.WriteMessage(Status);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
            // Must agree byte for byte with InternalWriteTo. A sub-message costs one tag byte plus
            // ComputeMessageSize, which includes its varint length prefix; each non-zero float
            // costs 1 + 4. Example: only PrimaryVoltage and an empty Status set gives (1 + 4) + (1
            // + 1) = 7.
            int size = 0;
            if (header_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
            }
            if (PrimaryVoltage != 0F) {
                size += 1 + 4;
            }
            if (PrimaryCurrent != 0F) {
                size += 1 + 4;
            }
            if (SecondaryVoltage != 0F) {
                size += 1 + 4;
            }
            if (SecondaryCurrent != 0F) {
                size += 1 + 4;
            }
            if (status_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Status);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(InductiveConnectorInfo other) {
            if (other == null) {
                return;
            }
            // Nested messages merge recursively instead of being replaced. An absent local Header
            // is first created empty, then the source's set fields are merged into it, so fields
            // set only on this side survive.
            if (other.header_ != null) {
                if (header_ == null) {
                    Header = new global::Vellevan.Msgs.Common.Header();
                }
                Header.MergeFrom(other.Header);
            }
            // As with the flags, a zero float in the source is taken as unset and cannot overwrite
            // a non-zero local value.
            if (other.PrimaryVoltage != 0F) {
                PrimaryVoltage = other.PrimaryVoltage;
            }
            if (other.PrimaryCurrent != 0F) {
                PrimaryCurrent = other.PrimaryCurrent;
            }
            if (other.SecondaryVoltage != 0F) {
                SecondaryVoltage = other.SecondaryVoltage;
            }
            if (other.SecondaryCurrent != 0F) {
                SecondaryCurrent = other.SecondaryCurrent;
            }
            // Status merges the same way, so its flags follow InductiveConnectorStatus.MergeFrom:
            // set flags are added and none are cleared.
            if (other.status_ != null) {
                if (status_ == null) {
                    Status = new global::Vellevan.Drivers.Msgs.InductiveConnectorStatus();
                }
                Status.MergeFrom(other.Status);
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
            // Existing values stay unless the input overwrites them; a fresh message comes from
            // Parser, whose factory supplies an empty instance.
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
            uint tag;
            // Reads tags until ReadTag returns 0 at the end of the input or of the enclosing
            // length limit.
            while ((tag = input.ReadTag()) != 0) {
                switch(tag) {
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    // Header is created on first sight, and a repeated field-1 entry merges into
                    // that same Header rather than replacing it. ReadMessage reads the length
                    // prefix and confines parsing to that many bytes.
                    case 10: {
                        if (header_ == null) {
                            Header = new global::Vellevan.Msgs.Common.Header();
                        }
                        input.ReadMessage(Header);
                        break;
                    }
                    // Tag 21 is field 2 as a fixed 32-bit float; a later occurrence overwrites an
                    // earlier one, as for fields 3 to 5 below.
                    case 21: {
                        PrimaryVoltage = input.ReadFloat();
                        break;
                    }
                    case 29: {
                        PrimaryCurrent = input.ReadFloat();
                        break;
                    }
                    case 37: {
                        SecondaryVoltage = input.ReadFloat();
                        break;
                    }
                    case 45: {
                        SecondaryCurrent = input.ReadFloat();
                        break;
                    }
                    // Status is created on first sight and merged on every later occurrence, the
                    // same as Header.
                    case 50: {
                        if (status_ == null) {
                            Status = new global::Vellevan.Drivers.Msgs.InductiveConnectorStatus();
                        }
                        input.ReadMessage(Status);
                        break;
                    }
                }
            }
        }
    }

    #endregion

}
#endregion Messages
#endregion Designer generated code
