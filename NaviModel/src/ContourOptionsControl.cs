/*
 * A WinForms panel that shows the contour export options of co as labelled rows and links each
 * value to its control in SerializeControls. The From and To rows go with the range checkbox.
 */
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>The contour export options of the chart export form (ContourOptions), one row per value.</summary>
    public class ContourOptionsControl : UserControl, GuiObject
    {
        /// <summary>
        /// Public so the form can read or replace the options; SerializeControls always works on
        /// the current instance.
        /// </summary>
        public ContourOptions co = new ContourOptions();

        private readonly TextBox textCellSizeFactor = new TextBox(), textMinor = new TextBox(), textMajor = new TextBox();
        private readonly CheckBox checkRange = new CheckBox { Text = "Only contours in range", AutoSize = true };
        private readonly TextBox textFrom = new TextBox(), textTo = new TextBox(), textSmooth = new TextBox(), textRemoveSmall = new TextBox();
        private readonly CheckBox checkFlipZ = new CheckBox { Text = "Flip z", AutoSize = true };

        public ContourOptionsControl()
        {
            // Rows appear in the order they are added; blank labels leave the label cell empty
            // beside the checkboxes.
            var t = OptionRows.Create(this);
            OptionRows.Add(t, "Cell size factor", textCellSizeFactor);
            OptionRows.Add(t, "Minor interval", textMinor);
            OptionRows.Add(t, "Major interval", textMajor);
            OptionRows.Add(t, "", checkRange);
            OptionRows.Add(t, "From", textFrom);
            OptionRows.Add(t, "To", textTo);
            OptionRows.Add(t, "Smoothing passes", textSmooth);
            OptionRows.Add(t, "Remove contours shorter than", textRemoveSmall);
            OptionRows.Add(t, "", checkFlipZ);
        }

        public void SerializeControls(GuiLinker g)
        {
            g.Double(ref co.dCellSizeFactor, "", 1, textCellSizeFactor, true);
            g.DoubleWithXYUnit(ref co.dContourMinor_m, textMinor, true);
            g.DoubleWithXYUnit(ref co.dContourMajor_m, textMajor, true);
            g.Check(ref co.bRangeInterval, checkRange);
            // From and To pass bRangeInterval, linked one line earlier, in place of true, so both
            // rows go with the range checkbox.
            g.DoubleWithXYUnit(ref co.dContourFrom_m, textFrom, co.bRangeInterval);
            g.DoubleWithXYUnit(ref co.dContourTo_m, textTo, co.bRangeInterval);
            // nSmooth is an int, so it goes through a double to reach the editor and is cast back
            // afterwards.
            double smooth = co.nSmooth;
            g.Double(ref smooth, "", 1, textSmooth, true);
            // The cast drops any fraction, so a typed 2.7 becomes 2 passes.
            co.nSmooth = (int)smooth;
            g.DoubleWithXYUnit(ref co.dRemoveSmall_m, textRemoveSmall, true);
            g.Check(ref co.bFlipZ, checkFlipZ);
        }
    }
}
