/*
 * Builds and exposes the descriptor for a .proto file that defines two message types, Image and
 * ImageStream, whose field types come from the Header and Vectors descriptors.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Msgs.Sensors {

  /// <summary>Holder for reflection information generated from vellevan/msgs/sensors/Image.proto</summary>
  public static class ImageReflection {

    #region Descriptor
    /// <summary>File descriptor for vellevan/msgs/sensors/Image.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Assigned by the static constructor before any caller can reach this getter.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ImageReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch1oeXJvL21zZ3Mvc2Vuc29ycy9JbWFnZS5wcm90bxIRaHlyby5tc2dzLnNl",
            "bnNvcnMaHWh5cm8vbXNncy9jb21tb24vSGVhZGVyLnByb3RvGh5oeXJvL21z",
            "Z3MvY29tbW9uL1ZlY3RvcnMucHJvdG8iswEKBUltYWdlEigKBmhlYWRlchgB",
            "IAEoCzIYLmh5cm8ubXNncy5jb21tb24uSGVhZGVyEg4KBmhlaWdodBgCIAEo",
            "BRINCgV3aWR0aBgDIAEoBRIQCghlbmNvZGluZxgEIAEoBRIUCgxpc19iaWdl",
            "bmRpYW4YBSABKAgSDAoEc3RlcBgGIAEoBRIrCgRkYXRhGAcgASgLMh0uaHly",
            "by5tc2dzLmNvbW1vbi5WZWN0b3JCeXRlcyLFAQoLSW1hZ2VTdHJlYW0SKAoG",
            "aGVhZGVyGAEgASgLMhguaHlyby5tc2dzLmNvbW1vbi5IZWFkZXISDQoFY29k",
            "ZWMYAiABKAkSDgoGaGVpZ2h0GAMgASgFEg0KBXdpZHRoGAQgASgFEisKBGRh",
            "dGEYBSABKAsyHS5oeXJvLm1zZ3MuY29tbW9uLlZlY3RvckJ5dGVzEjEKCmV4",
            "dHJhX2RhdGEYBiABKAsyHS5oeXJvLm1zZ3MuY29tbW9uLlZlY3RvckJ5dGVz",
            "YgZwcm90bzM="));
      // Reading the Header and Vectors descriptors runs their own static constructors first, which
      // FromGeneratedCode needs in order to resolve the field types. The order of the type-info
      // entries sets the MessageTypes indexes: Image at 0 and ImageStream at 1. Each name list
      // gives property names in field-number order.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, global::Vellevan.Msgs.Common.VectorsReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.Sensors.Image), global::Vellevan.Msgs.Sensors.Image.Parser, new[]{ "Header", "Height", "Width", "Encoding", "IsBigendian", "Step", "Data" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Msgs.Sensors.ImageStream), global::Vellevan.Msgs.Sensors.ImageStream.Parser, new[]{ "Header", "Codec", "Height", "Width", "Data", "ExtraData" }, null, null, null)
          }));
    }
    #endregion

  }

}

#endregion Designer generated code
