/*
 * Adds extension methods to the AutoControl Handler that draw a text field with a single "..."
 * button for choosing a project object into an NMReference. The field shows the target's label, or
 * "<NONE>" when nothing is chosen, and the button opens a chooser that writes the picked object
 * back into the reference. Both click overloads follow the same flow. If something is already
 * chosen, a three-way message box offers to pick another, clear the choice or cancel. Otherwise,
 * or after "pick another", the chooser runs, and a null result leaves the reference unchanged.
 */
using Alvetro.Utils;
using System.Windows.Forms;
using static SelroNor.AutoControl;

namespace NaviModel {
    public static class AutoFormObjectSelecter {
        public static void SingleLine(this Handler v, string name, NMReference<ENMSelectable> lineRef) {
            v.StringButtonsReadOnly(
                name,
                new[] { "..." },
                () => ObjectSelector.getLabel(lineRef.Target),
                (i) => ObjectSelector.selectLine(ref lineRef)
            );
        }

        public static void GeoFenceZoneBoundary(this Handler v, string name, NMReference<ENMSelectable> exRef) {
            v.StringButtonsReadOnly(
                name,
                new[] { "..." },
                () => ObjectSelector.getLabel(exRef.Target),
                (i) => ObjectSelector.selectGeoFenceZoneBoundary(ref exRef)
            );
        }

        public static void Selectable<T>(this Handler v, string name, NMReference<T> selref, string nameoftype, bool allownull = true) where T : ENMSelectable {
            ENMSelectable target = selref.Target;
            // The text is computed once, when the row is built, so it shows the target as it was
            // at that moment.
            var value = target == null ? "<NONE>" : target.GetLabel();
            // The button index is ignored because there is only one button.
            v.StringButton(name, ref value, new[] { "..." }, (int button) => click(selref, nameoftype, allownull));
        }

        public static void SelectChild<T>(this Handler v, string name, NMReference<T> selref, ENMSelectable parent, string nameoftype) where T : ENMSelectable {
            ENMSelectable target = selref.Target;
            var value = target == null ? "<NONE>" : target.GetLabel();
            v.StringButton(name, ref value, new[] { "..." }, (int button) => click(selref, parent, nameoftype));
        }

        private static void click<T>(NMReference<T> selref, ENMSelectable parent, string nameoftype) where T : ENMSelectable {
            if (selref.Target != null) {
                // The code treats the result as the index of the chosen "|"-separated option: 0
                // picks another, 1 clears the choice to <NONE>, and 2 cancels.
                var d = EMessageBox.Show($"A {nameoftype} is already selected", $"Select {nameoftype}", $"Select another {nameoftype}|Select <NONE>|Cancel");
                if (d == 2) {
                    return;
                }

                if (d == 1) {
                    selref.Target = null;
                    return;
                }
            }

            // Only children of the given parent are offered, unlike the overload below, which
            // searches the whole data model.
            var sel = parent.GetChildFromUser<T>($"Select {nameoftype}", GlobalSingleton.MF);
            if (sel != null) {
                selref.Target = sel;
            }
        }

        private static void click<T>(NMReference<T> selref, string nameoftype, bool allownull) where T : ENMSelectable {
            // When allownull is false the prompt is skipped, so the chooser opens directly and
            // this path can never clear the reference.
            if (allownull && selref.Target != null) {
                var d = EMessageBox.Show($"A {nameoftype} is already selected", $"Select {nameoftype}", $"Select another {nameoftype}|Select <NONE>|Cancel");
                if (d == 2) {
                    return;
                }

                if (d == 1) {
                    selref.Target = null;
                    return;
                }
            }

            var sel = GlobalSingleton.DataModel.getSelectableFromUser<T>($"Select {nameoftype}", GlobalSingleton.MF);
            if (sel != null) {
                selref.Target = sel;
            }
        }
    }
}
