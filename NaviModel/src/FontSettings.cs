/*
 * Offers a floating "Text Settings" panel that edits the global text scale and layout style, and
 * overlays the camera target's easting, northing and depth on the view. ExposeGui binds the
 * controls directly to static fields on MGLFont, so one edit applies to all text, and all views
 * are redrawn only when a control reports a change.
 */
using System.Collections.Generic;
using System.Text;
using CaltaTec;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    public class FontSettings : FloatingTool
    {
        /// <summary>
        /// Single shared panel; s_onFontSettings shows this same instance each time.
        /// </summary>
        public static FontSettings instance = new FontSettings();

        public static void s_onFontSettings()
        {
            instance.Show("Text Settings");
        }

        public override void ExposeGui(Handler v)
        {
            v.Slider("Size", ref MGLFont.externalscale, 1.0, 2.0, false, true, "", 5);
            v.Radio("Layout", ref MGLFont.layoutstyle, new List<string> { "Symetric", "Properties", "Narrow" });
            v.Button("glFont", GLFontSettings.s_onGlfont);

            if (v.varsChanged())
            {
                GlobalSingleton.updateAllViews();
            }
        }

        public override void DrawGL(GLParameters glp)
        {
            EVector3D ENZ = GlobalSingleton.getTargetENZ_m();
            if (ENZ == null)
                return;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Easting\t[%NUMERICSFIXED%]" + EUtil.FormatWithXYUnit(ENZ.x, true));
            sb.AppendLine("Northing\t[%NUMERICSFIXED%]" + EUtil.FormatWithXYUnit(ENZ.y, true));
            sb.AppendLine("Depth\t[%NUMERICSFIXED%]" + EUtil.FormatWithZUnit(ENZ.z));
            // The text starts 10 px from the left edge at half the window height, e.g. y = 400 for
            // an 800 px window; nothing is drawn when there is no target.
            EVector2D p = new EVector2D(10.0, (double)(glp.Camera.m_nWindowSizeY_px / 2));
            glp.DrawStringPost(p, sb.ToString());
        }

        public override ENMSelectable getOwner()
        {
            return GlobalSingleton.DataModel;
        }


        public override void onTimer()
        {
        }
    }
}
