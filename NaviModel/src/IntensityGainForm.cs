using System;
using System.Windows.Forms;
using Alvetro.Common.DTM.Maps.ColorModes;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// Docking "Gain Panel" of the intensity colour mode: the live histogram of the resulting
    /// intensities (its cursors set the palette range), the gain method in use, the head filters
    /// of the last statistics run, and the mode's statistics, reset and auto-palette commands.
    /// </summary>
    public class IntensityGainForm : EDockForm
    {
        /// <summary>A histogram view that repaints itself while its histogram fills (realtimeRefresh).</summary>
        public class HistogramControl : UserControlHistogramView
        {
            private readonly Timer refreshTimer = new Timer { Interval = 500 };

            public HistogramControl()
            {
                refreshTimer.Tick += (s, e) => Invalidate();
            }

            public bool realtimeRefresh
            {
                get => refreshTimer.Enabled;
                set => refreshTimer.Enabled = value;
            }

            /// <summary>Shows the whole value range of the histogram again.</summary>
            public void onZoomAll()
            {
                UseManualRange = false;
                Invalidate();
            }
        }

        public readonly HistogramControl histogramControlResultingIntensity = new HistogramControl { Dock = DockStyle.Fill };
        public readonly ComboBox gainMethodCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        public readonly ListBox headFilterList = new ListBox { Dock = DockStyle.Right, Width = 200 };

        public IntensityGainForm(NMColorMode_Intensity mode)
        {
            Text = "Gain Panel";
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(Button("Calculate Statistics", mode.onCalculateStatistics));
            buttons.Controls.Add(Button("Reset Live Histogram", mode.onResetLiveHistogram));
            buttons.Controls.Add(Button("Auto Palette", mode.onAutoPalette));
            Controls.Add(histogramControlResultingIntensity);
            Controls.Add(headFilterList);
            Controls.Add(gainMethodCombo);
            Controls.Add(buttons);
            gainMethodCombo.SelectionChangeCommitted += (s, e) => mode.selectGainMap(gainMethodCombo.SelectedItem as ColorFilter);
        }

        private static Button Button(string text, Action click)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => click();
            return b;
        }
    }
}
