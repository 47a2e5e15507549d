using pbr = global::Google.Protobuf.Reflection;

namespace NaviModelSLAMDiffrpc {
  // Left out of the build: the file generated from proto/NaviModelSLAMDiffrpc.proto declares ActionType.
#if false
  #region Enums
  /// <summary>
  /// Tells whether a diff entry adds an item to the displayed map or removes it.
  /// </summary>
  public enum ActionType {
    [pbr::OriginalName("Add")] Add = 0,
    [pbr::OriginalName("Remove")] Remove = 1,
  }

  #endregion
#endif

  #region Interfaces
  /// <summary>
  /// Receivers of diff updates implement matching add and remove calls for each item type they
  /// show.
  /// </summary>
  public interface PointDisplay {
    void add(ColorPointType item);

    void remove(ColorPointType item);
  }

  public interface LineDisplay {
    void add(LineType item);

    void remove(LineType poitemint);
  }

  public interface StatusDisplay {
    void setStatusMessage(string text);
  }

  public interface FrameDisplay {
    void add(KeyframeType item);

    void remove(KeyframeType item);
  }
  #endregion

}
