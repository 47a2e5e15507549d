/*
 * Builds a tree of menu entries: a named, hideable list whose items are action entries, separators
 * or nested collections. The many Add overloads fill in General as the feature when none is given.
 * They build an ActionItem through the matching constructor and pass it to Add(IActionItem), which
 * appends it and returns it typed as ActionItem. Owners that implement IActionOwner fill a
 * collection through Add(IActionOwner), and AddSubMenu appends a child collection for further
 * calls to fill. Equality and hashing both take in the name, the visibility and the items list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static NaviModel.DataModel;

namespace NaviModel.ActionItems
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class ActionCollection : IActionItem
    {
        public string Name { get; }
        public bool IsVisible { get; private set; } = true;
        /// <summary>
        /// Entries are kept in insertion order; AddSeparator reads the last one so that separators
        /// are not doubled.
        /// </summary>
        public List<IActionItem> Items { get; } = new List<IActionItem>();

        public ActionCollection(string name)
        {
            this.Name = name;

        }
        protected bool Equals(ActionCollection other)
        {
            return Name == other.Name && IsVisible == other.IsVisible && Equals(Items, other.Items);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ActionCollection)obj);
        }
        public override int GetHashCode()
        {
            // Combines the name, the visibility and each item's hash, in list order, through the
            // Hash accumulator; a null name is hashed as an empty string.
            int hashCode = Name != null ? Name.GetHashCode() : "".GetHashCode();
            hashCode = (hashCode * 397) ^ IsVisible.GetHashCode();

            Alvetro.Common.MGeometry.Hash hash = new Alvetro.Common.MGeometry.Hash();
            foreach (IActionItem o in Items)
            {
                int hs = o.GetHashCode();
                hash.add(hs);
            }
            hashCode = (hashCode * 397) ^ (Items != null ? hash.val : "".GetHashCode());

            return hashCode;
        }

        /// <summary>
        /// Hands this collection to the owner, which appends its own entries to it; nothing is
        /// added here directly.
        /// </summary>
        public void Add(IActionOwner o)
        {
            o.GetActions(this);
        }

        /// <summary>
        /// These convenience overloads fill in General as the required feature.
        /// </summary>
        public ActionItem Add(string name, Action action)
        {
            return Add(name, programFeatures.General, action);
        }

        public ActionItem Add(string name, Action action, string icon)
        {
            return Add(name, programFeatures.General, action, icon);
        }
        /// <summary>
        /// Has the same shape as the shortcut overload below: a second Action selects this
        /// overload, while a string selects the shortcut one.
        /// </summary>
        public ActionItem Add(string name, Action action, Action actionExtra, string icon)
        {
            return Add(name, programFeatures.General, action, actionExtra, icon);
        }
        /// <summary>
        /// Routes to the five-argument shortcut overload, which reorders the arguments for the
        /// ActionItem constructor.
        /// </summary>
        public ActionItem Add(string name, Action action, string shortcut, string icon)
        {
            return Add(name, programFeatures.General, action, shortcut, icon);
        }
        /// <summary>
        /// Same as the overload below, with the feature moved to the end.
        /// </summary>
        public ActionItem Add(string name, Action action, programFeatures f)
        {
            return Add(name, f, action);
        }
        public ActionItem Add(string name, programFeatures featureRequired, Action action)
        {
            ActionItem ai = new ActionItem(name, featureRequired, action);
            return Add(ai);
        }
        public ActionItem Add(string name, programFeatures featureRequired, string shortcut, Action action)
        {
            ActionItem ai = new ActionItem(name, featureRequired, shortcut, action);
            return Add(ai);
        }

        public ActionItem Add(string name, programFeatures featureRequired, Action action, string icon)
        {
            ActionItem ai = new ActionItem(name, featureRequired, action, icon);
            return Add(ai);
        }

        public ActionItem Add(string name, programFeatures featureRequired, Action action, Action actionExtra, string icon)
        {
            ActionItem ai = new ActionItem(name, featureRequired, action, actionExtra, icon);
            return Add(ai);
        }

        public ActionItem Add(string name, programFeatures featureRequired, Action action, string shortcut, string icon)
        {
            // The constructor takes shortcut and icon before the action, unlike this method's
            // parameter order.
            ActionItem ai = new ActionItem(name, featureRequired, shortcut, icon, action);
            return Add(ai);
        }

        /// <summary>
        /// Appends an entry of any kind, but returns null when it is not an ActionItem, for example
        /// a separator or a submenu, so chained Set calls on the result only work for ActionItems.
        /// </summary>
        public ActionItem Add(IActionItem actionItem)
        {
            Items.Add(actionItem);
            return actionItem as ActionItem;
        }

        /// <summary>
        /// Used to add external context menu
        /// </summary>
        /// <param name="getActionItems"></param>
        public void Add(List<IActionItem> getActionItems)
        {
            // A null list is ignored, and null entries inside it are skipped.
            if (getActionItems == null)
                return;
            foreach (var o in getActionItems)
            {
                if (o!=null) Add(o);
            }
        }

        /// <summary>
        /// The child is attached here before it is returned, so the caller only needs to fill it.
        /// </summary>
        public ActionCollection AddSubMenu(string name)
        {
            ActionCollection submenu = new ActionCollection(name);
            Items.Add(submenu);
            return submenu;
        }

        public ActionCollection AddSubMenu(string name, List<ActionItem> subItems)
        {
            ActionCollection submenu = AddSubMenu(name);
            foreach (var o in subItems)
            {
                submenu.Add(o);
            }
            return submenu;
        }
        /// <summary>
        /// Copies the given collection's name and entries into a fresh child. The entries are the
        /// same instances, not copies. The source's IsVisible is not carried over, so the child
        /// starts visible. A null argument adds nothing and returns null.
        /// </summary>
        public ActionCollection AddSubMenu(ActionCollection subItems)
        {
            if (subItems == null)
                return null;
            ActionCollection submenu = AddSubMenu(subItems.Name);
            foreach (var o in subItems.Items)
            {
                submenu.Add(o);
            }
            return submenu;
        }

        public ActionCollection SetVisible(bool isVisible)
        {
            this.IsVisible = isVisible;
            return this;
        }

        public ActionSeparator AddSeparator()

        {
            ActionSeparator separator = new ActionSeparator();
            // On an empty list, or right after a separator, the new separator is returned without
            // being added, so a menu never starts with or repeats a separator; a detached
            // separator returned this way has no effect on the menu.
            if (!Items.Any() || Items.Last() is ActionSeparator)
                return separator;

            Items.Add(separator);
            return separator;
        }
        
    
        /// <summary>
        /// Implemented by objects that contribute entries to a menu through Add(IActionOwner).
        /// </summary>
        public interface IActionOwner
        {
            void GetActions(ActionCollection ac);
        }
    }
}
