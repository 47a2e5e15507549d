/*
 * Names two sample states as 1 and 2; the default value 0 matches neither.
 */
namespace FastDDS {

public enum SampleStateKind {
  READ_SAMPLE_STATE=1,
  NOT_READ_SAMPLE_STATE=2
}

}
