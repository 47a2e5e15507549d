#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ArmadaProtocol {

  #region Enums
  /// <summary>
  /// None sits at zero, so a message with this field absent decodes as None.
  /// </summary>
  public enum eActionListControl {
    [pbr::OriginalName("NONE")] None = 0,
    [pbr::OriginalName("PAUSE_MISSION")] PauseMission = 1,
    [pbr::OriginalName("MODE")] Mode = 2,
    [pbr::OriginalName("ABORT")] Abort = 3,
    [pbr::OriginalName("GO_TO_ID")] GoToId = 4,
    [pbr::OriginalName("UPDATE_ID")] UpdateId = 5,
    [pbr::OriginalName("START_MISSION")] StartMission = 6,
    [pbr::OriginalName("ACCEPTED")] Accepted = 7,
    [pbr::OriginalName("DENIED")] Denied = 8,
  }

  public enum eLogLevel {
    [pbr::OriginalName("LOG_INFO")] LogInfo = 0,
    [pbr::OriginalName("LOG_EVENT")] LogEvent = 1,
    [pbr::OriginalName("LOG_WARNING")] LogWarning = 2,
    [pbr::OriginalName("LOG_ERROR")] LogError = 3,
  }

  /// <summary>
  /// ResponseUndefined at zero keeps an absent status distinct from ResponseOk.
  /// </summary>
  public enum eResponseStatus {
    [pbr::OriginalName("RESPONSE_UNDEFINED")] ResponseUndefined = 0,
    [pbr::OriginalName("RESPONSE_OK")] ResponseOk = 1,
    [pbr::OriginalName("WARNING")] Warning = 2,
    [pbr::OriginalName("ERROR")] Error = 3,
    [pbr::OriginalName("OFFLINE")] Offline = 4,
  }

  /// <summary>
  /// Success is the zero value here, so an unset field reads as Ok.
  /// </summary>
  public enum eReturnStatus {
    [pbr::OriginalName("OK")] Ok = 0,
    [pbr::OriginalName("NOT_OK")] NotOk = 1,
    [pbr::OriginalName("UNKNOWN")] Unknown = 2,
  }

  public enum eType {
    [pbr::OriginalName("UNDEFINED_CMD_TYPE")] UndefinedCmdType = 0,
    [pbr::OriginalName("INT")] Int = 1,
    [pbr::OriginalName("DOUBLE")] Double = 2,
    [pbr::OriginalName("ENUM")] Enum = 3,
    [pbr::OriginalName("BOOL")] Bool = 4,
    [pbr::OriginalName("BUTTON")] Button = 5,
    [pbr::OriginalName("STRING")] String = 6,
    [pbr::OriginalName("GRAPH")] Graph = 7,
  }

  public enum eVesselWaypointBehavior {
    /// <summary>
    /// These schema names are mixed case, so JSON shows None and LoiterOrbit.
    /// </summary>
    [pbr::OriginalName("None")] None = 0,
    [pbr::OriginalName("LoiterOrbit")] LoiterOrbit = 1,
  }

  #endregion

  #region Messages
  #endregion

}

#endregion Designer generated code
