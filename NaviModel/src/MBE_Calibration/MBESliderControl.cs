/*
 * Maps the track bar's integer positions linearly onto the range the calibration gives for the
 * parameter's current value, labels the slider with the value and its unit, and writes each new
 * position back into the calibration's current setup while the user drags.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NaviModel.MBE;
using SelroNor;

namespace NaviModel.MBE_Calibration
{
    /// <summary>
    /// A slider that sets one value of the vessel setup (a head's offset, rotation or time lag) within
    /// the calibration's range for it, and recalculates the calibration with it.
    /// </summary>
    public class MBESliderControl : UserControl
    {
        /// <summary>
        /// Number of track positions across the range; for example a range of -1 to 1 moves 0.002
        /// per step.
        /// </summary>
        private const int Steps = 1000;
        private readonly TrackBar track = new TrackBar { Minimum = 0, Maximum = Steps, TickStyle = TickStyle.None, Dock = DockStyle.Fill };
        private readonly Label label = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 18 };

        public MBESliderControl(MBECalibration calibration, VesselSetup.Sensor sensor, VesselSetup.Parameter parameter)
        {
            // Same "sensor|parameter" tag format as PatchTestGraph uses.
            Tag = sensor + "|" + parameter;
            Size = new Size(300, 50);
            double value = calibration.getValue(sensor, parameter);
            Tuple<double, double> range = MBECalibration.GetMinMaxValue(parameter, value);
            Func<double> current = () => range.Item1 + (range.Item2 - range.Item1) * track.Value / Steps;
            // Inverse of current: a value halfway through the range starts the thumb at position
            // 500.
            track.Value = (int)Math.Round((value - range.Item1) / (range.Item2 - range.Item1) * Steps);
            Action show = () => label.Text = sensor + " " + parameter + ": " + current().ToString("F3") + " " + MBECalibration.GetUnitType(parameter);
            show();
            track.Scroll += (s, e) =>
            {
                show();
                // Every scroll event writes to whichever setup is current at that moment.
                calibration.setValue(calibration.getCurrentSetup(), sensor, parameter, current());
            };
            Controls.Add(track);
            Controls.Add(label);
        }
    }
}
