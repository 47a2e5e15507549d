/*
 * Holds a link to a model object through a weak reference, together with that object's GUID and
 * the type name of its ancestor directly below the project. When the weak target has been
 * collected, the link can be found again by searching that ancestor for the GUID. Extension
 * methods add grid entries bound to such links and serialize them. On load, the serializer
 * registers the weak reference with a ref manager under the saved GUID, or under an index when no
 * GUID was stored. The entry classes let the user pick a target, clear it, or see its label.
 */
using DataIO;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    public class NMReference<T> where T : ENMSelectable
    {
        // Please use this class only from the UI thread, or with a lock.
        public T Target { 
            // A live weak target is returned directly. Otherwise, if a GUID key is stored, the
            // first selectable of the recorded ancestor type is searched for that GUID and the
            // result is cached in the weak reference.
            get
            {
                var ret = wr.Target as T;
                if (ret == null)
                {
                    if (_guidKey == Guid.Empty) { return null; }
                    var parent = GlobalSingleton.DataModel.GetSelectables(_parentAboveProjectType).FirstOrDefault();
                    var guidTarget = parent == null ? null : parent.GetSelectableByGUID<T>(_guidKey);
                    if (guidTarget == null) { return null; }
                    wr.Target = guidTarget;
                    ret = wr.Target as T;
                }
                
                // An object that has been detached from the data model is dropped from the weak
                // reference, but the GUID key is kept, so a later get can resolve it again once it
                // is back in the tree.
                if (RequiredInTree && !ret.HasAncestor(GlobalSingleton.DataModel))
                {
                    wr.Target = null;
                    return null;
                }
                return ret;
            }
            // Records the new target's GUID and walks up its parents until the next parent is the
            // project or there are no more parents. For a target under A under B under the
            // project, B's type name is stored. A target with no parent keeps the ancestor type
            // recorded earlier.
            set 
            { 
                wr.Target = value; 
                var sel = wr.Target as ENMSelectable;
                if (sel != null)
                {
                    _guidKey = sel.GUID;
                    ESelectable ancestor = sel.m_Parent;
                    if (ancestor != null)
                    {
                        while (ancestor.m_Parent != null && !ancestor.m_Parent.GetTypeName().Equals(EProject.s_GetTypeName()))
                        {
                            ancestor = ancestor.m_Parent;
                        }

                        if (ancestor != null)
                        {
                            _parentAboveProjectType = ancestor.GetTypeName();
                        }
                    }
                }
                // Clearing the target clears both keys, so the getter returns null without any
                // lookup.
                if (value == null)
                {
                    _guidKey = Guid.Empty;
                    _parentAboveProjectType = null;
                }
            }
        }

        
        
        /// <summary>
        /// Reads through Target, so it may trigger the GUID lookup; it returns the empty GUID when
        /// nothing resolves.
        /// </summary>
        public Guid guid { get { var s = (ENMSelectable)Target; if (s == null) { return new Guid(); } return s.GUID; } }

        private Guid _guidKey = Guid.Empty;
        /// <summary>
        /// Public so the serializer, the ref manager and list entries can reach it; assigning
        /// wr.Target directly does not update the GUID key or the ancestor type.
        /// </summary>
        public WeakReference wr = new WeakReference(null);
        private string _parentAboveProjectType;
        /// <summary>
        /// When true, a target that no longer has the data model as an ancestor is treated as
        /// unset.
        /// </summary>
        public bool RequiredInTree = true;
    }

    public static class ReferenceExtensions
    {
        /// <summary>
        /// When no choices function is given, the entry offers every selectable of type T in the
        /// data model.
        /// </summary>
        public static TextButtonEntry addReference<T>(this dynamicGridContent dgc, string name, NMReference<T> nmReference, string desc, Func<List<T>> getChoicesList = null) where T : ENMSelectable
        {
            var reef = new ReferenceEntry<T>(nmReference, name, desc, getChoicesList);
            dgc.add(reef);
            return reef;
        }

        public static TextButtonEntry addReference<T>(this dynamicGridContent dgc, string name, NMReference<T> nmReference, string desc, ReferenceEntryFlags flags, Func<List<T>> getChoicesList = null) where T : ENMSelectable
        {
            var reef = new ReferenceEntry<T>(nmReference, name, desc, flags, getChoicesList);
            dgc.add(reef);
            return reef;
        }

        public static BoundaryEntry addBoundary(this dynamicGridContent dgc, string name, NMReference<ENMSelectable> boundary, string desc = "")
        {
            var be = new BoundaryEntry(boundary, name, desc);
            dgc.add(be);
            return be;
        }

        public static void addSingleLine(this dynamicGridContent dgc, string name, NMReference<ENMSelectable> line, string desc = "")
        {
            var be = new SingleLineEntry(line, name, desc);
            dgc.add(be);
        }

        /// <summary>
        /// When saving, the GUID of the resolved target is written, or the empty GUID when there is
        /// none. When loading, the reference is not set here; it is registered with the ref manager
        /// found in Temp, and nothing is registered when that manager is absent.
        /// </summary>
        public static void SerializeReference<T>(this Alvetro.Common.ESerializer.ESerializer ser, NMReference<T> nmReference, String name) where T : ENMSelectable
        {
            if (nmReference == null)
            {
                return;
            }
            var wr = nmReference.wr;

            int index = -1;
            // A live target is saved directly; when the weak target is gone, saving resolves it
            // again by its GUID key.
            Guid guid = (wr?.Target as ENMSelectable)?.GUID ?? (ser.IsLoading() ? Guid.Empty : nmReference.guid);

            ser.SerializeGuid(ref guid, name, Guid.Empty);
            if (ser.IsLoading())
            {
                var refManager = Temp.get("refmanager", false) as ENMSelectable.RefManager;
                if (refManager != null)
                {
                    if (guid != Guid.Empty)
                    {
                        refManager.add(wr, guid);
                        return;
                    }
                    else
                    {
                        // A saved empty GUID falls back to an integer index stored under the same
                        // name, with -1 as the default.
                        ser.SerializeInt(ref index, name, -1);
                        refManager.add(wr, index);
                        return;
                    }
                }
            }
        }

        public static dynamicEntry addList<T>(this dynamicGridContent dgc, string sDisplayName, NMReference<T> nmRef, IEnumerable<T> list, string description, bool ensure_null_as_a_choice = false) where T : ENMSelectable
        {
            // Passes the weak reference itself rather than the wrapper.
            return dgc.addList(sDisplayName, nmRef.wr, list, description, ensure_null_as_a_choice);
        }
    }

    /// <summary>
    /// Grid button for choosing a boundary. When one is already set, option 0 clears it, option 2
    /// cancels, and option 1 continues to the picker.
    /// </summary>
    public class BoundaryEntry : TextButtonEntry
    {
        private NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();

        public BoundaryEntry(NMReference<ENMSelectable> boundary, String name, String desc) : base(name, desc)
        {
            this.boundary = boundary;
        }

        override public void onClick()
        {
            if (boundary.Target != null)
            {
                int result = EMessageBox.Show("A boundary is already selected", "Select boundary", "Select <NONE>|Select another boundary...|Cancel", MessageIcon.Question, null);
                if (result == 2) { return; }
                if (result == 0) { boundary.Target = null; onChanged?.Invoke(); return; }
            }

            ENMSelectable b = GlobalSingleton.DataModel.getBoundaryFromUser();
            if (b == null)
            {
                return;
            }

            boundary.Target = b;
            onChanged?.Invoke();
        }

        override public String getDisplayValue()
        {
            var target = boundary.Target as ENMSelectable;
            if (target == null)
            {
                return "<NONE>";
            }
            return target.GetLabel();
        }

        override public void setValue(String s)
        {
            // Only an empty string clears the reference; any other typed text is ignored.
            if (s == "")
            {
                boundary.Target = null;
                onChanged?.Invoke();
            }
        }
    }

    /// <summary>
    /// Same flow as BoundaryEntry, except that the picker asks the data model for a single line.
    /// </summary>
    class SingleLineEntry : TextButtonEntry
    {
        private NMReference<ENMSelectable> line = new NMReference<ENMSelectable>();

        public SingleLineEntry(NMReference<ENMSelectable> line, String name, String desc) : base(name, desc)
        {
            this.line = line;
        }

        override public void onClick()
        {
            if (line.Target != null)
            {
                int result = EMessageBox.Show("A line is already selected", "Select Line", "Select <NONE>|Select another line...|Cancel", MessageIcon.Question, null);
                if (result == 2) { return; }
                if (result == 0) { line.Target = null; onChanged?.Invoke(); return; }
            }

            ENMSelectable b = GlobalSingleton.DataModel.getSingleLineFromUser();
            if (b == null)
            {
                return;
            }

            line.Target = b;
            onChanged?.Invoke();
        }

        override public String getDisplayValue()
        {
            var target = line.Target as ENMSelectable;
            if (target == null)
            {
                return "<NONE>";
            }
            return target.GetLabel();
        }

        override public void setValue(String s)
        {
            if (s == "")
            {
                line.Target = null;
                onChanged?.Invoke();
            }
        }
    }

    /// <summary>
    /// Generic picker entry for any selectable type, with its choices supplied by a function.
    /// </summary>
    class ReferenceEntry<T> : TextButtonEntry where T : ENMSelectable
    {
        private NMReference<T> nmReference;
        /// <summary>
        /// The default is evaluated at click time, so the list reflects the model as it is when the
        /// button is pressed.
        /// </summary>
        private Func<List<T>> getChoicesList = () => { return GlobalSingleton.DataModel.getSelectables<T>(); };
        private ReferenceEntryFlags _flags;

        public ReferenceEntry(NMReference<T> nmReference, String name, String desc, Func<List<T>> getChoicesList = null) : base(name, desc)
        {
            ConstructThis(nmReference, getChoicesList);
        }

        public ReferenceEntry(NMReference<T> nmReference, String name, String desc, ReferenceEntryFlags flags, Func<List<T>> getChoicesList = null) : base(name, desc)
        {
            _flags = flags;
            ConstructThis(nmReference, getChoicesList);
        }

        private void ConstructThis(NMReference<T> nmReference, Func<List<T>> getChoicesList = null)
        {
            this.nmReference = nmReference;
            if (getChoicesList != null) { this.getChoicesList = getChoicesList; }
        }

        override public void onClick()
        {
            var target = nmReference.Target as T;
            if (target != null)
            {
                // With REF_RemoveNoneButton set, the dialog has no clear option, and index 1 means
                // Cancel rather than "select another".
                if ((_flags & ReferenceEntryFlags.REF_RemoveNoneButton) == ReferenceEntryFlags.REF_RemoveNoneButton)
                {
                    if (EMessageBox.Show("An object is already selected", "Select object", "Select another object...|Cancel", MessageIcon.Question, null) == 1) { return; }
                }
                else
                {
                    int result = EMessageBox.Show("An object is already selected", "Select object", "Select <NONE>|Select another object...|Cancel", MessageIcon.Question, null);
                    if (result == 2) { return; }
                    if (result == 0) { nmReference.Target = null; onChanged?.Invoke(); return; }
                }
            }

            // A picked object that is not a T is treated the same as a cancelled pick.
            T b = GlobalSingleton.DataModel.getSelectableFromUser("Select an object", GlobalSingleton.MF, getChoicesList()) as T;
            if (b == null)
            {
                return;
            }

            nmReference.Target = b;
            onChanged?.Invoke();
        }

        override public String getDisplayValue()
        {
            var target = nmReference.Target as T;
            if (target == null)
            {
                return "<NONE>";
            }
            return target.GetLabel();
        }

        override public void setValue(String s)
        {
            if (s == "")
            {
                nmReference.Target = null;
                onChanged?.Invoke();
            }
        }
    }
}
