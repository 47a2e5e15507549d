/*
 * Test summary that adds an F-test value, which stays NaN until outside code assigns the public
 * field.
 */
namespace NaviModel.MOVE3.Helper
{
    public class DataSnoopingSummary : TestSummary
    {
        public double                  _dFTest = double.NaN;

        public DataSnoopingSummary() :base()
        {
            _dFTest = double.NaN;
        }

        public double FTest
        {
            get { return _dFTest; }
        }
    }
}
