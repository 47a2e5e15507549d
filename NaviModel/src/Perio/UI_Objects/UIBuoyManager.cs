using SelroNor;
using Alvetro.Utils;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Logging;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CaltaTec;

namespace NaviModel.Perio.UI_Objects
{
    // Part of UIGroup's children located in its children. Used to keep track of the IBuoys
    // Abstract as it doesn't need to contain any of its own methods that aren't shared amongst its children.
    // But the create and import commands from the contextmenu are implemented by UIVirtualBuoyManager or UISyntheticBuoyManager
    internal abstract class UIBuoyManager : ENMSelectable
    {
        // Refer to UIBuoy for explanation of the variables
        protected PerioManager manager;
        protected Guid groupId;

        // Whether the labels of the buoys are drawn
        private readonly bool drawLabel = true;
        // The alignment of the label, for manual/automatic drawing on the buoy
        private readonly int xAlignment = 1;
        /// <summary>
        /// drawLabel and these alignments are readonly, so changes made in the dynamic grid are not
        /// kept by this code.
        /// </summary>
        private readonly int yAlignment = 3;

        // Used to marshal calls onto the main thread when they are called
        // from the thread task 'process packets'.
        private delegate void UIMutationMethod();

        /// <summary>
        /// The UI thread is assumed for construction. Only AddBuoy and DeleteBuoy marshal
        /// themselves onto it.
        /// </summary>
        public UIBuoyManager(PerioManager manager, Guid groupId)
        {
            this.manager = manager;
            this.groupId = groupId;
        }

        // Other methods specialized by the virtual and synthetic manager
        protected abstract void OnCreateBuoy();
        protected abstract void OnImportBuoys();

        private void OnDeleteBuoy()
        {
            var formDelete = new DeleteBuoyForm(manager, groupId);
            formDelete.ShowDialog();
        }

        private void OnDeleteAllBuoys()
        {
            string message = "Are you sure you want to delete all buoys?" +
                             "\n\nThis action cannot be reverted.";
            DialogResult mb = EMessageBox.Show(message, "Delete all buoys", MessageBoxButtons.OKCancel);
            if (mb != DialogResult.OK) return;
                
            // Delete all children
            foreach (UIBuoy buoy in m_Children)
            {
                // This asks the manager to delete each buoy. The children are iterated directly,
                // so the manager must not remove nodes synchronously during this loop.
                manager.DeleteBuoy(buoy.Buoy.Id, groupId);
            }
        }

        // Called by its parent
        public void OnActivateAllBuoys()
        {
            foreach (UIBuoy buoy in m_Children)
            {
                buoy.Activate();
            }
        }

        // Called by its parent
        public void OnDeactivateAllBuoys()
        {
            foreach (UIBuoy buoy in m_Children)
            {
                // false leaves always-on buoys active.
                buoy.Deactivate(false);
            }
        }

        /// <summary>
        /// Returns false and tells the user when the group's slot settings allow no more buoys.
        /// Subclasses should call this before creating a buoy.
        /// </summary>
        protected bool CreateBuoyAllowed()
        {
            var group = manager.GetGroupWithId(groupId);
            if (!group.CanTakeBuoys())
            {
                const string errorMessage = "[Perio] Could not add buoy to group, as the group can take no more buoys. Right click on the group to update the slot settings.";
                GlobalSingleton.LogError(errorMessage);
                var eutil = Alvetro.Utils.EUtil.ShowMessageBox(
                    "Could not add buoy to group, as the group can take no more buoys. Right click on the group to update the slot settings.",
                    "Group cannot take more buoys",
                    "OK",
                    Alvetro.Utils.MessageIcon.Exclamation);
                return false;
            }

            return true;
        }

        // Called by its parent
        public void AddBuoy(Buoy_Information.IBuoy buoy)
        {
            PerioLogger.Log("UIBuoyManager-AddBuoy", $"Adding buoy: {buoy.Settings.BuoyName} with MMSI: {buoy.Settings.MMSI} to UI");

            // Check if this thread has access to the main thread, else adds using the main thread
            if (GlobalSingleton.MF_InvokeRequired)
            {
                PerioLogger.Log("UIBuoyManager-AddBuoy", $"Invoking is required before buoy: {buoy.Settings.BuoyName} with MMSI: {buoy.Settings.MMSI} can be added to UI");
                // BeginInvoke does not wait, so the buoy appears in the tree after this call has
                // returned to the packet thread.
                GlobalSingleton.MF.BeginInvoke(new UIMutationMethod(() => AddBuoy(buoy)));
                return;
            }

            UIBuoy uiBuoy = new UIBuoy(manager, buoy, groupId);

            AddChild(uiBuoy);
            // The newly added buoy becomes the selection.
            Select(uiBuoy);

            PerioLogger.Log("UIBuoyManager-AddBuoy", $"Buoy: {buoy.Settings.BuoyName} with MMSI: {buoy.Settings.MMSI} added to UI");
        }

