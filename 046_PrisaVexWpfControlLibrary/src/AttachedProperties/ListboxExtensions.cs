using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PrisaVex.WpfControlLibrary.AttachedProperties
{
    /// <summary>
    /// Attached IList holding the selected items of a ListBox.
    /// </summary>
    public static class ListBoxExtensions
    {
        public static readonly DependencyProperty SelectedItemListProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItemList",
                typeof(IList),
                typeof(ListBoxExtensions),
                new FrameworkPropertyMetadata(OnSelectedItemListChanged));

        public static IList GetSelectedItemList(DependencyObject obj)
        {
            return (IList)obj.GetValue(SelectedItemListProperty);
        }

        public static void SetSelectedItemList(DependencyObject obj, IList value)
        {
            obj.SetValue(SelectedItemListProperty, value);
        }

        private static void OnSelectedItemListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ListBox listBox)
            {
                if (e.OldValue != null)
                {
                    listBox.SelectionChanged -= ListBox_SelectionChanged;
                }

                if (e.NewValue != null)
                {
                    listBox.SelectedItems.Clear();
                    // The handler is hooked before the refill, so selections added during the
                    // refill raise SelectionChanged into it.
                    listBox.SelectionChanged += ListBox_SelectionChanged;
                    UpdateSelectedItems(listBox, GetSelectedItemList(listBox), e.NewValue);
                }
            }
        }

        /// <summary>
        /// Replaces the attached value with the ListBox's own SelectedItems collection rather than
        /// copying into the bound list. The new reference runs the change callback again.
        /// </summary>
        private static void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox listBox)
            {
                SetSelectedItemList(listBox, listBox.SelectedItems);
            }
        }

        private static void UpdateSelectedItems(ListBox listBox, IList selectedItems, object eNewValue)
        {
            if (selectedItems != null)
            {
                foreach (var item in selectedItems)
                {
                    listBox.SelectedItems.Add(item);
                }
            }

            if (!listBox.SelectedItems.Contains(eNewValue))
            {
                listBox.SelectedItems.Add(eNewValue);
            }
        }
    }
}
