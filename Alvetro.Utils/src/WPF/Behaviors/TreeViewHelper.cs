/*
 * Lets a view model both read and set a TreeView's selected item through an attached property.
 * Setting the property selects the matching node, expanding nested nodes until their containers
 * exist. The first change also hooks SelectedItemChanged, and from then on user selections are
 * written back into the property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvetro.Utils.WPF.Behaviors
{
    /// <summary>
    /// ref.:
    /// http://stackoverflow.com/a/183776
    /// 
    /// Attached property for binding the selected item of a treeview. Selection of the node is done programatically.
    /// </summary>
    public class TreeViewHelper
    {
        //Register a depencency property with the specified property name, property type, owner type, and property metadata.
        public static readonly DependencyProperty TreeViewSelectedItemProperty = DependencyProperty.RegisterAttached("TreeViewSelectedItem", typeof(object), typeof(TreeViewHelper), new PropertyMetadata(new object(), TreeViewSelectedItemChanged));
        public static object GetTreeViewSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(TreeViewSelectedItemProperty);
        }
        public static void SetTreeViewSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(TreeViewSelectedItemProperty, value);
        }
        /// <summary>
        /// Writes the user's choice back into the attached property so bindings see it; this
        /// re-enters TreeViewSelectedItemChanged with an item that is already selected.
        /// </summary>
        static void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewHelper.SetTreeViewSelectedItem(sender as TreeView, e.NewValue);
        }

        /// <summary>
        /// Runs on every change of the attached property. Because its default is a fresh object
        /// that no bound value equals, the first assignment, even null, reaches here and hooks the
        /// event.
        /// </summary>
        private static void TreeViewSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = sender as TreeView;
            if (tv == null) return;

            // reset event 
            tv.SelectedItemChanged -= treeView_SelectedItemChanged;
            // Paired with the removal above, so exactly one subscription remains however often the
            // property changes.
            tv.SelectedItemChanged += treeView_SelectedItemChanged;

            // Getting the TreeViewItem container for the TreeViewItem with value "e.NewValue"  
            TreeViewItem item = tv.ItemContainerGenerator.ContainerFromItem(e.NewValue) as TreeViewItem;
            // ContainerFromItem on the tree finds only top-level containers, so nested items fall
            // through to the walk below.
            if (item != null)
            {
                item.IsSelected = true;
                return;
            }

            // This will execute, if item is null i.e. "tv.ItemContainerGenerator.ContainerFromItem(e.NewValue)" returns null
            // This will generate TreeViewItem container for each item of the TreeView
            for (int i = 0; i < tv.Items.Count; i++)
            {
                // Every top-level branch is walked, even after a match, and each one is expanded
                // by SelectItem and not collapsed again here.
                TreeViewItem childItem = tv.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

                // Call "SelectItem" recursively to generate TreeViewItem container for the matching TreeViewItem
                SelectItem(e.OldValue, e.NewValue, childItem);
            }
        }

        // Recursive function which will be called for every TreeViewItem in the TreeView to generate TreeViewItem container for it.
        private static bool SelectItem(object o, object n, TreeViewItem parentItem)
        {
            // A container that has not been generated yet comes back null and ends the search in
            // this branch.
            if (parentItem == null)
                return false;

            // Make sure container is created for this matching TreeViewItem.
            // If its container is not created yet, then code will fail because null is returned by "ContainerFromItem" method.
            // To avoid this situation, we expand this matching TreeViewItem and call UpdateLayout method
            if (!parentItem.IsExpanded)
            {
                parentItem.IsExpanded = true;
                parentItem.UpdateLayout();
            }

            // Clears the previous selection when it is a child at this level, so it does not stay
            // selected beside the new one.
            TreeViewItem o_item = parentItem.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;

            if (o_item != null)
                o_item.IsSelected = false;


            // This execute if TreeViewItem container is found
            TreeViewItem item = parentItem.ItemContainerGenerator.ContainerFromItem(n) as TreeViewItem;
            if (item != null)
            {
                item.IsSelected = true;
                return true;
            }

            // This will generate TreeViewItem container for each TreeViewItem in the current level.
            bool found = false;
            for (int i = 0; i < parentItem.Items.Count; i++)
            {

                TreeViewItem childItem = parentItem.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                // A missing container stops the loop and reports this branch as not found, even if
                // later children hold the item.
                if (childItem == null)
                    return false;

                // Call "SelectItem" for every child; collapse the children that do not hold the TreeViewItem.
                if (!SelectItem(o, n, childItem))
                {
                    childItem.IsExpanded = false;
                    continue;
                }

                // found stays true once any child branch holds the item, so the caller leaves this
                // item expanded.
                found = true;
            }

            // Returning "true" if TreeViewModel container is found, else "false" is returned.
            return found;
        }

    }
}
