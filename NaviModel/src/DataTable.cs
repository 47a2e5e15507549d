using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils.Calculator;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using Newtonsoft.Json;

namespace NaviModel {
	/// <summary>
	/// This is dual purpose: A table and a graph. 
	/// Each column gets a series in the graph, and for that reason we call it a Graph. 
	/// But we also refer to the table of data, so in the design so far it works as both. 
	///  
	/// This class is the actual data, the GraphsManager is just a simple collection of these. 
	/// 
	/// Importing is ambigous at this point, as there is no explicit way of picking a column as x-axis. 
	/// Importing will add every line, but will only include lines with N columns, where N is the most common line format in the file.
	/// This is of course stupid for importing "dirty" sensor data, so a more capable importer is needed. 
	/// 
	/// Importing double-storage is a performance concern, as the data is actually stored in double in the graph painter. 
	/// It is probably better to store our column data in float actually. This is something to measure and consider. 
	/// (Especially considering the loss of accuracy, as we are typically not using this for sub-mm precision measurements.)
	/// </summary>
	public class DataTable : ENMSelectable, Importable {
		List<Column> columns = new List<Column>();

		/// <summary>
		/// The data file the data is currently saved in. 
		/// </summary>
		string fn;

		/// <summary>
		/// Imports a delimited file in two passes: the first counts how many lines have each field
		/// count, the second keeps only lines whose field count matches the most common one. The
		/// first field of each kept line is dropped, so column i holds field i+1.
		/// </summary>
		public void LoadFromTemplate(EImportTemplate itbase, string sFile) {
			EModel.Name=Path.GetFileNameWithoutExtension(sFile); // This will end up overwriting the .navigraph ending. 
			ImportTemplate it = (ImportTemplate)itbase;

			StreamReader sr = EFile.readTextFile(sFile);
			if(sr==null) return;

			// Line numbers are 1-based and include header lines, so the first data line after 2
			// header lines is line 3.
			int line = 0;
			List<int> lengthcount = new List<int>();
			while(true) {
				string s = sr.ReadLine();
				if(s==null) break;
				line++;
				if(line>it.HeaderLines) {
					string[] ss = it.SplitLine(s);
					while(ss.Length>=lengthcount.Count) lengthcount.Add(0);
					lengthcount[ss.Length]++;
				}
			}
			// Rewinding the base stream alone is not enough. The reader's buffer still holds text
			// from the end of the file and must be discarded too.
			sr.BaseStream.Position=0; // Back to the start of the file.
			sr.DiscardBufferedData();

			int mostLinesNumberOfColumns = 0;
			int atIDX = 0;
			// The strict '>' keeps the smallest field count on a tie. If no data lines exist,
			// atIDX stays 0, and only empty split results would match it.
			for(int i = 0; i<lengthcount.Count; i++) if(lengthcount[i]>mostLinesNumberOfColumns) {
						atIDX=i;
						mostLinesNumberOfColumns=lengthcount[i];
					}

			line=0; // start from the start again. 
			// Add the "line number" column at the start...
			Column lineColumn = new Column("LINE NUMBER");
			while(true) {
				string s = sr.ReadLine();
				if(s==null) break;
				line++;
				if(line>it.HeaderLines) {
					string[] ss = it.SplitLine(s);
					// Lines with any other field count are skipped, but 'line' still advances, so
					// stored line numbers keep their gaps.
					if(ss.Length==atIDX) {
						// The real line number is kept, so it agrees with the data columns even when
						// lines were skipped.
						lineColumn.add(line, line.ToString());
						if(ss.Length>0) ss=new List<string>(ss).GetRange(1, ss.Length-1).ToArray(); // Skipping the index.
						for(int i = 0; i<ss.Length; i++) {
							// Columns are created lazily by the first kept line. Every kept line
							// has the same field count, so all columns have equal length.
							if(i>=columns.Count) columns.Add(new Column(it.getColumnName(i)));
							columns[i].add(line, ss[i]);
						}
					}
				}
			}
			sr.Close();

			// Inserting at index 0 shifts every data column by one. Formula letters and the
			// selection indices used by the graph commands include this column.
			columns.Insert(0, lineColumn);
		}

