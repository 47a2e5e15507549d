/*
 * Builds the protobuf file descriptor for the SVP5Board schema once, in the static constructor,
 * and exposes it through Descriptor. The embedded base64 text is the serialized descriptor.
 * FromGeneratedCode links it against its two dependency descriptors and binds four message types
 * to their CLR classes and parsers: SVP5BoardMonitoring, SVP5BoardsMonitoring, SVP5DigitalInputs
 * and SVP5BoardsDigitalInputs.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

  /// <summary>Holder for reflection information generated from vellevan/drivers/msgs/SVP5Board.proto</summary>
  public static class SVP5BoardReflection {

    #region Descriptor
    /// <summary>
    /// Assigned only by the static constructor, which the runtime runs before Descriptor is first
    /// read, so the getter never returns it unset.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static SVP5BoardReflection() {
      // Change this text only by regenerating it. A single wrong character makes FromBase64String
      // throw, or yields a descriptor that fails to build.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiFoeXJvL2RyaXZlcnMvbXNncy9TVlA1Qm9hcmQucHJvdG8SEWh5cm8uZHJp",
            "dmVycy5tc2dzGh5oeXJvL21zZ3MvY29tbW9uL1ZlY3RvcnMucHJvdG8aJmh5",
            "cm8vZHJpdmVycy9tc2dzL0RpZ2l0YWxJT0JvYXJkLnByb3RvIq4CChNTVlA1",
            "Qm9hcmRNb25pdG9yaW5nEhEKCXRpbWVzdGFtcBgBIAEoAxIQCghib2FyZF9p",
            "ZBgCIAEoAxIYChBmaXJtd2FyZV92ZXJzaW9uGAMgASgCEhMKC3Bvc2l0aXZl",
            "XzN2GAQgASgCEhMKC3Bvc2l0aXZlXzV2GAUgASgCEhQKDHBvc2l0aXZlXzE1",
            "dhgGIAEoAhIUCgxuZWdhdGl2ZV8xNXYYByABKAISFAoMcG9zaXRpdmVfMjR2",
            "GAggASgCEhUKDWlucHV0X3ZvbHRhZ2UYCSABKAISFQoNaW5wdXRfY3VycmVu",
            "dBgKIAEoAhITCgtnZmRfbW9uaXRvchgLIAEoAhIXCg9jcHVfdGVtcGVyYXR1",
            "cmUYDCABKAISEAoId2F0Y2hkb2cYDSABKAIiTgoUU1ZQNUJvYXJkc01vbml0",
            "b3JpbmcSNgoGYm9hcmRzGAEgAygLMiYuaHlyby5kcml2ZXJzLm1zZ3MuU1ZQ",
            "NUJvYXJkTW9uaXRvcmluZyLMAQoRU1ZQNURpZ2l0YWxJbnB1dHMSEQoJdGlt",
            "ZXN0YW1wGAEgASgDEhAKCGJvYXJkX2lkGAIgASgDEjAKBmlucHV0cxgDIAMo",
            "CzIgLmh5cm8uZHJpdmVycy5tc2dzLkRpZ2l0YWxEZXZpY2USLwoIZW5jb2Rl",
            "cnMYBCABKAsyHS5oeXJvLm1zZ3MuY29tbW9uLlZlY3RvckZsb2F0Ei8KCGNv",
            "dW50ZXJzGAUgASgLMh0uaHlyby5tc2dzLmNvbW1vbi5WZWN0b3JGbG9hdCJQ",
            "ChdTVlA1Qm9hcmRzRGlnaXRhbElucHV0cxI1CgdkaWdpdGFsGAEgAygLMiQu",
            "aHlyby5kcml2ZXJzLm1zZ3MuU1ZQNURpZ2l0YWxJbnB1dHNiBnByb3RvMw=="));
      // Reading VectorsReflection.Descriptor and DigitalIOBoardReflection.Descriptor here builds
      // those dependencies first, so this schema's imports can be resolved against them. The
      // GeneratedClrTypeInfo entries must follow the message order in the descriptor, and each
      // name array lists the CLR properties in field order. The nulls mean no oneofs, enums,
      // extensions or nested types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.VectorsReflection.Descriptor, global::Vellevan.Drivers.Msgs.DigitalIOBoardReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.SVP5BoardMonitoring), global::Vellevan.Drivers.Msgs.SVP5BoardMonitoring.Parser, new[]{ "Timestamp", "BoardId", "FirmwareVersion", "Positive3V", "Positive5V", "Positive15V", "Negative15V", "Positive24V", "InputVoltage", "InputCurrent", "GfdMonitor", "CpuTemperature", "Watchdog" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.SVP5BoardsMonitoring), global::Vellevan.Drivers.Msgs.SVP5BoardsMonitoring.Parser, new[]{ "Boards" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.SVP5DigitalInputs), global::Vellevan.Drivers.Msgs.SVP5DigitalInputs.Parser, new[]{ "Timestamp", "BoardId", "Inputs", "Encoders", "Counters" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.SVP5BoardsDigitalInputs), global::Vellevan.Drivers.Msgs.SVP5BoardsDigitalInputs.Parser, new[]{ "Digital" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
