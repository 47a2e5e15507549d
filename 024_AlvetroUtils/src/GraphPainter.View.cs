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