		public string GetFolderTypeName() {
			return null;
		}

		public override ENMSelectable getDefaultLocationInTree() {
			return GlobalSingleton.DataModel.GetGraphsManager(true);
		}

		protected override string GetSaveFolderName() {
			return ProjectTree.GraphsManager.savefolder;
		}

		public override string GetFileExtension() {
			return ProjectTree.GraphsManager.fileExtension;
		}

		/// <summary>
		/// Only the column data goes to the JSON file. Serialize stores just the file path and
		/// reloads the columns from that file.
		/// </summary>
		protected override bool DoFileSave(string absolutePath) {
			fn = absolutePath;
			File.WriteAllText(fn, JsonConvert.SerializeObject(columns, Newtonsoft.Json.Formatting.Indented));
			return true; // For now. 
		}

		public override void addToProject() {
			GlobalSingleton.DataModel.GetGraphsManager(true).AddChild(this);
			Select(this);
		}

		public override void Serialize(ESerializer ser) {
			base.Serialize(ser);

			ser.SerializeFile(ref fn, "File");
			if(ser.IsLoading()) {
				try {
					// If reading or parsing fails, the error is logged and the columns from before
					// the load are kept.
					columns=JsonConvert.DeserializeObject<List<Column>>(File.ReadAllText(fn));
				} catch(Exception e) {
					GlobalSingleton.LogError("Error loading file "+fn+": "+e.Message);
				}
			}
		}

		protected override string getFileOrFolderAssociated() {
			return fn;
		}

		public override void GetContextMenuItems(ToolStripItemCollection items) {
			base.GetContextMenuItems(items);

			items.Add("Show Normalized Graph...");
			items.Add("Show Graph..");
			items.Add("Show Histogram..");
			items.Add("Show calculated graph...");
		}

		public override int OnContextMenuCommand(int nIndex) {
			nIndex=base.OnContextMenuCommand(nIndex);

			// The base handler returns the index relative to its own items. Each test here
			// consumes one slot, in the same order the items were added in GetContextMenuItems.
			if(nIndex--==0) onShowNormalizedGraph();
			if(nIndex--==0) onShowGraph();
			if(nIndex--==0) onShowHistogram();
			if(nIndex--==0) onShowCalculatedGraph();

			return nIndex;
		}

		void onShowCalculatedGraph() {
			FormulaSettings fs = new FormulaSettings(this);
			AutoForm af = new AutoForm(fs, "Calculated graph");
			if(af.ShowDialog(GlobalSingleton.MF)) {
				newFormula(fs.formula);
			}
		}

		/// <summary>
		/// This collects the letter-only words of the formula into parts, but the method always
		/// returns null.
		/// </summary>
		List<int> getParametersInUse(string s) {
			StringBuilder sb = new StringBuilder();
			s=s.ToLower();
			for(int i = 0; i<s.Length; i++) {
				if('a'<=s[i] && s[i]<='z') sb.Append(s[i]);
				else sb.Append(' ');
			}

			string ss = sb.ToString();
			string[] parts = ss.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			return null;
		}

