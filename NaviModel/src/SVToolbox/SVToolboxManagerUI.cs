/*
 * Works as a project-tree node that lets the user pick survey blocks, find overlap areas between
 * them under a chosen filter, compute statistics for each overlap, draw outlines, labels and
 * statistics draped below the survey surface, and write a text report. Long work runs as
 * SVTCommandHandler command lists. Their completion callbacks pass UI updates through
 * GlobalSingleton.MF_Invoke and clear IsComputing, and while that flag is set the context menu
 * offers none of this node's commands. The block import pipeline chains five callbacks: import,
 * build surfaces, construct outlines, compute overlaps, compute statistics. These stages share
 * _commandResultContainer and _overlapFinder. Display settings, the filter dictionary and the
 * finder are saved by Serialize, and the survey is found again by its stored name when a project
 * loads.
 */
using Mosst = SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.DBIO.Filtering;
using Alvetro.MGeodesy;
using Alvetro.SVToolbox;
using Alvetro.SVToolbox.GST;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ISvtReportWriter = Alvetro.SVToolbox.GST.ISvtReportWriter;

namespace NaviModel.SVToolbox
{
    public class SVToolboxManagerUI: ENMSelectable
    {
        /// <summary>
        /// Each value is converted with Convert.ToInt32 and passed to SelectStatistics, so the
        /// numeric values (0 for reference line, 1 for cross line) are what the statistics objects
        /// receive.
        /// </summary>
        private enum StatisticsReference : byte
        {
            [Description("Reference Line")]
            ReferenceLine = 0,

            [Description("Cross Line")]
            CrossLine = 1
        }

        /// <summary>
        /// Set to true before background work starts and set back to false inside the completion
        /// callbacks. While it is true, GetContextMenuItems adds only the base items.
        /// </summary>
        private bool IsComputing = false;

        private DBSurvey _dbSurvey = null;
        /// <summary>
        /// Only the survey's name is persisted. Notify uses it after a project load to look up the
        /// DBSurvey object again.
        /// </summary>
        private string _dbSurveyName = null;
        private readonly List<int> _dbSurveyFileIdList = new List<int>();

        /// <summary>
        /// Holds the block outlines and the overlap areas found between them. It is null until
        /// blocks are selected, a project is loaded or an import runs. BlocksSelected and
        /// OverlapsFound read their counts from it.
        /// </summary>
        private OverlapFinder _overlapFinder = null;

        /// <summary>
        /// Wraps the active filter. It is replaced with a new wrapper, never changed in place,
        /// whenever the selection changes.
        /// </summary>
        private NMFilterSettings _filterSelected = null;
        /// <summary>
        /// Keyed by each filter's own FilterName. Its keys fill the filter list in the property
        /// grid.
        /// </summary>
        private Dictionary<string, IOverlapFilter> _filterDictionary = null;

        /// <summary>
        /// The overlaps that are drawn, listed and reported. After finding overlaps or loading a
        /// project it is the finder's own OverlapAreaList.
        /// </summary>
        private List<IOverlapArea> _overlapAreaList = new List<IOverlapArea>();

        /// <summary>
        /// When true, finishing a statistics computation deselects every listed overlap and selects
        /// only the areas just computed.
        /// </summary>
        private bool _showImportedOverlapsOnly = false;


        private bool _showStatistics = false;
        private bool _showFullStatistics = false;

        

        private System.Drawing.Color _overlapAreaColor = Color.Red;
        private int _overlapAreaLineWidth_px = 4;
        /// <summary>
        /// Stored in metres and multiplied by 100 wherever it is subtracted from centimetre
        /// heights. For example, 1.0 m lowers a surface height of 2500 cm to 2400 cm.
        /// </summary>
        private double _drapeOffset_m = 1.0;

        private bool _showOverlapAreasOutlines = true;
        private bool _showOverlapLabels = true;

        private SVTCommandResultContainer _commandResultContainer = null;

        /// <summary>
        /// A change to this value is detected in GetDynamicGrid and then pushed to every overlap's
        /// statistics.
        /// </summary>
        private StatisticsReference _statRef = StatisticsReference.CrossLine;

        /// <summary>
        /// Leaves the survey null. GetLabel then shows the plain title and SelectBlocksOnClick
        /// refuses to run until Notify finds a survey through a deserialized _dbSurveyName.
        /// </summary>
        public SVToolboxManagerUI()
        {
            _filterDictionary = InitializeOverlapFilters();
            // Starts with a separate angle filter built with the same arguments as the
            // dictionary's entry, not with the dictionary's own instance.
            _filterSelected = new NMFilterSettings(new OverlapAngleFilter(90.0, 15.0));
        }

