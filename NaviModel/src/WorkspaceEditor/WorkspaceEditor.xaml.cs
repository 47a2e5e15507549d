/*
 * Code-behind of the workspace editor window. It wraps each program of the editor model in a view
 * model that shares one MasterCsvEditorViewModel, initializes their feature files and sections,
 * and binds the window to that shared view model. When the window closes, the edited view model is
 * handed back to the model unless Cancel was pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelroNor.WPF.Controls;
using AlvetroWindow = Alvetro.Common.Licence.WPF.Controls.AlvetroWindow;
using WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels;
using MessageBox = System.Windows.MessageBox;
using MenuItem = WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels.MenuItem;

namespace NaviModel.WorkspaceEditor
{
    public partial class WorkspaceEditor : AlvetroWindow
    {
        private WorkspaceEditorModel _workspaceEditorModel;
        MasterCsvEditorViewModel masterCsvEditorViewModel = new MasterCsvEditorViewModel();

        public WorkspaceEditor(WorkspaceEditorModel m)
        {
            _workspaceEditorModel = m;
            List<ProgramViewModel> _programs = new List<ProgramViewModel>();
            foreach (var p in m.Programs)
            {
                var pvm = new ProgramViewModel(p,masterCsvEditorViewModel);
                
                _programs.Add(pvm);
            }

            foreach (var backGroundProgram in _programs)
            {
                foreach (var backgroundFeature in backGroundProgram.FeatureFiles)
                {
                    backgroundFeature.Initialize();
                    // Every section is cast to FunctionsContainerViewModel, so a section of
                    // another type throws InvalidCastException here.
                    foreach (var section in backgroundFeature.Sections)
                    {
                        ((FunctionsContainerViewModel)section).Initialize();
                    }
                }
            }

            // Chooses the program whose name matches the model's selected program, else the first
            // one, else null when there are none.
            var program = _programs.FirstOrDefault(p => p.Model.Name == m.SelectedProgram?.Name)??
                           _programs.FirstOrDefault();

            masterCsvEditorViewModel.Programs = _programs;
            masterCsvEditorViewModel.SelectedProgram = program;

            // DataContext is set before InitializeComponent so that the bindings in the markup can
            // resolve against the view model when they are created.
            DataContext = masterCsvEditorViewModel;
            InitializeComponent();

            Closed += MainWindow_Closed;

        }

        /// <summary>
        /// Any close without Cancel commits the edits, including a close from the window's own
        /// close button.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {

            //Update the model
            if (!OnCanceled)
            {
                
                _workspaceEditorModel.OnControlClosed(masterCsvEditorViewModel);
            }
        }

        bool OnCanceled = false;

        /// <summary>
        /// Sets the flag before closing so the Closed handler skips the model update.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            OnCanceled = true;
            this.Close();
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            
            this.Close();
        }
    }
}
