/*
 * Names two view states as 1 and 2; the default value 0 matches neither.
 */
namespace FastDDS {

public enum ViewStateKind {
  NEW_VIEW_STATE=1,
  NOT_NEW_VIEW_STATE=2
}

}
