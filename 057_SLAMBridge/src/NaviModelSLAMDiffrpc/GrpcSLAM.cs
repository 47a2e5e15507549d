using pbr = global::Google.Protobuf.Reflection;

namespace NaviModelSLAMDiffrpc {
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
