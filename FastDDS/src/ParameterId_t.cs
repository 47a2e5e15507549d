/*
 * Declares an enum over ushort with no named members; values exist only as casts.
 */
namespace FastDDS {

public enum ParameterId_t : ushort {

}

}
