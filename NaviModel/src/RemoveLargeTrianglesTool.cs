/*
 * Previews and applies removal of TIN triangles whose longest edge exceeds a chosen length. While
 * the form is open, the tool is the TIN's filter: getColor paints triangles over the limit red and
 * others grey, and getDirtyCode changes as the slider moves. OK marks those triangles deleted,
 * updates the TIN, clears the filter and remembers the length. Cancel only clears the filter.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Triangulator;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using System;

namespace NaviModel
{
    class RemoveLargeTrianglesTool : Host, ITinFilterOwner, ITinFilter
    {
        TinSurvey tin;
        double length = 10;
        double maxlength;
        double r2;

        public RemoveLargeTrianglesTool(TinSurvey tin)
        {
            this.tin = tin;
            tin.setFilter(this);
            maxlength = getMaxLength();
            length = Recent.getDouble("RemoveLargeTriangles", 10);
        }

        /// <summary>
        /// Slider upper bound: the longest edge over all triangles times 0.01; a longest squared
        /// edge of 250,000 gives 5.
        /// </summary>
        double getMaxLength()
        {
            var ts = tin?.GetTriangulator()?.GetTriangles();
            double m2 = 0;
            if (ts == null)
            {
                return 0;
            }
            foreach (var t in ts)
            {
                m2 = Math.Max(m2, trisize2(t));
            }
            return Math.Sqrt(m2) * 0.01;
        }

        public void ExposeGui(Handler v)
        {
            v.SliderWithXYUnit("Length", ref length, 0, maxlength, 1, true);
            if (v.action == exposeaction.each_frame)
            {
                // The length is scaled by 100 and squared, so length 10 gives r2 = 1,000,000 and
                // any edge longer than 1000 turns the triangle red.
                r2 = length * 100 * (length * 100);
            }
        }

        public void onok(Host h)
        {
            var ts = tin?.GetTriangulator()?.GetTriangles();
            if (ts == null)
            {
                EMessageBox.ShowError("No triangles", "Remove Large Triangles");
                return;
            }
            foreach (var t in ts)
            {
                t.isDeleted = isRed(t);
            }

            tin.update();
            tin.setFilter(null);
            Recent.setDouble("RemoveLargeTriangles", length);
        }

        internal void oncancel(Host h)
        {
            tin.setFilter(null);
        }

        public int getColor(tinTriangle t)
        {
            if (isRed(t))
            {
                // Colours are packed as 0xRRGGBB: red is 0xFF0000 and grey is 0x808080.
                return (255 << 16) | (0 << 8) | (0 << 0);
            }
            return (128 << 16) | (128 << 8) | (128 << 0);
        }

        public int getDirtyCode()
        {
            // Changes whenever the length moves by 0.01 or more, so the colouring is redone.
            return (int)(length * 100);
        }

        bool isRed(tinTriangle t)
        {
            return trisize2(t) > r2;
        }

        /// <summary>
        /// Returns the largest squared vertex distance, so comparisons against r2 need no square
        /// root.
        /// </summary>
        double trisize2(tinTriangle t)
        {
            var a = t.points[0].squaredDistance(t.points[1]);
            var b = t.points[1].squaredDistance(t.points[2]);
            var c = t.points[2].squaredDistance(t.points[0]);
            double mv = 0;
            if (a > mv)
            {
                mv = a;
            }
            if (b > mv)
            {
                mv = b;
            }
            if (c > mv)
            {
                mv = c;
            }
            return mv;
        }

        public ITinFilter getFilter()
        {
            return this;
        }
    }
}
