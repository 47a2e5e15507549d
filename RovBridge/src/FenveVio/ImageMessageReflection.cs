/*
 * Builds the protobuf descriptor for ImageMessage once, in the static constructor, and exposes it
 * through Descriptor. It lists three fields, TimestampMs, Image and ScanIndex, and depends on no
 * other descriptor.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenveVio {

	/// <summary>Holder for reflection information generated from ImageMessage.proto</summary>
	public static class ImageMessageReflection {
		#region Descriptor
		/// <summary>File descriptor for ImageMessage.proto</summary>
		public static pbr::FileDescriptor Descriptor {
			get { return descriptor; }
		}
		private static pbr::FileDescriptor descriptor;
		static ImageMessageReflection() {
			byte[] descriptorData = global::System.Convert.FromBase64String(
					string.Concat(
						"ChJJbWFnZU1lc3NhZ2UucHJvdG8SEkVlbHVtZUVpdmFQcm90b2NvbCJHCgxJ",
						"bWFnZU1lc3NhZ2USFAoMdGltZXN0YW1wX21zGAEgASgDEg0KBWltYWdlGAIg",
						"ASgMEhIKCnNjYW5faW5kZXgYAyABKANCFaoCEkVlbHVtZUVpdmFQcm90b2Nv",
						"bGIGcHJvdG8z"));
			// The empty dependency array means this descriptor references no other file. The
			// envelope's descriptor, by contrast, lists this one among its dependencies and so
			// triggers this constructor first.
			descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
					new pbr::FileDescriptor[] { },
					new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
						new pbr::GeneratedClrTypeInfo(typeof(global::FenveVio.ImageMessage), global::FenveVio.ImageMessage.Parser, new[]{ "TimestampMs", "Image", "ScanIndex" }, null, null, null, null)
					}));
		}
		#endregion

	}

}

#endregion Designer generated code
