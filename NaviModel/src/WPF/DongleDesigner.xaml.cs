/*
 * Window that lays out a grid of feature rows against per-program checkbox columns, filled in one
 * of two ways. The parameterless constructor builds rows from the program-features enum and ticks
 * them from the license table, with one column per application type. The string constructor reads
 * one section of the master file, taking each row's name and tick marks from comma-separated
 * cells. Both paths add rows to Features and then call AddColumns, whose column i binds to index i
 * of every row's Options array.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Alvetro.Utils;
using NaviModel.Workspace;

namespace NaviModel.WPF {
  /// <summary>
  /// DongleDesigner.xaml 的交互逻辑
  /// </summary>
  public partial class DongleDesigner {
    public Dictionary<ApplicationType, HashSet<DataModel.programFeatures>> LicenseTable { get; }

    /// <summary>
    /// One grid row: a feature name plus one flag per column; the array is held by reference, so
    /// the two-way checkbox bindings write ticks straight into it.
    /// </summary>
    public class dongleInfo {
      public string Name { get; }
      public bool[] Options { get; }

      public dongleInfo(string name, bool[] options) {
        Name = name;
        Options = options;
      }
    }

    public ObservableCollection<dongleInfo> Features { get; }

    private string _masterTypeFile;

    private void InitLicenceTable() {
      // Create all programfeatures
      List<string> dongleOptions = Enum.GetNames(typeof(DataModel.programFeatures)).ToList();
      // General is dropped, so the grid gets one row per remaining name, in the order
      // Enum.GetNames returns them.
      dongleOptions.Remove(DataModel.programFeatures.General.ToString());       // NM is not an option

      // Programs
      Compiler.getPrograms();
      int numPrograms = LicenseTable.Count;
      int numDongleOptions = dongleOptions.Count;

      // Create empty dongle for each data model
      foreach (string dongleName in dongleOptions) {
        bool[] datamodels = new bool[numPrograms];
        dongleInfo di = new dongleInfo(dongleName, datamodels);
        Features.Add(di);
      }

      // Add datamodels
      List<string> datamodels1 = new List<string>();
      int index1 = 0;
      // index1 follows the dictionary's enumeration order, and datamodels1 records the keys in
      // that same order, so column i's header names the type whose flags sit at Options[i].
      // Example: with keys A then B, a feature in B's set ticks Options[1] on that feature's row.
      foreach (var dataModel in LicenseTable) {
        datamodels1.Add(dataModel.Key.ToString());

        // Find dongle options
        foreach (var val in dataModel.Value) {
          // A feature missing from the options list gives -1 and the indexer throws; the General
          // feature would do so since it was removed above.
          int dongleFeatureIndex = dongleOptions.FindIndex(x => x == val.ToString());
          Features[dongleFeatureIndex].Options[index1] = true;
        }
        index1++;
      }

      AddColumns(datamodels1, true);
    }

    private void AddColumns(List<string> modules, bool sortable) {
      for (int i = 0; i < modules.Count; i++) {
        // The path selects the row's Options entry by column position; with PropertyChanged
        // updates, a tick reaches the array as soon as the box changes.
        Binding binding = new Binding($"Options[{i}]");
        binding.Mode = BindingMode.TwoWay;
        binding.ValidatesOnDataErrors = true;
        binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        var factory = new FrameworkElementFactory(typeof(CheckBox));
        factory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        factory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        factory.SetBinding(ToggleButton.IsCheckedProperty, binding);
        DataTemplate dtCheckbox = new DataTemplate();
        dtCheckbox.VisualTree = factory;
        DataGridTemplateColumn checkboxColumn = new DataGridTemplateColumn {
          Header = modules[i],
          CellTemplate = dtCheckbox,
          CanUserSort = sortable
        };
        LicenceGrid.Columns.Add(checkboxColumn);
      }
    }

    void InitMenuTable() {
      List<string> programs = Compiler.getPrograms();
      
      // Lines starting with "#File=" open a section named by the text before the first comma; only
      // rows inside the section equal to _masterTypeFile are used, and lines before the first such
      // marker are compared with a null section name.
      string[] inits = System.IO.File.ReadAllLines(Compiler.GetMasterLocation());
      string currentFile = null;
      int? masterDataModelIndex = null;
      foreach (var line in inits) {
        if (line == "")
          continue;

        if (line.StartsWith("#File=")) {
          string f = line.Replace("#File=", "").Split(',').FirstOrDefault();
          if (f != null)
            currentFile = f;
          continue;
        }

        if (currentFile != _masterTypeFile)
          continue;

        string[] splits = line.Split(',');
        if (splits[0] == "")
          continue;   // Scream ... 

        bool[] b = splits.Skip(1)                         // ignore first
          .Select((x) => x.ToLower() == "x" || x.ToLower().Contains("x")) // empty cells are not x
          .ToArray();

        // Short rows are padded with false, and the last slot copies the flag of a program the
        // user picks once, a choice reused for all later short rows. Example: with three programs,
        // "Feat,x," gives [true,false], padded to [true,false,false]; picking index 0 makes the
        // last slot true.
        if (b.Length < programs.Count) {
          // The program does not contain the program plattform yet
          // Ask if we could copy it from another program
          Array.Resize<bool>(ref b, programs.Count);

          if (masterDataModelIndex == null) {
            List<string> selectable = programs.Take(programs.Count).ToList();
            masterDataModelIndex = EUtil.listSelectSingle(selectable, "Select Program feature set to copy to new app: " + selectable[selectable.Count - 1]);
          }

          b[b.Length - 1] = b[(int)masterDataModelIndex];
        }
        dongleInfo di = new dongleInfo(splits[0], b);
        Features.Add(di);
      }
      AddColumns(programs, false);
      
    }

    public /*DATABASE*/ DongleDesigner(string masterTypeFile) {
      LicenseTable = DataModel.BuildLicenseTable();
      Features = new ObservableCollection<dongleInfo>();
      DataContext = this;

      // This must be set before InitMenuTable, whose section filter compares against it.
      _masterTypeFile = masterTypeFile;

      // InitializeComponent must come before the table fill, because AddColumns adds to
      // LicenceGrid, the named element it creates.
      InitializeComponent();
      InitMenuTable();
    }


    public /*NM LICENCES */DongleDesigner() {
      LicenseTable = DataModel.BuildLicenseTable();
      Features = new ObservableCollection<dongleInfo>();
      DataContext = this;

      InitializeComponent();
      InitLicenceTable();
    }
    
    public void OnSave(object sender, RoutedEventArgs e) {

    }
  }
}
