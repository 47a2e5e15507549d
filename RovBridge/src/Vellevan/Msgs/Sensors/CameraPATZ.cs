/*
 * Defines the PATZ message, a flat record of seven 32-bit integer camera settings, and the static
 * holder that builds its descriptor. CameraPATZReflection turns the embedded descriptor bytes into
 * a FileDescriptor once, in its static constructor, and PATZ.Descriptor reads MessageTypes[0] from
 * it, so reflection and JSON diagnostics depend on that holder. A PATZ is written through
 * CalculateSize and InternalWriteTo and read through InternalMergeFrom. Both follow the proto3
 * rule that a field holding 0 is left off the wire. Tags the parser does not recognise are kept in
 * _unknownFields, so reading and then writing a message carries them through.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Msgs.Sensors {

  /// <summary>Holder for reflection information generated from vellevan/msgs/sensors/CameraPATZ.proto</summary>
  public static class CameraPATZReflection {

    #region Descriptor
    /// <summary>File descriptor for vellevan/msgs/sensors/CameraPATZ.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The static constructor runs before this getter is first reached, so callers never see a
      // null descriptor.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The empty dependency array below means this descriptor imports no other .proto file. The
    /// property-name list must match PATZ's properties in field-number order so reflection can bind
    /// each field to its accessor.
    /// </summary>
    static CameraPATZReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiJoeXJvL21zZ3Mvc2Vuc29ycy9DYW1lcmFQQVRaLnByb3RvEhFoeXJvLm1z",
            "Z3Muc2Vuc29ycyJ9CgRQQVRaEgsKA3BhbhgBIAEoBRIMCgR0aWx0GAIgASgF",
            "Eg0KBWZvY3VzGAMgASgFEhIKCmZvY3VzX21vZGUYBCABKAUSDAoEem9vbRgF",
            "IAEoBRITCgtnb3RvbG9jX3BhbhgGIAEoBRIUCgxnb3RvbG9jX3RpbHQYByAB",
            "KAViBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.Sensors.PATZ), global::Vellevan.Msgs.Sensors.PATZ.Parser, new[]{ "Pan", "Tilt", "Focus", "FocusMode", "Zoom", "GotolocPan", "GotolocTilt" }, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// Message for the PATZ
  /// Pan, Tilt, Zoom, Focus
  /// </summary>
  public sealed class PATZ : pb::IMessage<PATZ>, pb::IBufferMessage {
    /// <summary>
    /// One parser is shared by all callers; its factory makes an empty PATZ that parsing then fills
    /// through MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<PATZ> _parser = new pb::MessageParser<PATZ>(() => new PATZ());
    /// <summary>
    /// Stays null until a parsed tag has no case in InternalMergeFrom; once set, its contents are
    /// counted by CalculateSize and written again by InternalWriteTo.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PATZ> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Vellevan.Msgs.Sensors.CameraPATZReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PATZ() {
    }

    /// <summary>
    /// All seven fields are value types, so plain assignment gives an independent copy; only the
    /// unknown-field set needs cloning.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PATZ(PATZ other) : this() {
      pan_ = other.pan_;
      tilt_ = other.tilt_;
      focus_ = other.focus_;
      focusMode_ = other.focusMode_;
      zoom_ = other.zoom_;
      gotolocPan_ = other.gotolocPan_;
      gotolocTilt_ = other.gotolocTilt_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PATZ Clone() {
      return new PATZ(this);
    }

    /// <summary>Field number for the "pan" field.</summary>
    public const int PanFieldNumber = 1;
    /// <summary>
    /// Like the other six fields, Pan accepts any int; this class checks no range.
    /// </summary>
    private int pan_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int Pan {
      get { return pan_; }
      set {
        pan_ = value;
      }
    }

    /// <summary>Field number for the "tilt" field.</summary>
    public const int TiltFieldNumber = 2;
    private int tilt_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int Tilt {
      get { return tilt_; }
      set {
        tilt_ = value;
      }
    }

    /// <summary>Field number for the "focus" field.</summary>
    public const int FocusFieldNumber = 3;
    private int focus_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int Focus {
      get { return focus_; }
      set {
        focus_ = value;
      }
    }

    /// <summary>Field number for the "focus_mode" field.</summary>
    public const int FocusModeFieldNumber = 4;
    private int focusMode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int FocusMode {
      get { return focusMode_; }
      set {
        focusMode_ = value;
      }
    }

    /// <summary>Field number for the "zoom" field.</summary>
    public const int ZoomFieldNumber = 5;
    private int zoom_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int Zoom {
      get { return zoom_; }
      set {
        zoom_ = value;
      }
    }

    /// <summary>Field number for the "gotoloc_pan" field.</summary>
    public const int GotolocPanFieldNumber = 6;
    private int gotolocPan_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int GotolocPan {
      get { return gotolocPan_; }
      set {
        gotolocPan_ = value;
      }
    }

    /// <summary>Field number for the "gotoloc_tilt" field.</summary>
    public const int GotolocTiltFieldNumber = 7;
    private int gotolocTilt_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int GotolocTilt {
      get { return gotolocTilt_; }
      set {
        gotolocTilt_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as PATZ);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PATZ other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared one by one, and the unknown-field sets too, so two messages that
      // differ only in unrecognised data are not equal.
      if (Pan != other.Pan) return false;
      if (Tilt != other.Tilt) return false;
      if (Focus != other.Focus) return false;
      if (FocusMode != other.FocusMode) return false;
      if (Zoom != other.Zoom) return false;
      if (GotolocPan != other.GotolocPan) return false;
      if (GotolocTilt != other.GotolocTilt) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Zero fields are skipped, so a field at its default adds nothing to the hash, in line with
      // zero never being written.
      if (Pan != 0) hash ^= Pan.GetHashCode();
      if (Tilt != 0) hash ^= Tilt.GetHashCode();
      if (Focus != 0) hash ^= Focus.GetHashCode();
      if (FocusMode != 0) hash ^= FocusMode.GetHashCode();
      if (Zoom != 0) hash ^= Zoom.GetHashCode();
      if (GotolocPan != 0) hash ^= GotolocPan.GetHashCode();
      if (GotolocTilt != 0) hash ^= GotolocTilt.GetHashCode();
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
      // A field is written only when nonzero, in field-number order. Its tag is the field number
      // shifted left three bits with wire type 0 (varint). For example, Pan gives 1<<3|0 = 8 and
      // GotolocTilt gives 7<<3|0 = 56.
      if (Pan != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(Pan);
      }
      if (Tilt != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(Tilt);
      }
      if (Focus != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(Focus);
      }
      if (FocusMode != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(FocusMode);
      }
      if (Zoom != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(Zoom);
      }
      if (GotolocPan != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(GotolocPan);
      }
      if (GotolocTilt != 0) {
        output.WriteRawTag(56);
        output.WriteInt32(GotolocTilt);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // Each present field costs one tag byte plus its varint length. Pan = 300 gives 1 + 2 = 3
      // bytes, while a negative value takes 1 + 10 because int32 negatives are sign-extended to 64
      // bits. This sum must agree with what InternalWriteTo emits, since a length prefix is taken
      // from it.
      if (Pan != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Pan);
      }
      if (Tilt != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Tilt);
      }
      if (Focus != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Focus);
      }
      if (FocusMode != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FocusMode);
      }
      if (Zoom != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Zoom);
      }
      if (GotolocPan != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(GotolocPan);
      }
      if (GotolocTilt != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(GotolocTilt);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PATZ other) {
      // A null source is ignored instead of throwing.
      if (other == null) {
        return;
      }
      // Only nonzero source values overwrite, so merging can never reset a field to 0; to clear
      // one, assign the property directly.
      if (other.Pan != 0) {
        Pan = other.Pan;
      }
      if (other.Tilt != 0) {
        Tilt = other.Tilt;
      }
      if (other.Focus != 0) {
        Focus = other.Focus;
      }
      if (other.FocusMode != 0) {
        FocusMode = other.FocusMode;
      }
      if (other.Zoom != 0) {
        Zoom = other.Zoom;
      }
      if (other.GotolocPan != 0) {
        GotolocPan = other.GotolocPan;
      }
      if (other.GotolocTilt != 0) {
        GotolocTilt = other.GotolocTilt;
      }
      // Unknown fields from both messages are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage feeds InternalMergeFrom, so fields already set keep their values unless the
      // stream supplies new ones.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // A repeated tag overwrites the earlier value: Pan sent as 5 and then 9 leaves Pan at 9.
        switch(tag) {
          default:
            // Any tag without a case goes to the unknown-field set instead of failing. This
            // includes a known field number with another wire type, such as field 1 sent as tag
            // 10.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            Pan = input.ReadInt32();
            break;
          }
          case 16: {
            Tilt = input.ReadInt32();
            break;
          }
          case 24: {
            Focus = input.ReadInt32();
            break;
          }
          case 32: {
            FocusMode = input.ReadInt32();
            break;
          }
          case 40: {
            Zoom = input.ReadInt32();
            break;
          }
          case 48: {
            GotolocPan = input.ReadInt32();
            break;
          }
          case 56: {
            GotolocTilt = input.ReadInt32();
            break;
          }
        }
      }
    }
  }


  #endregion

}

#endregion Designer generated code
