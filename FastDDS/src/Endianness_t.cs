/*
 * Enum declared with no members; values come only from integer casts.
 */
namespace FastDDS {

public enum Endianness_t {

}

}
