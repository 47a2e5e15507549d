/*
 * Keeps an IList attached to a ListBox in step with the ListBox's multi-selection. Setting a list
 * clears the current selection, hooks SelectionChanged and then selects every item the list
 * already holds. After that, each selection change is copied into that same list object. Replacing
 * the list unhooks the handler first. Setting null leaves the handler unhooked and the selection
 * as it is.
 */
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
                // The unhook must come before the Clear below, because the handler reads the
                // property, which already holds the new list, and the Clear would otherwise remove
                // that list's items from it.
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
        /// Copies the ListBox's selection changes into the bound list, keeping the same list reference.
        /// </summary>
        private static void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox listBox)
            {
                var list = GetSelectedItemList(listBox);
                if (list != null)
                {
                    // Removals run before additions, so a change that removes A and adds B turns
                    // [A] into [B].
                    foreach (var item in e.RemovedItems)
                    {
                        list.Remove(item);
                    }

                    foreach (var item in e.AddedItems)
                    {
                        // During the refill each item is already in the list, so this check stops
                        // the list from being added to while it is being enumerated, and it also
                        // prevents duplicates.
                        if (!list.Contains(item))
                        {
                            list.Add(item);
                        }
                    }
                }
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

            // Selects the bound list object itself when it is one of the ListBox's items.
            if (listBox.Items.Contains(eNewValue) && !listBox.SelectedItems.Contains(eNewValue))
            {
                listBox.SelectedItems.Add(eNewValue);
            }
        }
    }
}
