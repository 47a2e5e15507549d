using System;
using System.Collections.Generic;
using Alvetro;
using Alvetro.Common.ESerializer;
using SelroNor;
using CaltaTec;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    /// <summary>
    /// Base for a named attribute attached to a scene object; subclasses supply type and menu names
    /// and may draw or add menu and grid entries.
    /// </summary>
    public abstract class ECAttribute : ESerializable
    {
        //This class represents a base ECAttribute

        //This guid is used to identify the attribute in a list etc
        System.Guid m_AttributeId = System.Guid.NewGuid();

        //This is the name of the attribute. Remember that it should be unique at a given level!
        string m_Name = "Unnamed attribute";

        /// <summary>
        /// Held weakly so an attribute never keeps its host object alive.
        /// </summary>
        protected System.WeakReference<ENMSelectable> hostRef;

        //Return a string describing the type of this attribute. Remember that these should be unique!
        public abstract string GetTypeName();

        //Return a string describing the type of this attribute in an UI context 
        public abstract string GetMenuName();


        public virtual void SetHost(System.WeakReference<ENMSelectable> host)
        {
            hostRef = host;
        }
        /// <summary>
        /// Null once the host has been collected; throws if SetHost was never called.
        /// </summary>
        public ENMSelectable host
        {
            get
            {
                if (hostRef.TryGetTarget(out var result))
                {
                    return result;
                }
                else
                    return null;
            }
        }
        public System.Guid UniqueAttributeId { get { return m_AttributeId; } }
        public string Name { get { return m_Name; } set { m_Name = value; } }
        #region GUI stuff
        public virtual void DrawGL(GLParameters Glp)
        {
        }


        public virtual void DrawTransparentGL(GLParameters Glp)
        {
        }

        public virtual void GetContextMenuItems(ToolStripItemCollection items)
        {
        }

        public virtual int OnContextMenuCommand(int nIndex)
        {
            return nIndex;
        }

        /// <summary>
        /// "m_Name" is bound by field name, so renaming the field breaks this grid row.
        /// </summary>
        public virtual void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addString("Name", "m_Name", "Name of this attribute");
        }
        /// <summary>
        /// Removal with mode Nothing leaves the project clean; any other mode marks it dirty.
        /// </summary>
        public virtual void OnRemoved(ESelectable.RemoveEvents mode)
        {
            if (mode == ESelectable.RemoveEvents.Nothing)
            {

                return;
            }
            GlobalSingleton.DataModel.ProjectDirty = true;
        }
        #endregion
        #region Serialization things

        public virtual void Serialize(ESerializer ser)
        {
            // A file without an id gets a fresh one on load, so such an attribute's id differs on
            // every load.
            ser.SerializeGuid(ref m_AttributeId, "AttributeId", System.Guid.NewGuid());
            ser.SerializeString(ref m_Name, "Name", "Unnamed attribute");
        }

        public virtual void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        #endregion
    }
}
