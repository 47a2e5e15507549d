#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ArmadaProtocol {

  /// <summary>Holder for reflection information generated from ArmadaBackend.proto</summary>
  public static class ArmadaBackendReflection {

    #region Descriptor
    /// <summary>File descriptor for ArmadaBackend.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property first runs the static constructor, so the getter always returns the
      // built descriptor. If construction threw, every access fails with
      // TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only inside the static constructor. The runtime runs that constructor once and
    /// blocks other threads until it finishes, so readers never see a half-built value.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs on the first touch of any static member of this class, typically when a message type
    /// asks for its descriptor. A failure here, whether from decoding or from building the
    /// descriptor, leaves the class unusable for the rest of the process.
    /// </summary>
    static ArmadaBackendReflection() {
      // The pieces are joined into one Base64 text before decoding, so the split points have no
      // meaning and only the joined text matters. Convert.FromBase64String throws FormatException
      // if a character falls outside the Base64 alphabet or the length is wrong. The result is a
      // binary serialized schema, so an edit to a single piece can corrupt field numbers or type
      // references across the whole file, and the parse at the next step would then fail or
      // mislink types.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChNBcm1hZGFCYWNrZW5kLnByb3RvEg5Bcm1hZGFQcm90b2NvbCI9ChVJbnN0",
            "cnVtZW50QW5kUmV2aXNpb24SEgoKaW5zdHJ1bWVudBgBIAEoCRIQCghyZXZp",
            "c2lvbhgCIAEoAyJaChJMaXN0T2ZOYW1lQW5kVmFsdWUSEAoIcmV2aXNpb24Y",
            "ASABKAMSMgoMbmFtZUFuZFZhbHVlGAIgAygLMhwuQXJtYWRhUHJvdG9jb2wu",
            "TmFtZUFuZFZhbHVlIlwKDE5hbWVBbmRWYWx1ZRIvCgZzdGF0dXMYASABKA4y",
            "Hy5Bcm1hZGFQcm90b2NvbC5lUmVzcG9uc2VTdGF0dXMSDAoEbmFtZRgCIAEo",
            "CRINCgV2YWx1ZRgDIAEoCSJLChFJbnN0cnVtZW50QW5kVGltZRISCgppbnN0",
            "cnVtZW50GAEgASgJEhEKCXN0YXJ0dGltZRgCIAEoAxIPCgdlbmR0aW1lGAMg",
            "ASgDImYKGUluc3RydW1lbnRBbmRUaW1laW50ZXJ2YWwSEwoLaW5zdHJ1bWVu",
            "dHMYASADKAkSEQoJc3RhcnR0aW1lGAIgASgDEg8KB2VuZHRpbWUYAyABKAMS",
            "EAoIbnVtQ2VsbHMYBCABKAUimQEKIUluc3RydW1lbnRBbmRMZXZlbEFuZFRp",
            "bWVpbnRlcnZhbBITCgtpbnN0cnVtZW50cxgBIAMoCRIpCgZsZXZlbHMYAiAD",
            "KA4yGS5Bcm1hZGFQcm90b2NvbC5lTG9nTGV2ZWwSEQoJc3RhcnR0aW1lGAMg",
            "ASgDEg8KB2VuZHRpbWUYBCABKAMSEAoIbnVtQ2VsbHMYBSABKAUiWwoXSW5z",
            "dHJ1bWVudEFuZFN0YXR1c0xpc3QSQAoTaW5zdHJ1bWVudEFuZFN0YXR1cxgB",
            "IAMoCzIjLkFybWFkYVByb3RvY29sLkluc3RydW1lbnRBbmRTdGF0dXMibQoT",
            "SW5zdHJ1bWVudEFuZFN0YXR1cxISCgppbnN0cnVtZW50GAEgASgJEkIKFGNl",
            "bGxTdGF0dXNTdGF0aXN0aWNzGAIgAygLMiQuQXJtYWRhUHJvdG9jb2wuQ2Vs",
            "bFN0YXR1c1N0YXRpc3RpY3MipQEKFENlbGxTdGF0dXNTdGF0aXN0aWNzEhEK",
            "CXRpbWVzdGFtcBgBIAEoAxIZChFudW1iZXJPZlVuZGVmaW5lZBgCIAEoBRIT",
            "CgtudW1iZXJPZk9LcxgDIAEoBRIYChBudW1iZXJPZldhcm5pbmdzGAQgASgF",
            "EhYKDm51bWJlck9mRXJyb3JzGAUgASgFEhgKEG51bWJlck9mT2ZmbGluZXMY",
            "BiABKAUiNAoMTGlzdE9mRXZlbnRzEiQKBWV2ZW50GAEgAygLMhUuQXJtYWRh",
            "UHJvdG9jb2wuRXZlbnQiZQoFRXZlbnQSEQoJdGltZXN0YW1wGAEgASgDEigK",
            "BWxldmVsGAIgASgOMhkuQXJtYWRhUHJvdG9jb2wuZUxvZ0xldmVsEg4KBmxv",
            "Z2dlchgDIAEoCRIPCgdtZXNzYWdlGAQgASgJIlIKFEluc3RydW1lbnRFdmVu",
            "dHNMaXN0EjoKEGluc3RydW1lbnRFdmVudHMYASADKAsyIC5Bcm1hZGFQcm90",
            "b2NvbC5JbnN0cnVtZW50RXZlbnRzIlAKEEluc3RydW1lbnRFdmVudHMSEgoK",
            "aW5zdHJ1bWVudBgBIAEoCRIoCgVldmVudBgCIAMoCzIZLkFybWFkYVByb3Rv",
            "Y29sLkV2ZW50SXRlbSJ/CglFdmVudEl0ZW0SEQoJdGltZXN0YW1wGAEgASgD",
            "EhUKDW51bWJlck9mSW5mb3MYAiABKAUSFgoObnVtYmVyT2ZFdmVudHMYAyAB",
            "KAUSGAoQbnVtYmVyT2ZXYXJuaW5ncxgEIAEoBRIWCg5udW1iZXJPZkVycm9y",
            "cxgFIAEoBSIpCgVTdGF0ZRISCgppbnN0cnVtZW50GAEgASgJEgwKBG5hbWUY",
            "AiABKAkidAoKU3RhdGVWYWx1ZRIkCgVzdGF0ZRgBIAEoCzIVLkFybWFkYVBy",
            "b3RvY29sLlN0YXRlEiMKBHR5cGUYAiABKA4yFS5Bcm1hZGFQcm90b2NvbC5l",
            "VHlwZRINCgV2YWx1ZRgDIAEoCRIMCgR1bml0GAQgASgJInAKDVN0YXRlUmVz",
            "cG9uc2USLwoGc3RhdHVzGAEgASgOMh8uQXJtYWRhUHJvdG9jb2wuZVJlc3Bv",
            "bnNlU3RhdHVzEi4KCnN0YXRlVmFsdWUYAiABKAsyGi5Bcm1hZGFQcm90b2Nv",
            "bC5TdGF0ZVZhbHVlIisKB1NldHRpbmcSEgoKaW5zdHJ1bWVudBgBIAEoCRIM",
            "CgRuYW1lGAIgASgJIkcKDFNldHRpbmdWYWx1ZRIoCgdzZXR0aW5nGAEgASgL",
            "MhcuQXJtYWRhUHJvdG9jb2wuU2V0dGluZxINCgV2YWx1ZRgDIAEoCSKDAQoQ",
            "U2V0dGluZ3NSZXNwb25zZRIvCgZzdGF0dXMYASABKA4yHy5Bcm1hZGFQcm90",
            "b2NvbC5lUmVzcG9uc2VTdGF0dXMSPgoSc2V0dGluZ0Rlc2NyaXB0aW9uGAIg",
            "ASgLMiIuQXJtYWRhUHJvdG9jb2wuU2V0dGluZ0Rlc2NyaXB0aW9uIqYBChJT",
            "ZXR0aW5nRGVzY3JpcHRpb24SMgoMc2V0dGluZ1ZhbHVlGAEgASgLMhwuQXJt",
            "YWRhUHJvdG9jb2wuU2V0dGluZ1ZhbHVlEiMKBHR5cGUYAiABKA4yFS5Bcm1h",
            "ZGFQcm90b2NvbC5lVHlwZRIMCgR1bml0GAMgASgJEgsKA21pbhgEIAEoARIL",
            "CgNtYXgYBSABKAESDwoHY2hvaWNlcxgGIAMoCSIVCgZTdHJpbmcSCwoDdmFs",
            "GAEgASgJIhcKCEhhc2hDb2RlEgsKA3ZhbBgBIAEoBSJaCghSZXNwb25zZRIM",
            "CgR3aGVuGAEgASgDEi8KBnN0YXR1cxgCIAEoDjIfLkFybWFkYVByb3RvY29s",
            "LmVSZXNwb25zZVN0YXR1cxIPCgdtZXNzYWdlGAMgASgJImcKEUxpc3RPZklu",
            "c3RydW1lbnRzEgwKBG5hbWUYASABKAkSRAoVaW5zdHJ1bWVudEFuZExvY2F0",
            "aW9uGAIgAygLMiUuQXJtYWRhUHJvdG9jb2wuSW5zdHJ1bWVudEFuZExvY2F0",
            "aW9uIjkKDExpc3RPZlN0YXRlcxIpCgVzdGF0ZRgBIAMoCzIaLkFybWFkYVBy",
            "b3RvY29sLlN0YXRlVmFsdWUiRQoOTGlzdE9mU2V0dGluZ3MSMwoHc2V0dGlu",
            "ZxgBIAMoCzIiLkFybWFkYVByb3RvY29sLlNldHRpbmdEZXNjcmlwdGlvbiI6",
            "Cg5MaXN0T2ZDb21tYW5kcxIoCgdjb21tYW5kGAEgAygLMhcuQXJtYWRhUHJv",
            "dG9jb2wuQ29tbWFuZCIgCgpJbnN0cnVtZW50EhIKCmluc3RydW1lbnQYASAB",
            "KAkiPQoVSW5zdHJ1bWVudEFuZExvY2F0aW9uEhIKCmluc3RydW1lbnQYASAB",
            "KAkSEAoIbG9jYXRpb24YAiABKAkimAEKB0NvbW1hbmQSEgoKaW5zdHJ1bWVu",
            "dBgBIAEoCRIMCgRuYW1lGAIgASgJEiMKBHR5cGUYAyABKA4yFS5Bcm1hZGFQ",
            "cm90b2NvbC5lVHlwZRINCgV2YWx1ZRgEIAEoCRIMCgR1bml0GAUgASgJEgsK",
            "A21pbhgGIAEoARILCgNtYXgYByABKAESDwoHY2hvaWNlcxgIIAMoCSLrAQoJ",
            "VXN2QWN0aW9uEgoKAmlkGAEgASgJEgwKBHR5cGUYAiABKAkSMAoId2Fwb2lu",
            "dDEYAyABKAsyHi5Bcm1hZGFQcm90b2NvbC5Bcm1hZGFXYXlwb2ludBIwCgh3",
            "YXBvaW50MhgEIAEoCzIeLkFybWFkYVByb3RvY29sLkFybWFkYVdheXBvaW50",
            "Eg0KBXNwZWVkGAUgASgBEhYKDmFwcHJvYWNoX3NwZWVkGAYgASgBEg4KBnJh",
            "ZGl1cxgHIAEoARIYChByYWRpdXNfZGlyZWN0aW9uGAggASgJEg8KB2hlYWRp",
            "bmcYCSABKAEiYwoNVXN2QWN0aW9uTGlzdBIKCgJpZBgBIAEoCRItCgp1c3ZB",
            "Y3Rpb25zGAIgAygLMhkuQXJtYWRhUHJvdG9jb2wuVXN2QWN0aW9uEhcKD2Zy",
            "b21JREZvclVwZGF0ZRgDIAEoCSK7AQoOQXJtYWRhV2F5cG9pbnQSDAoEbmFt",
            "ZRgBIAEoCRIKCgJpZBgCIAEoCRISCgpwb3NpdGlvbl94GAMgASgBEhIKCnBv",
            "c2l0aW9uX3kYBCABKAESDgoGcmFkaXVzGAUgASgBEhwKFGV4Y2x1c2lvblpv",
            "bmVFbmFibGVkGAYgASgIEjkKCGJlaGF2aW9yGAcgASgOMicuQXJtYWRhUHJv",
            "dG9jb2wuZVZlc3NlbFdheXBvaW50QmVoYXZpb3IiSAoRQWN0aW9uTGlzdENv",
            "bnRyb2wSMwoHY29udHJvbBgBIAEoDjIiLkFybWFkYVByb3RvY29sLmVBY3Rp",
            "b25MaXN0Q29udHJvbCKuAQoTUENvbW1zU2lnbmFsTWVzc2FnZRIvCgdhbmFs",
            "b2dzGAEgAygLMh4uQXJtYWRhUHJvdG9jb2wuR3JlZW5TZWFBbmFsb2cSMwoJ",
            "ZGlnaXRpYWxzGAIgAygLMiAuQXJtYWRhUHJvdG9jb2wuR3JlZW5TZWFEaWdp",
            "dGlhbBIxCghtZXNzYWdlcxgDIAMoCzIfLkFybWFkYVByb3RvY29sLkdyZWVu",
            "U2VhTWVzc2FnZSItCg5HcmVlblNlYUFuYWxvZxIMCgRuYW1lGAEgASgJEg0K",
            "BXZhbHVlGAIgASgBIi8KEEdyZWVuU2VhRGlnaXRpYWwSDAoEbmFtZRgBIAEo",
            "CRINCgV2YWx1ZRgCIAEoCCIuCg9HcmVlblNlYU1lc3NhZ2USDAoEbmFtZRgB",
            "IAEoCRINCgV2YWx1ZRgCIAEoCSJNCg1SZXF1ZXN0U3RhdHVzEi0KBnN0YXR1",
            "cxgBIAEoDjIdLkFybWFkYVByb3RvY29sLmVSZXR1cm5TdGF0dXMSDQoFdmFs",
            "dWUYAiABKAkiGwoMc3FsU3RhdGVtZW50EgsKA3NxbBgBIAEoCSI7Cg1zcWxS",
            "ZXR1cm5Sb3dzEioKBHJvd3MYASADKAsyHC5Bcm1hZGFQcm90b2NvbC5zcWxS",
            "ZXR1cm5Sb3ciHQoMc3FsUmV0dXJuUm93Eg0KBWZpZWxkGAEgAygJIgcKBWVt",
            "cHR5KkgKCWVMb2dMZXZlbBIMCghMT0dfSU5GTxAAEg0KCUxPR19FVkVOVBAB",
            "Eg8KC0xPR19XQVJOSU5HEAISDQoJTE9HX0VSUk9SEAMqXwoPZVJlc3BvbnNl",
            "U3RhdHVzEhYKElJFU1BPTlNFX1VOREVGSU5FRBAAEg8KC1JFU1BPTlNFX09L",
            "EAESCwoHV0FSTklORxACEgkKBUVSUk9SEAMSCwoHT0ZGTElORRAEKpABChJl",
            "QWN0aW9uTGlzdENvbnRyb2wSCAoETk9ORRAAEhEKDVBBVVNFX01JU1NJT04Q",
            "ARIICgRNT0RFEAISCQoFQUJPUlQQAxIMCghHT19UT19JRBAEEg0KCVVQREFU",
            "RV9JRBAFEhEKDVNUQVJUX01JU1NJT04QBhIMCghBQ0NFUFRFRBAHEgoKBkRF",
            "TklFRBAIKjQKF2VWZXNzZWxXYXlwb2ludEJlaGF2aW9yEggKBE5vbmUQABIP",
            "CgtMb2l0ZXJPcmJpdBABKmsKBWVUeXBlEhYKElVOREVGSU5FRF9DTURfVFlQ",
            "RRAAEgcKA0lOVBABEgoKBkRPVUJMRRACEggKBEVOVU0QAxIICgRCT09MEAQS",
            "CgoGQlVUVE9OEAUSCgoGU1RSSU5HEAYSCQoFR1JBUEgQByowCg1lUmV0dXJu",
            "U3RhdHVzEgYKAk9LEAASCgoGTk9UX09LEAESCwoHVU5LTk9XThACMuEPCg1B",
            "cm1hZGFCYWNrZW5kEkIKDEdldEhlYXJ0YmVhdBIWLkFybWFkYVByb3RvY29s",
            "LlN0cmluZxoYLkFybWFkYVByb3RvY29sLlJlc3BvbnNlIgASUQoRR2V0TGlz",
            "dE9mQ29tbWFuZHMSGi5Bcm1hZGFQcm90b2NvbC5JbnN0cnVtZW50Gh4uQXJt",
            "YWRhUHJvdG9jb2wuTGlzdE9mQ29tbWFuZHMiABJNCg9HZXRMaXN0T2ZTdGF0",
            "ZXMSGi5Bcm1hZGFQcm90b2NvbC5JbnN0cnVtZW50GhwuQXJtYWRhUHJvdG9j",
            "b2wuTGlzdE9mU3RhdGVzIgASUQoRR2V0TGlzdE9mU2V0dGluZ3MSGi5Bcm1h",
            "ZGFQcm90b2NvbC5JbnN0cnVtZW50Gh4uQXJtYWRhUHJvdG9jb2wuTGlzdE9m",
            "U2V0dGluZ3MiABJKCgxHZXROZXdFdmVudHMSGi5Bcm1hZGFQcm90b2NvbC5J",
            "bnN0cnVtZW50GhwuQXJtYWRhUHJvdG9jb2wuTGlzdE9mRXZlbnRzIgASQgoI",
            "R2V0U3RhdGUSFS5Bcm1hZGFQcm90b2NvbC5TdGF0ZRodLkFybWFkYVByb3Rv",
            "Y29sLlN0YXRlUmVzcG9uc2UiABJJCgpHZXRTZXR0aW5nEhcuQXJtYWRhUHJv",
            "dG9jb2wuU2V0dGluZxogLkFybWFkYVByb3RvY29sLlNldHRpbmdzUmVzcG9u",
            "c2UiABJLCgpTZXRTZXR0aW5nEhwuQXJtYWRhUHJvdG9jb2wuU2V0dGluZ1Zh",
            "bHVlGh0uQXJtYWRhUHJvdG9jb2wuUmVxdWVzdFN0YXR1cyIAEkoKDkV4ZWN1",
            "dGVDb21tYW5kEhcuQXJtYWRhUHJvdG9jb2wuQ29tbWFuZBodLkFybWFkYVBy",
            "b3RvY29sLlJlcXVlc3RTdGF0dXMiABJqChtHZXRDaGFuZ2VkU3RhdGVzQW5k",
            "U2V0dGluZ3MSJS5Bcm1hZGFQcm90b2NvbC5JbnN0cnVtZW50QW5kUmV2aXNp",
            "b24aIi5Bcm1hZGFQcm90b2NvbC5MaXN0T2ZOYW1lQW5kVmFsdWUiABJSChRH",
            "ZXRMaXN0T2ZJbnN0cnVtZW50cxIVLkFybWFkYVByb3RvY29sLmVtcHR5GiEu",
            "QXJtYWRhUHJvdG9jb2wuTGlzdE9mSW5zdHJ1bWVudHMiABJYChpHZXRMaXN0",
            "T2ZPbmxpbmVJbnN0cnVtZW50cxIVLkFybWFkYVByb3RvY29sLmVtcHR5GiEu",
            "QXJtYWRhUHJvdG9jb2wuTGlzdE9mSW5zdHJ1bWVudHMiABJRChBFeGVjdXRl",
            "U1FMU3RyaW5nEhwuQXJtYWRhUHJvdG9jb2wuc3FsU3RhdGVtZW50Gh0uQXJt",
            "YWRhUHJvdG9jb2wuc3FsUmV0dXJuUm93cyIAElkKF0V4ZWN1dGVVcGxvYWRB",
            "Y3Rpb25MaXN0Eh0uQXJtYWRhUHJvdG9jb2wuVXN2QWN0aW9uTGlzdBodLkFy",
            "bWFkYVByb3RvY29sLlJlcXVlc3RTdGF0dXMiABJRChNFeGVjdXRlVXBsb2Fk",
            "QWN0aW9uEhkuQXJtYWRhUHJvdG9jb2wuVXN2QWN0aW9uGh0uQXJtYWRhUHJv",
            "dG9jb2wuUmVxdWVzdFN0YXR1cyIAEmQKHkV4ZWN1dGVVcGxvYWRBY3Rpb25M",
            "aXN0Q29udHJvbBIhLkFybWFkYVByb3RvY29sLkFjdGlvbkxpc3RDb250cm9s",
            "Gh0uQXJtYWRhUHJvdG9jb2wuUmVxdWVzdFN0YXR1cyIAEmEKGUV4ZWN1dGVV",
            "cGxvYWRQQ29tbXNTaWduYWwSIy5Bcm1hZGFQcm90b2NvbC5QQ29tbXNTaWdu",
            "YWxNZXNzYWdlGh0uQXJtYWRhUHJvdG9jb2wuUmVxdWVzdFN0YXR1cyIAEnIK",
            "GkdldEluc3RydW1lbnRTdGF0dXNDaGFuZ2VzEikuQXJtYWRhUHJvdG9jb2wu",
            "SW5zdHJ1bWVudEFuZFRpbWVpbnRlcnZhbBonLkFybWFkYVByb3RvY29sLklu",
            "c3RydW1lbnRBbmRTdGF0dXNMaXN0IgAScAoTR2V0SW5zdHJ1bWVudEV2ZW50",
            "cxIxLkFybWFkYVByb3RvY29sLkluc3RydW1lbnRBbmRMZXZlbEFuZFRpbWVp",
            "bnRlcnZhbBokLkFybWFkYVByb3RvY29sLkluc3RydW1lbnRFdmVudHNMaXN0",
            "IgASYAoZR2V0SW5zdHJ1bWVudFN0YXR1c1N0cmluZxIpLkFybWFkYVByb3Rv",
            "Y29sLkluc3RydW1lbnRBbmRUaW1laW50ZXJ2YWwaFi5Bcm1hZGFQcm90b2Nv",
            "bC5TdHJpbmciABJfChhHZXRJbnN0cnVtZW50RXZlbnRTdHJpbmcSKS5Bcm1h",
            "ZGFQcm90b2NvbC5JbnN0cnVtZW50QW5kVGltZWludGVydmFsGhYuQXJtYWRh",
            "UHJvdG9jb2wuU3RyaW5nIgASTQoOR2V0RGF0YVN1bW1hcnkSIS5Bcm1hZGFQ",
            "cm90b2NvbC5JbnN0cnVtZW50QW5kVGltZRoWLkFybWFkYVByb3RvY29sLlN0",
            "cmluZyIAEkcKDUdldExhdGVzdERhdGESGi5Bcm1hZGFQcm90b2NvbC5JbnN0",
            "cnVtZW50GhguQXJtYWRhUHJvdG9jb2wuUmVzcG9uc2UiAEIRqgIOQXJtYWRh",
            "UHJvdG9jb2xiBnByb3RvMw=="));
      // The empty array says the schema depends on no other descriptor files. The outer type info
      // takes the six enum types in declaration order, null for file-level extensions, and one
      // entry for each of the 44 top-level messages. Google.Protobuf matches these entries to the
      // schema by position, so reordering any of them breaks the mapping. In each message entry
      // the string array gives C# property names in field order. For example, the Instrument
      // message's field becomes "Instrument_" because a property cannot share its class's name.
      // The empty message passes null because it has no fields. The trailing nulls mean no oneofs,
      // nested enums, extensions or nested messages.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::ArmadaProtocol.eLogLevel), typeof(global::ArmadaProtocol.eResponseStatus), typeof(global::ArmadaProtocol.eActionListControl), typeof(global::ArmadaProtocol.eVesselWaypointBehavior), typeof(global::ArmadaProtocol.eType), typeof(global::ArmadaProtocol.eReturnStatus), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentAndRevision), global::ArmadaProtocol.InstrumentAndRevision.Parser, new[]{ "Instrument", "Revision" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ListOfNameAndValue), global::ArmadaProtocol.ListOfNameAndValue.Parser, new[]{ "Revision", "NameAndValue" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.NameAndValue), global::ArmadaProtocol.NameAndValue.Parser, new[]{ "Status", "Name", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentAndTime), global::ArmadaProtocol.InstrumentAndTime.Parser, new[]{ "Instrument", "Starttime", "Endtime" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentAndTimeinterval), global::ArmadaProtocol.InstrumentAndTimeinterval.Parser, new[]{ "Instruments", "Starttime", "Endtime", "NumCells" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval), global::ArmadaProtocol.InstrumentAndLevelAndTimeinterval.Parser, new[]{ "Instruments", "Levels", "Starttime", "Endtime", "NumCells" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentAndStatusList), global::ArmadaProtocol.InstrumentAndStatusList.Parser, new[]{ "InstrumentAndStatus" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentAndStatus), global::ArmadaProtocol.InstrumentAndStatus.Parser, new[]{ "Instrument", "CellStatusStatistics" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.CellStatusStatistics), global::ArmadaProtocol.CellStatusStatistics.Parser, new[]{ "Timestamp", "NumberOfUndefined", "NumberOfOKs", "NumberOfWarnings", "NumberOfErrors", "NumberOfOfflines" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ListOfEvents), global::ArmadaProtocol.ListOfEvents.Parser, new[]{ "Event" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.Event), global::ArmadaProtocol.Event.Parser, new[]{ "Timestamp", "Level", "Logger", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentEventsList), global::ArmadaProtocol.InstrumentEventsList.Parser, new[]{ "InstrumentEvents" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentEvents), global::ArmadaProtocol.InstrumentEvents.Parser, new[]{ "Instrument", "Event" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.EventItem), global::ArmadaProtocol.EventItem.Parser, new[]{ "Timestamp", "NumberOfInfos", "NumberOfEvents", "NumberOfWarnings", "NumberOfErrors" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.State), global::ArmadaProtocol.State.Parser, new[]{ "Instrument", "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.StateValue), global::ArmadaProtocol.StateValue.Parser, new[]{ "State", "Type", "Value", "Unit" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.StateResponse), global::ArmadaProtocol.StateResponse.Parser, new[]{ "Status", "StateValue" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.Setting), global::ArmadaProtocol.Setting.Parser, new[]{ "Instrument", "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.SettingValue), global::ArmadaProtocol.SettingValue.Parser, new[]{ "Setting", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.SettingsResponse), global::ArmadaProtocol.SettingsResponse.Parser, new[]{ "Status", "SettingDescription" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.SettingDescription), global::ArmadaProtocol.SettingDescription.Parser, new[]{ "SettingValue", "Type", "Unit", "Min", "Max", "Choices" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.String), global::ArmadaProtocol.String.Parser, new[]{ "Val" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.HashCode), global::ArmadaProtocol.HashCode.Parser, new[]{ "Val" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.Response), global::ArmadaProtocol.Response.Parser, new[]{ "When", "Status", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ListOfInstruments), global::ArmadaProtocol.ListOfInstruments.Parser, new[]{ "Name", "InstrumentAndLocation" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ListOfStates), global::ArmadaProtocol.ListOfStates.Parser, new[]{ "State" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ListOfSettings), global::ArmadaProtocol.ListOfSettings.Parser, new[]{ "Setting" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ListOfCommands), global::ArmadaProtocol.ListOfCommands.Parser, new[]{ "Command" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.Instrument), global::ArmadaProtocol.Instrument.Parser, new[]{ "Instrument_" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.InstrumentAndLocation), global::ArmadaProtocol.InstrumentAndLocation.Parser, new[]{ "Instrument", "Location" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.Command), global::ArmadaProtocol.Command.Parser, new[]{ "Instrument", "Name", "Type", "Value", "Unit", "Min", "Max", "Choices" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.UsvAction), global::ArmadaProtocol.UsvAction.Parser, new[]{ "Id", "Type", "Wapoint1", "Wapoint2", "Speed", "ApproachSpeed", "Radius", "RadiusDirection", "Heading" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.UsvActionList), global::ArmadaProtocol.UsvActionList.Parser, new[]{ "Id", "UsvActions", "FromIDForUpdate" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ArmadaWaypoint), global::ArmadaProtocol.ArmadaWaypoint.Parser, new[]{ "Name", "Id", "PositionX", "PositionY", "Radius", "ExclusionZoneEnabled", "Behavior" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.ActionListControl), global::ArmadaProtocol.ActionListControl.Parser, new[]{ "Control" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.PCommsSignalMessage), global::ArmadaProtocol.PCommsSignalMessage.Parser, new[]{ "Analogs", "Digitials", "Messages" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.GreenSeaAnalog), global::ArmadaProtocol.GreenSeaAnalog.Parser, new[]{ "Name", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.GreenSeaDigitial), global::ArmadaProtocol.GreenSeaDigitial.Parser, new[]{ "Name", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.GreenSeaMessage), global::ArmadaProtocol.GreenSeaMessage.Parser, new[]{ "Name", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.RequestStatus), global::ArmadaProtocol.RequestStatus.Parser, new[]{ "Status", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.sqlStatement), global::ArmadaProtocol.sqlStatement.Parser, new[]{ "Sql" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.sqlReturnRows), global::ArmadaProtocol.sqlReturnRows.Parser, new[]{ "Rows" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.sqlReturnRow), global::ArmadaProtocol.sqlReturnRow.Parser, new[]{ "Field" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ArmadaProtocol.empty), global::ArmadaProtocol.empty.Parser, null, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
