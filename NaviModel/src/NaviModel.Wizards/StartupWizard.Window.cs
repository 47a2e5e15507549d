/*
 * Builds the start-up wizard's pages in code and swaps them inside one window. The constructor
 * sets the window up and shows the page for the view it is given. ShowPage replaces both
 * DataContext and Content, so the New project button on the recent page moves to a fresh
 * new-project page within the same dialog. Every successful route ends in Finish, which sets
 * ProjectToLoad before DialogResult. Each Cancel button sets DialogResult to false instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NaviModel.ProjectStyles;

namespace NaviModel.Wizards
{
    /// <summary>
    /// The start-up wizard window: shows a page (recent projects, or a new project) and closes with
    /// DialogResult true and ProjectToLoad set to the project file to open.
    /// </summary>
    public partial class StartupWizard : Window
    {
        /// <summary>The project the user chose, made or asked for; set before the dialog closes with true.</summary>
        public string ProjectToLoad { get; private set; }

        public StartupWizard(IWizardView view)
        {
            Title = "Start";
            Width = 640;
            Height = 420;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowPage(view);
        }

        void ShowPage(IWizardView view)
        {
            DataContext = view;
            // Any view that is not a NewProjectViewModel is cast to RecentViewModel, so another
            // IWizardView type throws InvalidCastException here. The new page's bindings use
            // relative paths, so they resolve against the DataContext set just above.
            Content = view is NewProjectViewModel np ? NewPage(np) : RecentPage((RecentViewModel)view);
        }

        void Finish(string project)
        {
            // A null path comes from Open or a double-click with nothing selected; the dialog then
            // simply stays open.
            if (project == null)
                return;
            // ProjectToLoad is set before DialogResult, because setting DialogResult to true
            // closes the dialog and the caller reads ProjectToLoad once ShowDialog returns.
            ProjectToLoad = project;
            DialogResult = true;
        }

        static Button Btn(string text, RoutedEventHandler click, bool visible = true)
        {
            // A hidden button is Collapsed rather than Hidden, so it leaves no gap in the button
            // bar.
            var b = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2), Visibility = visible ? Visibility.Visible : Visibility.Collapsed };
            b.Click += click;
            return b;
        }

        static DockPanel Page(UIElement body, params UIElement[] buttons)
        {
            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var b in buttons)
                bar.Children.Add(b);
            var dp = new DockPanel { Margin = new Thickness(8) };
            // The bar is docked to the bottom and added first; the body is added last, so with
            // DockPanel's default LastChildFill it takes the remaining space.
            DockPanel.SetDock(bar, Dock.Bottom);
            dp.Children.Add(bar);
            dp.Children.Add(body);
            return dp;
        }

        UIElement RecentPage(RecentViewModel vm)
        {
            var view = new GridView();
            // nameof keeps only the last identifier, so these bindings are "Name", "Folder" and
            // "Changed", each resolved against the list item of its row.
            view.Columns.Add(new GridViewColumn { Header = "Project", DisplayMemberBinding = new Binding(nameof(RecentViewModel.RecentProject.Name)) });
            view.Columns.Add(new GridViewColumn { Header = "Folder", DisplayMemberBinding = new Binding(nameof(RecentViewModel.RecentProject.Folder)) });
            view.Columns.Add(new GridViewColumn { Header = "Changed", DisplayMemberBinding = new Binding(nameof(RecentViewModel.RecentProject.Changed)) });
            var list = new ListView { View = view, ItemsSource = vm.RecentProjects };
            // The Open button and a double-click share this handler; it reads the selection at the
            // moment it runs.
            void open(object s, RoutedEventArgs e) => Finish((list.SelectedItem as RecentViewModel.RecentProject)?.FullPath);
            list.MouseDoubleClick += (s, e) => open(s, e);
            return Page(list,
                Btn("Open", open),
                Btn("Browse...", (s, e) =>
                {
                    // The filter offers project files first, using the extension from
                    // GetProjectExtension, and then all files.
                    var ofd = new Microsoft.Win32.OpenFileDialog { Filter = "Project|*" + GlobalSingleton.RenriNixApplication.GetProjectExtension() + "|All files|*.*" };
                    // ShowDialog returns a nullable bool, so only an explicit true (not false or
                    // null) finishes with the chosen file.
                    if (ofd.ShowDialog(this) == true)
                        Finish(ofd.FileName);
                }),
                Btn("New project...", (s, e) => ShowPage(new NewProjectViewModel()), vm.HasNewProject),
                Btn("Temporary project", (s, e) => Finish(CreateTempProject()), vm.HasTempProject),
                Btn("Cancel", (s, e) => DialogResult = false));
        }

        UIElement NewPage(NewProjectViewModel vm)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // Each call appends one auto-height row and uses the row count before the append as
            // its index: the first call goes to row 0, the second to row 1, and so on.
            void row(string label, FrameworkElement editor)
            {
                int r = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var l = new Label { Content = label };
                Grid.SetRow(l, r);
                Grid.SetRow(editor, r);
                Grid.SetColumn(editor, 1);
                editor.Margin = new Thickness(4);
                grid.Children.Add(l);
                grid.Children.Add(editor);
            }
            var name = new TextBox();
            // With the PropertyChanged trigger, every keystroke reaches ProjectName, and
            // ValidatesOnDataErrors shows the error the source reports for it while the user
            // types.
            name.SetBinding(TextBox.TextProperty, new Binding(nameof(vm.ProjectName)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, ValidatesOnDataErrors = true });
            row("Name", name);
            var folder = new TextBox();
            // Dotted paths bind through the ProjectSettings object of the view model rather than
            // the view model itself.
            folder.SetBinding(TextBox.TextProperty, new Binding("ProjectSettings.SelectedFolder") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            row("Folder", folder);
            var geodesy = new ComboBox { ItemsSource = vm.RecentGeodesies };
            geodesy.SetBinding(ComboBox.SelectedItemProperty, new Binding(nameof(vm.SelectedReferenceSystem)));
            row("Geodesy", geodesy);
            // The Configuration row is shown only when HasHWConfig is true; otherwise
            // SelectedConfig keeps whatever value the model already has.
            if (vm.HasHWConfig)
            {
                var config = new ComboBox { ItemsSource = vm.RecentConfigs, DisplayMemberPath = nameof(Config.Name) };
                config.SetBinding(ComboBox.SelectedItemProperty, new Binding("ProjectSettings.SelectedConfig"));
                row("Configuration", config);
            }
            var path = new TextBlock();
            path.SetBinding(TextBlock.TextProperty, new Binding("ProjectSettings.FullPath"));
            row("Project", path);
            return Page(grid,
                Btn("Browse folder...", (s, e) =>
                {
                    // The Windows Forms folder dialog opens at the current folder, and its choice
                    // is written back only on OK; the using block disposes it.
                    using (var fbd = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = vm.ProjectSettings.SelectedFolder })
                        if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            vm.ProjectSettings.SelectedFolder = fbd.SelectedPath;
                }),
                Btn("Create", (s, e) =>
                {
                    // Checks run in order: the indexer's error for ProjectName, where null means
                    // valid, comes first. Example: a valid name with a null FullPath gives "Choose
                    // a folder".
                    string problem = vm[nameof(vm.ProjectName)] ?? (vm.ProjectSettings.FullPath == null ? "Choose a folder" : null);
                    if (problem != null)
                    {
                        Alvetro.Utils.EMessageBox.ShowError(problem, "New project");
                        return;
                    }
                    // createNewProject either returns the project, or returns null and fills
                    // error; in both cases the dialog stays open unless Finish is reached.
                    ProjectStyle project = ProjectStyle.createNewProject(vm.ProjectSettings.FullPath, vm.ProjectSettings.SelectedGeodesy, vm.ProjectSettings.SelectedConfig, out string error);
                    if (project == null)
                        Alvetro.Utils.EMessageBox.ShowError(error, "New project");
                    else
                        Finish(project.GetNMPfullpath());
                }),
                Btn("Cancel", (s, e) => DialogResult = false));
        }
    }
}
