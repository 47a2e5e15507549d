using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    /// <summary>
    /// Dockable window showing the long profile (height along KP) of the pipe, pipetracker data,
    /// digitized lines, tracks and events; the drawing is done by its LongProfilePanel.
    /// </summary>
    public class LongProfileWindow : EDockForm
    {
        /// <summary>The lines the panel can show or hide (by name through its showlines).</summary>
        public enum ExtraLines
        {
            Pipe,
            Track,
            DigitizedPipe,
            DigitizedLines,
            Pipetracker,
            PipetrackerFiltered,
            InnerAverage,
            OuterAverage,
        }

        public static Color GetExtraLineColor(ExtraLines line)
        {
            switch (line)
            {
                case ExtraLines.Pipe: return Color.Orange;
                case ExtraLines.Track: return Color.Cyan;
                case ExtraLines.DigitizedPipe: return Color.Magenta;
                case ExtraLines.DigitizedLines: return Color.White;
                case ExtraLines.Pipetracker: return Color.Red;
                case ExtraLines.PipetrackerFiltered: return Color.Yellow;
                case ExtraLines.InnerAverage: return Color.LightGreen;
                default: return Color.DarkGreen;
            }
        }

        /// <summary>
        /// The view of the panel: KP along x and height (m) along y, each centred on the panel
        /// and scaled by its own pixels-per-unit (m_dPxperMeter / (m_dPxperKp / 1000) is the
        /// vertical exaggeration).
        /// </summary>
        public class DrawParameters
        {
            public int w_px = 1;
            public int h_px = 1;
            public Graphics g;
            public Font f;
            public double m_dCenterX_Kp = 0.0;
            public double m_dCenterY_m = 0.0;
            public double m_dPxperKp = 1000.0;
            public double m_dPxperMeter = 10.0;
            public bool _followPos = false;
            public bool _followZoom = false;

            public double m_dCenterX_px => w_px * 0.5;
            public double m_dCenterY_px => h_px * 0.5;
            /// <summary>Width of the plot in KP; setting it rescales the KP axis.</summary>
            public double w_kp
            {
                get => w_px / m_dPxperKp;
                set => m_dPxperKp = w_px / value;
            }
            /// <summary>Height of the plot in metres.</summary>
            public double h_m => h_px / m_dPxperMeter;
            public double m_dKpMinX => Px2Kp(0);
            public double m_dKpMaxX => Px2Kp(w_px);

            public double Kp2Px(double kp) => m_dCenterX_px + (kp - m_dCenterX_Kp) * m_dPxperKp;
            public double Px2Kp(double px) => m_dCenterX_Kp + (px - m_dCenterX_px) / m_dPxperKp;
            /// <summary>Heights grow upwards, pixel rows downwards.</summary>
            public double Meter2Px(double m) => m_dCenterY_px - (m - m_dCenterY_m) * m_dPxperMeter;
        }

        public static string s_GetPersistString() => "LongProfileWindow";

        protected override string GetPersistString() => s_GetPersistString();

        private readonly LongProfilePanel longProfilePanel;

        public LongProfileWindow()
        {
            longProfilePanel = new LongProfilePanel { Dock = DockStyle.Fill };
            Controls.Add(longProfilePanel);
            Text = "Long Profile";
            MainForm.setDocking(this, DockState.DockBottom);
        }

        public override void OnUpdate(object param)
        {
            longProfilePanel.Invalidate();
        }

        public override void OnSelect(ESelectable sel)
        {
            longProfilePanel.Invalidate();
        }

        public override void Notify(NotifyCode nCode, IDocument doc)
        {
            longProfilePanel.Notify(nCode, (DataModel)doc);
        }

        internal void Reset()
        {
            longProfilePanel.Reset();
        }
    }
}
