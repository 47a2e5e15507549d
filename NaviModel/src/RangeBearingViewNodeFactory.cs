/*
 * Asks the user for two `E3DLink` endpoints in a form and builds a range/bearing view from them.
 * `RBParameters` is the form host: it shows each reference's label beside a "..." button that
 * opens a picker and writes the chosen object into that reference. `GetWaypointsFromUser` reopens
 * the form until both targets are set or the user cancels, and `CreateNewRangeBearingView` names
 * the new node with the prefix the view later uses to rename itself.
 */
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using System;

namespace NaviModel
{
    class RangeBearingViewNodeFactory
    {
        internal class RBParameters : AutoForm.Host
        {
            public void ExposeGui(AutoControl.Handler v)
            {
                // An unset reference is shown as "<NONE>".
                string fromStr = from?.Target == null ? "<NONE>" : from.Target.GetLabel();
                string toStr = to?.Target == null ? "<NONE>" : to.Target.GetLabel();

                v.StringButton("From", ref fromStr, new[] { "..." }, button => OnClick(from,"From"));
                v.StringButton("To", ref toStr, new[] { "..." }, button => OnClick(to,"To"));
            }

            /// <summary>
            /// A cancelled pick returns null and leaves the reference unchanged.
            /// </summary>
            private void OnClick(NMReference<E3DLink> selref, string nameoftype)
            {
                var target = GlobalSingleton.DataModel.getSelectableFromUser<E3DLink>("Select " + nameoftype, GlobalSingleton.MF);
                if (target != null)
                    selref.Target = target;
            }

            public NMReference<E3DLink> from = new NMReference<E3DLink>();
            public NMReference<E3DLink> to = new NMReference<E3DLink>();
        };

        /// <summary>
        /// The caller's references are used only when both are supplied, and then the form edits
        /// them in place, so a pick already changes them before the form is confirmed.
        /// </summary>
        internal RBParameters GetWaypointsFromUser( NMReference<E3DLink> preselectedFrom,  NMReference<E3DLink> preselectedTo)
        {
            var p = new RBParameters();
            if (preselectedFrom != null && preselectedTo != null)
            {
                p.from = preselectedFrom;
                p.to = preselectedTo;
            }

            return GetWaypointsFromUser(p);
        }

        private RBParameters GetWaypointsFromUser()
        {
            return GetWaypointsFromUser(new RBParameters());
        }

        /// <summary>
        /// Shows the dialog again until both references have a target or the user cancels. The check
        /// is on the targets, so an unpicked end does not pass.
        /// </summary>
        private RBParameters GetWaypointsFromUser(RBParameters g)
        {
            AutoForm af;
            while (true)
            {
                af = new AutoForm(g, "New Range Bearing View");

                if (!af.ShowDialog(GlobalSingleton.MF))
                    return null;

                if (g.from?.Target != null && g.to?.Target != null)
                    break;

                // A result of 1 shows the form again; any other result ends with null.
                if (EMessageBox.Show("You must select two points", "New Range/Bearing view", "Retry|Cancel", MessageIcon.Warning) != 1)
                    return null;
            }
            return g;
        }

        internal RangeBearingViewNode CreateNewRangeBearingView()
        {
            var gp = GetWaypointsFromUser();
            if (gp == null) return null;

            var node = new RangeBearingViewNode(gp.from.Target, gp.to.Target);
            // Uses the same "Range/Bearing:" prefix that `UpdateInfo` checks, so the node keeps
            // renaming itself when its ends change.
            node.EModel.Name = $"Range/Bearing: {gp.from.Target} {UnicodeStrings.RightArrow()} {gp.to.Target}";
            return node;
        }
    }
}
