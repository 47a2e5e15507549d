/*
 * Memberless enum, so every value must be cast from an integer.
 */
namespace FastDDS {

public enum EndpointKind_t {

}

}
