namespace FastDDS {

/// <summary>
/// Declares an int-based enum that has no named members; values exist only as casts.
/// </summary>
public enum QosPolicyId_t {

}

}
