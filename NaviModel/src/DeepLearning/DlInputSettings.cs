/*
 * Holds two deep-learning input parameters, a spatial frame interval and a smoothing window size,
 * in a nested settings object that the outer class wraps. ExposeGui hands the handler both backing
 * fields by ref under one section, so GUI edits land in the same fields the properties read.
 */
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;

namespace NaviModel.DeepLearning
{
    public class DlInputSettings
    {
        /// <summary>
        /// The constructor stores the reference as given, with no copy and no null check.
        /// </summary>
        public Settings settings;

        public DlInputSettings(Settings s)
        {
            settings = s;
        }

        public class Settings : Host
        {
            public double SpatialFrameInterval
            {
                get { return _spatialFrameInterval; }
                set { _spatialFrameInterval = value; }
            }

            public int SmoothingWindowSize
            {
                get { return _smoothingWindowSize; }
                set { _smoothingWindowSize = value; }
            }

            public void ExposeGui(Handler v)
            {
                v.Section("Input Settings", false);

                // The fields go by ref because C# cannot pass properties by ref.
                v.DoubleWithXYUnit("Spatial Frame Interval", ref _spatialFrameInterval);
                v.Int("Smoothing Window Size (Frames)", ref _smoothingWindowSize);
            }

            /// <summary>
            /// Defaults apply until a setter or the GUI handler changes them.
            /// </summary>
            private double _spatialFrameInterval = 0.2;
            private int _smoothingWindowSize = 7;
        }
    }
}
