/*
 * Stores an epsilon value and a neighbour count in a nested Settings object, which the outer class
 * holds by reference, and lets a Handler edit both through ExposeGui.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel.EC3D
{
    public class DBScanSettings
    {
        public Settings settings;

        public DBScanSettings(Settings s)
        {
            settings = s;
        }
        public class Settings : Host
        {
           
            private int _minPts;
            private double _epsilon;

            public Settings(double eps, int minPts)
            {
                _epsilon = eps;
                _minPts = minPts;
            }

            public int MinPts { get { return _minPts; } set { _minPts = value; } }
            public double Epsilon { get { return _epsilon; } set { _epsilon = value; } }

            /// <summary>
            /// Both fields are passed by ref, so edits made through the Handler change the values
            /// the properties return.
            /// </summary>
            public void ExposeGui(Handler v)
            {
                v.DoubleWithXYUnit("Epsilon", ref _epsilon);
                v.Int("Number of neighbours", ref _minPts, " pts");
            }

        }
    }
}
