/*
 * Holds an XY series read from a delimited text file and keeps it in the project as a separate
 * two-column file. getImportedGraphFromUser opens AsciiImportForm with a single ImportableBuilder.
 * That builder supplies a new ImportedGraph and an ImportTemplate whose X and Y column names
 * LoadFromTemplate uses to pull values from each line. On project save, Serialize writes the
 * points to a side file and stores its path under "F". On load, it reads the path back and
 * rebuilds graphLine from that file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using NaviModel.ProjectTree;

namespace NaviModel {
  public partial class ImportedGraph : NMGraphLine, Alvetro.Utils.Importable {

    public string GetFolderTypeName() {
      return null;
    }

    public static String s_GetTypeName() {
      return "ImportedGraph";
    }

    public override String GetTypeName() {
      return s_GetTypeName();
    }


    /// <summary>
    /// Tells the import dialog that this object is called "XY-Series" and how to make both the
    /// object and its column template.
    /// </summary>
    public class ImportableBuilder : EImportableBuilder {

      public override string GetObjectName() {
        return "XY-Series";
      }

      public override Importable CreateImportableInstance() {
        return new ImportedGraph();
      }

      public override EImportTemplate CreateImportableTemplate() {
        return new ImportTemplate();
      }
    }


    /// <summary>
    /// Holds the names of the source columns for X and Y that the user picks in the import dialog.
    /// They start empty.
    /// </summary>
    private class ImportTemplate : EImportTemplate {
      public string m_sX = "";
      public string m_sY = "";

      public ImportTemplate()
        : base(null) {
      }

      [DisplayName("X"), Category("Columns"), PropertyOrder(0), Description("")]
      public string X {
        get {
          return m_sX;
        }

        set {
          m_sX = value;
        }
      }

      [DisplayName("Y"), Category("Columns"), PropertyOrder(1), Description("")]
      public string Y {
        get {
          return m_sY;
        }

        set {
          m_sY = value;
        }
      }

      public override void GetColumnNames(ColumnList cl) {
        // Maps the user's chosen column names to the roles "X" and "Y".
        cl.Add(m_sX, "X");
        cl.Add(m_sY, "Y");
      }


      public override void Serialize(ESerializer ser)
      {
        base.Serialize(ser);

        // The keys "X" and "Y" are what the project file holds; the default "" applies when a key
        // is absent.
        ser.SerializeString(ref m_sX, "X", "");
        ser.SerializeString(ref m_sY, "Y", "");
      }
    }


    public void LoadFromTemplate(EImportTemplate it, string sFile) {
      bool bHeader = true;
      ImportTemplate timp = (ImportTemplate)it;
      // If the file cannot be opened, the method returns and leaves the graph and its name as they
      // were.
      StreamReader sr = EFile.readTextFile(sFile, false);
      if (sr == null)
        return;
      List<EVector2D> list = new List<EVector2D>();
      while (true) {
        String sLine = sr.ReadLine();
        if (sLine == null)
          break;

        string[] tokens = timp.SplitLine(sLine);
        double x;
        double y;
        // Only rows where both named columns parse as numbers are kept, so header lines and
        // malformed rows are dropped silently.
        if (bHeader)
          if (timp.ParseDouble(tokens, timp.m_sX, out x)
            && timp.ParseDouble(tokens, timp.m_sY, out y)) {

            list.Add(new EVector2D(x, y));

          }
      }

      sr.Close();

      // The graph is named after the file name without its directory.
      EModel.Name = Path.GetFileName(sFile);
      graphLine = new Alvetro.Utils.GraphPainter.GraphLine(list);
    }


    public override void Serialize(ESerializer ser) {
      base.Serialize(ser);

      String fn = null;
      if (ser.IsSaving()) {
        // Saving first writes the points to the path from GraphsManager, then records that path.
        // Loading reads the path and reloads the points from it.
        fn = GraphsManager.GetFolderPath(true);
        save(fn);
      }

      ser.SerializeFile(ref fn, "F");

      if (ser.IsLoading()) {
        load(fn);
      }
    }

    private void load(string fn) {

      try {
        StreamReader sr = new StreamReader(fn);

        List<EVector2D> points = new List<EVector2D>();

        while (true) {
          string s = sr.ReadLine();
          if (s == null)
            break;

          // Only lines that yield exactly two numbers become points; other lines are skipped.
          List<double> line = Geometry.parseLine(s, 1);
          if (line.Count == 2) {
            points.Add(new EVector2D(line[0], line[1]));
          }
        }
        sr.Close();

        graphLine = new Alvetro.Utils.GraphPainter.GraphLine(points);
      }
      catch (Exception e) {
        graphLine = new Alvetro.Utils.GraphPainter.GraphLine();
        GlobalSingleton.LogError("Couldn't load graph in file " + fn + ". " + e.Message);
      }
    }

    /// <summary>
    /// Writes one "x,y" line per point with invariant culture so the decimal point survives other
    /// locales. If the file cannot be opened, nothing is written and the error is logged.
    /// </summary>
    private void save(string fn) {
      if (fn == null)
        return;

      StreamWriter sw = null;
      try {
        sw = new StreamWriter(fn);
      }
      catch (Exception e) {
        GlobalSingleton.LogError("Couldn't save graph to file " + fn + ". " + e.Message);
      };

      if (sw == null)
        return;

      var points = graphLine.pts;

      StringBuilder builder = new StringBuilder();
      for (int i = 0; i < points.Count; i++) {
        builder.Append(points[i].x.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append(',');
        builder.Append(points[i].y.ToString(System.Globalization.CultureInfo.InvariantCulture));

        sw.WriteLine(builder.ToString());
        // Clearing the builder keeps one point per written line; without it each line would repeat
        // all earlier points.
        builder.Clear();
      }
      sw.Close();
    }

    /// <summary>
    /// Returns null if the dialog is cancelled or nothing was imported, with an error message in
    /// the second case. Only the first imported object is returned.
    /// </summary>
    public static ENMSelectable getImportedGraphFromUser() {
      AsciiImportForm imp = new AsciiImportForm();
      List<EImportableBuilder> ib = new List<EImportableBuilder>();
      ib.Add(new ImportableBuilder());
      imp.SetImportables(ib);
      imp.ImportableList.SelectedIndex = 0;

      if (imp.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
        return null;

      if (imp.importedObjects == null
        || imp.importedObjects.Count == 0) {
        EMessageBox.ShowError("Nothing imported", "Import");
        return null;
      }


      // The as cast gives null if the imported object is not an ENMSelectable.
      return imp.importedObjects[0] as ENMSelectable;
    }
  }


}
