using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    // The painter's view: the data range it shows (fitted to the lines or forced by the caller) and the
    // data -> pixel transform of the last draw, which mouse handlers and overlays use.
    public partial class GraphPainter
    {
        /// <summary>Data -> pixel transform of the last draw (null before the first).</summary>
        public Transform lastTransform;

        /// <summary>When set, the range shown instead of the one fitted to the lines.</summary>
        public EBoundingBox forcedViewSize;

        /// <summary>The x/y range of the visible lines' points (null when there are none).</summary>
        public EBoundingBox getFittedView()
        {
            var all = lines.Where(l => l.visible).SelectMany(l => l.pts).Where(p => p != null && !double.IsNaN(p.x) && !double.IsNaN(p.y)).ToList();
            if (all.Count == 0) return null;
            return new EBoundingBox(all.Min(p => p.x), all.Max(p => p.x), all.Min(p => p.y), all.Max(p => p.y));
        }

        /// <summary>The data range a view shows: its x and y limits, and the x centre and width.</summary>
        public class graphCorners
        {
            public double xmin, xmax, ymin, ymax;
            public double centerx => (xmin + xmax) * 0.5;
            public double width => xmax - xmin;
        }

        /// <summary>
        /// The range draw shows at zoom_percent (100: the whole view; more: its middle part magnified),
        /// or null when there is nothing to show.
        /// </summary>
        public graphCorners GetView(double zoom_percent = 100)
        {
            var view = forcedViewSize ?? getFittedView();
            if (view == null) return null;
            double f = 100.0 / Math.Max(zoom_percent, 1e-9);
            double cx = (view.xmin + view.xmax) * 0.5, hx = Math.Max((view.xmax - view.xmin) * 0.5, 1e-9) * f;
            double cy = (view.ymin + view.ymax) * 0.5, hy = Math.Max((view.ymax - view.ymin) * 0.5, 1e-9) * f;
            return new graphCorners { xmin = cx - hx, xmax = cx + hx, ymin = cy - hy, ymax = cy + hy };
        }

        public partial class GraphLine
        {
            /// <summary>The index'th of the graph colours; on white paper a darker shade of it.</summary>
            public void setDefaultLineColor(int index, bool whitePaper)
            {
                var c = AlvetroGraphColors.Colors[((index % AlvetroGraphColors.Colors.Length) + AlvetroGraphColors.Colors.Length) % AlvetroGraphColors.Colors.Length];
                color = whitePaper ? Color.FromArgb(c.R * 2 / 3, c.G * 2 / 3, c.B * 2 / 3) : c;
            }
        }

        /// <summary>A line whose points the user may move or delete in the graph window; the owner writes them back in savePoints.</summary>
        public abstract class EditableGraphLine : GraphLine
        {
            public virtual bool movePoint(int idx, EVector2D newPos)
            {
                if (idx < 0 || idx >= pts.Count) return false;
                pts[idx] = newPos;
                return true;
            }

            public virtual bool deletePoint(int idx)
            {
                if (idx < 0 || idx >= pts.Count) return false;
                pts.RemoveAt(idx);
                return true;
            }

            public virtual void savePoints() { }
        }
    }
}
