/*
 * Provides color palettes for the skins and a global current skin index. getPaletteQ returns nine
 * colors for skin 2 or skin 1, and for every other id the default set that fix labels Dark.
 * GlobalSkin.skinid runs from -2 to 2. prev and next step it, then either wrap or stop at the
 * ends, refresh all views and log the new skin.
 */
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class SkinPalette
    {
        public Color c0;
        public Color c1;
        public Color c2;
        public Color c3;
        public Color c4;
        public Color c5;
        public Color c6;
        public Color graph;
        public Color text_hilite;

        /// <summary>
        /// Only 1 and 2 have their own branches, so 0, -1, -2 and any other id get the default
        /// palette; graph and text_hilite are the same in all three sets.
        /// </summary>
        public static SkinPalette getPaletteQ(int skinid)
        {
            var pal = new SkinPalette();
            if (skinid == 2)
            {
                pal.c0 = Color.FromArgb(25, 35, 52);
                pal.c1 = Color.FromArgb(35, 51, 72);
                pal.c2 = Color.FromArgb(48, 69, 95);
                pal.c3 = Color.FromArgb(62, 89, 122);
                pal.c4 = Color.FromArgb(183, 183, 183);
                pal.c5 = Color.FromArgb(203, 203, 203);
                pal.c6 = Color.White;
                pal.graph = Color.FromArgb(73, 185, 233);
                pal.text_hilite = Color.FromArgb(0, 175, 216);
            }
            else if (skinid == 1)
            {
                pal.c0 = Color.FromArgb(54, 58, 59);
                pal.c1 = Color.FromArgb(74, 78, 79);
                pal.c2 = Color.FromArgb(102, 107, 108);
                pal.c3 = Color.FromArgb(130, 137, 138);
                pal.c4 = Color.FromArgb(150, 157, 158);
                pal.c5 = Color.FromArgb(173, 173, 173);
                pal.c6 = Color.FromArgb(246, 250, 251);
                pal.graph = Color.FromArgb(73, 185, 233);
                pal.text_hilite = Color.FromArgb(0, 175, 216);
            }
            else
            {
                pal.c0 = Color.FromArgb(22, 27, 28);
                pal.c1 = Color.FromArgb(30, 37, 38);
                pal.c2 = Color.FromArgb(38, 45, 47);
                pal.c3 = Color.FromArgb(60, 64, 66);
                pal.c4 = Color.FromArgb(100, 100, 100);  // disabled color of Menuitems
                pal.c5 = Color.FromArgb(153, 153, 153);
                pal.c6 = Color.FromArgb(246, 250, 251);
                pal.graph = Color.FromArgb(73, 185, 233);
                pal.text_hilite = Color.FromArgb(0, 175, 216);
            }

            return pal;
        }
    }

    public class GlobalSkin
    {
        /// <summary>
        /// Starts at -1; the ids -2 and -1 have labels of their own in fix but share the default
        /// palette.
        /// </summary>
        static public int skinid = -1;
        static internal void prev(bool wraparound)
        {
            skinid--;
            // With wraparound, stepping below -2 jumps to 2; without it the value stays at -2.
            if (skinid < -2) skinid = (wraparound ? 2 : -2);
            fix();
        }

        static internal void next(bool wraparound)
        {
            skinid++;
            // next(true) from 2 goes to -2; next(false) stays at 2.
            if (skinid > 2) skinid = (wraparound ? -2 : 2);
            fix();
        }

        /// <summary>
        /// An id outside -2..2 is logged with an empty label.
        /// </summary>
        private static void fix()
        {
            string txt = "";
            if (skinid == -2) txt = "<SIDE-BY-SIDE>";
            if (skinid == -1) txt = "<GLOBAL>";
            if (skinid == 0) txt = "Dark";
            if (skinid == 1) txt = "Light";
            if (skinid == 2) txt = "OIGL";
            GlobalSingleton.updateAllViews();
            GlobalSingleton.LogMessage("Skin " + skinid + " " + txt);
        }
    }
}
