/*
 * Memberless enum; a value can only be produced by casting an integer.
 */
namespace FastDDS {

public enum DiscoveryProtocol {

}

}
