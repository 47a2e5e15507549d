/*
 * Lists the protobuf device classes, each tied to its wire number. Undefined is zero, which is
 * what an unset field holds. The values jump from 1 to 10, so they do not form a dense range or
 * index.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenveVio {

  #region Enums
  public enum DeviceClass {
    [pbr::OriginalName("DeviceClass_Undefined")] Undefined = 0,
    [pbr::OriginalName("DeviceClass_RobotBodyFrame")] RobotBodyFrame = 1,
    [pbr::OriginalName("DeviceClass_FLS_Sonar")] FlsSonar = 10,
    [pbr::OriginalName("DeviceClass_STX_Sonar")] StxSonar = 11,
    [pbr::OriginalName("DeviceClass_Camera")] Camera = 12,
  }

  #endregion
}

#endregion Designer generated code
