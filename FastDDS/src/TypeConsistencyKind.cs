/*
 * Declares the TypeConsistencyKind enum in FastDDS with the default int underlying type.
 */
namespace FastDDS {

public enum TypeConsistencyKind {

}

}
