/*
 * Defines a protobuf message with an optional Header, three int32 settings and a bool flag. Its
 * descriptor is taken from entry 17 of Avtrak6Reflection's file descriptor. InternalWriteTo and
 * CalculateSize skip the same default values, so sizing and writing agree. InternalMergeFrom reads
 * the same tags back and keeps any unrecognised ones for re-serialization.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
namespace Vellevan.Drivers.Msgs {
  
  /// <summary>
  /// Like the other messages, it is read through Parser and InternalMergeFrom and written through
  /// WriteTo and InternalWriteTo.
  /// </summary>
  public sealed class ModemConfig : pb::IMessage<ModemConfig>, pb::IBufferMessage {
    private static readonly pb::MessageParser<ModemConfig> _parser = new pb::MessageParser<ModemConfig>(() => new ModemConfig());
    private pb::UnknownFieldSet _unknownFields;

    public const int HeaderFieldNumber = 1;
    private global::Vellevan.Msgs.Common.Header header_;
    /// <summary>
    /// Common header fields
    /// </summary>
    public Vellevan.Msgs.Common.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    public const int AddressFieldNumber = 2;
    private int address_;
    /// <summary>
    /// Modem address
    /// </summary>
    public int Address {
      get { return address_; }
      set {
        address_ = value;
      }
    }

    public const int ResetModemFieldNumber = 3;
    /// <summary>
    /// Stored as an int and written as a varint with tag 24 only when it is non-zero.
    /// </summary>
    private int resetModem_;
    public int ResetModem {
      get { return resetModem_; }
      set {
        resetModem_ = value;
      }
    }

    public const int SupressLinkFieldNumber = 4;
    private int supressLink_;
    public int SupressLink {
      get { return supressLink_; }
      set {
        supressLink_ = value;
      }
    }

    public const int IsAsciiFieldNumber = 5;
    /// <summary>
    /// Field 5, wire type varint. A true value is written as tag 40 followed by a single byte.
    /// </summary>
    private bool isAscii_;
    public bool IsAscii {
      get { return isAscii_; }
      set {
        isAscii_ = value;
      }
    }


    public static pb::MessageParser<ModemConfig> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // The class is bound to position 17 of Avtrak6Reflection's message list; that position must
      // match this message's place in that descriptor.
      get { return global::Vellevan.Drivers.Msgs.Avtrak6Reflection.Descriptor.MessageTypes[17]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public ModemConfig() {
    }

    /// <summary>
    /// The header is cloned; the four scalar fields are copied by value.
    /// </summary>
    public ModemConfig(ModemConfig other) : this() {
      header_ = other.header_ != null ? other.header_.Clone() : null;
      address_ = other.address_;
      resetModem_ = other.resetModem_;
      supressLink_ = other.supressLink_;
      isAscii_ = other.isAscii_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public ModemConfig Clone() {
      return new ModemConfig(this);
    }

    public override bool Equals(object other) {
      return Equals(other as ModemConfig);
    }

    public bool Equals(ModemConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(Header, other.Header)) return false;
      if (Address != other.Address) return false;
      if (ResetModem != other.ResetModem) return false;
      if (SupressLink != other.SupressLink) return false;
      if (IsAscii != other.IsAscii) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      if (Address != 0) hash ^= Address.GetHashCode();
      if (ResetModem != 0) hash ^= ResetModem.GetHashCode();
      if (SupressLink != 0) hash ^= SupressLink.GetHashCode();
      // False is the default, so only true contributes to the hash.
      if (IsAscii != false) hash ^= IsAscii.GetHashCode();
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
    /// Fields go out in field-number order; zero ints and a false IsAscii are left out.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (header_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      if (Address != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(Address);
      }
      if (ResetModem != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(ResetModem);
      }
      if (SupressLink != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(SupressLink);
      }
      if (IsAscii != false) {
        output.WriteRawTag(40);
        output.WriteBool(IsAscii);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (header_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      if (Address != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Address);
      }
      if (ResetModem != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ResetModem);
      }
      if (SupressLink != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SupressLink);
      }
      // A bool always encodes to 1 byte, so a true IsAscii adds 1 + 1 = 2 bytes.
      if (IsAscii != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merging copies only non-default values. IsAscii can be turned on by a merge but never back
    /// off, and ResetModem and SupressLink cannot be merged back to 0.
    /// </summary>
    public void MergeFrom(ModemConfig other) {
      if (other == null) {
        return;
      }
      if (other.header_ != null) {
        if (header_ == null) {
          Header = new global::Vellevan.Msgs.Common.Header();
        }
        Header.MergeFrom(other.Header);
      }
      if (other.Address != 0) {
        Address = other.Address;
      }
      if (other.ResetModem != 0) {
        ResetModem = other.ResetModem;
      }
      if (other.SupressLink != 0) {
        SupressLink = other.SupressLink;
      }
      if (other.IsAscii != false) {
        IsAscii = other.IsAscii;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Tags 10, 16, 24, 32 and 40 map to fields 1 to 5. A later occurrence of a scalar tag
    /// overwrites the earlier value, and anything unmatched goes to the unknown-field set.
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
            Address = input.ReadInt32();
            break;
          }
          case 24: {
            ResetModem = input.ReadInt32();
            break;
          }
          case 32: {
            SupressLink = input.ReadInt32();
            break;
          }
          case 40: {
            IsAscii = input.ReadBool();
            break;
          }
        }
      }
    }

  }

}
#endregion
