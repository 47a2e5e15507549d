/*
 * Shows a WPF DataViewWithActionsControl inside a dockable WinForms window that belongs to one
 * DataViewWithActionsViewNode. The constructor runs the designer layout first, so elementHost1
 * exists. It then stores the node, docks the form at the bottom, and places the control into the
 * host. The stored node is returned as the owner and is also used to build the persist string that
 * identifies this window.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Integration;
using SelroNor;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Dashboard
{
    public partial class DataViewWithActionsForm : EDockForm
    {
        private DataViewWithActionsViewNode owner;
        private WPF.DataViewWithActionsControl dataViewWithActionsControl;

        public DataViewWithActionsForm(DataViewWithActionsViewNode o)
        {
            InitializeComponent();
            owner = o;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
           
            MainForm.setDocking(this, DockState.DockBottom);

            dataViewWithActionsControl = new WPF.DataViewWithActionsControl(owner);
            elementHost1.Child = dataViewWithActionsControl;
        }
        #region Implements EDockForm
        public override ESelectable getOwner() { return owner; }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }
        #endregion
    }
}
