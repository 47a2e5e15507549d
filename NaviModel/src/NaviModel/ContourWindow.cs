/*
 * Shows a ContourOptionsControl above an OK/Cancel bar. GuiLinker fills the control from its
 * options, with the control acting as both the watched container and the mapping object. settings
 * exposes the control's own options object.
 */
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>Asks for the contour export options (ContourOptionsControl); settings holds them after OK.</summary>
    public class ContourWindow : Form
    {
        private readonly ContourOptionsControl options = new ContourOptionsControl { Dock = DockStyle.Fill };

        /// <summary>
        /// Returns the control's co object itself, not a copy, so the caller sees the values it
        /// holds at the time it reads them.
        /// </summary>
        public ContourOptions settings => options.co;

        public ContourWindow()
        {
            Text = "Contour export";
            Width = 420;
            Height = 380;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(options);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            GuiLinker.copyToControls(options);
            GuiLinker.initChangeHandling(options, options);
        }
    }
}
