/*
 * By declaration order, KEEP_LAST_HISTORY_QOS is 0 and KEEP_ALL_HISTORY_QOS is 1.
 */
namespace FastDDS {

public enum HistoryQosPolicyKind {
  KEEP_LAST_HISTORY_QOS,
  KEEP_ALL_HISTORY_QOS
}

}
