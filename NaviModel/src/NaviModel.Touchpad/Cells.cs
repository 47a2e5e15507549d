using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    /// <summary>
    /// One part of a widget's row layout: w is its width in px (-1: takes the rest); paint draws it in r,
    /// dimmed when not enabled.
    /// </summary>
    abstract class cell
    {
        public double w;

        public abstract void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r, bool enabled);
    }

    /// <summary>Empty space of width w.</summary>
    class spacecell : cell
    {
        public spacecell(double w) { this.w = w; }

        public override void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r, bool enabled) { }
    }

    /// <summary>A state bar w px wide and h_caps caption heights high, centred upright in its rectangle.</summary>
    class indicatorcell : cell
    {
        double h_caps;
        Color color;

        public indicatorcell(double w, double h_caps, Color color)
        {
            this.w = w;
            this.h_caps = h_caps;
            this.color = color;
        }

        public override void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r, bool enabled)
        {
            double h = System.Math.Min(r.Height, h_caps * pa.caph);
            Color c = enabled ? color : Color.FromArgb(100, color);
            gw.FillRectangle(gw.CreateBrush(c), r.CenterX - w * 0.5, r.CenterY - h * 0.5, w, h);
        }
    }

    /// <summary>A picture w px wide (square), centred in its rectangle; a disabled one is not drawn.</summary>
    class bmcell : cell
    {
        Bitmap bm;

        public bmcell(Bitmap bm, double w)
        {
            this.bm = bm;
            this.w = w;
        }

        public override void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r, bool enabled)
        {
            if (bm == null || !enabled)
                return;
            double s = System.Math.Min(w, System.Math.Min(r.Width, r.Height));
            gw.DrawBitmap(bm, new ERectangle(r.CenterX - s * 0.5, r.CenterY - s * 0.5, s, s));
        }
    }

    /// <summary>
    /// Lines of text stacked and centred upright in the rectangle, each in its own font; alignx 0 puts them
    /// at the left, 1 in the middle.
    /// </summary>
    class textcell : cell
    {
        int alignx;
        List<KeyValuePair<string, PaintArgs.CapFont>> lines = new List<KeyValuePair<string, PaintArgs.CapFont>>();

        public textcell(int alignx)
        {
            this.alignx = alignx;
            w = -1;
        }

        public void addline(string text, PaintArgs.CapFont font)
        {
            lines.Add(new KeyValuePair<string, PaintArgs.CapFont>(text ?? "", font));
        }

        public override void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r, bool enabled)
        {
            Color c = enabled ? pa.skin.textColor : Color.FromArgb(100, pa.skin.textColor);
            var brush = gw.CreateBrush(c);
            double y = r.CenterY - lines.Sum(l => l.Value.caph * 1.5) * 0.5;
            double x = alignx == 0 ? r.Left : r.CenterX;
            foreach (var l in lines)
            {
                gw.DrawString(l.Key, l.Value.font, brush, x, y, alignx, 0);
                y += l.Value.caph * 1.5;
            }
        }
    }
}
