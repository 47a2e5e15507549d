/*
 * Reliability kinds numbered 1 and 2, the same values EReliabilityKind uses.
 */
namespace FastDDS {

public enum ReliabilityQosPolicyKind {
  BEST_EFFORT_RELIABILITY_QOS=1,
  RELIABLE_RELIABILITY_QOS=2
}

}