		internal void newFormula(string formula) {
			// Determine which parameters are used. 
			List<int> parametersInUse = getParametersInUse(formula);

			// Create a list of doubles based on the formula. 
			Calculator c = new Calculator(formula); // a,b,c for column 0,1,2...
													// not all columns can be supported. 

			// Index line x is paired with the result of calculating the fomula with all column values at line x.
			List<EVector2D> results = new List<EVector2D>();

			// Values are indexed by column, so formula letter a maps to columns[0], which is the
			// LINE NUMBER column.
			double[] values = new double[columns.Count];
			int line = 0; // Create formula for each line with enough data. 
			// The loop walks row indices, not file line numbers. A column that fails to parse at a
			// row keeps its value from the previous row in 'values'. The loop stops at the first
			// row where no column parses.
			while(true) {
				// Collect the columns for the formula from the columns...
				int usableColumns = 0;
				for(int COLNO = 0; COLNO<columns.Count; COLNO++) {
					double val;
					if(columns[COLNO].getValueAtIndex(line, out val)) {
						values[COLNO]=val;
						usableColumns++;
					}
				}
				if(usableColumns==0) break;

				double calcresult;
				// The x value is the row index, not the stored line number.
				if(c.calc(out calcresult, values)) {
					results.Add(new EVector2D(line, calcresult));
				}
				line++;
			}

			// Create and open a new graph window. 
			NMGraphWindow gw = new NMGraphWindow(this, "Custom Graph");
			gw.painter.XLabel="";
			gw.painter.YLabel="";
			GraphLine gl = new GraphLine(results);
			gl.Name=formula;
			gl.drawType=GraphLine.DrawType.SOLID;
			gl.color=AlvetroWebColors.getNextProfileColor();
			gw.painter.addLine(gl);
			gw.Show(GlobalSingleton.MF);
		}

		void onShowHistogram() {
			// show series selection.
			List<string> seriesNames = getColumnNames();
			ColumnSelect cs = new ColumnSelect();
			cs.seriesNames=seriesNames;
			AutoForm af = new AutoForm(cs, "Series Histogram");
			if(!af.ShowDialog(GlobalSingleton.MF)) return;
			// Get that column, covert to ints.
			Column col = columns[cs.ix];
			List<EVector2D> seriesVector = col.getValueSeries();
			Histogram h = new Histogram();
			int multiply = 1; // Allow multiplying.
			// Values are rounded to whole numbers before binning, so with multiply = 1 the bins
			// are one unit wide. For example, 2.4 goes in bin 2 and 2.6 goes in bin 3.
			for(int i = 0; i<seriesVector.Count; i++) h.add((int)Math.Round(seriesVector[i].y*multiply));
			// Use HistogramForm
			HistogramForm hf = new HistogramForm();
			hf.setup(h, col.name, false);
			hf.Show(GlobalSingleton.MF);
		}

		void onShowGraph() {
			// Select columns. 
			List<string> seriesNames = getColumnNames();
			GraphSelect gs = new GraphSelect();
			gs.seriesNames=seriesNames;
			gs.seriesBool=new bool[seriesNames.Count];
			gs.ix=0;
			List<EVector2D> xAxis;
			// The dialog is shown again for as long as the chosen X column has no numeric values
			// and the user picks Retry (button 0).
			while(true) {
				AutoForm af = new AutoForm(gs, "Show Graph");
				if(!af.ShowDialog(GlobalSingleton.MF)) return;

				xAxis=columns[gs.ix].getValueSeries();
				if(xAxis.Count==0) {
					if(EMessageBox.Show("Series has no valid numbers", seriesNames[gs.ix], "Retry|Cancel", MessageIcon.Warning)==0) continue;
					return;
				}
				break;
			}


			// get all chosen ones
			List<Column> columnsToUse = new List<Column>();
			for(int i = 0; i<columns.Count; i++) if(gs.seriesBool[i]) columnsToUse.Add(columns[i]);

			// Create vectors.
			List<List<EVector2D>> targetValues = new List<List<EVector2D>>(columnsToUse.Count);
			for(int i = 0; i<columnsToUse.Count; i++) {
				targetValues.Add(new List<EVector2D>());
			}


			// Collect all vectors
			for(int x = 0; x<xAxis.Count; x++) {
				// Rows are paired through the stored file line number, not the row index, so
				// columns still line up where some cells failed to parse.
				int line = (int)xAxis[x].x;
				double xVal = xAxis[x].y;
				for(int i = 0; i<columnsToUse.Count; i++) {
					double yLineVal;
					if(columnsToUse[i].getValueAtLine(line, out yLineVal)) {
						targetValues[i].Add(new EVector2D(xVal, yLineVal));
					}
				}
			}

			NMGraphWindow gw = new NMGraphWindow(this, "");
			gw.painter.XLabel=columns[gs.ix].name;
			gw.painter.YLabel="";
			// Create line graphs
			for(int i = 0; i<columnsToUse.Count; i++) {
				GraphLine gl = new GraphLine(targetValues[i]);
				gl.Name=columnsToUse[i].name;
				gl.drawType=GraphLine.DrawType.SOLID;
				gl.color=AlvetroWebColors.getNextProfileColor();

				gw.painter.addLine(gl);
			}

			gw.Show(GlobalSingleton.MF);
		}

