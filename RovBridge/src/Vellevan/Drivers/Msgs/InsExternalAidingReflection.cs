/*
 * Builds, once and on first use, the file descriptor that covers four message types, each bound to
 * its CLR type and parser: InsExternalPositionAiding, InsExternalVelocityAiding,
 * InsExternalGPSAiding and InsExternalTimeAiding. The descriptor is built from an embedded
 * serialized descriptor plus two dependency descriptors. After the static constructor has run,
 * Descriptor always returns that same instance.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Drivers.Msgs
{

    /// <summary>Holder for reflection information generated from Vellevan/drivers/msgs/InsExternalAiding.proto</summary>
    public static partial class InsExternalAidingReflection
    {

        #region Descriptor
        /// <summary>File descriptor for Vellevan/drivers/msgs/InsExternalAiding.proto</summary>
        public static pbr::FileDescriptor Descriptor
        {
            // Reading this property on first access runs the static constructor, which in turn
            // loads the Header and Geometry descriptors this one depends on.
            get { return descriptor; }
        }
        /// <summary>
        /// Assigned only in the static constructor.
        /// </summary>
        private static pbr::FileDescriptor descriptor;

        static InsExternalAidingReflection()
        {
            // The concatenated Base64 text is a serialized FileDescriptorProto; its message order
            // and field names must agree with the type-info list passed below.
            byte[] descriptorData = global::System.Convert.FromBase64String(
                string.Concat(
                    "CiloeXJvL2RyaXZlcnMvbXNncy9JbnNFeHRlcm5hbEFpZGluZy5wcm90bxIR",
                    "aHlyby5kcml2ZXJzLm1zZ3MaHWh5cm8vbXNncy9jb21tb24vSGVhZGVyLnBy",
                    "b3RvGiFoeXJvL21zZ3MvZ2VvbWV0cnkvR2VvbWV0cnkucHJvdG8ipwEKGUlu",
                    "c0V4dGVybmFsUG9zaXRpb25BaWRpbmcSKAoGaGVhZGVyGAEgASgLMhguaHly",
                    "by5tc2dzLmNvbW1vbi5IZWFkZXISLQoIcG9zaXRpb24YAiABKAsyGy5oeXJv",
                    "Lm1zZ3MuZ2VvbWV0cnkuVmVjdG9yMxIxCgxjb3ZfcG9zaXRpb24YAyABKAsy",
                    "Gy5oeXJvLm1zZ3MuZ2VvbWV0cnkuTWF0cml4WCKnAQoZSW5zRXh0ZXJuYWxW",
                    "ZWxvY2l0eUFpZGluZxIoCgZoZWFkZXIYASABKAsyGC5oeXJvLm1zZ3MuY29t",
                    "bW9uLkhlYWRlchItCgh2ZWxvY2l0eRgCIAEoCzIbLmh5cm8ubXNncy5nZW9t",
                    "ZXRyeS5WZWN0b3IzEjEKDGNvdl92ZWxvY2l0eRgDIAEoCzIbLmh5cm8ubXNn",
                    "cy5nZW9tZXRyeS5NYXRyaXhYIqcCChRJbnNFeHRlcm5hbEdQU0FpZGluZxIo",
                    "CgZoZWFkZXIYASABKAsyGC5oeXJvLm1zZ3MuY29tbW9uLkhlYWRlchItCghw",
                    "b3NpdGlvbhgCIAEoCzIbLmh5cm8ubXNncy5nZW9tZXRyeS5WZWN0b3IzEh0K",
                    "FWdwc19xdWFsaXR5X2luZGljYXRvchgDIAEoBRIcChRudW1iZXJfb2Zfc2F0",
                    "ZWxpdGllcxgEIAEoBRIoCiBob3Jpem9udGFsX2RpbHV0aW9uX29mX3ByZWNp",
                    "c2lvbhgFIAEoARIaChJnZW9pZGFsX3NlcGFyYXRpb24YBiABKAESIAoYYWdl",
                    "X29mX2RpZmZlcmVudGlhbF9kYXRhGAcgASgBEhEKCWJlYWNvbl9pZBgIIAEo",
                    "BSJxChVJbnNFeHRlcm5hbFRpbWVBaWRpbmcSKgoIdXRjX3RpbWUYASABKAsy",
                    "GC5oeXJvLm1zZ3MuY29tbW9uLkhlYWRlchIsCgpsb2NhbF90aW1lGAIgASgL",
                    "MhguaHlyby5tc2dzLmNvbW1vbi5IZWFkZXJiBnByb3RvMw=="));
            // Dependencies are passed as already-built descriptors, so their own static
            // constructors run before this one finishes. The four type-info entries are bound in
            // array order, so MessageTypes[i] is the descriptor paired with entry i: 0 for
            // position, 1 for velocity, 2 for GPS and 3 for time aiding. Each property-name array
            // must match its type's C# properties.
            descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
                new pbr::FileDescriptor[] { global::Vellevan.Msgs.Common.HeaderReflection.Descriptor, global::Vellevan.Msgs.Geometry.GeometryReflection.Descriptor, },
                new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
                        new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InsExternalPositionAiding), global::Vellevan.Drivers.Msgs.InsExternalPositionAiding.Parser, new[]{ "Header", "Position", "CovPosition" }, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InsExternalVelocityAiding), global::Vellevan.Drivers.Msgs.InsExternalVelocityAiding.Parser, new[]{ "Header", "Velocity", "CovVelocity" }, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InsExternalGPSAiding), global::Vellevan.Drivers.Msgs.InsExternalGPSAiding.Parser, new[]{ "Header", "Position", "GpsQualityIndicator", "NumberOfSatelities", "HorizontalDilutionOfPrecision", "GeoidalSeparation", "AgeOfDifferentialData", "BeaconId" }, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Vellevan.Drivers.Msgs.InsExternalTimeAiding), global::Vellevan.Drivers.Msgs.InsExternalTimeAiding.Parser, new[]{ "UtcTime", "LocalTime" }, null, null, null)
                    }));
        }
        #endregion

    }
    #region Messages
    #endregion

}
#endregion Designer generated code
