/*
 * Defines the protobuf alarm codes. ENoAlarm is zero, which is what an unset field reads as, and
 * there is one code each for image brightness and image sharpness.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenveVio {

  #region Enums
  public enum AlarmId {
    [pbr::OriginalName("eNoAlarm")] ENoAlarm = 0,
    [pbr::OriginalName("eAlarmIdImageBrightness")] EAlarmIdImageBrightness = 1,
    [pbr::OriginalName("eAlarmIdImageSharpness")] EAlarmIdImageSharpness = 2,
  }

  #endregion
}

#endregion Designer generated code
