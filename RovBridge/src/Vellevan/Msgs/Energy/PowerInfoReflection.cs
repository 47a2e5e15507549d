/*
 * Builds the descriptor for the PowerInfo and PowerInfos messages on first use and exposes it
 * through Descriptor, with the Header descriptor as its dependency.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Msgs.Energy {

  /// <summary>Holder for reflection information generated from vellevan/msgs/energy/PowerInfo.proto</summary>
  public static partial class PowerInfoReflection {

    #region Descriptor
    /// <summary>File descriptor for vellevan/msgs/energy/PowerInfo.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property runs the static constructor first if needed, so the value returned
      // is already built.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static PowerInfoReflection() {
      // The base64 chunks decode to the serialized descriptor bytes, which must stay intact for
      // parsing to succeed.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiBoeXJvL21zZ3MvZW5lcmd5L1Bvd2VySW5mby5wcm90bxIQaHlyby5tc2dz",
            "LmVuZXJneRodaHlyby9tc2dzL2NvbW1vbi9IZWFkZXIucHJvdG8idAoJUG93",
            "ZXJJbmZvEigKBmhlYWRlchgBIAEoCzIYLmh5cm8ubXNncy5jb21tb24uSGVh",
            "ZGVyEgwKBHVzZXIYAiABKAkSDwoHdm9sdGFnZRgDIAEoARIPCgdjdXJyZW50",
            "GAQgASgBEg0KBXBvd2VyGAUgASgBIjgKClBvd2VySW5mb3MSKgoFaW5mb3MY",
            "ASADKAsyGy5oeXJvLm1zZ3MuZW5lcmd5LlBvd2VySW5mb2IGcHJvdG8z"));
      // PowerInfo is registered with properties Header, User, Voltage, Current and Power, and
      // PowerInfos with a single Infos list. This order defines their descriptor indexes.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.Energy.PowerInfo), global::Vellevan.Msgs.Energy.PowerInfo.Parser, new[]{ "Header", "User", "Voltage", "Current", "Power" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.Energy.PowerInfos), global::Vellevan.Msgs.Energy.PowerInfos.Parser, new[]{ "Infos" }, null, null, null, null)
          }));
    }
    #endregion
  }

}

#pragma warning restore 1591, 0612, 3021, 8981
#endregion Designer generated code
