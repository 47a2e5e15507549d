/*
 * A WinForms panel that shows the bathy plot options of m_BPO as labelled rows and exchanges their
 * values through SerializeControls. The constructor only lays out the rows. SerializeControls
 * links each field of m_BPO to its control in the same order as the rows.
 */
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>The bathy plot export options of the chart export form (BathyPlotOptions), one row per value.</summary>
    public class BathyOptionControl : UserControl, GuiObject
    {
        /// <summary>
        /// Public so the form can read or replace the options; SerializeControls always works on
        /// the current instance.
        /// </summary>
        public BathyPlotOptions m_BPO = new BathyPlotOptions();

        private readonly ComboBox comboGeometry = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox textDirection = new TextBox(), textX = new TextBox(), textY = new TextBox(), textDist = new TextBox();
        private readonly CheckBox checkMin = new CheckBox { Text = "Find minimum", AutoSize = true };
        private readonly CheckBox checkMax = new CheckBox { Text = "Find maximum", AutoSize = true };
        private readonly CheckBox checkRaw = new CheckBox { Text = "Use raw points", AutoSize = true };
        private readonly TextBox textRawRadius = new TextBox();
        private readonly CheckBox checkRemove = new CheckBox { Text = "Remove points close to others", AutoSize = true };
        private readonly TextBox textRemoveRadius = new TextBox();
        private readonly CheckBox checkGrid = new CheckBox { Text = "Grid the data", AutoSize = true };

        public BathyOptionControl()
        {
            // Rows appear in the order they are added; blank labels leave the label cell empty
            // beside the checkboxes.
            var t = OptionRows.Create(this);
            OptionRows.Add(t, "Surface", comboGeometry);
            OptionRows.Add(t, "Direction (deg)", textDirection);
            OptionRows.Add(t, "Spacing x", textX);
            OptionRows.Add(t, "Spacing y", textY);
            OptionRows.Add(t, "Minimum distance", textDist);
            OptionRows.Add(t, "", checkMin);
            OptionRows.Add(t, "", checkMax);
            OptionRows.Add(t, "", checkRaw);
            OptionRows.Add(t, "Raw point radius", textRawRadius);
            OptionRows.Add(t, "", checkRemove);
            OptionRows.Add(t, "Remove radius", textRemoveRadius);
            OptionRows.Add(t, "", checkGrid);
        }

        public void SerializeControls(GuiLinker g)
        {
            // The geometry choices come from the options' own vGeometryModes list.
            g.Combo(ref m_BPO.sGeometryMode, m_BPO.vGeometryModes, comboGeometry, true);
            g.Double(ref m_BPO.dBathyDirection_deg, "deg", 1, textDirection, true);
            g.DoubleWithXYUnit(ref m_BPO.dX_m, textX, true);
            g.DoubleWithXYUnit(ref m_BPO.dY_m, textY, true);
            g.DoubleWithXYUnit(ref m_BPO.dDist_m, textDist, true);
            g.Check(ref m_BPO.bFindMin, checkMin);
            g.Check(ref m_BPO.bFindMax, checkMax);
            g.Check(ref m_BPO.bUseRawPoints, checkRaw);
            // Where other rows pass true, this one passes bUseRawPoints, which the line before has
            // just linked to its checkbox, so the radius row goes with that box.
            g.DoubleWithXYUnit(ref m_BPO.dRawpointRadius, textRawRadius, m_BPO.bUseRawPoints);
            g.Check(ref m_BPO.bRemovePoints, checkRemove);
            // In the same way, the remove radius row takes bRemovePoints, linked one line earlier.
            g.DoubleWithXYUnit(ref m_BPO.dRemoveRadius_m, textRemoveRadius, m_BPO.bRemovePoints);
            g.Check(ref m_BPO.bGridTheData, checkGrid);
        }
    }
}
