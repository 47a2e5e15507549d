/*
 * Turns a point cloud's menu choices into actions, and runs mesh generation through an external
 * PointCloudFeatures.exe process. OnContextMenuCommand maps a flat menu index to a handler. The
 * mesh path collects points on the calling thread and queues GenerateMeshAuto on the command
 * manager. GenerateMeshAuto removes duplicates, scales and shifts the points, writes a point file
 * and a key/value argument file to the temp folder, then opens a ProgressForm that runs DoEditing.
 * DoEditing starts the tool with that argument file, watches it until it exits and, if the user
 * agrees, imports the .obj or .xyz result through ImportResult. The name built from Label (plus
 * "(Selected)") ties these steps together.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GDAL;
using Alvetro.Utils;
using CaltaTec;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud : ETopping, Importable, IManipulatable, Alvetro.Utils.EventSender.Listener, IPointcloudToolbar, IPaletteHost
    {
        /// <summary>
        /// Resolves a flat context-menu index by counting down through the entries in the order the
        /// menu lists them. The base class uses up its own entries first, and each condition below
        /// must match the one used when the menu was built, or clicks run the wrong action. Once an
        /// entry matches, nIndex drops below zero, so no later entry can match. The leftover value
        /// is returned for callers further along. For example, with the selector shown and base
        /// returning 3, the two tool entries and Delete take 3, 2 and 1, so CutoutSelection runs.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            bool fHasChilds = m_Children.OfType<MemoryPointCloud>().Any();
            // This compares the exact runtime type, so a parent of a type derived from
            // MemoryPointCloud counts as "not a cloud" here.
            bool fParentNotCloud = m_Parent.GetType() != typeof(MemoryPointCloud);
            bool fLeaf = !fHasChilds;

            // When the mesh feature is enabled, one slot after Create TIN is used up below without
            // any action in this method.
            bool e_mesh = DataModel.CheckProgramFeature(false, DataModel.programFeatures.PointCloudGenerateMesh) ? true : false;
            bool selectedPointsShown = CurrentTool == PointCloudTools.Selector && SelectTool != null;
            bool manipulatorshown = CurrentTool == PointCloudTools.Manipulator;

            if (nIndex-- == 0) onTransformTool();
            if (nIndex-- == 0) onSelectTool();

            if (selectedPointsShown)
            {
                if (nIndex-- == 0) SelectTool.DeleteSelection();
                if (nIndex-- == 0) SelectTool.CutoutSelection();
                if (nIndex-- == 0) SelectTool.CopySelection();
                if (nIndex-- == 0) SelectTool.SelectRadius();
                if (nIndex-- == 0) SelectTool.InvertSelection();
            }

            if(manipulatorshown)
            {
                if (nIndex-- == 0) onMoveManipulatorPivot(null);
            }

            if (m_ColorType == MemoryPointCloud.CType.DynamicDepth || m_ColorType == MemoryPointCloud.CType.Depth)
            {
                if (nIndex-- == 0) onSetDepthColorRange();
                if (nIndex-- == 0) onColorCenterDepthOffset();
                if (nIndex-- == 0) onResetDepthColorRangeAndOffset();
            }

            if (nIndex-- == 0) onSaveAsXYZ();
            if (nIndex-- == 0) onCreateHeatMapGeotiff();
            if (nIndex-- == 0) onCreateHeatMapDTM();
            if (nIndex-- == 0) onCreateDTM();
            if (nIndex-- == 0) onCreateTIN();
            
            if (e_mesh)
            {
                // Uses up the index of the mesh entry so the entries after it keep their
                // positions; that entry does nothing in this method.
                nIndex--;
            }

            if (nIndex-- == 0) onFlipZ();
            if (nIndex-- == 0) onOffsetXYZ();
            if (nIndex-- == 0) onResetRotations();
            if (nIndex-- == 0) onMovePointCloudHere();
            if (nIndex-- == 0) onTransformWalls();
            if (nIndex-- == 0) onDetailSlider();
            if (nIndex-- == 0) onIntensityHistogram();
            if (nIndex-- == 0) onZHistogram();
            // fParentNotCloud is passed through to the noise removal, so a top-level cloud and a
            // cloud nested in another cloud reach it with different flags.
            if (nIndex-- == 0) onEC3DRemoveNoise((fParentNotCloud), null);

            if (fLeaf)
            {
                if (nIndex-- == 0) onOptimizePointCloud();
                if (nIndex-- == 0) onUpdateCacheNodes();
            }

            if (fHasChilds && !fParentNotCloud)
            {
                if (nIndex-- == 0) onMergeToOneCloud();
            }

            
            if (nIndex-- == 0) onDirectionOfSelectedPoints();
            if (nIndex-- == 0) onCalculateMatchToDTM();

            if ((!Locked && !fParentNotCloud) && fHasChilds)
            {
                if (nIndex-- == 0) onUngroup();
            }

            // Two sibling-related entries are counted here with no action, so only their positions
            // are kept in step.
            if ((!Locked && !fParentNotCloud) && GetSiblings().Any())
            {
                nIndex--;
                nIndex--;
            }
            // A negative value means some entry (here or in base) handled the click; zero or more
            // is the number of entries still to be resolved further along.
            return nIndex;
        }


        /// <summary>
        /// Logs the per-tag and per-tag-set counts, then reports the total; a button result of 1
        /// opens the log window.
        /// </summary>
        void onTagInfo()
        {
            printTagInfo();

            if (EMessageBox.Show(taglib.getNumberOfPointsWithTags() + " points are tagged, more detail in og window", "Tag info", "OK|Open log window") == 1)
            {
                GlobalSingleton.DataModel.showLogWindow();
            }
        }

        void onAddTag()
        {
            // A null result (the prompt was dismissed) ends without tagging; recentKey keeps the
            // last tag used as the suggestion.
            var tag = EUtil.GetUserString(null,"Tag", "", recentKey: "lasttag");
            if (tag == null) return;

            // Counts before and after tagging, so the reported number is only the points newly
            // given this tag. For example, 40 before and 65 after reports 25; points that already
            // had the tag are not counted again.
            var prevnum = taglib.getNumberOfPointsWithTag(tag);
            int index = taglib.getTagIndex(tag);
            // The tag is applied to the current selection through the root node, using the tag's
            // index in taglib, so the whole node tree is reached from here.
            m_rootNode.addTagToSelection(index, taglib);
            var tagged_with_num = taglib.getNumberOfPointsWithTag(tag) - prevnum;
            printTagInfo();

            if (EMessageBox.Show(tagged_with_num + " points were tagged with " + tag + ", more detail in log window", "Tag", "OK|Open log window") == 1)
            {
                GlobalSingleton.DataModel.showLogWindow();
            }
        }

        void printTagInfo()
        {
            int nrTaggedPoints = taglib.getNumberOfPointsWithTags();
            GlobalSingleton.LogMessage(nrTaggedPoints + " points are tagged");
            List<string> Tags = taglib.getTags();
            GlobalSingleton.LogMessage("Tags:");
            for (int i = 0; i < Tags.Count; i++)
            {
                var tag = Tags[i];
                int c = taglib.getNumberOfPointsWithTag(tag);

                // Tags are numbered from 1 with three-digit padding (001, 002, …), which is their
                // list position, not their tag index.
                GlobalSingleton.LogMessage((i + 1).ToString("000") + ": " + Tags[i] + " (" + c + ")");
            }

            List<int> TagSets = taglib.getTagSets();
            GlobalSingleton.LogMessage("TagSets:");
            for (int i = 0; i < TagSets.Count; i++)
            {
                var tagset = TagSets[i];
                int c = taglib.getNumberOfPointsWithTagSet(tagset);
                var tagDescr = taglib.getTagsDescription(tagset);
                // Tag sets are logged under their own integer id, padded to three digits, with the
                // description taglib builds for that set.
                GlobalSingleton.LogMessage(tagset.ToString("000") + ": " + tagDescr + " (" + c + ")");
            }

        }

        void onUpdateCacheNodes()
        {
            // Queued on the command manager rather than run directly; the callback gives progress,
            // and true is passed through to UpdateCacheNodes.
            GlobalSingleton.CmdManager.Add("Updating cachenodes", (object o, progressCallback cb2) => UpdateCacheNodes(cb2, true));
        }


        /// <summary>
        /// The option order here must match the index order in handleGenerateOptionsClick: 0 is
        /// Auto, 1 is Advanced.
        /// </summary>
        void getGenerateOptions(List<string> v)
        {
            v.Add("Auto");
            v.Add("Advanced");
        }

        void handleGenerateOptionsClick(int i)
        {
            // No option runs unless the mesh feature check passes.
            if(!DataModel.CheckProgramFeature(true, DataModel.programFeatures.PointCloudGenerateMesh)) { return; }
            if (i-- == 0)
                onGenerateMeshAuto();
            if (i-- == 0)
                onGenerateMeshAdvanced();
        }

     


        ToolStripMenuItem GetPointCloudGroupsMenu()
        {
            // Target may be null; then there is no root to build groups from and no menu is
            // returned.
            var pc = pointCloudRoot_wr.Target;
            if (pc != null)
            {
                var rootMenu = new ToolStripMenuItem("Move to group");
                (pc as MemoryPointCloud).GetAllGroupsMenu(rootMenu.DropDownItems, this);
                return rootMenu;
            }
            return null;

        }
        /// <summary>
        /// Builds a "Move to group" tree by recursing through the hierarchy. Only clouds with child
        /// clouds appear as groups. Recursion stops at owner, so owner and its subtree are never
        /// offered as targets, which keeps a cloud from being moved into itself or its descendants.
        /// Clicking an item calls owner.MoveToGroup with that item's cloud.
        /// </summary>
        public void GetAllGroupsMenu(ToolStripItemCollection menu, MemoryPointCloud owner)
        {
            if (this.m_Children != null && this.m_Children.Count > 0)
            {
                if (owner == this)
                    return;

                ToolStripItemCollection itemsToAdd;

                // When owner sits directly under the root, the root gets no item of its own; its
                // child groups go straight into the top-level menu.
                if (this == getPointCloudRoot() && owner.m_Parent == this)
                {
                    itemsToAdd = menu;
                }
                else
                {
                    var thiscloud = (ToolStripMenuItem)menu.Add(GetLabel(), null, (sender, args) =>
                    {
                        owner.MoveToGroup(this);
                    });
                    (thiscloud).Tag = this;
                    itemsToAdd = thiscloud.DropDownItems;
                    // The group that already holds owner is shown in grey text; it stays
                    // clickable, but MoveToGroup returns early for it.
                    if (owner.m_Parent == this)
                    {
                        thiscloud.ForeColor = SystemColors.GrayText;
                    }
                }
                foreach (var child in this.m_Children.OfType<MemoryPointCloud>())
                {

                    child.GetAllGroupsMenu(itemsToAdd, owner);

                }
            }
        }
        /// <summary>
        /// Detaches this cloud from its current parent and hands it to groupCloud. The old parent
        /// is kept first because the parent may change once AddChild runs. Moving to the current
        /// parent does nothing.
        /// </summary>
        void MoveToGroup(MemoryPointCloud groupCloud)
        {


            var m_oldParent = m_Parent;
            var thiscloud = this;
            var goalParent = groupCloud;
            if (m_oldParent == goalParent)
                return;

            // The removal is done under a lock on the children list, because that list can be
            // walked elsewhere while the tree is changed.
            lock (m_Parent.m_Children)
                m_Parent.m_Children.Remove(thiscloud);


            goalParent.AddChild(thiscloud);
            // Both the new and the old parent are refreshed so each shows its changed set of
            // children.
            goalParent.Refresh();
            m_oldParent.Refresh();
        }


        /// <summary>
        /// Compares every point's z with what the survey's interpolated DTM call leaves in it, then
        /// reports min, max, mean and standard deviation to the log and a message box. Nothing
        /// happens when there is no survey.
        /// </summary>
        void onCalculateMatchToDTM()
        {
            var survey = GetDataModel().GetSurvey();
            if (survey == null) return;
            List<EVector3D> Allpoints = GetAllxyzPoints();
            // The z values are copied before the survey call, so the loop below compares each
            // point's z after that call with its z before it.
            List<double> AllZpoints = Allpoints.Select(x => x.z).ToList();
            survey.getdtmz_interpolated(Allpoints, "Average");

            var stats = new EStatistics(false);
            for (int i = 0; i < Allpoints.Count; i++)
            {
                double pointZ = Allpoints[i].z;
                double surfaceZ = AllZpoints[i];
                // Each difference is the absolute change times 0.01; for example, 250 against 200
                // gives 0.5, which is then formatted with the z unit.
                double difference = Math.Abs(pointZ - surfaceZ) * 0.01;
                stats.AddValue(difference);
            }
            var rows = new List<List<string>>();
            addKeyVal("Min", EUtil.FormatWithZUnit(stats.Min()), rows);
            addKeyVal("Max", EUtil.FormatWithZUnit(stats.Max()), rows);
            addKeyVal("Mean", EUtil.FormatWithZUnit(stats.Mean()), rows);
            addKeyVal("Stdev", EUtil.FormatWithZUnit(stats.Stddev()), rows);
            var surf = survey.GetSurface();
            GlobalSingleton.LogMessage("Matching points cloud " + this.GetLabel() + " to " + surf + " surface on survey " + survey.GetLabel());
            List<string> lines = EUtil.formatTable(rows);
            foreach (string line in lines)
            {
                GlobalSingleton.LogMessage(line);
            }

            // The same key/value rows feed both the aligned log table and the plain "key = value"
            // text in the message box.
            var sb = new System.Text.StringBuilder();
            foreach (var kvp in rows)
            {
                sb.Append(kvp[0]);
                sb.Append(" = ");
                sb.Append(kvp[1]);
                sb.Append("\n");
            }
            EMessageBox.Show(sb.ToString(), "DTM Match", MessageIcon.Information);
        }

        /// <summary>
        /// Each row has exactly two cells, key then value, which the message box loop reads as
        /// kvp[0] and kvp[1].
        /// </summary>
        void addKeyVal(string key, string val, List<List<string>> rows)
        {
            var oneRow = new List<string>();
            oneRow.Add(key);
            oneRow.Add(val);
            rows.Add(oneRow);
        }

        void onGenerateMeshAuto()
        {
            List<EVector3D> points;
            List<EVector3D> selectedPoints;
            try
            {
                // Gets All Points and Selected points as there should be possibility
                // to only work on points that were selected.
                points = GetAllxyzPoints().ToList();
                // Selected points are collected here on the calling thread, before the work is
                // queued, so the lambda below works on these fixed lists.
                selectedPoints = getSelectedPoints("Collect Selected").ToList();
                // is3Dmodel makes DoEditing import the result as ".obj" rather than
                // "(Modified).xyz".
                is3Dmodel = true;
                GlobalSingleton.CmdManager.Add("Prepare PointCloud", (object o, progressCallback cb) => GenerateMeshAuto(cb, points, selectedPoints));
            }
            catch (OutOfMemoryException ex)
            {
                EMessageBox.ShowError("Too many points in Point Cloud. Cut out the part you need, and try again", "Too many points");
            }

        }

        /// <summary>
        /// Prepares inputs for the external tool with fixed default settings, then starts DoEditing
        /// in a progress form on the main form's thread. The file names built here must match what
        /// DoEditing expects: both use Label, with "(Selected)" added when a selection exists. Both
        /// the temp point file and the argument file must be written before DoEditing starts.
        /// </summary>
        private void GenerateMeshAuto(progressCallback cb, List<EVector3D> points, List<EVector3D> selected)
        {
            if (cb != null)
            {
                cb.Invoke(-1, "Preparing point cloud");
            }
            PointCloudMeshOptions.InfoStructure infoStructure = new PointCloudMeshOptions.InfoStructure();

            var editingSelectedPoints = false;
            var isPointCloudFile = false;
            var realPath = selFileInfo.filepath;
            if (realPath != null)
            {
                // A ".pc" source is flagged and passed to the PCD writers. The output folder is
                // the source file's folder, or the documents folder when there is no file path.
                if (Path.GetExtension(realPath) == ".pc")
                {
                    isPointCloudFile = true;
                }
                infoStructure.filepath = Path.GetDirectoryName(realPath);

            }
            else
                infoStructure.filepath = EUtil.GetDocumentsFolder();
            infoStructure.filename = Label;
            infoStructure.pcdpath = EUtil.getTempFolder();

            // Duplicates are removed before scaling, so the point count (and the defaults taken
            // from it below) counts each distinct point once.
            points = getUniguePoints(points);
            Alvetro.Common.MGeometry.Geometry.Scale(points, 0.01);
            // Finds the smallest x, y and z across all points. These need not belong to the same
            // point.
            var minPoint = new EVector3D(Double.MaxValue, Double.MaxValue, Double.MaxValue);
            foreach (var point in points)
            {
                if (point.x < minPoint.X)
                {
                    minPoint.X = point.x;
                }
                if (point.y < minPoint.Y)
                {
                    minPoint.Y = point.y;
                }
                if (point.z < minPoint.Z)
                {
                    minPoint.Z = point.z;
                }
            }
            infoStructure.minValues = new EVector3D(minPoint);
            // Shifts every point so the minimum corner is at the origin. For example, min (100,
            // 200, 5) turns point (103, 201, 7) into (3, 1, 2). The minimum is written to the
            // argument file as MinX/MinY/MinZ.
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = points[i] - minPoint;
            }

            // With an active selection, only the selected points are written (shifted by the same
            // minPoint), under the "(Selected)" name; otherwise all the shifted points are
            // written.
            if ((this.SelectTool != null) && this.SelectTool.SomethingSelected())
            {
                editingSelectedPoints = true;
                infoStructure.filename += "(Selected)";
                CreatePCDOnSelected(this, infoStructure.filename, ref selected, minPoint, isPointCloudFile);
            }

            if (!editingSelectedPoints)
            {
                CreatePCDFile(this, points, infoStructure.filename, isPointCloudFile);
            }

            // Neighbour counts default to the square root of the point count; for example, 10,000
            // points give 100 for the outlier mean-K, normal neighbourhood and reorient
            // neighbourhood.
            decimal defaultOptionValue = (decimal)Math.Sqrt(points.Count);
            infoStructure.outliars = false;
            infoStructure.outliarsMethod = 0;
            infoStructure.meanKvalue = defaultOptionValue;
            infoStructure.stdDevMult = 1;
            infoStructure.estNormals = true;
            infoStructure.normalsMethod = 0;
            infoStructure.normalsNeigh = true;
            infoStructure.normalsNeighSize = defaultOptionValue;
            infoStructure.reorientNormals = true;
            infoStructure.reorientNormalsNeigh = true;
            infoStructure.reorientNeigh = defaultOptionValue;
            infoStructure.generateMesh = true;
            infoStructure.meshMethod = 0;
            // Depth 10 with mesh method 0 and normals method 0 are the Auto settings. Fields not
            // set here (downsampling, upsampling and the rest) are written with whatever
            // InfoStructure holds by default.
            infoStructure.depth = 10;

            WriteExternalProcessArguments(infoStructure);
            // The progress form is started through MF_Invoke so it is created on the main form's
            // thread; DoEditing then runs with that form's thread info.
            GlobalSingleton.MF_Invoke(() =>
            ProgressForm.Start("Editing", "Editing the point cloud", DoEditing, true, null, GlobalSingleton.MF)
            );
        }

        /// <summary>
        /// Runs PointCloudFeatures.exe on the argument file named after this cloud, shows progress
        /// until it exits, sorts its error output into fatal errors and warnings, then offers to
        /// import the result. It rebuilds the file name from Label and the current selection, so
        /// the selection should not change between GenerateMeshAuto and this call. It also sets
        /// editingHappenedOnSelectedPoints, which ImportResult reads later.
        /// </summary>
        public void DoEditing(ProgressForm.ThreadInfo threadInfo)
        {
            var frm = threadInfo.getForm;
            if (frm != null)
            {
                frm.bDontThrowExceptions = true;
            }
            bool userStoppedExecution = false;
            string name;
            if (this.SelectTool != null)
            {
                if (SelectTool.SomethingSelected())
                {
                    name = Label + "(Selected)";
                    editingHappenedOnSelectedPoints = true;
                }
                else
                {
                    name = Label;
                    editingHappenedOnSelectedPoints = false;
                }
            }
            else
            {
                name = Label;
                editingHappenedOnSelectedPoints = false;
            }

            string tempFolder = EUtil.getTempFolder();
            string path = "";
            // The import folder comes from FilePath, or the documents folder when that is blank,
            // and is shown as the "Destination folder" while the tool runs.
            if (String.IsNullOrWhiteSpace(FilePath))
                path = EUtil.GetDocumentsFolder();
            else
                path = Path.GetDirectoryName(FilePath);

            var install = EUtil.GetInstallFolder();

            var pointCloudPath = install + @"\PointCloudFeatures\PointCloudFeatures.exe";
            GlobalSingleton.LogMessage("PointCloudFeatures: PointCloudFeatures.exe: " + pointCloudPath);
            var pointCloudProcess = new EProcess();
            pointCloudProcess.StartInfo.UseShellExecute = false;
            pointCloudProcess.StartInfo.RedirectStandardOutput = true;
            pointCloudProcess.StartInfo.RedirectStandardError = true;
            pointCloudProcess.StartInfo.CreateNoWindow = true;
            pointCloudProcess.StartInfo.FileName = pointCloudPath;
            var temppath = tempFolder + "\\" + name + ".txt";
            // The only argument is the quoted path of the argument file that
            // WriteExternalProcessArguments wrote to the temp folder.
            pointCloudProcess.StartInfo.Arguments = "\"" + temppath + "\"";
            GlobalSingleton.LogMessage("PointCloudFeatures: Starting");
            pointCloudProcess.Start();
            // Both redirected streams are drained in the background from the start, so the process
            // cannot stall on a full output buffer while this loop only polls HasExited.
            var stdOutTask = pointCloudProcess.StandardOutput.ReadToEndAsync();
            var stdErrTask = pointCloudProcess.StandardError.ReadToEndAsync();
            var progressstatus = 0.15f;
            var random = new Random();
            // Polls every 300 ms. The progress value is an estimate, not reported by the tool: it
            // starts at 0.15, grows by 0.0001 to 0.0009 per tick and is capped at 0.8. At about
            // 0.0005 per tick it reaches the cap after roughly 1,300 ticks (about 6.5 minutes).
            while (!pointCloudProcess.HasExited)
            {
                // On cancel the process is killed, and the loop keeps polling until HasExited is
                // true.
                if (threadInfo.IsCanceld)
                {
                    pointCloudProcess.Kill();
                    userStoppedExecution = true;
                }
                Thread.Sleep(300);
                progressstatus += (float)(random.Next(1, 10) * 0.0001);
                if (progressstatus > 0.8f)
                {
                    progressstatus = 0.8f;
                }
                threadInfo.onProgress((progressstatus), "Destination folder: " + path);
                GlobalSingleton.LogMessage("PointCloudAlign: Progress");
            }
            GlobalSingleton.LogMessage("PointCloudFeatures: Done");
            var alignStdOut = stdOutTask.Result;
            GlobalSingleton.LogMessage("PointCloudFeatures: StdOut:" + alignStdOut);
            var errorCode = pointCloudProcess.ExitCode;
            GlobalSingleton.LogMessage("PointCloudFeatures: ErrorCode:" + errorCode.ToString());
            threadInfo.onProgress(0.95f, "Applying editing");
            var alignStdErr = stdErrTask.Result;
            // Error handling is skipped after a cancel, but the import prompt below is still
            // shown.
            if (!userStoppedExecution)
            {
                if ((alignStdErr != "") || (errorCode != 0))
                {
                    // Output containing any of the three known phrases does not abort.
                    // "'curvature'" alone passes silently, and the other two are shown as
                    // warnings. Any other error text or a non-zero exit code shows an error and
                    // returns before the import prompt.
                    if (!alignStdErr.Contains("'curvature'") && !alignStdErr.Contains("Initial residual too low") && !alignStdErr.Contains("Not enough neighbors are considered"))
                    {
                        GlobalSingleton.LogMessage(alignStdErr);
                        GlobalSingleton.MF_Invoke(() =>
                        EMessageBox.ShowError(alignStdErr, "Error while editing")
                        );
                        return;
                    }
                    else if (alignStdErr.Contains("Initial residual too low"))
                    {
                        GlobalSingleton.LogMessage(alignStdErr);
                        GlobalSingleton.MF_Invoke(() =>
                        EMessageBox.ShowWarning(alignStdErr, "Warning while editing")
                        );
                    }
                    else if (alignStdErr.Contains("Not enough neighbors are considered"))
                    {
                        GlobalSingleton.LogMessage(alignStdErr);
                        GlobalSingleton.MF_BeginInvoke(() =>
                            EMessageBox.ShowWarning(alignStdErr, "Warning while editing")
                        );
                    }

                }
            }
            var dialogResult = EMessageBox.Show("Import the result directly into Navimodel?", "Import result", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    // The result name is the import folder plus the same name given to the tool,
                    // with ".obj" for meshes or "(Modified).xyz" for point output.
                    string fullpath = path + "/" + name;
                    if (is3Dmodel)
                    {
                        fullpath = fullpath + ".obj";
                    }
                    else
                    {
                        fullpath = fullpath + "(Modified).xyz";
                    }
                    GlobalSingleton.MF_BeginInvoke(() =>
                    ImportResult(fullpath)

                    );
                }
                catch (Exception ex)
                {
                    GlobalSingleton.MF_Invoke(() =>
                    EMessageBox.ShowError("Something swent wrong", ex.ToString())
                    );
                }
            }
        }

        /// <summary>
        /// Picks the loader from the file extension: ".xyz" reloads points into this cloud, ".obj"
        /// imports a 3D model with absolute placement, and any other non-empty extension throws. A
        /// path with no extension returns without doing anything.
        /// </summary>
        private void ImportResult(string fullpath)
        {
            var ext = Path.GetExtension(fullpath);
            if (String.IsNullOrWhiteSpace(ext))
            {
                return;
            }
            if (ext == ".xyz")
            {
                if (editingHappenedOnSelectedPoints)
                {
                    if (EMessageBox.Show("Would you like to import only the modified selected area?", "Import only selected or altogether", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        LoadModifiedPointCloud(fullpath);
                    }
                    else
                    {
                        // Answering No loads the whole-cloud result by removing the last
                        // "(Selected)". For example, ".../Scan(Selected)(Modified).xyz" becomes
                        // ".../Scan(Modified).xyz".
                        fullpath = ReplaceLastInstance(fullpath, "(Selected)", "");
                        LoadModifiedPointCloud(fullpath);
                    }
                }
                else
                {

                    LoadModifiedPointCloud(fullpath);
                }
            }
            else if (ext == ".obj")
            {
                NM3DObject.Import3DModel(NM3DObject.ImportOptions.Absolute, new EFileInfo(fullpath));

            }
            else
            {
                throw new Exception("This file format is not supported yet: " + ext);
            }
        }
        /// <summary>
        /// Only the last occurrence is replaced, so an earlier "(Selected)" in a folder name stays.
        /// If text is not found, source is returned unchanged.
        /// </summary>
        private string ReplaceLastInstance(string source, string text, string replaceWith)
        {
            var position = source.LastIndexOf(text);
            if (position == -1)
            {
                return source;
            }
            return source
                .Remove(position, text.Length)
                .Insert(position, replaceWith);
        }
        private void LoadModifiedPointCloud(string fullpath)
        {
            EFileInfo fi = new EFileInfo(fullpath);
            // The points are loaded into this cloud, not into a new object.
            this.LoadNow(fi.fn);
        }

        /// <summary>
        /// Writes the settings as space-separated "key value" lines to pcdpath\filename.txt, which
        /// is the path DoEditing passes to the external tool. Blank lines separate the groups. For
        /// the two to match, pcdpath must be the temp folder and filename the same name DoEditing
        /// builds.
        /// </summary>
        public void WriteExternalProcessArguments(PointCloudMeshOptions.InfoStructure info)
        {
            // File.Create overwrites an argument file left from an earlier run with the same name.
            using (FileStream fs = File.Create(info.pcdpath + @"\" + info.filename + ".txt"))
            {
                EFileWriter fileWrite = new EFileWriter(fs, ' ');
                fileWrite.WriteOneLineWithTheseElements("MinX", info.minValues.x);
                fileWrite.WriteOneLineWithTheseElements("MinY", info.minValues.y);
                fileWrite.WriteOneLineWithTheseElements("MinZ", info.minValues.z);
                fileWrite.WriteEmptyLine();

                fileWrite.WriteOneLineWithTheseElements("Outliars", info.outliars);
                fileWrite.WriteOneLineWithTheseElements("OutliarsMethod", info.outliarsMethod);
                fileWrite.WriteOneLineWithTheseElements("MeanKvalue", info.meanKvalue);
                fileWrite.WriteOneLineWithTheseElements("StdDevMult", info.stdDevMult);
                fileWrite.WriteEmptyLine();

                fileWrite.WriteOneLineWithTheseElements("Downsampling", info.downsampling);
                fileWrite.WriteOneLineWithTheseElements("DownsamplingMethod", info.downsamplingMethod);
                fileWrite.WriteOneLineWithTheseElements("LeafSizeX", info.leafSizeX);
                fileWrite.WriteOneLineWithTheseElements("LeafSizeY", info.leafSizeY);
                fileWrite.WriteOneLineWithTheseElements("LeafSizeZ", info.leafSizeZ);
                fileWrite.WriteOneLineWithTheseElements("MinPtsPerVoxel", info.minPtsPerVoxel);
                fileWrite.WriteEmptyLine();

                fileWrite.WriteOneLineWithTheseElements("Upsampling", info.upsampling);
                fileWrite.WriteOneLineWithTheseElements("MLSMethod", info.mlsMethod);
                fileWrite.WriteOneLineWithTheseElements("SearchRadius", info.upsampleSearchRadius);
                fileWrite.WriteOneLineWithTheseElements("PolynomialFit", info.polynomialFit);
                fileWrite.WriteOneLineWithTheseElements("PolynomialOrder", info.polynomialOrder);

                fileWrite.WriteOneLineWithTheseElements("UpsampleRadius", info.upsamplingRadius);
                fileWrite.WriteOneLineWithTheseElements("UpsampleStepSize", info.upsamplingStepSize);
                fileWrite.WriteOneLineWithTheseElements("PointDensity", info.pointDensity);
                fileWrite.WriteOneLineWithTheseElements("VoxelSize", info.voxelSize);
                fileWrite.WriteOneLineWithTheseElements("Iterations", info.iterations);
                fileWrite.WriteEmptyLine();

                fileWrite.WriteOneLineWithTheseElements("EstNormals", info.estNormals);
                fileWrite.WriteOneLineWithTheseElements("NormalsMethod", info.normalsMethod);
                fileWrite.WriteOneLineWithTheseElements("NormalsRadiusCheck", info.normalsRadius);
                fileWrite.WriteOneLineWithTheseElements("NormalsRadius", info.normalsRadiusValue);
                fileWrite.WriteOneLineWithTheseElements("NormalsNeighCheck", info.normalsNeigh);
                fileWrite.WriteOneLineWithTheseElements("NormalsNeigh", info.normalsNeighSize);
                fileWrite.WriteOneLineWithTheseElements("AdvancedLSP", info.viewpoint);
                fileWrite.WriteOneLineWithTheseElements("ViewpointX", info.viewpointX);
                fileWrite.WriteOneLineWithTheseElements("ViewpointY", info.viewpointY);
                fileWrite.WriteOneLineWithTheseElements("ViewpointZ", info.viewpointZ);
                fileWrite.WriteOneLineWithTheseElements("Planes", info.planes);
                fileWrite.WriteOneLineWithTheseElements("Angle", info.normalsAngle);
                fileWrite.WriteOneLineWithTheseElements("Rotation", info.rotation);
                fileWrite.WriteOneLineWithTheseElements("NeighSize", info.neighSize);
                fileWrite.WriteOneLineWithTheseElements("Accumulator", info.accumulator);
                fileWrite.WriteOneLineWithTheseElements("NeighDensity", info.neighDensity);
                fileWrite.WriteOneLineWithTheseElements("Triplets", info.triplets);
                fileWrite.WriteEmptyLine();

                fileWrite.WriteOneLineWithTheseElements("ReorientNormals", info.reorientNormals);
                fileWrite.WriteOneLineWithTheseElements("ReorientRadCheck", info.reorientNormalsRadius);
                fileWrite.WriteOneLineWithTheseElements("ReorientRadius", info.reorientRadius);
                fileWrite.WriteOneLineWithTheseElements("ReorientNeighCheck", info.reorientNormalsNeigh);
                fileWrite.WriteOneLineWithTheseElements("ReorientNeigh", info.reorientNeigh);
                fileWrite.WriteEmptyLine();

                fileWrite.WriteOneLineWithTheseElements("GenerateMesh", info.generateMesh);
                fileWrite.WriteOneLineWithTheseElements("MeshMethod", info.meshMethod);
                fileWrite.WriteOneLineWithTheseElements("Depth", info.depth);
                fileWrite.WriteOneLineWithTheseElements("Advanced", info.advanced);
                fileWrite.WriteOneLineWithTheseElements("PointWeight", info.pointWeight);
                fileWrite.WriteOneLineWithTheseElements("Scale", info.scale);
                fileWrite.WriteOneLineWithTheseElements("SolverDivide", info.solverDivide);
                fileWrite.WriteOneLineWithTheseElements("IsoDivide", info.isoDivide);
                fileWrite.WriteOneLineWithTheseElements("NodeSamples", info.nodeSamples);
                fileWrite.WriteOneLineWithTheseElements("Degree", info.degree);
                fileWrite.WriteOneLineWithTheseElements("Confidence", info.confidence);
                fileWrite.WriteOneLineWithTheseElements("OutputPolygons", info.outputPolygons);
                fileWrite.WriteOneLineWithTheseElements("Manifold", info.manifold);
                fileWrite.WriteOneLineWithTheseElements("SearchRadiusGD", info.searchRadiusGD);
                fileWrite.WriteOneLineWithTheseElements("MaxNearNeighGD", info.maxNearNeigh);
                fileWrite.WriteOneLineWithTheseElements("MaxSurfaceAngleGd", info.maxSurfaceAngle);
                fileWrite.WriteOneLineWithTheseElements("Multiplier", info.multiplier);
                fileWrite.WriteOneLineWithTheseElements("MaxAngle", info.maxAngle);
                fileWrite.WriteOneLineWithTheseElements("MinAngle", info.minAngle);
                fileWrite.WriteOneLineWithTheseElements("NormalsConsistent", info.normalsConsistency);
                fileWrite.WriteEmptyLine();

                fileWrite.WriteOneLineWithTheseElements("FileName", info.filename);
                fileWrite.WriteOneLineWithTheseElements("FilePath", info.filepath);
                fileWrite.WriteOneLineWithTheseElements("PCDpath", info.pcdpath);

                // The writer lines up the columns and closes the stream itself before the using
                // block disposes it.
                fileWrite.AlignDataInFileAndClose();
            }
        }
        /// <summary>
        /// Opens the options dialog without blocking, owned by the main form, so the user can keep
        /// working while it is open.
        /// </summary>
        void onGenerateMeshAdvanced()
        {
            var dlg = new PointCloudMeshOptions(this);
            dlg.Show(GlobalSingleton.MF);
            dlg.ShowInTaskbar = false;
        }

        /// <summary>
        /// Uses a HashSet, so duplicates are judged by EVector3D's own equality and hashing, and
        /// the order of the returned list is not guaranteed to match the input. If this fails, the
        /// user is warned and the original list is returned.
        /// </summary>
        public List<EVector3D> getUniguePoints(List<EVector3D> allPoints)
        {
            try
            {
                var uniquePoints = new HashSet<EVector3D>(allPoints).ToList();
                return uniquePoints;
            }
            catch (Exception ex)
            {
                EMessageBox.ShowWarning("Could not extract duplicates. That might affect the calculations", ex.ToString());
            }
            return allPoints;
        }

        /// <summary>
        /// Writes an ASCII PCD file named filename.pcd in the temp folder, containing x, y and z
        /// only. For amount values 3, 4, 6 and 7 the full header and one line per point are
        /// written. Any other amount leaves only the two version lines.
        /// </summary>
        static void WriteValues(MemoryPointCloud cloud, int amount, List<EVector3D> allPoints, string filename)
        {
            var versionNumber = "# .PCD v.5 - Point Cloud Data file format";
            var versionName = "VERSION .5";
            var fields = "FIELDS x y z";
            var size = "SIZE 4 4 4";
            var type = "TYPE F F F";
            var count = "COUNT 1 1 1";
            // WIDTH equals the point count and HEIGHT is 1, which in PCD means an unorganised
            // cloud stored as a single row; POINTS must equal WIDTH times HEIGHT.
            var width = "WIDTH " + allPoints.Count;
            var height = "HEIGHT 1";
            var points = "POINTS " + allPoints.Count;
            var data = "DATA ascii";

            var pcdpath = EUtil.getTempFolder();
            using (FileStream fs = File.Create(pcdpath + "\\" + filename + ".pcd"))
            {
                // The invariant culture always writes '.' as the decimal separator, whatever the
                // system locale, so the numbers read back the same anywhere.
                var invclt = System.Globalization.CultureInfo.InvariantCulture;
                var sw = new StreamWriter(fs);
                sw.AutoFlush = true;
                sw.WriteLine(versionNumber);
                sw.WriteLine(versionName);
                switch (amount)
                {
                    case 3:
                    case 4:
                    case 6:
                    case 7:
                        sw.WriteLine(fields);
                        sw.WriteLine(size);
                        sw.WriteLine(type);
                        sw.WriteLine(count);
                        sw.WriteLine(width);
                        sw.WriteLine(height);
                        sw.WriteLine(points);
                        sw.WriteLine(data);
                        foreach (var point in allPoints)
                        {
                            // Values are written as full-precision text even though the header
                            // declares 4-byte floats; ASCII data is read as text, not bytes.
                            sw.WriteLine(point.x.ToString(invclt) + " " + point.y.ToString(invclt) + " " + point.z.ToString(invclt));
                        }
                        break;
                    default:
                        break;
                }
            }

        }

    }
}
