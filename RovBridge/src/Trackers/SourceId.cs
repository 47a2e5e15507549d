#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Trackers {

  #region Enums
  public enum SourceId {
    /// <summary>
    /// The same values are declared in the FenveVio namespace. Keep the two enums in step.
    /// </summary>
    [pbr::OriginalName("bathy")] Bathy = 0,
    [pbr::OriginalName("visual")] Visual = 1,
  }

  #endregion
}

namespace FenveVio {

  #region Enums
  /// <summary>
  /// Duplicate of Trackers.SourceId with identical values. Callers must qualify the name when both
  /// namespaces are imported.
  /// </summary>
  public enum SourceId {
    [pbr::OriginalName("bathy")] Bathy = 0,
    [pbr::OriginalName("visual")] Visual = 1,
  }

  #endregion
}

#endregion Designer generated code