        /// <summary>
        /// The survey must not be null, because GetName is called on it at once to fill
        /// _dbSurveyName.
        /// </summary>
        public SVToolboxManagerUI(DBSurvey survey)
        {
            _filterDictionary = InitializeOverlapFilters();
            _filterSelected = new NMFilterSettings(new OverlapAngleFilter(90.0, 15.0));
            _dbSurvey = survey;
            _dbSurveyName = _dbSurvey.GetName();
        }

        /// <summary>
        /// Builds the two built-in filters and keys each one by its FilterName. If two filters had
        /// the same name, Dictionary.Add would throw an ArgumentException.
        /// </summary>
        private static Dictionary<string, IOverlapFilter> InitializeOverlapFilters()
        {
            Dictionary<string, IOverlapFilter> filterDictionary = new Dictionary<string, IOverlapFilter>();

            IOverlapFilter filterNull = new OverlapNULLFilter();
            filterDictionary.Add(filterNull.FilterName, filterNull);

            IOverlapFilter filterAngle= new OverlapAngleFilter(90.0, 15.0);
            filterDictionary.Add(filterAngle.FilterName, filterAngle);

            return filterDictionary;
        }

        public override string GetLabel()
        {
            if (_dbSurvey == null)
            {
                return "SV Toolbox";
            }

            return "SV Toolbox" + " - " + _dbSurvey.GetName();
        }

        public DBSurvey GetSurvey()
        {
            return _dbSurvey;
        }


        /// <summary>
        /// Bound through the grid's "FilterName" list. The setter ignores names not in the
        /// dictionary, so the previous selection stays in place. A known name gets a fresh
        /// NMFilterSettings, so that filter's own settings show up on the next grid build.
        /// </summary>
        private string FilterName
        {
            set
            {
                IOverlapFilter filter;
                if(_filterDictionary.TryGetValue(value, out filter))
                {
                    _filterSelected = new NMFilterSettings(filter);
                }
            }
            get { return _filterSelected.Filter.FilterName; }
        }

        private bool ShowStatistics
        {
            set
            {
                _showStatistics = value;
            }

            get
            {
                return _showStatistics;
            }
        }

        private bool ShowFullStatistics
        {
            set
            {
                _showFullStatistics = value;
            }

            get
            {
                return _showFullStatistics;
            }
        }

        /// <summary>
        /// Builds this node's property grid. Entries refer to members by name strings, as
        /// nameof(_statRef) shows, so those strings must be updated if the members are renamed.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dynamicEntry selectFilterEntry = dgc.addList("Select Filter", "FilterName", _filterDictionary.Select(x => x.Key).ToList(), "Overlap filter selected.");
            // Refreshes after the filter changes so the grid is rebuilt with the new filter's
            // settings.
            selectFilterEntry.onChanged += Refresh;

            // The filter's settings are added before currentClientObject is set to this manager,
            // so only the entries added after that line bind to this object.
            _filterSelected.GetDynamicGrid(dgc, false);

            dgc.currentClientObject = this;
            dgc.addIntReadOnly("Blocks selected", BlocksSelected, string.Empty, 1.0, "Number of blocks selected.");
            dgc.addIntReadOnly("Overlaps found", OverlapsFound, string.Empty, 1.0, "Number of overlaps found for filter specified.");
            
            dgc.addCategory("Overlaps");
            dgc.addBool("Show overlap label", "ShowOverlapLables", "Show label descriptors fro overlap.");
            dgc.addBool("Show overlap area outlines", "ShowOverlapAreasOutline", "Show area outlines for overlaps found.");
            dgc.addBool("Show imported overlaps only", "ShowImportedOverlapsOnly", "During block import reset display to include new imported overlaps only.");
            dgc.addColor("Overlap area colour", "OverlapAreaColor", "Color of overlap area perimeter.");
            dgc.addInt("Overlap area line width", "OverlapAreaLineWidth_px", "", 1.0, "Line width in pixels of the overlap area perimeter.");
            dgc.addDoubleWithXYUnit("Overlap drape offset", "DrapeOffset_m", 1.0, "Overlap drape offset in meters.");
            
            dgc.addCategory("Statistics");
            dgc.addBool("Show Statistics", "ShowStatistics", "Show overlap statistics if computed.");
            dgc.addBool("Show Full Statistics", "ShowFullStatistics", "Show full or simple statistics in displays.");
            dgc.addEnum("Stat Reference", nameof(_statRef), "Main Line or Cross line reference block for statistics computation.");

            // The check is keyed on this object and a fixed name, so the loop runs only when
            // _statRef has changed since the last grid build. For example, choosing Reference Line
            // gives 0, and every overlap with non-null Statistics receives SelectStatistics(0).
            if (DirtyCheck.begin(this, "StatReferenceSelected").add(_statRef).isDirty())
            {

                int statRefSelected = Convert.ToInt32(_statRef);

                foreach(var overlapArea in _overlapAreaList)
                {
                    if(overlapArea.Statistics != null)
                    {
                        overlapArea.Statistics.SelectStatistics(statRefSelected);
                    }
                }
            }
        }

