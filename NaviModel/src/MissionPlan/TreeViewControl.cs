using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NaviModel.WPF;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// The mission tree of a tree view node: one entry per manager group of the node, with the
    /// vehicles (ROVs) of a ROV group under it by name. Selecting a vehicle selects its node.
    /// </summary>
    public class TreeViewControl : UserControl
    {
        public TreeViewControl(TreeViewViewNodeBase owner)
        {
            DataContext = owner;
            var tree = new TreeView();
            tree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(TreeViewViewNodeBase.ManagerGroup)));

            var rov = new DataTemplate(typeof(RovViewModel));
            var rovText = new FrameworkElementFactory(typeof(TextBlock));
            rovText.SetBinding(TextBlock.TextProperty, new Binding(nameof(RovViewModel.Label)));
            rov.VisualTree = rovText;
            tree.Resources.Add(new DataTemplateKey(typeof(RovViewModel)), rov);

            var group = new HierarchicalDataTemplate(typeof(RovGroupViewModel)) { ItemsSource = new Binding(nameof(RovGroupViewModel.Rovs)) };
            var groupText = new FrameworkElementFactory(typeof(TextBlock));
            groupText.SetBinding(TextBlock.TextProperty, new Binding(nameof(RovGroupViewModel.Label)));
            group.VisualTree = groupText;
            tree.Resources.Add(new DataTemplateKey(typeof(RovGroupViewModel)), group);

            tree.SelectedItemChanged += (s, e) =>
            {
                if (e.NewValue is RovViewModel r && r.Owner != null)
                    GlobalSingleton.DataModel.Select(r.Owner);
            };
            Content = tree;
        }
    }
}
