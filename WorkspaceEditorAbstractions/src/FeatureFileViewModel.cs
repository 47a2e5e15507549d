/*
 * Wraps one feature file for the editor UI: it turns the file's workspace mappings and sections
 * into child view models, combines hover state from two targets into one popup flag, and spreads
 * section edits to the feature files of the same name in every program reachable from Program.
 * Workspace mappings are matched by index everywhere. Position i of this file's list is paired
 * with position i in each section's and each function's list, so adding, removing or checking a
 * mapping must touch all of them together. After construction, the public parameterless Initialize
 * must be called so that mappings present from the start propagate their check state. GetModel
 * rebuilds a fresh model from the current view-model state on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Alvetro.Common.Licence.WPF;
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;

namespace WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels
{
    public class FeatureFileViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// _buttonShowPopup and _fileShowPopup record hover over two separate targets, and
        /// _showPopup is the combined result that the two setters below derive.
        /// </summary>
        private bool _buttonShowPopup;
        private bool _fileShowPopup;
        private bool _isVisible;

        private RelayCommand _fileMouseEnterCommand;
        private RelayCommand _fileMouseLeaveCommand;
        private IFeatureFile _model;

        private RelayCommand _mouseEnterCommand;
        private RelayCommand _mouseLeaveCommand;
        private RelayCommand _onAddSectionCommand;
        private bool _showPopup;
        private ICommand _onDropCommand;

        /// <summary>
        /// The owning program is held weakly so this view model does not keep it alive, and Program
        /// returns null once the target is gone.
        /// </summary>
        private WeakReference<ProgramViewModel> _progRef = new WeakReference<ProgramViewModel>(null);

        public FeatureFileViewModel(IFeatureFile model, ProgramViewModel p)
        {
            Initialize(model, p);
        }

        /// <summary>
        /// Null mapping or section lists from the model become empty collections, so the rest of
        /// the class can enumerate them without null checks.
        /// </summary>
        private void Initialize(IFeatureFile model, ProgramViewModel p)
        {
            _progRef.SetTarget(p);
            _model = model;
            var workSpaceMappings = model.WorkspaceMappings?.Select(o => new WorkspaceMappingViewModel(o))
                .ToList();
            var sections = model.Sections?.Select(o => new SectionViewModel(o, this)).ToList();
            Name = model.Name;
            WorkspaceMappings =
                new ObservableCollection<WorkspaceMappingViewModel>(workSpaceMappings ??
                                                                    new List<WorkspaceMappingViewModel>());
            Sections =
                new ObservableCollection<SectionViewModel>(sections ?? new List<SectionViewModel>());

            // This is set after Sections is filled because the setter pushes the value to every
            // section, and since _isVisible starts false the call always goes through and makes
            // each section visible.
            IsVisible = true;
            // The handler is attached after the initial fill, so the starting mappings raise no
            // NewItems and stay unsubscribed until Initialize() runs.
            WorkspaceMappings.CollectionChanged += WorkspaceFeatures_CollectionChanged;
        }

        public ProgramViewModel Program => _progRef.TryGetTarget(out var p) ? p : null;

        /// <summary>
        /// An unchanged value returns early, so the sections are only touched on a real change.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                OnPropertyChanged();
                foreach (var section in Sections)
                {
                    section.IsVisible = value;
                }
            }
        }

        public string Name { get; set; }
        public ObservableCollection<WorkspaceMappingViewModel> WorkspaceMappings { get; set; }
        public ObservableCollection<SectionViewModel> Sections { get; set; }

        /// <summary>
        /// The command acts on its parameter, not on this instance, and does nothing unless the
        /// parameter is a FeatureFileViewModel.
        /// </summary>
        public RelayCommand FileMouseEnterCommand => _fileMouseEnterCommand ?? (_fileMouseEnterCommand =
                                                         new RelayCommand(f =>
                                                         {
                                                             if (f is FeatureFileViewModel feature)
                                                             {
                                                                 feature.FileShowPopup = true;
                                                             }
                                                         }));

        /// <summary>
        /// Setting true always opens the popup, while setting false closes it only when the button
        /// is not hovered, so leaving the file while over the button keeps it open.
        /// </summary>
        public bool FileShowPopup
        {
            get => _fileShowPopup;
            set
            {
                if (value == _fileShowPopup)
                {
                    return;
                }

                _fileShowPopup = value;

                if (!value && !ButtonShowPopup)
                {
                    ShowPopup = false;
                }

                if (value)
                {
                    ShowPopup = true;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The 250 ms delay leaves the popup open briefly after the pointer leaves, and the reset
        /// is marshalled through the application dispatcher because the continuation runs off the
        /// UI thread.
        /// </summary>
        public RelayCommand FileMouseLeaveCommand => _fileMouseLeaveCommand ?? (_fileMouseLeaveCommand =
                                                         new RelayCommand(f =>
                                                         {
                                                             Task.Delay(250).ContinueWith(_ =>
                                                             {
                                                                 if (f is FeatureFileViewModel feature)
                                                                 {
                                                                     System.Windows.Application.Current.Dispatcher.Invoke(() => { feature.FileShowPopup = false; });
                                                                 }
                                                             });
                                                         }));

        public RelayCommand MouseEnterCommand => _mouseEnterCommand ?? (_mouseEnterCommand =
                                                     new RelayCommand(f =>
                                                     {
                                                         if (f is FeatureFileViewModel feature)
                                                         {
                                                             feature.ButtonShowPopup = true;
                                                         }
                                                     }));

        /// <summary>
        /// Unlike FileShowPopup, this copies its value straight into ShowPopup, so clearing it
        /// closes the popup even while FileShowPopup is still true.
        /// </summary>
        public bool ButtonShowPopup
        {
            get => _buttonShowPopup;
            set
            {
                if (value == _buttonShowPopup)
                {
                    return;
                }

                _buttonShowPopup = value;
                ShowPopup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The button uses a shorter 100 ms delay than the file target before the dispatcher clears
        /// ButtonShowPopup.
        /// </summary>
        public RelayCommand MouseLeaveCommand => _mouseLeaveCommand ?? (_mouseLeaveCommand =
                                                     new RelayCommand(f =>
                                                     {
                                                         if (f is FeatureFileViewModel feature)
                                                         {
                                                             Task.Delay(100).ContinueWith(_ =>
                                                             {
                                                                 System.Windows.Application.Current.Dispatcher.Invoke(() => { feature.ButtonShowPopup = false; });
                                                             });
                                                         }
                                                     }));
        public bool ShowPopup

        {
            get => _showPopup;
            set
            {
                if (value == _showPopup)
                {
                    return;
                }

                _showPopup = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Each read builds a new model from the view models, so changes to the returned object are
        /// not reflected back here.
        /// </summary>
        public IFeatureFile Model => GetModel();

        public RelayCommand OnAddSectionCommand => _onAddSectionCommand ?? (_onAddSectionCommand =
                                                       new RelayCommand(f =>
                                                       {
                                                           AddSection();
                                                       }));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This hooks PropertyChanged on every current mapping, and calling it twice would attach
        /// the handler twice.
        /// </summary>
        public void Initialize()
        {
            foreach (var item in WorkspaceMappings)
            {
                item.PropertyChanged += WorkspaceFeature_PropertyChanged;
            }
        }

        /// <summary>
        /// This keeps the PropertyChanged subscriptions in step with items added to or removed from
        /// WorkspaceMappings, and each item is cast, so anything other than a
        /// WorkspaceMappingViewModel would throw.
        /// </summary>
        private void WorkspaceFeatures_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object feature in e.NewItems)
                {
                    ((WorkspaceMappingViewModel)feature).PropertyChanged += WorkspaceFeature_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (object feature in e.OldItems)
                {
                    ((WorkspaceMappingViewModel)feature).PropertyChanged -= WorkspaceFeature_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// A check change on mapping i is copied to position i of each section and of each
        /// section's direct functions. For example, ticking the third file mapping sets
        /// WorkspaceMappings[2] on them, but nested functions are not visited here.
        /// </summary>
        private void WorkspaceFeature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WorkspaceMappingViewModel.IsChecked))
            {
                if (sender is WorkspaceMappingViewModel wf)
                {
                    var index = WorkspaceMappings.IndexOf(wf);

                    foreach (var section in Sections)
                    {
                        section.WorkspaceMappings[index].IsChecked = wf.IsChecked;

                        foreach (WorkSpaceFunctionViewModel f in section.Functions)
                        {
                            f.WorkspaceMappings[index].IsChecked = wf.IsChecked;
                        }
                    }
                }
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// This is a generic setter that raises PropertyChanged and returns true only when the
        /// value differs by the default equality comparer.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The new section is added through the name lookup in every program, including the current
        /// one, rather than by adding to Sections directly. Its name comes from the target file's
        /// count, so a file with three sections gets "Section_3". In programs other than the
        /// current one, IsChecked is set false on the mapping models taken from that file's
        /// mappings.
        /// </summary>
        private void AddSection()
        {

            foreach (var prog in Program.Programs)
            {
                var feature = prog.FeatureFiles.FirstOrDefault(o => o.Name == Name);
                if (feature != null)
                {
                    var sectionCount = feature.Sections.Count;
                    var mappings = feature.WorkspaceMappings.Select(o => o.Model).ToList();
                    if (prog.Name != Program.Name)
                    {
                        foreach (var mapping in mappings)
                        {
                            mapping.IsChecked = false;
                        }
                    }
                    var section = new SectionModel
                    {
                        Name = $"Section_{sectionCount}",
                        WorkspaceMappings = mappings
                    };

                    feature.Sections.Add(new SectionViewModel(section, feature));
                }
            }
        }

        /// <summary>
        /// Only other programs are visited. A section found by originalName is renamed, and
        /// otherwise a new section is created there with that file's mappings and the edited
        /// section's function models.
        /// </summary>
        public void EditSection(SectionViewModel sectionViewModel, string originalName)
        {
            foreach (var prog in Program.Programs)
            {
                if (Program.Name == prog.Name)
                {
                    continue;
                }

                var feat = prog.FeatureFiles.FirstOrDefault(o => o.Name == Name);
                if (feat != null)
                {
                    var s = feat.Sections.FirstOrDefault(o => o.OriginalName == originalName);
                    if (s != null)
                    {
                        s.Name = sectionViewModel.Name;
                        continue;
                    }

                    var section = new SectionModel
                    {
                        Name = sectionViewModel.Name,
                        WorkspaceMappings = feat.WorkspaceMappings.Select(o => o.Model).ToList()
                    };
                    section.Features = sectionViewModel.Functions.Select(o => o.Model).ToList();
                    feat.Sections.Add(new SectionViewModel(section, feat));
                }
            }
        }

        /// <summary>
        /// The file-level flag is an OR over sections and is only ever raised, never cleared. For
        /// example, if section 1 has mapping 0 checked while the file's mapping 0 is not, the
        /// returned model has mapping 0 checked.
        /// </summary>
        private IFeatureFile GetModel()
        {
            var model = new FeatureFileModel();
            model.Name = Name;
            model.WorkspaceMappings = WorkspaceMappings.Select(o => o.Model).ToList();
            model.Sections = Sections.Select(o => o.Model).ToList();

            for (var i = 0; i < WorkspaceMappings.Count; i++)
            {
                // Indexing by i relies on every section having at least as many mappings as the
                // file.
                if (model.Sections.Any(o => o.WorkspaceMappings[i].IsChecked))
                {
                    model.WorkspaceMappings[i].IsChecked = true;
                }
            }

            return model;
        }

        /// <summary>
        /// An out-of-range index skips the file-level removal but is still passed to every section.
        /// </summary>
        public void RemoveWorkspaceMappings(int index)
        {
            if (index >= 0 && index < WorkspaceMappings.Count)
            {
                WorkspaceMappings.RemoveAt(index);
            }

            foreach (var section in Sections)
            {
                section.RemoveWorkspaceMappings(index);
            }
        }

        /// <summary>
        /// The mapping is appended at the same position in the file and in each section, which
        /// keeps the index pairing, and the CollectionChanged handler subscribes the new item.
        /// </summary>
        public void AddWorkspaceMapping(string name)
        {
            var mapping = new WorkspaceMappingViewModel(new WorkspaceMappingModel { Name = name });
            WorkspaceMappings.Add(mapping);

            foreach (var section in Sections)
            {
                section.AddWorkspaceMapping(name);
            }
        }


        /// <summary>
        /// Unlike adding, editing or reordering, removal affects only this file and not the
        /// same-named files in other programs.
        /// </summary>
        public void RemoveSection(SectionViewModel sectionViewModel)
        {
            Sections.Remove(sectionViewModel);
        }

        /// <summary>
        /// The program's own collection instance is returned, so changes to it are shared.
        /// </summary>
        public ObservableCollection<WorkSpaceFunctionViewModel> GetOptionalFunctions()
        {
            return Program.OptionalFunctions;
        }

        public ICommand OnDropCommand
        {
            get { return _onDropCommand ?? (_onDropCommand = new RelayCommand(OnDrop)); }
        }


        /// <summary>
        /// The parameter is an object array whose third element carries the DragEventArgs. The
        /// dragged section is found from the TextBox stored in the drag data, and the target
        /// section from the TextBox under the drop point.
        /// </summary>
        private void OnDrop(object o)
        {
            if (!(o is object[] args))
            {
                return;
            }

            if (args[2] is DragEventArgs ea)
            {
                var oldSection =
                    (SectionViewModel)FindAncestor<TextBox>((DependencyObject)ea.Data.GetData(typeof(TextBox)))?.DataContext;

                var oldIndex = Sections.IndexOf(oldSection);

                var tb = FindAncestor<TextBox>((DependencyObject)ea.OriginalSource);
                // A drop outside any TextBox, or a dragged section not found in this file, leaves
                // everything unchanged.
                if (tb == null || oldIndex < 0)
                {
                    return;
                }

                var newSection = (SectionViewModel)tb.DataContext;
                var newIndex = Sections.IndexOf(newSection);

                // The same index move is applied to each program's file of this name, and files
                // with too few sections are skipped.
                foreach (var prog in Program.Programs)
                {
                    var feat = prog.FeatureFiles.FirstOrDefault(ff => ff.Name == Name);
                    if (feat == null || oldIndex >= feat.Sections.Count)
                    {
                        continue;
                    }

                    var section = feat.Sections[oldIndex];
                    feat.Sections.Remove(section);

                    // The insert index is checked after the removal. For example, moving section 0
                    // to 2 among three sections leaves two, so index 2 is out of range and the
                    // section is appended, ending at position 2 as intended.
                    if (newIndex >= 0 && newIndex < feat.Sections.Count)
                    {
                        feat.Sections.Insert(newIndex, section);
                    }
                    else
                    {
                        feat.Sections.Add(section);
                    }
                }
            }
        }

        /// <summary>
        /// The starting object itself is tested first, a null start returns null, and otherwise the
        /// search climbs visual parents until a T is found or the root is passed.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T dependencyObject)
                {
                    return dependencyObject;
                }

                if (current == null)
                {
                    break;
                }

                current = VisualTreeHelper.GetParent(current);
            } while (current != null);

            return null;
        }

        /// <summary>
        /// The function is removed from the first container whose children include a function of
        /// the same name, which may not be the same instance if names repeat.
        /// </summary>
        public void RemoveFunction(WorkSpaceFunctionViewModel workSpaceFunctionViewModel)
        {
            var section = SearchFileSectionsForFunctionParent(this, workSpaceFunctionViewModel.Name);
            section?.Functions.Remove(workSpaceFunctionViewModel);
        }

        /// <summary>
        /// Each section is searched in order. Its direct functions are checked first and then its
        /// nested functions depth-first, and the section or the nested function that holds the
        /// match is returned, or null when nothing matches.
        /// </summary>
        public FunctionsContainerViewModel SearchFileSectionsForFunctionParent(FeatureFileViewModel f, string name)
        {
            foreach (var s in f.Sections)
            {
                var r = s.Functions.FirstOrDefault(o => o.Name == name);
                if (r != null)
                {
                    return s;
                }

                var sf = SearchSectionFunctionsForFunctionParent(s.Functions.ToList(), name);
                if (sf != null)
                {
                    return sf;
                }
            }

            return null;
        }

        /// <summary>
        /// Recurses depth-first through Functions. For a match deeper than one level, the nested
        /// function that directly holds it is returned.
        /// </summary>
        public WorkSpaceFunctionViewModel SearchSectionFunctionsForFunctionParent(List<WorkSpaceFunctionViewModel> s,
            string name)
        {
            foreach (var f in s)
            {
                if (f.Functions.FirstOrDefault(o => o.Name == name) != null)
                {
                    return f;
                }

                // The child list is copied with ToList before recursing, so the search walks a
                // snapshot of each level.
                var parent = SearchSectionFunctionsForFunctionParent(f.Functions.ToList(), name);
                if (parent != null)
                {
                    return parent;
                }
            }

            return null;
        }
    }
}
