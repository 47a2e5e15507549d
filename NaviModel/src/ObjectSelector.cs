/*
 * Static helpers that let the user choose a model object for a setting. Each select method first
 * checks for an existing choice and asks whether to clear it, pick another or cancel. Button 0
 * clears the value, button 2 leaves it unchanged, and any other answer opens a picker. A null
 * result from the picker leaves the current value as it was. getSaveKey and set store and restore
 * a choice through the object's GUID.
 */
using SelroNor;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;

namespace NaviModel
{
    public class ObjectSelector
    {
        /// <summary>
        /// Shows "&lt;NONE&gt;" for a missing object.
        /// </summary>
        internal static string getLabel(ENMSelectable k)
        {
            if (k == null)
                return "<NONE>";
            else
                return k.GetLabel();
        }
        /// <summary>
        /// A null event type is labelled as a new event collection; otherwise the label is the tree
        /// path relative to EventCollection.
        /// </summary>
        internal static string getLabel(EventType et)
        {
            if (et == null)
            {
                return "<New event collection>";
            }
            else
                return et.GetTreePath_withoutbuggyendingslash(typeof(NaviModel.Event.EventCollection));
        }



        /// <summary>
        /// Generic picker: the dialog offers only objects of type T, and the result is stored
        /// directly in the ref variable.
        /// </summary>
        internal static void select<T>(ref T m) where T : ENMSelectable
        {
            if (m != null)
            {
                // The answer is the zero-based button index in the '|'-separated list: 0 is
                // "Select <NONE>" and 2 is "Cancel".
                int r = EMessageBox.Show("An object is already selected", "Select object", "Select <NONE>|Select another object...|Cancel", MessageIcon.Warning);
                if (r == 2)
                {
                    return;
                }
                else if (r == 0)
                {
                    m = null;
                    return;
                }
            }

            var s = GlobalSingleton.DataModel.getSelectableFromUser<T>("Select an object", GlobalSingleton.MF);
            if (s == null)
                return;

            m = s;
        }
        /// <summary>
        /// A null wrapper counts as nothing selected. Clearing sets Target to null but keeps the
        /// wrapper, and a wrapper is created only when the user actually picks an object.
        /// </summary>
        internal static void selectGeoFenceZoneBoundary(ref NMReference<ENMSelectable> m)
        {
            if (m?.Target != null)
            {
                int r = EMessageBox.Show("An object is already selected", "Select object", "Select <NONE>|Select another object...|Cancel", MessageIcon.Warning);
                if (r == 2)
                {
                    return;
                }
                else if (r == 0)
                {
                    m.Target = null;
                    return;
                }
            }

            var s = GlobalSingleton.DataModel.getGeoFenceZoneBoundaryFromUser();
            if (s == null)
                return;

            if (m == null)
                m = new NMReference<ENMSelectable>();
            m.Target = s;
        }



        /// <summary>
        /// Same flow as the geofence selection, but the picker offers single lines.
        /// </summary>
        internal static void selectLine(ref NMReference<ENMSelectable> m)
        {
            if (m?.Target != null)
            {
                int r = EMessageBox.Show("An object is already selected", "Select object", "Select <NONE>|Select another object...|Cancel", MessageIcon.Warning);
                if (r == 2)
                {
                    return;
                }
                else if (r == 0)
                {
                    m.Target = null;
                    return;
                }
            }

            var s = GlobalSingleton.DataModel.getSingleLineFromUser();
            if (s == null)
                return;

            if (m == null)
                m = new NMReference<ENMSelectable>();
            m.Target = s;
        }

        /// <summary>
        /// Variant that stores the chosen line directly in the ref variable instead of in a
        /// reference wrapper.
        /// </summary>
        internal static void selectLine(ref ENMSelectable m)
        {
            if (m != null)
            {
                int r = EMessageBox.Show("An object is already selected", "Select object", "Select <NONE>|Select another object...|Cancel", MessageIcon.Warning);
                if (r == 2)
                {
                    return;
                }
                else if (r == 0)
                {
                    m = null;
                    return;
                }
            }

            var s = GlobalSingleton.DataModel.getSingleLineFromUser();
            if (s == null)
                return;

            m = s;
        }

        /// <summary>
        /// Same flow, but the picker offers boundaries.
        /// </summary>
        internal static void selectBoundary(ref ENMSelectable m)
        {
            if (m != null)
            {
                int r = EMessageBox.Show("An object is already selected", "Select object", "Select <NONE>|Select another object...|Cancel", MessageIcon.Warning);
                if (r == 2)
                {
                    return;
                }
                else if (r == 0)
                {
                    m = null;
                    return;
                }
            }

            var s = GlobalSingleton.DataModel.getBoundaryFromUser();
            if (s == null)
                return;

            m = s;
        }

        /// <summary>
        /// Only leaf event types are offered, so category nodes cannot be chosen.
        /// </summary>
        internal static void select(ref EventType et)
        {
            if (et != null)
            {
                int r = EMessageBox.Show("An object is already selected", "Select object", "Select <NONE>|Select another object...|Cancel", MessageIcon.Warning);
                if (r == 2)
                {
                    return;
                }
                else if (r == 0)
                {
                    et = null;
                    return;
                }
            }

            var list = EventManager.getLeafEventTypes();
            var s = GlobalSingleton.DataModel.getSelectableFromUser<EventType>("Select an object", GlobalSingleton.MF, list);
            if (s == null)
                return;

            et = s;
        }

        /// <summary>
        /// Returns the empty string for null; set then finds no object for it and leaves its target
        /// as it was.
        /// </summary>
        public static string getSaveKey(ENMSelectable sel)
        {
            if (sel == null)
                return "";

            return sel.GUID.ToString();
        }

        /// <summary>
        /// If no object has the GUID, sel keeps its current value. If an object of another type is
        /// found, the as cast yields null, so sel is cleared.
        /// </summary>
        public static void set<T>(string savekey, ref T sel) where T : ENMSelectable
        {
            var thing = GlobalSingleton.DataModel.GetSelectableByGUID(savekey);
            if (thing == null)
                return;
            sel = thing as T;//if the wrong type then leave it
        }
    }
}
