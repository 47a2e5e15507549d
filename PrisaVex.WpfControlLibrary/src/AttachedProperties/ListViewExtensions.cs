/*
 * Keeps an IList, set through the SelectedItemList attached property, in step with a ListView's
 * selection. Setting the list first selects its items in the ListView. After that, each
 * SelectionChanged empties the list and refills it from SelectedItems, so the list follows the
 * selection in the ListView's order.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PrisaVex.WpfControlLibrary.AttachedProperties
{
    public static class ListViewExtensions
    {
        public static readonly DependencyProperty SelectedItemListProperty =
         DependencyProperty.RegisterAttached(
             "SelectedItemList",
             typeof(IList),
             typeof(ListViewExtensions),
             new FrameworkPropertyMetadata(OnSelectedItemListChanged));

        public static IList GetSelectedItemList(DependencyObject obj)
        {
            return (IList)obj.GetValue(SelectedItemListProperty);
        }

        public static void SetSelectedItemList(DependencyObject obj, IList value)
        {
            obj.SetValue(SelectedItemListProperty, value);
        }

        /// <summary>
        /// Only ListView targets react. The old handler is removed before a new one is added, so
        /// replacing the list leaves a single subscription.
        /// </summary>
        private static void OnSelectedItemListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ListView listView)
            {
                if (e.OldValue != null)
                {
                    listView.SelectionChanged -= ListView_SelectionChanged;
                }

                if (e.NewValue != null)
                {
                    listView.SelectedItems.Clear();
                    UpdateSelectedItems(listView, (IList)e.NewValue);
                    // Subscribing only after seeding keeps the Clear and Add calls above from
                    // firing the handler, which would empty the new list while it is being copied.
                    listView.SelectionChanged += ListView_SelectionChanged;

                }
            }
        }

        private static void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                var selectedItemList = GetSelectedItemList(listView);
                if (selectedItemList == null) return;

                selectedItemList.Clear();

                foreach (var item in listView.SelectedItems)
                {
                    selectedItemList.Add(item);
                }
            }
        }

        private static void UpdateSelectedItems(ListView listView, IList newSelectedItems)
        {
            if (newSelectedItems != null)
            {
                foreach (var item in newSelectedItems)
                {
                    // The Contains check means an item listed twice is selected only once.
                    if (!listView.SelectedItems.Contains(item))
                    {
                        listView.SelectedItems.Add(item);
                    }
                }
            }
        }
    }
}
