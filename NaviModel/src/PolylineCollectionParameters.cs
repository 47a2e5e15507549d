/*
 * Carries polyline requests between a caller and an ENMSelectable host. The caller sets the task t
 * and passes the object to the host's getPolylineCollection. Depending on t, the host reports
 * flags such as isBoundary or canApplyChanges, fills PCLine entries through addLine, or reads
 * changed lines back. Each PCLine holds a point list in metres, an optional source object and
 * named double attributes, and the whole collection can be written to and read from a binary file.
 * GetActionItems turns the flags into context-menu collections whose handlers ask the host for a
 * fresh collection, change its points in place and send it back with applyChanges. Export handlers
 * write the lines to many file formats, and draping, chart export and TIN creation run as commands
 * whose completion handlers return to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.Filters;
using SelroNor;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.AutoCad;
using NaviModel.CADIntegration;
using NaviModel.Commands;
using NaviModel.Geofences;
using NaviModel.NaviCat;
using NaviModel.Pointcloud.Memory;
using NaviModel.Runline;
using NaviModel.UI;
using static NaviModel.DataModel;

namespace NaviModel
{
    /// <summary>
    /// One instance is one exchange with a host: the constructor fixes the task and host, and the
    /// host answers through getPolylineCollection. The same object can be sent again after t
    /// changes, as getPolylineCollectionBoundary and applyChanges do. Lines keep the order in which
    /// the host added them, and that order drives saving, every export and the positional
    /// write-back in setPointLists.
    /// </summary>
    public class PolylineCollectionParameters
    {
        /// <summary>
        /// The host reads t to choose its answer. getPolylines returns this same object when t is
        /// already getPolylines, so an object that came back filled from a host is reused rather
        /// than requested again, and applyChanges overwrites t before handing the object back.
        /// </summary>
        public polylineTask t;
        /// <summary>
        /// Optional instruction that travels with the request so the host can treat the change
        /// specially. save_files puts the file extension here, doScaleXYZ sets "scalexyz" and the
        /// drape completion handler sets "drape" just before applyChanges.
        /// </summary>
        public string command;
        /// <summary>
        /// Payload paired with command: doScaleXYZ stores the three scale factors as a double
        /// array, and the drape completion handler stores the finished DrapeCommand so the host can
        /// read its results.
        /// </summary>
        public object args;
        /// <summary>
        /// When false, the separator and the Simplify, Interpolate, Split long segments and Edit
        /// Coordinates items are still added to the Modify collection but made invisible, so the
        /// collection's item count does not depend on this flag.
        /// </summary>
        public bool canChangeNumberOfPoints; // Can add or remove points?
        /// <summary>
        /// Set by the host while it answers a collectCapabilities request; when true,
        /// GetActionItems adds the whole Modify collection to the menu.
        /// </summary>
        public bool canApplyChanges;
        /// <summary>
        /// Set by the host; when true the Boundary collection appears and the GeoJSON polygon
        /// export can be shown, and getPolylineCollectionBoundary returns null whenever the host
        /// leaves it false.
        /// </summary>
        public bool isBoundary;
        /// <summary>
        /// Set by the host; when true the Line collection appears, and getPolylineCollectionLine
        /// returns null whenever it is false, even if lines are present.
        /// </summary>
        public bool isSingleLine;
        public bool isVideoTrackLine;

        /// <summary>
        /// Starts as an empty string rather than null, so it can be compared or concatenated
        /// without a null check.
        /// </summary>
        public string LineName = String.Empty;

        /// <summary>
        /// The selectable that answers every request this object makes. Menu lambdas capture this
        /// object and read _host when clicked, not when the menu is built. The private constructor
        /// used by load(string) leaves it null.
        /// </summary>
        private ENMSelectable _host;
        /// <summary>
        /// Built afresh on each read, but the inner lists are the lines' own point lists, so edits
        /// to points through vv_m change the lines. Repeated reads inside loops rebuild the outer
        /// list every time.
        /// </summary>
        public List<List<Alvetro.Common.MGeometry.EVector3D>> vv_m
        {
            get
            {
                return getPointLists();
            }
        }

        /// <summary>
        /// A linked list, so getLine and getPoints can drop the first line without shifting the
        /// rest; getLines copies it to a List whenever index access or a stable snapshot is needed.
        /// </summary>
        private LinkedList<PCLine> lines = new LinkedList<PCLine>();

        /// <summary>
        /// DateTime.MinValue means no date is set, and ExportPdfProfiles then stamps each file with
        /// the current time. Any other value is used as the creation date of every PDF file
        /// written, across all lines.
        /// </summary>
        public static DateTime ExportPDFCreationDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Used only by load(string), so t keeps its default value and no host is attached;
        /// instances made this way can hold and save lines but have no host to ask.
        /// </summary>
        private PolylineCollectionParameters()
        {
        }

        /// <summary>
        /// The host is kept for every later request this object makes, for example through
        /// getPolylines, getPolylineCollectionLine or applyChanges, while the task may still be
        /// changed afterwards.
        /// </summary>
        public PolylineCollectionParameters(polylineTask t, ENMSelectable host) : this()
        {
            this.t = t;
            _host = host;
        }

        /// <summary>
        /// Appends an empty PCLine that remembers its source object; CheckProvider and
        /// saveAsRunlineRlx read it back through GetLineProvider. The line is returned so the
        /// caller can go on to add points or attributes to it.
        /// </summary>
        internal PCLine addLine(object lineObject, string name = "")
        {
            PCLine pcLine = new PCLine(lineObject);
            pcLine.name = name;
            lines.AddLast(pcLine);
            return pcLine;
        }

        /// <summary>
        /// The given list is copied into the new line's own list by addPoints, so later changes to
        /// the list itself do not reach the line, but the point objects inside are shared. A null
        /// list leaves the line with no points.
        /// </summary>
        internal PCLine addLine(object lineObject, List<Alvetro.Common.MGeometry.EVector3D> points, string name = "")
        {
            PCLine pcLine = addLine(lineObject, name);
            pcLine.addPoints(points);
            return pcLine;
        }

        /// <summary>
        /// Removes and returns the first line; throws on an empty collection, unlike getPoints
        /// which returns an empty list.
        /// </summary>
        public PCLine getLine()
        {
            PCLine pcLine = lines.First();
            lines.RemoveFirst();
            return pcLine;
        }

        public PCLine GetLineWithoutRemovingIt(int index)
        {
            // ElementAt walks the linked list from the head on every call and throws
            // ArgumentOutOfRangeException for an index outside the lines. Unlike getLine, the line
            // stays in the collection, so loops by index over vv_m can read each line in turn.
            PCLine pcLine = lines.ElementAt(index);
            return pcLine;
        }

        /// <summary>
        /// Consumes the first line: calling it repeatedly walks through the lines one at a time.
        /// </summary>
        internal List<Alvetro.Common.MGeometry.EVector3D> getPoints()
        {
            if (!lines.Any()) return new List<Alvetro.Common.MGeometry.EVector3D>();
            PCLine pcLine = lines.First();
            lines.RemoveFirst();
            return pcLine.getPoints();
        }

        internal List<PCLine> getLines()
        {
            // Returns a new List holding the same PCLine objects, so adding or removing entries in
            // the result leaves this collection unchanged, while edits to a line's points or
            // attributes do reach it.
            return lines.ToList();
        }

        internal int getPointCount()
        {
            // Sums the point counts of all lines, e.g. lines of 3 and 5 points give 8; an empty
            // collection gives 0. No line is removed while counting.
            int sum = 0;
            foreach (PCLine pcLine in getLines())
            {
                sum = sum + pcLine.getPoints().Count;
            }
            return sum;
        }

        internal List<Alvetro.Common.MGeometry.EVector3D> getAllPoints()
        {
            // Concatenates the lines in their stored order into one new list; the point objects
            // themselves are shared with the lines, so changing one changes the line.
            List<Alvetro.Common.MGeometry.EVector3D> retList = new List<Alvetro.Common.MGeometry.EVector3D>();
            foreach (var pcLine in getLines())
            {
                retList.AddRange(pcLine.getPoints());
            }
            return retList;
        }

        internal List<List<Alvetro.Common.MGeometry.EVector3D>> getPointLists()
        {
            // Each entry is a line's own point list rather than a copy, which is what lets edits
            // made through vv_m or getPointLists change the lines before applyChanges.
            List<List<Alvetro.Common.MGeometry.EVector3D>> retList = new List<List<Alvetro.Common.MGeometry.EVector3D>>();
            foreach (var pcLine in getLines())
            {
                retList.Add(pcLine.getPoints());
            }
            return retList;
        }

        /// <summary>
        /// Assigns the lists by position onto the existing lines, so pointLists must have at least
        /// as many entries as there are lines; extra entries are ignored.
        /// </summary>
        internal void setPointLists(List<List<Alvetro.Common.MGeometry.EVector3D>> pointLists)
        {
            // A local copy of the lines that shadows the field. The loop stores each given list
            // object on its line without copying it, so the caller's lists become the lines' point
            // lists.
            List<PCLine> lines = getLines();
            int lineIndex = 0;
            foreach (PCLine pcLine in lines)
            {
                pcLine.setPoints(pointLists[lineIndex++]);
            }
        }

        #region saving and loading

        /// <summary>
        /// File layout: int version (always 0 here), int line count, then each PCLine in list
        /// order. load(BinaryReader) reads the same sequence.
        /// </summary>
        internal void save(string sFile)
        {
            // The writer wraps the stream from writeFileStream, and closing it at the end closes
            // the file as well.
            BinaryWriter bw = new BinaryWriter(EFile.writeFileStream(sFile));
            bw.Write(0); //version
            bw.Write(lines.Count);
            foreach (var pcLine in lines)
            {
                pcLine.save(bw);
            }
            bw.Close();
        }

        internal void save(Stream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(0); //version
            bw.Write(lines.Count);
            foreach (var pcLine in lines)
            {
                pcLine.save(bw);
            }
            // BinaryWriter.Close also closes the stream it wraps, so the caller's stream cannot be
            // written to or read after this method returns.
            bw.Close();
        }

        /// <summary>
        /// Reads into a fresh list and swaps it in only at the end, so an exception part way
        /// through leaves the existing lines untouched.
        /// </summary>
        private void load(BinaryReader br)
        {
            // The version value is read only to move past it; whatever its value, the rest is read
            // with the single layout below.
            br.ReadInt32(); //version
            int lineCount = br.ReadInt32();
            LinkedList<PCLine> lines = new LinkedList<PCLine>();
            for (int i = 0; i < lineCount; i = i + 1)
            {
                // Each line reads its own name, points and attributes in the order PCLine.save
                // wrote them, so a change to one side of the format has to be made on the other.
                PCLine pcLine = PCLine.load(br);
                lines.AddLast(pcLine);
            }
            this.lines = lines;
        }

        /// <summary>
        /// Returns null when the file cannot be opened; otherwise builds an instance through the
        /// private constructor, so t is left at its default, collectCapabilities, and _host is
        /// null.
        /// </summary>
        internal static PolylineCollectionParameters load(string sFile)
        {
            BinaryReader br = EFile.readFile(sFile, false);
            if (br == null) return null;
            PolylineCollectionParameters polylineCollectionParameters = new PolylineCollectionParameters();
            polylineCollectionParameters.load(br);
            br.Close();
            return polylineCollectionParameters;
        }

        #endregion

        /// <summary>
        /// Switches the task to applyChanges and hands this object back to the host, which reads
        /// the modified points from it; the views are then redrawn and the project marked dirty.
        /// </summary>
        public void applyChanges(ENMSelectable sel)
        {
            t = polylineTask.applyChanges;
            // The host sees t == applyChanges and takes its new geometry from this object; the
            // return value of getPolylineCollection is not checked here, and the refresh and dirty
            // flag follow regardless.
            sel.getPolylineCollection(this);
            sel.Refresh();
            GlobalSingleton.updateAllViews();
            GlobalSingleton.DataModel.ProjectDirty = true;
        }

        #region UI

        /// <summary>
        /// The order here fixes the menu order: line tools, boundary tools, modify tools, export,
        /// then a separator.
        /// </summary>
        public List<ActionItems.IActionItem> GetActionItems()
        {
            List<ActionItems.IActionItem> l = new List<ActionItems.IActionItem>();
            if (isSingleLine) l.Add(getSingleLineActionItems());
            if (isBoundary) l.Add(getBoundaryActionItems());
            if (canApplyChanges) l.Add(getModifyActionItems());
            // Export is added whatever flags the host set, so every collection offers at least the
            // Export collection followed by a separator.
            l.Add(getExportActionItems());
            l.Add(new ActionItems.ActionSeparator());
            return l;
        }

        private ActionItems.ActionCollection getSingleLineActionItems()
        {
            ActionItems.ActionCollection ac = new ActionItems.ActionCollection("Line");
            GlobalSingleton.DataModel.getSelectable<SyncRoot>();
            // Each entry pairs a label, a program feature and a handler. The lambdas run only when
            // the item is clicked, so calls such as getPolylines inside them query the host at
            // that moment, not when the menu is built.
            ac.Add("Create line...", programFeatures.General, onCreateDigitizedLine);
            ac.Add("Create polyline...", programFeatures.General, onCreatePolyline);
            ac.Add("Create runline...", programFeatures.General, onCreateRunline);
            ac.Add("Create track...", programFeatures.General, onCreateTrack);
            ac.Add("Create Kalman line...", programFeatures.General, onCreatekalmanFilteredLine);
            ac.Add("Create charts along...", programFeatures.General, () => ChartsAlongLine.onCreateChartsAlongLine(getPolylines()));
            ac.Add("Create PDF Cross Profiles...", programFeatures.ExportPdfProfiles, () => onCreatePdfCrossProfiles());
            ac.Add("Create TIN Model Along...", programFeatures.General, onCreateTINModelAlong);
            ac.Add("Create Corridor Along...", programFeatures.General, onCreateCorridorAlong);
            ac.Add("Create Parallel Lines...", programFeatures.General, onCreateParallelLines);
            ac.Add("Create Perpendicular Lines...", programFeatures.General, () => onCreateCrossLines());
            ac.Add("Create Tube Cloud...", programFeatures.General, () => onCreateTubeCloud());
            ac.Add("Create intensity event...", programFeatures.General, onintensityEventArea);
            ac.AddSeparator();
            // The graph and export-along tools receive the host selectable itself rather than the
            // collected lines, and gather what they need from it.
            ac.Add("Graph distance to...", programFeatures.General, () => LineDistanceWindow.onGraphDistanceTo(_host));
            ac.Add("Graph statistics...", programFeatures.General, () => StatisticalGraphs.onGraphLineStatistics(_host));
            ac.AddSeparator();
            ac.Add("Export along line...", programFeatures.General, () => AsciiExport.onExportAlongLine(_host));
            return ac;
        }

        private ActionItems.ActionCollection getBoundaryActionItems()
        {
            ActionItems.ActionCollection ac = new ActionItems.ActionCollection("Boundary");
            // Boundary tools work on the closed loops the host reports; getPolygon and
            // getPolylineCollectionBoundary turn those loops into an EPolygon2D at the resolution
            // each tool needs.
            ac.Add("Create Contours...", programFeatures.General, onCreateContours);
            ac.Add("Create Bathy Plot...", programFeatures.General, onCreateBathyPlot);
            ac.Add("Create TIN model...", programFeatures.General, onCreateTinModel);
            ac.Add("Create Random Landscape...", programFeatures.General, onCreateRandomLandscape);
            ac.Add("Create Lawn Mower Pattern...", programFeatures.General, onCreateLawnMowerPattern);
            // Clip and Extend share one entry point that gathers the candidate lines from the data
            // model and then hands them to onClipToBoundary or onExtendToBoundary.
            ac.Add("Clip Lines to Boundary...", programFeatures.General, () => onLinesToBoundary(LinesToBoundaryTool.Clip));
            ac.Add("Extend Lines to Boundary...", programFeatures.General, () => onLinesToBoundary(LinesToBoundaryTool.Extend));
            ac.AddSeparator();
            // Area is computed by a static helper on ENMSelectable that is given the host rather
            // than its lines.
            ac.Add("Calculate Area...", programFeatures.General, () => ENMSelectable.doCalculateArea(_host));
            ac.Add("Calculate Volume...", programFeatures.VolumeCalculation, onCalculateVolumeInBoundary);
            ac.AddSeparator();
            ac.Add("Export...", programFeatures.General, onExportBoundary);
            return ac;
        }

        enum LinesToBoundaryTool
        {
            Clip,
            Extend
        }

        /// <summary>
        /// The host is the boundary. Every other selectable in the data model that is a single line
        /// or holds lines becomes a candidate, and all candidates reach the dialog already ticked.
        /// </summary>
        void onLinesToBoundary(LinesToBoundaryTool tool)
        {
            // A host that is not a boundary makes both tools do nothing, without a message.
            if (!_host.isBoundary()) return;

            // A null or empty selectable list also returns quietly, before any dialog opens.
            List<ENMSelectable> selec = GetDataModel().getSelectables<ENMSelectable>();
            if (selec == null || !selec.Any())
                return;

            // selec is already non-null at this point, so the conditional never produces null. The
            // host itself is left out so a boundary is never clipped against itself.
            List<ENMSelectable> lines = selec != null ? selec.Where(o => (o.isSingleLine() || o.isLines()) && o != _host).ToList() : null;
            if (!lines.Any())
            {
                EMessageBox.ShowWarning("Clip To Boundary", "No lines found to clip");
                return;
            }

            // The enum value picks the tool; after the clip branch returns, only Extend remains to
            // be tested.
            if (tool == LinesToBoundaryTool.Clip)
            {
                onClipToBoundary(_host, lines);
                return;
            }

            if (tool == LinesToBoundaryTool.Extend)
                onExtendToBoundary(_host, lines);
        }

        private ActionItems.ActionCollection getModifyActionItems()
        {
            // Every item here is wrapped in ModifyActionItemAction, so the host's
            // getPolylineCollectionInit runs first; each handler then fetches its own collection
            // when clicked.
            var ac = new ActionItems.ActionCollection("Modify");


            // double.MinValue as the distance tells doDrapeToTerrain to ask the user for the
            // height above the surface and to warn when there are no surveys.
            ac.Add("Drape to surface...", programFeatures.LineDrapeToTerrain, () => ModifyActionItemAction(() => doDrapeToTerrain(getPolylines(), double.MinValue)));
            // Rotate, offset, scale, move-to-z and the DTM depth items each fetch a fresh
            // collection, change its points in place through vv_m and send it back with
            // applyChanges.
            ac.Add("Rotate...", programFeatures.LineOffsetXyz, () => ModifyActionItemAction(() => onRotate()));
            ac.Add("Offset XYZ...", programFeatures.LineOffsetXyz, () => ModifyActionItemAction(() => onOffsetXYZ()));
            ac.Add("Scale XYZ...", programFeatures.LineScaleXyz, () => ModifyActionItemAction(() => onScaleXYZ()));
            ac.Add("Move to fixed z...", programFeatures.LineMoveToFixedDepth, () => ModifyActionItemAction(() => onMoveToFixedDepth()));
            ac.Add("Add DTM Depth", programFeatures.General, () => ModifyActionItemAction(() => onAddDTMDepth()));
            ac.Add("Subtract DTM Depth", programFeatures.General, () => ModifyActionItemAction(() => onSubtractDTMDepth()));
            ac.Add("Flip Z|F", programFeatures.LineFlipZ, () => ModifyActionItemAction(() => onFlipz()));
            ac.Add("Reverse line(s)", programFeatures.LineReverse, () => ModifyActionItemAction(() => onReverseLines()));
            // Smooth and the two smoothing tools open separate windows that are given the host
            // directly instead of a collection.
            ac.Add("Smooth...", programFeatures.LineSmooth, () => ModifyActionItemAction(() => onSmooth()));
            ac.Add("Local smooth tool...", programFeatures.LineSmooth, () => ModifyActionItemAction(() => onLocalSmoothTool()));
            ac.Add("Spike smoothing tool...", programFeatures.LineSmooth, () => ModifyActionItemAction(() => onSpikeSmoothingTool()));
            // SetVisible returns the item, so visibility can be chained onto each Add; these items
            // exist in the collection whichever way canChangeNumberOfPoints is set.
            ac.AddSeparator().SetVisible(canChangeNumberOfPoints);
            ac.Add("Simplify...", programFeatures.LineSimplyfy, () => ModifyActionItemAction(() => onSimplify())).SetVisible(canChangeNumberOfPoints);
            ac.Add("Interpolate...", programFeatures.LineInterpolate, () => ModifyActionItemAction(() => onInterpolate())).SetVisible(canChangeNumberOfPoints);
            ac.Add("Split long segments...", programFeatures.LineSplitLongSegment, () => ModifyActionItemAction(() => onSplitLongSegments())).SetVisible(canChangeNumberOfPoints);
            ac.Add("Edit Coordinates...", programFeatures.LineEditCoordinates, () => ModifyActionItemAction(() => onEditCoordinates())).SetVisible(canChangeNumberOfPoints);
            // Extra modify actions from the host have their clicks wrapped so they go through the
            // same ModifyActionItemAction guard as the built-in ones.
            IModifyPolylineExtras extras = _host as IModifyPolylineExtras;
            if (extras != null)
            {
                // Only entries that are concrete ActionItem objects are rewrapped; any other
                // IActionItem in the host's list, such as a separator or a nested collection, is
                // added unchanged.
                var l = extras.GetModifyActionItems();
                foreach (var i in l.OfType<ActionItems.ActionItem>())
                {
                    // The wrapper keeps the original click delegate and, when clicked, calls it
                    // back through ModifyActionItemAction on this object.
                    i.OnClick = new ManInTheMiddle(this, i.OnClick).OnClick;
                }
                // The host's whole list is appended after the built-in modify items, keeping its
                // own order.
                ac.Add(l);
            }
            return ac;
        }

        /// <summary>
        /// Runlines supply their own points; every other selectable is read through its polyline
        /// collection line.
        /// </summary>
        private static List<Alvetro.Common.MGeometry.EVector3D> GetPointsFromLine(ENMSelectable line)
        {
            NaviModel.Runline.NMRunline runline = line as NaviModel.Runline.NMRunline;
            // Runline points are cast one by one and collected into a new list, so editing that
            // list does not change the runline.
            if (runline != null) return runline.getPoints().Select(p => (Alvetro.Common.MGeometry.EVector3D)p).ToList();
            // ToList copies the host's line into a new list, so changing the result leaves the
            // host untouched until the new points are written back.
            return line.getPolylineCollectionLine().ToList();
        }

        /// <summary>
        /// Shows a dialog listing every line, all ticked, then clips the ticked ones to the chosen
        /// boundary and writes the result back into each runline or digitized line.
        /// </summary>
        public static void onClipToBoundary<T>(ENMSelectable boundary = null, List<T> lines = null) where T : ENMSelectable
        {
            // With no candidate lines the method returns before showing any dialog.
            if (lines == null || !lines.Any())
            {
                return;
            }

            //Select lines to clip from and from which boundary to clip
            List<SelroNor.CheckItem> lss = new List<SelroNor.CheckItem>();
            for (int i = 0; i < lines.Count; i++)
            {
                // Null entries are skipped, so they never reach the dialog or the result.
                ENMSelectable selectable = lines[i];
                if (selectable == null) continue;
                // Items with no parent model name or no name of their own are left out of the
                // list, since the label is built as "parent : name".
                if (selectable.m_Parent?.EModel?.Name == null || selectable.GetName() == null) continue;
                // Every item starts ticked and carries the selectable as its data, which is read
                // back after the dialog closes; a label looks like "Parent : Line".
                lss.Add(new SelroNor.CheckItem(selectable.m_Parent.EModel.Name + " : " +
                    selectable.GetName(), true, selectable));
            }

            // The boundary passed in is only a default; the user can choose another boundary in
            // the form.
            var data = new NaviModel.PolylineCollectionParameters.ClipToBoundarySettings() { Lines = lss, Boundary = boundary };
            // ShowDialog returns false when the form is cancelled, which ends the command with no
            // line changed.
            if (!new SelroNor.AutoForm(data, "Clip To Boundary",300).ShowDialog(GlobalSingleton.MF))
            {
                return;
            }

            if (data.Boundary == null)
            {
                EMessageBox.ShowError("No boundary selected", "Clip to Boundary");
                return;
            }

            // Only ticked items are kept, cast back to the selectable stored in Data; their order
            // follows the dialog list, and the results below are matched to it by index.
            List<ENMSelectable> lss1 = data.Lines.Where(o => o.Checked == true).Select(o => (ENMSelectable)o.Data).ToList();

            // With a resolution of 0.01 the boundary is scaled by 100, so it is built in
            // centimetres.
            Alvetro.Common.MGeometry.EPolygon2D boundary1 = getPolylineCollectionBoundary(0.01, data.Boundary);
            // Null here means the chosen object could not report its lines or is not a boundary,
            // and the command ends quietly.
            if (boundary1 == null) return;

            // Each ticked line becomes a ParallelLine holding a copy of its points in metres, in
            // the same order as lss1.
            List<ParallelLine> l =
                Alvetro.Common.MGeometry.Geometry
                .ClipParallelLinesToBoundary(lss1.Select(o => new ParallelLine() { points = GetPointsFromLine(o) }).ToList(),
                    boundary1);
            // A null clip result ends the command with no line changed.
            if (l == null) return;

            // Indexes l and lss1 together, which assumes the clip returns exactly one result per
            // input line and keeps the same order.
            for (int i = 0; i < lss1.Count; i++)
            {
                ENMSelectable line = lss1[i];
                ParallelLine pp = l[i];

                // Results with fewer than two points are skipped, so those lines keep their old
                // geometry.
                if (pp.points.Count < 2)
                    continue;

                // Converts metres to centimetres before writing back, since both the runline
                // factory and m_vPointList_cm work in centimetres.
                List<Alvetro.Common.MGeometry.EVector3D> pointList = Alvetro.Common.MGeometry.Geometry.scale(pp.points, 100);
                
                NMRunline runline = line as NMRunline;
                if (runline != null)
                {
                    // A runline is rebuilt rather than edited in place; its KP range, name and
                    // type carry over into the replacement.
                    NMRunline replacement = NMRunlineContainer.CreateNewRunlineFromPoints(new Alvetro.GeneralObject.RunlineContainer(), pointList, runline.StartKP, runline.EndKP, runline.Name, new NaviModelOptions.RunlineSettings());
                    replacement.RunlineType = runline.GetRunlineType();
                    runline.UpdateRunline(replacement);
                    continue;
                }

                EDigitizedLine dl = line as EDigitizedLine;
                // Only runlines and digitized lines are written back; a ticked selectable of any
                // other type keeps its geometry.
                if (dl != null)
                    dl.m_vPointList_cm = pointList;
            }
        }

        /// <summary>
        /// extends polylines to boundary
        /// </summary>
        /// <param name="boundary"></param>
        /// <param name="lines"></param>
        public static void onExtendToBoundary<T>(ENMSelectable boundary = null, List<T> lines = null) where T : ENMSelectable
        {
            // Same guard as clipping: with no candidates there is no dialog and nothing changes.
            if (lines == null || !lines.Any())
            {
                return;
            }

            //Select lines to extend and to which boundary to extend
            List<SelroNor.CheckItem> lss = new List<SelroNor.CheckItem>();
            for (int i = 0; i < lines.Count; i++)
            {
                ENMSelectable selectable = lines[i];
                if (selectable == null) continue;
                if (selectable.m_Parent?.EModel?.Name == null || selectable.GetName() == null) continue;
                lss.Add(new SelroNor.CheckItem(selectable.m_Parent.EModel.Name + " : " +
                    selectable.GetName(), true, selectable));
            }

            // The same settings form as clipping, so the user picks the boundary and ticks lines
            // the same way; only the caption differs.
            var data = new NaviModel.PolylineCollectionParameters.ClipToBoundarySettings() { Lines = lss, Boundary = boundary };
            if (!new SelroNor.AutoForm(data, "Extend To Boundary",300).ShowDialog(GlobalSingleton.MF))
            {
                return;
            }

            if (data.Boundary == null)
            {
                EMessageBox.ShowError("No boundary selected", "Extend to Boundary");
                return;
            }

            // Ticked lines in dialog order; parallelLines below is built in the same order and
            // indexed alongside it during write-back.
            List<ENMSelectable> lss1 = data.Lines.Where(o => o.Checked == true).Select(o => (ENMSelectable)o.Data).ToList();

            // A resolution of 1 keeps the boundary in metres, the same unit as the line points;
            // the clip path above uses 0.01, which is centimetres.
            Alvetro.Common.MGeometry.EPolygon2D boundary1 = getPolylineCollectionBoundary(1, data.Boundary);
            // Null means the boundary could not be built from the chosen object, and nothing is
            // extended.
            if (boundary1 == null) return;

            //prepare parallellines for extending
            var parallelLines = lss1.Select(l => new ParallelLine() { points = GetPointsFromLine(l) }).ToList();

            //calculate intersection points with boundary, and extend polylines
            for (int i = 0; i < parallelLines.Count; i++)
            {
                var p1 = parallelLines[i].points;
                // First and Last throw on a line with no points, which stops the whole command
                // part way.
                var originalfirstPoint = p1.First();
                var originalLastPoint = p1.Last();

                // The inside tests use the original ends, before any point has been added to the
                // list.
                var isFirstInsideBoundary = boundary1.Contains(originalfirstPoint);
                var isLastInsideBoundary = boundary1.Contains(originalLastPoint);
                // Direction of the first segment, pointing outward from the start point, in
                // degrees. This requires at least two points per line.
                var angleOfTheFirstPoint = (p1[0].to2D() - p1[1].to2D()).anglexDEG();
                var angleOfTheLastPoint = (p1[p1.Count - 1].to2D() - p1[p1.Count - 2].to2D()).anglexDEG();

                // Only ends that lie inside the boundary are extended, each along its own end
                // segment. When both ends are inside, a point is added only if both intersections
                // are found.
                if (isFirstInsideBoundary & isLastInsideBoundary)
                {
                    // The helper is given the end point, the outward direction of the end segment
                    // and the boundary's points; a null result means no crossing was found and
                    // that end stays as it is.
                    var lineFirstPointIntersections = Alvetro.Utils.LocalGeometry.CreateStraightSecantLines(originalfirstPoint.to2D(), angleOfTheFirstPoint, boundary1.getPoints());
                    var lineLastPointIntersections = Alvetro.Utils.LocalGeometry.CreateStraightSecantLines(originalLastPoint.to2D(), angleOfTheLastPoint, boundary1.getPoints());
                    if (lineFirstPointIntersections != null && lineLastPointIntersections != null)
                    {
                        // The new end point is given z = 0, whatever the z of the rest of the
                        // line.
                        p1.Insert(0, Alvetro.Common.MGeometry.Geometry.ConvertTo3D(lineFirstPointIntersections, 0).First());
                        p1.Add(Alvetro.Common.MGeometry.Geometry.ConvertTo3D(lineLastPointIntersections, 0).First());
                    }

                }
                else if (isFirstInsideBoundary && !isLastInsideBoundary)
                {
                    var lineFirstPointIntersections = Alvetro.Utils.LocalGeometry.CreateStraightSecantLines(originalfirstPoint.to2D(), angleOfTheFirstPoint, boundary1.getPoints());
                    if (lineFirstPointIntersections != null)
                        p1.Insert(0, Alvetro.Common.MGeometry.Geometry.ConvertTo3D(lineFirstPointIntersections, 0).First());
                }
                else if (!isFirstInsideBoundary && isLastInsideBoundary)
                {
                    var lineLastPointIntersections = Alvetro.Utils.LocalGeometry.CreateStraightSecantLines(originalLastPoint.to2D(), angleOfTheLastPoint, boundary1.getPoints());
                    if (lineLastPointIntersections != null)
                        p1.Add(Alvetro.Common.MGeometry.Geometry.ConvertTo3D(lineLastPointIntersections, 0).First());
                }

                parallelLines[i].points = p1;
            }

            // Write-back matches clipping: points are scaled from metres to centimetres, a runline
            // is rebuilt with its KP range, name and type, and a digitized line gets the new list
            // assigned.
            for (int i = 0; i < lss1.Count; i++)
            {
                ENMSelectable line = lss1[i];
                ParallelLine pp = parallelLines[i];

                // A line left with fewer than two points is not written back and keeps its old
                // geometry.
                if (pp.points.Count < 2)
                    continue;

                List<Alvetro.Common.MGeometry.EVector3D> pointList = Alvetro.Common.MGeometry.Geometry.scale(pp.points, 100);

                NMRunline runline = line as NMRunline;
                if (runline != null)
                {
                    NMRunline replacement = NMRunlineContainer.CreateNewRunlineFromPoints(new Alvetro.GeneralObject.RunlineContainer(), pointList, runline.StartKP, runline.EndKP, runline.Name, new NaviModelOptions.RunlineSettings());
                    replacement.RunlineType = runline.GetRunlineType();
                    runline.UpdateRunline(replacement);
                    continue;
                }

                EDigitizedLine dl = line as EDigitizedLine;
                if (dl != null)
                    dl.m_vPointList_cm = pointList;

            }
        }
        /// <summary>
        /// Every modify and export action passes through this check; if the host cannot start a
        /// polyline collection, the action is dropped without a message.
        /// </summary>
        private void ModifyActionItemAction(Action ac)
        {
            if (!_host.getPolylineCollectionInit()) return;
            // A null action is skipped, so callers can pass one without checking it first.
            if (ac != null)
                ac.Invoke();
        }

        #region Export

        ActionCollection getExportActionItems()
        {
            ActionCollection ac = new ActionCollection("Export");
            // Fetched when the menu is built, not when an item is clicked, so building the Export
            // collection asks the host for its lines once to decide visibility.
            var thisPolylines = getPolylines();
            // Building a GeoJson for the host here decides whether the exclusion-zone export item
            // is shown.
            var exclusionZone = new GeoJson(_host).HasExclusionZone();
            // Every export goes through ModifyActionItemAction, so the host's
            // getPolylineCollectionInit guards exports as well as edits.
            ac.Add("Displayline (*.dis)", programFeatures.LineExportDis, () => ModifyActionItemAction(() => onSaveAsDis()));
            ac.Add("ESRI Shape (*.shp)", programFeatures.LineExportShp, () => ModifyActionItemAction(() => onSaveAsShp()));
            ac.Add("AutoCAD (*.dxf)", programFeatures.LineExportDxf, () => ModifyActionItemAction(() => onSaveAsDxf()));
            ac.Add("XYZ (*.xyz)", programFeatures.LineExportXyz, () => ModifyActionItemAction(() => onSaveAsXyz()));
            ac.Add("Lat/Lon (*.xyz)", programFeatures.LineExportXyz, () => ModifyActionItemAction(() => onSaveAsLatLon()));
            ac.Add("Google Earth (*.kml)", programFeatures.LineExportKml, () => ModifyActionItemAction(() => onSaveAsKml()));
            ac.Add("Pipetracker (*.pip)", programFeatures.LineExportPip, () => ModifyActionItemAction(() => onSaveAsPip()));
            ac.Add("Wavefront OBJ (*.obj)", programFeatures.ExportWavefrontOBJ, () => ModifyActionItemAction(() => onSaveAsObj()));
            ac.AddSeparator();
            // Both runline formats share the LineExportRln feature and go through save_files,
            // which writes one file per line or lets a runline container write itself.
            ac.Add("Runline (*.rln)", programFeatures.LineExportRln, () => ModifyActionItemAction(() => onSaveAsRln()));
            ac.Add("Runline (*.rlx)", programFeatures.LineExportRln, () => ModifyActionItemAction(() => onSaveAsRlx()));
            ac.Add("Digitized line (*.dig)", programFeatures.LineExportDig, () => ModifyActionItemAction(() => onSaveAsDig()));
            // Shown only when the host yields at least one line. The ?. chain turns a null into a
            // false comparison, which hides the item.
            ac.Add("GeoJSON (*.geojson)", programFeatures.LineExportGeoJson, () => ModifyActionItemAction(() => onSaveAsGeoJSON())).SetVisible(thisPolylines?.getLines()?.Count > 0);
            ac.Add("GeoJSON Exclusion Zone (*.geojson)", programFeatures.LineExportGeoJson, () => ModifyActionItemAction(() => onSaveExclusionZoneAsGeoJSON())).SetVisible(exclusionZone);
            ac.Add("GeoJSON polygon (*.geojson)", programFeatures.LineExportGeoJson, () => ModifyActionItemAction(() => onSavePolygonGeoJsonAs())).SetVisible(this.isBoundary && thisPolylines?.getLines()?.Count > 0);
            // Host-specific export items are appended after the built-in ones and before the
            // test-build item.
            if (_host is IExportPolylineExtras extras) extras.AddExportActionItems(ac);
            // Only offered in test builds.
            if(DataModel.IsTestVersion()) ac.Add("DEBUG Find clusters", onDBScanClustering);
            return ac;
        }

        private void onDBScanClustering()
        {
            // Returns null when the dialog is cancelled; otherwise args[0] is the distance the
            // user entered.
            var args = AutoForm.GetDoublesFromUser("Calculate clusters", "DBScan", "Distance{XY}", true);
            if (args == null) return;
            var polylines = getPolylines();
            var allPoints = new List<EVector3D>();
            // All lines are pooled into one list, so a single cluster can take points from several
            // lines.
            foreach (var line in polylines.vv_m)
            {
                allPoints.AddRange(line);
            }

            // A cluster must have at least 2 points within the distance entered by the user.
            var results = DBScanClustering.ToVectorLists(LocalGeometry.GetClusters(allPoints, args[0], 2));
          
            for (int i = 0; i < results.Count; i++)
            {
                // One in-memory point cloud is added per cluster, named by its index: Cluster0,
                // Cluster1 and so on.
                NaviModel.Pointcloud.Memory.MemoryPointCloud.addNewPointCloud(results[i], "Cluster" + i.ToString());
            }
        }

        void onSaveAsDis()
        {
            // Single-file exports give savePolylineCollection a filter string and a writer; it
            // handles the empty check, the file dialog and SaveException.
            savePolylineCollection("Displayline (*.dis)|*.dis", saveAsDisplayline);
        }

        void onSaveAsShp()
        {
            savePolylineCollection("ESRI Shape (*.shp)|*.shp", saveAsShape);
        }

        /// <summary>
        /// Declared virtual, so a derived class can override which writer the DXF menu item uses.
        /// </summary>
        protected virtual void onSaveAsDxf()
        {
            savePolylineCollection("AutoCAD (*.dxf)|*.dxf", saveAsAutocad);
        }

        protected void onSaveAsXyz()
        {
            savePolylineCollection("Ascii XYZ (*.xyz)|*.xyz", saveAsXyz);
        }

        protected void onSaveAsLatLon()
        {
            savePolylineCollection("Lat/Lon (*.xyz)|*.xyz", saveAsLatLon);
        }

        protected void onSaveAsKml()
        {
            savePolylineCollection("Google Earth (*.kml)|*.kml", saveAsGoogleEarth);
        }

        protected void onSaveAsPip()
        {
            savePolylineCollection("Pipetracker (*.pip)|*.pip", saveAsPipetracker);
        }

        public void onSaveAsObj(List<PolylineCollectionParameters> pcps = null)
        {
            // OBJ export may cover several collections at once; a null list means only this host's
            // lines are written.
            saveMultiplePolylineCollections("Wavefront OBJ (*.obj)|*.obj", saveAsOBJ, pcps);
        }

        protected virtual void onSaveAsRln()
        {
            // Per-line formats go through save_files, which fills the name template and writes one
            // file per line.
            save_files(".rln", saveAsRunlineRln, programFeatures.LineExportRln);
        }

        protected virtual void onSaveAsRlx()
        {
            save_files(".rlx", saveAsRunlineRlx, programFeatures.LineExportRln);
        }

        protected void onSaveAsDig()
        {
            save_files(".dig", saveAsDigitizedLine, programFeatures.LineExportDig);
        }

        public void onSaveAsGeoJSON()
        {
            // The GeoJSON exports build their output from the host directly and do not use
            // getPolylines.
            new GeoJson(this._host).SaveAsGeoJson();
        }

        public void onSaveExclusionZoneAsGeoJSON()
        {
            new GeoJson(this._host).SaveExclusionZoneAsGeoJSON(programFeatures.LineExportGeoJson);
        }

        protected void onSavePolygonGeoJsonAs()
        {
            new GeoJson(this._host).SavePolygonGeoJsonAs(programFeatures.LineExportGeoJson);
        }

        /// <summary>
        /// The second argument receives the file name chosen in the save dialog.
        /// </summary>
        delegate void savedel(PolylineCollectionParameters pcp, string filter);

        /// <summary>
        /// The filter is a "Description|*.ext" pair: part 0 becomes the dialog caption and part 1
        /// with the '*' removed becomes the extension, e.g. ".dis". A filter without '|' throws
        /// here.
        /// </summary>
        void savePolylineCollection(string filter, savedel save)
        {
            // A fresh collection from the host, or this object itself when it already holds lines.
            PolylineCollectionParameters pcp = getPolylines();

            // No lines means a warning and no file dialog.
            if (pcp.vv_m.Count == 0)
            {
                EMessageBox.Show("The object contains no lines", "Nothing to save", MessageIcon.Warning);
                return;
            }

            string[] vFilters = filter.Split(new char[] { '|' });

            string sExtension = vFilters[1].Trim(new char[] { '*' });
            string sCaption = "Export " + vFilters[0];

            // Returns null when the dialog is cancelled, which ends the export quietly.
            string fn = UI.GUI.saveFileDialog(_host, sExtension, sCaption);
            if (fn == null) return;

            try
            {
                // Only SaveException is caught here; any other exception from the writer
                // propagates to the menu handler that called this.
                save(pcp, fn);
            }
            catch (SaveException e)
            {
                // An empty message means a quiet abort, so no box is shown.
                if (e.Message != null && e.Message.Length > 0)
                {
                    EMessageBox.ShowError(e.Message, "Save Polygon Error");
                }    
            }
        }

        class ShapeFileExportSettings : AutoForm.Host
        {
            public bool exportPolygonsAsPolylines;
            public bool exportAsUnprojected;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Check("Export polygons as polylines", ref exportPolygonsAsPolylines, false, true, true);
                v.Check("Export as unprojected (geographical coordinates)", ref exportAsUnprojected, false, true, true);
            }
        }

        protected void saveAsDisplayline(PolylineCollectionParameters pcp, string fn)
        {
            // A false feature check ends the export before any file is written.
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineExportDis)) return;
            // saveAs returns whether the file was written; the ready message is shown only on
            // success.
            if (EDisplayline.saveAs(pcp.vv_m, fn, 1))
            {
                EUtil.showFileReadyMessage(fn, "File successfully saved");
            }
        }

        private class SaveException : Exception
        {
            /// <summary>
            /// The parameterless form carries an empty message, which savePolylineCollection treats
            /// as an abort that needs no message box.
            /// </summary>
            public SaveException() : base("") { }
            public SaveException(string message) : base(message) { }
        }

        /// <summary>
        /// If the host writes the shapefile itself, nothing more is done. Otherwise the points,
        /// open lines and closed polygons each go into their own shapefile.
        /// </summary>
        public void saveAsShape(PolylineCollectionParameters pcp, string fn)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineExportShp)) return;

            SimpleGeodesy geodesy = null;
            // Geodesy must be available for every shape export, grid included, because each
            // shapefile is saved with it.
            if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out geodesy)) return;
            if (_host == null) return;
            // A true result means the host wrote the file itself, so the generic path below is
            // skipped.
            if (_host.saveAsShape(fn)) return; // handled by host
            // Button index 0 is grid, 1 is geographic and 2 is cancel.
            int geoOrGrid = EMessageBox.Show("Export coordinate system", "Shape export", "Grid (E,N)|Geographic (Lon,Lat)|Cancel");
            // Cancel returns before any shapefile is built or written.
            if (geoOrGrid == 2) return; // cancel

            bool exportUnprojected = geoOrGrid == 1;

            // Points, open lines and closed polygons are kept apart because each kind goes into
            // its own shapefile.
            ShapeFile shapefileForPoints = new ShapeFile();
            ShapeFile shapefileForLines = new ShapeFile();
            ShapeFile shapefileForPolygons = new ShapeFile();

            // Display unit scales; an XY scale of 1 keeps metres, and z has its own scale so depth
            // units can differ from horizontal ones.
            double f = GlobalUnitScheme.GetXYUnitScale();

            double xyscale = f;
            double zscale = GlobalUnitScheme.GetZUnitScale();

            // Geographic export converts through geodesy without unit scaling; grid export scales
            // xy and z to the display units.
            SimpleGeodesy geodesyToUse = exportUnprojected ? geodesy : null;

            foreach (PCLine pcl in pcp.getLines())
            {
                // Each line is converted on its own and becomes one record in whichever shapefile
                // its shape selects.
                var pointList = pcl.getPoints();
                List<Alvetro.Common.MGeometry.EVector3D> points;
                if (geodesyToUse != null)
                {
                    var converted = new List<Alvetro.Common.MGeometry.EVector3D>();
                    foreach (var p in pointList)
                    {
                        // Each point is converted from grid east and north to longitude and
                        // latitude in degrees.
                        converted.Add(geodesyToUse.EN2LonLat_deg(p));
                    }

                    points = converted;
                }
                else
                {
                    points = Alvetro.Common.MGeometry.Geometry.scale(pointList, xyscale, xyscale, zscale);
                }

                // The point test runs first, so a single point never reaches the polygon test.
                if (isPoint(points))
                {
                    addPoint(points, shapefileForPoints, pcl);
                    continue;
                }

                // isPolygon is applied to the converted points, so a ring must still close after
                // conversion to be stored as a polygon.
                if (isPolygon(points))
                {
                    addPolygon(points, shapefileForPolygons, pcl);
                }
                else
                {
                    addPolyline(points, shapefileForLines, pcl);
                }
            }

            // When more than one kind is present, the files get ".points", ".polylines" or
            // ".polygons" suffixes; with only one kind the chosen file name is used as it is.
            int numberOfUsedShapeFiles = 0;
            // Counting the used kinds decides whether the file names need kind suffixes.
            if (shapefileForPoints.m_vItems.Count > 0) numberOfUsedShapeFiles++;
            if (shapefileForLines.m_vItems.Count > 0) numberOfUsedShapeFiles++;
            if (shapefileForPolygons.m_vItems.Count > 0) numberOfUsedShapeFiles++;

            // Taken once from the name chosen in the dialog, before fn is reassigned below.
            string filename_without_extension = EUtil.removeExtension(fn);
            if (shapefileForPoints.m_vItems.Count > 0)
            {
                // For example, "survey.shp" holding points and lines is written as
                // "survey.points.shp" and "survey.polylines.shp".
                if (numberOfUsedShapeFiles > 1) fn = filename_without_extension + ".points.shp";
                // Every kind is saved with the project geodesy, whichever coordinate choice was
                // made.
                shapefileForPoints.save(fn, geodesy);
            }

            if (shapefileForLines.m_vItems.Count > 0)
            {
                if (numberOfUsedShapeFiles > 1) fn = filename_without_extension + ".polylines.shp";
                shapefileForLines.save(fn, geodesy);
            }

            if (shapefileForPolygons.m_vItems.Count > 0)
            {
                if (numberOfUsedShapeFiles > 1) fn = filename_without_extension + ".polygons.shp";
                shapefileForPolygons.save(fn, geodesy);
            }

            // Reports only the last file written, not every file.
            EUtil.showFileReadyMessage(fn, "File successfully saved");
        }

        static void addPoint(List<EVector3D> v, ShapeFile sf_points, PCLine pcl)
        {
            // The constructor argument selects the shape type used for a point record.
            ShapeFile.PointType p = new ShapeFile.PointType(11);
            // Only the first point is used, which isPoint guarantees is the only one.
            p.point = v[0];
            sf_points.m_vItems.Add(p);

            // The NAME attribute is set only for a named line, on the record just added.
            if (!string.IsNullOrEmpty(pcl.name))
                sf_points.setAttribute(sf_points.m_vItems.Count - 1, "NAME", pcl.name);
        }

        static void addPolyline(List<EVector3D> v, ShapeFile sf, PCLine pcl)
        {
            // The constructor argument selects the polyline shape type; the first double attribute
            // of the line, if any, is stored as pt.vm.
            ShapeFile.PolylineType pt = new ShapeFile.PolylineType(13);
            // Each line becomes one shape with a single part.
            pt.parts.Add(v);
            sf.m_vItems.Add(pt);
            // FirstOrDefault on an empty dictionary gives a default pair with a null Key, which
            // this check filters out.
            var attr = pcl.attDouble.FirstOrDefault();
            if (attr.Key != null && attr.Value !=null)
            {
                // The attribute's own value list is stored on pt.vm; its count is not compared
                // with the point count here.
                var y = attr.Value;
                pt.vm = y.getValues();
            }

            // Attributes are addressed by record number, which is the index of the item just
            // added.
            if (!string.IsNullOrEmpty(pcl.name))
                sf.setAttribute(sf.m_vItems.Count - 1, "NAME", pcl.name);

            // LENGTH is computed on the exported coordinates, so its numbers follow the grid or
            // geographic choice made above.
            sf.setAttribute(sf.m_vItems.Count - 1, "LENGTH", Alvetro.Common.MGeometry.Geometry.calculateLength(v, true));
            // Z_VALUE is the mean z of the points; it is skipped for an empty list, which would
            // otherwise throw.
            if (v.Any()) sf.setAttributeF(sf.m_vItems.Count - 1, "Z_VALUE", v.Average(x => x.z));
        }

        private static void addPolygon(List<EVector3D> v, ShapeFile sf, PCLine pcl)
        {
            // Polygons reuse the PolylineType record class with a different shape-type argument.
            ShapeFile.PolylineType pt = new ShapeFile.PolylineType(15);
            pt.parts.Add(v);
            sf.m_vItems.Add(pt);
            var attr = pcl.attDouble.FirstOrDefault();
            if (attr.Key != null && attr.Value != null)
            {
                var y = attr.Value;
                pt.vm = y.getValues();
            }

            if (!string.IsNullOrEmpty(pcl.name))
                sf.setAttribute(sf.m_vItems.Count - 1, "NAME", pcl.name);

            // PERIMETER and AREA are computed from the exported coordinates, like LENGTH for open
            // lines.
            sf.setAttribute(sf.m_vItems.Count - 1, "PERIMETER", Alvetro.Common.MGeometry.Geometry.calculateLength(v, true));
            sf.setAttribute(sf.m_vItems.Count - 1, "AREA", Alvetro.Common.MGeometry.Geometry.calcArea(v));
            // No empty check is needed here, since isPolygon requires at least 3 points.
            sf.setAttributeF(sf.m_vItems.Count - 1, "Z_VALUE", v.Average(x => x.z));
        }

        private static bool isPoint(List<EVector3D> v)
        {
            // Exactly one point makes a point record; two or more points that do not close form a
            // polyline.
            return v.Count == 1;
        }

        /// <summary>
        /// A polygon needs at least 3 points whose first and last coincide; for example a closed
        /// square is stored as 5 points.
        /// </summary>
        private static bool isPolygon(List<EVector3D> v) => v != null && v.Count >= 3 && v.First().equalTo(v.Last());

        protected void saveAsAutocad(PolylineCollectionParameters pcp, string fn)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineExportDxf)) return;

            // Contours read the DXF settings from a temporary store while the host builds its
            // lines, so the lines are fetched again between set and remove.
            if (_host is NMContours)
            {
                // Returns null when the user cancels, which ends the export before the lines are
                // fetched again.
                NMContours.DxfSettings cs = AutoForm.getFromUser<NMContours.DxfSettings>("Save as dxf");
                if (cs == null) return;
                Alvetro.Common.Utils.Temp.set("dxfsettings", cs);
                pcp = getPolylines();
                Alvetro.Common.Utils.Temp.remove("dxfsettings");

            }

            // One DXF holds the whole collection; the ready message follows the save.
            createAutoCadDrawing(pcp).save(fn, null, false);
            EUtil.showFileReadyMessage(fn, "File successfully saved");
        }

        /// <summary>
        /// Builds the drawing: single-point lines become DXF points, every other line becomes a
        /// polyline, and a line's name, when present, is used as its layer.
        /// </summary>
        private static NaviModel.AutoCad.AutoCadDrawing createAutoCadDrawing(PolylineCollectionParameters pcp)
        {
            List<PCLine> lines = pcp.getLines();
            AutoCad.AutoCadDrawing acd = new AutoCad.AutoCadDrawing();
            foreach (PCLine pcl in lines)
            {
                // A single point becomes a DXF point; any other line, including an empty one,
                // becomes a polyline.
                List<EVector3D> vv = pcl.getPoints();
                if (vv.Count == 1)
                {
                    NaviModel.AutoCad.AutoCadDrawing.Point p = new NaviModel.AutoCad.AutoCadDrawing.Point();
                    p.p0 = vv[0];
                    if (!string.IsNullOrEmpty(pcl.name)) p.layer = pcl.name;
                    acd.m_vEntities.Add(p);
                    continue;
                }

                NaviModel.AutoCad.AutoCadDrawing.Polyline sf = new NaviModel.AutoCad.AutoCadDrawing.Polyline();

                // The line's own point list is stored on the entity, not a copy.
                sf.m_vPoints = pcl.getPoints();
                if (!string.IsNullOrEmpty(pcl.name)) sf.layer = pcl.name;
                acd.m_vEntities.Add(sf);
            }

            return acd;
        }

        public void saveAsDxf(string fn, bool silent)
        {
            // Public variant for callers that pick the file name themselves; it checks ExportDxf
            // rather than LineExportDxf and passes silent on to the save.
            if (!DataModel.CheckProgramFeature(true, programFeatures.ExportDxf)) return;

            createAutoCadDrawing(getPolylines()).save(fn, null, silent);
        }

        void saveAsXyz(PolylineCollectionParameters pcp, string fn)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineExportXyz)) return;
            // 2 decimals is the value offered in the prompt.
            double numberOfDecimals = 2;
            if (!EUtil.GetUserValue("Number of decimals?", "Save as XYZ", ref numberOfDecimals, "", "numdecimals")) return;
            // The user's value is rounded into a format string, e.g. 2.4 becomes "F2".
            string nformat = "F" + ((int)Math.Round(numberOfDecimals)).ToString();

            double xyscale = GlobalUnitScheme.GetXYUnitScale();
            double zscale = GlobalUnitScheme.GetZUnitScale();

            List<List<EVector3D>> lines = pcp.vv_m;
            // writeFile returns null when the file cannot be opened, and the export ends quietly.
            StreamWriter sw = EFile.writeFile(fn);
            if (sw == null) return;
            // Lines are written one after another with no separator row between them.
            foreach (var vectors in lines)
            {
                for (int i = 0; i < vectors.Count; i++)
                {
                    // The first column is named N but holds x; each row is written as x,y,z in
                    // display units with invariant decimal points.
                    String N = (vectors[i].x * xyscale).ToString(nformat, CultureInfo.InvariantCulture);
                    String E = (vectors[i].y * xyscale).ToString(nformat, CultureInfo.InvariantCulture);
                    String D = (vectors[i].z * zscale).ToString(nformat, CultureInfo.InvariantCulture);
                    sw.WriteLine(N + "," + E + "," + D);
                }
            }

            sw.Close();
            EUtil.showFileReadyMessage(fn, "File successfully saved");
        }

        private void saveAsLatLon(PolylineCollectionParameters pcp, string fn)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineExportXyz)) return;
            SimpleGeodesy geodesy = null;
            // Without geodesy the points cannot be converted to longitude and latitude, so the
            // export stops.
            if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out geodesy)) return;

            List<List<EVector3D>> lines = pcp.vv_m;
            StreamWriter sw = EFile.writeFile(fn);
            if (sw == null) return;
            foreach (var vectors in lines)
            {
                for (int i = 0; i < vectors.Count; i++)
                {
                    // Converted from grid east and north to degrees; x holds longitude and y
                    // latitude.
                    var ll = geodesy.EN2LonLat_deg(vectors[i]);
                    String N = ll.y.ToString("F8", CultureInfo.InvariantCulture);
                    String E = ll.x.ToString("F8", CultureInfo.InvariantCulture);
                    String D = ll.z.ToString("F2", CultureInfo.InvariantCulture);
                    // Written as lon,lat,height: longitude and latitude with 8 decimals, height
                    // with 2.
                    sw.WriteLine(E + "," + N + "," + D);
                }
            }

            sw.Close();
            EUtil.showFileReadyMessage(fn, "File successfully saved");
        }

        private void saveAsGoogleEarth(PolylineCollectionParameters pcp, string fn)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineExportKml)) return;
            SimpleGeodesy geodesy = null;
            if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out geodesy)) return;

            GoogleEarthFile gef = new GoogleEarthFile();
            // One KML polyline per line, converted to degrees first.
            foreach (PCLine pcl in pcp.getLines())
            {
                var l = pcl.getPoints();
                l = en2ll(l, geodesy);
                // Unnamed lines are written with the name "Line".
                gef.addPolyline_LL(l, pcl.getName("Line"));
            }

            gef.Save(fn);
            EUtil.showFileReadyMessage(fn, "File successfully saved");
        }

        /// <summary>
        /// Grid to geographic conversion keeps the original z; an empty input gives an empty list.
        /// </summary>
        private static List<EVector3D> en2ll(List<EVector3D> line_EN, SimpleGeodesy geodesy)
        {
            // Capacity is preset to the input size, since every point is converted.
            List<EVector3D> output = new List<EVector3D>(line_EN.Count);
            if (line_EN.Count == 0) return output;

            foreach (var p in line_EN) //convert from grid to lon and lat
            {
                // Only x and y are converted; the original z is put back unchanged.
                var a = geodesy.EN2LonLat_deg(new EVector2D(p));
                output.Add(new EVector3D(a.x, a.y, p.z));
            }

            return output;
        }

        private void saveAsPipetracker(PolylineCollectionParameters pcp, string fn)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineExportPip)) return;
            // A track supplies the times and a runline supplies the KPs; both are required.
            IRovInfo vehicleTrack = GetDataModel().GetRovInfoProvider();
            NMRunline runline = GetDataModel().GetKpProvider();

            if (vehicleTrack == null)
            {
                EMessageBox.ShowError("Each pipe record contains a timestamp. The time is extracted from the track.",
                    "No track");
                return;
            }

            if (runline == null)
            {
                EMessageBox.ShowError("No runline!", "Save pipetracker data");
                return;
            }

            // Two values are requested: the spacing between records and the largest gap that may
            // be interpolated across.
            List<double> v = AutoForm.GetDoublesFromUser("Pipe Record Interpolation", "Save as Pipetracker",
                "Record distance{XY;1}|Max allowed gap{XY;10}", true);
            if (v == null) return;
            // Anything other than exactly two values ends the export.
            if (v.Count != 2) return;
            double interpolateDistance_m = v[0];
            double maxGap_m = v[1];

            List<Alvetro.Common.MGeometry.EVector3D> list = new List<Alvetro.Common.MGeometry.EVector3D>();
            List<double> ts = new List<double>();

            // Times are stored as seconds relative to now and used only to order the points; the
            // output reads the real times again.
            DateTime epoch = DateTime.Now;
            foreach (var pc in pcp.vv_m)
            {
                foreach (var p in pc)
                {
                    // The time lookup takes centimetres, hence the factor 100. Points with no
                    // track time are dropped.
                    DateTime time = GetDataModel().getTimeForPosition(p * 100);
                    if (time == DateTime.MinValue) continue;
                    list.Add(p);
                    ts.Add((time - epoch).TotalSeconds);
                }
            }

            if (list.Count == 0)
            {
                EMessageBox.ShowError("No records with valid time, please add a track", "Save as Pipetracker");
                return;
            }

            // Sorts the points by time, then splits the sequence wherever a gap exceeds maxGap_m,
            // so interpolation never bridges holes in the track.
            Alvetro.Common.MGeometry.Geometry.Sort(list, ts);
            // For example, with a 10 m max gap, points at 0, 5, 30 and 35 m along the track become
            // two pieces, 0 to 5 and 30 to 35.
            var lines = Alvetro.Common.MGeometry.Geometry.splitLine(list, maxGap_m);
            list = new List<EVector3D>();
            // Each piece is interpolated at the record spacing and the pieces are joined back into
            // one list.
            foreach (var l in lines)
                list.AddRange(Alvetro.Common.MGeometry.Geometry.interpolatePolyline(l, interpolateDistance_m, false,
                    false));
            StreamWriter sw = EFile.writeFile(fn);
            if (sw == null) return;

            StringBuilder sb = new StringBuilder(500);
            for (int i = 0; i < list.Count; i++)
            {
                EVector3D p = list[i];
                sb.Clear();

                // Time and KP are looked up again for each interpolated point, since interpolation
                // created new positions.
                DateTime time = GetDataModel().getTimeForPosition(p * 100);
                double kp = GetDataModel().GetKp(p);
                // Points with no time or with the 1e300 KP sentinel are left out of the file.
                if (time == DateTime.MinValue || kp == 1e300) continue;
                // The placeholder '¤' stands in for ':' and is then replaced; a literal ':' in a
                // custom DateTime format is the culture time separator and would not always print
                // as a colon.
                sb.Append(time.ToString("yyyy¤MM¤dd¤HH¤mm¤ss.fff").Replace('¤', ':'));
                sb.Append("\t");
                // Columns are tab-separated: timestamp, x, y, KP, z and the fixed last field;
                // coordinates use 3 decimals and KP 5.
                sb.Append(p.x.ToString("F3", CultureInfo.InvariantCulture));
                sb.Append("\t");
                sb.Append(p.y.ToString("F3", CultureInfo.InvariantCulture));
                sb.Append("\t");
                sb.Append(kp.ToString("F5", CultureInfo.InvariantCulture));
                sb.Append("\t");
                sb.Append(p.z.ToString("F3", CultureInfo.InvariantCulture));
                sb.Append("\t");
                // A fixed final column written for every record.
                sb.Append("16");
                sw.WriteLine(sb.ToString());
            }

            sw.Close();
            EUtil.showFileReadyMessage(fn, "File successfully saved");
        }

        protected delegate void multiplesavedel(List<PolylineCollectionParameters> pcps, string filter);

        protected void saveMultiplePolylineCollections(string filter, multiplesavedel save,
            List<PolylineCollectionParameters> pcps = null)
        {
            string fn;
            // With no list given, this host's lines become the single collection to export.
            if (pcps == null)
            {
                PolylineCollectionParameters pcp = getPolylines();

                pcps = new List<PolylineCollectionParameters>();
                pcps.Add(pcp);
            }

            // Returns null when cancelled, which ends the export.
            fn = EFile.saveFileDialog(filter);

            if (fn == null) return;

            try
            {
                // Unlike savePolylineCollection, every exception is caught and shown.
                save(pcps, fn);
            }
            catch (Exception e)
            {
                EMessageBox.ShowError(e.Message, "An error was ocured");
            }
        }

        private class PolylineExportPreferences : SelroNor.AutoForm.Host
        {
            /// <summary>
            /// 0 builds one mesh per collection, 1 one mesh per line; saveAsOBJ maps this onto its
            /// changeDiameter flag.
            /// </summary>
            public int selection = 0;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Radio("Export", ref selection,
                    new List<string>() { "One mesh per Catenary", "Individual meshes within Catenaries" });
            }
        }

        public class DiameterSettings:SelroNor.AutoForm.Host
        {
            public double interval_m = 1;
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // The last argument is null when the value is valid and otherwise carries the
                // validation text.
                v.DoubleWithXYUnit("Diameter", ref interval_m, 1, interval_m > 0 ? null : "Interval must be > 0");
            }
        }
        private class Choose3DModelPreferences : SelroNor.AutoForm.Host
        {
            /// <summary>
            /// When true the radius may come from the lines' own sources; when false the diameter
            /// below is used for every line.
            /// </summary>
            public bool originalDiam = true;
            public DiameterSettings settings = new DiameterSettings();
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Check("Keep original diameter", ref originalDiam, true, true, true);
                v.tabIn(!originalDiam);
                {
                    settings.ExposeGui(v);
                }
                v.tabOut();
            }
        }

        protected void saveAsOBJ(List<PolylineCollectionParameters> pcps, string fn)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.ExportWavefrontOBJ)) return;
            // 0 means no radius chosen yet; the mesh builders replace it with 1 when nothing sets
            // it.
            double r_m = 0;

            // Each ring around the line has 16 points.
            ushort segments = 16;
            bool changeDiameter = false;
            Choose3DModelPreferences choose3dModelDiam = new Choose3DModelPreferences();
            if (!new AutoForm(choose3dModelDiam, "Select Diameter", 300).ShowDialog(GlobalSingleton.MF))
                return;
            if (!choose3dModelDiam.originalDiam)
            {
                // The entered diameter is halved to a radius, e.g. 0.5 gives 0.25.
                r_m = choose3dModelDiam.settings.interval_m * 0.5;
            }
            // The mesh style question is only asked when the first collection has more than one
            // line; otherwise individual meshes are used.
            if (pcps.Count > 0 && pcps[0].vv_m.Count>1)
            {
                PolylineExportPreferences parameters = new PolylineExportPreferences();
                if (!new AutoForm(parameters, "Select Export Way", 300).ShowDialog(GlobalSingleton.MF))
                    return;
                // Despite its name, changeDiameter here picks the one-mesh builder and is passed
                // on as the oneMesh flag.
                if (parameters.selection == 0)
                    changeDiameter = true;
                else if (parameters.selection == 1)
                    changeDiameter = false;

            }

            CaltaTec.E3DModelExport geometry = new CaltaTec.E3DModelExport();
            int vertAmount = 0;
            List<EVector3D> testing = new List<EVector3D>();
            // originalDiam arrives in CheckProvider as its changeDiameter flag, so a source's own
            // diameter is applied only when the user kept the original diameter; otherwise r_m
            // keeps the entered value.
            if (changeDiameter)
                SaveOBJOneMesh(pcps, ref r_m, segments, choose3dModelDiam.originalDiam, changeDiameter, ref geometry, ref vertAmount, testing);
            else
                SaveOBJIndividualMeshes(pcps, ref r_m, segments, choose3dModelDiam.originalDiam, changeDiameter, ref geometry, ref vertAmount, testing);


            // Vertices are scaled by 100 before export, which turns metres into centimetres.
            Alvetro.Common.MGeometry.Geometry.Scale(geometry.allVertices, 100);
            // Names, vertices, faces and colours are parallel lists with one entry per mesh.
            CaltaTec.E3DModelExport.ExportOBJ(geometry.allNames, geometry.allVertices, geometry.allFaces, fn, geometry.allColors);
            EUtil.showFileReadyMessage(fn, "Save as obj", false);


        }

        /// <summary>
        /// Builds one mesh per collection: each line becomes rings of segments points, one ring per
        /// vertex, and the rings are then joined into faces. vertAmount carries the vertex offset
        /// into the next mesh so face indices stay global.
        /// </summary>
        protected void SaveOBJOneMesh(List<PolylineCollectionParameters> pcps, ref double r_m, ushort segments, bool trueDiam, bool oneMesh, ref CaltaTec.E3DModelExport geometry, ref int vertAmount, List<EVector3D> testing)
        {
            for(int i=0;i<pcps.Count;i++)
            {
                List<List<EVector3D>> verticeGroups = new List<List<EVector3D>>();
                // Fresh buffers per collection, so each collection becomes one mesh.
                List<double[]> vertices = new List<double[]>();
                List<int[]>faces=new List<int[]>();
                List<double[]> colors = new List<double[]>();
                List<int> counterPart = new List<int>();
                // Reassigned for each line, so the mesh takes its name from its last line; for the
                // known source types that is the parent's name on this path.
                string name = "";
                try
                {
                    for (int j = 0; j < pcps[i].vv_m.Count; j++)
                    {
                        List<EVector3D> verticeGroup = new List<EVector3D>();
                        verticeGroups.Add(verticeGroup);
                        // Reading by index keeps the lines in the collection, unlike getLine.
                        PolylineCollectionParameters.PCLine line = pcps[i].GetLineWithoutRemovingIt(j);
                        // May replace line with a corner-rounded copy and may change r_m. Since
                        // r_m is passed by ref, a radius set by one line carries over to the next.
                        name = CheckProvider(ref line,ref r_m, colors, trueDiam, oneMesh, j);

                        // A zero radius means no diameter was chosen or found, so 1 is used
                        // instead.
                        if (r_m == 0)
                            r_m = 1;
                        List<EVector3D> curve = line.getPoints();
                        // counterPart records the point count per line, which tells
                        // ConnectCylinderFaces where one tube ends and the next begins.
                        counterPart.Add(curve.Count);
                        // Each point adds a ring of segments points, e.g. a 10-point line with 16
                        // segments gives 160 vertices.
                        for(int k=0;k<curve.Count;k++)
                        {
                            // The last point has no next point, so its ring is oriented along the
                            // incoming segment. A one-point line throws here and is reported by
                            // the catch.
                            if(k==curve.Count-1)
                            {
                                var unitVector = new EVector3D(curve[k] - curve[k - 1]).normalize();
                                var points = Alvetro.Common.MGeometry.Geometry.PointsInRing(unitVector, curve[k], r_m, segments);
                                foreach(var point in points)
                                {
                                    verticeGroup.Add(point);
                                }
                            }else
                            {
                                // Other rings face along the outgoing segment to the next point.
                                var unitVector = new EVector3D(curve[k + 1] - curve[k]).normalize();
                                var points = Alvetro.Common.MGeometry.Geometry.PointsInRing(unitVector, curve[k], r_m, segments);
                                foreach (var point in points)
                                {
                                    verticeGroup.Add(point);
                                }
                            }

                        }
                    }
                    // vertAmount offsets the face indices by the vertices of all earlier meshes.
                    CaltaTec.E3DModelExport.ConnectCylinderFaces(verticeGroups, vertices, faces, colors, counterPart, segments, vertAmount);
                    geometry.allVertices.Add(vertices);
                    geometry.allFaces.Add(faces);
                    geometry.allColors.Add(colors);
                    geometry.allNames.Add(name);
                    // Uses index i, which lines up with the mesh just added only if no earlier
                    // collection failed and skipped its Add.
                    vertAmount = vertAmount + geometry.allVertices[i].Count;
                }
                catch(Exception e)
                {
                    // A failing collection is reported and skipped, and the loop goes on with the
                    // next one.
                    EMessageBox.ShowError(e.Message, "An error has occured while exporting to obj");
                }


            }
        }

        /// <summary>
        /// Builds one mesh per line. Each line is extended by the first segment of the next line so
        /// that consecutive tubes meet without a gap.
        /// </summary>
        protected void SaveOBJIndividualMeshes(List<PolylineCollectionParameters> pcps, ref double r_m, ushort segments, bool trueDiam, bool oneMesh, ref CaltaTec.E3DModelExport geometry, ref int vertAmount, List<EVector3D> testing)
        {
            for (int i = 0; i < pcps.Count; i++)
            {
                try
                {
                    // Pre-incremented at each call, so part numbers in mesh names start at 1.
                    int exactNumberOfCatenaryPart = 0;
                    for (int j = 0; j < pcps[i].vv_m.Count; j++)
                    {
                        // New buffers for each line, so every line becomes its own mesh.
                        List<List<EVector3D>> verticeGroups = new List<List<EVector3D>>();
                        List<EVector3D> verticeGroup = new List<EVector3D>();
                        verticeGroups.Add(verticeGroup);

                        List<double[]> vertices = new List<double[]>();
                        List<int[]> faces = new List<int[]>();
                        List<double[]> colors = new List<double[]>();
                        List<int> counterPart = new List<int>();
                        string name = "";
                        PolylineCollectionParameters.PCLine line = pcps[i].GetLineWithoutRemovingIt(j);
                        // oneMesh is false on this path, so CheckProvider builds a per-line name,
                        // with a part number for catenary segments.
                        name = CheckProvider(ref line, ref r_m, colors, trueDiam, oneMesh, ++exactNumberOfCatenaryPart);

                        if (r_m == 0)
                            r_m = 1;
                        List<EVector3D> curve = line.getPoints();

                        // The last line has no successor to connect to.
                        if (j != pcps[i].vv_m.Count - 1)
                        {
                            List<EVector3D> nextCurve = pcps[i].GetLineWithoutRemovingIt(j + 1).getPoints();
                            if (nextCurve != null && nextCurve.Count > 1)
                            {
                                // Adds the next line's start only when it is not already this
                                // line's end, so no zero-length segment occurs. This changes the
                                // line's own point list.
                                if (!curve[curve.Count - 1].equalTo(nextCurve[0]))
                                    curve.Add(nextCurve[0]);
                                curve.Add(nextCurve[1]);
                            }
                        }
                        // Counted after any points taken from the next line, so the bridge belongs
                        // to this tube.
                        counterPart.Add(curve.Count);
                        for (int k = 0; k < curve.Count; k++)
                        {
                            if(k==curve.Count - 1)
                            {
                                var unitVector = new EVector3D(curve[k] - curve[k - 1]).normalize();
                                var points = Alvetro.Common.MGeometry.Geometry.PointsInRing(unitVector, curve[k], r_m, segments);
                                foreach (var point in points)
                                {
                                    verticeGroup.Add(point);
                                }
                            }else
                            {
                                var unitVector = new EVector3D(curve[k + 1] - curve[k]).normalize();
                                var points = Alvetro.Common.MGeometry.Geometry.PointsInRing(unitVector, curve[k], r_m, segments);
                                foreach (var point in points)
                                {
                                    verticeGroup.Add(point);
                                }
                            }

                        }
                        CaltaTec.E3DModelExport.ConnectCylinderFaces(verticeGroups, vertices, faces, colors, counterPart, segments, vertAmount);
                        geometry.allVertices.Add(vertices);
                        geometry.allFaces.Add(faces);
                        geometry.allColors.Add(colors);
                        geometry.allNames.Add(name);
                        // The offset advances by the vertices of the mesh just added, read from
                        // the end of the list.
                        vertAmount = vertAmount + geometry.allVertices[geometry.allVertices.Count - 1].Count;
                    }
                }
                catch (Exception e)
                {
                    // A failure skips the rest of that collection's lines, since the try wraps the
                    // whole inner loop.
                    EMessageBox.ShowError(e.Message, "An error has occured while exporting to obj");
                }

            }
        }

        /// <summary>
        /// Picks the colour and mesh name from the line's source object and, when changeDiameter is
        /// set and the source has a positive diameter, sets the radius. When polyline is true the
        /// name is the parent's, otherwise a per-line name.
        /// </summary>
        protected string CheckProvider(ref PolylineCollectionParameters.PCLine line, ref double radius, List<double[]> colors, bool changeDiameter, bool polyline, int part)
        {
            string name = "";
            // The object passed to addLine when the host built the line; null for lines made by
            // the parameterless constructor.
            var provider = line.GetLineProvider();
            if (provider is EDigitizedLine)
            {
                EDigitizedLine digitizedLine = provider as EDigitizedLine;
                if (digitizedLine != null)
                {
                    // Colour channels are scaled from 0–255 to 0–1, e.g. 255 becomes 1.0 and 128
                    // about 0.502.
                    colors.Add(new double[] { digitizedLine.color.R / 255.0, digitizedLine.color.G / 255.0, digitizedLine.color.B / 255.0 });
                    var parent = digitizedLine.m_Parent;
                    name = polyline ? parent.EModel.Name : digitizedLine.EModel.Name;
                }
                // Only digitized lines are corner-rounded; a null result keeps the original line.
                List<EVector3D> fixedCorners = Alvetro.Common.MGeometry.Geometry.CurveALineWithCorners(line.getPoints());
                if (fixedCorners != null)
                {
                    PolylineCollectionParameters.PCLine curvedLine = new PolylineCollectionParameters.PCLine();
                    curvedLine.addPoints(fixedCorners);
                    // Replacing line through ref makes the caller mesh the rounded copy, which has
                    // no provider.
                    line = curvedLine;
                }
            }
            else if (provider is OnlineCatenaryLineSegment)
            {
                OnlineCatenaryLineSegment curve = provider as OnlineCatenaryLineSegment;
                if (curve != null)
                {
                    colors.Add(new double[] { curve.color.R / 255.0, curve.color.G / 255.0, curve.color.B / 255.0 });
                    var parent = curve.m_Parent;
                    // Per-line names join parent, segment and part, e.g. "P_S_Part_2" for parent
                    // P, segment S and part 2.
                    name = polyline ? parent.EModel.Name : parent.EModel.Name + "_" + curve.EModel.Name + "_Part_" + part.ToString();
                    // A non-positive diameter leaves the radius as it was.
                    if (curve.diameter_m > 0 & changeDiameter)
                    {
                        radius = curve.diameter_m * 0.5;
                    }
                }
            }
            else if (provider is NMShapeFile)
            {
                NMShapeFile shapeObject = provider as NMShapeFile;
                if (shapeObject != null)
                {
                    colors.Add(new double[] { shapeObject.color.R / 255.0, shapeObject.color.G / 255.0, shapeObject.color.B / 255.0 });
                    var parent = shapeObject.m_Parent;
                    name = polyline ? parent.EModel.Name : shapeObject.EModel.Name;
                }
            }
            else if (provider is NaviModel.Runline.NMRunline)
            {
                Runline.NMRunline runline = provider as Runline.NMRunline;
                if (runline != null)
                {
                    colors.Add(new double[] { runline.color.R / 255.0, runline.color.G / 255.0, runline.color.B / 255.0 });
                    var parent = runline.m_Parent;
                    name = polyline ? parent.EModel.Name : runline.EModel.Name;
                }
            }
            else if (provider is GeneralPolyline)
            {
                GeneralPolyline curve = provider as GeneralPolyline;
                if (curve != null)
                {
                    var c = curve.m_Polyline.lineColor;
                    colors.Add(new double[] { c.R / 255.0, c.G / 255.0, c.B / 255.0 });
                    var parent = curve.m_Parent;
                    name = polyline ? parent.EModel.Name : curve.EModel.Name;
                    // Kept in metres, like diameter_m in the catenary branch above.
                    double lineDiam = curve.linediameter_m;
                    if (lineDiam > 0 & changeDiameter)
                    {
                        radius = lineDiam * 0.5;
                    }
                }
            }
            else if (provider is EPipeLine)
            {
                EPipeLine pipeline = provider as EPipeLine;
                if (pipeline != null)
                {
                    // Pipelines take their colour from the text colour.
                    var c = pipeline.GetTextColor();
                    colors.Add(new double[] { c.R / 255.0, c.G / 255.0, c.B / 255.0 });
                    var parent = pipeline.m_Parent;
                    name = polyline ? parent.EModel.Name : pipeline.EModel.Name;
                    // The pipe diameter comes in centimetres and is converted to metres, e.g. 50
                    // cm gives 0.5 m and a radius of 0.25.
                    double pipeDiam = pipeline.getPipeDiameterGeneral_cm() * 0.01;
                    if (pipeDiam > 0 & changeDiameter)
                    {
                        radius = pipeDiam * 0.5;
                    }
                }
            }else if(provider is TrackLine)
            {
                TrackLine tracks = provider as TrackLine;
                if(tracks!=null)
                {
                    var polyline3d = tracks.m_Polyline3D;
                    var c = polyline3d.lineColor;
                    colors.Add(new double[] { c.R / 255.0, c.G / 255.0, c.B / 255.0 });
                    var parent = tracks.m_Parent;
                    name = polyline ? parent.EModel.Name : tracks.EModel.Name;
                    // Track line diameter is also held in centimetres, so it is scaled to metres
                    // before halving.
                    double lineDiam = polyline3d.m_dLineDiameter_cm * 0.01;
                    if (lineDiam > 0 & changeDiameter)
                    {
                        radius = lineDiam * 0.5;
                    }

                }

            }
            // A provider of any other type, or none, yields an empty name and adds no colour.
            return name;
        }

        private void save_files(string ext, savePolyline save, programFeatures feature)
        {
            // A false feature check ends the export before any host is asked.
            if (!DataModel.CheckProgramFeature(true, feature)) return;
            // Runline containers write rln and rlx themselves; dig files always go through the
            // per-line path below.
            if (ext != ".dig")
            {
                var runlineContainer = _host as NMRunlineContainer;
                if (runlineContainer != null)
                {
                    // The container's SaveAs receives the extension without its dot, e.g. "rln".
                    runlineContainer.SaveAs(ext.Replace(".", ""));
                    return;
                }
            }

            string header = "Export as " + ext;
            // The extension is sent as the command, so the host can prepare its lines for that
            // format.
            PolylineCollectionParameters pcp = getPolylines(ext);

            List<PCLine> lines = pcp.getLines();
            if (lines.Count == 0)
            {
                EMessageBox.Show("The object contains no lines", header, MessageIcon.Warning);
                return;
            }

            // Returns null on cancel; otherwise it holds the folder and the name template.
            FileNameSettings fns = getFilenameSettingsFromUser(lines, ext);
            if (fns == null) return;

            string filename_template = fns.getFilenameTemplate();
            // The number width comes from the count of lines in the collection.
            string id_format = getIdFormat(pcp.vv_m.Count);

            string lastSaved = "";
            int savecount = 0;
            int linenumber = 1; //Never start with zero in the number. "Line 000" does not sound right
            List<string> usednames = new List<string>();
            foreach (PCLine pcl in lines)
            {
                // Starts from the full template path, including folder and extension, before the
                // tokens are replaced.
                string fn = filename_template;
                // A null line name removes the <NAME> token, since string.Replace treats a null
                // replacement as empty.
                fn = fn.Replace("<NAME>", pcl.name);
                // The line number width follows the line count, e.g. 12 lines give "{0:00}", so
                // names read 01 through 12.
                fn = fn.Replace("<LINENUMBER>", string.Format(id_format, linenumber++));

                // FixPath runs after the tokens are filled in, so line names become part of the
                // path first.
                fn = EUtil.FixPath(fn);
                fn = EnsureThatWeDoNotOverwriteTheSameFile(savecount, usednames, fn);

                try
                {
                    // Each line is written by the format's writer; savecount counts only writes
                    // that did not throw.
                    save(pcl, fn);
                    savecount++;
                    lastSaved = fn;
                }
                catch (Exception e)
                {
                    // A failing line is logged and the remaining lines are still written.
                    GlobalSingleton.LogError("E769943 Couldn't save file " + lastSaved + ", " + e.Message);
                }
            }

            if (savecount == 0)
            {
                EMessageBox.ShowError("Nothing was saved", header);
                return;
            }

            // One file gets the usual ready message; several files get a choice to open the
            // folder.
            if (savecount == 1)
            {
                EUtil.showFileReadyMessage(lastSaved, header);
                return;
            }

            int r = EMessageBox.Show(savecount.ToString() + " files successfully saved", header, "OK|Open containing folder{folder}", MessageIcon.Question);
            // Button index 1 is the second button, which opens the folder holding the last file.
            if (r == 1)
                EUtil.OpenFolder(lastSaved);
        }

        /// <summary>
        /// One zero per decimal digit of n: 5 gives "{0:0}", 120 gives "{0:000}". For n = 0 the
        /// result is "{0:}".
        /// </summary>
        private static string getIdFormat(int n)
        {
            string fmt = "{0:";
            for (; n > 0; n = n / 10)
                fmt += "0";
            fmt += "}";
            return fmt;
        }

        /// <summary>
        /// When the name is taken, the count saved so far is appended, e.g. "Line_3". The new name
        /// is not checked again against usednames.
        /// </summary>
        private string EnsureThatWeDoNotOverwriteTheSameFile(int numsaved, List<string> usednames, string k)
        {
            string path = Path.GetDirectoryName(k);
            string name = Path.GetFileNameWithoutExtension(k);
            string extension = Path.GetExtension(k);

            // Only the bare name is compared, so files in different folders or with different
            // extensions still count as clashes.
            if (usednames.Contains(name))
            {
                name = name + string.Format("_{0}", numsaved);
                // The new path is joined with a backslash from the folder, new name and original
                // extension.
                k = path + @"\" + name + extension;
            }

            // The name finally used is recorded, so a later line with the same name gets a suffix.
            usednames.Add(name);
            return k;
        }

        private class FileNameSettings : SelroNor.AutoForm.Host
        {
            string ext;

            /// <summary>
            /// Supplies the target folder; getFilenameTemplate joins it with the name template.
            /// </summary>
            ExportFolderUI ff = new ExportFolderUI();
            /// <summary>
            /// Defaults to the multi-file template; getFilenameSettingsFromUser then replaces it
            /// before the form opens.
            /// </summary>
            public string fntemplate = getDefaultTemplateForMultipleFiles();

            public FileNameSettings(string ext)
            {
                this.ext = ext;
            }

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                ff.ExposeGui(v);
                // The button next to the name opens a menu of the tokens.
                v.StringButton("Name", ref fntemplate, "...", onClick);
            }

            void onClick()
            {
                ContextMenuStrip cms = new ContextMenuStrip();
                cms.ItemClicked += cms_ItemClicked;
                cms.Items.Add("<NAME>");
                cms.Items.Add("<LINENUMBER>");
                cms.Show(Cursor.Position);
            }

            void cms_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
            {
                // A picked token is appended to the end of the template.
                fntemplate += e.ClickedItem.Text;
            }

            public string getFilenameTemplate()
            {
                return EUtil.ensureExtension(ff.getFolder() + @"\" + fntemplate, ext);
            }

            public static string getDefaultTemplateForMultipleFiles()
            {
                return "<NAME>_<LINENUMBER>";
            }
        }

        private FileNameSettings getFilenameSettingsFromUser(List<PCLine> lines, string ext)
        {
            // The caption shows the line count and extension, e.g. "Export 3 file(s) as .rln".
            FileNameSettings fns = new FileNameSettings(ext);
            // For a single line its own name is offered; for several lines the template remembered
            // from the last multi-file export is offered, and a new one is remembered only after
            // OK.
            AutoForm af = new AutoForm(fns, "Export " + lines.Count + " file(s) as " + ext, 400,true);
            if (lines.Count == 1)
            {
                fns.fntemplate = lines[0].name;
            }
            else
            {
                fns.fntemplate = Alvetro.Utils.Recent.getString("MultiFileNameTemplate",
                    FileNameSettings.getDefaultTemplateForMultipleFiles());
            }

            if (!af.ShowDialog(GlobalSingleton.MF))
                return null;
            // The template is remembered only after OK and only for multi-file exports.
            if (lines.Count > 1)
                Alvetro.Utils.Recent.setString("MultiFileNameTemplate", fns.fntemplate);

            return fns;
        }

        #endregion

        /// <summary>
        /// A runline inside a container is written by the container itself; any other line is
        /// written from its points and KPs as segment rows.
        /// </summary>
        public static void saveAsRunlineRlx(PCLine line, string fn)
        {
            var lineObject = line.GetLineProvider();
            NMRunline r = lineObject as NMRunline;
            if (r != null)
            {
                // A runline whose parent is a container is saved through the container's SaveRLX.
                var parent = r.m_Parent as NMRunlineContainer;
                if (parent != null)
                {
                    parent.SaveRLX(fn);
                    return;
                }
            }

            // writeFile returns null when the file cannot be opened, and nothing is written.
            StreamWriter sb = EFile.writeFile(fn);
            if (sb == null) return;
            List<Alvetro.Common.MGeometry.EVector3D> v_m;
            List<double> vkp;
            if (!getPointsAndKps(line, out v_m, out vkp)) return;
            // The first line is a comment holding the time of export.
            sb.WriteLine("# " + DateTime.Now.ToStringEE());
            // Header row: the file name in quotes, then fixed fields including the unit "Meter".
            sb.WriteLine("\"" +
                         System.IO.Path.GetFileNameWithoutExtension(fn) +
                         "\"; 64; 0.0000; \"Meter\"");
            // One builder is cleared and reused for every row.
            StringBuilder sbb = new StringBuilder(500);
            // One row per segment: start x;y, end x;y, start KP, end KP, then fixed fields. N
            // points give N-1 rows.
            for (int i = 1; i < v_m.Count; i++)
            {
                string s0 = v_m[i - 1].x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                string s1 = v_m[i - 1].y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                string s2 = v_m[i].x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                string s3 = v_m[i].y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);

                sbb.Clear();
                sbb.Append(s0);
                sbb.Append(';');
                sbb.Append(s1);
                sbb.Append(';');
                sbb.Append(s2);
                sbb.Append(';');
                sbb.Append(s3);
                sbb.Append(';');
                // KPs use 7 decimals, coordinates 3, all with invariant decimal points.
                sbb.Append(vkp[i - 1].ToString("F7", System.Globalization.CultureInfo.InvariantCulture));
                sbb.Append(';');
                sbb.Append(vkp[i].ToString("F7", System.Globalization.CultureInfo.InvariantCulture));
                sbb.Append(';');
                sbb.Append("0;1;64");
                sb.WriteLine(sbb.ToString());
            }

            sb.Close();
        }

        /// <summary>
        /// Uses the line's "KP" attribute when it has one value per point. Otherwise KP is computed
        /// from the distance along the line in km, starting at 0; e.g. at 500 m along a 2000 m line
        /// the KP is 0.5. A zero-length line divides by zero. The return value is always true.
        /// </summary>
        private static bool getPointsAndKps(PCLine line, out List<Alvetro.Common.MGeometry.EVector3D> v_m,
            out List<double> vkp)
        {
            v_m = line.getPoints();
            // A missing attribute comes back as an empty list, which fails the count test and
            // falls through to computed KPs.
            vkp = line.getDoubles("KP");
            if (vkp == null || vkp.Count != v_m.Count)
            {
                // calculateDal gives the cumulative distance at each point, starting at 0 for the
                // first.
                List<double> dal = Alvetro.Common.MGeometry.Geometry.calculateDal(v_m);
                // Last throws on an empty line, before any KP is computed.
                double totalLength_m = dal.Last();
                double startKp = 0;
                double totalLength_Km = totalLength_m * 0.001;
                vkp = new List<double>(dal.Count);
                for (int i = 0; i < v_m.Count; i++)
                {
                    double l = dal[i] / totalLength_m;
                    // With startKp fixed at 0 this reduces to dal[i] / 1000, the distance along
                    // the line in km.
                    double d = (totalLength_Km - startKp) * l + startKp;
                    vkp.Add(d);
                }
            }

            return true;
        }

        public static void saveAsRunlineRln(PCLine line, string fn)
        {
            List<Alvetro.Common.MGeometry.EVector3D> v_m;
            List<double> vkp;
            if (!getPointsAndKps(line, out v_m, out vkp)) return;
            StreamWriter sb = EFile.writeFile(fn);
            if (sb == null) return;

            // A blank name falls back to the file name without extension.
            var n = string.IsNullOrWhiteSpace(line.name) ? System.IO.Path.GetFileNameWithoutExtension(fn) : line.name;
            sb.WriteLine("\"" + n + "\"");
            for (int i = 0; i < v_m.Count; i++)
            {
                double n0 = v_m[i].x;
                double n1 = v_m[i].y;
                double vkp0 = vkp[i];

                string s0 = n0.ToString("F3", CultureInfo.InvariantCulture);
                string s1 = n1.ToString("F3", CultureInfo.InvariantCulture);
                string s2 = vkp0.ToString("F6", CultureInfo.InvariantCulture);
                // Each row is x, y and KP separated by spaces; coordinates use 3 decimals and KP
                // 6.
                sb.WriteLine(s0 + " " + s1 + " " + s2);
            }

            sb.Close();
        }

        protected static void saveAsDigitizedLine(PCLine line, string fn)
        {
            EDigitizedLine.saveAs(line.getPoints(), 1, fn);
        }

        #endregion

        /// <summary>
        /// Per-line writer used by save_files: one PCLine and its target file name.
        /// </summary>
        private delegate void savePolyline(PCLine line, string fn);

        #region Content

        private DataModel GetDataModel()
        {
            return GlobalSingleton.DataModel;
        }

        private void onCreateDigitizedLine()
        {
            // One digitized line per collected line, all named after the host.
            foreach (var points in getPolylines().getPointLists())
            {
                GlobalSingleton.DataModel.addDigitizedLine(points, _host.EModel.Name);
            }
        }

        private  void onReverseLines()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineReverse)) return;
            // The lists in vv_m are the lines' own, so each is reversed in place before the
            // collection goes back.
            PolylineCollectionParameters pcp = getPolylines();
            for (int a = 0; a < pcp.vv_m.Count; a++)
            {
                var line = pcp.vv_m[a];
                // Reverses in place by swapping from both ends; this works because vv_m hands out
                // the lines' own lists.
                for (int i = 0, j = line.Count - 1; i < j; i++, j--)
                {
                    var x = line[i];
                    line[i] = line[j];
                    line[j] = x;
                }
                
            }

            // The host reads the reversed lines back from this collection.
            pcp.applyChanges(this._host);
        }

        private class CreatePolylineSettings : SelroNor.AutoForm.Host
        {
            /// <summary>
            /// Interpolation is on by default, with its settings nested below it.
            /// </summary>
            public bool interpolate = true;
            public InterpolateSettings interpolateSettings = new InterpolateSettings();
            public bool drape = true;
            public double distanceAboveSeafloor_m;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Check("Interpolate", ref interpolate, true, true, true);
                v.tabIn(interpolate);
                {
                    interpolateSettings.ExposeGui(v);
                }
                v.tabOut();
                v.Check("Drape polyline", ref drape, true, true, true);
                v.tabIn(drape);
                {
                    v.Double("Distance above seafloor", ref distanceAboveSeafloor_m, "m");
                }
                v.tabOut();
            }
        }

        private void onCreatePolyline()
        {
            var ps = new CreatePolylineSettings();

            // Cancelling the dialog creates nothing.
            if (!new AutoForm(ps, "Create Polyline",300,true).ShowDialog(GlobalSingleton.MF))
                return;

            // Each collected line becomes its own GeneralPolyline with the same settings.
            foreach (var points in getPolylines().getPointLists())
            {
                createPolyline(points, ps);
            }
        }

        /// <summary>
        /// Only the interpolated line is kept; the first setPoints is replaced right after. Line
        /// diameter and point size follow the interval, e.g. 1 m gives 5 cm and 0.1 m.
        /// </summary>
        private static void createPolyline(List<EVector3D> v_m, CreatePolylineSettings cps)
        {
            if (v_m == null)
                return;

            GeneralPolyline gp = new GeneralPolyline();
            // Points are scaled from metres to centimetres for the polyline.
            gp.setPoints(Alvetro.Common.MGeometry.Geometry.scale(v_m, 100));
            gp.m_Polyline.m_dLineDiameter_cm = (cps.interpolateSettings.interval_m * 100) / 20;
            gp.m_Polyline.m_dPointSize_m = cps.interpolateSettings.interval_m / 10;

            if (cps.interpolate)
            {
                v_m = Alvetro.Common.MGeometry.Geometry.interpolatePolyline(v_m,
                    cps.interpolateSettings.interval_m,
                    cps.interpolateSettings.keepOriginalPoints,
                    false);
            }

            gp.setPoints(Alvetro.Common.MGeometry.Geometry.scale(v_m, 100)); //back to centimeters
            
            if (cps.drape)
                doDrapeToTerrain(gp.getPolylines(), cps.distanceAboveSeafloor_m);

            // The polyline is added right away; draping finishes later when the command completes.
            gp.addToProject();
        }

        private void onCreateRunline()
        {
            double kp0 = 0;
            double kp1 = 0;
            // One collection, read through vv_m for the length and getPointLists for the runlines.
            var v = getPolylines();
            // A KP range is asked for only with one line, starting at 0 with the line's length in
            // km; with several lines every runline gets 0 to 0.
            if (v.vv_m.Count == 1)
            {
                kp1 = Alvetro.Common.MGeometry.Geometry.calculateLength(v.vv_m[0], true) * 0.001; //meterToKp
                if (!getKpRangeFromUser(ref kp0, ref kp1, "Create Runline")) return;
            }

            foreach (var points in v.getPointLists())
            {
                // Each runline is built from centimetre points with the same KP range.
                NMRunlineContainer.newFromPoints(Alvetro.Common.MGeometry.Geometry.scale(points, 100), kp0,
                    kp1, "Runline");
            }
        }

        private static bool getKpRangeFromUser(ref double kp0, ref double kp1, string caption)
        {
            // The form starts with the current values, and they are copied back only on OK.
            KpRangeHost krh = new KpRangeHost();
            krh.kp0 = kp0;
            krh.kp1 = kp1;
            if (!new AutoForm(krh, "Range",300).ShowDialog(GlobalSingleton.MF))
                return false;
            kp0 = krh.kp0;
            kp1 = krh.kp1;
            return true;
        }

        private class KpRangeHost : SelroNor.AutoForm.Host
        {
            public double kp0;
            public double kp1;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.DoubleWithKPUnit("Start", ref kp0);
                v.DoubleWithKPUnit("End", ref kp1);
            }
        }

        private void onCreateTrack()
        {
            // getPoints takes only the first line, so the track follows just that line.
            var points = getPolylines().getPoints();
            CreateTrackParameters ctkp = CreateTrackParameters.FromUser();
            if (ctkp == null) return;
            // Track records are generated from the points with the user's track parameters.
            List<TrackRecord> trackRecords = ETrack.createTrackDataFromPolyline(points, ctkp);
            GlobalSingleton.DataModel.addTrackData(trackRecords, null);
        }

        private void onCreatekalmanFilteredLine()
        {
            List<List<EVector3D>> vvvv_m = getPolylines().getPointLists();
            EToppingManager tm = GlobalSingleton.DataModel.GetToppingManager(true);
            foreach (var vvv_m in vvvv_m)
            {
                // The filter works on centimetre points, hence the factor 100.
                List<EVector3D> vv = new List<EVector3D>(vvv_m.Select(x => x * 100));
                LineFilter lf = new LineFilter();
                var s = GlobalSingleton.DataModel.projectSettings.pipeTrackerSettings;
                // Flexibility comes from the project's pipe tracker settings.
                lf.setFlexibility(s.m_dPipeFilterFlexibilityHoritontal, s.m_dPipeFilterFlexibilityVertical);
                List<LineFilter.LineFilterPoint> tp = new List<LineFilter.LineFilterPoint>();
                // The same quality vector is used for every point, with the horizontal value in x
                // and y and the vertical one in z.
                EVector3D op = new EVector3D(s.m_nPipeTrackerQualityH_cm, s.m_nPipeTrackerQualityH_cm,
                    s.m_nPipeTrackerQualityV_cm);
                List<EVector3D> os = new List<EVector3D>(vvv_m.Count);
                for (int i = 0; i < vvv_m.Count; i++)
                    os.Add(op);
                List<LineFilter.OptionsTypes> ot = new List<LineFilter.OptionsTypes>();
                for (int i = 0; i < vvv_m.Count; i++)
                    ot.Add(LineFilter.OptionsTypes.None);
                // KPs are computed from the centimetre points and used to place the display
                // points.
                List<double> vkp = Alvetro.Common.MGeometry.Geometry.calculateReasonableKpLine(vv);
                double minKp = vkp.Min();
                double maxKp = vkp.Max();
                List<double> dpts = new List<double>();
                {
                    // Two display points per metre of KP range, e.g. KP 0.0 to 0.5 gives 1000
                    // points. A range below 0.5 m rounds to 0 points, and a range of 1 makes n - 1
                    // zero.
                    int n = (int)Math.Round((maxKp - minKp) * 1000) * 2;
                    for (int i = 0; i < n; i++)
                    {
                        // Display KPs are spread evenly from minKp to maxKp inclusive.
                        double d = i * (maxKp - minKp) / (n - 1) + minKp;
                        dpts.Add(d);
                    }
                }

                lf.addPoints(vv, os, tp, ot, vkp);
                lf.setDisplayPoints(dpts);
                // Recalc runs the filter, after which the display points can be read out.
                lf.Recalc();
                List<EVector3D> verts = new List<EVector3D>();
                lf.getDisplayPoints(verts);
                GeneralPolyline ppc = new GeneralPolyline();

                ppc.setPoints(verts);
                // Each filtered line is added as a child of the manager and the manager is
                // refreshed.
                tm.AddChild(ppc);
                tm.Refresh(tm);
            }

        }

        private void onCreatePdfCrossProfiles()
        {
            double start = 0.0;
            double end = 0.0;
            ExportPDFOptions.unit unit = ExportPDFOptions.unit.Meter;
            double totalLength = 0;
            EVector3D prev = null;

            // getPoints consumes only the first line, so the range below follows that line.
            var points = getPolylines().getPoints();
            foreach (var p in points)
            {
                double len = 0;
                // Horizontal distances are summed, e.g. points 3 m and then 4 m apart give 7.
                if (prev != null)
                    len = prev.horizontalDistance(p);
                totalLength += len;
                prev = p;
            }

            // Without a KP provider the range runs from 0 to the whole horizontal length;
            // otherwise it is the KP at the first and last points, rounded to 5 decimals.
            end = Math.Floor(totalLength);

            if (GlobalSingleton.DataModel.GetKpProvider() != null)
            {
                var p0 = points.First();
                var p1 = points.Last();
                start = Math.Round(GlobalSingleton.DataModel.GetKp(p0.x * 100, p0.y * 100), 5);
                end = Math.Round(GlobalSingleton.DataModel.GetKp(p1.x * 100, p1.y * 100), 5);
                unit = ExportPDFOptions.unit.Kp;
            }

            ExportPDFCrossProfiles ePDFCrossProfiles = new ExportPDFCrossProfiles(start, end, unit);
            // Export starts only on OK.
            if (ePDFCrossProfiles.ShowDialog() == DialogResult.OK)
            {
                // The full selectable list goes on to drawProfileWindow for each page.
                ExportPdfProfiles(ePDFCrossProfiles.ExportOptions, GlobalSingleton.DataModel.getSelectables<ENMSelectable>(true));
            }

        }

        private void ExportPdfProfiles(ExportPDFOptions pdfExportOptions, List<ENMSelectable> selectables)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.ExportPdfProfiles))
            {
                return;
            }

            ProgressForm p = new ProgressForm("PDF Profiles", "Creating PDF Cross Profiles");
            // Cancel is disabled, so the export runs to the end or to a failed file.
            p.DisableCancel();
            p.Show(GlobalSingleton.MF);

            // Profiles are built for every line in the collection, not only the first.
            PolylineCollectionParameters pcp = getPolylines();
            List<List<ECrossProfile>> profileLists = new List<List<ECrossProfile>>();
            bool exportByKp = pdfExportOptions.m_Unit == ExportPDFOptions.unit.Kp;

            // Create chart points along each line
            foreach (var line in pcp.getPointLists())
            {
                List<EVector3D> chartPoints = new List<EVector3D>();
                List<ECrossProfile> profiles = new List<ECrossProfile>();
                List<double> stations;
                if (exportByKp)
                {
                    // In KP mode each vertex gets its KP from the data model.
                    stations = line.Select(x => GlobalSingleton.DataModel.GetKp(x.x * 100, x.y * 100)).ToList();
                }
                else
                {
                    double distance = 0;
                    EVector3D prev = null;
                    stations = new List<double>();
                    // Otherwise stations are cumulative 3D distances from the first vertex, e.g.
                    // 0, 5, 12.
                    foreach (var v in line)
                    {
                        if (prev != null)
                            distance += prev.Distance(v);
                        prev = v;
                        stations.Add(distance);
                    }
                }

                // Stations are stepped as integers at 1e-5 resolution, so adding the step does not
                // pile up floating-point drift and the end value is reached exactly. A step of 0
                // never ends.
                double resolution = 100000;
                long current = (long)Math.Round(pdfExportOptions.m_dStart * resolution);
                long last = (long)Math.Round(pdfExportOptions.m_dEnd * resolution);
                long step = (long)Math.Round(pdfExportOptions.m_dStep * resolution);
                List<double> chartStations = new List<double>();
                while (current <= last)
                {
                    double station = current / resolution;
                    // Each station is mapped to a point on the line by its position within the
                    // vertex stations.
                    chartPoints.Add(Alvetro.Common.MGeometry.Geometry.PointAlongLine(line, stations, station));
                    chartStations.Add(station);
                    current += step;
                }

                for (int i = 0; i < chartPoints.Count; i++)
                {
                    bool outside = false;
                    double station = chartStations[i];
                    if (station < pdfExportOptions.m_dStart || station > pdfExportOptions.m_dEnd)
                        outside = true;
                    p.Refresh();
                    // The first 10% of the bar covers building the profiles; fetching pages covers
                    // the rest.
                    p.onProgress(10.0 / line.Count * i * 0.01, "Creating Profiles");
                    if (!outside)
                    {
                        ECrossProfile profile = new ECrossProfile();
                        // The profile's KP is looked up from the chart point, whichever unit the
                        // stations use.
                        profile.kp = GlobalSingleton.DataModel.GetKp(chartPoints[i]);
                        profile.snapIndex = i;
                        // Every profile shares the same chart point list; snapIndex picks its own
                        // point in it.
                        profile.m_alignToLine_m = chartPoints;
                        // Half the entered profile width is stored on each profile.
                        profile.m_profileWidth_pct = pdfExportOptions.m_dProfileWidth / 2;
                        profiles.Add(profile);
                    }
                }

                profileLists.Add(profiles);
            }

            string lastFile = "";
            int fileIndex = 0;
            int pageCount = 0;
            // Each line's profiles go to their own file or files.
            foreach (var profiles in profileLists)
            {
                FileStream fs = null;
                bool fileNotCreated = true;
                while (fileNotCreated)
                {
                    string basePath = Path.GetDirectoryName(pdfExportOptions.m_sPDFPath) + "\\" + Path.GetFileNameWithoutExtension(pdfExportOptions.m_sPDFPath);
                    // With split on, every new file gets an increasing index, and the same counter
                    // goes on across lines.
                    string suffix = pdfExportOptions.m_nPDFSplit == 0 ? "" : "_" + (fileIndex++).ToString();
                    string filename = basePath + suffix + ".pdf";

                    try
                    {
                        // FileMode.Create overwrites an existing file.
                        fs = new FileStream(filename, FileMode.Create);
                        lastFile = filename;
                        fileNotCreated = false;
                    }
                    catch (Exception)
                    {
                        // Retry goes round the loop again, under the next index when splitting is
                        // on; any other answer ends the whole export.
                        if (EMessageBox.Show("Can not create file: " + filename, "Error creating file",
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand) != DialogResult.Retry)
                        {
                            return;
                        }
                    }
                }

                DateTime creationDate = DateTime.Now;
                if (ExportPDFCreationDate != DateTime.MinValue)
                    creationDate = ExportPDFCreationDate;

                Alvetro.Utils.PdfFile pdf = new Alvetro.Utils.PdfFile(fs, creationDate);
                pdf.title = "NaviModel Profiles";
                pdf.author = "NaviModel";

                int maxPages = int.MaxValue;
                // A split value above 0 caps the pages per file.
                if (pdfExportOptions.m_nPDFSplit > 0)
                    maxPages = pdfExportOptions.m_nPDFSplit;

                for (int i = 0; i < profiles.Count; i++)
                {
                    ECrossProfile profile = profiles[i];
                    p.onProgress((90.0 / profiles.Count * i + 10) * 0.01, "Fetching Profile Data");
                    p.Invalidate();
                    p.Update();
                    p.Refresh();
                    Application.DoEvents();

                    pageCount++;
                    // If the current pdf is full, continue in a new file
                    if (pageCount > maxPages)
                    {
                        pageCount = 0;
                        pdf.Close();
                        string path = pdfExportOptions.m_sPDFPath.TrimEnd(new char[] { '\\' });
                        fs = new FileStream(path + (fileIndex++).ToString() + ".pdf", FileMode.Create);
                        pdf = new Alvetro.Utils.PdfFile(fs, creationDate) { title = "NaviModel Profiles", author = "NaviModel" };
                    }

                    // Every 100th page tells the profile to free all of its cached data after use.
                    bool cleanAll = pageCount % 100 == 0;
                    // Each profile becomes one A4 landscape page.
                    Alvetro.Utils.PdfFile.PdfPage page = pdf.addPage(Alvetro.Utils.PdfFile.pageSize.A4Landscale);
                    if (TestRobotForm.playing)
                        page.pageCompressType = Alvetro.Utils.PdfFile.compressTypes.none;
                    // A fixed creation date also turns compression off, which gives byte-identical
                    // output between runs.
                    if (ExportPDFCreationDate != DateTime.MinValue)
                        page.pageCompressType = Alvetro.Utils.PdfFile.compressTypes.none;
                    page.setFont(pdf.getSimpleFont("Helvetica"), 10);

                    PdfGraphicsWrapper graphics = new PdfGraphicsWrapper(page, pdf);
                    profile.profile.allowDiskAccess = true;
                    profile.profile.cleanAllAfterUse = cleanAll;
                    profile.profile.SetProfileOptions(pdfExportOptions);
                    double minValue = double.MinValue;
                    double maxValue = double.MinValue;
                    // getProfilePath fills the minimum and maximum through the two refs, starting
                    // from double.MinValue.
                    List<EVector3D> profilePath = profile.getProfilePath(ref minValue, ref maxValue);
                    profile.createSegments(profilePath, minValue, maxValue);
                    // The page background comes from the export options.
                    profile.drawProfileWindow(graphics, pdfExportOptions.m_bgColor, selectables);
                }

                p.onProgress(1, "Done");
                p.Close();
                pdf.Close();
            }

            // Marshalled to the UI thread; only the last file written is reported.
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => EUtil.showFileReadyMessage(lastFile, "PDF Export", false)));
        }

        private void onCreateTINModelAlong()
        {
            // Null means the user cancelled.
            ModelAlongLine.TinAlongSettings tas = ModelAlongLine.getSettingsFromUser();
            if (tas == null) return;
            foreach (var points_m in getPolylines().getPointLists())
            {
                // One model along each line, built from centimetre points and added under the
                // digitized line manager.
                ModelAlongLine mal = new ModelAlongLine(tas, Alvetro.Common.MGeometry.Geometry.scale(points_m, 100));
                GlobalSingleton.DataModel.GetDigitizedLineManager(true)
                    .AddChild(mal);
            }
        }

        private void onCreateCorridorAlong()
        {
            List<double> v = AutoForm.GetDoublesFromUser(null, "Create corridor along " + _host.GetLabel(),
                "Width of corridor{XY;10}|Bulge interpolataion{deg;30}",
                true);
            if (v == null)
                return;
            foreach (var points_m in getPolylines().getPointLists())
            {
                // The width is converted from display units to metres; v[1] is passed as the bulge
                // step in degrees.
                List<EVector3D> n = Alvetro.Common.MGeometry.Geometry.createCorridor(GlobalUnitScheme.GetXYValueInMeter(v[0]), points_m, v[1]);
                GlobalSingleton.DataModel.addDigitizedLine(n, "Corridor");
            }
        }

        public class ParallelLinesSettings : SelroNor.AutoForm.Host
        {
            /// <summary>
            /// Counts of lines on each side, offset spacing, bulge step and turning radius, all
            /// edited in the dialog.
            /// </summary>
            public int linesLeft = 1;
            public int linesRight = 1;
            public double offset = 10;
            public double bulge = 10;
            public double radius = 10;
            public bool useConnections;
            public bool includeOriginal;
            public bool UseBoundary;
            public bool UseNoGoZones;
            public NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();
            public NMReference<Vessel> npObjectRef = new NMReference<Vessel>();
            public bool invertEveryOtherLine;
            public double Min;
            public double Max;
            bool range;
            bool customString;
            public string customStringPort = "-";
            public string customStringStarboard = "+";
            public bool HostIsRunline;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                string xyUnitName = Alvetro.Utils.GlobalUnitScheme.GetXYUnitShortName();

                // The validation text appears when the count is below 0; 0 is accepted.
                v.Int("Lines to the left", ref linesLeft, "", 1, linesLeft > -1 ? null : "It must be a positive integer");
                v.Int("Lines to the right", ref linesRight, "", 1, linesRight > -1 ? null : "It must be a positive integer");
                // Spacing is entered in display XY units; a value of -1 or less shows the
                // validation text.
                v.Double("Line Space", ref offset, xyUnitName, 1, offset > -1 ? null : "It must be a positive integer");
                v.Double("Bulge interpolation step", ref bulge, "degrees", 1);
                // The original line is only included in GetLines when this is ticked.
                v.Check2("Include original line", ref includeOriginal, false, true);
                v.Check2("Connect parallel lines", ref useConnections, true, true);
                if (!useConnections)
                    v.Check2("Invert every other line", ref invertEveryOtherLine, false, true);
                if (useConnections && !UseBoundary)
                {
                    //is auto turned on for connected lines
                    invertEveryOtherLine = true;
                    v.Double("Turning Radius", ref radius, xyUnitName, 1, radius > -1 ? null : "It must be a positive integer");
                }
                // The boundary selector appears only when lines are not connected.
                v.Check2("Use Boundary", ref UseBoundary, true, true);
                if (UseBoundary && !useConnections)
                {
                    BoundarySelectContextButtonHelper.addBoundary2(v, "Boundary", boundary);
                }
                // Exclusion zones are taken from the chosen vessel.
                v.Check2("Prevent Creation Through Exclusion Zones", ref UseNoGoZones, true, true);
                if (UseNoGoZones)
                {
                    AutoFormObjectSelecter.Selectable<Vessel>(v, "Vehicle", npObjectRef, "Vessel", true);
                }
                if (HostIsRunline)
                {
                    v.Check2("Use Range", ref range, true, true);
                    {
                        if (range)
                        {
                            v.DoubleWithKPUnit("Min", ref Min);
                            v.DoubleWithKPUnit("Max", ref Max);
                        }
                    }
                    v.Check2("Custom name", ref customString, true, true);
                    {
                        if (customString)
                        {
                            v.String("Port", ref customStringPort);
                            v.String("Starboard", ref customStringStarboard);
                        }
                    }
                }
            }

            /// <summary>
            /// Gives the signed offsets from left to right, with 0 only when the original is
            /// included, e.g. 1 left, 1 right, 10 spacing gives "-10 10".
            /// </summary>
            public string GetLines()
            {
                string s = "";
                for (int i = -linesLeft; i <= linesRight; i++)
                {
                    if (i == 0)
                    {
                        if (!includeOriginal) continue;
                    }
                    // Offsets use invariant formatting, so a decimal point survives parsing later.
                    s += (i * offset).ToString(CultureInfo.InvariantCulture);
                    if (i != linesRight) s += " ";
                }

                return s;
            }
        }

        public void onCreateParallelLines()
        {
            ParallelLinesSettings plsettings = new ParallelLinesSettings();

            // Loop until user provide correct parameters
            List<Alvetro.Common.MGeometry.EVector2D> parameters = new List<Alvetro.Common.MGeometry.EVector2D>();
            double param = 0;
            // Loops back to the dialog until every offset parses; the parameters list is not
            // cleared between tries.
            while (true)
            {
                // Cancel leaves without creating any lines.
                if (!new AutoForm(plsettings, "Create parallel lines",300,true).ShowDialog(GlobalSingleton.MF))
                {
                    return;
                }
                // Check parameters (Distances)
                string[] parms = EUtil.SplitString(plsettings.GetLines());
                int i = 0;
                for (; i < parms.Length; i++)
                {
                    // A failed parse stops the loop, and i then points at the bad value.
                    if (!EUtil.ParseWithXYUnit(parms[i], ref param)) break;
                    // Each offset goes into x of an EVector2D, with y left at 0.
                    parameters.Add(new Alvetro.Common.MGeometry.EVector2D(param, 0));
                }

                // All values parsed, so the dialog loop ends.
                if (i == parms.Length) break;
                EMessageBox.ShowError("Couldn't parse \"" + parms[i] + "\" as a number", "Interpret Input");
            }

            var runline = _host as NMRunline;

            // Runlines build their own parallel lines unless a boundary is used.
            if (runline != null && !plsettings.UseBoundary)
            {
                // The runline's own builder gets the settings, marked as coming from a runline
                // host.
                plsettings.HostIsRunline = true;
                runline.CreateParallelRunlines(plsettings);
                return;
            }

            // The host label is the base for the new line names.
            string name = _host.GetLabel();

            // Boundary in centimetres; a missing target gives a null host and so a null boundary,
            // which skips clipping.
            Alvetro.Common.MGeometry.EPolygon2D boundary1 = getPolylineCollectionBoundary(0.01, plsettings.boundary?.Target);


            foreach (PCLine pcLine in getPolylines().getLines())
            {
                // Each collected line is offset separately, in metres.
                List<EVector3D> v_m = pcLine.getPoints();

                // createParallelLines returns one line per offset, built with the bulge step.
                List<ParallelLine> lines =
                    Alvetro.Common.MGeometry.Geometry.createParallelLines(v_m, parameters, plsettings.bulge, false);

                // Clip the lines to the boundary
                if (boundary1 != null)
                    lines = Alvetro.Common.MGeometry.Geometry.ClipParallelLinesToBoundary(lines, boundary1);

                // If we are to use no-go zones do some rerouting
                if (plsettings.UseNoGoZones && plsettings.npObjectRef?.Target != null)
                {
                    var removeThelIndices = new List<int>();
                    for (int i = 0; i < lines.Count; i++)
                    {
                        var l1 = lines[i];
                        // The points before rerouting.
                        var currentPoints = l1.points;
                        if (ExclusionZone.NoGoZonesRoutePassesThrough(plsettings.npObjectRef.Target, currentPoints).Any())
                        {
                            // d is the spacing between the last two offsets, or the last offset
                            // itself when only one exists, e.g. offsets -10 and 10 give 20.
                            var d = parameters[parameters.Count - 1].x;
                            if (parameters.Count - 2 >= 0)
                                d = Math.Abs(parameters[parameters.Count - 1].x - parameters[parameters.Count - 2].x);
                            // The zone route replaces the line's points; the radius and d decide
                            // how far the detour stays from the zone.
                            l1.points = RouteAroundNoGoZones(plsettings.npObjectRef.Target, currentPoints, boundary1,
                                plsettings.radius, d);
                            // Tests currentPoints, the list before rerouting, which is never null
                            // here, so no index is ever added for removal.
                            if (currentPoints == null)
                            {
                                removeThelIndices.Add(i);
                            }
                        }
                    }

                    foreach (var indice in removeThelIndices)
                    {
                        // Offsets are removed alongside lines so both lists keep the same indexes.
                        lines.RemoveAt(indice);
                        parameters.RemoveAt(indice);
                    }
                }

                // If we have to modify the resulting multi-lines to make one connected line
                if (plsettings.useConnections)
                {
                    try
                    {
                        // Counts the lines on the left (negative offset); those come first in the
                        // list.
                        int numIn = parameters.Select(o => GlobalUnitScheme.GetXYValue(o.x)).Count(o => o < 0);
                        for (int i = 0; i <= numIn - 1; i++)
                        {
                            if (numIn % 2 != 0)
                            {
                                lines[i].points.Reverse();
                                i++;
                            }
                            else
                            {
                                lines[i + 1].points.Reverse();
                                i++;
                            }
                        }

                        // On the right side the first line and then every second one are reversed,
                        // e.g. with numIn = 2 and 5 lines, indexes 2 and 4.
                        for (int i = numIn; i <= lines.Count - 1; i++, i++)
                        {
                            lines[i].points.Reverse();
                        }


                        // Joins each line's end to the start of the next with a turn of the set
                        // radius. The last left-side line turns back onto the start of the
                        // original line.
                        for (int i = 0; i < numIn; i++)
                        {
                            // The last two points give the heading at the line's end for the turn.
                            EVector3D first = lines[i].points[lines[i].points.Count - 2];
                            EVector3D last = lines[i].points.Last();

                            if (i == numIn - 1)
                            {
                                // If last parallel line

                                EVector3D secondEnd = v_m[1];
                                // The turn is aimed at the first segment of the original line.
                                EVector3D firstEnd = v_m.First();
                                var turn = getShortestPathToBeginningFromEnd(first, last, plsettings.radius, firstEnd, secondEnd);
                                lines[i].points.AddRange(turn);
                                
                            }
                            else
                            {
                                // Normal case

                                var iNext = i + 1;
                                var turn = getShortestPathToBeginningFromEnd(first,
                                    last,
                                    plsettings.radius,
                                    lines[iNext].points.First(),
                                    lines[iNext].points[1]);
                                // Normal turns are put at the start of the next line.
                                lines[iNext].points.InsertRange(0, turn);
                            }
                        }

                        // The first right-side line is joined from the end of the original line.
                        // The lookahead at i + 1 runs past the last line and throws, which the
                        // catch below absorbs, so the lines made so far are kept.
                        for (int i = numIn; i < lines.Count; i++)
                        {
                            if (i == numIn)
                            {
                                // The last segment of the original line is where this turn starts.
                                EVector3D end0 = v_m[v_m.Count - 2];
                                EVector3D end1 = v_m.Last();
                                EVector3D first = lines[i].points[1];
                                EVector3D last = lines[i].points.First();

                                // The target is the first segment of the right line, given start
                                // first.
                                var turn = getShortestPathToBeginningFromEnd(end0,
                                    end1,
                                    plsettings.radius,
                                    last,
                                    first);
                                lines[i].points.InsertRange(0, turn);
                            }


                            EVector3D end1_rl = lines[i].points[lines[i].points.Count - 2];
                            EVector3D end2_rl = lines[i].points.Last();
                            int icurrent = i + 1;
                            // Turns from this line's end to the start of the next line, put in
                            // front of the next line.
                            var nextTurn = getShortestPathToBeginningFromEnd(end1_rl,
                                end2_rl, plsettings.radius,
                                lines[icurrent].points.First(),
                                lines[icurrent].points[1]);
                            lines[icurrent].points.InsertRange(0, nextTurn);
                        }
                    }
                    catch (Exception excc)
                    {
                        ECrashLog.writeLogLine(excc.ToString());
                        GlobalSingleton.LogMessage("Connecting Parallel lines failed");
                    }
                }

                // Nothing left for this line, so no lines are added.
                if (lines.Count == 0)
                    continue;

                // Names are kept unique within one source line's set only.
                List<string> usednames = new List<string>(lines.Count);

                for (int i = 0; i < lines.Count; i++)
                {
                    ParallelLine offsetLine = lines[i];
                    // Do not create lines with less then two points
                    if (offsetLine.points.Count < 2)
                        continue;

                    List<Alvetro.Common.MGeometry.EVector3D> pointList = offsetLine.points;
                    if (runline != null)
                    {
                        // Reached only with a boundary, since a runline without one returned
                        // earlier; the source runline is flagged to be saved and as parallel.
                        runline.RunlineType |= Alvetro.GeneralObject.GRunline.RunlineTypes.ToBeSaved | Alvetro.GeneralObject.GRunline.RunlineTypes.PARALLEL;

                        try
                        {
                            // Named from the loop index times the spacing, so names start at 0
                            // from the first line left to right, not from the signed offset; i is
                            // never negative here.
                            double current_i = (double)i * plsettings.offset;
                            string indexString = Alvetro.Utils.EUtil.FormatWithXYUnit(current_i);
                            // Negative value has '-' in it
                            if (i < 0) indexString = indexString.Replace("-", plsettings.customStringPort);
                            else indexString = plsettings.customStringStarboard + indexString;
                            // The runline container takes centimetre points.
                            pointList = Alvetro.Common.MGeometry.Geometry.scale(pointList, 100);
                            var newLine = (runline.m_Parent as Runline.NMRunlineContainer).AddNewRunlineFromPoints(
                                pointList, runline.StartKP, runline.EndKP,
                                Alvetro.GeneralObject.GRunline.RunlineTypes.PARALLEL, current_i,
                                indexString, true);
                            newLine.EModel.Name = indexString;
                            // Colour and display settings are copied from the source runline.
                            newLine.color = runline.color;
                            newLine.m_Polyline3D.m_dPointSize_m =
                                runline.m_Polyline3D.m_dPointSize_m; //point start/stop size
                            newLine.m_Polyline3D.m_bDrawAttributeWhenClose =
                                runline.m_Polyline3D.m_bDrawAttributeWhenClose;
                            newLine.m_Polyline3D.m_bDrawAttributeDirection =
                                runline.m_Polyline3D.m_bDrawAttributeDirection;
                            newLine.m_Polyline3D.m_bDrawSegmentsIDs = runline.m_Polyline3D.m_bDrawSegmentsIDs;
                            newLine.m_Polyline3D.m_bDrawAttributes = runline.m_Polyline3D.m_bDrawAttributes;
                            continue;
                        }
                        catch (Exception)
                        {
                            // A failing runline is skipped without a message.
                            continue;
                        }
                    }

                    // If this is another type of object
                    string newName = "";
                    // Positive distances get an explicit '+', while negatives already carry '-',
                    // e.g. "L +10" and "L -10".
                    if (offsetLine.distanceFromTheOriginal > 0)
                    {
                        newName = name + " +" + offsetLine.distanceFromTheOriginal.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        newName = name + " " + offsetLine.distanceFromTheOriginal.ToString(CultureInfo.InvariantCulture);
                    }

                    newName = GetMeUniqueName(usednames, newName);

                    // Added with the metre points, under the unique name.
                    GlobalSingleton.DataModel.addDigitizedLine(pointList, newName);

                }
            }
        }


        /// <summary>
        /// Adds _1, _2, ... until the name is free, then records it, e.g. "L +10" taken becomes "L
        /// +10_1".
        /// </summary>
        private static string GetMeUniqueName(List<string> usednames, string name)
        {
            int numsaved = 1;
            string newName = name;
            while (usednames.Contains(newName))
            {
                newName = name + string.Format("_{0}", numsaved);
                numsaved++;
            }
            usednames.Add(newName);
            return newName;
        }

        /// <summary>
        /// uses the exclusion zones of the target to route the line around them.
        /// </summary>
        protected List<EVector3D> RouteAroundNoGoZones(Vessel target,
            List<EVector3D> line, EPolygon2D boundary_cm, double radius,
            double distanceToKeepFromExlusionZone)
        {
            // A copy of the line, which receives the crossing points and the detour.
            var newline = new List<EVector3D>();
            newline.AddRange(line);
            var intersectionsPoints_cm = new List<EVector2D>();
            var polygon_cm = new EPolygon2D();
            // The first point's z is used for every new point.
            var z = line[0].z;

            var noGozoneIntersectingThroughLine = ExclusionZone.NoGoZonesRoutePassesThrough(target, line);
            // Several zones are merged into one box; a single zone is used with its own outline.
            if (noGozoneIntersectingThroughLine.Count > 1)
            {
                polygon_cm = GetCombinedExclusionZones(noGozoneIntersectingThroughLine);
            }
            else
            {
                polygon_cm = noGozoneIntersectingThroughLine[0].GetHostBoundaryPolygon_cm();
            }

            // The zone is enlarged by the spacing plus the turn radius, so the detour keeps clear
            // of the zone with room to turn.
            EPolygon2D expandedExclusionZonePolygon_cm = new EPolygon2D(polygon_cm.GetEnlargedPolygon(distanceToKeepFromExlusionZone + radius));


            // Fills intersectionsPoints_cm with the crossings and inserts them into newline.
            PrepareNewLineWithIntersectionPoints(line, expandedExclusionZonePolygon_cm, intersectionsPoints_cm, newline);

            // _cm
            var routeAroundExclusionZone = Alvetro.Common.MGeometry.Geometry.SkirtingAroundAvoidzone(intersectionsPoints_cm, boundary_cm, (EVector2D)newline.Last() * 100, expandedExclusionZonePolygon_cm).Select(cm_Point => cm_Point / 100).ToList();
            var firstIndex = 0;
            var lastIndex = 0;
            var removalLength = 0;

            // Scans every point, so for repeated matches the last index found wins.
            for (int i = 0; i < newline.Count(); i++)
            {
                // Rounded to 3 decimals so that points from two separate computations can still be
                // found equal.
                var currentVectorXY = new EVector2D(Math.Round(newline[i].x, 3), Math.Round(newline[i].y, 3)); //Convert to 2D to fit between outputs
                var value1XY = new EVector2D(Math.Round(routeAroundExclusionZone.First().x, 3), Math.Round(routeAroundExclusionZone.First().y, 3));
                var value2XY = new EVector2D(Math.Round(routeAroundExclusionZone.Last().x, 3), Math.Round(routeAroundExclusionZone.Last().y, 3));
                if (currentVectorXY == value1XY) firstIndex = i;
                if (currentVectorXY == value2XY)
                    lastIndex = i;
            }

            // The distance between the two matched indexes is the number of points removed.
            removalLength = Math.Abs(firstIndex - lastIndex);
            //index to insert the exclusion zone route
            var insertionLoc = firstIndex;

            // When the detour's last point matches earlier on the line than its first, insertion
            // starts at that lower index.
            if (firstIndex > lastIndex) insertionLoc = lastIndex;

            // Removes the points between the first and last matching indexes and puts the detour
            // in their place, reversed when the line crosses the zone in the opposite direction.
            newline.RemoveRange(insertionLoc, removalLength);
            //If the indexes are in reverse order then reverse the route outside of the zone
            if (firstIndex > lastIndex) routeAroundExclusionZone.Reverse();


            newline.InsertRange(insertionLoc, Alvetro.Common.MGeometry.Geometry.ConvertTo3D(routeAroundExclusionZone, z).ToList());
            // Corners are rounded with the turn radius in 2D, then z is put back.
            var newLine = Alvetro.Common.MGeometry.Geometry.ConvertTo3D(Alvetro.Common.MGeometry.Geometry.AddSoftTurnsToCornerBetweenTwoLines(Alvetro.Common.MGeometry.Geometry.ConvertTo2D(newline).ToList(), radius), z).ToList();
            return newLine;
        }

        /// <summary>
        /// This function Finds the intersections between the lines and the NoGoZone's and prepares new lines with the new points.
        /// </summary>
        private void PrepareNewLineWithIntersectionPoints(List<EVector3D> line, EPolygon2D expandedExclusionZonePolygon_cm,
                                                            List<EVector2D> intersectionsPoints_cm, List<EVector3D> newLine_m)
        {
            // Inserts each crossing with the expanded zone as a new point; j-- makes the loop test
            // the shortened segment again, so several crossings on one segment are all added in
            // order.
            for (int j = 0; j < line.Count - 1; j++)
            {
                // Working in centimetres to match the enlarged zone.
                EVector3D currentVectorXYZ = line[j] * 100;
                EVector3D nextVectorXYZ = line[j + 1] * 100;

                //Store the intersection Points but XY values only
                var currentPols = expandedExclusionZonePolygon_cm.intersections(new EVector2D(currentVectorXYZ), new EVector2D(nextVectorXYZ));
                currentPols.ForEach(currentPol =>
                {
                    // Each crossing is recorded once, even if several segments report it.
                    if (!intersectionsPoints_cm.Contains(currentPol)) intersectionsPoints_cm.Add(currentPol);
                });

                //Check if the intersection points actually lie between the line
                foreach (var intersection in currentPols)
                {
                    // The crossing is converted back to metres with the segment start's z.
                    EVector3D vector = new EVector3D(intersection, currentVectorXYZ.z) / 100;
                    //Check if the X,Y lie on the line and the Z is the same as the point
                    if (!newLine_m.Contains(vector) && IsPointPOnLineAB(intersection, (EVector2D)currentVectorXYZ, (EVector2D)nextVectorXYZ))
                    {
                        // The Contains check on newLine_m is what stops the repeat pass from
                        // inserting the same crossing twice.
                        newLine_m.Insert(j + 1, vector);
                        j--;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Combines the first zone with every zone whose bounding box overlaps another, then
        /// returns the bounding rectangle of all those points, so the result is always a box.
        /// </summary>
        private static EPolygon2D GetCombinedExclusionZones(List<ExclusionZone> noGoZones)
        {
            var polygonList = new List<EPolygon2D>();
            //Get all of the polygon zones
            foreach (var noGoZone in noGoZones)
            {
                // Every zone's outline in centimetres.
                polygonList.Add(noGoZone.GetHostBoundaryPolygon_cm());
            }

            var combinedPolygons = polygonList[0].getPoints();

            //Looping through all of the selected Exclusion zones to find ones that intersect one another
            for (int i = 0; i < polygonList.Count; i++)
            {
                for (int j = i + 1; j < polygonList.Count; j++)
                {
                    // Bounding boxes are compared, not the outlines themselves.
                    if (polygonList[i].boundingBoxInside(polygonList[j].getBoundingBox()))
                    {
                        //Add the polygon if it intersects with another polygon
                        combinedPolygons.AddRange(polygonList[j].getPoints());
                    }
                }
            }

            return new EPolygon2D(combinedPolygons).getBoundingBox().getPolygon();
        }

        private bool IsPointPOnLineAB(EVector2D p, EVector2D a, EVector2D b)
        {
            // p lies on AB when the two distances to the ends sum to the segment length, e.g.
            // A(0,0), B(10,0), P(4,0) gives 4 + 6 = 10 and lies on it, while P(4,3) gives 5 +
            // about 6.7 and does not.
            double lineLength = Math.Sqrt(Math.Pow((a.x - b.x), 2) + Math.Pow((a.y - b.y), 2));
            double lengthA = Math.Sqrt(Math.Pow((a.x - p.x), 2) + Math.Pow((a.y - p.y), 2));
            double lengthB = Math.Sqrt(Math.Pow((b.x - p.x), 2) + Math.Pow((b.y - p.y), 2));

            // Compared with a small relative tolerance so that rounding does not reject points
            // lying on the segment.
            return Math.Abs(lineLength - (lengthA + lengthB)) <= lineLength * 1e-9;
        }

        /// <summary>
        /// this function returns the shortest path from fromVectorA to fromVectorB to toVectorA to toVectorB.
        /// </summary>
        /// <param name="fromVectorA"></param>
        /// <param name="fromVectorB"></param>
        /// <param name="turnRadius_m"></param>
        /// <param name="toVectorA"></param>
        /// <param name="toVectorB"></param>
        /// <returns></returns>
        public static IEnumerable<EVector3D> getShortestPathToBeginningFromEnd(EVector3D fromVectorA,
            EVector3D fromVectorB, double turnRadius_m, EVector3D toVectorA, EVector3D toVectorB)
        {
            // Only x and y are used; z is dropped.
            var A2d = new EVector2D(fromVectorA.X, fromVectorA.Y);
            var B2d = new EVector2D(fromVectorB.X, fromVectorB.Y);
            var C2d = new EVector2D(toVectorA.X, toVectorA.Y);
            var D2d = new EVector2D(toVectorB.X, toVectorB.Y);
            // The factory gets the end segment and the target segment with the radius.
            var l = ShortestPathFactory.create(A2d, B2d, C2d, D2d, turnRadius_m).getShortestPath();
            return l.Select(x => new EVector3D(x));
        }

        public void onCreateCrossLines(string header = null)
        {
            // Runlines build their own cross lines.
            var runline = _host as NMRunline;
            if (runline != null)
            {
                runline.onCreateCrossRunlines();
                return;
            }

            // Null means cancel; otherwise v[0] is the cross line width and v[1] the spacing.
            List<double> v = AutoForm.GetDoublesFromUser("Lines Properties", header??"Create Cross Lines",
                "Width of cross lines{XY;20}|Distance between cross lines{XY;100}", false);
            if (v == null)
                return;
            foreach (PCLine line in getPolylines().getLines())
            {
                // Perpendicular lines along each collected line.
                List<List<EVector3D>> cl = Alvetro.Common.MGeometry.Geometry.CreatePerpendicularLines(line.getPoints(), v[0], v[1]);
                for (int i = 0; i < cl.Count; i++)
                    GlobalSingleton.DataModel.addDigitizedLine(cl[i], string.Format(CultureInfo.InvariantCulture, "Line {0:0.00}", i * v[1]));
            }

        }

        private void onCreateLawnMowerPattern()
        {
            EDigitizedLine dl = _host as EDigitizedLine;
            // Only digitized lines can host the pattern.
            if (dl == null) return;
            // The file time stamp makes default names differ between runs.
            var pls = new LawnMowerLineSettings {
                Boundary = dl,
                name = $"Lawn Mower Pattern {System.DateTime.Now.ToFileTimeUtc()}"
            };
            // The form is shown without waiting; OK and Cancel run the callbacks later, and the
            // settings stay attached to the line.
            new SelroNor.AutoForm(pls, "Create lawn mower pattern", 300, true).Show(GlobalSingleton.MF,
                host => LawnMowerLineSettings.OnLawnMowerPatternOK(pls),
                host => LawnMowerLineSettings.OnCancelLawnMowerPatternClicked(pls));
            dl.LawnMowerLineSettings = pls;
        }

        private class TubeSettings : SelroNor.AutoForm.Host
        {
            public double diameter = 0;
            public double pointDistance = 0;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // Both values must be above 0 to pass validation.
                v.DoubleWithXYUnit("Diameter", ref diameter, 1, diameter <= 0 ? "Diameter must be > 0" : null);
                v.DoubleWithXYUnit("Point Distance", ref pointDistance, 1, pointDistance <= 0 ? "Point Distance must be > 0" : null);
            }
        }
        private void onCreateTubeCloud()
        {
            // Without project pipe settings, nothing is created.
            var settings = GlobalSingleton.DataModel?.projectSettings?.pipeSettings;
            if (settings == null) return;
            // The default diameter comes from the pipe settings in centimetres, converted to
            // metres.
            var data = new TubeSettings() { diameter = settings.m_dDiameter_cm * 0.01 };
            data.pointDistance = 0.1;
            var bs = GlobalSingleton.DataModel.getDbSurvey(null);
            if (bs != null)
            {
                data.pointDistance = bs.GetCellsize();
            }
            if (!new AutoForm(data, "Create Tube Cloud", 300).ShowDialog(GlobalSingleton.MF))
            {
                return;
            }

            // getPoints consumes only the first line, so the tube follows that line.
            CurvedAxis cs = new CurvedAxis(getPolylines().getPoints());
            double end = cs.getsEnd();
            // Angle step, in degrees, that gives pointDistance along the arc, e.g. diameter 1 and
            // distance 0.1 gives about 11.46°. Only the lower half of the circle is filled,
            // centred on the bottom.
            double circumference = Math.PI * data.diameter;
            double incre_angle = (360 * data.pointDistance) / circumference;


            // n points cover at most 180 degrees, e.g. a step of 11.46 gives floor(15.7) + 1 = 16
            // points over an arc of 15 × 11.46 ≈ 171.9 degrees.
            int n = (int)Math.Floor(180 / incre_angle) + 1;
            double arc = (n - 1) * incre_angle;

            List<EVector3D> output = new List<EVector3D>();

            // Rings are placed along the axis at pointDistance from 0 to the end.
            for (double s = 0; s <= end; s += data.pointDistance)
            {
                var start_angle_deg = -arc * 0.5;
                for (int k = 0; k < n; k++)
                {
                    // Each point starts straight below the axis at the radius and is turned to its
                    // angle.
                    EVector2D v = new EVector2D(0, -data.diameter * 0.5);
                    v.rotateDEG(start_angle_deg);
                    // stz2xyz maps a station and a cross-section offset to a point; null stops the
                    // whole command.
                    var v2 = cs.stz2xyz(s, v.x, v.y);

                    if (v2 == null)
                    {
                        EMessageBox.ShowError("An error occured. Please try again.", "Error on creating tube cloud");
                        return;
                    }

                    // Lifted by the radius so the bottom of the tube lies on the line; stored in
                    // centimetres.
                    v2.z += data.diameter * 0.5;
                    output.Add(v2 * 100);
                    start_angle_deg += incre_angle;
                }
            }

            NaviModel.Pointcloud.Memory.MemoryPointCloud.addNewPointCloud(output, "Tube");
        }

        private class ScanningLineSettings : SelroNor.AutoForm.Host
        {
            public double openingAngle_deg;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Double("Opening angle", ref openingAngle_deg, "deg", 1,
                    0 <= openingAngle_deg && openingAngle_deg < 170
                        ? null
                        : "Opening angle must be in range 0..170 degrees");
            }
        }

        private void onintensityEventArea()
        {
            // The intensity event needs a DTM survey.
            var sur = GlobalSingleton.DataModel.GetSurvey() as DBSurvey;
            if (sur == null)
            {
                EMessageBox.Show("No DTM model", "Export Points", MessageIcon.Warning);
                return;
            }

            // Resolution 1 keeps the boundary in metres.
            EPolygon2D boundary = getPolygon("Export Points", 1);
            if (boundary == null)
                return;

            sur.onintensityEvent(boundary);
        }


        private EPolygon2D getPolygon(string task, double resolution)
        {
            // All lines become loops of one polygon.
            List<List<EVector3D>> vvv_m = getPolylines().getPointLists();
            if (vvv_m.Count == 0)
            {
                EMessageBox.Show("The object contains no lines", task, MessageIcon.Warning);
                return null;
            }

            EPolygon2D boundary = new EPolygon2D();
            foreach (var vv_m in vvv_m)
            {
                // Scaled by 1/resolution, e.g. 0.01 gives centimetres.
                boundary.addLoop(Alvetro.Common.MGeometry.Geometry.scale(vv_m, 1 / resolution));
            }

            // A polygon whose box has no valid extent is rejected.
            if (!boundary.getBoundingBox().IsValidXY)
            {
                EMessageBox.Show("Invalid boundary. The boundary must contain one or more polylines.", task,
                    MessageIcon.Warning);
                return null;
            }

            return boundary;
        }

        private void onSaveScanningAlong()
        {
            DBSurvey sur = GlobalSingleton.DataModel.getDbSurvey("Scanning along line");
            if (sur == null)
                return;
            int cs = sur.GetCellsize();
            ScanningLineSettings sls = new ScanningLineSettings();
            sls.openingAngle_deg = 90;
            if (!new SelroNor.AutoForm(sls, "Scanning along line", 300, true).ShowDialog(GlobalSingleton.MF))
                return;
            CurvedAxis cs1 =
                new CurvedAxis(Alvetro.Common.MGeometry.Geometry.scale(getPolylineCollectionLine(), 100));
            double end = cs1.getsEnd();
            double s = 0;
            List<EVector3D> v_c = new List<EVector3D>();
            while (s < end)
            {
                EPlane plane = cs1.getPlane(s);
                List<EVector3D> v = getSwath(sur, plane, sls.openingAngle_deg);
                if (v != null)
                {
                    v_c.AddRange(v);
                }

                s += cs;
            }

            int r = EMessageBox.Show(EUtil.Format((long)v_c.Count), "Scanning line",
                "Add Point Cloud{PointCloud}|Add DTM{DTM}|Save as xyz...|Discard", MessageIcon.Question);
            if (r == 0)
            {
                NaviModel.Pointcloud.Memory.MemoryPointCloud.addNewPointCloud(v_c, "Scanning");
            }

            if (r == 1)
            {
                DBSurveyFactory.addNewDTM(Alvetro.Common.MGeometry.Geometry.scale(v_c, 0.01), "Scanning");
            }

            if (r == 2)
            {
                string fn = EFile.saveFileDialog("Acsii XYZ (*.xyz)|*.xyz");
                if (fn == null) return;
                Alvetro.Common.MGeometry.Geometry.saveAsXyz(Alvetro.Common.MGeometry.Geometry.scale(v_c, 0.01), fn);
                EUtil.showFileReadyMessage(fn, "Scanning", true, false);
            }
        }

        /// <summary>
        /// Reuses this object when it already holds lines; otherwise has the host fill a new
        /// collection.
        /// </summary>
        public PolylineCollectionParameters getPolylines(string commandExt = null)
        {
            if (t == polylineTask.getPolylines)
                return this;
            PolylineCollectionParameters ppc = new PolylineCollectionParameters(polylineTask.getPolylines, this._host);
            // The command is sent only when one is given.
            if (commandExt != null) ppc.command = commandExt;
            // The host fills the new collection; its return value is not checked.
            _host.getPolylineCollection(ppc);
            return ppc;
        }

        public List<Alvetro.Common.MGeometry.EVector3D> getPolylineCollectionLine()
        {
            // A collection that is not a single line yields null.
            if (!isSingleLine) return null;
            if (t == polylineTask.getPolylines)
            {
                if (getLines().Count == 0) return null;
                // When this object already holds lines, the first is consumed and returned.
                return getPoints();
            }

            // Otherwise the host is asked directly.
            return _host.getPolylineCollectionLine();
        }

        /// <summary>
        /// Two passes: first the host reports its capabilities, and only a boundary goes on to the
        /// point pass. The loops are scaled by 1/resolution, e.g. 0.01 gives centimetres.
        /// </summary>
        public static Alvetro.Common.MGeometry.EPolygon2D getPolylineCollectionBoundary(double resolution_m,
            ENMSelectable host)
        {
            if (host == null) return null;
            PolylineCollectionParameters pcp =
                new PolylineCollectionParameters(polylineTask.collectCapabilities, host);
            // A host that cannot answer yields null.
            if (!host.getPolylineCollection(pcp)) return null;

            if (!pcp.isBoundary) return null;
            // The same object is sent back, now asking for the lines.
            pcp.t = polylineTask.getPolylines;
            if (!host.getPolylineCollection(pcp)) return null;

            Alvetro.Common.MGeometry.EPolygon2D boundary = new Alvetro.Common.MGeometry.EPolygon2D();
            double scale = 1 / resolution_m;
            foreach (var vv_m in pcp.getPointLists())
            {
                // Each line becomes one loop.
                boundary.addLoop(Alvetro.Common.MGeometry.Geometry.scale(vv_m, scale));
            }

            return boundary;
        }
        #endregion

        private static List<Alvetro.Common.MGeometry.EVector3D> getSwath(DBSurvey sur,
            Alvetro.Common.MGeometry.EPlane plane,
            double openingAngle_deg)
        {
            EVector3D straightUp = new EVector3D(0, 0, 1);
            EVector3D v =
                straightUp.rotate(openingAngle_deg * 0.5, plane.m_N); // this is the tangent in the positive direction
            EVector3D a =
                straightUp.rotate(-openingAngle_deg * 0.5, plane.m_N); // this is the tangent in the negative direction

            EVector3D cc = v.cross(plane.m_N);
            EVector3D dd = a.cross(plane.m_N) * -1;
            EPlane p = new EPlane(plane.m_P, cc);
            EPlane q = new EPlane(plane.m_P, dd);

            EVector3D unitVector = plane.m_N.hatcw();
            int cs = sur.GetCellsize();

            double l;
            List<EVector3D> m = null;
            int i = 0;
            int j = 0;
            {
                // Doubles the sampled width, starting at 128 cells, until a DTM point lies beyond
                // the opening angle on both sides; it gives up past 50000.
                double hl = cs * 64;
                while (true)
                {
                    hl *= 2;
                    if (hl > 50000)
                        return null;
                    l = hl * 0.5;
                    m = new List<EVector3D>();
                    for (double n = -l; n < l; n += cs)
                    {
                        EVector3D o = plane.m_P + unitVector * n;
                        m.Add(o);
                    }

                    sur.GetDTMZ(m, 0, null);
                    i = m.Count / 2;
                    for (; i > 0; i--)
                    {
                        // int.MinValue marks a cell with no DTM value.
                        if (m[i].z == int.MinValue)
                            continue;
                        if (p.DistanceToPoint(m[i]) > 0)
                            break;
                    }

                    if (i == 0)
                        continue;

                    j = m.Count / 2;
                    for (; j < m.Count; j++)
                    {
                        if (m[j].z == int.MinValue)
                            continue;
                        if (q.DistanceToPoint(m[j]) > 0)
                            break;
                    }

                    if (j != m.Count)
                        break;
                }
            }

            List<EVector3D> n1 = new List<EVector3D>();
            for (int i2 = i + 1; i2 < j; i2++)
            {
                if (m[i2].z != int.MinValue)
                    n1.Add(m[i2]);
            }

            return n1;
        }

        private void onCreateContours()
        {
            // Null means cancel.
            ContourOptions co = GlobalSingleton.DataModel.GetContourSettingsFromUser();
            if (co != null)
            {
                // Only contour export is switched on.
                ChartExportCommand.Settings settings = new ChartExportCommand.Settings();
                settings.contourOptions = co;
                settings.bExportGrid = false;
                settings.bExportImage = false;
                settings.bExportPoints = false;
                settings.bExportBathyPlot = false;
                settings.bExportObj = false;
                settings.bExportContours = true;
                settings.Geodesy = GlobalSingleton.DataModel.GetGeodesy();
                settings.us = GlobalUnitScheme.instance;
                startCreate(settings, "Contours");
            }
        }

        private void onCreateBathyPlot()
        {
            BathyPlotOptions bo = GlobalSingleton.DataModel.GetBathyPlotSettingsFromUser();
            if (bo != null)
            {
                ChartExportCommand.Settings settings = new ChartExportCommand.Settings();
                settings.bathyPlotOptions = bo;
                settings.bExportGrid = false;
                settings.bExportImage = false;
                settings.bExportPoints = false;
                settings.bExportContours = false;
                settings.bExportObj = false;
                settings.bExportBathyPlot = true;
                settings.Geodesy = GlobalSingleton.DataModel.GetGeodesy();
                settings.us = GlobalUnitScheme.instance;
                startCreate(settings, "Bathyplot");
            }
        }

        public void startCreate(ChartExportCommand.Settings settings, string what)
        {
            // No survey means the command ends.
            BaseSurvey sur = BaseSurvey.getBaseSurvey("Create " + what);
            if (sur == null) return;

            // The boundary goes to the command in centimetres.
            EPolygon2D boundary = getPolygon("Create " + what, 0.01);
            if (boundary == null) return;

            // The cell size is offered in metres, with a floor of 1 cm, and converted back to
            // whole centimetres for the command.
            double cs = sur.GetCellsize() * 0.01;
            if (cs < 0.01) cs = 0.01;
            if (!EUtil.GetUserValueUseXYUnit("Select cell size, DTM is " + GlobalUnitScheme.GetXYValueText(cs),
                    "Create " + what,
                    ref cs)) return;

            // The cell size is rounded to whole centimetres, e.g. 0.254 m gives 25.
            ChartExportCommand cmd = new ChartExportCommand(boundary, _host.GetLabel(), (int)Math.Round(cs * 100), sur,
                settings,
                GlobalSingleton.DataModel);
            // Display-only commands add their result to the project when finished.
            cmd.bOnlyForDisplay = true;
            cmd.CommandCompleted += new CommandEventHandler(cmd_CommandCompleted);
            GlobalSingleton.CmdManager.AddCommand(cmd);
        }

        private void cmd_CommandCompleted(Command cmd, object ob)
        {
            // The command completes on a worker thread, so the handler re-posts itself to the UI
            // thread.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(new CommandEventHandler(cmd_CommandCompleted),
                    new object[] { cmd, ob });
                return;
            }

            ChartExportCommand mic = (ChartExportCommand)cmd;
            ENMSelectable selectable = null;
            NMContours con = mic.m_NMContours;
            var pc = mic.m_NMBathyPlot_m == null
                ? null
                : new MemoryPointCloud(Alvetro.Common.MGeometry.Geometry.scale(mic.m_NMBathyPlot_m, 100), false, false);
            // The contour object is chosen when no bathy plot exists.
            if (con != null) selectable = con;
            // When both are present the bathy plot point cloud wins.
            if (pc != null) selectable = pc;

            if (mic.bOnlyForDisplay && selectable != null)
            {
                selectable.addToProject();
                _host.Select(con);
            }
        }

        protected virtual void onCreateTinModel()
        {
            // Null means cancel.
            string name = EUtil.GetUserString("Name", "Create TIN", "TIN", null);
            if (name == null) return;
            PolylineCollectionParameters pcp = getPolylines();
            // The lines in metres and the name travel as the command argument array.
            ECmdManager.GlobalManager.Add("Create Tin", new simpleCommand(wCreateTinModelPolygon), new object[] { pcp.vv_m, name });
        }

        private void wCreateTinModelPolygon(object obj, progressCallback cb)
        {
            object[] commandArgs = (object[])obj;
            // Unpacked in the order onCreateTinModel packed them.
            List<List<EVector3D>> lines_m = (List<List<EVector3D>>)commandArgs[0];
            List<List<EVector3D>> lines_cm = new List<List<EVector3D>>();
            foreach (var line in lines_m)
            {
                lines_cm.Add(Alvetro.Common.MGeometry.Geometry.scale(line, 100));
            }

            // Adjacent lines are joined before the TIN is built.
            lines_cm = Alvetro.Common.MGeometry.Geometry.joinAdjacentLines(lines_cm);
            string name = (string)commandArgs[1];
            TinSurvey ts = TinSurvey.CreateTin(lines_cm, null, name);
            // The result goes to the UI thread, where a null TIN becomes an error message.
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => onModelCreated(ts)));
        }

        private void onModelCreated(TinSurvey ts)
        {
            if (ts == null)
            {
                EMessageBox.ShowError("Couldn't create TIN", "Create TIN model");
                return;
            }

            ts.addToProject();
        }

        private void onCreateRandomLandscape()
        {
            string caption = "Create Random Landscape";
            PolylineCollectionParameters pcp = getPolylines();
            EVector3D sum = new EVector3D();
            int count = 0;
            List<List<EVector3D>> pointLists = pcp.getPointLists();
            EPolygon2D boundary = new EPolygon2D();
            foreach (var line in pointLists)
            {
                // Lines with fewer than 3 points cannot form a loop and are skipped.
                if (line.Count < 3) continue;
                List<EVector3D> line_cm = Alvetro.Common.MGeometry.Geometry.scale(line, 100);
                // Each loop's average point is summed to get a mean depth.
                sum += Alvetro.Common.MGeometry.Geometry.calcAverage(line_cm);
                count++;
                boundary.addLoop(line_cm);
            }

            if (count == 0)
            {
                EMessageBox.ShowError("No boundary", caption);
                return;
            }

            // The average of the loop averages in centimetres, e.g. loops averaging -2000 and
            // -4000 give -3000.
            double averageZ = sum.z / count;
            eList<EVector3D> landscape = Alvetro.Common.MGeometry.Geometry.createRandomLandscape(boundary, averageZ);
            for (int i = 0; i < landscape.Count; i++)
            {
                // Landscape points are scaled from centimetres to metres.
                landscape[i].Scale(0.01);
            }

            // 0 adds to project, 1 saves, 2 cancels.
            int r = EMessageBox.Show("Landscape created with " + landscape.Count.ToString() + " points", caption, "Add to project|Save as xyz...|Cancel");
            if (r == 2) return;
            if (r == 0)
            {
                // Adding to the project goes through a temporary xyz file that is dropped into the
                // project.
                string fn = DataModel.getTempFolder() + "\\landscape" + DataModel.random.Next(0, 9999).ToString() + ".xyz";
                if (EUtil.saveAsXyzInProjectUnits(landscape, fn))
                    GlobalSingleton.DataModel.OnDragDrop(fn, false);
                return;
            }

            if (r == 1)
            {
                string fn = EFile.saveFileDialog("XYZ Files (*.xyz)|*.xyz|All files (*.*)|*.*", "c:\\temp", "savepointcloudfolder", null);
                if (fn == null) return;
                EUtil.saveAsXyzInProjectUnits(landscape, fn);
            }
        }

        public void onCalculateVolumeInBoundary()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.VolumeCalculation)) return;
            // Any survey type is listed.
            List<BaseSurvey> surveys = GlobalSingleton.DataModel.getSelectables<BaseSurvey>();
            if (surveys.Count == 0)
            {
                EMessageBox.ShowError("No surveys in project", "Calculate Volume");
                return;
            }

            if (surveys.Count > 1)
            {
                // 0 computes for every survey, 1 for the active one, 2 cancels.
                int r = EMessageBox.Show("What to calculate volume for?", "Calculate Volume", "All Models|Active Model|Cancel", MessageIcon.Information);
                if (r == 2) return;
                if (r == 0)
                {
                    // One TIN from the boundary is compared with each survey.
                    TinSurvey boundaryTin = createTinModel(getPolylines());
                    foreach (BaseSurvey survey in surveys)
                    {
                        VolumeReportResult result = survey.CalculateDifference(boundaryTin, null);
                        VolumeMessage.showVolumeInfo(survey, boundaryTin, result, false);
                    }
                    return;
                }
            }

            // The single-survey path is used with one survey or when the active model is chosen.
            BaseSurvey sur = BaseSurvey.getBaseSurvey("Calculate Volume");
            if (sur == null) return;
            TinSurvey tin = createTinModel(getPolylines());
            VolumeReportResult volume = sur.CalculateDifference(tin, null);
            VolumeMessage.showVolumeInfo(sur, tin, volume, true);
        }

        private static TinSurvey createTinModel(PolylineCollectionParameters pcp)
        {
            // A CAD layer builds its own TIN when it can; otherwise the lines are turned into a
            // TIN in centimetres.
            CADLayer cadLayer = pcp._host as CADLayer;
            // A CAD layer that returns null falls through to the generic path.
            if (cadLayer != null)
            {
                TinSurvey cadTin = cadLayer.CreateTinModel();
                if (cadTin != null) return cadTin;
            }

            List<List<EVector3D>> lines_cm = new List<List<EVector3D>>();
            foreach (var line in pcp.vv_m)
            {
                List<EVector3D> line_cm = new List<EVector3D>();
                lines_cm.Add(line_cm);
                foreach (var p in line)
                {
                    // Points are scaled to centimetres.
                    line_cm.Add(p * 100);
                }
            }

            return TinSurvey.CreateTin(lines_cm, null, "TIN model");
        }

        public void onExportBoundary()
        {
            // Charts export their own boundary.
            Chart chart = _host as Chart;
            if (chart != null)
            {
                chart.onExportBoundary();
                return;
            }

            BaseSurvey sur = BaseSurvey.getBaseSurvey("Export");
            if (sur == null) return;

            // The boundary goes in centimetres.
            EPolygon2D boundary = getPolygon("Export", 0.01);
            if (boundary == null) return;

            ShadedReliefExportForm f = new ShadedReliefExportForm(GlobalSingleton.DataModel.ExportPath, "Area Export", 1);
            if (f.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
            {
                // Export starts only on OK.
                StartExport(f.settings, sur, boundary);
            }
        }

        private void StartExport(ChartExportCommand.Settings settings, BaseSurvey sur, EPolygon2D boundary)
        {
            ChartExportCommand cmd = new ChartExportCommand(boundary, _host.GetLabel(), getCellSize_cm(settings, sur),
                sur,
                settings, GlobalSingleton.DataModel);
            // Export commands are not display-only, so the completion handler adds nothing to the
            // project for them.
            cmd.bOnlyForDisplay = false;
            cmd.CommandCompleted += new CommandEventHandler(chartExport_CommandCompleted);
            GlobalSingleton.CmdManager.AddCommand(cmd);
        }

        private int getCellSize_cm(ChartExportCommand.Settings settings, BaseSurvey sur)
        {
            // Custom cell size in metres becomes centimetres, e.g. 0.5 gives 50; "DTM" uses the
            // survey's own cell size.
            if (settings.cellsizemode == "Custom")
                return (int)Math.Round(settings.customcellsize_m * 100);
            if (settings.cellsizemode == "DTM")
                return sur.GetCellsize();
            return 100; // 1 meter x 1 meter image
        }
        

        protected double getBoundaryExportCellSizeFromUser(double cellSizeGuess_m)
        {
            // double.MinValue marks a cancelled dialog.
            if (!EUtil.GetUserValueUseXYUnit("Select a cell size to use when exporting", "Cell size",
                    ref cellSizeGuess_m))
                return double.MinValue;
            return cellSizeGuess_m;
        }

        private void chartExport_CommandCompleted(Command cmd, object ob)
        {
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(new CommandEventHandler(chartExport_CommandCompleted),
                    new object[] { cmd, ob });
                return;
            }

            ChartExportCommand mic = (ChartExportCommand)cmd;
            ENMSelectable selectable = null;
            NMContours con = mic.m_NMContours;
            var pc = mic.m_NMBathyPlot_m == null
                ? null
                : new MemoryPointCloud(Alvetro.Common.MGeometry.Geometry.scale(mic.m_NMBathyPlot_m, 100), false, false);
            if (con != null) selectable = con;
            if (pc != null) selectable = pc;

            if (mic.bOnlyForDisplay && selectable != null)
            {
                selectable.addToProject();
                _host.Select(con);
            }
        }

        /// <summary>
        /// double.MinValue as the distance means it is asked from the user, default 0.1 in z units.
        /// With no surveys nothing happens; only the prompting path shows a warning.
        /// </summary>
        public static void doDrapeToTerrain(PolylineCollectionParameters polylines, double distance_m, bool waitForCompletion = false)
        {
            // The survey list is read first; it is used both for the warning and for the command.
            List<BaseSurvey> surveys = GlobalSingleton.DataModel.getSelectables<BaseSurvey>(true);
            if (distance_m == double.MinValue)
            {
                if (surveys.Count == 0)
                {
                    EMessageBox.Show("No surveys in project!", "Drape to surface", "OK", MessageIcon.Warning);
                    return;
                }

                // 0.1 is offered as the default.
                distance_m = 0.1;
                if (!EUtil.GetUserValueUseZUnit("Distance above surface?", "Drape to surface", ref distance_m, "DistanceAboveTerrain"))
                    return;
            }

            if (surveys.Count == 0) return;

            // The distance is passed in centimetres; the collection travels in tag so the
            // completion handler can write the draped points back.
            DrapeCommand cmd = new DrapeCommand(surveys, polylines.vv_m, 1, distance_m * 100);
            cmd.tag = polylines;
            cmd.CommandCompleted += new CommandEventHandler(drapeComplete);
            GlobalSingleton.CmdManager.AddCommand(cmd);
            // The caller can block until the drape is done.
            if (waitForCompletion)
                cmd.WaitForFinished(false);
        }

        private static void drapeComplete(Command cmd, object o)
        {
            // Always posted with BeginInvoke, so the write-back runs on the UI thread after this
            // handler returns.
            GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(applyChanges_Invoked), new object[] { cmd });
        }

        private static void applyChanges_Invoked(object o)
        {
            DrapeCommand cmd = (DrapeCommand)o;
            PolylineCollectionParameters pcp = cmd.tag as PolylineCollectionParameters;
            // The draped lists are set on the lines by position.
            pcp.setPointLists(cmd.vPolylines);
            pcp.command = "drape";
            pcp.args = cmd;
            // The host named in the collection takes the draped lines.
            pcp.applyChanges(pcp._host);
            GlobalSingleton.updateAllViews();
        }

        private void onOffsetXYZ()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineOffsetXyz)) return;
            OffsetXYZSettings settings = new OffsetXYZSettings();
            if (!new AutoForm(settings, "Offset XYZ", 300).ShowDialog(GlobalSingleton.MF))
                return;
            // Fetched after the dialog, so a cancel does not ask the host.
            PolylineCollectionParameters pcp = getPolylines();
            if (settings.moveToTarget)
            {
                EVector3D first = pcp.vv_m.FirstOrDefault()?.FirstOrDefault();
                // The offset is what moves the first point onto the target. With no points, first
                // is null and the subtraction is left to EVector3D.
                EVector3D offset = GlobalSingleton.getTargetENZ_m(first) - first;
                settings.x = offset.x;
                settings.y = offset.y;
                settings.z = offset.z;
            }

            foreach (var line in pcp.vv_m)
            {
                foreach (var p in line)
                {
                    // Points are moved in place through vv_m.
                    p.x = p.x + settings.x;
                    p.y = p.y + settings.y;
                    p.z = p.z + settings.z;
                }
            }

            pcp.applyChanges(_host);
        }

        private void onRotate()
        {
            RotateSettings settings = new RotateSettings();
            if (!new AutoForm(settings, "Rotate", 300).ShowDialog(GlobalSingleton.MF))
                return;
            PolylineCollectionParameters pcp = getPolylines();
            foreach (var line in pcp.vv_m)
            {
                // Around the first point, point 0 is the centre and stays put, so the loop starts
                // at 1.
                for (int i = settings.r == RotateSettings.RotateOption.AroundFirstPoint ? 1 : 0; i < line.Count; i++)
                {
                    EVector3D p = line[i];
                    // Around the target, the centre is found from line[0] before that point moves,
                    // so the whole line turns about one fixed centre.
                    EVector3D center = settings.r == RotateSettings.RotateOption.AroundFirstPoint ? line[0] : GlobalSingleton.getTargetENZ_m(line[0]);
                    line[i] = (p - center).rotate(settings.rotate, new EVector3D(0, 0, 1)) + center;
                }
            }

            pcp.applyChanges(_host);
        }

        private void onScaleXYZ()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineScaleXyz)) return;
            List<double> v;
            while (true)
            {
                // Null or a wrong count ends the command.
                v = AutoForm.GetDoublesFromUser("Enter scale values", "Scale " + _host.GetLabel(), "X{;1}|Y{;1}|Z{;1}", true);
                if (v == null) return;
                if (v.Count != 3) return;
                // Unit scaling is refused as a no-op.
                if (v[0] == 1 && v[1] == 1 && v[2] == 1)
                {
                    EMessageBox.Show("Scaling (1,1,1) does not change anything!");
                    return;
                }

                // Zero on any axis flattens it, so the user confirms, edits again or cancels.
                if (v[0] != 0 && v[1] != 0 && v[2] != 0) break;

                int r = EMessageBox.Show("Scaling by zero will flatten the object on the axis, is this really what you want?", "Scale by 0?", "Yes, do it|Let me see the dialog again|Cancel", MessageIcon.Exclamation);
                if (r == 1) continue;
                if (r == 2) return;
                break;
            }

            // Reached only after the checks above.
            doScaleXYZ(v[0], v[1], v[2]);
        }

        public void doScaleXYZ(double sx, double sy, double sz)
        {
            PolylineCollectionParameters pcp = getPolylines();
            foreach (var line in pcp.vv_m)
            {
                foreach (var p in line)
                {
                    // Multiplied in place, e.g. x 10 with factor 2 gives 20.
                    p.x = p.x * sx;
                    p.y = p.y * sy;
                    p.z = p.z * sz;
                }
            }

            // The command and factors let the host react to a scale.
            pcp.command = "scalexyz";
            pcp.args = new double[] { sx, sy, sz };
            pcp.applyChanges(_host);
        }

        internal void onFlipz()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineFlipZ)) return;
            // Button 0 is Yes; anything else cancels.
            if (EMessageBox.Show("Flip " + _host.GetLabel() + " in z direction?", "Flip Z", "Yes|Cancel", MessageIcon.Information) != 0)
                return;
            // A z factor of -1 mirrors the line in z, e.g. z 5 becomes -5.
            doScaleXYZ(1, 1, -1);
        }

        protected internal void onMoveToFixedDepth(double? z_m = null)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineMoveToFixedDepth)) return;
            double z;
            // A given depth skips the prompt.
            if (!z_m.HasValue)
            {
                z = 0;
                if (!EUtil.GetUserValueUseZUnit("Enter depth", "Move to fixed z", ref z, "MoveFixedZ"))
                    return;
            }
            else
            {
                z = z_m.Value;
            }

            PolylineCollectionParameters pcp = getPolylines();
            foreach (var line in pcp.vv_m)
            {
                foreach (var p in line)
                {
                    // Every point gets the same z.
                    p.z = z;
                }
            }

            pcp.applyChanges(_host);
        }

        private void onSubtractDTMDepth()
        {
            AddOrSubtractDTMdepth(false);
        }

        private void onAddDTMDepth()
        {
            AddOrSubtractDTMdepth(true);
        }

        private void AddOrSubtractDTMdepth(bool addDepth)
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineAddDtmDepth)) return;
            // No survey means no change.
            BaseSurvey sur = GlobalSingleton.DataModel.GetSurvey();
            if (sur == null) return;
            PolylineCollectionParameters pcp = getPolylines();
            foreach (var line in pcp.vv_m)
            {
                foreach (var p in line)
                {
                    // GetBestZ works in centimetres, hence the conversions. Points with no DTM
                    // value are marked int.MinValue and then filled by interpolation along the
                    // line.
                    double z = sur.GetBestZ(p.x * 100, p.y * 100, "Average", 100000);
                    if (z != int.MinValue)
                    {
                        if (addDepth)
                            p.z += z * 0.01;
                        else
                            p.z -= z * 0.01;
                    }
                    else
                    {
                        p.z = int.MinValue;
                    }
                }

                // InterpolateInvalid_z fills the marked points along the line.
                Alvetro.Common.MGeometry.Geometry.InterpolateInvalid_z(line, int.MinValue);
            }

            pcp.applyChanges(_host);
        }

        private void onSpikeSmoothingTool()
        {
            // The tool works on the host directly.
            SpikeSmoothingTool tool = new SpikeSmoothingTool(_host);
            tool.Show("Spike smoothing");
        }

        private void onLocalSmoothTool()
        {
            LocalSmoothTool tool = new LocalSmoothTool(_host);
            tool.Show("Local smooth");
        }

        private void onSmooth()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineSmooth)) return;
            SmoothForm.OpenInstance(_host);
        }

        private void onSimplify()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineSimplyfy)) return;
            // Tolerance starts at 1 in display units.
            double tolerance = 1;
            if (!EUtil.GetUserValueUseXYUnit("Enter acceptable error in simplification", "Simplify", ref tolerance, "recentsimplify"))
                return;
            PolylineCollectionParameters pcp = getPolylines();
            foreach (PCLine line in pcp.getLines())
            {
                // Each line gets a new simplified list.
                line.setPoints(Alvetro.Common.MGeometry.Geometry.SimplifyPolyline(line.getPoints(), tolerance));
            }

            pcp.applyChanges(_host);
        }

        private void onInterpolate()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineInterpolate)) return;
            InterpolateSettings settings = new InterpolateSettings();
            // The current length is shown in the dialog; NaN hides it.
            settings.originallength_m = getTotalLengthOfLine();
            if (!new AutoForm(settings, "Interpolate", 300, true).ShowDialog(GlobalSingleton.MF))
                return;
            PolylineCollectionParameters pcp = getPolylines();
            try
            {
                foreach (PCLine line in pcp.getLines())
                {
                    // Each line is interpolated on its own at the chosen interval.
                    List<EVector3D> points = Alvetro.Common.MGeometry.Geometry.interpolatePolyline(line.getPoints(), settings.interval_m, settings.keepOriginalPoints, false);
                    line.setPoints(points);
                }
            }
            catch (OutOfMemoryException)
            {
                EMessageBox.ShowError("Couldn't interpolate points. Please ensure you are interpolating to a reasonable distance!", "Out of Memory");
                return;
            }

            pcp.applyChanges(_host);
        }

        private double getTotalLengthOfLine()
        {
            double length = 0;
            PolylineCollectionParameters pcp = getPolylines();
            try
            {
                foreach (PCLine line in pcp.getLines())
                {
                    length += Alvetro.Common.MGeometry.Geometry.calculateLength(line.getPoints(), false);
                }
            }
            catch (OutOfMemoryException)
            {
                // NaN signals the length is unknown.
                length = double.NaN;
            }

            return length;
        }

        private void onSplitLongSegments()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineSplitLongSegment)) return;
            double maxDistance = 1;
            if (!EUtil.GetUserValueUseXYUnit("Maximal distance between points?", "Split long segments", ref maxDistance, "recentinterpolate"))
                return;
            PolylineCollectionParameters pcp = getPolylines();
            foreach (PCLine line in pcp.getLines())
            {
                // Each line gets a new list with segments split.
                line.setPoints(Alvetro.Common.MGeometry.Geometry.splitLongSegments(line.getPoints(), maxDistance));
            }

            pcp.applyChanges(_host);
        }

        private void onEditCoordinates()
        {
            if (!DataModel.CheckProgramFeature(true, programFeatures.LineEditCoordinates)) return;
            PolylineCollectionParameters pcp = getPolylines();
            // A fixed file name in the temp folder is used every time.
            string fn = Path.Combine(Path.GetTempPath(), "coordinates.txt");
            // The text file round-trip holds exactly one line, in display units.
            if (pcp.vv_m.Count != 1)
            {
                EMessageBox.ShowError(pcp.vv_m.Count.ToString() + " lines found", "Can edit one and only one line");
                return;
            }

            // The line is written in display units.
            EUtil.saveAsXyz(m2k(pcp.vv_m[0]), fn, 1, 1);
            DateTime before = File.GetLastWriteTime(fn);
            EUtil.StartTextEditor(fn, true, null);
            TimeSpan changed = File.GetLastWriteTime(fn) - before;
            // An unchanged write time means the edit was cancelled.
            if (changed.TotalSeconds == 0) return;

            foreach (PCLine line in pcp.getLines())
            {
                // The edited file is read back, converted to metres and set on the line.
                line.setPoints(k2m(EUtil.loadXyzFile(fn)));
            }

            pcp.applyChanges(_host);
        }

        private static List<EVector3D> m2k(List<EVector3D> m)
        {
            UnitScheme us = GlobalUnitScheme.instance;
            // m2k multiplies by the display scales and k2m divides by them, so they undo each
            // other, e.g. a scale of 2 turns 5 m into 10 and back into 5.
            double xScale = us.GetXYUnitScale();
            double yScale = us.GetXYUnitScale();
            double zScale = us.GetZUnitScale();
            return Alvetro.Common.MGeometry.Geometry.scale(m, xScale, yScale, zScale);
        }

        private static List<EVector3D> k2m(List<EVector3D> k)
        {
            UnitScheme us = GlobalUnitScheme.instance;
            double xScale = us.GetXYUnitScale();
            double yScale = us.GetXYUnitScale();
            double zScale = us.GetZUnitScale();
            return Alvetro.Common.MGeometry.Geometry.scale(k, 1 / xScale, 1 / yScale, 1 / zScale);
        }

        /// <summary>
        /// Sends an extra action from the host through ModifyActionItemAction, so it gets the same
        /// guard as the built-in items.
        /// </summary>
        private class ManInTheMiddle
        {
            private PolylineCollectionParameters parameters;
            private Action action;

            public ManInTheMiddle(PolylineCollectionParameters parameters, Action action)
            {
                // Keeps the collection and the host action until the click.
                this.parameters = parameters;
                this.action = action;
            }

            internal void OnClick()
            {
                parameters.ModifyActionItemAction(action);
            }
        }

        private class OffsetXYZSettings : SelroNor.AutoForm.Host
        {
            public bool moveToTarget;
            public double x;
            public double y;
            public double z;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Check2("Move To Target", ref moveToTarget, true, true);
                // With Move To Target ticked, x, y and z are computed and their fields are hidden.
                if (moveToTarget) return;
                v.JekDoubleXY("X", ref x, null, true, -1, null);
                v.JekDoubleXY("Y", ref y, null, true, -1, null);
                v.JekDoubleZ("Z", ref z, null, true, -1, null);
            }
        }

        private class RotateSettings : SelroNor.AutoForm.Host
        {
            public double rotate;
            public RotateOption r;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // Picks whether to rotate around the first point or the target.
                v.RadioEnum<RotateOption>("Rotate around Target", ref r, false);
                v.Double("Rotate", ref rotate, "deg", 1);
            }

            public enum RotateOption
            {
                [Alvetro.Utils.Extensions.FriendlyName("Around First Point")]
                AroundFirstPoint = 0,
                [Alvetro.Utils.Extensions.FriendlyName("Around Target")]
                AroundTarget = 1,
            }
        }

        public class InterpolateSettings : SelroNor.AutoForm.Host
        {
            public double originallength_m;
            public bool keepOriginalPoints = true;
            /// <summary>
            /// A default interval of 1.
            /// </summary>
            public double interval_m = 1;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // The total length label is hidden when the length is NaN.
                if (!double.IsNaN(originallength_m))
                    v.Label("Total line length " + EUtil.FormatWithXYUnit(originallength_m, true));
                v.DoubleWithXYUnit("Interval", ref interval_m, 1, interval_m > 0 ? null : "Interval must be > 0");
                v.Check("Keep Original Points", ref keepOriginalPoints, false, true, true);
            }
        }

        public class PCAttrib_Double
        {
            internal void add(double d)
            {
                values.Add(d);
            }

            internal void add(List<double> values)
            {
                // A null list is ignored; otherwise values are copied in.
                if (values == null)
                    return;
                this.values.AddRange(values);
            }

            internal List<double> getValues()
            {
                return values;
            }

            internal void setValues(List<double> values)
            {
                // Stores the given list itself, so the caller and attribute share it.
                this.values = values;
            }

            internal void save(System.IO.BinaryWriter bw)
            {
                // The count is written first so load knows how many doubles follow.
                bw.Write(values.Count);
                foreach (double d in values)
                {
                    bw.Write(d);
                }
            }

            internal void load(System.IO.BinaryReader br)
            {
                // Values are appended to whatever the attribute already holds.
                int n = br.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    values.Add(br.ReadDouble());
                }
            }

            private List<double> values = new List<double>();
        }

        public class PCLine
        {
            public string name;
            /// <summary>
            /// Readonly, so the source object is fixed at construction; null for lines made by the
            /// parameterless constructor.
            /// </summary>
            private readonly object lineObject;

            public object GetLineProvider()
            {
                return lineObject;
            }
            
            /// <summary>
            /// Attributes keyed by name; the first entry feeds shape export's measure values.
            /// </summary>
            public Dictionary<string, PCAttrib_Double> attDouble = new Dictionary<string, PCAttrib_Double>();
            
            /// <summary>
            /// Owned list returned by getPoints, so callers edit the line directly.
            /// </summary>
            List<Alvetro.Common.MGeometry.EVector3D> points = new List<Alvetro.Common.MGeometry.EVector3D>();

            public PCLine(object lineObject)
            {
                this.lineObject = lineObject;
            }
            public PCLine()
            {
            }

            public void addPoint(Alvetro.Common.MGeometry.EVector3D p)
            {
                points.Add(p);
            }

            internal void addPoint(double x, double y, double z)
            {
                addPoint(new Alvetro.Common.MGeometry.EVector3D(x, y, z));
            }

            internal void addPoints(List<Alvetro.Common.MGeometry.EVector3D> points)
            {
                // A null list is ignored.
                if (points == null)
                    return;
                this.points.AddRange(points);
            }

            internal void addPointsAt(List<Alvetro.Common.MGeometry.EVector3D> points, int index)
            {
                // InsertRange throws ArgumentOutOfRangeException for an index outside 0..Count.
                this.points.InsertRange(index, points);
            }

            public PCAttrib_Double addAttributeDouble(string name)
            {
                PCAttrib_Double ad = new PCAttrib_Double();
                // Dictionary.Add throws ArgumentException when the name exists.
                attDouble.Add(name, ad);
                return ad;
            }

            internal PCAttrib_Double addAttributeDouble(string name, List<double> values)
            {
                PCAttrib_Double pcad = addAttributeDouble(name);
                pcad.add(values);
                return pcad;
            }

            internal List<double> getDoubles(string name)
            {
                PCAttrib_Double ad;
                // A missing attribute gives a new empty list rather than null.
                if (!attDouble.TryGetValue(name, out ad)) return new List<double>();
                return ad.getValues();
            }

            internal List<PCAttrib_Double> getDoubles()
            {
                // A new list of the attribute objects themselves.
                return attDouble.Values.ToList();
            }

            internal List<Alvetro.Common.MGeometry.EVector3D> getPoints()
            {
                // The internal list, not a copy.
                return points;
            }

            internal void setPoints(List<Alvetro.Common.MGeometry.EVector3D> points)
            {
                // Stores the reference; the caller's list becomes the line's points.
                this.points = points;
            }

            internal string getName(string defaultName)
            {
                // Null or empty names fall back to the default.
                if (string.IsNullOrEmpty(name)) return defaultName;
                return name;
            }
            /// <summary>
            /// Binary layout per line: name string, point count, x/y/z doubles per point, then
            /// attribute count and for each a key followed by its values. load/read must mirror
            /// this order exactly.
            /// </summary>
            internal void save(System.IO.BinaryWriter bw)
            {
                // Null names are written as empty strings; BinaryWriter.Write(string) writes a
                // length prefix before the text.
                bw.Write(string.IsNullOrEmpty(name) ? "" : name);
                bw.Write(points.Count);
                foreach (Alvetro.Common.MGeometry.EVector3D v in points)
                {
                    bw.Write(v.x);
                    bw.Write(v.y);
                    bw.Write(v.z);
                }

                bw.Write(attDouble.Count);
                // Attributes are written in the dictionary's enumeration order.
                foreach (KeyValuePair<string, PCAttrib_Double> kvp in attDouble)
                {
                    bw.Write(kvp.Key);
                    kvp.Value.save(bw);
                }
            }

            public static PCLine load(System.IO.BinaryReader br)
            {
                PCLine pcl = new PCLine();
                pcl.read(br);
                return pcl;
            }

            private void read(BinaryReader br)
            {
                // Fields are read in the order save wrote them.
                name = br.ReadString();

                int numPoints = br.ReadInt32();
                for (int i = 0; i < numPoints; i++)
                {
                    double x = br.ReadDouble();
                    double y = br.ReadDouble();
                    double z = br.ReadDouble();
                    points.Add(new Alvetro.Common.MGeometry.EVector3D(x, y, z));
                }

                int numAttributes = br.ReadInt32();
                for (int i = 0; i < numAttributes; i++)
                {
                    string key = br.ReadString();
                    PCAttrib_Double attrib = new PCAttrib_Double();
                    attrib.load(br);
                    // Dictionary.Add throws on a repeated key in the file.
                    attDouble.Add(key, attrib);
                }
            }
        }

        public interface IModifyPolylineExtras
        {
            /// <summary>
            /// Host items are wrapped by getModifyActionItems before being shown.
            /// </summary>
            List<ActionItems.IActionItem> GetModifyActionItems();
        }

        public interface IExportPolylineExtras
        {
            /// <summary>
            /// The host adds its own items to the export collection.
            /// </summary>
            void AddExportActionItems(ActionItems.ActionCollection ac);
        }

        private class ClipToBoundarySettings : SelroNor.AutoForm.Host
        {
            public ENMSelectable Boundary
            {
                get
                {
                    // Boundary reads and writes through the reference that the form's selector
                    // edits.
                    return BoundaryRef.Target;
                }
                set
                {
                    BoundaryRef.Target = value;
                }
            }

            public List<SelroNor.CheckItem> Lines;

            private NMReference<ENMSelectable> BoundaryRef = new NMReference<ENMSelectable>();

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                BoundarySelectContextButtonHelper.addBoundary2(v, "Boundary", BoundaryRef);
                // The check list edits the same items the caller built.
                v.CheckList("Lines", ref Lines, 30);
            }
        }

        /// <summary>
        /// The host's getPolylineCollection acts on this: report capabilities, fill the lines, or
        /// take the changed lines.
        /// </summary>
        public enum polylineTask
        {
            /// <summary>
            /// Explicit values fix the numbers behind the tasks.
            /// </summary>
            collectCapabilities = 0,
            getPolylines = 1,
            applyChanges = 2,
        }
    }
}
