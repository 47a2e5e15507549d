/*
 * A container that draws its child widgets as a row of tabs along the bottom of its area. When one
 * tab is open, the area is dimmed and that child is painted just above the tab row. opentab holds
 * the open tab's index, or -1 when all tabs are closed, and clicking a tab toggles it. When
 * opentab changes, the sibling widgets listed before this menu in the parent TouchpadViewNode are
 * frozen while a tab is open and unfrozen when all close.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using static SelroNor.dynamicGridContent;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using System.Windows.Forms;

namespace NaviModel.Touchpad
{
    class OntopMenu : Container
    {
        public static string s_GetTypeName()
        {
            return "OntopMenu";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// This is an index into the TouchWidget children, or -1 for closed. It is set from touch
        /// ids, which drawTabline registers as tab indices.
        /// </summary>
        int opentab = -1;
        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            // The dirty check is keyed on opentab, so freezing and unfreezing run only on the
            // first paint after opentab changes, not on every paint.
            bool dirty = DirtyCheck.begin(this, "qwrq").add(opentab).isDirty();
            // Height of the tab row; for example, caph 12 gives 48.
            int h = (int)(pa.caph * 4);
            if(opentab == -1)
            {

                if (dirty)
                {
                    // Only siblings listed before this menu are touched, because the loop stops
                    // when it reaches this menu.
                    foreach(object o in base.getParent<TouchpadViewNode>().m_Children)
                    {
                        if(o == this)
                        {
                            break;
                        }
                        (o as TouchWidget).freeze(false);
                    }
                    hidecontrols();
                }
                drawTabsClosed(gw, r, pa, h);
            }
            else
            {
                if (dirty)
                {
                    foreach (object o in base.getParent<TouchpadViewNode>().m_Children)
                    {
                        if (o == this)
                        {
                            break;
                        }
                        (o as TouchWidget).freeze(true);
                    }
                }
                drawTabsOpen(gw, r, pa, h);
            }
        }

        private void drawTabsOpen(GraphicsWrapper gw, ERectangle r, PaintArgs pa, int bh)
        {
            var lst = m_Children.OfType<TouchWidget>(true);
            // If opentab is beyond the current child count, nothing is drawn.
            if(opentab < lst.Count)
            {
                // Black at alpha 100 dims everything behind the open tab.
                gw.FillRectangle(gw.CreateBrush(Color.FromArgb(100, (byte)0,(byte)0,(byte)0)),r);
                double subh = lst[opentab].getheight(pa);
                // A child that reports -1 for no fixed height gets a third of the area. For
                // example, a 600-high r with bh 48 takes a 248-high bottom strip: a 48 header and
                // 200 for the child.
                if(subh == -1)
                {
                    subh = r.Height / 3;
                }
                var parts = r.takeBottom(subh + bh).SplitVertical(new double[] { 1 * bh, -1 });
                var headerrect = parts[0];
                var mainrect = parts[1];

                drawTabline(gw, headerrect, pa);
                //now, draw the background behind all controls
                gw.FillRectangle(pa.bgbrush3, mainrect);

                lst[opentab].onPaint(gw, mainrect, pa);
            }
        }

        private void drawTabsClosed(GraphicsWrapper gw, ERectangle r, PaintArgs pa, int bh)
        {
            // The bottom 1.5 tab heights fade from transparent to alpha 70 black behind the closed
            // tab row.
            ERectangle toshade = r.takeBottom(bh*1.5);
            ERectangle totab = r.takeBottom(bh);
            var black = Color.Black;

            gw.FillRectangleFadedVertical(toshade, black.WithAlpha(0), black.WithAlpha(70));

            drawTabline(gw, totab, pa);
        }

        /// <summary>
        /// Splits the header into one equal slot per child. All tabs are drawn and clickable when
        /// none is open, but only the open tab when one is. Each drawn tab is a trapezoid inset by
        /// the header height at its top corners. Its arrow bitmap points down while a tab is open
        /// and up otherwise.
        /// </summary>
        private void drawTabline(GraphicsWrapper gw, ERectangle headerrect, PaintArgs pa)
        {
            double margin = headerrect.Height;
            var lst = m_Children.OfType<TouchWidget>(true).Select(k => k.EModel.Name).ToList();

            var tabrects = headerrect.SplitHorizontal(lst.Count, 1);

            for (int i = 0; i < lst.Count; i++)
            {
                bool isOpen = (i == opentab || opentab == -1);
                bool isFocused = (opentab >= 0);

                if (isOpen)
                {
                    double thumbheight = 0.5;
                    double arrowheight = 0.8;
                    double textheight = 1;
                    thumbheight = Math.Round(pa.caph * thumbheight);
                    arrowheight = Math.Round(pa.caph * arrowheight);
                    textheight = Math.Round(pa.caph * textheight);

                    var bitmap = ThemeManager.current.GetThemeBitmap(isFocused ? "TouchpadSlideinDown" : "TouchpadSlideinUp", null);
                    // The bitmap keeps its aspect ratio. For example, with caph 12 the thumb is 6
                    // high, so a 2:1 bitmap is drawn 12 wide.
                    double ratio = (double)bitmap.Width / bitmap.Height;
                    double width = Math.Round(thumbheight * ratio);

                    var rt = tabrects[i];
                    pa.addRect(this, rt, i); // add click-zone

                    List<EVector2D> poly = new List<EVector2D>();
                    poly.Add(new EVector2D(rt.Left + margin, rt.Top));
                    poly.Add(new EVector2D(rt.Right - margin, rt.Top));
                    poly.Add(new EVector2D(rt.Right, rt.Bottom));
                    poly.Add(new EVector2D(rt.Left, rt.Bottom));
                    gw.FillPolygon(pa.bgbrush3, poly);
                    var arr = rt.SplitVertical(new double[] { thumbheight, textheight }, (int)arrowheight);
                    gw.DrawBitmap(bitmap, arr[0].inflateToWidth_(width));

                    gw.DrawStringCenteredClipped(lst[i], pa.font1.font, pa.textbrush, arr[1], pa.caph);
                }
            }
        }

        /// <summary>
        /// e.id is the tab index from drawTabline. Clicking the open tab closes it, and clicking
        /// any other tab opens that one.
        /// </summary>
        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            base.onLeftMouseDown(e);
            if(opentab == e.id)
            {
                opentab = -1;
            }
            else
            {
                opentab = e.id;
            }

        }
    }
}
