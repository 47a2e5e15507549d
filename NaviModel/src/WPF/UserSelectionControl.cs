using Alvetro.Utils.WPF;
using Alvetro.Utils.WPF.Windows;
using NaviModel.WPF.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dialog = System.Windows.Forms.DialogResult;

namespace NaviModel.WPF
{
    /// <summary>
    /// Interaction logic for UserSelectionControl.xaml
    /// </summary>
    public partial class UserSelectionControl : UserControl
    {
        /// <summary>
        /// The data bind with Left collection of the source
        /// </summary>
        private static EObservableCollection<ElementItem> leftCol;
        /// <summary>
        /// The data bind with Right collection of the target 
        /// </summary>
        private static EObservableCollection<ElementItem> rightCol;
        /// <summary>
        /// The result along with Right Collection for MultiChoice which need to be Cancelled
        /// </summary>
        private readonly List<string> result;
        private List<string> copy;
        /// <summary>
        /// Determine which list is currently in use 
        /// </summary>
        private System.Windows.Controls.ListView SelectedView;
        private UserSelectionForm owner;
        private RelayCommand commitCmd;
        private RelayCommand cancelCmd;
        private RelayCommand<object> rightCmd;
        private RelayCommand<object> leftCmd;
        private RelayCommand<object> moveupCmd;
        private RelayCommand<object> movedownCmd;
        /// <summary>
        /// Dependency Property for captions
        /// </summary>
        public static readonly DependencyProperty LeftCaptionProperty =
            DependencyProperty.Register("LeftCaption", typeof(string), typeof(UserSelection), new PropertyMetadata(""));
        public static readonly DependencyProperty RightCaptionProperty =
           DependencyProperty.Register("RightCaption", typeof(string), typeof(UserSelection), new PropertyMetadata(""));

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSelectionControl"/> class.
        /// </summary>
        public UserSelectionControl()
        {
            InitializeComponent();
            result = new List<string>();
            // Both collections are created with notification turned off.
            LeftCol = new EObservableCollection<ElementItem>(/*notifyEnabled*/ false);
            RightCol = new EObservableCollection<ElementItem>(/*notifyEnabled*/ false);
        }

        /// <summary>
        /// Init the specified o, left, right, leftCaption and rightCaption.
        /// </summary>
        /// <param name="o">O.</param>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        /// <param name="leftCaption">Left caption.</param>
        /// <param name="rightCaption">Right caption.</param>
        public void Init(UserSelectionForm o, IEnumerable<string> left, List<string> right, string leftCaption, string rightCaption)
        {
            // The left list starts out current with its first row selected.
            SelectedView = ColumnOne;

            SelectedView.SelectedIndex = 0;

            LayoutRoot.DataContext = this;

            LeftCaption = leftCaption;

            RightCaption = rightCaption;

            owner = o;

            addElementItems(LeftCol, left);

            addElementItems(RightCol, right);

            // Kept so Cancel can hand back the original right-hand selection; this holds the
            // caller's list reference, not a copy.
            copy = right;
        }

