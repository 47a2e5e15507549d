/*
 * Builds a three-column grid in code: captions on top, the two list boxes with the arrow buttons
 * between them, and OK and Cancel under the right list. Both lists hold the strings themselves.
 * move puts selected items at the end of the other list, so the right list's order is the order
 * the user added them in. Result is filled only when OK is pressed; Cancel closes with a false
 * DialogResult and leaves it null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Alvetro.Utils.WPF.Windows
{
    /// <summary>
    /// Picks an ordered selection out of the available strings: the left list shows what is not
    /// selected, the right list the selection; double-click (or the arrow buttons) moves an item
    /// across. OK gives the right list as Result.
    /// </summary>
    public class UserSelection : Window
    {
        private readonly ListBox left = new ListBox();
        private readonly ListBox right = new ListBox();
        private readonly TextBlock leftCaption = new TextBlock();
        private readonly TextBlock rightCaption = new TextBlock();

        public string LeftCaption { get { return leftCaption.Text; } set { leftCaption.Text = value; } }
        public string RightCaption { get { return rightCaption.Text; } set { rightCaption.Text = value; } }
        public List<string> Result { get; private set; }

        public UserSelection(List<string> available, List<string> selected)
        {
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Selected strings keep their given order and appear even when absent from available;
            // available strings that are already selected are left out of the left list, matched
            // by string equality.
            foreach (string s in selected) right.Items.Add(s);
            foreach (string s in available.Where(a => !selected.Contains(a))) left.Items.Add(s);
            // A double-click with nothing selected moves nothing; the first click of a
            // double-click on an item selects it, so that item moves.
            left.MouseDoubleClick += (s, e) => move(left, right);
            right.MouseDoubleClick += (s, e) => move(right, left);

            var toRight = new Button() { Content = ">", Margin = new Thickness(4) };
            var toLeft = new Button() { Content = "<", Margin = new Thickness(4) };
            toRight.Click += (s, e) => move(left, right);
            toLeft.Click += (s, e) => move(right, left);
            var ok = new Button() { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(4) };
            var cancel = new Button() { Content = "Cancel", IsCancel = true, Width = 75, Margin = new Thickness(4) };
            // Result is a copy of the right list at this moment, and setting DialogResult closes
            // the window.
            ok.Click += (s, e) => { Result = right.Items.Cast<string>().ToList(); DialogResult = true; };

            var grid = new System.Windows.Controls.Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The middle column sizes to the arrow buttons and the side columns split the rest
            // evenly; the middle row takes all leftover height for the lists.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            add(grid, leftCaption, 0, 0);
            add(grid, rightCaption, 0, 2);
            add(grid, left, 1, 0);
            add(grid, right, 1, 2);
            var arrows = new StackPanel() { VerticalAlignment = VerticalAlignment.Center };
            arrows.Children.Add(toRight);
            arrows.Children.Add(toLeft);
            add(grid, arrows, 1, 1);
            var buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            add(grid, buttons, 2, 2);
            Content = grid;
        }

        private static void add(System.Windows.Controls.Grid g, UIElement e, int row, int col)
        {
            System.Windows.Controls.Grid.SetRow(e, row);
            System.Windows.Controls.Grid.SetColumn(e, col);
            g.Children.Add(e);
        }

        private static void move(ListBox from, ListBox to)
        {
            // SelectedItems is copied first because removing items from the source list changes
            // that collection while it is being walked.
            foreach (object o in from.SelectedItems.Cast<object>().ToList())
            {
                from.Items.Remove(o);
                to.Items.Add(o);
            }
        }
    }
}
