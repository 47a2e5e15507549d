/*
 * Short-based enum whose values 0, 1 and 2 cross the native boundary unchanged.
 */
namespace FastDDS {

public enum DataRepresentationId_t : short {
  XCDR_DATA_REPRESENTATION=0,
  XML_DATA_REPRESENTATION=1,
  XCDR2_DATA_REPRESENTATION=2
}

}
