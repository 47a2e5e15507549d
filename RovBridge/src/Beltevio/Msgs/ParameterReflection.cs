/*
 * Builds, once, the protobuf file descriptor for the Parameter and VectorParameter messages from a
 * serialized descriptor held as base64 text, and exposes it through Descriptor.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using Grpc.Core;
using System;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace Beltevio.Msgs {
public static class ParameterReflection {
  #region Descriptor
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  /// <summary>
  /// Set only by the static constructor, so it is assigned whenever Descriptor is read.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  static ParameterReflection() {
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "CihoeXJvL21zZ3MvZGVjaXNpb25fbGF5ZXIvUGFyYW1ldGVyLnByb3RvEgxo",
          "eWRyb25lLm1zZ3MimwEKCVBhcmFtZXRlchIMCgRuYW1lGAEgASgJEjMKBHR5",
          "cGUYAiABKA4yJS5oeWRyb25lLm1zZ3MuUGFyYW1ldGVyLlBhcmFtZXRlclR5",
          "cGUSDQoFdmFsdWUYAyABKAkiPAoNUGFyYW1ldGVyVHlwZRIICgRCT09MEAAS",
          "CwoHSU5URUdFUhABEggKBFJFQUwQAhIKCgZTVFJJTkcQAyI+Cg9WZWN0b3JQ",
          "YXJhbWV0ZXISKwoKcGFyYW1ldGVycxgBIAMoCzIXLmh5ZHJvbmUubXNncy5Q",
          "YXJhbWV0ZXJiBnByb3RvMw=="));
    // The empty dependency array means this descriptor imports no other file. The type info lists
    // Parameter, with its Name, Type and Value properties and its nested ParameterType enum, and
    // then VectorParameter, with Parameters. The messages appear in the order the descriptor
    // indexes them.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::Beltevio.Msgs.Parameter), global::Beltevio.Msgs.Parameter.Parser, new[]{ "Name", "Type", "Value" }, null, new[]{ typeof(global::Beltevio.Msgs.Parameter.Types.ParameterType) }, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Beltevio.Msgs.VectorParameter), global::Beltevio.Msgs.VectorParameter.Parser, new[]{ "Parameters" }, null, null, null, null)
        }));
  }
  #endregion

}
}
#endregion Designer generated code
