/*
 * Builds the export dialog, fills a ChartExportCommand.Settings object from it and saves that
 * object, and returns DialogResult.OK once the input passes validation. The constructor creates
 * the settings and overlays the values saved in chartexport.ini. It then adds a General page and
 * Asc and Las pages, all driven by AutoControl hosts, on top of the designer-built pages. Values
 * move between the controls and settings through GuiLinker and SerializeControls, and each change
 * runs guiChanged or UpdateUI. Those refresh the tab icons and enabled states from the bExport*
 * flags. buttonOK_Click validates, copies the option objects back, saves the file and closes the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Commands;
using NaviModel.DTM.Exporters;

namespace NaviModel
{
    /// <summary>
    /// A gui for exporing chart
    /// </summary>
    public partial class ShadedReliefExportForm : Form, GuiObject
    {
        /// <summary>
        /// the container which stores the settings for the export process
        /// </summary>
        public ChartExportCommand.Settings settings;
        /// <summary>
        /// Created at runtime by addTab rather than by the designer, so updateTabImages reaches
        /// them through updateTab instead of setting ImageIndex directly.
        /// </summary>
        private TabPage tabPage_Asc;
        private TabPage tabPage_Las;

        /// <summary>
        /// Target box for the Add Tag menu; it stays null until one of the two Add Tag buttons is
        /// clicked and then keeps pointing at the box last chosen.
        /// </summary>
        private TextBox textBokFortags;
        /// <summary>
        /// Palette labels collected by initPaletteList; they are the item list SerializeControls
        /// hands to the palette combo.
        /// </summary>
        private List<string> paletteNames;
        /// <summary>
        /// Tag entries keyed by their display text; Dictionary.Add throws if two data types produce
        /// the same ToString result.
        /// </summary>
        private readonly Dictionary<string, PointsDataTypes> vSoundTags = new Dictionary<string, PointsDataTypes>();
        /// <summary>
        /// One shared popup menu serves both the grid and the points format boxes; textBokFortags
        /// decides which box a click writes to.
        /// </summary>
        private ContextMenuStrip SoundTagMenu = new ContextMenuStrip();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="sExportPath">export folder from file menu command</param>
        /// <param name="caption">the caption of the window (export area or chart)</param>
        /// <param name="mode">used to diferentiate between chart and area</param>
        public ShadedReliefExportForm(string sExportPath, string caption, int mode)
        {
            // Designer controls must exist before the tooltips, settings binding and tab insertion
            // below touch them.
            InitializeComponent();
            ToolTip toolTip1 = new ToolTip();
            toolTip1.SetToolTip(this.buttonBackground, "Click to select background colour");
            toolTip1.SetToolTip(this.buttonTerrainColor, "Click to select terrain colour");

            ShowInTaskbar = false;
            buttonOK.Name = "OK";
            ShowInTaskbar = false;
            Text = caption;
            Icon = Alvetro.Utils.Properties.Resources.exportIcon;


            // setup the CE settings container
            settings = new ChartExportCommand.Settings();
            // Folder, geodesy and unit scheme are set first, so any of them stored in the ini file
            // can override them when Load runs.
            settings.sFolder = sExportPath;
            settings.Geodesy = GlobalSingleton.DataModel.GetGeodesy();
            settings.us = Alvetro.Utils.GlobalUnitScheme.instance;

            // Palette names are collected before loading and binding, because SerializeControls
            // needs them for the palette combo.
            initPaletteList();
            new ESettingsFile().Load(getRecentPath(), settings);

            // The option controls get the nested option objects by reference, and buttonOK_Click
            // copies whatever they hold back into settings.
            contourOptionsControl.co = settings.contourOptions;
            bathyOptionControl1.m_BPO = settings.bathyPlotOptions;
            objOptionControl1.objOpt = settings.objOptions;


            // Reading Handle forces the native tab control to be created before the General page
            // is inserted at index 0; TabPages.Insert on a TabControl without a handle does not
            // reliably put the page at that position.
            IntPtr handle = tabControl1.Handle;

            insertGeneralTabPage_AF(mode);


            // Asc and Las are appended after the designer pages, so with General inserted first
            // they become the last two tabs.
            tabPage_Asc = addTab(settings.ascOptions, "Asc");
            tabPage_Las = addTab(settings.lasOptions, "Las");

            // Index 0 is now the General page, not the designer's Image page.
            tabControl1.SelectedIndex = 0;


            // The list holds at most the one current survey, and only when it is a DBSurvey;
            // otherwise the raster control gets no host and CanExportChartAsRaster later returns
            // false.
            List<DBSurvey> list = new List<DBSurvey>();
            DBSurvey sFromDb = GlobalSingleton.DataModel.GetSurvey() as DBSurvey;
            if (sFromDb != null)
            {
                list.Add(sFromDb);
            }

            if (list.Count > 0)
            {
                var raster_settings = new DBSurveyExportRasterSettings(list, GlobalSingleton.DataModel.GetGeodesy());
                raster_settings.ExportFileNameIsVisible = false;
                autoFormControl1.SetAutoFormHost(raster_settings);
            }

            
            // Icons and controls are brought in line with the loaded settings before change
            // handling is attached, so this first fill does not raise guiChanged.
            updateTabImages();
            GuiLinker.copyToControls(this);
            GuiLinker.initChangeHandling(this, this.guiChanged);

            // One menu entry for each value of the dataTypes enum, each with that value's default
            // extra pair.
            foreach (ChartExportCommand.dataTypes type in Enum.GetValues(typeof(ChartExportCommand.dataTypes)))
            {
                KeyValuePair<string, string> extra = ChartExportCommand.DefaultDataTypesExtra(type);
                PointsDataTypes pt = new PointsDataTypes(type, extra);
                vSoundTags.Add(pt.ToString(), pt);
            }

            foreach (KeyValuePair<string, PointsDataTypes> keyValuePair in vSoundTags)
            {
                // The fourth argument becomes the button's Name, so the tag string, for example
                // "{Easting,2}", is what TagButtonClick later appends.
                SoundTagMenu.Items.Add(new ToolStripButton(keyValuePair.Key, null, this.TagButtonClick, keyValuePair.Value.GetTag()));
            }
            imageFormatComboBox.Items.Add(ImageFormat.Png);
            imageFormatComboBox.Items.Add(ImageFormat.Bmp);
            imageFormatComboBox.Items.Add(ImageFormat.Jpeg);
            imageFormatComboBox.Items.Add(ImageFormat.Tiff);
            // PNG is the fallback; the loop below replaces it only when an item is == to the
            // loaded settings.imageFormat, and the last match wins.
            imageFormatComboBox.SelectedIndex = 0;
            for (int i = 0; i < imageFormatComboBox.Items.Count; i++)
            {
                if (imageFormatComboBox.Items[i] == settings.imageFormat)
                {
                    imageFormatComboBox.SelectedIndex = i;
                }
            }

            // The handler is attached only after the initial selection, so a PNG fallback does not
            // overwrite a loaded format that matched no item.
            imageFormatComboBox.SelectedIndexChanged += imageFormatComboBox_SelectedIndexChanged;

        }
        /// <summary>
        /// Wraps an AutoForm host in a fill-docked AutoControl on a new page at the end of the tab
        /// control; the returned page is kept for updateTab.
        /// </summary>
        public TabPage addTab(AutoForm.Host settings, string name)
        {
            AutoControl ptr = new AutoControl();
            ptr.Dock = DockStyle.Fill;
            ptr.startTimer();
            ptr.setHost(settings);
            TabPage tp = new TabPage(name);
            tp.Controls.Add(ptr);
            tabControl1.TabPages.Add(tp);
            return tp;
        }

        /// <summary>
        /// Index 0 is the green sphere and index 1 the red one in imageList1; Controls[0] is the
        /// AutoControl added by addTab, so the page content is disabled along with the red icon.
        /// </summary>
        private void updateTab(TabPage tp, bool enabled)
        {
            tp.ImageIndex = !enabled ? 1 : 0;
            tp.Controls[0].Enabled = enabled;
        }

        /// <summary>
        /// Inserts a general tab page AutoForm 
        /// </summary>
        public void insertGeneralTabPage_AF(int mode)
        {
            // Stays NaN when no survey is loaded; GS's 0.01 scaling keeps it NaN.
            double cellsize = double.NaN;
            BaseSurvey survey = GlobalSingleton.DataModel.getSurvey(null);
            if (survey != null)
            {
                cellsize = survey.GetCellsize();
            }

            AutoControl af = new AutoControl();
            af.Dock = DockStyle.Fill;
            af.startTimer();
            // The mode argument chooses the GS cell size options: 0 gives chartmode and 1 gives
            // polygonmode.
            af.setHost(new GS(settings, this, cellsize, mode));
            var createdTab = new TabPage("General");
            createdTab.Controls.Add(af);
            // Inserted at index 0, which needs the handle created in the constructor.
            tabControl1.TabPages.Insert(0, createdTab);
        }


        private void imageFormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ImageFormat imageFormat = imageFormatComboBox.SelectedItem as ImageFormat;
            // Ignores a selection that is not an ImageFormat, such as no selection at all.
            if (imageFormat == null) return;
            settings.imageFormat = imageFormat;
        }
        private void TagButtonClick(object sender, EventArgs e)
        {
           ToolStripButton tboolStripButton = sender as ToolStripButton;
            if (tboolStripButton != null)
            {
                // Nothing happens until an Add Tag button has chosen a target box.
                if (textBokFortags != null)
                {
                    // A space separates tags but is not put before the first one, so adding
                    // Easting then Northing gives "{Easting,2} {Northing,2}" when both have Key
                    // "2".
                    if (textBokFortags.Text != "")
                    {
                        textBokFortags.Text += " ";
                    }
                    textBokFortags.Text += tboolStripButton.Name;
                }
            }
        }

        /// <summary>
        /// Reads every control into settings, then writes settings back, so that enabled states
        /// that depend on other values, such as the from and step boxes depending on auto range,
        /// are refreshed.
        /// </summary>
        private void guiChanged(object sender, System.EventArgs e)
        {
            GuiLinker.copyToVariables(this);
            GuiLinker.copyToControls(this);
            updateTabImages();
        }

        /// <summary>
        /// Update the tab images and enable or disables them
        /// </summary>
        public void UpdateUI()
        {
            // Called by GS when its AutoControl reports changed variables, so toggling an export
            // row in General updates the other tabs at once.
            GuiLinker.copyToControls(this);
            updateTabImages();
        }
            
        private void updateTabImages()
        {
            // Red icon for disabled exports and green for enabled ones; these designer pages keep
            // their content enabled, and only Asc and Las also have their controls disabled
            // through updateTab.
            tabPage_Image.ImageIndex = !settings.bExportImage ? 1 : 0;
            tabPage_Grid.ImageIndex = !settings.bExportGrid ? 1 : 0;
            tabPage_Points.ImageIndex = !settings.bExportPoints ? 1 : 0;
            tabPage_Contours.ImageIndex = !settings.bExportContours ? 1 : 0;
            tabPage_Bathy.ImageIndex = !settings.bExportBathyPlot ? 1 : 0;
            tabPage_Obj.ImageIndex = !settings.bExportObj ? 1 : 0;
            tabPage_Raster.ImageIndex = !settings.bExportRaster ? 1 : 0;

            updateTab(tabPage_Asc, settings.bExportAsc);
            updateTab(tabPage_Las, settings.bExportLas);

        }
        private void initPaletteList()
        {
            List<NMPalette> list = GlobalSingleton.DataModel.getPalettes();
            paletteNames = new List<string>();
            foreach (NMPalette i in list)
            {
                paletteNames.Add(i.GetLabel());
            }
        }
        private void setPalette()
        {
            // Resolves the selected palette name to its colour list; run only when controls are
            // read into settings.
            settings.palette = GlobalSingleton.DataModel.getPalette(settings.paletteName).m_Palette.GetOrgColors();
        }
        private string getRecentPath()
        {
            // Load in the constructor and Save on OK use this same path, so the next dialog opens
            // with the last confirmed settings.
            return EUtil.GetProgramDataFolder() + "\\chartexport.ini";
        }
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // An empty format with grid export enabled triggers a prompt; answering No keeps the
            // box empty and the export goes on with an empty format.
            if (settings.bExportGrid && string.IsNullOrEmpty(textBoxGridSpecialFormat.Text))
            {
                if (EMessageBox.Show("No grid export format defined. Use default format?", "Use Default Grid Export Format", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    textBoxGridSpecialFormat.Text = "{Easting,2} {Northing,2} {Depth,2}";
                }
            }

            if (settings.bExportPoints && string.IsNullOrEmpty(textBoxPointsSpecialFormat.Text))
            {
                if (EMessageBox.Show("No point export format defined. Use default format?", "Use Default Points Export Format", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    textBoxPointsSpecialFormat.Text = "{Easting,2} {Northing,2} {Depth,2}";
                }
            }

            // A non-null return is the control whose input failed to parse; the dialog stays open
            // with focus on that control and nothing is saved.
            Control control = GuiLinker.copyToVariables(this);
            if (control != null)
            {
                System.Media.SystemSounds.Exclamation.Play();
                EMessageBox.Show("Input is not valid!", "Invalid Input");
                control.Focus();
                control.Select();
                return;
            }

            // The option controls may hold new objects by now, so settings takes them back before
            // saving.
            settings.contourOptions = contourOptionsControl.co;
            settings.bathyPlotOptions = bathyOptionControl1.m_BPO;
            settings.objOptions = objOptionControl1.objOpt;

            // persist export setting for raster export
            if (CanExportChartAsRaster())
            {
                // The raster host is persisted through its own PersistExportSettings as well as
                // being stored in settings.
                settings.rasterExportSettings = autoFormControl1.GetAutoFormHost<DBSurveyExportRasterSettings>();
                settings.rasterExportSettings.PersistExportSettings();
            }
            new ESettingsFile().Save(getRecentPath(), settings);
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// True only when the constructor gave the raster control a host, that is when the current
        /// survey is a DBSurvey.
        /// </summary>
        private bool CanExportChartAsRaster()
        {
            return autoFormControl1.GetAutoFormHost<DBSurveyExportRasterSettings>() != null;

        }

        /// <summary>
        /// this method is used to assign data to the ExportSettings 
        /// </summary>
        /// <param name="g">the GuiLinker</param>
        public void SerializeControls(GuiLinker g)
        {
            // Each binding's last argument is the enabled condition; the colour radios are enabled
            // only while Image export is on.
            g.Radio(ref settings.colorMode, colorGroupBox, settings.bExportImage);
            g.Color(ref settings.terraincolor, textTerrainColor, buttonTerrainColor, settings.bExportImage && radioSolid.Checked);
            g.Combo(ref settings.paletteName, paletteNames, paletteComboBox, settings.bExportImage && radioDepth.Checked);
            g.Check(ref settings.autoRange, checkAutoRange, settings.bExportImage && radioDepth.Checked);
            // From and step are enabled only with Image on, Palette mode chosen and auto range
            // off; with auto range checked they are greyed out.
            g.DoubleWithXYUnit(ref settings.from_m,  textFrom, settings.bExportImage && radioDepth.Checked && !settings.autoRange);
            g.DoubleWithXYUnit(ref settings.step_m, textStep, settings.bExportImage && radioDepth.Checked && !settings.autoRange);
            g.Check(ref settings.fadeColors, checkFade, settings.bExportImage && radioDepth.Checked);
            // When g.toControls is false, settings.paletteName has just been read from the combo,
            // so the colour list is refreshed to match.
            if (!g.toControls)
            {
                setPalette();
            }
            g.Color(ref settings.backgroundcolor, textBackground, buttonBackground, settings.bExportImage);
            g.Check( ref settings.lightSettings.m_bLightEnabled, checkLightEnabled, settings.bExportImage);
            g.Double(ref settings.lightSettings.m_dLightAzimuth_deg, "deg", 1, textLightAzimuth, settings.bExportImage && checkLightEnabled.Checked);
            g.Double(ref settings.lightSettings.m_dLightHeight_deg, "deg", 1, textLightHeight, settings.bExportImage && checkLightEnabled.Checked);
            g.Double(ref settings.lightSettings.m_dSpecularIntensity_pct, "%", 1, textLightShininess, settings.bExportImage && checkLightEnabled.Checked);
            // The box labelled Brightness is bound to the specular opening and the box labelled
            // Shade to the diffuse range.
            g.Double(ref settings.lightSettings.m_dSpecularOpening_deg, "deg", 1, textLightBrightness, settings.bExportImage && checkLightEnabled.Checked);
            // The diffuse range is passed through a local copy and written back afterwards, so the
            // value reaches lightSettings whichever way the binding runs.
            double m_dDiffuseRange_deg = settings.lightSettings.m_dDiffuseRange_deg;
            g.Double(ref m_dDiffuseRange_deg, "deg", 1, textLightShade, settings.bExportImage && checkLightEnabled.Checked);
            settings.lightSettings.m_dDiffuseRange_deg = m_dDiffuseRange_deg;
            
            // EnableFollowing sets the enabled state for the bindings after it; the Add Tag
            // buttons are not bound, so they are enabled directly.
            g.EnableFollowing(settings.bExportGrid);
            g.Check(ref settings.bFlipGrid, gridFlipCheckBox);
            g.String(ref settings.sExportGridExtraInfo, textBoxGridSpecialFormat);
            buttonGridAddTag.Enabled = settings.bExportGrid;

            g.EnableFollowing(settings.bExportPoints);
            g.Check(ref settings.bFlipPoints, pointsFlipCheckBox);
            g.Check(ref settings.bAcceptedPoints, checkBoxAccepted);
            g.Check(ref settings.bDeletedPoints, checkBoxDeleted);
            g.Check(ref settings.bFilteredPoints, checkBoxFiltered);
            g.String(ref settings.sExportRawExtraInfo, textBoxPointsSpecialFormat);
            buttonPointsAddTag.Enabled = settings.bExportPoints;

            g.EnableFollowing(settings.bExportContours);
            g.Object(contourOptionsControl);

            g.EnableFollowing(settings.bExportBathyPlot);
            g.Object(bathyOptionControl1);

            g.EnableFollowing(settings.bExportObj);
            g.Object(objOptionControl1);

            g.EnableFollowing(settings.bExportRaster);
            g.Object(autoFormControl1);
        }

        private void openColorDialog(ColorDialog cd, TextBox targetText, Button targetButton)
        {
            // Cancelling the dialog changes neither the button colour nor the text.
            if (cd.ShowDialog() == DialogResult.OK)
            {
                targetButton.BackColor = cd.Color;
                int tmpColor = cd.Color.ToArgb();
                // The text box gets the formatted ARGB value, so the next read into settings picks
                // up the new colour.
                targetText.Text = EUtil.FormatColor(tmpColor);
            }
        }
        private void buttonTerrainColor_Click(object sender, EventArgs e)
        {
            openColorDialog(colorDialogTerrain, textTerrainColor, buttonTerrainColor);
        }
        private void buttonBackground_Click(object sender, EventArgs e)
        {
            openColorDialog(colorDialogBackground, textBackground, buttonBackground);
        }
        private void updateColor(TextBox tb, Button button, ref int variable)
        {
            EUtil.ParseColor(tb.Text, ref variable);
            textTerrainColor.Text = EUtil.FormatColor(variable);
            // -16777216 is 0xFF000000; ORing it in forces alpha to 255, so a parsed RGB value
            // always paints opaque.
            buttonTerrainColor.BackColor = Color.FromArgb(-16777216 | variable);
        }

        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
        }

        private void buttonPointsAddTag_Click(object sender, EventArgs e)
        {
            Button senderAsButton = sender as Button;
            if (senderAsButton != null)
            {
                // Points the shared menu at this box, then opens it at the button's right edge.
                textBokFortags = textBoxPointsSpecialFormat;
                SoundTagMenu.Show(senderAsButton, senderAsButton.Width, 0);
            }
        }

        private void buttonGridAddTag_Click(object sender, EventArgs e)
        {
            Button senderAsButton = sender as Button;
            if (senderAsButton != null)
            {
                // Same as the points handler, but tags go into the grid format box.
                textBokFortags = textBoxGridSpecialFormat;
                SoundTagMenu.Show(senderAsButton, senderAsButton.Width, 0);
            }
        }

        /// <summary>
        /// AutoForm host for the General page: cell size mode, export folder and one toggle and
        /// file name row for each export type.
        /// </summary>
        private class GS : AutoForm.Host
        {
            private readonly ChartExportCommand.Settings settings;
            private readonly ShadedReliefExportForm f;

            /// <summary>
            /// Stored in metres from the centimetre argument; it is GS's own copy, so edits in the
            /// DTM field do not reach settings.
            /// </summary>
            private double dtmcellsize_m;

            /* management of the series of radio buttons */
            abstract class Mode
            {
                /// <summary>
                /// Index into cellsizemodes for the radio; ExportGui writes the chosen name back to
                /// settings.cellsizemode.
                /// </summary>
                protected int icellsizemode;
                protected string[] cellsizemodes;
                protected ChartExportCommand.Settings settings;

                protected Mode(ChartExportCommand.Settings settings, string[] cellsizemodes)
                {
                    this.settings = settings;
                    this.cellsizemodes = cellsizemodes;
                    icellsizemode = getcellsizemodeindex(settings.cellsizemode);
                }

                private int getcellsizemodeindex(string cellsizemode)
                {
                    // A stored mode missing from this list falls back to index 0; for example,
                    // "Chart" saved in chart mode and reopened in polygon mode becomes "DTM".
                    for (int i = 0; i < cellsizemodes.Length; i++) { if (cellsizemodes[i] == cellsizemode) return i; }
                    return 0;
                }

                public abstract void ExportGui(AutoControl.Handler v);

            }

            private class chartmode : Mode
            {
                public chartmode(ChartExportCommand.Settings settings) : base(settings, new string[] { "Chart", "DTM", "Custom" }) { }

                public override void ExportGui(AutoControl.Handler v)
                {
                    // Chart mode lets the user choose between chart-aligned and north-up gridding
                    // and offers all three cell size sources.
                    v.RadioBool("Gridding", ref settings.northup, "Chart aligned|North up", false, true, null);
                    v.Radio("Cell size", ref icellsizemode, cellsizemodes);
                    settings.cellsizemode = cellsizemodes[icellsizemode];
                }

            }
            private class polygonmode : Mode
            {
                public polygonmode(ChartExportCommand.Settings settings) : base(settings, new string[] { "DTM", "Custom" }) { }

                public override void ExportGui(AutoControl.Handler v)
                {
                    // Polygon mode only displays north-up as fixed text and leaves
                    // settings.northup as it is.
                    v.String("Gridding", "North up");
                    v.Radio("Cell size", ref icellsizemode, cellsizemodes);
                    settings.cellsizemode = cellsizemodes[icellsizemode];
                }

            }

            private readonly ExportFolderUI folder = new ExportFolderUI();
            private Mode mode;

            public GS(ChartExportCommand.Settings settings, ShadedReliefExportForm f, double dtmcellsize_cm, int mode)
            {
                this.settings = settings;
                this.f = f;
                dtmcellsize_m = dtmcellsize_cm * 0.01;
                // Only 0 and 1 assign a mode; any other value leaves mode null.
                if (mode == 0) this.mode = new chartmode(settings);
                if (mode == 1) this.mode = new polygonmode(settings);
            }

            /// <summary>
            /// Runs on every AutoControl pass; the cell size field shown depends on the mode name
            /// chosen just above it in this same pass.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                mode.ExportGui(v);

                // Chart mode shows no value field.
                if (settings.cellsizemode == "DTM")
                {
                    v.DoubleWithXYUnit("", ref dtmcellsize_m);
                }
                else if (settings.cellsizemode == "Custom")
                {
                    v.DoubleWithXYUnit("", ref settings.customcellsize_m);
                }

                v.Separator("K1");

                folder.ExposeGui(v);

                v.Separator("K2");

                // Width of the extension label column shared by every row below.
                int tabwidth = 8;

                // Each row's toggle writes a bExport flag, and its file name box is enabled only
                // while that flag is true.
                v.JekRow("Image")
                    .toggle(ref settings.bExportImage, true)
                    .text(ref settings.sImageName, settings.bExportImage).label(".tif,.png", tabwidth);

                v.JekRow("Grid")
                   .toggle(ref settings.bExportGrid, true)
                    .text(ref settings.sGridName, settings.bExportGrid).label(".xyz", tabwidth);

                v.JekRow("Points")
                    .toggle(ref settings.bExportPoints, true)
                    .text(ref settings.sPointsName, settings.bExportPoints).label(".xyz", tabwidth);

                v.JekRow("Contours")
                    .toggle(ref settings.bExportContours, true)
                    .text(ref settings.sContoursName, settings.bExportContours).label(".dxf+.nmc", tabwidth);

                v.JekRow("Bathy")
                   .toggle(ref settings.bExportBathyPlot, true)
                   .text(ref settings.sBathyPlotName, settings.bExportBathyPlot).label(".bpl", tabwidth);

                v.JekRow("Wavefront obj")
                   .toggle(ref settings.bExportObj, true)
                   .text(ref settings.sObjName, settings.bExportObj).label(".obj", tabwidth);

                v.JekRow("Raster")
                   .toggle(ref settings.bExportRaster, true)
                   .text(ref settings.sExportRasterName, settings.bExportRaster).label(".tif", tabwidth);

                v.JekRow("Asc")
                   .toggle(ref settings.bExportAsc, true)
                   .text(ref settings.sAscName, settings.bExportAsc).label(".asc", tabwidth);

                v.JekRow("Las")
                   .toggle(ref settings.bExportLas, true)
                   .text(ref settings.sLasName, settings.bExportLas).label(".las", tabwidth);

                // Copied again on every pass, so settings.sFolder follows the folder UI after each
                // edit.
                settings.sFolder = folder.getFolder();

                if (v.varsChanged()) { f.UpdateUI(); }
            }

        }
        /// <summary>
        /// One Add Tag menu entry: ToString gives the menu caption and GetTag gives the text
        /// inserted into a format box.
        /// </summary>
        public class PointsDataTypes
        {
            readonly ChartExportCommand.dataTypes m_Type;
            readonly KeyValuePair<string, string> m_Extra;
            public PointsDataTypes(ChartExportCommand.dataTypes type, KeyValuePair<string, string> extra)
            {
                m_Type = type;
                m_Extra = extra;
            }
            public override string ToString()
            {
                string retVal = m_Type.ToString();

                // The extra pair is shown only when its Value is non-empty; for example Key "k"
                // and Value "v" give "Type (k v)".
                if (!string.IsNullOrEmpty(m_Extra.Value))
                {
                    retVal += " (" + m_Extra.Key + " " + m_Extra.Value + ")";
                }
                return retVal;
            }
            public string GetTag()
            {
                string retVal = "{" + m_Type.ToString();
                // The Key alone goes into the tag, so Key "2" gives "{Easting,2}", which matches
                // the default format used in buttonOK_Click.
                if (!string.IsNullOrEmpty(m_Extra.Key))
                {
                    retVal += "," + m_Extra.Key;
                }
                retVal += "}";
                return retVal;
            }
            /// <summary>
            /// Same layout as GetTag(), but the caller's string replaces the type name.
            /// </summary>
            public string GetTag(string s)
            {
                string retVal = "{" + s;
                if (!string.IsNullOrEmpty(m_Extra.Key))
                {
                    retVal += "," + m_Extra.Key;
                }
                retVal += "}";
                return retVal;
            }
        }
    }
}
