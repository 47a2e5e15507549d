using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NaviModel.WPF
{
    /// <summary>
    /// The rig move table: one row per anchor of the view model, one column per column setting
    /// (header, anchor property, width, visibility and order as the settings hold them).
    /// </summary>
    public class RigMoveControl : UserControl
    {
        private readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false };

        public RigMoveControl(RigMoveViewModel vm)
        {
            DataContext = vm;
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(RigMoveViewModel.Anchors)));
            foreach (var setting in vm.ColumnSettings.OrderBy(o => o.DisplayIndex))
            {
                grid.Columns.Add(new DataGridTextColumn
                {
                    Header = setting.Header,
                    Binding = new Binding(setting.PropertyName),
                    Width = setting.Width > 0 ? new DataGridLength(setting.Width) : DataGridLength.Auto,
                    Visibility = setting.Visible ? Visibility.Visible : Visibility.Collapsed
                });
            }
            Content = grid;
        }

        public ObservableCollection<DataGridColumn> Columns => grid.Columns;

        /// <summary>Applies the column settings' visibility, as edited, to the columns of the same header.</summary>
        public void EditColumns()
        {
            foreach (var setting in ((RigMoveViewModel)DataContext).ColumnSettings)
            {
                var column = grid.Columns.FirstOrDefault(c => (c.Header as string) == setting.Header);
                if (column != null)
                    column.Visibility = setting.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
