/*
 * Code-behind for an editor control that shows a list of ProgramViewModel items and the workspaces
 * of the selected one, with hover popups on workspace items. Three dependency properties bind
 * two-way by default. A new-workspace button handler works on the selected program, and mouse
 * handlers open a workspace's popup on enter and close it after a short delay unless the pointer
 * has moved onto the popup. The popup is found by walking up the visual tree and scanning each
 * parent's logical children.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Input;
using WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels;
using WorkspaceEditorAbstractions;

namespace NaviModel.WorkspaceEditor.WorkspaceEditorControl
{
    /// <summary>
    /// Interaction logic for WorkspaceEditor.xaml
    /// </summary>
    public partial class WorkspaceEditor : UserControl
    {
        public static readonly DependencyProperty MyTextProperty =
            DependencyProperty.Register(
                "MyText",
                typeof(string),
                typeof(WorkspaceEditor),
                new FrameworkPropertyMetadata("",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string MyText
        {
            get => (string)GetValue(MyTextProperty);
            set => SetValue(MyTextProperty, value);
        }

        #region Programs

        public static readonly DependencyProperty ProgramsProperty =
            DependencyProperty.Register(
                "Programs",
                typeof(List<ProgramViewModel>),
                typeof(WorkspaceEditor),
                new FrameworkPropertyMetadata(new List<ProgramViewModel>(),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public List<ProgramViewModel> Programs
        {
            get => (List<ProgramViewModel>)GetValue(ProgramsProperty);
            set => SetValue(ProgramsProperty, value);
        }

        #endregion

        #region Selected ProgramViewModel

        public static readonly DependencyProperty SelectedProgramViewModelProperty =
            DependencyProperty.Register(
                "SelectedProgramViewModel",
                typeof(ProgramViewModel),
                typeof(WorkspaceEditor),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ProgramViewModel SelectedProgramViewModel
        {
            get => (ProgramViewModel)GetValue(SelectedProgramViewModelProperty);
            set => SetValue(SelectedProgramViewModelProperty, value);
        }

        #endregion

        public WorkspaceEditor()
        {
            InitializeComponent();
        }

        private void NewWorkspaceClick(object sender, RoutedEventArgs e)
        {
            // With no selected program the click does nothing; otherwise the workspace at index 0
            // is cloned when one exists, and a new workspace is added only when the program has
            // none.
            if (SelectedProgramViewModel == null) return;
            var i = 0;
            if (i < SelectedProgramViewModel.Workspaces.Count)
                SelectedProgramViewModel.Workspaces[i].CloneWorkspace(i);
            else
                SelectedProgramViewModel.AddWorkspace();
        }


        private void TextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.IsPopupOpen = true;
            }
        }

        private void TextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is FrameworkElement element && element.DataContext is WorkspaceViewModel viewModel)) return;
            // The 250 ms wait gives the pointer time to move from the text box onto its popup; the
            // check then runs on the UI thread through the dispatcher, and the popup stays open if
            // the pointer is over it.
            Task.Delay(250).ContinueWith(_ =>
                Application.Current.Dispatcher.Invoke(() => { if (!IsMouseOverPopup(element)) viewModel.IsPopupOpen = false; }));
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.IsPopupOpen = true;
            }
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is FrameworkElement element && element.DataContext is WorkspaceViewModel viewModel)) return;
            // Same close logic as the text box, with a shorter 100 ms wait.
            Task.Delay(100).ContinueWith(_ =>
                Application.Current.Dispatcher.Invoke(() => { if (!IsMouseOverPopup(element)) viewModel.IsPopupOpen = false; }));
        }

        private bool IsMouseOverPopup(FrameworkElement? element)
        {
            if (element == null)
            {
                return false;
            }
            // A null element and a missing popup both count as not over the popup, so the popup
            // closes.
            var popup = FindPopupSibling<Popup>(element);
            return popup != null && popup.IsMouseOver;
        }

        private T? FindPopupSibling<T>(DependencyObject child) where T : DependencyObject
        {
            // The visual parent's logical children are scanned for the first T; if none is found
            // the search repeats one level up, ending with default at the root. For a text box in
            // a panel that also holds a Popup, the first call finds it.
            var parent = VisualTreeHelper.GetParent(child);
            if (parent == null) return default;

            foreach (var sibling in LogicalTreeHelper.GetChildren(parent))
            {
                if (sibling is T match)
                {
                    return match;
                }
            }

            // Recursively search siblings higher in the visual tree
            return FindPopupSibling<T>(parent);
        }

        /// <summary>
        /// Walks visual parents one step at a time and returns the nearest one of type T, or
        /// default when the root is reached first.
        /// </summary>
        private T? FindParent<T>(DependencyObject? child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null)
            {
                return default;
            }
            if (parent is T typedParent)
            {
                return typedParent;
            }
            return FindParent<T>(parent);

        }
    }
}
