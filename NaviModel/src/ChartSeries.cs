/*
 * Manages a series of chart rectangles as one project-tree node. Its context menu leads to
 * creating, aligning, draping, renaming, screenshot Geotiff export, chart export and saving. Chart
 * geometry goes to and from a plain-text .cdf file in metres through savecdf and Load. Serialize
 * keeps each child's cell size, depth and colour as parallel space-separated strings that are
 * matched to children by their order. GetContextMenuItems and OnContextMenuCommand must list the
 * same entries under the same conditions, because commands are matched only by position.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using CaltaTec;

using SelroNor;
using Alvetro.Utils;
using OpenTK.Graphics.OpenGL;
using System.IO;
using System;
using System.Reflection.Emit;
using NaviModel.Commands;
using System.Globalization;
using NaviModel.ProjectTree;
using static SelroNor.AutoControl;

namespace NaviModel
{
	public class ChartSeries : ETopping
	{
		public static new string s_GetTypeName()	//static helper method
		{
			return "CHARTSERIES";
		}
        public override string GetTypeName()	//overload virutal method
		{
			return s_GetTypeName();
		}

		/// <summary>
		/// Read by DrawTransparentGL to hide all chart names at once, and bound to the property
		/// grid by its field name in GetDynamicGrid.
		/// </summary>
		bool m_bShowNames = true;

        /// <summary>
        /// Dialog model for the screenshot Geotiff export: the AutoForm fills cellsize_m and
        /// folder, and bgmode is passed on unchanged to GeotiffFromScreenshots.start.
        /// </summary>
        private class GTSettings : AutoForm.Host {
            public CaltaTec.GLParameters.BgMode bgmode;
			List<Chart> v;

			public double cellsize_m = 0.1;
			public string folder = "";

			public GTSettings(List<Chart> v)
			{
				this.v = v;
			}
			public void ExposeGui(AutoControl.Handler v) {
				v.DoubleWithXYUnit("Cell size", ref cellsize_m, 1, null, true, 2);
				v.String("Largest image", getLargestImage());
                v.Folder("Target folder", ref folder);
			}
			/// <summary>
			/// Picks the chart with the largest pixel area at the current cell size, converting
			/// centimetres to metres first; a 50 m by 20 m chart at 0.1 m cells gives "500 x 200
			/// pixels", and an empty list gives "0 x 0 pixels".
			/// </summary>
			private string getLargestImage() {
                int maxw = 0;
                int maxh = 0;
                int tot = 0;

                foreach (var chart in v) {
                    int dpsw = (int)Math.Round(chart.m_Rectangle.w_cm * 0.01 / cellsize_m);
                    int dpsh = (int)Math.Round(chart.m_Rectangle.h_cm * 0.01 / cellsize_m);
                    if (dpsw * dpsh > tot) {
                        maxw = dpsw;
                        maxh = dpsh;
                        tot = dpsw * dpsh;
                    }
                }

                return maxw.ToString() + " x " + maxh.ToString() + " pixels";
            }
        }

        /// <summary>
        /// Bundles everything wExportAllCharts needs, because the command manager hands its
        /// argument over as a plain object.
        /// </summary>
        private class ExportParameters {
            public ChartExportCommand.Settings settings;
            public BaseSurvey sur;
            public List<Chart> vCharts = new List<Chart>();

            public ExportParameters(ChartExportCommand.Settings setttings, List<Chart> v, BaseSurvey sur) {
                settings = setttings;
                vCharts = v;
                this.sur = sur;
            }
        }

		public ChartSeries()
		{
			EModel.Name = "Charts";
		}
		public void onDrapeToTerrain()
		{
			// Drape the charts to underwater terrain
			foreach(Chart chart in m_Children)
			{
				chart.Drape();
			}
		}
		public override void addToProject()
		{
            GlobalSingleton.DataModel.GetChartManager(true).AddChild(this);
		}
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			base.GetTreeNodeInfo(tni);
			tni.sequenceMessage = m_Children.Count.ToString();
		}
		/// <summary>
		/// The order and conditions here must match OnContextMenuCommand exactly, since the clicked
		/// item is identified only by its index after the base entries.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("New chart");
			items.Add("Realign Chart Rotation");
			if (GetDataModel().GetSurvey() != null)
				items.Add("Drape to surface");
            items.Add("Rename charts...");
			items.Add(new ToolStripSeparator());
			items.Add("Geotiff from screenshots...");
			items.Add("Export...");
			items.Add(new ToolStripSeparator());
			// Save is offered only when the stored path exists on disk, which savecdf records
			// after a successful write.
			if (System.IO.File.Exists(selFileInfo.filepath))
				items.Add("Save");
			items.Add("Save As...");
		}
		public override int OnContextMenuCommand(int nIndex)
		{
			// The base consumes its own entries and returns the index relative to this class's
			// items. Each check then uses up one position: with no survey loaded, "Rename
			// charts..." is index 2. Whatever is left is returned.
			nIndex = base.OnContextMenuCommand(nIndex);
			if(nIndex-- == 0)
				onNewChart();
			if (nIndex-- == 0)
				onRealignChartRotation();
			// This survey check must give the same answer as when the menu was built, or every
			// later entry shifts by one.
			if (GetDataModel().GetSurvey() != null)
			{
				if(nIndex-- == 0)
					onDrapeToTerrain();
			}
			if (nIndex-- == 0)
				onRenameCharts();
            if (nIndex-- == 0)
				onGeotiffFromScreenshots();
            if (nIndex-- == 0)
				onExport();
			if(System.IO.File.Exists(selFileInfo.filepath))
				if (nIndex-- == 0)
					onSave();
			if (nIndex-- == 0)
				onSaveAs();

			return nIndex;
		}

		private void onGeotiffFromScreenshots() {
			string title = "Geotiff from screenshots";

			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShadedRelief))
				return;

			if (!GeotiffFromScreenshots.Ensure2D(title))
				return;

			List<Chart> v = getSelectables<Chart>(true);

			var gts = new GTSettings(v);
			if (!new AutoForm(gts, title).ShowDialog(EMessageBox.MF as Form))
                return;

			if (string.IsNullOrEmpty(gts.folder))
            {
				EMessageBox.ShowError("Target folder cannot be empty. Please try again", "Error on the export of georeferenced images");
				return; //no file path given... 
			}

			List<GeotiffFromScreenshots.ImageSettings> images = new List<GeotiffFromScreenshots.ImageSettings>();
			foreach (var chart in v) {
                var image = new GeotiffFromScreenshots.ImageSettings();
                image.center_cm = chart.GetCenterPositionENZ_cm();
                image.w_cm = chart.m_Rectangle.w_cm;
                image.h_cm = chart.m_Rectangle.h_cm;
                image.angle_deg = -chart.m_Rectangle.angle_deg;
				// Centre, width and height stay in centimetres; only the cell size is converted,
				// so 0.1 m becomes 10 cm.
				image.cellSize_cm = gts.cellsize_m * 100;
				image.fn = Path.Combine(gts.folder, chart.GetLabel().GetLegalFileName() + ".png");

				images.Add(image);
			}

			// hide charts?
			m_bVisible = false;

			// The series stays hidden until the completion callback runs onDone, which makes it
			// visible again.
			var geo = new GeotiffFromScreenshots();
			geo.start(gts.bgmode, images, () => { onDone(gts); });
		}

		private void onDone(GTSettings gts) {
			// show charts?
			m_bVisible = true;

            // Show returns the index of the clicked button, so 1 is the second button, which opens
            // the folder.
            if (EMessageBox.Show(gts.folder, "Geotiffs ready", "OK|Open containing folder{folder}", MessageIcon.Query_subtle) == 1)
               EUtil.OpenFolder(gts.folder);
		}

		private void onSave()
		{
			// savecdf also returns false when the SaveProject feature check fails, so this warning
			// appears in that case too.
			if (!savecdf(selFileInfo.filepath))
				EMessageBox.Show("Couldn't save file!", "What the..?", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private void onRenameCharts() {
			var data = GetDataModel().GetKpProvider("Rename Charts");
			if (data == null)
				return;

			// This converter is built from fixed constants and the current time, not from chart
			// data; renameCharts then builds a separate converter for each chart, with real KP
			// values.
			const int minKp = 3500;
			const int maxKp = 120000;
			const string pipelineName = "XY00192";
            const string surveyID = "Pipe XxxYyy";
            const string prevName = "Former Name";
            DateTime curDate = DateTime.Now;
			var converter = new NameConverter(minKp,maxKp, pipelineName,surveyID, prevName,curDate);
			var npf = new NamePatternForm(converter);
			if(npf.ShowDialog()==DialogResult.OK)
				renameCharts(npf.m_sPattern);
		}
		private void onSaveAs()
		{
			string fp = EFile.saveFileDialog("Chart Serie (*.cdf)|*.cdf", GetDataModel().ExportPath);
			if (fp == null) return; //nothing selected

			if (savecdf(fp))
				EUtil.showFileReadyMessage(fp, "CDF successfully saved");
			else
				EMessageBox.Show("Couldn't save file!", "What the..?", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void onNewChart()
		{
			NewThings.onNewChart(this);
		}

		/// <summary>
		/// Only per-child extras are stored here. The values are matched to children by their
		/// position in m_Children, so the child order must be the same when saving and loading.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

			// Here we store cell sizes of child charts and if specific to this chart color also color..
			string sCellSizes = "";
			string sDepths = "";
			string sColors = "";

			if (ser.IsSaving())
			{
				for (int i = 0; i < m_Children.Count; i++)
				{
					Chart child = (Chart)m_Children[i];
					if (i != 0)
					{
						sCellSizes += " ";
						sDepths += " ";
						sColors += " ";
					}
					sCellSizes += child.m_nCellSize_cm.ToString();
					sDepths += child.m_dDepth_m.ToString(CultureInfo.InvariantCulture);
					// Each colour is written as "R;G;B", so two charts give something like
					// "255;0;0 0;128;0".
					sColors += child.chartColor.R.ToString() + ";" + child.chartColor.G.ToString() + ";" + child.chartColor.B.ToString();
				}
			}

			ser.SerializeString(ref sCellSizes, "CELLSIZES");
			ser.SerializeString(ref sDepths, "DEPTHS");
			ser.SerializeString(ref sColors, "COLORS");

			if (ser.IsLoading())
			{
				// Splitting on semicolons as well breaks each colour into three tokens, so child i
				// reads indices i*3 to i*3+2. In the example above, the second chart reads tokens
				// 3 to 5.
				string[] cellSizes = sCellSizes.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
				string[] depths = sDepths.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
				string[] colors = sColors.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
				// Lists shorter than the child count, or unparsable entries, leave that child's
				// current values untouched.
				for (int i = 0; i < m_Children.Count; i++)
				{
					Chart child = (Chart)m_Children[i];
					if (i < cellSizes.Length)
					{
						int n;
						if (int.TryParse(cellSizes[i], out n))
							child.m_nCellSize_cm = n;
					}
					if (i < depths.Length)
					{
						double d;
						if (double.TryParse(depths[i], NumberStyles.Float,CultureInfo.InvariantCulture, out d))
							child.m_dDepth_m = d;
					}
					if ((i * 3 + 2) < colors.Length)
					{
						int r, g, b;
						// A component that fails to parse becomes 0, but the colour is still
						// applied.
						int.TryParse(colors[i * 3 + 0], out r);
						int.TryParse(colors[i * 3 + 1], out g);
						int.TryParse(colors[i * 3 + 2], out b);
						child.chartColor = System.Drawing.Color.FromArgb(255, r, g, b);
					}
				}
			}
		}
		/// <summary>
		/// Names each chart from the KP range its corners span, using the project's pipeline system
		/// and comments in the pattern.
		/// </summary>
		void renameCharts(string sPattern)
		{
			var data = GetDataModel().GetKpProvider("Rename Charts");
			if (data == null)
				return;
			foreach (Chart chart in m_Children)
			{
				double minKpOfCorners = double.MaxValue;
				double maxKpOfCorners = double.MinValue;
				foreach (EVector2D corner in chart.m_Rectangle.m_Corners)
				{
					// Corners are in centimetres and are scaled to metres for GetKp; a result of
					// double.MaxValue marks a corner with no KP and is ignored.
					double kp = GetDataModel().GetKp(corner * 0.01);
					if (kp != double.MaxValue)
					{
						if (kp< minKpOfCorners)
							minKpOfCorners = kp;
						if (kp > maxKpOfCorners)
							maxKpOfCorners = kp;
					}
				}
				// A chart whose corners all lack a KP keeps its current name.
				if (minKpOfCorners != double.MaxValue)
				{
					NameConverter nc = new NameConverter();
					// The KP is multiplied by 1000 and truncated, so 3.5 becomes 3500.
					nc.m_nMinKp_m = (int)(minKpOfCorners * 1000);
					nc.m_nMaxKp_m = (int)(maxKpOfCorners * 1000);
					nc.m_sPreviousName = chart.EModel.Name;
					nc.m_CurrentDate = DateTime.Now;
					nc.m_sPipelineName = GetDataModel().projectSettings.exportSettings.m_sPipeLineSystem;
					nc.m_sSurveyID = GetDataModel().projectSettings.exportSettings.m_sComments;

					chart.EModel.Name = nc.Convert(sPattern);
					chart.Refresh(chart);
				}
			}
		}
		/// <summary>
		/// Returns null both when the feature is unavailable and when the dialog is cancelled, and
		/// onExport treats both cases as a cancel.
		/// </summary>
		public ChartExportCommand.Settings GetExportSettingsFromUser()
		{
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShadedRelief)) {
                var sef = new ShadedReliefExportForm(GetDataModel().ExportPath, "Export Charts", 0);
				if (sef.ShowDialog(GlobalSingleton.MF) == DialogResult.OK) {
					return sef.settings;
				}
			}
			return null;
		}
		void onExport()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportChartData))
				return;
			BaseSurvey pSur = GetDataModel().getSurvey("Export Chart");
			if (pSur == null)
				return;	// kein Survey verfuegbar
			// Only visible charts are offered for export.
			List<Chart> vChart = this.getSelectablesFromUser<Chart>("Export Charts", null,
			                                                        p => p.Visible);
			if (vChart == null)
				return;// user cancel
			ChartExportCommand.Settings aSettings = GetExportSettingsFromUser();
			if (aSettings == null)
				return;// user clicked "Cancel"..
            var ep = new ExportParameters(aSettings, vChart, pSur);
			// The export itself runs later, through the command manager, in wExportAllCharts.
			GlobalSingleton.CmdManager.Add("Chart export", wExportAllCharts, ep);
		}
		private void displayExportError(Exception e, Chart chart) {
			string sMessage = "Couldn't export chart " + chart.GetLabel() + "\n\n" + e.Message + "\n\nThe export operation is canceled";
			string sTitle = "Chart export error";
			GlobalSingleton.LogMessage(sMessage);
			EMessageBox.Show(sMessage, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

        /// <summary>
        /// Exports the charts one after another, ticking the progress scope after each, then posts
        /// the open-folder prompt through MF_BeginInvoke.
        /// </summary>
        private void wExportAllCharts(object obj, progressCallback cb) {
			var ep = (ExportParameters)obj;
			Chart curChart = null;
            try {
				ProgressScope sc = new ProgressScope("Export Multiple Charts", ep.vCharts.Count, null, cb);
				for (int i = 0; i < ep.vCharts.Count; i++) {
					curChart = ep.vCharts[i];
					curChart.StartExport(ep.settings, ep.sur, false, sc);
					sc.tick();
				}

				//Display on mainpage - just like when exporting single chart
				GlobalSingleton.MF_BeginInvoke(() => { openfolder(ep.settings.sFolder); });
			}
            catch (ArgumentException e) {
				// An ArgumentException stops the remaining exports and is reported against the
				// chart that was being exported.
				displayExportError(e,curChart);
            }
            catch(IOException e){
				// Only the disk-full message is reported here; any other IOException is rethrown.
				if(e.Message == "There is not enough space on the disk.") {
					displayExportError(e,curChart);
				}
				else {
					throw;
				}
            }
		}

		private void openfolder(string sFolder) {
			if (EMessageBox.Show(sFolder, "Chart export", "OK|Open folder{folder}", MessageIcon.Query_subtle) == 1)
				EUtil.OpenFolder(sFolder);
		}

		/// <summary>
		/// Points each chart toward the next one. The last chart extrapolates from its predecessor,
		/// which is why at least two charts are needed.
		/// </summary>
		void onRealignChartRotation()
		{
			if (m_Children.Count < 2)
			{
				EMessageBox.Show("Aligning requires at least two charts in series!", "Can't align", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			for (int i = 0; i < m_Children.Count; i++)
			{
				EVector2D ownpos = ((Chart)m_Children[i]).m_Rectangle.center_cm;
				EVector2D nextpos;
				// Each chart points toward the next chart. The last one continues the direction
				// from the previous chart.
				if (i + 1 != m_Children.Count)
					nextpos = ((Chart)m_Children[i + 1]).m_Rectangle.center_cm;
				else
					nextpos = ownpos * 2.0 - ((Chart)m_Children[i - 1]).m_Rectangle.center_cm;
				// For centres (0,0), (10,0) and (20,5), the last chart's virtual next point is
				// (30,10), giving the direction (10,5).
				EVector2D v = nextpos - ownpos;
				((Chart)m_Children[i]).Angle = v.anglexDEG();
			}
			GetDataModel().Update(this);
		}
		/// <summary>
		/// File writing goes through DoFileSave to savecdf, so this override does nothing.
		/// </summary>
		protected override void Save()
		{ }
		public override string GetFileExtension()
		{
            return ChartManager.fileExtension;
		}
		protected override string GetSaveFolderName()
		{
            return ChartManager.savefolder;
		}
        protected override bool DoFileSave(string absolutePath)
        {
            return savecdf(absolutePath);
        }
        /// <summary>
        /// Writes a header line, then one line per chart in the form "label east north angle width
        /// height", in metres and degrees with three decimals in invariant culture. Any exception
        /// is caught and leads to a false result.
        /// </summary>
        protected bool savecdf(string sPath)
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.SaveProject))
				return false;
			bool bSuccess = false;
			CultureInfo ci = CultureInfo.InvariantCulture;
			try
			{
				StreamWriter sw = new StreamWriter(sPath);
				sw.WriteLine("#name east north angle width height");
				foreach (Chart chart in m_Children)
				{
					string sname = chart.GetLabel();
					string seast = (chart.m_Rectangle.x * 0.01).ToString("F3", ci);
					string snorth = (chart.m_Rectangle.y * 0.01).ToString("F3", ci);
					string sangle = chart.m_Rectangle.angle_deg.ToString("F3", ci);
					string swidth = (chart.m_Rectangle.w_cm * 0.01).ToString("F3", ci);
					string sheight = (chart.m_Rectangle.h_cm * 0.01).ToString("F3", ci);

					sw.WriteLine(sname + " " + seast + " " + snorth + " " + sangle + " " + swidth + " " + sheight);
				}
				sw.Close();
				// Recording the path is what makes the Save menu entry appear.
				selFileInfo.filepath = sPath;
				bSuccess = true;
			}
			catch (Exception)
			{
			}
			return bSuccess;
		}
        public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Charts");
			dgc.addBool("Show Names", "m_bShowNames", "Toggle names on/off in the view.");
			dgc.addString("Biggest chart", "BiggestChartSize", "Resulting size in pixels of the largest image in the series.");
			Chart.GetMultiProperties(dgc, this);
		}

		/// <summary>
		/// Width and height are maximised independently, so they can come from different charts,
		/// unlike getLargestImage.
		/// </summary>
		public string BiggestChartSize
		{
			
			get
			{
				if (m_Children.Count == 0) {
					return "N/A (No charts)";
				}

				int maxw = int.MinValue;
				int maxh = int.MinValue;
				foreach (Chart chart in m_Children) {
					// The cast applies to w_cm before an integer division, so 5005 cm at 10 cm
					// cells gives 500.
					int dpsw = (int)chart.m_Rectangle.w_cm / chart.m_nCellSize_cm;
					int dpsh = (int)chart.m_Rectangle.h_cm / chart.m_nCellSize_cm;
					if (dpsh > maxh)
						maxh = dpsh;
					if (dpsw > maxw)
						maxw = dpsw;
				}
				return maxw.ToString() + "x" + maxh.ToString() + " (" + EUtil.Format(maxw * maxh) + " pixels)";
			}
		}

		public override void DrawGL(GLParameters Glp)
		{
			// Pushing and popping the polygon attributes around the base drawing keeps polygon
			// state changes made by the children from reaching later drawing.
			eGl.PushAttributes(eGl.AttributeMask.PolygonBit);
			base.DrawGL(Glp);
			eGl.PopAttributes();
		}
		public override void DrawTransparentGL(GLParameters Glp)
		{
			// Names are drawn only for visible children, and only while m_bShowNames is set.
			foreach (Chart child in m_Children)
			{
				if (child.Visible && m_bShowNames)
					child.DrawTransparentGL(Glp);
			}
		}
		/// <summary>
		/// Reads the .cdf format written by savecdf. It returns false only when the file cannot be
		/// opened; malformed lines are skipped.
		/// </summary>
		protected override bool Load()
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			StreamReader fg = EFile.readTextFile(selFileInfo.filepath);
			if (fg == null)
				return false;
			while (!fg.EndOfStream)
			{
				List<string> vStrings = new List<string>(EUtil.SplitString(fg.ReadLine()));
				// Tokens beyond six are folded into the first one, so a label with spaces
				// survives; "Chart A 1 2 3 4 5" keeps "Chart A" as the name.
				while (vStrings.Count > 6) {
					vStrings[0] += " " + vStrings[1];
					vStrings.RemoveAt(1);
				}
				string[] strings = vStrings.ToArray();
				// The header line also has six tokens, but its numeric fields fail to parse, so it
				// is skipped.
				if (strings.Length == 6)
				{
					double east,north,angle,width,height;
					if (
						double.TryParse(strings[1], NumberStyles.Float, ci, out east) &&
						double.TryParse(strings[2], NumberStyles.Float, ci, out north) &&
						double.TryParse(strings[3], NumberStyles.Float, ci, out angle) &&
						double.TryParse(strings[4], NumberStyles.Float, ci, out width) &&
						double.TryParse(strings[5], NumberStyles.Float, ci, out height))
					{
						EVector2D p = new EVector2D(east, north);
						double hw = width * 0.5;
						double hh = height * 0.5;

                        EBoundingBox bbox = new EBoundingBox();
                        bbox.Add(p.x - hw, p.y - hh, 0);
                        bbox.Add(p.x + hw, p.y + hh, 0);
                        // The box is built in metres around the centre and then scaled by 100 into
                        // the centimetre units that savecdf divides back out.
                        bbox.Scale(100);

						Chart chart = new Chart(bbox,strings[0],angle, 0);
						// The parent is set directly because the chart is added straight to
						// m_Children.
						chart.m_Parent = this;
						m_Children.Add(chart);
					}					
				}
			}
			fg.Close();
			return true;
		}
    }
}
