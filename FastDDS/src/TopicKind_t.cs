/*
 * Declares the TopicKind_t enum in FastDDS with the default int underlying type.
 */
namespace FastDDS {

public enum TopicKind_t {

}

}
