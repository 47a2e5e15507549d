/*
 * Holds the protobuf file descriptor for InsStatus.proto, which describes the InsStatus and
 * InsSelfTestLog messages. The static constructor decodes the serialized descriptor from base64
 * and links it to HeaderReflection.Descriptor as its one dependency. It also binds each message to
 * its CLR type, parser and property names. The Descriptor getter returns the descriptor built
 * there.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

/// <summary>Holder for reflection information generated from vellevan/drivers/msgs/InsStatus.proto</summary>
public static partial class InsStatusReflection {

  #region Descriptor
  /// <summary>File descriptor for vellevan/drivers/msgs/InsStatus.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    // The CLR runs the static constructor before the first access, so this returns the built
    // descriptor rather than null.
    get { return descriptor; }
  }
  /// <summary>
  /// Assigned once, in the static constructor.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// Runs once per application domain; if decoding or building throws, the type fails to initialise
  /// and later accesses throw as well.
  /// </summary>
  static InsStatusReflection() {
    // The concatenated pieces form one base64 text of the serialized descriptor; changing or
    // reordering any piece corrupts it.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "CiFoeXJvL2RyaXZlcnMvbXNncy9JbnNTdGF0dXMucHJvdG8SEWh5cm8uZHJp",
          "dmVycy5tc2dzGh1oeXJvL21zZ3MvY29tbW9uL0hlYWRlci5wcm90byKQBQoJ",
          "SW5zU3RhdHVzEigKBmhlYWRlchgBIAEoCzIYLmh5cm8ubXNncy5jb21tb24u",
          "SGVhZGVyEhsKE29yaWVudGF0aW9uX2ludmFsaWQYAiABKAgSGAoQcG9zaXRp",
          "b25faW52YWxpZBgDIAEoCBIYChBhbHRpdHVkZV9pbnZhbGlkGAQgASgIEhoK",
          "Em9yaWVudGF0aW9uX3NvdXJjZRgFIAEoBRIYChBzdWJzZWFfdXNibF91c2Vk",
          "GAYgASgIEhIKCmRlcHRoX3VzZWQYByABKAgSEAoIZHZsX3VzZWQYCCABKAgS",
          "EAoIbGJsX3VzZWQYCSABKAgSEQoJenVwdF91c2VkGAogASgIEhEKCXhwb3Nf",
          "dXNlZBgLIAEoCBIQCghncHNfdXNlZBgMIAEoCBIQCgh6bWRfdXNlZBgNIAEo",
          "CBIRCgl1c2JsX3VzZWQYDiABKAgSJAocc2Vuc29yX21vZHVsZV9wcmVzc3Vy",
          "ZV9hbGl2ZRgPIAEoCBIfChdzZW5zb3JfbW9kdWxlX3N2c19hbGl2ZRgQIAEo",
          "CBIbChNkZXB0aF9haWRpbmdfc3RhdHVzGBEgASgFEhkKEXN2c19haWRpbmdf",
          "c3RhdHVzGBIgASgFEhkKEWR2bF9haWRpbmdfc3RhdHVzGBMgASgFEhkKEWxi",
          "bF9haWRpbmdfc3RhdHVzGBQgASgFEhoKEnp1cHRfYWlkaW5nX3N0YXR1cxgV",
          "IAEoBRIaChJ4cG9zX2FpZGluZ19zdGF0dXMYFiABKAUSGQoRZ3BzX2FpZGlu",
          "Z19zdGF0dXMYFyABKAUSGQoRem1kX2FpZGluZ19zdGF0dXMYGCABKAUSGgoS",
          "dXNibF9haWRpbmdfc3RhdHVzGBkgASgFIrgDCg5JbnNTZWxmVGVzdExvZxIo",
          "CgZoZWFkZXIYASABKAsyGC5oeXJvLm1zZ3MuY29tbW9uLkhlYWRlchIYChBm",
          "aXJtd2FyZV92ZXJzaW9uGAIgASgJEhYKDmZpcm13YXJlX2lzc3VlGAMgASgI",
          "EhwKFGZpcm13YXJlX25vdF9zdGFydGVkGAQgASgIEh4KFnNlcmlvdXNfaGFy",
          "ZHdhcmVfaXNzdWUYBSABKAgSFgoOaW11X2lzYV9ub3Rfb2sYBiABKAgSJAoc",
          "ZXh0ZXJuYWxfcG93ZXJfc3VwcGx5X25vdF9vaxgHIAEoCBIWCg5iYXR0ZXJ5",
          "X25vdF9vaxgIIAEoCBIeChZyZWFsX3RpbWVfY2xvY2tfbm90X29rGAkgASgI",
          "EhoKEmFpbnNfdW5pbml0aWFsaXplZBgKIAEoCBIbChNub19pbml0X29yaWVu",
          "dGF0aW9uGAsgASgIEiIKGm5vX2luaXRfcG9zaXRpb25fYXZhaWxhYmxlGAwg",
          "ASgIEh8KF25vX2luaXRfZGVwdGhfYXZhaWxhYmxlGA0gASgIEhgKEGFocnNf",
          "bm90X3NldHRsZWQYDiABKAhiBnByb3RvMw=="));
    // Reading HeaderReflection.Descriptor first ensures the Header dependency is built. The two
    // GeneratedClrTypeInfo entries are matched by position to the messages in the descriptor, and
    // each name array is matched by position to that message's fields. The trailing nulls declare
    // no oneofs, nested enums, extensions or nested types, and the outer nulls declare no
    // file-level enums or extensions.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InsStatus), global::Vellevan.Drivers.Msgs.InsStatus.Parser, new[]{ "Header", "OrientationInvalid", "PositionInvalid", "AltitudeInvalid", "OrientationSource", "SubseaUsblUsed", "DepthUsed", "DvlUsed", "LblUsed", "ZuptUsed", "XposUsed", "GpsUsed", "ZmdUsed", "UsblUsed", "SensorModulePressureAlive", "SensorModuleSvsAlive", "DepthAidingStatus", "SvsAidingStatus", "DvlAidingStatus", "LblAidingStatus", "ZuptAidingStatus", "XposAidingStatus", "GpsAidingStatus", "ZmdAidingStatus", "UsblAidingStatus" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InsSelfTestLog), global::Vellevan.Drivers.Msgs.InsSelfTestLog.Parser, new[]{ "Header", "FirmwareVersion", "FirmwareIssue", "FirmwareNotStarted", "SeriousHardwareIssue", "ImuIsaNotOk", "ExternalPowerSupplyNotOk", "BatteryNotOk", "RealTimeClockNotOk", "AinsUninitialized", "NoInitOrientation", "NoInitPositionAvailable", "NoInitDepthAvailable", "AhrsNotSettled" }, null, null, null, null)
        }));
  }
  #endregion

}

}
#endregion Designer generated code
