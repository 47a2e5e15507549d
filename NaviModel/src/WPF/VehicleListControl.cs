using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace NaviModel.WPF
{
    /// <summary>
    /// The vehicle control window's list of vessels (one row per vessel, by name); the row the
    /// user picks is the vessel the window's buttons act on.
    /// </summary>
    public class VehicleListControl : UserControl
    {
        private readonly ListView list = new ListView { SelectionMode = SelectionMode.Single };

        public VehicleListControl()
        {
            GridView view = new GridView();
            view.Columns.Add(new GridViewColumn { Header = "Vehicle", DisplayMemberBinding = new System.Windows.Data.Binding("Name") });
            list.View = view;
            Content = list;
        }

        /// <summary>The selected vessel, or null when no row is selected.</summary>
        public Vessel SelectedObject => list.SelectedItem as Vessel;

        /// <summary>
        /// Lists the vessels, keeping the selection when the selected vessel is still among them.
        /// </summary>
        public void Populate(List<Vessel> vessels)
        {
            Vessel selected = SelectedObject;
            list.ItemsSource = vessels.ToList();
            if (selected != null && vessels.Contains(selected))
                list.SelectedItem = selected;
        }

        public void SetSelected(Vessel vessel)
        {
            list.SelectedItem = vessel;
        }
    }
}
