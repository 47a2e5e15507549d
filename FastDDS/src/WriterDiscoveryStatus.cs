/*
 * Names four writer discovery events, numbered implicitly 0 through 3 in declaration order.
 */
namespace FastDDS {

public enum WriterDiscoveryStatus {
  DISCOVERED_WRITER,
  CHANGED_QOS_WRITER,
  REMOVED_WRITER,
  IGNORED_WRITER
}

}
