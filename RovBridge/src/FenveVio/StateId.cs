/*
 * Declares the protobuf state codes for processing: not defined at zero, then initializing,
 * processing, and codes for missing sonar data, pipe diameter, image data or navigation data.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenveVio {

  #region Enums
  public enum StateId {
    [pbr::OriginalName("eStateIdNotDefined")] EStateIdNotDefined = 0,
    [pbr::OriginalName("eStateIdInitializing")] EStateIdInitializing = 1,
    [pbr::OriginalName("eStateIdProcessing")] EStateIdProcessing = 2,
    [pbr::OriginalName("eStateIdNoSonarDataReceived")] EStateIdNoSonarDataReceived = 3,
    [pbr::OriginalName("eStateIdNoPipeDiameterSpecified")] EStateIdNoPipeDiameterSpecified = 4,
    /// <summary>
    /// Combined conditions have their own codes rather than bit flags: 3 and 4 together are 5,
    /// while 3 | 4 would give 7, which means no navigation data.
    /// </summary>
    [pbr::OriginalName("eStateIdNoSonarDataReceivedAndNoPipeDiameterSpecified")] EStateIdNoSonarDataReceivedAndNoPipeDiameterSpecified = 5,
    [pbr::OriginalName("eStateIdNoImageDataReceived")] EStateIdNoImageDataReceived = 6,
    [pbr::OriginalName("eStateIdNoNavigationDataReceived")] EStateIdNoNavigationDataReceived = 7,
    [pbr::OriginalName("eStateIdNoImageDataReceivedAndNoNavigationDataReceived")] EStateIdNoImageDataReceivedAndNoNavigationDataReceived = 8,
  }

  #endregion
}

#endregion Designer generated code
