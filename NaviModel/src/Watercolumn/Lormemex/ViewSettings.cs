/*
 * Holds the display options for water-column images in one shared static instance. getImage reads
 * these options on every render, and ExposeGui binds them to form controls. Any change redraws all
 * views.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System.Windows.Forms;

namespace NaviModel.Watercolumn.Lormemex
{
    public class ViewSettings : AutoForm.Host
    {
        public int textureScale = 0;
        public bool interpolateMissingBeams = true;
        public bool burnBottomDetection = false;

        public static ViewSettings instance = new ViewSettings();
        public static void s_onWcdSettings()
        {
            AutoForm af = new AutoForm(instance, "WcdSettings", 300, false, null, null, 600);
            af.Show(GlobalSingleton.MF, true);
        }

        public void ExposeGui(Handler v)
        {
            v.Check("Interpolate", ref interpolateMissingBeams);
            v.Check("Burn bottom", ref burnBottomDetection);
            // textureScale is used as a left shift on the beam count, so values 0 to 3 give 1x,
            // 2x, 4x and 8x width, matching the four labels in order.
            v.Radio("Texture size", ref textureScale, new string[] { "beams", "x2", "x4", "x8"});
            
            // Redraws every view so the new settings apply to fan images immediately.
            if (v.varsChanged())
            {
                GlobalSingleton.updateAllViews();
            }
        }
    }
}