        /// <summary>
        /// Gets or sets the left caption.
        /// </summary>
        /// <value>The left caption.</value>
        public string LeftCaption
        {
            get { return (string)GetValue(LeftCaptionProperty); }
            set { SetValue(LeftCaptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the right caption.
        /// </summary>
        /// <value>The right caption.</value>
        public string RightCaption
        {
            get { return (string)GetValue(RightCaptionProperty); }
            set { SetValue(RightCaptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the left col.
        /// </summary>
        /// <value>The left col.</value>
        public EObservableCollection<ElementItem> LeftCol
        {
            get { return leftCol; }
            set { leftCol = value; }
        }

        /// <summary>
        /// Sets the left items.
        /// </summary>
        /// <value>The left items.</value>
        public List<string> LeftItems
        {
            // Appends to the existing left items; ranks restart from 0, so appending to a
            // non-empty list produces duplicate ranks.
            set { addElementItems(leftCol, value); }
        }

        /// <summary>
        /// Gets or sets the right col.
        /// </summary>
        /// <value>The right col.</value>
        public EObservableCollection<ElementItem> RightCol
        {
            get { return rightCol; }
            set { rightCol = value; }
        }

        /// <summary>
        /// Sets the right items.
        /// </summary>
        /// <value>The right items.</value>
        public List<string> RightItems
        {
            set
            {
                addElementItems(rightCol, value);
                // Also becomes the list restored on cancel.
                copy = value;
            }
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public List<string> Result { get { return result; } }

        /// <summary>
        /// Gets the commit cmd.
        /// </summary>
        /// <value>The commit cmd.</value>
        public System.Windows.Input.ICommand CommitCmd
        {
            get
            {
                return commitCmd ?? (commitCmd = new RelayCommand(CommitExecute, () => { return true; }));
            }
        }

        /// <summary>
        /// Commits the execute.
        /// </summary>
        private void CommitExecute()
        {
            // Result is only appended to, never cleared, so running commit or cancel more than
            // once adds entries again.
            Result.AddRange(RightCol.Select(item => item.Value));
            owner.DialogResult = dialog.OK;
        }

        /// <summary>
        /// Gets the cancel cmd.
        /// </summary>
        /// <value>The cancel cmd.</value>
        public System.Windows.Input.ICommand CancelCmd
        {
            get
            {
                return cancelCmd ?? (cancelCmd = new RelayCommand(CancelExecute, () => { return true; }));
            }
        }

        /// <summary>
        /// Cancels the execute.
        /// </summary>
        private void CancelExecute()
        {
            // On cancel the original right-hand list is returned in place of the edited one, so
            // the host sees no change.
            if (copy != null)
            {
                this.Result.AddRange(copy);
            }

            owner.DialogResult = dialog.Cancel;
        }
        /// <summary>
        /// Gets the right cmd.
        /// </summary>
        /// <returns>The right cmd.</returns>
        public System.Windows.Input.ICommand RightCmd
        {
            get
            {
                return rightCmd ?? (rightCmd = new RelayCommand<object>(RightCmdExecute, CanRightExecute));
            }
        }

        /// <summary>
        /// Determines whether this instance can right execute the specified object.
        /// </summary>
        /// <returns><c>true</c> if this instance can right execute the specified object; otherwise, <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        private bool CanRightExecute(object obj)
        {
            // Moving right is allowed only while the right list is not the current one.
            return SelectedView != null && !SelectedView.Equals(ColumnTwo);
        }

        /// <summary>
        /// Rights the execute.
        /// </summary>
        /// <param name="obj">Object.</param>
        private void RightCmdExecute(object obj)
        {
            // The parameter is the ListView's SelectedItems binding or, from a double-click, a
            // one-element array; copying it into a list keeps it stable while the source
            // collection changes.
            var selections = ConvertToListOf<ElementItem>((System.Collections.IList)obj);

            var value = RearrangeSelections(selections, LeftCol, RightCol);

            ColumnOne.SelectedIndex = value;
        }

        /// <summary>
        /// Gets the left cmd.
        /// </summary>
        /// <returns>The left cmd.</returns>
        public System.Windows.Input.ICommand LeftCmd
        {
            get
            {
                return leftCmd ?? (leftCmd = new RelayCommand<object>(LeftCmdExecute, CanLeftCmdExecute));
            }
        }

        /// <summary>
        /// Determines whether this instance can left cmd execute the specified obj.
        /// </summary>
        /// <returns><c>true</c> if this instance can left cmd execute the specified obj; otherwise, <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        private bool CanLeftCmdExecute(object obj)
        {
            // Moving left is allowed only while the left list is not the current one.
            return SelectedView != null && !SelectedView.Equals(ColumnOne);
        }

        /// <summary>
        /// Lefts the cmd execute.
        /// </summary>
        /// <param name="obj">Object.</param>
        private void LeftCmdExecute(object obj)
        {
            var selections = ConvertToListOf<ElementItem>((System.Collections.IList)obj);

            var value = RearrangeSelections(selections, RightCol, LeftCol);

            ColumnTwo.SelectedIndex = value;
        }

        /// <summary>
        /// Moves the elements from one collection to another
        /// </summary>
        /// <returns>The selections.</returns>
        /// <param name="selectedElements">Selected elements.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        private int RearrangeSelections(IList<ElementItem> selectedElements, IList<ElementItem> from, IList<ElementItem> to)
        {
            var returnIndex = 0;

            // Captured before removal; see the note at the removal call.
            var eFromCount = selectedElements.Count;

            //Sorted on ,move rank which help me to figureout where the cursor will be focused 
            var movedToElements = selectedElements.OrderBy(c => c.Rank).ToList();

            if (movedToElements.Count > 1)
            {
                // With two or more items moved, the focus index is the highest rank among them,
                // taken before the source list is re-ranked; after removal that index may point
                // past the end of the shrunken list.
                returnIndex = movedToElements[movedToElements.Count - 1].Rank;
            }
            else if (movedToElements.Count > 0 && from.Count > 2)
            {
                //save the value of rank 
                var t = selectedElements[0].Rank;

                // For a single moved item in a list of three or more, focus stays at its old
                // index, except when it was the last item, where it steps back one so the index
                // still exists after removal. Example: moving rank 4 from five items gives index
                // 3. With one or two items in the list, focus goes to index 0.
                returnIndex = movedToElements[0].Rank + 1 == from.Count ? t - 1 : t;
            }
            else
            {
                returnIndex = 0;
            }

            foreach (var element in movedToElements)
            {
                // Each moved item is appended with a rank equal to the target count at that
                // moment, so the target ranks stay 0..n-1 in insertion order, and moved items keep
                // their relative order because they were sorted by rank first.
                to.Add(new ElementItem { Rank = to.Count, Value = element.Value });
            }

            // The count is taken before any removal because the selection list may be the live
            // SelectedItems of the source view, which shrinks as items leave the collection.
            RemovedSelectedItems(from, selectedElements, eFromCount);

            // Ranks must be renumbered after removal, since Move Up and Move Down assume ranks in
            // each list run 0..n-1 with no gaps.
            UpdateItemRanking(from);

            return returnIndex;
        }

        /// <summary>
        /// updates the rank of each element based on its index 
        /// </summary>
        /// <param name="collection">Collection.</param>
        private void UpdateItemRanking(IList<ElementItem> collection)
        {
            for (var i = 0; i < collection.Count; i++)
            {
                if (collection[i].Rank != i)
                {
                    collection[i].Rank = i;
                }
            }
        }

        /// <summary>
        /// Removes the selected items.
        /// </summary>
        /// <param name="collection">Collection.</param>
        /// <param name="elements">Elements.</param>
        /// <param name="elementsCount">Elements count.</param>
        private void RemovedSelectedItems(IList<ElementItem> collection, IList<ElementItem> elements, int elementsCount)
        {
            for (var i = 0; i < elementsCount; i++)
            {
                collection?.Remove(elements[i]);
            }
        }

        private void addElementItems(EObservableCollection<ElementItem> column, IEnumerable<string> data)
        {
            // Ranks follow input order starting at 0; an empty sequence adds nothing, and a null
            // sequence throws.
            var id = 0;
            foreach (var item in data)
            {
                column.Add(new ElementItem() { Rank = id++, Value = item });
            }
        }

        /// <summary>
        /// Gets the move up cmd.
        /// </summary>
        /// <value>The move up cmd.</value>
        public System.Windows.Input.ICommand MoveUpCmd
        {
            get
            {
                return moveupCmd ?? (moveupCmd = new RelayCommand<object>(MoveUpExecute, CanMoveUp));
            }
        }

        /// <summary>
        /// Determines whether this instance can move up the specified obj.
        /// </summary>
        /// <returns><c>true</c> if this instance can move up the specified obj; otherwise, <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        private bool CanMoveUp(object obj)
        {
            // Reordering needs at least two items in the current list.
            return SelectedView != null && SelectedView.Items.Count > 1;
        }

        /// <summary>
        /// Moves up.
        /// </summary>
        /// <param name="obj">Object.</param>
        private void MoveUpExecute(object obj)
        {
            if (SelectedView == null || SelectedView.SelectedIndex == -1)
            {
                return;
            }

            var selected = SelectedView.SelectedItem as ElementItem;

            // The top item has rank 0 and cannot move further up. Unlike Move Down, there is no
            // null check here, so the selected item must be an ElementItem.
            if (selected.Rank == 0)
            {
                return;
            }

            MoveUp(selected);

            // Detaching the source before sorting makes the view rebuild from the re-sorted
            // collection, and reattaching lets the selection follow the moved item to its new
            // rank.
            SelectedView.ItemsSource = null;

            if (SelectedView.Equals(ColumnTwo))
            {
                RightCol.Sort(x => x.Rank, ListSortDirection.Ascending);
                SelectedView.ItemsSource = RightCol;
                SelectedView.SelectedIndex = selected.Rank;
            }
            else
            {
                LeftCol.Sort(x => x.Rank, ListSortDirection.Ascending);
                SelectedView.ItemsSource = LeftCol;
                SelectedView.SelectedIndex = selected.Rank;
            }
        }

        /// <summary>
        /// Moves up.
        /// </summary>
        /// <param name="element">Element.</param>
        private void MoveUp(ElementItem element)
        {
            // Swaps ranks with the neighbour just above. This relies on ranks matching list
            // positions; a gap would leave two items with the same rank.
            foreach (ElementItem item in SelectedView.Items)
            {
                if (item.Rank == element.Rank - 1)
                {
                    item.Rank = element.Rank;
                    break;
                }
            }
            element.Rank--;
        }

        /// <summary>
        /// Gets the move down cmd.
        /// </summary>
        /// <value>The move down cmd.</value>
        public System.Windows.Input.ICommand MoveDownCmd
        {
            get
            {
                return movedownCmd ?? (movedownCmd = new RelayCommand<object>(MoveDownExecute, CanMoveDown));
            }
        }

        /// <summary>
        /// Determines whether this instance can move down the specified obj.
        /// </summary>
        /// <returns><c>true</c> if this instance can move down the specified obj; otherwise, <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        private bool CanMoveDown(object obj)
        {
            return SelectedView != null && SelectedView.Items.Count > 1;
        }

        /// <summary>
        /// Moves down.
        /// </summary>
        /// <param name="obj">Object.</param>
        private void MoveDownExecute(object obj)
        {
            if (SelectedView == null || SelectedView.SelectedIndex == -1)
            {
                return;
            }

            var selected = SelectedView.SelectedItem as ElementItem;

            if (selected == null)
            {
                return;
            }

            // The last item has rank Count - 1 and cannot move further down.
            if (selected.Rank == SelectedView.Items.Count - 1)
            {
                return;
            }

            MoveDown(selected);

            SelectedView.ItemsSource = null;

            if (SelectedView.Equals(ColumnTwo))
            {
                RightCol.Sort(x => x.Rank, ListSortDirection.Ascending);
                SelectedView.ItemsSource = RightCol;
                SelectedView.SelectedIndex = selected.Rank;
            }
            else
            {
                LeftCol.Sort(x => x.Rank, ListSortDirection.Ascending);
                SelectedView.ItemsSource = LeftCol;
                SelectedView.SelectedIndex = selected.Rank;
            }
        }

        /// <summary>
        /// Moves down.
        /// </summary>
        /// <param name="element">Element.</param>
        private void MoveDown(ElementItem element)
        {
            // Swaps ranks with the neighbour just below, under the same rule that ranks are
            // contiguous from zero.
            foreach (ElementItem item in SelectedView.Items)
            {
                if (item.Rank == element.Rank + 1)
                {
                    item.Rank = element.Rank;
                    break;
                }
            }
            element.Rank++;
        }

        /// <summary>
        /// Raises the on preview mouse left button down event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e != null)
            {
                if (SelectedView != null)
                {
                    // Only one list holds a selection at a time: the previous list is cleared and
                    // the clicked list becomes current with its first row selected, which is what
                    // enables or disables the arrow commands.
                    SelectedView.SelectedIndex = -1;
                }

                var source = e.Source as System.Windows.Controls.ListView;

                if (source != null)
                {
                    SelectedView = source;
                    SelectedView.SelectedIndex = 0;
                }
            }
        }

        private void HandleDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = ((FrameworkElement)e.OriginalSource).DataContext as ElementItem;

            if (item != null)
            {
                // A double-click moves the item across from whichever list is current, so it
                // relies on the preceding mouse-down having set SelectedView to the clicked list.
                if (SelectedView.Equals(ColumnOne))
                {
                    RightCmd.Execute(new ElementItem[] { item });
                }
                else
                {
                    LeftCmd.Execute(new ElementItem[] { item });
                }
            }
        }

        /// <summary>
        /// Converts to list of.
        /// </summary>
        /// <returns>The to list of.</returns>
        /// <param name="iList">I list.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        private static IList<T> ConvertToListOf<T>(System.Collections.IList iList)
        {
            return iList.Cast<T>().ToList();
        }
    }
}
