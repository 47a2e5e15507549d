/*
 * Declares the protobuf enums for task messages. ResultEnum grades how a task ended, and StateEnum
 * names the states a component or task can be in, each with its wire number.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Vellevan.Msgs.Task {

  #region Enums
  /// <summary>
  /// Result for executing a task
  /// </summary>
  public enum ResultEnum {
    [pbr::OriginalName("Ok")] Ok = 0,
    [pbr::OriginalName("Warning")] Warning = 1,
    [pbr::OriginalName("Error")] Error = 2,
  }

  /// <summary>
  /// State of a component or a task
  /// </summary>
  public enum StateEnum {
    [pbr::OriginalName("OFF")] Off = 0,
    [pbr::OriginalName("RESET")] Reset = 1,
    [pbr::OriginalName("ON")] On = 2,
    [pbr::OriginalName("INIT")] Init = 3,
    [pbr::OriginalName("IDLE")] Idle = 4,
    [pbr::OriginalName("START")] Start = 5,
    /// <summary>
    /// State numbers are sparse and skip 6, 7, 10, 12 and 14, so stepping by one from a state need
    /// not reach a declared value.
    /// </summary>
    [pbr::OriginalName("OP")] Op = 8,
    [pbr::OriginalName("CONNECT")] Connect = 9,
    [pbr::OriginalName("CHECK")] Check = 11,
    [pbr::OriginalName("UPDATE")] Update = 13,
    [pbr::OriginalName("SUSPEND")] Suspend = 15,
    [pbr::OriginalName("SUSPENDED")] Suspended = 16,
    [pbr::OriginalName("RESUME")] Resume = 17,
    /// <summary>
    /// Fault sits at 255, well apart from the other states.
    /// </summary>
    [pbr::OriginalName("FAULT")] Fault = 255,
  }

  #endregion

}

#endregion Designer generated code
