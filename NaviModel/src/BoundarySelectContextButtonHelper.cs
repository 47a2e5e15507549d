/*
 * Adds a Handler extension that shows a boundary reference's label, or "<NONE>", with a "..."
 * button. Clicking runs the pick-another / clear / cancel prompt when a boundary is already
 * chosen, then asks the data model for a boundary, keeping the old value if nothing is returned.
 */
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel {
    public static class BoundarySelectContextButtonHelper {
        public static void addBoundary2(this Handler v, string name, NMReference<ENMSelectable> boundary) {
            ENMSelectable boundaryTarget = boundary.Target;
            var value = boundaryTarget == null ? "<NONE>" : boundaryTarget.GetLabel();
            v.StringButton(name, ref value, new[] { "..." }, (int button) => click(boundary));
        }

        private static void click(NMReference<ENMSelectable> boundary) {
            if (boundary.Target != null) {
                var d = Alvetro.Utils.EMessageBox.Show("A boundary is already selected", "Select boundary", "Select another boundary|Select <NONE>|Cancel");
                if (d == 2) {
                    return;
                }

                if (d == 1) {
                    boundary.Target = null;
                    return;
                }
            }

            var sel = GlobalSingleton.DataModel.getBoundaryFromUser();
            if (sel != null) {
                boundary.Target = sel;
            }
        }
    }
}