		List<string> getColumnNames() {
			List<string> seriesNames = new List<string>();
			for(int i = 0; i<columns.Count; i++) {
				Column mycol = columns[i];
				seriesNames.Add(mycol.name);
			}

			return seriesNames;
		}

		void onShowNormalizedGraph() {
			NMGraphWindow gw = new NMGraphWindow(this, "All columns normalized to 1");

			List<Color> colorlist = EUtil.getRandomColorList(columns.Count, new List<Color>() { Color.Black });

			List<string> namelist = new List<string>();
			List<bool> isactive = new List<bool>();
			// Starts at 1 to leave out the LINE NUMBER column. isactive[k] therefore belongs to
			// columns[k+1].
			for(int i = 1; i<columns.Count; i++) {
				Column C = columns[i];
				namelist.Add(C.name);
				isactive.Add(true);
			}

			CheckBoxWindow cbw = new CheckBoxWindow(namelist, isactive, "Normalized Graph");
			if(cbw.ShowDialog()!=System.Windows.Forms.DialogResult.OK) return;

			for(int colIT = 1; colIT<columns.Count; colIT++) {
				if(isactive[colIT-1]) {
					// Normalize now
					Column c = columns[colIT];

					double mini = double.MaxValue, maxi = double.MinValue;
					List<EVector2D> originalColumn = c.getValueSeries();
					foreach(EVector2D v in originalColumn) {
						if(v.y<mini) mini=v.y;
						if(v.y>maxi) maxi=v.y;
					}
					// Scales to 0..1. For example, with min 10 and max 30, the value 20 becomes
					// 0.5. A constant column is drawn at 0 and its value is added to the name.
					foreach(EVector2D v in originalColumn) v.y=mini==maxi ? 0 : (v.y-mini)/(maxi-mini);

					string name = c.name;
					if(mini==maxi) name+=" (All values = "+mini.ToString()+")";

					GraphLine myLine = new GraphLine(originalColumn);
					myLine.Name=name;
					myLine.drawType=GraphLine.DrawType.SOLID;
					myLine.color=AlvetroWebColors.getNextProfileColor();

					gw.painter.addLine(myLine);
				}
			}

			gw.Show(GlobalSingleton.MF);
		}

		public class ImportTemplate : EImportTemplate {
			string columnNames = "A,B,C,D";
			[System.ComponentModel.Category("Columns"), System.ComponentModel.DisplayName("Names"), PropertyOrder(0), System.ComponentModel.Description("Comma separated list of column names.")]
			public string QQ {
				get { return columnNames; }
				set { columnNames=value; }
			}

			public ImportTemplate() : base(null) {

			}
			public override void Serialize(ESerializer ser) {
				base.Serialize(ser);
				ser.SerializeString(ref columnNames, "ColumnNames");
			}
			public override void GetColumnNames(ColumnList cl) {
				string[] columnNames = getUniqueColumnNames();

				for(int i = 0; i<columnNames.Length; i++) {
					cl.Add((i+1).ToString(), columnNames[i]);
				}
			}

			private string[] getUniqueColumnNames() {
				return makeColumnNamesUnique(columnNames.Split(new char[] { ',', }));
			}

