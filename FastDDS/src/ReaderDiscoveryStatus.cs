/*
 * Reader discovery event kinds; their values count up from zero in order.
 */
namespace FastDDS {

public enum ReaderDiscoveryStatus {
  DISCOVERED_READER,
  CHANGED_QOS_READER,
  REMOVED_READER,
  IGNORED_READER
}

}