        // Called by its parent
        public void DeleteBuoy(Guid buoyId)
        {
            // Check if the thread has access to the main thread, else delete using the main thread.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                // This runs asynchronously on the main thread. An unknown buoyId is ignored there.
                GlobalSingleton.MF.BeginInvoke(new UIMutationMethod(() => DeleteBuoy(buoyId)));
                return;
            }
            // Find the UIBuoy child, which its Id matches with the given buoyId
            UIBuoy colorToDelete = null;
            foreach (UIBuoy child in m_Children)
            {
                if (child.Buoy.Id != buoyId) continue;
                colorToDelete = child;
                break;
            }
            if (colorToDelete == null) return;

            // Remove the child from the UI
            RemoveChildInternal(colorToDelete, RemoveEvents.Gui_Delete | RemoveEvents.System);
        }

        // Perios own method for removing a child. Used by the UIBuoyManagers children if they are deleted manually via X-button. (UIBuoy's children)
        public override void RemoveChild(ESelectable sel, RemoveEvents mode)
        {
            // Here removal only starts a data delete. The node goes away when the manager calls
            // DeleteBuoy. Anything that is not a UIBuoy is ignored.
            if (sel == null) return;
            var uiBuoy = sel as UIBuoy;

            // Prevents us from deleting anything but buoys
            if (uiBuoy == null) return;

            // Delete the UIBuoy by calling its delete function
            uiBuoy.OnRemoved(RemoveEvents.Gui_Delete);
        }

        // This class is only used internally by UIBuoyManager when its children are deleted from its OnRemove method, due to buoys being deleted.
        private void RemoveChildInternal(ESelectable sel, RemoveEvents mode)
        {
            base.RemoveChild(sel, mode);
        }

        public override Color GetTextColor()
        {
            return base.GetTextColor();
        }

        #region ENSelectable Methods
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            Select(this);

            items.Add("Create Buoy");
            items.Add(new ToolStripSeparator());
            items.Add("Delete Buoy");
            items.Add("Delete All Buoys");
            items.Add(new ToolStripSeparator());
            items.Add("Activate All Buoys");
            items.Add("Deactivate All Buoys");
            items.Add(new ToolStripSeparator());
            items.Add("Import Buoys");
        }

        /// <summary>
        /// The order must match GetContextMenuItems, with separators excluded.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            if (nIndex-- == 0) OnCreateBuoy();
            if (nIndex-- == 0) OnDeleteBuoy();
            if (nIndex-- == 0) OnDeleteAllBuoys();
            if (nIndex-- == 0) OnActivateAllBuoys();
            if (nIndex-- == 0) OnDeactivateAllBuoys();
            if (nIndex-- == 0) OnImportBuoys();
            return nIndex;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addStringReadOnly("Buoy manager", "Buoy manager");
            // Draw buoy labels
            dgc.addBool("Draw buoy labels", "drawLabel", "Turn on and off labels of the buoys");

            // If 'drawLabel' is set to true, then draw the alignments form
            if (drawLabel)
            {
                dgc.addInt("Buoy label x alignment", "xAlignment", "", 1, "The x position of the buoy label in reference to the buoy");
                dgc.addInt("Buoy label y alignment", "yAlignment", "", 1, "The y position of the buoy label in reference to the buoy");
            }
        }
        #endregion ENSelectable Methods

        #region ENuglSelectable Methods
        /// <summary>
        /// Buoys are drawn by this manager rather than by the base, so the label settings apply to
        /// all children together.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            if (Glp == null) return;

            base.DrawGL(Glp);

            // Cycles through all the children and draw their position
            foreach (UIBuoy child in m_Children)
            {
                child.Draw(Glp, drawLabel, xAlignment, yAlignment);
            }
        }
        #endregion ENuglSelectable Methods

    }
}
