/*
 * Switches the static grid style between 0 and 1, logs its label, then redraws every view.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
namespace NaviModel {
    class GridPaintStyle {
        public static int style=1;
        public static void s_onGridStyle() {
            // Increment and wrap at 2: 1 becomes 0 and 0 becomes 1. The first call from the
            // default 1 gives 0. Any other value logs "?".
            style++;
            if (style == 2) {
                style = 0;
            }
            string state = "?";
            if (style == 0) {
                state = "center screen (classic)";
            }
            if (style == 1) {
                state = "to edge";
            }
            GlobalSingleton.LogMessage("Grid style is: " + state);
            GlobalSingleton.updateAllViews();
        }
    }
}
