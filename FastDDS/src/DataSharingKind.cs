/*
 * Declares an enum with no members, so any value must come from an integer cast.
 */
namespace FastDDS {

public enum DataSharingKind {

}

}
