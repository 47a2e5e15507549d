/*
 * Manages a tree of buoy children. It draws each active buoy that has no entry in
 * BuoyManager.ActiveReports, offers context-menu commands to create, delete, activate or
 * deactivate buoys, and removes buoys by ID. A static MMSI-to-ID dictionary, shared by every
 * instance and guarded by a lock, records buoys sent to the transmitter. VirtualBuoyCreater adds
 * entries to it, and this class removes an entry when its buoy leaves the tree. Each instance
 * subscribes to BuoyManager.CheckConsistency and marks its buoys consistent or inconsistent, and
 * DrawGL shows inconsistent buoys in red. Subclasses decide what creating and deleting a buoy
 * does.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GL = OpenTK.Graphics.OpenGL.GL;
namespace NaviModel.AIS
{
    public abstract class SpecificBuoyManager : GenericBuoyManager
    {
        /// <summary>
        /// Maps an MMSI to its buoy ID. The map is static, so all managers share one, and every
        /// access here locks it.
        /// </summary>
        private static Dictionary<int, int> activeBuoyMMSIToNavSimId = new Dictionary<int, int>();

        protected abstract void OnCreateBuoy();
        protected abstract void OnDeleteBuoy();

        public SpecificBuoyManager()
        {
            // Each instance subscribes, so every manager re-marks its own children whenever the
            // event fires.
            BuoyManager.CheckConsistency += BuoyManager_CheckConsistency;
        }

        public override void DrawGL(GLParameters Glp)
        {
            if(null != Glp)
            {
                base.DrawGL(Glp);

                foreach (Buoy buoy in m_Children)
                {
                    // Inactive buoys and buoys already present in ActiveReports are skipped. Only
                    // the remaining buoys are drawn here.
                    if (buoy.IsActive && !BuoyManager.ActiveReports.ContainsKey(buoy.MMSIInteger))
                    {
                        // Multiplies easting and northing by 100 to give centimetres, the unit of
                        // the camera target.
                        EVector3D point = new EVector3D(buoy.Easting, buoy.Northing, 0) * 100.0;

                        // Saving the colour state makes the red or green set below apply to this
                        // buoy only.
                        GL.PushAttrib(AttribMask.ColorBufferBit | AttribMask.CurrentBit);

                        // Red marks a buoy that the last consistency check did not find in the
                        // active reports. Green replaces red whenever fake buoys may be created.
                        // Otherwise the current colour is kept.
                        if (buoy.ConsistencyState == Buoy.CONSISTENCY_STATES.INCONSISTENT)
                        {
                            GL.Color3(1.0, 0.0, 0.0);
                        }
                        if (BuoyManager.CAN_CREATE_FAKE_BUOY)
                        {
                            GL.Color3(0.0, 1.0, 0.0);
                        }

                        GL.PushMatrix();

                        if (drawAsSphere)
                            Glp.DrawSphereManip(point, sphereScale);
                        else
                        {
                            DrawTexture(Glp, buoy.TypeIndex, point);
                        }

                        // The label is drawn at the buoy's position relative to the camera target,
                        // inside the matrix pushed above.
                        eGl.glTranslate(point - Glp.Camera.TargetENZ_cm);

                        // Uses the MMSI text when the buoy's name is empty.
                        if(drawLabel)
                        Glp.DrawStringPost(buoy.BuoyName != "" ? buoy.BuoyName : buoy.MMSI, xAlignment, yAlignment, false, false);

                        GL.PopMatrix();

                        GL.PopAttrib();
                    }
                }
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            Select(this);

            // The text items added here must stay in the same order as the checks in
            // OnContextMenuCommand, which counts them from zero after the base class's items.
            items.Add("Create Buoy");
            items.Add(new ToolStripSeparator());

            items.Add("Delete Buoy");
            items.Add(new ToolStripSeparator());

            items.Add("Activate All Buoys");
            items.Add("Deactivate All Buoys");
            if (BuoyManager.TEST_FLAG)
            {
                items.Add(new ToolStripSeparator());

                items.Add("Create 250 Buoys");
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            // Each check decrements after comparing, so once the base returns the leftover index,
            // 0 means Create, 1 Delete, 2 Activate All, 3 Deactivate All and 4 Create 250. For
            // example, a leftover 2 fails two checks, runs Activate All at 0, and returns -2, or
            // -3 when TEST_FLAG is set.
            if (nIndex-- == 0)
            {
                OnCreateBuoy();
            }

            if (nIndex-- == 0)
            {
                OnDeleteBuoy();
            }

            if(nIndex-- == 0)
            {
                OnActivateAllBuoys();
            }
            if(nIndex-- == 0)
            {
                OnDeactivateAllBuoys();
            }
            if (BuoyManager.TEST_FLAG)
            {
                if (nIndex-- == 0)
                {
                    OnCreate250Buoys();
                }
            }

            return nIndex;
        }

        public virtual bool OnActivateAllBuoys()
        {
            // Calls Activate on every child, including children that are already active.
            if (!AllowedToChangeActivityState("activate"))
                return false;

            foreach (Buoy buoy in m_Children)
            {
                buoy.Activate();
            }

            return true;
           
        }

        public virtual bool OnDeactivateAllBuoys()
        {
            if (!AllowedToChangeActivityState("deactivate"))
                return false;

            foreach (Buoy buoy in m_Children)
            {
                // Buoys flagged IsAlwaysOn keep their current state.
                if (buoy.IsAlwaysOn)
                    continue;

                buoy.Deactivate();
            }

            return true;
        }


        /// <summary>
        /// Method to create 250 buoys.
        /// </summary>
        protected virtual void OnCreate250Buoys()
        {
        }

        /// <summary>
        /// Removes all children that has the id as the input ID.
        /// </summary>
        /// <param name="id">The ID of the children to remove</param>
        public void RemoveChildrenFromTree<T>(int id) where T : Buoy
        {
            // A null or empty child list leaves nothing to remove.
            if (null == m_Children)
                return;

            if (m_Children.Count == 0)
                return;

            List<T> childrenToRemove = GetChildrenToRemove<T>(id);

            if (null == childrenToRemove) 
                return;

            RemoveChildren(childrenToRemove);
        }

        /// <summary>
        /// Get all children that has the ID.
        /// </summary>
        /// <param name="id">The ID we want to remove</param>
        /// <returns>A list of all the children that has the given ID (if any)</returns>
        private List<T> GetChildrenToRemove<T>(int id) where T : Buoy
        {
            List<T> childrenToRemove = new List<T>();
            // The foreach casts each child to T, so every child must be a T or the cast throws.
            foreach (T child in m_Children)
            {
                if(child.BuoyId == id)
                {
                    childrenToRemove.Add(child);

                    // Slots are freed while the matches are collected, before the buoys are
                    // removed from the tree.
                    if(child.SlotInformation != null)
                    {
                        BuoySlotHandler.FreeSlot(child.SlotInformation); 
                    }
                }
            }

            // Returns null rather than an empty list to tell RemoveChildrenFromTree that nothing
            // matched.
            if (childrenToRemove.Count == 0)
                return null;

            return childrenToRemove;
        }

        /// <summary>
        /// Removes the given children of type T from the class instance and the Mmsi to Id dictionary.
        /// </summary>
        /// <param name="childrenToRemove">The list of children to remove.</param>
        private void RemoveChildren<T>(List<T> childrenToRemove) where T : Buoy
        {
            foreach (T child in childrenToRemove)
            {
                // The MMSI is removed from the shared dictionary together with the child, so the
                // dictionary does not keep a buoy that has left the tree.
                RemoveFromMMSIToIDDictionary(child.MMSIInteger);
                RemoveChild(child);
            }
        }

        /// <summary>
        /// Checks if a buoy with given MMSI already exists.
        /// </summary>
        /// <param name="mmsi">The MMSI number to search for.</param>
        protected T BuoyWithMMSIExists<T>(int mmsi) where T : Buoy
        {
            if (null == m_Children)
                return null;

            if (m_Children.Count == 0)
                return null;

            // Returns the first child with this MMSI. As above, the cast requires every child to
            // be a T.
            foreach (T child in m_Children)
            {
                if (child.MMSIInteger == mmsi)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the rules necessary for performing the act of changing the activity state of the buoys.
        /// </summary>
        /// <param name="state">The state we want to change the buoys to.</param>
        /// <returns>True if everything checks out.</returns>
        protected bool AllowedToChangeActivityState(string state)
        {
            // The checks run in order. A missing transmitter or a missing buoy list is only
            // logged, while an unconnected transmitter or a missing fix is shown to the user in a
            // message box. The state word is inserted into each message, as in "Cannot activate
            // all buoys".
            if (BuoyManager.Transmitter == null)
            {
                GlobalSingleton.LogError("ERROR: Cannot " + state + " all buoys when transmitter is null.");
                return false;
            }
            if (!BuoyManager.Transmitter.IsConnected())
            {
                EMessageBox.Show("Transmitter is not connected. Cannot " + state + " all buoys.",
                    "Transmitter not connected");
                return false;
            }
            if (!BuoyManager.TransmitterGNNSFixReceived)
            {
                EMessageBox.Show("Transmitter has not yet received its GNNS fix. Cannot " + state + " all buoys.",
                    "No GNNS fix");
                return false;
            }
            if (null == m_Children)
            {
                GlobalSingleton.LogError("ERROR: No buoys to " + state + ".");
                return false;
            }

            if (m_Children.Count == 0)
            {
                GlobalSingleton.LogError("ERROR: No buoys to " + state + ".");
                return false;
            }
          
            return true;
        }

        public override Color GetTextColor()
        {
            // Lime when fake buoys may be created or once the transmitter has its fix. Yellow
            // while the fix is still awaited.
            if (BuoyManager.CAN_CREATE_FAKE_BUOY)
            {
                return Color.Lime;
            }
            if (!BuoyManager.TransmitterGNNSFixReceived)
                return Color.Yellow;
            
            return Color.Lime;
        }

        /// <summary>
        /// Adds a mmsi number and its associated buoy ID to a dictionary in order to keep track of active buoys.
        /// </summary>
        /// <param name="mmsiInteger">The mmsi number.</param>
        /// <param name="buoyId">The buoy ID.</param>
        public static void AddToMMSIToIDDictionary(int mmsiInteger, int buoyId)
        {
            lock (activeBuoyMMSIToNavSimId)
            {
                // The indexer overwrites, so adding an MMSI that is already present replaces its
                // ID.
                activeBuoyMMSIToNavSimId[mmsiInteger] = buoyId;
            }
        }

        /// <summary>
        /// Checks if the given mmsi exists in the MMSI-to-ID dictionary and removes
        /// the mmsi if that is the case.
        /// </summary>
        /// <param name="mmsiInteger">The mmsi number to remove.</param>
        public static void RemoveFromMMSIToIDDictionary(int mmsiInteger)
        {
            lock (activeBuoyMMSIToNavSimId)
            {
                if (activeBuoyMMSIToNavSimId.ContainsKey(mmsiInteger))
                {
                    activeBuoyMMSIToNavSimId.Remove(mmsiInteger);
                }
            }
        }

        /// <summary>
        /// Marks each buoy as consistent if it is found among the active reports,
        /// otherwise as inconsistent.
        /// </summary>
        private void BuoyManager_CheckConsistency()
        {
            // Every child is re-marked on each check, so a buoy becomes inconsistent as soon as
            // its MMSI leaves ActiveReports.
            foreach (Buoy child in m_Children)
            {
                if (BuoyManager.ActiveReports.ContainsKey(child.MMSIInteger))
                {
                    child.ConsistencyState = Buoy.CONSISTENCY_STATES.CONSISTENT;
                }
                else
                {
                    child.ConsistencyState = Buoy.CONSISTENCY_STATES.INCONSISTENT;
                }
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // The second argument of each entry matches the name of a field declared in
            // GenericBuoyManager.
            dgc.addBool("Draw buoys as sphere", "drawAsSphere", "Draw buoys as a coloured sphere. If false, some buoys will instead be drawn as a coloured symbol based on its type. Note that not all types have an associated symbol, and will still be drawn as spheres.");

            dgc.addBool("Draw buoy labels", "drawLabel", "Turn on and off labels of the buoys.");

            dgc.addDouble("Sphere scale", "sphereScale", "", 1.0, "Determines the size of the buyos drawn. 1 is default, 2 is double size, etc.");

            dgc.addInt("Buoy label x alignment", "xAlignment", "", 1.0, "The x position of the buoy label in reference to the buoy.");

            dgc.addInt("Buoy label y alignment", "yAlignment", "", 1.0, "The y position of the buoy label in reference to the buoy.");
        }

       
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }
    }
}
