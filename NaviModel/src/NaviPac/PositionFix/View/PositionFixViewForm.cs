/*
 * A dockable window that hosts the WPF PositionFixView in an ElementHost, around a view model it
 * creates for one position fix. Calls from the owner are passed straight to the view model. The
 * view model's stop event is raised again with this form as the sender.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SelroNor;
using NaviModel.NaviPac.PositionFix.BusinessLogic;
using NaviModel.NaviPac.PositionFix.Model;
using NaviModel.NaviPac.PositionFix.View.PositionFixUI.ViewModel;

namespace NaviModel.NaviPac.PositionFix.View
{
    /// <summary>
    /// Docked window showing one position fix (the WPF PositionFixView on its view model); it
    /// passes on the view model's stop request.
    /// </summary>
    public class PositionFixViewForm : EDockForm
    {
        private readonly PositionFixViewModel _viewModel;

        public event EventHandler OnStopped;

        public PositionFixViewForm(PositionalFixDataContainer data, IPositionFixManager manager, Guid posFixId)
        {
            // The manager must really be a PositionFixManager. Any other IPositionFixManager makes
            // this cast throw.
            _viewModel = new PositionFixViewModel(data, (PositionFixManager)manager, posFixId);
            // Listeners get the form, not the view model, as the sender.
            _viewModel.OnStopped += (s, e) => OnStopped?.Invoke(this, e);
            Text = "Position Fix";
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new WPF.PositionFixView(_viewModel) });
        }

        public void NotifyOnStopped()
        {
            _viewModel.NotifyOnStopped();
        }

        public void CreateWaypoint()
        {
            _viewModel.CreateWaypoint();
        }
    }
}