        private bool ShowOverlapLables
        {
            set
            {
                _showOverlapLabels = value;
            }

            get { return _showOverlapLabels; }
        }

        private bool ShowOverlapAreasOutline
        {
            set
            {
                _showOverlapAreasOutlines = value;
            }

            get { return _showOverlapAreasOutlines; }
        }

        private bool ShowImportedOverlapsOnly
        {
            set { _showImportedOverlapsOnly = value; }
            get { return _showImportedOverlapsOnly; }
        }

        private Color OverlapAreaColor
        {
            set
            {
                _overlapAreaColor = value;
            }
            get { return _overlapAreaColor; }
        }

        private int OverlapAreaLineWidth_px
        {
            set
            {
                _overlapAreaLineWidth_px = value;
            }

            get { return _overlapAreaLineWidth_px; }
        }

        private double DrapeOffset_m
        {
            set
            {
                _drapeOffset_m = value;
            }

            get { return _drapeOffset_m; }
        }

        /// <summary>
        /// The items added here must stay in the same order as the branches in
        /// OnContextMenuCommand, because that method matches items by position. The last two items
        /// appear only once at least one overlap exists.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            if(IsComputing == true)
            {
                return;
            }

            items.Add(new ToolStripSeparator());

            items.Add("Select blocks...");
            items.Add("Find overlaps...");
            items.Add("Compute statistics...");

