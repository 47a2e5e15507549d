/*
 * Names two ownership kinds, numbered 0 and 1 by their declaration order.
 */
namespace FastDDS {

public enum OwnershipQosPolicyKind {
  SHARED_OWNERSHIP_QOS,
  EXCLUSIVE_OWNERSHIP_QOS
}

}
