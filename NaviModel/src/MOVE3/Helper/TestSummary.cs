/*
 * Base record for one observation's test results. Outside code fills the public fields, which are
 * read back through getter-only properties, and DataSnoopingSummary extends the record.
 */
namespace NaviModel.MOVE3.Helper
{
    public class TestSummary
    {
        public int                     _iIdxNoBase1 = -1;              // corresponds to the index noBase1 of the observation
        public int                     _iObsTypeMove3 = -1;            // corresponds to the observation type of the observation
        public int                     _iObsNumberMove3 = -1;          // corresponds to the observation number of the observation
        /// <summary>
        /// Unset integers stay -1 and unset doubles stay NaN, so readers can tell a missing value
        /// from zero.
        /// </summary>
        public int                     _iDimension = -1;
        public double                  _dTestValue = double.NaN;
        public double                  _dTestFactor = double.NaN;
        public double                  _dRedundancyNumberObs = double.NaN;
        public double                  _dEstimationError = double.NaN;

        /// <summary>
        /// Repeats the field initializers, so a fresh instance has every value marked unset.
        /// </summary>
        public TestSummary()
        {
            _iIdxNoBase1          = -1;
            _iObsTypeMove3        = -1;
            _iObsNumberMove3      = -1;
            _iDimension           = -1;
            _dTestValue           = double.NaN;
            _dTestFactor          = double.NaN;
            _dRedundancyNumberObs = double.NaN;
            _dEstimationError     = double.NaN;
        }

        public int IdxNoBase1
        {
            get { return _iIdxNoBase1; }
        }
        public int ObsTypeMove3
        {
            get { return _iObsTypeMove3; }
        }
        public int ObsNumberMove3
        {
            get { return _iObsNumberMove3; }
        }
        public int Dimension
        {
            get { return _iDimension; }
        }
        public double TestValue
        {
            get { return _dTestValue; }
        }
        public double TestFactor
        {
            get { return _dTestFactor; }
        }
        public double RedundancyNumberObs
        {
            get { return _dRedundancyNumberObs; }
        }
        public double EstimationError
        {
            get { return _dEstimationError; }
        }
        
        /// <summary>
        /// The index is one-based, so both the unset -1 and 0 count as invalid; only the index is
        /// checked, not the other values.
        /// </summary>
        public bool IsValid
        {
            get { return _iIdxNoBase1 > 0; }
        }
    }
}
