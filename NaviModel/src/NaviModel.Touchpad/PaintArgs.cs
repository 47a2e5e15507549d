using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    /// <summary>
    /// What one paint pass of a touch panel hands to every widget: the skin, the caption height caph (px;
    /// widget sizes are given in caps), fonts and brushes made for this GraphicsWrapper, the background level
    /// of nested panels, the label painter, and the touch zones collected while painting.
    /// </summary>
    class PaintArgs
    {
        /// <summary>A font with the caption height it is drawn in.</summary>
        public class CapFont
        {
            public GraphicsWrapper.GraphicsFont font;
            public double caph;

            public CapFont(GraphicsWrapper gw, double caph, bool bold)
            {
                this.caph = caph;
                font = gw.CreateFont("Arial", caph, false, bold);
            }
        }

        public Skin skin;
        public double caph;
        public GraphicsWrapper.GraphicsFont font;
        /// <summary>font1: normal text; font2: headers (larger, bold).</summary>
        public CapFont font1, font2;
        public GraphicsWrapper.GraphicsBrush textbrush, bgbrush2, bgbrush3;
        /// <summary>Nesting depth of panels: each level is drawn on the next background shade.</summary>
        public int bglevel;
        internal PropertyNamePainter label = new PropertyNamePainter();
        /// <summary>Touch zones of this paint pass, hit-tested on mouse down.</summary>
        public List<TouchObject> touch = new List<TouchObject>();

        public PaintArgs(GraphicsWrapper gw, Skin skin, double caph)
        {
            this.skin = skin;
            this.caph = caph;
            font = gw.CreateFont("Arial", caph);
            font1 = new CapFont(gw, caph, false);
            font2 = new CapFont(gw, caph * 1.5, true);
            textbrush = gw.CreateBrush(skin.textColor);
            bgbrush2 = gw.CreateBrush(skin.bg2);
            bgbrush3 = gw.CreateBrush(skin.bg3);
        }

        public Color bgColorCurrent
        {
            get
            {
                switch (bglevel)
                {
                    case 0: return skin.bg1;
                    case 1: return skin.bg2;
                    default: return skin.bg3;
                }
            }
        }

        public void drawPanel(GraphicsWrapper gw, ERectangle r, Color fill, Color border)
        {
            gw.FillRectangle(gw.CreateBrush(fill), r);
            gw.DrawRectangle(gw.CreatePen(border), r.Left, r.Top, r.Width, r.Height);
        }

        /// <summary>Records r (a copy) as a touch zone of owner; id tells the owner's parts apart.</summary>
        public void addRect(TouchWidget owner, ERectangle r, int id = 0)
        {
            touch.Add(new TouchObject(owner, new ERectangle(r.Left, r.Top, r.Width, r.Height), id));
        }
    }

    /// <summary>One touch zone: rectangle r (px) of a widget; id is the widget's own part number.</summary>
    class TouchObject
    {
        public TouchWidget owner;
        public ERectangle r;
        public int id;

        public TouchObject(TouchWidget owner, ERectangle r, int id)
        {
            this.owner = owner;
            this.r = r;
            this.id = id;
        }
    }

    /// <summary>A mouse press on a widget's touch zone: the zone id and the position (px).</summary>
    class TouchMouseArgs
    {
        public int id;
        public int X, Y;

        public TouchMouseArgs(int id, int x, int y)
        {
            this.id = id;
            X = x;
            Y = y;
        }
    }

    /// <summary>The colours of a touch panel (dark theme).</summary>
    class Skin
    {
        public Color bg1 = Color.FromArgb(30, 30, 30), bg2 = Color.FromArgb(45, 45, 48), bg3 = Color.FromArgb(62, 62, 66);
        public Color textColor = Color.White, darkTextColor = Color.Black;
        public Color buttonColor = Color.FromArgb(70, 70, 74), buttonBorderColor = Color.FromArgb(110, 110, 115),
            buttonClicked = Color.FromArgb(0, 122, 204), panelBorderColor = Color.FromArgb(85, 85, 90),
            enumSelectedBorder = Color.FromArgb(0, 150, 255), boolOnBackColor = Color.FromArgb(0, 140, 60);
        public Color green = Color.FromArgb(0, 170, 70), off = Color.FromArgb(90, 90, 90);
        public Color tabstategood = Color.LimeGreen, tabstatewarning = Color.Orange, tabstatebad = Color.Red, tabstateunknown = Color.Gray;
        public Color gaugeColorLeft = Color.FromArgb(0, 122, 204), gaugeColorRight = Color.FromArgb(60, 60, 60);
    }
}
