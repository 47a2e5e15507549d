/*
 * Keeps the attributes attached to one host node in a concurrent dictionary keyed by each
 * attribute's GUID, and passes drawing, context-menu, property-grid and removal calls on to every
 * attribute. The host is held only through a weak reference. Adding, removing, grid building and
 * loading stop early once the host is gone. Adding makes the attribute's name unique, points the
 * attribute at the host, then updates the host and marks the project dirty. A menu item stores a
 * type name that the click handler turns into a new attribute by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using Alvetro;
using ZenbeDex;
using CaltaTec;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    public class ECAttributeHandler : ESerializable
    {
        #region All handling of EAttribute
        /// <summary>
        /// The key is each attribute's UniqueAttributeId. TryAdd rejects a second attribute with an
        /// existing GUID.
        /// </summary>
        readonly ConcurrentDictionary<System.Guid, ECAttribute> m_Attributes = new ConcurrentDictionary<System.Guid, ECAttribute>();

        /// <summary>
        /// A weak reference, so the handler does not keep its host node alive.
        /// </summary>
        private readonly System.WeakReference<ENMSelectable> hostRef;
        public ECAttributeHandler(ENMSelectable host)
        {
            hostRef = new System.WeakReference<ENMSelectable>(host, false);
        }

        /// <summary>
        /// The item's Name holds the type's full name, which AddAttributeItem_Click reads back with
        /// Type.GetType. A name that is not assembly-qualified is looked up only in the calling
        /// assembly and the core library.
        /// </summary>
        public void addNewMenuEntry(ToolStripItemCollection m, string menuname, System.Type t)
        {
            ToolStripMenuItem i = (ToolStripMenuItem)m.Add("Add " + menuname);
            i.Click += new EventHandler(AddAttributeItem_Click);
            i.Name = t.ToString();
        }

        /// <summary>
        /// Attributes are told about the removal even when mode is Nothing. Only the dirty flag is
        /// skipped in that case.
        /// </summary>
        public void OnRemoved(ESelectable.RemoveEvents mode)
        {
            foreach (var v in m_Attributes)
            {
                v.Value.OnRemoved(mode);
            }

            if (mode == ESelectable.RemoveEvents.Nothing)
            {
                return;
            }
            GlobalSingleton.DataModel.ProjectDirty = true;
        }

        /// <summary>
        /// The name gets " *" appended and is checked again until nothing matches, using
        /// case-sensitive ordinal comparison. For example, if "Depth" and "Depth *" both exist, the
        /// result is "Depth * *". The method returns true only when the name passed in was already
        /// unique.
        /// </summary>
        protected bool MakeAttributeNameUnique(ref string name) 
        {
            foreach(var currentAttribute in m_Attributes)
            {
                if (currentAttribute.Value.Name.Equals(name))
                {
                    name = name + " *";
                    MakeAttributeNameUnique(ref name);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false without touching the attribute if the host is gone. The dirty flag and
        /// OnPropertyChanged run even when TryAdd rejects a duplicate GUID, but host.Update runs
        /// only on success.
        /// </summary>
        public bool AddAttribute(ECAttribute a)
        {
            // don't add attributes if host doesn't exist
            if (!hostRef.TryGetTarget(out var host))
            {
                return false;
            }

            string name = a.Name;
            MakeAttributeNameUnique(ref name);
            if (!name.Equals(a.Name))
            {
                a.Name = name;
            }

            a.SetHost(new WeakReference<ENMSelectable>(host, false));

            bool added = m_Attributes.TryAdd(a.UniqueAttributeId, a);
            if (added)
            {
                host.Update(host);
            }
            GlobalSingleton.DataModel.ProjectDirty = true;
            int i = 0;
            host.OnPropertyChanged(ref i);

            return added;
        }

        /// <summary>
        /// An unknown id leaves a null, so no attribute is notified. The host is still updated and
        /// the project is still marked dirty.
        /// </summary>
        public void RemoveAttribute(System.Guid uniqueId)
        {
            // no need to call remove, if host doesn't exist
            if (!hostRef.TryGetTarget(out var host))
            {
                return;
            }

            ECAttribute a = null;
            m_Attributes.TryRemove(uniqueId, out a);
            a?.OnRemoved(ESelectable.RemoveEvents.Remove);

            host.Update(host);
            int i = 0;
            host.OnPropertyChanged(ref i);
            GlobalSingleton.DataModel.ProjectDirty = true;
        }

        /// <summary>
        /// Returns null when no attribute has this id.
        /// </summary>
        public ECAttribute GetAttribute(System.Guid uniqueId)
        {
            ECAttribute result = null;
            m_Attributes.TryGetValue(uniqueId, out result);
            return result;
        }

        /// <summary>
        /// Filters and casts in one step over a snapshot of the dictionary's values. The result is
        /// evaluated lazily.
        /// </summary>
        public IEnumerable<T> GetAttributesOfType<T>()
        {
            return m_Attributes.Values.OfType<T>();
        }

        /// <summary>
        /// The attributes are copied to a list first so that the row indices returned by the dialog
        /// map to attrList. Removing entries from the dictionary does not shift those indices.
        /// </summary>
        void SelectAndRemoveAttributes()
        {
            bool useBrowsableDialogs = true;
            string s = "Select attributes to remove";
            List<ECAttribute> attrList = new List<ECAttribute>();
            foreach (ECAttribute a in m_Attributes.Values)
            {
                attrList.Add(a);
            }
            List<int> colTypes = new List<int>();
            List<string> hdr = new List<string> { "Name", "Type" };
            List<List<string>> att = attrList.Select(x => new List<string> { x.Name, x.GetMenuName() }).ToList();
            List<int> selected = null;
            if(useBrowsableDialogs)selected = EUtil.listSelectMultiple(hdr, att, s, 0, ColumnHeaderAutoResizeStyle.HeaderSize, null, colTypes, null , "");
          
            if(selected != null)
            {
                if (selected.Count > 0)
                {
                    foreach(var sel in selected)
                    {
                        RemoveAttribute(attrList[sel].UniqueAttributeId);
                    }
                }
            }

        }

        public void GetAttributeContextMenuItems(ToolStripItemCollection items)
        {
            foreach (var v in m_Attributes)
            {
                v.Value.GetContextMenuItems(items);
            }
        }

        /// <summary>
        /// Each attribute takes its own menu entries off the index and returns the rest. This
        /// depends on the dictionary being enumerated here in the same order as in
        /// GetAttributeContextMenuItems.
        /// </summary>
        public int OnAttributeContextMenuCommand(int nIndex)
        {
            foreach (var v in m_Attributes)
            {
                nIndex=v.Value.OnContextMenuCommand(nIndex);
            }
            return nIndex;
        }

        /// <summary>
        /// Each attribute becomes the grid's client object while it adds its rows, so its property
        /// names bind to it. Afterwards the host is restored so that later rows bind to the host
        /// again.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            if (!hostRef.TryGetTarget(out var host))
            {
                return;
            }
            foreach (var v in m_Attributes.Values)
            {
                dgc.currentClientObject = v;
                v.GetDynamicGrid(dgc);
            }
            dgc.currentClientObject = host;
        }

        /// <summary>
        /// Any failure to resolve or construct the type is ignored. A type that is not an
        /// ECAttribute yields null and adds nothing.
        /// </summary>
        public void AddAttributeItem_Click(object sender, System.EventArgs e)
        {
            ToolStripDropDownItem item = sender as ToolStripDropDownItem;
            if (item == null) return;
            ECAttribute a = null;
            try
            {
                System.Type b = System.Type.GetType(item.Name);
                if (b == null)
                {
                    return;
                }
                a = System.Activator.CreateInstance(b) as ECAttribute;
            }
            catch (System.Exception)
            {
            }

            if (a != null)
            {
                AddAttribute(a);
            }
        }

        public void RemoveAttributes_Click(object sender, System.EventArgs e)
        {
            SelectAndRemoveAttributes();
        }

        public void DrawGL(GLParameters Glp)
        {

            foreach (var v in m_Attributes)
            {
                v.Value.DrawGL(Glp);
            }
        }

        public void DrawTransparentGL(GLParameters Glp)
        {
            foreach (var v in m_Attributes)
            {
                v.Value.DrawTransparentGL(Glp);
            }
        }

        #endregion
        #region Serialization

        /// <summary>
        /// The serializer calls back into SerializeList under the "ATTRIBUTES" name, both to save
        /// and to load.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeList(this, "ATTRIBUTES");
        }

        /// <summary>
        /// Saving only collects the attributes into v. Loading replaces the whole set and rebinds
        /// each attribute to the host, with no name-uniqueness pass and no dirty flag. An entry
        /// whose GUID repeats is dropped by TryAdd.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            if (bSaving)
            {
                if (sListName == "ATTRIBUTES")
                {
                    foreach (var v2 in m_Attributes)
                    {
                        v.Add(v2.Value);
                    }
                }
            }
            else
            {
                if (sListName == "ATTRIBUTES")
                {
                    ENMSelectable host;
                    hostRef.TryGetTarget(out host);
                    if (host == null)
                    {
                        return;
                    }

                    m_Attributes.Clear();
                    foreach (ECAttribute a in v)
                    {
                        a.SetHost(new System.WeakReference<ENMSelectable>(host, false));
                        m_Attributes.TryAdd(a.UniqueAttributeId, a);
                    }
                }
            }
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        #endregion
        public static string s_GetTypeName()
        {
            return "ATTRIBUTESHANDLER";
        }
    }
}
