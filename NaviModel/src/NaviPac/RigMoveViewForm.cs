/*
 * Dockable window that hosts the WPF RigMoveControl inside the designer's ElementHost; it opens
 * floating and can be docked on any side. The control is created only in SetDataContext, from
 * RigMoveViewModel.Current. Columns and the menu handlers that use rigMoveControl therefore depend
 * on that call having run.
 */
namespace NaviModel.NaviPac
{
    public partial class RigMoveViewForm : SelroNor.EDockForm
    {
        public RigMoveViewForm()
        {
            InitializeComponent();

            DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float;
            DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop;
            DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
            DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft;
            DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight;
            ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
        }

        /// <summary>
        /// Replaces the hosted control on every call. If construction throws, the exception is
        /// logged and the previous child stays.
        /// </summary>
        public void SetDataContext()
        {
            try
            {
                rigMoveControl = new NaviModel.WPF.RigMoveControl(RigMoveViewModel.Current);
                elementHost1.Child = rigMoveControl;
            }
            catch (System.Exception ex)
            {
                global::Alvetro.Utils.ECrashLog.writeLogLine(ex.ToString());
            }

        }
        private void SwitchViewActualProposedToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            var vm = rigMoveControl.DataContext as RigMoveViewModel;
            if (vm != null)
            {
                vm.ViewToggle = !vm.ViewToggle;
            }
        }

        /// <summary>
        /// Reads through to the hosted control's columns, so it needs SetDataContext to have run
        /// first.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.DataGridColumn> Columns { get => rigMoveControl.Columns; }

        /// <summary>
        /// Acts on RigMoveViewModel.Current; the control's own DataContext only decides whether the
        /// call happens.
        /// </summary>
        private void ShowHideColumnsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (rigMoveControl?.DataContext != null)
                RigMoveViewModel.Current?.OnChangeColumnsClick();
        }

        /// <summary>
        /// Only sets the shared "SetRigMoveDataContext" flag; the control is not rebuilt here.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            global::Alvetro.Common.Utils.Temp.setBool("SetRigMoveDataContext", true);
        }
    }
}
