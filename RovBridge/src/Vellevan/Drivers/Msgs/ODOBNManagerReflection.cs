/*
 * Builds the protobuf file descriptor for nine message types, among them NodeHealth,
 * SeismicSurvey, DownloadStatus, ReplyStatus, SeabedPressure and NodeTime. A static constructor
 * decodes an embedded base64 descriptor, links it to the Header and Vectors descriptors it depends
 * on, and pairs each message in it with its C# type, parser and property names. The Descriptor
 * property then returns that single shared instance.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs {

  /// <summary>Holder for reflection information generated from vellevan/drivers/msgs/ODOBNManager.proto</summary>
  public static class ODOBNManagerReflection {
    #region Descriptor
    /// <summary>File descriptor for vellevan/drivers/msgs/ODOBNManager.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property first triggers the static constructor, so the descriptor is always
      // built before it is returned.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned once, in the static constructor, and never changed afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static ODOBNManagerReflection() {
      // The base64 pieces are joined and then decoded into the serialized descriptor bytes;
      // changing any piece corrupts the descriptor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiRoeXJvL2RyaXZlcnMvbXNncy9PRE9CTk1hbmFnZXIucHJvdG8SEWh5cm8u",
            "ZHJpdmVycy5tc2dzGh1oeXJvL21zZ3MvY29tbW9uL0hlYWRlci5wcm90bxoe",
            "aHlyby9tc2dzL2NvbW1vbi9WZWN0b3JzLnByb3RvIpcBCgpOb2RlSGVhbHRo",
            "EigKBmhlYWRlchgBIAEoCzIYLmh5cm8ubXNncy5jb21tb24uSGVhZGVyEhYK",
            "DmJhdHRlcnlfc3RhdHVzGAIgASgIEiAKGHNlaXNtaWNfcmVjb3JkaW5nX3N0",
            "YXR1cxgDIAEoBRIUCgxjbG9ja19vZmZzZXQYBCABKAMSDwoHYWRkcmVzcxgF",
            "IAEoBSJNChBOb2RlSGVhbHRoVmVjdG9yEjkKEm5vZGVfaGVhbHRoX3ZlY3Rv",
            "chgBIAMoCzIdLmh5cm8uZHJpdmVycy5tc2dzLk5vZGVIZWFsdGgi0QEKDVNl",
            "aXNtaWNTdXJ2ZXkSKAoGaGVhZGVyGAEgASgLMhguaHlyby5tc2dzLmNvbW1v",
            "bi5IZWFkZXISOAoRbm9kZV9hZGRyZXNzX2xpc3QYAiABKAsyHS5oeXJvLm1z",
            "Z3MuY29tbW9uLlZlY3RvckludDMyEg0KBXN0YXRlGAMgASgFEhEKCXN1cnZl",
            "eV9pZBgEIAEoBRISCgpzdGFydF90aW1lGAUgASgFEhIKCnN0YXJ0X2RhdGUY",
            "BiABKAkSEgoKc3RhcnRfaG91chgHIAEoBSJvCg5Eb3dubG9hZFN0YXR1cxIo",
            "CgZoZWFkZXIYASABKAsyGC5oeXJvLm1zZ3MuY29tbW9uLkhlYWRlchIPCgdz",
            "dWNjZXNzGAIgASgIEhEKCXBhdGhfZmlsZRgDIAEoCRIPCgdhZGRyZXNzGAQg",
            "ASgFIlkKFERvd25sb2FkU3RhdHVzVmVjdG9yEkEKFmRvd25sb2FkX3N0YXR1",
            "c192ZWN0b3IYASADKAsyIS5oeXJvLmRyaXZlcnMubXNncy5Eb3dubG9hZFN0",
            "YXR1cyJYCgtSZXBseVN0YXR1cxIoCgZoZWFkZXIYASABKAsyGC5oeXJvLm1z",
            "Z3MuY29tbW9uLkhlYWRlchIOCgZzdGF0dXMYAiABKAUSDwoHYWRkcmVzcxgD",
            "IAEoBSJQChFSZXBseVN0YXR1c1ZlY3RvchI7ChNyZXBseV9zdGF0dXNfdmVj",
            "dG9yGAEgAygLMh4uaHlyby5kcml2ZXJzLm1zZ3MuUmVwbHlTdGF0dXMiTAoO",
            "U2VhYmVkUHJlc3N1cmUSKAoGaGVhZGVyGAEgASgLMhguaHlyby5tc2dzLmNv",
            "bW1vbi5IZWFkZXISEAoIcHJlc3N1cmUYAiABKAEidgoITm9kZVRpbWUSKAoG",
            "aGVhZGVyGAEgASgLMhguaHlyby5tc2dzLmNvbW1vbi5IZWFkZXISFQoNYWNv",
            "dXN0aWNfdGltZRgCIAEoAxIUCgxnZW9kZXN5X3RpbWUYAyABKAMSEwoLcmVj",
            "b3JkX3RpbWUYBCABKANiBnByb3RvMw=="));
      // Reading each dependency's Descriptor builds that descriptor first. The nine type entries
      // must follow the order of the messages in the descriptor, and each array of names must list
      // the properties in field order, since the runtime pairs them by position.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, global::Vellevan.Msgs.Common.VectorsReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.NodeHealth), global::Vellevan.Drivers.Msgs.NodeHealth.Parser, new[]{ "Header", "BatteryStatus", "SeismicRecordingStatus", "ClockOffset", "Address" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.NodeHealthVector), global::Vellevan.Drivers.Msgs.NodeHealthVector.Parser, new[]{ "NodeHealthVector_" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.SeismicSurvey), global::Vellevan.Drivers.Msgs.SeismicSurvey.Parser, new[]{ "Header", "NodeAddressList", "State", "SurveyId", "StartTime", "StartDate", "StartHour" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.DownloadStatus), global::Vellevan.Drivers.Msgs.DownloadStatus.Parser, new[]{ "Header", "Success", "PathFile", "Address" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.DownloadStatusVector), global::Vellevan.Drivers.Msgs.DownloadStatusVector.Parser, new[]{ "DownloadStatusVector_" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.ReplyStatus), global::Vellevan.Drivers.Msgs.ReplyStatus.Parser, new[]{ "Header", "Status", "Address" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.ReplyStatusVector), global::Vellevan.Drivers.Msgs.ReplyStatusVector.Parser, new[]{ "ReplyStatusVector_" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.SeabedPressure), global::Vellevan.Drivers.Msgs.SeabedPressure.Parser, new[]{ "Header", "Pressure" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.NodeTime), global::Vellevan.Drivers.Msgs.NodeTime.Parser, new[]{ "Header", "AcousticTime", "GeodesyTime", "RecordTime" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
