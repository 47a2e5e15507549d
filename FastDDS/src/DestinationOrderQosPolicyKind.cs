/*
 * Enum without members; its values exist only through integer casts or default.
 */
namespace FastDDS {

public enum DestinationOrderQosPolicyKind {

}

}
