/*
 * Edits a BathyPlotOptions object through GuiLinker. The form builds labelled rows of controls,
 * and SerializeControls (the GuiObject side) pairs each settings field with its control. GuiLinker
 * uses this pairing to fill the controls from settings at construction and to watch the rows for
 * changes. After the dialog closes with OK, the caller reads settings.
 */
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>Asks for the bathymetry plot options (BathyPlotOptions), one row per value; settings holds them after OK.</summary>
    public class BathyPlotWindow : Form, GuiObject
    {
        /// <summary>
        /// Public, so the caller can read it after OK or fill it before the form is shown.
        /// </summary>
        public BathyPlotOptions settings = new BathyPlotOptions();

        private readonly TextBox textDirection = new TextBox(), textX = new TextBox(), textY = new TextBox(), textDist = new TextBox();
        private readonly CheckBox checkMin = new CheckBox { Text = "Find minimum", AutoSize = true }, checkMax = new CheckBox { Text = "Find maximum", AutoSize = true };
        private readonly CheckBox checkRaw = new CheckBox { Text = "Use raw points", AutoSize = true };
        private readonly TextBox textRawRadius = new TextBox();
        private readonly CheckBox checkRemove = new CheckBox { Text = "Remove points", AutoSize = true };
        private readonly TextBox textRemoveRadius = new TextBox();
        private readonly CheckBox checkGrid = new CheckBox { Text = "Grid the data", AutoSize = true };
        private readonly ComboBox comboSurface = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        public BathyPlotWindow()
        {
            Text = "Bathy plot";
            Width = 420;
            Height = 480;
            var rows = new Panel { Dock = DockStyle.Fill };
            // The check box rows pass an empty label, so their label cell stays blank.
            var t = OptionRows.Create(rows);
            OptionRows.Add(t, "Direction (deg)", textDirection);
            OptionRows.Add(t, "Spacing X", textX);
            OptionRows.Add(t, "Spacing Y", textY);
            OptionRows.Add(t, "Distance", textDist);
            OptionRows.Add(t, "", checkMin);
            OptionRows.Add(t, "", checkMax);
            OptionRows.Add(t, "", checkRaw);
            OptionRows.Add(t, "Raw point radius", textRawRadius);
            OptionRows.Add(t, "", checkRemove);
            OptionRows.Add(t, "Remove radius", textRemoveRadius);
            OptionRows.Add(t, "", checkGrid);
            OptionRows.Add(t, "Surface", comboSurface);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            // The bar flows right to left, so Cancel, added first, sits at the far right with OK
            // to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(rows);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            // The controls are filled from settings first; then changes inside the rows panel are
            // hooked, with this form as the object that maps them.
            GuiLinker.copyToControls(this);
            GuiLinker.initChangeHandling(rows, this);
        }

        public void SerializeControls(GuiLinker g)
        {
            // Direction, spacing and distance all pass true as their last argument, while the
            // radius rows pass a settings flag in that place.
            g.Double(ref settings.dBathyDirection_deg, "deg", 1, textDirection, true);
            g.DoubleWithXYUnit(ref settings.dX_m, textX, true);
            g.DoubleWithXYUnit(ref settings.dY_m, textY, true);
            g.DoubleWithXYUnit(ref settings.dDist_m, textDist, true);
            g.Check(ref settings.bFindMin, checkMin);
            g.Check(ref settings.bFindMax, checkMax);
            g.Check(ref settings.bUseRawPoints, checkRaw);
            // The raw point radius line comes after its check box line, so the flag it passes is
            // the one Check has just handled; the same holds for the remove radius.
            g.DoubleWithXYUnit(ref settings.dRawpointRadius, textRawRadius, settings.bUseRawPoints);
            g.Check(ref settings.bRemovePoints, checkRemove);
            g.DoubleWithXYUnit(ref settings.dRemoveRadius_m, textRemoveRadius, settings.bRemovePoints);
            g.Check(ref settings.bGridTheData, checkGrid);
            // The surface combo takes its choices from vGeometryModes and passes false as its last
            // argument when that list is empty.
            g.Combo(ref settings.sGeometryMode, settings.vGeometryModes, comboSurface, settings.vGeometryModes.Count > 0);
        }
    }
}