            if (_overlapAreaList.Count > 0)
            {
                items.Add(new ToolStripSeparator());
                items.Add("Select overlaps...");
                items.Add("Generate report...");
            }
        }

        /// <summary>
        /// The base class handles its own items and returns an index relative to this class's
        /// items. Each branch tests and then decrements, so at most one branch fires. For example,
        /// an index of 3 fails three tests and reaches 0 at "Select overlaps...". The index is
        /// returned reduced by five, which is negative once one of these items has matched.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                SelectBlocksOnClick(false);
            }
            if (nIndex-- == 0)
            {
                FindOverlaps2OnClick();
            }
            if (nIndex-- == 0)
            {
                ComputeStatistics2OnClick();
            }
            if (nIndex-- == 0)
            {
                SelectOverlapsAndComputedStatisticsOnClick();
            }
            if (nIndex-- == 0)
            {
                GenerateReportForSelectOverlapsOnClick();
            }

            return nIndex;
        }

        /// <summary>
        /// Writes the statistics of the selected overlaps to a text file. It returns without a
        /// message if the dialog is cancelled or the chosen directory does not exist. Success is
        /// confirmed by checking that the file exists afterwards, and any exception is shown as an
        /// error dialog.
        /// </summary>
        private void GenerateReportForSelectOverlapsOnClick()
        {
            if(NoOverlapsFoundMessage())
            {
                return;
            }

            string exportPath = GlobalSingleton.DataModel.ExportPath;
            string exportFile = EFile.saveFileDialog("Txt files (*.txt)|*.txt|All files (*.*)|*.*", exportPath, "SvtOverlapStatReportFileName");

            if(string.IsNullOrEmpty(exportFile))
            {
                return;
            }

            string directory = Path.GetDirectoryName(exportFile);

            if(Directory.Exists(directory) == false)
            {
                return;
            }

            try
            {
                ISvtReportWriter writer = new GSTReportWriter(exportFile);

                foreach(var overlapArea in _overlapAreaList)
                {
                    if (overlapArea.IsSelected)
                    {
                        // The statistics are cast with "as", so statistics that are not an
                        // ISvtReportItem reach the writer as null.
                        writer.AppendReportItem(overlapArea.Statistics as Alvetro.SVToolbox.GST.ISvtReportItem);
                    }
                }

                writer.Close();

                if (File.Exists(exportFile))
                {
                    // A return code of 1 means the second button, "Open containing folder", was
                    // pressed.
                    int rc = EMessageBox.Show(exportFile + " saved successfully.", "Overlap report completed", "OK|Open containing folder {folder}");

                    if (rc == 1)
                    {
                        EUtil.OpenFolder(exportFile);
                    }

                }
                else
                {
                    EMessageBox.ShowError("Error saving overlap report. File " + exportFile + " not created.", "Error saving overlap report");
                }


            }
            catch(Exception ex)
            {
                EMessageBox.ShowError("Error saving overlap report " + exportFile + ". " + ex.Message, "Error saving overlap report");
            }
        }

        /// <summary>
        /// Shows the error and returns true when the list is null or empty, so callers simply
        /// return.
        /// </summary>
        private bool NoOverlapsFoundMessage()
        {
            if (_overlapAreaList == null || _overlapAreaList?.Count <= 0)
            {
                EMessageBox.ShowError("No overlap areas found. Please compute overlaps and/or statistics.", "No overlap areas found");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lists overlap labels in a one-column dialog, with the currently selected overlaps
        /// pre-checked. On OK every overlap is deselected and then only the chosen ones are
        /// selected; cancelling leaves the selection unchanged. The chosen values are positions in
        /// _overlapAreaList, so the list must not change while the dialog is open.
        /// </summary>
        private void SelectOverlapsAndComputedStatisticsOnClick()
        {
            if (NoOverlapsFoundMessage())
            {
                return;
            }

            List<string> headings =  new List<string>() { "Overlap name" };
            List<List<string>> rows = new List<List<string>>();

            List<int> selectedIndices = new List<int>();

            int count = 0;

            foreach (var overlap in _overlapAreaList)
            {
                List<string> row = new List<string>()
                {
                    overlap.Label
                };

                rows.Add(row);

                if (overlap.IsSelected == true)
                {
                    selectedIndices.Add(count);
                }

                count++;
            }

            
            string caption = "Select overlaps and computed statistics";
            ListSelectWindow listSelectWindow = new ListSelectWindow(headings, rows, true, caption, 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, selectedIndices);
            listSelectWindow.ShowDialog();

            if (listSelectWindow.DialogResult != DialogResult.OK)
            {
                return;
            }
            

            foreach(var overlap in _overlapAreaList)
            {
                overlap.IsSelected = false;
            }

            foreach (var index in listSelectWindow.selectedIndices)
            {
                _overlapAreaList[index].IsSelected = true;
            }
        }

        /// <summary>
        /// Returns the number of items in the finder, or 0 when there is no finder.
        /// </summary>
        private int BlocksSelected
        {
            get
            {
                if (_overlapFinder == null)
                    return 0;
                return _overlapFinder.OverlapItemsCount;
            }
        }

        /// <summary>
        /// Returns the number of overlap areas in the finder, or 0 when there is no finder.
        /// </summary>
        private int OverlapsFound
        {
            get
            {
                if (_overlapFinder == null)
                    return 0;
                return _overlapFinder.OverlapAreasCount;
            }
        }

        public void ExecuteSelectAllBlocks()
        {
            // Passes false, so, like the menu item, this opens the user's block selection dialog.
            SelectBlocksOnClick(false);
        }

        /// <summary>
        /// Requires a finder with at least one block. It runs a single overlap command with the
        /// current filter on the command handler, and the completion callback then shows the
        /// finder's area list.
        /// </summary>
        private void FindOverlaps2OnClick()
        {
            if (_overlapFinder == null || _overlapFinder?.OverlapItemsCount <= 0)
            {
                EMessageBox.ShowError("Unable to construct overlaps. Please ensure that a number of blocks has been properly selected.", "No overlaps can be detected");
                return;
            }
            IsComputing = true;
          
            var commandList = new List<SVTAbstractCommand>();
            var cmd = new SVTComputeOverlapsCommand("Compute overlaps", _overlapFinder, _filterSelected.Filter);
            commandList.Add(cmd);

            SVTCommandHandler handler = new SVTCommandHandler("Compute overlaps", commandList, (computedSuccessfully, resultList) =>
            {
                int count = 0;

                foreach (SVTComputeOverlapsCommandResult result in resultList)
                {
                    
                      count += result.OverlapAreaResultList.Count;
                   
                }


                GlobalSingleton.MF_Invoke(() =>
                {

                    // The displayed list is replaced with the finder's list, the view is refreshed
                    // and the busy flag is cleared in a single MF_Invoke call.
                    _overlapAreaList = _overlapFinder.OverlapAreaList;

                    Refresh(this);
                    IsComputing = false;

                });
            });

            handler.Execute();
           
        }

        /// <summary>
        /// Uses every area the finder holds. With no finder the list is null, and the next method
        /// shows its error.
        /// </summary>
        private void ComputeStatistics2OnClick()
        {
            var areaList = _overlapFinder?.OverlapAreaList;


            ComputeStatistics2ForOverlapAreas(areaList);
        }

        /// <summary>
        /// Creates one statistics command per area, named after the area's label. This method is
        /// also called from the import pipeline's background callback, so its error dialog goes
        /// through MF_Invoke.
        /// </summary>
        private void ComputeStatistics2ForOverlapAreas(List<IOverlapArea> areaList)
        {
            if (areaList == null || areaList?.Count <= 0)
            {
                GlobalSingleton.MF_Invoke(() =>
                {
                    EMessageBox.ShowError("Unable to compute statistics. No overlaps have been found.", "Unable to compute statistics");
                });

                return;
            }

            IsComputing = true;

            var commandList = new List<SVTAbstractCommand>();
            foreach (var area in areaList)
            {
                var cmd = new SVTComputeGSTStatsCommand("Compute GST Stats for " + area.Label, area);
                commandList.Add(cmd);
            }

            SVTCommandHandler handler = new SVTCommandHandler("Compute GST Stats", commandList, (computedSuccessfully, resultList) =>
            {
                List<IOverlapArea> tmpOverlapAreaResultList = new List<IOverlapArea>();

                // Each result is cast to IOverlapArea, so the command results must be the areas
                // themselves.
                foreach (IOverlapArea overlapArea in resultList)
                {
                    tmpOverlapAreaResultList.Add(overlapArea);
                }


                GlobalSingleton.MF_Invoke(() =>
                {
                    // Deselects every displayed overlap and selects only the areas that were just
                    // computed.
                    if (ShowImportedOverlapsOnly == true)
                    {
                        foreach(var overlapArea in _overlapAreaList)
                        {
                            overlapArea.IsSelected = false;
                        }

                        foreach(IOverlapArea area in resultList)
                        {
                            area.IsSelected = true;
                        }
                    }

                    Refresh(this);
                    IsComputing = false;

                });
            });

            handler.Execute();
        }

        /// <summary>
        /// With true, every DBSurveyFile in the survey is used; with false, the user picks the
        /// blocks and a null result means the dialog was cancelled. A new finder replaces the old
        /// one, and outlines are built asynchronously. _overlapAreaList keeps the previous areas
        /// until overlaps are found again.
        /// </summary>
        private void SelectBlocksOnClick(bool selectAllBlocks)
        {
            if (_dbSurvey == null)
            {
                EMessageBox.ShowError("No survey selected for SV Toolbox processing, please remove " + GetLabel() + " from the project tree and create a new SV Toolbox instance.", "No survey selected");
                return;
            }

            List<DBSurveyFile> blockList = _dbSurvey.getSelectables<DBSurveyFile>();

            if (selectAllBlocks == false)
            {
                blockList = _dbSurvey.getSelectablesFromUser<DBSurveyFile>(_dbSurvey.Label + " - Select blocks for overlap extraction");
            }

            if (blockList == null)
            {
                return;
            }

            IsComputing = true;


            _overlapFinder = new OverlapFinder(_dbSurvey.tree.db, blockList);
            _overlapFinder.ConstructOutlines(i =>
            {

                GlobalSingleton.MF_Invoke(()=>
                {
                    Refresh(this);
                    IsComputing = false;
                });
           
            });
        }
    
        /// <summary>
        /// Pushes the line attributes and widens lines by 1 px when the node is hovered and by
        /// another 1 px when it is selected, so up to +2 px in total. DrawOverlap sets its own
        /// absolute width for outlines. PopAttributes restores the pushed state at the end.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            eGl.PushAttributes(eGl.AttributeMask.LineBit);

            float extraLineWidth = 0;
            if (MouseTouchInfo.isMouseTouched(this))
            {
                extraLineWidth += 1.0f;
            }
            if (IsSelected(this))
            {
                extraLineWidth += 1.0f;
            }
            if (extraLineWidth != 0) eGl.LineWidth(eGl.getLineWidth() + extraLineWidth);


            if (ShowOverlapAreasOutline)
            {
                DrawOverlap(Glp, _overlapAreaList);
            }

            if (ShowOverlapLables)
            {
                DrawOverlapLabels(Glp, _overlapAreaList);
            }

            if (_showStatistics)
            {
                DrawStatistics(Glp, _overlapAreaList);
            }


            eGl.PopAttributes();
        }

        /// <summary>
        /// Draws text only for overlaps that are selected and have statistics. Midpoints are
        /// multiplied by 100 to match the centimetre heights, and the label sits at the surface
        /// height there minus the drape offset. The lambda builds the full or short text when the
        /// label is drawn.
        /// </summary>
        private void DrawStatistics(GLParameters glp, List<IOverlapArea> overlapAreaList)
        {
            foreach (var overlapArea in overlapAreaList)
            {
                if (overlapArea.IsSelected == true && overlapArea.Statistics != null)
                {
                    double z = _dbSurvey.GetFastZInterpolated(overlapArea.MidPoint.x * 100, overlapArea.MidPoint.y * 100) - _drapeOffset_m * 100;

                    EVector3D pLabel = new EVector3D(overlapArea.MidPoint.x * 100, overlapArea.MidPoint.y * 100, z);

                    glp.DrawStringClustered(pLabel, () => overlapArea.Statistics.GetStatistics(_showFullStatistics));
                }
            }
        }

        private void DrawOverlap(GLParameters glp, List<IOverlapArea> overlapAreaList)
        {
            if (overlapAreaList == null)
            {
                return;
            }

            foreach (var overlapArea in overlapAreaList)
            {
                if (overlapArea.IsSelected == true)
                {
                    DrawOverlap(glp, overlapArea);
                }
            }
        }

        /// <summary>
        /// Every ring of OverlapPolygon2D is fed into one line strip, so each vertex joins the next
        /// one across ring boundaries. Vertices are given relative to the camera target. For
        /// example, point (1234.5, 678.9) m becomes (123450, 67890) cm, and with a surface height
        /// of 500 cm and a 1 m offset, z is 400 cm before the target is subtracted.
        /// </summary>
        private void DrawOverlap(GLParameters glp, IOverlapArea overlapArea)
        {
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit);

            EVector3D xyz_cm = glp.Camera.TargetENZ_cm;

            eGl.PushMatrix();

            eGl.glColor(_overlapAreaColor);
            eGl.LineWidth(_overlapAreaLineWidth_px);

            {
                eGl.BeginLineStrip();

                foreach (List<EVector2D> polygon2D in overlapArea.OverlapPolygon2D)
                {
                    foreach (EVector2D p in polygon2D)
                    {
                        double x = p.x * 100; double y = p.y * 100;

                        double z = _dbSurvey.GetFastZInterpolated(x, y) - _drapeOffset_m * 100;

                        eGl.glVertex(x - xyz_cm.x, y - xyz_cm.y, z - xyz_cm.z);
                    }
                }
            }

            eGl.End();

            eGl.PopMatrix();

            eGl.PopAttributes();
        }

        /// <summary>
        /// Places each selected overlap's label at its midpoint, draped the same way as the
        /// statistics text.
        /// </summary>
        private void DrawOverlapLabels(GLParameters glp, List<IOverlapArea> overlapAreaList)
        {
            if (overlapAreaList == null)
            {
                return;
            }

            foreach (var area in overlapAreaList)
            {
                if (area.IsSelected == true)
                {
                    double z = _dbSurvey.GetFastZInterpolated(area.MidPoint.x * 100, area.MidPoint.y * 100) - _drapeOffset_m * 100;

                    EVector3D pLabel = new EVector3D(area.MidPoint.x * 100, area.MidPoint.y * 100, z);

                    glp.DrawStringClustered(pLabel, () => area.Label);
                }
            }
        }

        /// <summary>
        /// Saves and loads the display settings, then the filter settings, then the finder. Loading
        /// must read in the same order. The survey itself is stored only by name.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(ref _dbSurveyName, "SVTDbSurveyName");
            ser.SerializeColor(ref _overlapAreaColor, "SVTOverlapAreaColor", Color.Red);
            ser.SerializeInt(ref _overlapAreaLineWidth_px, "SVTOverlapAreaLineWidth_px", 4);
            ser.SerializeDouble(ref _drapeOffset_m, "SVTDrapeOffset_m", 1.0);
            ser.SerializeBool(ref _showOverlapAreasOutlines, "SVTShowOverlapAreasOutlines", true);
            ser.SerializeBool(ref _showOverlapLabels, "SVTShowOverlapLabels", false);
            ser.SerializeBool(ref _showImportedOverlapsOnly, "SVTShowImportedOverlapsOnly", false);
            ser.SerializeBool(ref _showStatistics, "SVTShowStatistics", true);
            ser.SerializeBool(ref _showFullStatistics, "SVTShowFullStatistics", false);
            ser.SerializeEnum(ref _statRef, "SVTStatReference", StatisticsReference.CrossLine);

            SerializeFilterSettings(ser);

            SerializeOverlapFinder(ser);
        }

        /// <summary>
        /// On load an empty finder is created and then filled, so after loading _overlapFinder is
        /// never null.
        /// </summary>
        private void SerializeOverlapFinder(ESerializer ser)
        { 
            if (ser.IsSaving())
            {
                ser.SerializeSerializable(_overlapFinder, "OverlapFinder");
                return;
            }

            _overlapFinder = new OverlapFinder();
            ser.SerializeSerializable(_overlapFinder, "OverlapFinder");
        }

        /// <summary>
        /// Saves the dictionary as parallel key and value lists plus the selected filter's name. On
        /// load the pairs are rebuilt by index, so both lists must have the same length. An unknown
        /// selected name falls back to the first entry, and an empty dictionary makes that fallback
        /// wrap a null filter.
        /// </summary>
        private void SerializeFilterSettings(ESerializer ser)
        {
            if (ser.IsSaving())
            {
                List<string> keyList = _filterDictionary.Keys.ToList();
                ser.SerializeStringList(ref keyList, "FilterKeyList");

                List<IOverlapFilter> valueList = _filterDictionary.Values.ToList();
                ser.SerializeList(ref valueList, "FilterValueList");

                string fitlerName = _filterSelected.Filter.FilterName;
                ser.SerializeString(ref fitlerName, "SVTOverlapFilterNameSelected");

                return;
            }

            List<string> newKeyList = new List<string>();
            ser.SerializeStringList(ref newKeyList, "FilterKeyList");

            List<IOverlapFilter> newValueList = new List<IOverlapFilter>();
            ser.SerializeList(ref newValueList, "FilterValueList");

            _filterDictionary.Clear();
            for (int i = 0; i < newKeyList.Count; i++)
            {
                _filterDictionary.Add(newKeyList[i], newValueList[i]);
            }

            string newFitlerName = string.Empty;
            ser.SerializeString(ref newFitlerName, "SVTOverlapFilterNameSelected");

            IOverlapFilter filter;
            if (_filterDictionary.TryGetValue(newFitlerName, out filter))
            {
                _filterSelected = new NMFilterSettings(filter);
                return;
            }

            _filterSelected = new NMFilterSettings( _filterDictionary.FirstOrDefault().Value);
        }

        /// <summary>
        /// When a project loads, the survey is looked up by its stored name, and the first match
        /// wins if names repeat. If no survey matches, the method returns and leaves the finder and
        /// list untouched. Otherwise the finder is re-initialized with the survey and the displayed
        /// list points to its areas.
        /// </summary>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
            {
                List<DBSurvey> surveyList = GlobalSingleton.DataModel.getSelectables<DBSurvey>();
                _dbSurvey = surveyList.FirstOrDefault(x => x.GetName() == _dbSurveyName);

                if (_dbSurvey == null)
                {
                    return;
                }

                _overlapFinder?.OnNotifyProjectLoadInitializeSettings(_dbSurvey);

                _overlapAreaList = _overlapFinder?.OverlapAreaList;
            }
        }

        #region New SVT Processing

        /// <summary>
        /// Starts the import pipeline. The three lists are parallel and indexed up to
        /// fileInfoList.Count, so the label and transform lists must be at least that long. If no
        /// geodesy can be obtained, the method returns silently. The container built here carries
        /// options, filters, the survey, the Abort flag and each stage's results through all later
        /// callbacks.
        /// </summary>
        public void ImportBlocksAndPerformSvtProcessing(List<string> blockLabelList,
                                                        List<EFileInfo> fileInfoList,
                                                        List<SourceTransform> sourceTransformList,
                                                        DBSurvey survey)
        {
            SimpleGeodesy geodesy = null;
            try
            {
                // Any exception is ignored here, and the default geodesy is tried instead.
                geodesy = GetDataModel().GetGeodesy();
            }
            catch
            {
            }

            if (geodesy == null)
            {
                try
                {
                    geodesy = SimpleGeodesy.DefaultGeodesy();
                }
                catch
                {
                    return;
                }
            }

            OptionsAction optionsAction = new OptionsAction();
            FilterOption filterOption = new FilterOption();
            filterOption.load();

            ImportOptions importOption = optionsAction.options;
            List<ScanFilterBase> filters = filterOption.filters;


            _commandResultContainer = new SVTCommandResultContainer(importOption, filters, fileInfoList, blockLabelList, survey, geodesy, LogMessageHandler);

            var commandList = new List<SVTAbstractCommand>();

            int fileCount = fileInfoList.Count;
            for (int i = 0; i < fileCount; i++)
            {
                string blockLabel = blockLabelList[i];
                var fileInfo = fileInfoList[i];
                var sourceTransform = sourceTransformList[i];
                var cmd = new SVTImportBlockCommand(blockLabel, fileInfo, importOption, filters, sourceTransform, _commandResultContainer);
                commandList.Add(cmd);
            }

            SVTCommandHandler handler = new SVTCommandHandler("Importing Blocks", commandList, SVTOnImportBlocksCompleted);

            handler.Execute();
        }

        /// <summary>
        /// Stage one callback. An abort or a failure ends the whole chain. The results are cleared
        /// before they are copied in, so a rerun does not add to old results. The next stage is
        /// then started.
        /// </summary>
        private void SVTOnImportBlocksCompleted(bool success, List<object> resultList)
        {
            if (_commandResultContainer.Abort == true)
            {
                return;
            }

            if (success == false)
            {
                return;
            }

            _commandResultContainer.SVTImportBlockCommandResultList.Clear();
            foreach (SVTImportBlockCommandResult result in resultList)
            {
                _commandResultContainer.SVTImportBlockCommandResultList.Add(result);
            }

            ContinueWithBuildingSurfaces(_commandResultContainer);
        }

        /// <summary>
        /// Runs a single surface-building command over the whole container.
        /// </summary>
        private void ContinueWithBuildingSurfaces(SVTCommandResultContainer resultContainer)
        {
            var buildSurfacesCommand = new SVTBuildSurfacesCommand(resultContainer);
            var commandList = new List<SVTAbstractCommand>();
            commandList.Add(buildSurfacesCommand);

            SVTCommandHandler handler = new SVTCommandHandler("Importing Blocks", commandList, ContinueWithFindingPerimetresForImportedBlocks);

            handler.Execute();
        }

        /// <summary>
        /// Stage three. It stores the surface results, then collects the survey files whose labels
        /// belong to this import and gives them to the finder. The finder appends their outlines
        /// and then calls the overlap stage. IsComputing is set here, not at the start of the
        /// import.
        /// </summary>
        private void ContinueWithFindingPerimetresForImportedBlocks(bool success, List<object> resultList)
        {
            if (_commandResultContainer.Abort == true)
            {
                return;
            }

            if (success == false)
            {
                return;
            }

            _commandResultContainer.SVTBuildSurfaceCommandResultList.Clear();

            foreach (SVTBuildSurfacesCommandResult result in resultList)
            {
                _commandResultContainer.SVTBuildSurfaceCommandResultList.Add(result);
            }

            List<DBSurveyFile> surveyFileList2Surf = new List<DBSurveyFile>();
            GlobalSingleton.MF_Invoke(() =>
            {
                Refresh();
                surveyFileList2Surf.AddRange(_commandResultContainer.Survey.getSelectables<DBSurveyFile>().Where(file => _commandResultContainer.BlockLabelList.Contains(file.Label)).ToList());
            });

            IsComputing = true;
            // A finder from an earlier block selection or a load is reused; otherwise an empty one
            // is created for the imported blocks.
            if (_overlapFinder == null)
            {
                _overlapFinder = new OverlapFinder(_commandResultContainer.Survey.tree.db, new List<DBSurveyFile>());
            }
            _overlapFinder.ConstructAndAppendOutlinesFor(surveyFileList2Surf, _filterSelected, ContinueWithFindingOverlapAreasForImportedBlocks);
        }

        /// <summary>
        /// The refresh and the clearing of IsComputing are queued before the abort check, so the
        /// flag is reset even when the chain stops here. The guids of the newly outlined items are
        /// passed to the overlap command.
        /// </summary>
        private void ContinueWithFindingOverlapAreasForImportedBlocks(List<object> resultList)
        {
            GlobalSingleton.MF_Invoke(() =>
            {
                Refresh(this);
                IsComputing = false;
            });

            if (_commandResultContainer.Abort == true)
            {
                return;
            }

            _commandResultContainer.SVTFindPerimeterCommandResultList.Clear();

            var overlapItemGuidList = new List<Guid>();
            foreach (SVTFindPerimeterCommandResult result in resultList)
            {
                _commandResultContainer.SVTFindPerimeterCommandResultList.Add(result);
                overlapItemGuidList.Add(result.OverlapItemGuid);
            }

            var commandList = new List<SVTAbstractCommand>();
            SVTAbstractCommand computeOverlapsCommand = new SVTComputeOverlapsCommand("Compute overlaps", _overlapFinder, _filterSelected.Filter, overlapItemGuidList);
            commandList.Add(computeOverlapsCommand);


            SVTCommandHandler handler = new SVTCommandHandler("Compute overlaps", commandList, ContinueWithComputeStatisticsForFoundOverlaps);

            handler.Execute();
        }

        /// <summary>
        /// Only the first result's area list is sent on. The loop returns after that one item, so
        /// statistics and the ShowImportedOverlapsOnly selection cover just the newly found areas.
        /// IsComputing is cleared here and set again once the statistics start.
        /// </summary>
        private void ContinueWithComputeStatisticsForFoundOverlaps(bool success, List<object> resultList)
        {
            GlobalSingleton.MF_Invoke(() =>
            {
                Refresh(this);
                IsComputing = false;
            });

            if (_commandResultContainer.Abort == true)
            {
                return;
            }

            if (success == false)
            {
                return;
            }

            foreach (SVTComputeOverlapsCommandResult overlapAreas in resultList)
            {
                ComputeStatistics2ForOverlapAreas(overlapAreas.OverlapAreaResultList);
                return;
            }
        }



        /// <summary>
        /// Sends the container's messages to the error log or the normal log, depending on
        /// isErrorMsg.
        /// </summary>
        private void LogMessageHandler(string msg, bool isErrorMsg)
        { 
            if(isErrorMsg)
            {
                GlobalSingleton.LogError(msg);
            }
            else
            {
                GlobalSingleton.LogMessage(msg);
            }
        }

        #endregion
    }
}
