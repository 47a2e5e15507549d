namespace FastDDS {

/// <summary>
/// Declares an int-based enum with no named members; values arrive only through casts.
/// </summary>
public enum ParticipantFilteringFlags {

}

}
