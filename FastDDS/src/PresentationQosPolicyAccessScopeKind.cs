namespace FastDDS {

/// <summary>
/// Declares an int-based enum with no named members, so every value is a cast.
/// </summary>
public enum PresentationQosPolicyAccessScopeKind {

}

}
