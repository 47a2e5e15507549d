using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using SelroNor;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Base of the route graph views (depth, bending, slopes): a window that plots one value per
    /// route point against the 2D distance along the route, over the part of the route the route's
    /// view borders show. The derived view picks the values (getGraphDataInRange) and the y range;
    /// an optional second line (valline), a horizontal limit line (getLimit) and the route's free
    /// spans are drawn with them. Values of int.MinValue are gaps. Dragging pans the route's view,
    /// the wheel zooms it, and hovering places the route's cursor.
    /// </summary>
    public abstract class RouteProfile : ENMSelectable, FreeDrawGraphicsForm.IOwner
    {
        /// <summary>What a derived view reads its values from.</summary>
        protected class GraphData
        {
            public Route rr;
            /// <summary>Index range of the route points inside the view.</summary>
            public int i0, i1;
            /// <summary>The view's borders as distance along the route.</summary>
            public double xlef, xrig;
            /// <summary>Plot height over width, for views that keep x and y at one scale.</summary>
            public double aspect;
        }

        /// <summary>What a derived view plots: distances along, values and an optional second line.</summary>
        protected class ResultData
        {
            public List<double> dal = new List<double>();
            public List<double> val = new List<double>();
            public List<double> valline = new List<double>();
        }

        NMReference<NMRoute> routeRef = new NMReference<NMRoute>();
        protected bool _drawFreespans;
        RouteViewForm form;
        MouseEventArgs lastDrag;

        public NMRoute nmroute
        {
            get { return routeRef.Target; }
            set { routeRef.Target = value; }
        }

        public static string s_GetTypeName() { return "RouteProfile"; }

        protected abstract bool getGraphDataInRange(GraphData gd, ResultData rd, out double ytop, out double ybottom);

        /// <summary>
        /// Fills rd with a slope per route point in the view (1e300, not computed, becomes a gap)
        /// and, with line, a second slope; the y range is symmetric around zero, at least 10
        /// degrees, largest slopes at the top.
        /// </summary>
        protected static bool getSlopes(GraphData gd, ResultData rd, System.Func<RoutePoint, double> value, System.Func<RoutePoint, double> line, out double ytop, out double ybottom)
        {
            double max = 10;
            for (int i = gd.i0; i <= gd.i1; i++)
            {
                var p = gd.rr.v[i];
                double v = value(p) == 1e300 ? int.MinValue : value(p);
                rd.dal.Add(gd.rr.dal2d[i]);
                rd.val.Add(v);
                if (v != int.MinValue) max = System.Math.Max(max, System.Math.Abs(v));
                if (line != null)
                {
                    double l = line(p) == 1e300 ? int.MinValue : line(p);
                    rd.valline.Add(l);
                    if (l != int.MinValue) max = System.Math.Max(max, System.Math.Abs(l));
                }
            }
            ytop = max;
            ybottom = -max;
            return true;
        }

        /// <summary>Factor from the plotted values to the numbers written on the y axis.</summary>
        protected virtual double getYUnitScale() { return 1.0; }

        /// <summary>Value of the horizontal limit line; 1e300 for none.</summary>
        protected virtual double getLimit() { return 1e300; }

        public override EDockForm getForm()
        {
            if (form == null)
                form = new RouteViewForm(this);
            return form;
        }

        public override bool OnTimer(int ticks)
        {
            bool changed = base.OnTimer(ticks);
            form?.Invalidate();
            return changed;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Route", routeRef, "The route this view plots");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(routeRef, "Route");
        }

        public void onPaint(GraphicsWrapper gw)
        {
            gw.Clear(Color.Black);
            var route = nmroute;
            var rr = route?._route;
            if (rr == null || rr.dal2d == null || gw.Width <= 0 || gw.Height <= 0) return;

            route.getViewBordersLeftRight(rr, out double xlef, out double xrig);
            var gd = new GraphData { rr = rr, xlef = xlef, xrig = xrig, aspect = gw.Height / gw.Width };
            if (!rr.getRangeIndices(xlef, xrig, ref gd.i0, ref gd.i1)) return;
            var rd = new ResultData();
            if (!getGraphDataInRange(gd, rd, out double ytop, out double ybottom) || ytop == ybottom) return;

            double px(double x) => (x - xlef) / (xrig - xlef) * gw.Width;
            double py(double y) => (y - ytop) / (ybottom - ytop) * gw.Height;

            if (_drawFreespans && rr.freespans != null)
            {
                var spanBrush = gw.CreateBrush(Color.FromArgb(80, Color.Red));
                foreach (var fs in rr.freespans)
                {
                    double x0 = px(rr.dal2d[fs.i0]), x1 = px(rr.dal2d[fs.i1]);
                    gw.FillRectangle(spanBrush, x0, 0, x1 - x0, gw.Height);
                }
            }

            double limit = getLimit();
            if (limit != 1e300)
            {
                var limitPen = gw.CreatePen(Color.Red);
                gw.DrawLine(limitPen, 0, py(limit), gw.Width, py(limit));
            }

            drawValues(gw, rd.dal, rd.val, gw.CreatePen(Color.Lime), px, py);
            if (rd.valline.Count == rd.dal.Count)
                drawValues(gw, rd.dal, rd.valline, gw.CreatePen(Color.Yellow), px, py);

            var font = gw.CreateFont("Arial", 10);
            var textBrush = gw.CreateBrush(Color.White);
            gw.DrawString((ytop * getYUnitScale()).ToString("F2"), font, textBrush, 2, 2, 0, 0);
            gw.DrawString((ybottom * getYUnitScale()).ToString("F2"), font, textBrush, 2, gw.Height - 2, 0, 2);
            gw.DrawString(GetLabel(), font, textBrush, gw.Width * 0.5, 2, 1, 0);
        }

        static void drawValues(GraphicsWrapper gw, List<double> dal, List<double> val, GraphicsWrapper.GraphicsPen pen, System.Func<double, double> px, System.Func<double, double> py)
        {
            for (int i = 1; i < val.Count && i < dal.Count; i++)
            {
                if (val[i - 1] == int.MinValue || val[i] == int.MinValue) continue;
                gw.DrawLine(pen, px(dal[i - 1]), py(val[i - 1]), px(dal[i]), py(val[i]));
            }
        }

        public void mousedown(MouseEventArgs e) { lastDrag = e; }
        public void mouseup(MouseEventArgs e) { lastDrag = null; }

        public void mousemove(MouseEventArgs e)
        {
            var route = nmroute;
            if (route == null || form == null || form.ClientSize.Width <= 0 || form.ClientSize.Height <= 0) return;
            double w = form.ClientSize.Width, h = form.ClientSize.Height;
            if (lastDrag != null && e.Button == MouseButtons.Left)
            {
                route.dragView((e.X - lastDrag.X) / w, (e.Y - lastDrag.Y) / h);
                lastDrag = e;
            }
            route.mouseHover(this, e.X / w, e.Y / h);
        }

        public void mouseleave()
        {
            lastDrag = null;
            nmroute?.mouseHover(this, 1e300, 1e300);
        }

        public void mousewheel(MouseEventArgs e)
        {
            nmroute?.zoomView(e.Delta > 0 ? 0.8 : 1.25);
        }

        public void keydown(KeyEventArgs e) { }
        public void keydown(PreviewKeyDownEventArgs e) { }
    }
}
