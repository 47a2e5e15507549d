/*
 * Stores and restores a pipe line object, builds its right-click menu and runs the commands behind
 * that menu. Serialize writes tuning values, edit records, creation-info lists, per-profile centre
 * points and the scan profile set GUID, and reads them back through the same calls.
 * GetContextMenuItems adds entries in a fixed order and OnContextMenuCommand walks the clicked
 * index down through that same order, so the two must change together; both ask MissingFlags so
 * the optional flag entries appear and are counted alike. The QC submenu saves and reloads sets of
 * pipe graph windows as .pws text files in a program-data folder. Diameter editing round-trips
 * through a KP-versus-diameter text file that is applied as a step function over the pipe points.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using NaviModel.CrossProfileAnalyzers;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        public override void Serialize(ESerializer ser)
        {
            // The feature check runs only when saving, and returning here also skips
            // base.Serialize, so nothing of this object is written; loading always goes ahead.
            if (ser.IsSaving() && !DataModel.CheckProgramFeature(false, DataModel.programFeatures.SaveProject))
            {
                GlobalSingleton.LogMessage("Pipe object not saved! Pipes can't be saved without dongle.");
                return;
            }

            base.Serialize(ser);

            // Each call reads on load and writes on save under the given key, so these key strings
            // tie the fields to stored projects.
            ser.SerializeDouble(ref m_dMaxPipetrackerDistance_m, "MaxPipetrackerDist");
            ser.SerializeDouble(ref m_dFuzzFactor, "FuzzFactor");
            ser.SerializeSerializable(userEdits, "ManualEdits");
            ser.SerializeStringList(ref ScanPipeCreationInfo, "ScanPipeCreationInfo");

            ser.SerializeStringList(ref CreationInfoLO, "FlagCreationInfoLO");
            ser.SerializeStringList(ref CreationInfoLI, "FlagCreationInfoLI");
            ser.SerializeStringList(ref CreationInfoRI, "FlagCreationInfoRI");
            ser.SerializeStringList(ref CreationInfoRO, "FlagCreationInfoRO");

            // Centre points are written only when every entry has one; a single null entry drops
            // the whole list.
            if(m_PipeInformation != null && ser.IsSaving())
            {
                if(m_PipeInformation.All(x => x.m_ScanProfileCenterPoint!=null))
                {
                    List<string> strList = m_PipeInformation.Select(x => x.m_ScanProfileCenterPoint.ToString()).ToList();
                    ser.SerializeStringList(ref strList, "CrossprofileCenterPoint");
                }
            }
            // The GUID is written only when a scan profile set is attached. On load the stored
            // GUID is read only when no set is attached; otherwise the attached set's own GUID is
            // used and the stored key is not read.
            if(ser.IsSaving() && m_ScanProfileSet != null) ser.SerializeString(ref m_sScanProfileSetGUID, "ScanProfileSetGUID");
            if (ser.IsLoading())
            {
                if(m_ScanProfileSet == null)
                {
                    ser.SerializeString(ref m_sScanProfileSetGUID, "ScanProfileSetGUID");
                }
                else
                {
                    m_sScanProfileSetGUID = m_ScanProfileSet.GetGUID();
                }
                    

                List<string> strList = new List<string>();
                ser.SerializeStringList(ref strList, "CrossprofileCenterPoint");
                
                // Strings are matched to pipe information entries purely by position, so the i-th
                // stored point goes to m_PipeInformation[i], which must already exist.
                for(int i = 0; i < strList.Count; i++)
                {
                    m_PipeInformation[i].m_ScanProfileCenterPoint = new EVector3D(strList[i]);
                }
            }
        }

        /// <summary>
        /// Separators take no index in OnContextMenuCommand, but the "QC Windows" submenu takes
        /// one, so any entry added or moved here needs the same change in the countdown there.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Alternate Pipe Diameter...");
            items.Add("Edit Pipe Diameter...");
            items.Add("Recalculate");
            items.Add("New Digitized Pipe Line");
            // MissingFlags picks the variant: All gives only "Add sideflags"; Some gives "Add
            // missing sideflags" plus the show/hide entry; any other value gives only the
            // show/hide entry.
            missing m = MissingFlags();
            if (m == missing.All)
                items.Add("Add sideflags");
            else
            {
                if (m == missing.Some)
                    items.Add("Add missing sideflags");
                items.Add("Show/Hide all flags");
            }
            items.Add("Add trench flags");
            items.Add("Add user defined flags");
            items.Add("Set range");
            items.Add("Remove small spikes");
            items.Add("Create digitized line along pipe and flags");

            items.Add(new System.Windows.Forms.ToolStripSeparator());

            items.Add("Apply Burial Status from Events");

            items.Add(CreateFreespanEvents.task + "...");
            items.Add(CreateBurialEvents.task + "...");

            items.Add(new System.Windows.Forms.ToolStripSeparator());

            items.Add("Export free spans/burials");
            items.Add("Export...");

            items.Add(new System.Windows.Forms.ToolStripSeparator());

            // The submenu's entries come from getQCItems and clicks on them go to onQCItemClick,
            // not to OnContextMenuCommand.
            addSubMenu("QC Windows", items, getQCItems, onQCItemClick);

            items.Add(new System.Windows.Forms.ToolStripSeparator());

            items.Add("Select Range");

            items.Add(new System.Windows.Forms.ToolStripSeparator());

            items.Add("Apply OK");
            items.Add("Apply NA");
            items.Add("Apply Covered");
            items.Add("Apply Exposed");
        }
        /// <summary>
        /// The "-" entries are not counted by onQCItemClick, which treats four fixed entries and
        /// then each listed file in turn.
        /// </summary>
        private void getQCItems(List<string> v)
        {
            v.Add("Pipe Listing Window");
            v.Add("-");
            v.Add("New Pipe Graphs View");
            v.Add("Save window set...");
            v.Add("Open window set folder");
            // File names appear in directory-listing order; onWindowSetClick lists the folder
            // again and indexes into it, so a submenu position picks the right file only while the
            // folder contents stay the same.
            string[] fn = getWindowSetFiles();
            if (fn != null && fn.Length > 0)
            {
                v.Add("-");
                foreach (string f in fn)
                {
                    string ft = System.IO.Path.GetFileName(f);
                    v.Add(ft);
                }
            }
        }
        /// <summary>
        /// Any exception, such as a folder that does not exist yet, gives null, and getQCItems then
        /// adds no file entries.
        /// </summary>
        string[] getWindowSetFiles()
        {
            try
            {
                return System.IO.Directory.GetFiles(getWindowSetFolder(), "*.pws");
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Each check compares and then decrements, so 0 is the listing window, 1 the graphs view,
        /// 2 save and 3 open folder. After four checks i has dropped by four, so a click on index 6
        /// reaches onWindowSetClick as 2, the third .pws file; indices 0 to 3 end negative and load
        /// nothing.
        /// </summary>
        private void onQCItemClick(int i)
        {
            if (i-- == 0)
                pnPipeListingWindow();
            if (i-- == 0)
                PipeGraphsNode.onPipeGraphsView(this);
            if (i-- == 0)
                onSaveWindowSet();
            if (i-- == 0)
                onOpenWindowSetFolder();
            if (i >= 0)
                onWindowSetClick(i);
        }
        private void onOpenWindowSetFolder()
        {
            Alvetro.Utils.EUtil.OpenFolder(getWindowSetFolder());
        }
        /// <summary>
        /// onSaveWindowSet creates this folder before saving; getWindowSetFiles tolerates its
        /// absence.
        /// </summary>
        private string getWindowSetFolder()
        {
            return Alvetro.Utils.EUtil.GetProgramDataFolder() + "\\PipeWindowSets";
        }
        /// <summary>
        /// Replaces every existing pipe graph window with those in the chosen file. Lines are
        /// trimmed first, so the tab written before "Graph" does not matter. A "Window " line
        /// creates a node, each later "Graph " line is attached to the most recent node, "Graph "
        /// lines before any window are ignored, and other lines are skipped.
        /// </summary>
        private void onWindowSetClick(int i)
        {
            Views wins = GlobalSingleton.DataModel.GetViews();

            foreach (PipeGraphsNode pgn in wins.getSelectables<PipeGraphsNode>()) 
                wins.RemoveChild(pgn, ESelectable.RemoveEvents.ACTIVATE_OTHER);

            string f = System.IO.Directory.GetFiles(getWindowSetFolder(), "*.pws")[i];
            PipeGraphsNode cpgn = null;
            System.IO.StreamReader r = new System.IO.StreamReader(f);
            while(true)
            {
                var l = r.ReadLine();
                if (l == null)
                    break;
                l = l.Trim();

                if (l.StartsWith("Window "))
                {
                    // The window is built from the saved text and also receives this pipe.
                    cpgn = PipeGraphsNode.fromSaveString(l.Substring("Window ".Length),this);
                    wins.AddChild(cpgn);
                }
                else if (l.StartsWith("Graph "))
                {
                    if (cpgn != null)
                    {
                        var g = PipeGraphLine.fromSaveString(l.Substring("Graph ".Length));
                        cpgn.AddChild(g);
                    }
                }
            }
            r.Close();
            GlobalSingleton.DataModel.GetViews().Refresh();
        }
        /// <summary>
        /// Collects pipe graph windows from the whole data model, not only those of this pipe. It
        /// writes one "Window " line per window followed by a tab-indented "Graph " line per graph
        /// line, which is the format onWindowSetClick reads back. A cancelled dialog returns null
        /// and nothing is written.
        /// </summary>
        private void onSaveWindowSet()
        {
            List<PipeGraphsNode> wins = GetDataModel().getSelectables<PipeGraphsNode>();
            if (wins.Count==0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No pipe graph windows in project.", "Save Window Set");
                return;
            }

            string folder = getWindowSetFolder();
            System.IO.Directory.CreateDirectory(folder);
            string f = Alvetro.Utils.EFile.saveFileDialog("Pipe Window Sets|*.pws", folder);
            if (f == null)
                return;

            StreamWriter s = Alvetro.Utils.EFile.writeFile(f);
            foreach(var pgn in wins)
            {
                s.WriteLine("Window " + pgn.toSaveString());
                foreach(var g in pgn.getSelectables<PipeGraphLine>())
                {
                    s.WriteLine("\tGraph " + g.toSaveString());
                }
            }
            s.Close();            
        }
        /// <summary>
        /// The base class consumes its own entries first and returns the remaining index; this
        /// method then counts down through its entries in the GetContextMenuItems order and returns
        /// what is left for any derived class. Example: a remaining 0 is "Alternate Pipe Diameter",
        /// and 4 is "Add sideflags" when MissingFlags returns All.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                onAlternatePipeDiameter();
            if (nIndex-- == 0)
                onEditPipeDiameter();
            if (nIndex-- == 0)
                onRecalculate();
            if (nIndex-- == 0)
                onNewDigitizedPipeline();
            // This must give the same value as when the menu was built, or the indices after this
            // point would not match the displayed entries.
            missing m = MissingFlags();
            if (m == missing.All)
            {
                if (nIndex-- == 0) onAddSideFlags();
            }
            else
            {
                if (m == missing.Some)
                {
                    if (nIndex-- == 0)
                        if (m == missing.Some) AddMissingFlags();
                }
                // XOR flips each child's visibility on its own, so a mix of visible and hidden
                // flags stays mixed but inverted.
                if (nIndex-- == 0)
                    getSelectables<ENMSelectable>().ForEach(x => x.m_bVisible ^= true);
            }
            if (nIndex-- == 0)
                onAddTrenchFlags();
            if (nIndex-- == 0)
                onAddUserDefinedFlags();
            if (nIndex-- == 0)
                onSetKpRange();
            if (nIndex-- == 0)
                onFixSmallSpikes();
            if (nIndex-- == 0)
                onCreateDigitizedLineForPipeAndFlag();
            // The separators added before these entries in the menu take no index, so the
            // countdown continues without a step here.
            if (nIndex-- == 0)
                onApplyBurialFromEvents();
            if (nIndex-- == 0)
                CreateFreespanEvents.onFindFreespans(this);
            if (nIndex-- == 0)
                CreateBurialEvents.onFindBurials(this);
            if (nIndex-- == 0)
                onExportFreespansBurials();
            if (nIndex-- == 0)
                onExport();

            // Skips the index held by the "QC Windows" submenu entry.
            nIndex--;
            if (nIndex-- == 0)
                onSelectRange();

            // The status and burial commands cover the whole pipe KP range unless a marked area
            // exists; then only its start and end KP.
            double kpStart = m_minKP;
            double kpEnd = m_maxKP;
            if (m_MarkedArea != null)
            {
                kpStart = m_MarkedArea.m_dStartKP;
                kpEnd = m_MarkedArea.m_dEndKP;
            }
            if (nIndex-- == 0)
                onApplyStatus("OK", kpStart, kpEnd);
            if (nIndex-- == 0)
                onApplyStatus("NA", kpStart, kpEnd);
            if (nIndex-- == 0)
                onApplyBurial("Covered", kpStart, kpEnd);
            if (nIndex-- == 0)
                onApplyBurial("Exposed", kpStart, kpEnd);

            return nIndex;
        }
        /// <summary>
        /// Button 0 merges with existing lines, 1 keeps them, and a negative result cancels. When
        /// merging, the top-of-pipe line and each flag line are combined with existing digitized
        /// lines of the same type, and the lines they replace are removed only after all new lines
        /// have been added.
        /// </summary>
        private void onCreateDigitizedLineForPipeAndFlag()
        {
            int ret = Alvetro.Utils.EMessageBox.Show("Merge with already existing Lines?", "Merge", "Merge with existing lines|Keep existing lines", Alvetro.Utils.MessageIcon.Question);
            if (ret < 0)
            {
                return;
            }
            List<EDigitizedLine> toRemove = new List<EDigitizedLine>();

            LinesManager lm = GetDataModel().GetDigitizedLineManager();
            EDigitizedLine l = new EDigitizedLine(EDigitizedLine.Types.Pipe, getTopOfPipeLine_cm());
            if (ret == 0)
            {
                l = ExtendLine(l, getDigitizedLinesInRange(m_minKP, m_maxKP), EDigitizedLine.Types.Pipe, ref toRemove);
            }
            lm.AddChild(l);

            IEnumerable<EFlagLine> flagLines = m_Children.OfType<EFlagLine>();
            foreach (var f in flagLines)
            {
                EDigitizedLine l2 = new EDigitizedLine(f.m_type, f.m_vPointList_cm);
                if (ret == 0)
                {
                    l2 = ExtendLine(l2, getDigitizedLinesInRange(m_minKP, m_maxKP), f.m_type, ref toRemove);
                }
                lm.AddChild(l2);
            }

            if (ret == 0)
            {
                foreach (var l3 in toRemove)
                {
                    lm.RemoveChild(l3, ESelectable.RemoveEvents.ACTIVATE_OTHER);
                }
            }
            Refresh(lm);
        }
        /// <summary>
        /// Lowers each z by half the local diameter in cm; for example, z 1200 with a diameter of
        /// 40 becomes 1180.
        /// </summary>
        List<EVector3D> getTopOfPipeLine_cm()
        {
            List<EVector3D> pipeline = Alvetro.Common.MGeometry.Geometry.scale(m_vPoints_cm, 1);
            for (int i = 0; i < pipeline.Count; i++)
            {
                pipeline[i].z -= getPipeDiameterAt_cm(i) / 2;
            }
            return pipeline;

        }
        /// <summary>
        /// Lines of lineType that lie fully inside the new line's KP range are queued for removal.
        /// Partly overlapping lines give up their points outside the range: points before it are
        /// inserted at the front in KP order, then the new line's points, then points after it;
        /// those lines are queued too. Example: new line KP 2–5 and an existing line with points at
        /// KP 1, 1.5, 2.5 and 3 give [p1, p1.5, new points]. If no existing line gives points, the
        /// input line is returned unchanged.
        /// </summary>
        private EDigitizedLine ExtendLine(EDigitizedLine line, List<EDigitizedLine> vLines, EDigitizedLine.Types lineType, ref List<EDigitizedLine> toRemove)
        {
            List<EDigitizedLine> etlist = vLines.Where(x => x.m_type == lineType).ToList();

            List<EVector3D> newPoints = new List<EVector3D>();
            bool newLinePlaced = false;
            int nBefore = 0;

            foreach (EDigitizedLine el in etlist)
            {
                if (IsBetween(el.m_dMinKP, line.m_dMinKP, line.m_dMaxKP) && IsBetween(el.m_dMaxKP, line.m_dMinKP, line.m_dMaxKP))
                {
                    if (toRemove != null)
                    {
                        toRemove.Add(el);
                    }
                }
                else
                {
                    List<Tuple<EVector3D, double>> pointsOutsideRange = new List<Tuple<EVector3D, double>>();

                    for (int i = 0; i < el.m_vKP.Count; i++)
                    {
                        if (!IsBetween(el.m_vKP[i], line.m_dMinKP, line.m_dMaxKP))
                        {
                            pointsOutsideRange.Add(new Tuple<EVector3D, double>(el.m_vPointList_cm[i], el.m_vKP[i]));
                        }
                    }
                    foreach (Tuple<EVector3D, double> point in pointsOutsideRange.OrderBy(x => x.Item2))
                    {
                        if (point.Item2 < line.m_dMinKP)
                        {
                            newPoints.Insert(nBefore++, point.Item1);
                        }
                        else
                        {
                            if (!newLinePlaced)
                            {
                                newLinePlaced = true;
                                newPoints.AddRange(line.m_vPointList_cm);
                            }
                            if (point.Item2 > line.m_dMaxKP)
                            {
                                newPoints.Add(point.Item1);
                            }
                        }
                    }
                    if (!newLinePlaced)
                    {
                        newLinePlaced = true;
                        newPoints.AddRange(line.m_vPointList_cm);
                    }

                    if (pointsOutsideRange.Any() && toRemove != null)
                    {
                        toRemove.Add(el);
                    }
                }
            }

            if (!newPoints.Any())
            {
                return line;
            }
            else
            {
                return new EDigitizedLine(lineType, newPoints);
            }
        }
        /// <summary>
        /// Both ends count as inside.
        /// </summary>
        private bool IsBetween(double point, double min, double max)
        {
            return (point <= max && point >= min);
        }
        /// <summary>
        /// Uses the same range tool as onSetKpRange, but with the MarkArea action and without the
        /// feature or thread checks.
        /// </summary>
        void onSelectRange()
        {
            SetRange(PipeRangeTool.RangeAction.MarkArea);
        }
        void onSetKpRange()
        {
            if (!CheckForPipeDongle())
                return;
            if (GetDataModel().threadsRunning("Set range") == true)
                return;

            SetRange(PipeRangeTool.RangeAction.NewKpRange);
        }
        /// <summary>
        /// With a marked area, only points i0 to i1 (both inclusive) are passed to FixSpikes, and
        /// the indices it returns are shifted by i0 back to pipe indices; for example, i0 100 and a
        /// returned 2 give 102. Without one, the whole polyline is processed. Pipe information is
        /// then recollected for each changed index.
        /// </summary>
        void onFixSmallSpikes()
        {
            if (!CheckForPipeDongle())
                return;
            if (GetDataModel().threadsRunning("Fix Small Spikes") == true)
                return;
            List<int> m_Changes = null;
            if (m_MarkedArea != null)
            {
                List<EVector3D> vImportantPoints = new List<EVector3D>();
                for (int i = m_MarkedArea.i0; i <= m_MarkedArea.i1; i++)
                    vImportantPoints.Add(m_vPoints_cm[i]);
                m_Changes = Alvetro.Common.MGeometry.Geometry.FixSpikes(vImportantPoints, 3);
                m_Changes = m_Changes.Select(x => x + m_MarkedArea.i0).ToList();
            }
            else
                m_Changes = Alvetro.Common.MGeometry.Geometry.FixSpikes(m_polyline.m_vPoints, 3);
            GlobalSingleton.LogMessage(m_Changes.Count + " Spikes have been removed");
            m_polyline.Update();
            for (int i = 0; i < m_Changes.Count; i++)
            {
                CollectPipeInformation_index(m_Changes[i], m_Changes[i], true, true, true);
            }
        }
        /// <summary>
        /// A null list from GetUserFlags ends the command with no change; each flag is added as a
        /// child before NewFlagLine is called on it.
        /// </summary>
        void onAddUserDefinedFlags()
        {
            if (!CheckForPipeDongle())
                return;
            if (GetDataModel().threadsRunning("Add User Defined Flags") == true)
                return;
            List<EFlagLine> l = GetUserFlags();
            if (l != null)
            {
                foreach (var f in l)
                {
                    AddChild(f);
                    f.NewFlagLine();
                }

                Refresh(this);
            }
        }
        /// <summary>
        /// Writes the current diameters to a temp file in display units, opens it in a text editor
        /// and, when the editor call returns true, applies the edited file. Without a per-point
        /// diameter array, one row at minKP holds the general diameter. Otherwise a row is written
        /// only where the diameter changes; vd starts at 1e300 so the first point is always
        /// written. Example: diameters 30, 30, 40 at KP 0, 1, 2 give rows at KP 0 and 2.
        /// </summary>
        void onEditPipeDiameter()
        {
            if (GetDataModel().threadsRunning("Edit Pipe Diameter") == true)
                return;
            string fn = Alvetro.Utils.EUtil.getTempFolder() + "\\kp_vs_diameter.txt";
            StreamWriter s = Alvetro.Utils.EFile.writeFile(fn);
            if (s == null)
                return;

            string KPUnit = Alvetro.Utils.GlobalUnitScheme.GetKPUnitShortName();
            string XYZUnit = Alvetro.Utils.GlobalUnitScheme.GetXYUnitShortName();
            double kpU = Alvetro.Utils.GlobalUnitScheme.GetKPUnitScale();
            double xyzU = Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale();
            string fd = "F" + GlobalSingleton.numDecimals;
            s.WriteLine("#DAL[" + KPUnit + "],Diameter[" + XYZUnit + "]");
            if (m_polyline.m_aDiameter_m == null)
            {
                // Invariant culture keeps the decimal point as '.', so commas only separate
                // fields; cm times 0.01 gives metres, which are then scaled to display units.
                string kps = (minKP * kpU).ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                string ds = (getPipeDiameterGeneral_cm() * .01 * xyzU).ToString(fd, System.Globalization.CultureInfo.InvariantCulture);
                s.WriteLine(kps + "," + ds);
            }
            else
            {
                double vd = 1e300;
                for (int i = 0; i < m_vPoints_cm.Count; i++)
                {
                    double d = getPipeDiameterAt_cm(i);
                    if (d != vd)
                    {
                        string kps = (m_vKPList[i] * kpU).ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                        string ds = (d * .01 * xyzU).ToString(fd, System.Globalization.CultureInfo.InvariantCulture);
                        s.WriteLine(kps + "," + ds);
                    }
                    vd = d;
                }
            }
            s.Close();

            if (!GetDataModel().StartTextEditor(fn, true))
                return;
            applyAlternatePipeDiameter(fn);
        }
        void onAlternatePipeDiameter()
        {
            if (GetDataModel().threadsRunning("Alternate Pipe Diameter") == true)
                return;

            // The chosen path is stored under the "kp_vs_diameter_dir" key afterwards and offered
            // as the starting location next time.
            string fn = Alvetro.Utils.EFile.openFileDialog("DAL vs Diameter|*.txt",
                Alvetro.Utils.Recent.getString("kp_vs_diameter_dir", NaviModel.ProjectTree.EPipesManager.GetFolderPath()),
                "Alternate Pipe Diameter");
            if (fn == null)
                return;

            Alvetro.Utils.Recent.setString("kp_vs_diameter_dir", fn);

            applyAlternatePipeDiameter(fn);

        }
        /// <summary>
        /// Dividing by the unit scales undoes the scaling used when writing, so each row returns to
        /// internal KP and diameter units. Only lines that parse to exactly two numbers are kept.
        /// At least two such records are needed, and the first must start at or before the pipe's
        /// first KP; otherwise a warning is shown and nothing changes.
        /// </summary>
        void applyAlternatePipeDiameter(string fn)
        {
            IEnumerable<string> lines = Alvetro.Utils.EFile.ReadAllLines(fn, null, false);
            if (lines == null) return;

            double kpU = Alvetro.Utils.GlobalUnitScheme.GetKPUnitScale();
            double xyzU = Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale();

            List<EVector2D> kpvsd = new List<EVector2D>();
            foreach (string l in lines)
            {
                var v = Alvetro.Common.MGeometry.Geometry.parseLine(l);
                if (v.Count == 2)
                {
                    kpvsd.Add(new EVector2D(v[0] / kpU, v[1] / xyzU));
                }
            }

            if (kpvsd.Count < 2)
            {
                Alvetro.Utils.EMessageBox.ShowWarning("Couldn't find at least two valid records (KP,Diameter) in file, nothing changed!", "Alternate Pipe Diameter");
                return;
            }

            if (kpvsd[0].x > m_vKPList[0])
            {
                Alvetro.Utils.EMessageBox.ShowWarning("Diameter wasn't defined from beginning of pipe. Please make sure the first record has KP lower or equal to start of pipe!", "Alternate Pipe Diameter");
                return;
            }

            double[] d = new double[m_vPoints_cm.Count];
            for (int i = 0; i < d.Length; i++)
            {
                double kp = m_vKPList[i];
                d[i] = getd(kp, kpvsd);
            }

            applyDiameter(d);

        }
        /// <summary>
        /// Scans from the last record backwards and returns the diameter of the first record found
        /// whose KP is at or below kp. With records in ascending KP this is a step function: for
        /// records (0, 0.3) and (2, 0.4), KP 1.5 gives 0.3 and KP 2 gives 0.4. A kp below every
        /// record falls back to the first record's diameter.
        /// </summary>
        double getd(double kp, List<EVector2D> kpvsd)
        {
            for (int i = kpvsd.Count - 1; i >= 0; i--)
            {
                if (kp >= kpvsd[i].x)
                    return kpvsd[i].y;
            }
            return kpvsd[0].y;
        }
        /// <summary>
        /// Needs at least one pipe point. Five flag lines are each added as children before their
        /// type, distance from the project's flag settings and colour are set and NewFlagLine is
        /// called; pipe information is then collected.
        /// </summary>
        void onAddSideFlags()
        {
            if (!CheckForPipeDongle())
                return;
            if (GetDataModel().threadsRunning("Add Side Flags") == true)
                return;
            if (pointCount <= 0)
            {
                EFlagLine.PipeIsNullErrorMessage("Be sure the length of the pipe is greater than 0.00\nAnd a DTM have been loaded");
                return;
            }

            EFlagLine lso, lsi, rsi, rso, cov;
            lso = new EFlagLine(this);
            lsi = new EFlagLine(this);
            rsi = new EFlagLine(this);
            rso = new EFlagLine(this);
            cov = new EFlagLine(this);

            AddChild(lso);
            AddChild(lsi);
            AddChild(rsi);
            AddChild(rso);
            AddChild(cov);

            lso.lineType = EDigitizedLine.Types.LeftSeabedOuter;
            lsi.lineType = EDigitizedLine.Types.LeftSeabedInner;
            rsi.lineType = EDigitizedLine.Types.RightSeabedInner;
            rso.lineType = EDigitizedLine.Types.RightSeabedOuter;
            cov.lineType = EDigitizedLine.Types.Cover;

            ProjectSettings.FlagSettings fs = GetDataModel().projectSettings.flagSettings;
            lso.SetDistance(fs.lso.distance);
            lsi.SetDistance(fs.lsi.distance);
            rsi.SetDistance(fs.rsi.distance);
            rso.SetDistance(fs.rso.distance);
            cov.SetDistance(fs.cov.distance);
            // ORing 0xff into the top byte forces the alpha channel to fully opaque whatever alpha
            // the setting holds.
            lso.m_nColor = fs.lso.color.ToArgb() | (0xff << 24);
            lsi.m_nColor = fs.lsi.color.ToArgb() | (0xff << 24);
            rsi.m_nColor = fs.rsi.color.ToArgb() | (0xff << 24);
            rso.m_nColor = fs.rso.color.ToArgb() | (0xff << 24);
            cov.m_nColor = fs.cov.color.ToArgb() | (0xff << 24);

            lso.NewFlagLine();
            lsi.NewFlagLine();
            rsi.NewFlagLine();
            rso.NewFlagLine();
            cov.NewFlagLine();

            CollectPipeInformation(true, true);

            Refresh();
        }
        /// <summary>
        /// The line is added to the manager and selected only when StartDigitizing returns true.
        /// </summary>
        void onNewDigitizedPipeline()
        {
            if (!CheckForPipeDongle())
                return;
            EDigitizedLine l = new EDigitizedLine(EDigitizedLine.Types.Pipe);
            if (l.StartDigitizing())
            {
                GetDataModel().GetDigitizedLineManager().AddChild(l, true);
                Select(l);
            }
        }
        /// <summary>
        /// After a range or step change the whole pipe is rebuilt and the flag cleared; otherwise
        /// only the marked area's KP span, or the full minKP–maxKP span, is recalculated. The
        /// marked area is cleared afterwards in that second case.
        /// </summary>
        void onRecalculate()
        {
            if (GetDataModel().threadsRunning("Recalculate Pipe") == true)
                return;
            if (m_bRangeOrStepChanged)
            {
                m_bRangeOrStepChanged = false;
                NewPipe();
                return;
            }
            double kp0 = minKP;
            double kp1 = maxKP;
            if (m_MarkedArea != null)
            {
                kp0 = m_MarkedArea.m_dStartKP;
                kp1 = m_MarkedArea.m_dEndKP;
            }
            RecalcRange(kp0, kp1);
            m_MarkedArea = null;
        }
        /// <summary>
        /// The foreach casts every child to EFlagLine, so it expects all children to be flag lines;
        /// when several share a type, the last one wins.
        /// </summary>
        public void initExportParameters()
        {
            exportParameters = new ExportParameters();
            foreach (EFlagLine line in m_Children)
            {
                if (line.m_type == EDigitizedLine.Types.LeftSeabedInner)
                {
                    exportParameters.innerLeft = line;
                }
                if (line.m_type == EDigitizedLine.Types.RightSeabedInner)
                {
                    exportParameters.innerRight = line;
                }
                if (line.m_type == EDigitizedLine.Types.LeftSeabedOuter)
                {
                    exportParameters.outerLeft = line;
                }
                if (line.m_type == EDigitizedLine.Types.RightSeabedOuter)
                {
                    exportParameters.outerRight = line;
                }
                if (line.m_type == EDigitizedLine.Types.Cover)
                {
                    exportParameters.cover = line;
                }

            }
            exportParameters.leftInnerGeometryMode = GetDataModel().TypeToGeometryMode(EDigitizedLine.Types.LeftSeabedInner);
            exportParameters.rightInnerGeometryMode = GetDataModel().TypeToGeometryMode(EDigitizedLine.Types.RightSeabedInner);
            exportParameters.leftOuterGeometryMode = GetDataModel().TypeToGeometryMode(EDigitizedLine.Types.LeftSeabedOuter);
            exportParameters.rightOuterGeometryMode = GetDataModel().TypeToGeometryMode(EDigitizedLine.Types.RightSeabedOuter);
            exportParameters.coverGeometryMode = GetDataModel().TypeToGeometryMode(EDigitizedLine.Types.Cover);
            exportParameters.survey = GetDataModel().GetSurvey();
        }
        /// <summary>
        /// The export range is the union of minKP–maxKP with the first and last values of the
        /// sorted KP list. With no children, min and max stay at the Int32 extremes, so minKP and
        /// maxKP are used as they are.
        /// </summary>
        void onExport()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Pipe))
                return;
            string fn = GetDataModel().projectSettings.exportSettings.m_sExportFileName;
            double min = Int32.MaxValue;
            double max = Int32.MinValue;
            if (m_Children.Count > 0)
            {
                foreach (object obj in m_Children)
                {
                    EFlagLine line = (EFlagLine)obj;
                    List<double> KPList = m_vKPList;
                    KPList.Sort();
                    min = Math.Min(min, KPList[0]);
                    max = Math.Max(max, KPList[0]);
                    min = Math.Min(min, KPList[KPList.Count - 1]);
                    max = Math.Max(max, KPList[KPList.Count - 1]);
                }
            }

            initExportParameters();
            AsciiExport.onExportPipe(this, Math.Min(minKP, min), Math.Max(maxKP, max), fn);
        }
        /// <summary>
        /// Samples burial status records every 0.01 KP from the flag lines between kp0 and kp1 and
        /// returns the largest freespan height, with the KP of the first record at that height.
        /// With no freespan it returns 0 and kp 0, which callers cannot tell apart from a freespan
        /// of height 0.
        /// </summary>
        public double GetMaxFreespanHeightInRange_cm(double kp0, double kp1, out double kp)
        {
            List<BurialStatusRecord> bRecords = GetEventData(0.01, m_Children.OfType<EFlagLine>(), kp0, kp1);
            if (bRecords.Count > 0)
            {
                if (bRecords.Count(x => x.status == BurialStatus.Freespan) > 0)
                {
                    var freespans = bRecords.Where(x => x.status == BurialStatus.Freespan);
                    double maxFreespan = freespans.Max(y => y.height_cm);
                    BurialStatusRecord bStatusRecord = freespans.FirstOrDefault(f => f.height_cm == maxFreespan);
                    kp = bStatusRecord.kp;
                    return maxFreespan;
                }
            }
            kp = 0;
            return 0;
        }

        /// <summary>
        /// PointAlongLine gives a segment index i and a fraction t; the normals at i and i+1 are
        /// blended linearly and renormalised. Example: t 0.25 gives 0.75·n0 + 0.25·n1 before
        /// normalising.
        /// </summary>
        public EVector3D getInterpolatedNormalAt(double kp)
        {
            int i;
            double t;
            Alvetro.Common.MGeometry.Geometry.PointAlongLine(m_vKPList, kp, out i, out t);

            EVector3D n0 = getNormalAt(i);
            EVector3D n1 = getNormalAt(i+1);

            return ((n1-n0)*t+n0).normalize();
        }

        /// <summary>
        /// Uses the stored normals when present, otherwise computes one from the points; any
        /// exception, including an index outside the list, yields (1, 0, 0).
        /// </summary>
        public EVector3D getNormalAt(int index)
        {
            try
            {
                if (m_vNormals == null)
                    return new EVector3D(Alvetro.Common.MGeometry.Geometry.getNormal(m_vPoints_cm, index));
                return m_vNormals[index];
            }
            catch (Exception)
            {

            }
            return new EVector3D(1, 0, 0);
        }
    }
}
