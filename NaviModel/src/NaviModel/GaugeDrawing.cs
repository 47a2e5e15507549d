using System;
using System.Drawing;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// A bar gauge: the name above, a bar filled from the left up to value within [min, max] (cLeft) and the rest
    /// (cRight), the value centred below. Used by the dashboard and touch panel gauge styles.
    /// </summary>
    public static class GaugeDrawing
    {
        public static void drawGauge(GraphicsWrapper gw, ERectangle r, GraphicsWrapper.GraphicsFont nameFont, GraphicsWrapper.GraphicsBrush nameBrush,
            GraphicsWrapper.GraphicsFont valueFont, GraphicsWrapper.GraphicsBrush valueBrush, double min, double max, double value, string name,
            Color cLeft, Color cRight)
        {
            double f = max > min && !double.IsNaN(value) ? Math.Max(0, Math.Min(1, (value - min) / (max - min))) : 0;
            double barh = r.Height * 0.25;
            double bary = r.CenterY - barh * 0.5;
            gw.FillRectangle(gw.CreateBrush(cRight), r.Left, bary, r.Width, barh);
            gw.FillRectangle(gw.CreateBrush(cLeft), r.Left, bary, r.Width * f, barh);
            gw.DrawString(name ?? "", nameFont, nameBrush, r.Left, bary, 0, 2);
            gw.DrawString(double.IsNaN(value) ? "-" : value.ToString("0.##"), valueFont, valueBrush, r.CenterX, bary + barh, 1, 0);
        }
    }
}
