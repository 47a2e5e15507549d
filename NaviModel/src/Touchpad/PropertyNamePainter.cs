/*
 * Lays out and paints a widget's name label above or beside its value area. labeltop picks a
 * font2-high strip on top; otherwise r is split side by side, with the label on the left.
 * getHeight adds the same label space to a value height so that layout matches getRectangles, and
 * a drawname of false gives the value the whole rectangle.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    class PropertyNamePainter : DynamicGridOption
    {
        public bool labeltop = true;


        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addBool("Top", "labeltop");
        }

        public override void Serialize(ESerializer ser)
        {
            ser.SerializeBool(ref labeltop, "Top", false);
        }

        public void getRectangles(ERectangle r, out ERectangle L, out ERectangle R, PaintArgs pa, bool drawname = true)
        {
            if (!drawname)
            {
                R = r.Clone();
                L = new ERectangle(0, 0, 0, 0);
                return;
            }
            if (labeltop)
            {
                double labelheight = pa.font2.caph;
                // The label is one font2 cap height, followed by a gap of the same size; getHeight
                // counts both above the value.
                r.SplitInTwoVertical(labelheight, -1, labelheight, out L, out R);
                return;
            }
            r.SplitInTwoHorizontal(-1, -1, 0, out L, out R);
        }

        public double getHeight(double valh, PaintArgs pa, bool drawname = true)
        {
            // A -1 value height, meaning no fixed size, passes through unchanged. For example,
            // with the label on top, caph 10 and valh 48, the result is 10 + 10 + 48 = 68.
            if (valh == -1)
            {
                return -1;
            }
            if (!drawname)
            {
                return valh;
            }
            if (labeltop)
            {
                double labelheight = pa.font2.caph;
                return 0 + labelheight + pa.font2.caph + valh;
            }
            return valh;
        }

        internal void paintLabel(GraphicsWrapper gw, string name, ERectangle L, PaintArgs pa)
        {
            // A zero-width L, as getRectangles returns when drawname is off, means no label.
            if (L.Width == 0)
            {
                return;
            }
            var textcolor = pa.skin.textColor;
            var textBrush = gw.CreateBrush(textcolor);
            if (labeltop)
            {
                // A top label uses the smaller-looking font2, left-aligned; a side label uses
                // pa.font, centred.
                gw.DrawStringLeftClipped(name, pa.font2.font, textBrush, L, pa.caph);
                return;
            }
            gw.DrawStringCenteredClipped(name, pa.font, textBrush, L, pa.caph);
        }
    }
}
