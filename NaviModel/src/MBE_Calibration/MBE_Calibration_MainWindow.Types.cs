using SelroNor;

namespace NaviModel.MBE_Calibration
{
    /// <summary>
    /// Types of the patch test (MBE calibration) main window that its panels and report use.
    /// The window itself (layout, GetControl, CreateProfile, MBECalibrationObject) is not written yet.
    /// </summary>
    public partial class MBE_Calibration_MainWindow
    {
        /// <summary>The kinds of control a user-designed calibration panel can hold (saved by name).</summary>
        public enum ControlsToUse
        {
            Files,
            Headers,
            CheckBox,
            ComboBox,
            ScatterPlot,
            GroupBox,
            Label,
            Log,
            Slider,
            Graph,
        }

        /// <summary>The sensor and offset a calibration result (and its report slide) belongs to.</summary>
        public class CalibrationSetup
        {
            public VesselSetup.Sensor sensor;
            public VesselSetup.Parameter parameter;
        }

        /// <summary>One calibrated quantity of the report: which sensor and parameter it is.</summary>
        public class CalibrationVariables
        {
            public CalibrationSetup setup = new CalibrationSetup();
        }
    }
}
