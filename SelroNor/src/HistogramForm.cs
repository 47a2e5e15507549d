using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace SelroNor
{
    /// <summary>A dockable window that shows one histogram (UserControlHistogramView) under a caption.</summary>
    public class HistogramForm : EDockForm
    {
        private readonly UserControlHistogramView view = new UserControlHistogramView { Dock = DockStyle.Fill };

        public HistogramForm()
        {
            Width = 500;
            Height = 300;
            Controls.Add(view);
        }

        public HistogramForm(Histogram h, string caption, double labelScale, bool useRangeBars) : this()
        {
            setup(h, caption, useRangeBars, labelScale);
        }

        /// <summary>Shows h; labels show value * labelScale; with useRangeBars the user can drag the range cursors.</summary>
        public void setup(Histogram h, string caption, bool useRangeBars, double labelScale = 1, bool hidePointCount = false)
        {
            Text = caption;
            view.useRangeBars = useRangeBars;
            view.labelScale = labelScale;
            view.HidePointCount = hidePointCount;
            view.SetHistogram(h);
        }
    }
}
