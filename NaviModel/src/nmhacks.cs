/*
 * Provides two AutoForm settings windows. One toggles flags held in the static hacks class. The
 * other sets the alpha of GridStyler's minor and major grid colours and its maximum tick count,
 * then redraws all views when a value changes.
 */
using System;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.Utils;
using Alvetro.DBIO;
using CaltaTec;
using System.Drawing;
namespace NaviModel {
    class nmhacks : AutoForm.Host {
        public void ExposeGui(AutoControl.Handler v) {
            // Each check box is bound by ref to a static field of hacks, so the handler writes
            // straight to the program-wide flag rather than to this instance.
            v.Check("No asc crs mismatch dialog", ref hacks.no_crs_mismatch_dialog, false, true, true);
            v.Check("No file already exists message", ref hacks.no_file_already_exists_message, false, true, true);
            v.Check("Kims scale hack", ref hacks.jeffs_scale_hack, false, true, true);
            v.Check("Convert backscatter to db", ref hacks.convert_backscatter_to_db, false, true, true);
        }
        public static void s_onhacks() {
            new AutoForm(new nmhacks(), "Hacks", 300, false, null, null, 600).Show(GlobalSingleton.MF, true, null);
        }
        public static void s_onConvertBackscatterToDb() {
            // Flips the same flag as the fourth check box without opening the form, and logs the
            // new value.
            hacks.convert_backscatter_to_db = !hacks.convert_backscatter_to_db;
            GlobalSingleton.LogMessage("convert_backscatter_to_db=" + hacks.convert_backscatter_to_db.ToString());
        }
    }
    class gridsettings : AutoForm.Host {
        public void ExposeGui(AutoControl.Handler v) {
            // The alphas are copied into doubles because the sliders take double refs; the colours
            // are rebuilt from those doubles below.
            double minAlpha = GridStyler.minor.A, majAlpha = GridStyler.major.A;
            v.Slider("Minors", ref minAlpha, 0, 255);
            v.Slider("Majors", ref majAlpha, 0, 255);
            v.Slider("Max ticks", ref GridStyler.max_ticks, 2, 30);
            // Runs on every ExposeGui call and sets red, green and blue to 255, so both colours
            // become white with the slider alpha. The double is truncated, so 127.9 gives alpha
            // 127.
            GridStyler.minor = Color.FromArgb((int)(byte)minAlpha, 255, 255, 255);
            GridStyler.major = Color.FromArgb((int)(byte)majAlpha, 255, 255, 255);
            // Other exposure passes update the colours but do not trigger a redraw.
            if (v.action == AutoControl.exposeaction.e_change) {
                GlobalSingleton.updateAllViews();
            }
        }
        public static void s_onGridSettings() {
            new AutoForm(new gridsettings(), "Grid settings", 300, false, null, null, 600).Show(EMessageBox.MF);
        }
    }
}