			/// <summary>
			/// Each later duplicate gets a counter suffix, and the same index is checked again
			/// until it has no match. For example, A,A,A becomes A, A (1), A (2).
			/// </summary>
			private static string[] makeColumnNamesUnique(string[] a) {
				List<string> names = new List<string>(a);
				int counter = 1;
				for(int i = 0; i<names.Count; i++) {
					// The counter resets only once a name has no later duplicate, so the suffixes
					// for one name are numbered from 1.
					int j = names.IndexOf(names[i], i+1);
					if(j==-1) counter=1;
					else {
						names[j]=names[j]+" ("+(counter++)+")";
						i--; // try again on column i.
					}
				}
				a=names.ToArray();
				return a;
			}

			public string getColumnName(int i) {
				string[] columnNames = getUniqueColumnNames();
				// A name that is missing or empty falls back to a 1-based default. For example,
				// index 4 becomes COL5.
				string name = i<columnNames.Length ? columnNames[i] : "";
				if(name!="") return name;
				return "COL"+(i+1);
			}
		}

		public class ImportableBuilder : EImportableBuilder {
			public override string GetObjectName() {
				return "Graphs";
			}

			public override EImportTemplate CreateImportableTemplate() {
				return new ImportTemplate();
			}

			public override Importable CreateImportableInstance() {
				return new DataTable();
			}
		}

		class Column {
			public string name;
			public List<int> linenumbers = new List<int>();
			public List<string> strings = new List<string>();
			public Column(string name) {
				this.name=name;
			}

			internal void add(int line, string s) {
				linenumbers.Add(line);
				strings.Add(s);
			}

			public List<EVector2D> getValueSeries() {
				List<EVector2D> a = new List<EVector2D>(strings.Count);
				for(int i = 0; i<strings.Count; i++) {
					double d = 0;
					if(double.TryParse(strings[i], NumberStyles.Number, CultureInfo.InvariantCulture, out d)) a.Add(new EVector2D(linenumbers[i], d));
				}
				return a;
			}

			internal bool getValueAtLine(int line, out double yval) {
				// This relies on linenumbers being ascending, which the import ensures. A line
				// that is not found gives a negative index, and getValueAtIndex rejects it.
				int index = linenumbers.BinarySearch(line);
				return getValueAtIndex(index, out yval);
			}

			public bool getValueAtIndex(int index, out double yval) {
				if(0<=index && index<strings.Count) return double.TryParse(strings[index], NumberStyles.Number, CultureInfo.InvariantCulture, out yval);
				else {
					yval=0;
					return false;
				}
			}
		}

		class FormulaSettings : AutoForm.Host { // The class "Host" is in the scope of "AutoForm"
			public string formula;

			private DataTable owner;
			string desc;
			public FormulaSettings(DataTable owner) {
				this.owner=owner;
				List<string> seriesNames = owner.getColumnNames();
				StringBuilder sb = new StringBuilder();
				// Letters are assigned one per column starting at 'a', including LINE NUMBER. Past
				// 26 columns they run on into characters that are not letters.
				int letter = 'a'; //Start at a
				for(int i = 0; i<seriesNames.Count; i++) {
					sb.Append((char)letter);
					sb.Append(" = ");
					sb.Append(seriesNames[i]);
					sb.AppendLine("");
					letter++;
				}
				desc=sb.ToString();
			}

			public void ExposeGui(Handler v) {
				v.String("Equation", ref formula);
				v.Section("Variables", false);
				v.Label(desc);
			}
		}

		class ColumnSelect : AutoForm.Host { // The class "Host" is in the scope of "AutoForm"
			public List<string> seriesNames;
			public int ix; // Selected column index.

			public void ExposeGui(Handler v) {
				v.Combo("Series", ref ix, seriesNames);
			}
		}

		class GraphSelect : AutoForm.Host { // The class "Host" is in the scope of "AutoForm"
			public List<string> seriesNames;
			public bool[] seriesBool;
			public int ix;

			public void ExposeGui(Handler v) {
				v.Combo("X Axis", ref ix, seriesNames);
				for(int i = 0; i<seriesNames.Count; i++) {
					v.Check(seriesNames[i], ref seriesBool[i]);
				}
			}
		}
	}
}
