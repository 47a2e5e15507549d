namespace FastDDS {

/// <summary>
/// Declares an int-based enum without named members; values come only from casts.
/// </summary>
public enum PublishModeQosPolicyKind_t {

}

}
