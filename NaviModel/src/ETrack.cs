/*
 * Keeps a navigation track as one flat list of time-stamped records, with positions in
 * centimetres, and rebuilds its TrackLine children from that list. onSortRecords groups the
 * records by source description, orders each group by time and splits it wherever consecutive
 * samples are more than selectionThreshold seconds apart. Edits such as time offsets, crops,
 * match-up, undo, redo and loading change or replace the flat list and then call sortRecords so
 * the children follow. Loading picks a parser by file extension or folder layout, and most formats
 * go through a column descriptor and one line parser. Other members map time to position and back,
 * and several exporters write text formats from the records.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using Alvetro.Utils.LiveData;
using CaltaTec;
using NaviModel.ActionItems;
using NaviModel.DataExportFormats;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static Alvetro.Common.MGeometry.SE3;
using static SelroNor.NEDBAccess;

namespace NaviModel
{
    /// <summary>
    /// Project-tree node for one track. m_vAllRecords is the master data, and the TrackLine
    /// children are derived views that are discarded and rebuilt on every sortRecords call. A
    /// change made only to a child's record list is therefore lost at the next rebuild unless it is
    /// also copied into m_vAllRecords, as onSimplify and the F12 smoothing do.
    /// </summary>
    public class ETrack : ETopping, IRovInfo, Alvetro.Utils.Importable, PolylineCollectionParameters.IModifyPolylineExtras, PolylineCollectionParameters.IExportPolylineExtras
    {
        /// <summary>
        /// Serialized as FrameRecord. When set, drawFrameRecord draws a coordinate frame at the
        /// view's frame time and sends the position and angles to the live-data handler.
        /// </summary>
        private bool shouldDrawFrameRecord;
        /// <summary>
        /// Set by onColorByVideo and serialized, so Notify can apply the colouring again after a
        /// project is loaded.
        /// </summary>
        private bool _colorByVideo;
        /// <summary>
        /// Last known video sync time. It is saved with the project and used by GetVideoCursor and
        /// initVideoCursor to place the cursor. DateTime.MinValue means no time is known yet.
        /// </summary>
        private DateTime videoCursor_dt;
        /// <summary>
        /// Master record list, in whatever order records were added. AddTrackRecords and addData
        /// lock on this list object, while setRecords, doCrop, Undo, Redo and others replace it
        /// with a new list, so a lock taken earlier may be on an instance that is no longer
        /// current.
        /// </summary>
        private List<TrackRecord> m_vAllRecords = new List<TrackRecord>();
        /// <summary>
        /// Protected so subclasses can turn off the legend message that DrawGL adds.
        /// </summary>
        protected bool shouldDrawLegend = true;
        public double pointSize_m { get { return _pointSize_m; } }
        /// <summary>
        /// Holds the video cursor this track drives. GetVideoCursor attaches it when video or
        /// imaging exists and clears it when neither does.
        /// </summary>
        private NMReference<VideoCursor> _videoCursor = new NMReference<VideoCursor>();
        /// <summary>
        /// Point size in metres, bound to the property grid by the field name "_pointSize_m".
        /// </summary>
        private double _pointSize_m = 0.01;
        private Color m_color = Color.FromArgb(200, 170, 0);
        public Color Color { get { return m_color; } set { m_color = value; } }
        /// <summary>
        /// Gap in seconds. getSections starts a new TrackLine section when two time-ordered samples
        /// are further apart than this. It defaults to 10 and is serialized as SelectionThreshold.
        /// </summary>
        private double selectionThreshold = 10;


        /// <summary>
        /// Counts the current children, so it reflects the last rebuild and not pending changes to
        /// m_vAllRecords.
        /// </summary>
        public int numLines { get { return getSelectables<TrackLine>().Count; } }

        /// <summary>
        /// Uses the default gap of 10 seconds between track sections.
        /// </summary>
        public ETrack()
            : this(10)
        {
        }

        public ETrack(double selectionThreshold)
        {
            EModel.Name = "Track";
            this.selectionThreshold = selectionThreshold;
        }

        /// <summary>
        /// Empties only the master list. The TrackLine children stay as they are until the next
        /// sortRecords call.
        /// </summary>
        public void Clear()
        {
            m_vAllRecords?.Clear();
        }

        /// <summary>
        /// Static form of the type name. GetExportPointList also uses it as the export name.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "Track";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }


        /// <summary>
        /// The second argument of each entry is the name of a field of this class that the grid
        /// edits, so it must match the field's actual name.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Track");
            dgc.addColor("Color", "m_color", "Color of the track");
            dgc.addDoubleWithXYUnit("Point Size", "_pointSize_m", 1, "Size of each sample as drawn in the view.");
            dgc.addCategory("Overlay");
            dgc.addBool("Frame record", "shouldDrawFrameRecord", "Draw a coordinate system on the track corrosponding to the time of the frame.");
        }

        /// <summary>
        /// Each entry binds a menu label to a handler in this class. The handlers ask the user for
        /// any further input themselves.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            ContextWrap context = new ContextWrap(this, items);
            context.add("Activate", onActivate, true);
            context.addSeparator();
            context.add("Crop to DTM...", onCropToDTM, true);
            context.add("Crop at overlap...", onCropAtOverlap, true);
            context.add("Crop to Boundary...", onCropToBoundary, true);
            context.add("Apply offset in time...", onApplyOffsetInTime, true);
            context.add("Set start time...", onSetStartTime, true);
            context.add("Match up...", onMatchUp, true);
            context.add("Color by video", onColorByVideo, true);
            context.add("Create offset track...", onCreateOffsetTrack, true);
            context.add("Show Travel Speed Graph...", onShowTravelSpeed, true);

        }
        /// <summary>
        /// Each export entry is gated by a program feature flag. The three VTF entries share the
        /// ExportVtf flag.
        /// </summary>
        public void AddExportActionItems(ActionCollection ac)
        {
            ac.AddSeparator();
            ac.Add("Track from photo directory (.etr)...", DataModel.programFeatures.ExportEtr, onExportEtrFromPhotoDirectory);
            ac.Add("Relative pipe (.rep)...", DataModel.programFeatures.ExportRelativePipe, onExportRelativePipe);
            ac.Add("Standard Position File (.nav)...", DataModel.programFeatures.ExportStdPos, onExportStandardPositionFile);
            ac.Add("Video Track Format (.vtf)...", DataModel.programFeatures.ExportVtf, onExportVideoTrackFormat);
            ac.Add("Single Video Track Format (.vtf)", DataModel.programFeatures.ExportVtf, onExportSingleVideoTrackFormat);
            ac.Add("Video Track Format From Images (.vtf)...", DataModel.programFeatures.ExportVtf, onExportVideoTrackFormatFromImages);
            ac.Add("Visualsoft track (.csv)...", DataModel.programFeatures.ExportVisualSoft, onExportVisualSoftCsv);
            ac.Add("Ascii NavInXTF (.nav)...", DataModel.programFeatures.ExportXtf, onExportAsciiNavInXtf);
        }

        /// <summary>
        /// Rebuilds all TrackLine children from m_vAllRecords. Records are grouped by sourcedesc,
        /// and a null key forms its own group. Each group is ordered by time and cut into sections
        /// by getSections. A group with one section takes the plain name from its sourcedesc; a
        /// group with several gets suffixes _01, _02 and so on. Example: a group named Dive split
        /// three ways gives Dive_01, Dive_02 and Dive_03. The order of the flat list itself is left
        /// unchanged.
        /// </summary>
        private void onSortRecords()
        {
            // Every child is removed, not only TrackLines, before the new lines are added.
            m_Children.Clear();
            foreach (IGrouping<string, TrackRecord> group in m_vAllRecords.GroupBy(k =>
                                                                                        k.sourcedesc))
            {

                string path;
                string trackname;
                // The name is the part after the first '|' in sourcedesc, or Track when there is
                // no such part.
                getNameFromPath(group.Key, out path, out trackname);
                List<TrackRecord> vSortedGroup = group.OrderBy(h => h.time).ToList();
                List<List<TrackRecord>> vSections = getSections(vSortedGroup);
                for (int i = 0; i < vSections.Count; i++)
                {
                    List<TrackRecord> vSection = vSections[i];
                    string sectionlabel = (vSections.Count == 1) ? "" : "_" + (i + 1).ToString("00");
                    TrackLine newline = new TrackLine();
                    newline.EModel.Name = trackname + sectionlabel;
                    newline.m_vNavRecords = vSection;
                    // The line rebuilds its derived data from the record list it was just given.
                    newline.NavRecordsUpdated();
                    AddChild(newline);
                }
            }
            // Refresh and notify run once, after all lines exist, so listeners see the complete
            // set.
            Refresh(this);
            GetDataModel()?.Notify(NotificationType.OnNewRovInfoProvider, this);
        }

        /// <summary>
        /// Splits a time-ordered list into sections at gaps longer than selectionThreshold seconds.
        /// A record whose time equals that of the previous kept record is skipped, so repeated time
        /// stamps never reach a TrackLine. prevtime starts at DateTime.MinValue, so the first
        /// record always opens a section. Example with threshold 10: times 0, 1, 1, 2, 15 and 16 s
        /// give sections [0, 1, 2] and [15, 16]. Empty input gives an empty list.
        /// </summary>
        private List<List<TrackRecord>> getSections(List<TrackRecord> v)
        {
            List<List<TrackRecord>> v_sections = new List<List<TrackRecord>>();
            List<TrackRecord> v_section = null;
            DateTime prevtime = DateTime.MinValue;
            foreach (TrackRecord tr in v)
            {
                // Only an exact repeat of the last kept time is dropped. Records that are close in
                // time but not equal are kept.
                if (tr.time == prevtime) continue;
                if ((tr.time - prevtime).TotalSeconds > selectionThreshold)
                {
                    v_section = new List<TrackRecord>();
                    v_sections.Add(v_section);
                }
                prevtime = tr.time;
                v_section.Add(tr);
            }
            return v_sections;
        }

        /// <summary>
        /// Answers the polyline protocol. For the capabilities query it reports one editable line.
        /// getPolylines and applyChanges are both passed on to every TrackLine child. Any other
        /// task returns false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isSingleLine = true;
                pcp.canApplyChanges = true;
                return true;


            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                foreach (TrackLine line in getSelectables<TrackLine>())
                {
                    line.getPolylineCollection(pcp);
                }
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                foreach (TrackLine line in getSelectables<TrackLine>())
                {
                    line.getPolylineCollection(pcp);
                }
                return true;

            }
            return false;
        }

        /// <summary>
        /// Chooses one candidate from a list. Candidates with Frac inside 0..1 lie on their
        /// segment, and among them the one with the smallest horizontal distance wins. When no
        /// candidate is inside, the smallest |Frac| wins, with ties broken by distance. An empty
        /// list gives null.
        /// </summary>
        private static TrackTime OrderTimes(List<TrackTime> vClosePoints)
        {
            if (!vClosePoints.Any())
                return null;
            var inRange = vClosePoints.Where(x => x.Frac >= 0 && x.Frac <= 1).ToList();
            if (inRange.Any())
            {
                return inRange
                   .MinBy(x => Math.Abs(x.SquaredHorizontalDistance));
            }
            return vClosePoints.OrderBy(x => Math.Abs(x.Frac)).ThenBy(x => Math.Abs(x.SquaredHorizontalDistance)).ToList().First();
        }

        /// <summary>
        /// Candidate result of a position-to-time search: the squared horizontal distance, the
        /// interpolated time, the fraction along the segment and the line it came from.
        /// </summary>
        private class TrackTime
        {
            public double SquaredHorizontalDistance;
            public DateTime Time;
            public double Frac;
            public TrackLine line;

            public TrackTime(double squaredHorizontalDistance, DateTime time, double frac, TrackLine line)
            {
                SquaredHorizontalDistance = squaredHorizontalDistance;
                Time = time;
                Frac = frac;
                this.line = line;
            }
        }

        /// <summary>
        /// Dialog settings for writing tracks out: the target name and whether the written track
        /// becomes active.
        /// </summary>
        private class WbSettings : AutoForm.Host
        {
            public bool setActive = true;
            public string name = "NaviModel";

            public void ExposeGui(AutoControl.Handler v)
            {
                v.String("Name", ref name, null, true);
                v.Check("Set as active", ref setActive, false, true);
            }
        }


        /// <summary>
        /// Lets the user pick source blocks and then a name, and writes each picked block. Any
        /// message returned by writeToNaviEdit is logged, and one dialog at the end reports either
        /// errors or the number of tracks saved. Cancelling either dialog returns without writing.
        /// </summary>
        private void onWriteBack()
        {
            List<string> blocks = getBlocksFromuser();
            if (blocks == null)
                return;

            WbSettings ws = AutoForm.getFromUser<WbSettings>("Writeback");
            if (ws == null)
                return;

            bool hasError = false;
            foreach (string block in blocks)
            {
                string res = writeToNaviEdit(block, ws.name, ws.setActive);
                if (res != null)
                {
                    GlobalSingleton.LogError(res);
                    hasError = true;
                }
            }

            if (hasError)
            {
                EMessageBox.ShowError("Error(s) occurred while saving. See log window for details.", "Save to NaviEdit");
            }
            else
            {
                EMessageBox.Show(blocks.Count + " track(s) successfully saved", "Save to NaviEdit");
            }
        }

        /// <summary>
        /// Offers one row per distinct sourcedesc, labelled with the name part after '|'. The
        /// selected row indices map back into the distinct list v, so the returned strings are full
        /// sourcedesc values, not the display names.
        /// </summary>
        private List<string> getBlocksFromuser()
        {
            List<string> v = m_vAllRecords.Select(k => k.sourcedesc).Distinct().ToList();
            List<string> blockheaders = new List<string>();
            blockheaders.Add("Name");
            List<List<string>> formattedBlockNames = new List<List<string>>();
            foreach (string block in v)
            {
                string path;
                string name;
                getNameFromPath(block, out path, out name);

                List<string> formattedBlockName = new List<string>();
                formattedBlockName.Add(name);
                formattedBlockNames.Add(formattedBlockName);
            }
            // Null means the user cancelled, which the caller treats as stop.
            List<int> selectedIDs = EUtil.listSelectMultiple(blockheaders, formattedBlockNames, "Blocks");

            if (selectedIDs == null)
                return null;

            List<string> selectedBlocks = new List<string>();
            foreach (int id in selectedIDs)
            {
                selectedBlocks.Add(v[id]);
            }
            return selectedBlocks;

        }

        /// <summary>
        /// Takes the records whose sourcedesc matches path, orders them by time and converts each
        /// one to metres and milliseconds before handing the list to writeTrack. The block to write
        /// to comes from parsing path with NaviEditExternalPath.
        /// </summary>
        private string writeToNaviEdit(string path, string name, bool setactive)
        {
            NaviEditExternalPath ea = NaviEditExternalPath.fromString(path);

            // ispath decides which records belong to the block; see the rule and example there.
            List<TrackRecord> v = m_vAllRecords.Where(k => ispath(k.sourcedesc, path)).OrderBy(k => k.time).ToList();
            List<TrackRec> settings = new List<TrackRec>();
            foreach (TrackRecord tr in v)
            {
                TrackRec rec = new TrackRec();
                // Record fields are in centimetres, while the written fields are in metres.
                rec.e_m = tr.x * 0.01;
                rec.n_m = tr.y * 0.01;
                rec.d_m = tr.z * 0.01;
                // Multiplied by 1000 to fill a millisecond field.
                rec.unixtime_ms = tr.time.ToUnixTime() * 1000;
                settings.Add(rec);
            }

            writeTrack(ea.block, name, setactive, settings);
            return null;
        }

        /// <summary>
        /// Two nulls match, and exactly one null does not. Otherwise sourcedesc must begin with
        /// path followed by the '|' separator. Example: path A matches A|Dive but not AB|Dive,
        /// because the separator is part of the prefix.
        /// </summary>
        private bool ispath(string sourcedesc, string path)
        {
            if (sourcedesc == null && path == null)
                return true;

            if (sourcedesc == null)
                return false;

            if (path == null)
                return false;

            return sourcedesc.StartsWith(path + "|");
        }

        /// <summary>
        /// Splits a sourcedesc of the form path|name. Defaults are an empty path and the name
        /// Track. A value without '|' becomes the path and keeps the name Track, and any parts
        /// after the second '|' are ignored. Example: blockA|Dive1|x gives path blockA and name
        /// Dive1.
        /// </summary>
        public static void getNameFromPath(string sourcedesc, out string path, out string name)
        {
            path = string.Empty;
            name = "Track";
            if (sourcedesc == null)
                return;
            string[] parts = sourcedesc.Split('|');
            if (parts.Length >= 1)
                path = parts[0];
            if (parts.Length >= 2)
                name = parts[1];
        }

        /// <summary>
        /// Looks up a block by exact name across the whole data model. It returns the ID only when
        /// exactly one block has that name, and -1 when none or several do.
        /// </summary>
        public int getBlockId(string blockname)
        {
            List<NEBlock> blocks = GlobalSingleton.DataModel.getSelectablesLazyBreadth<NEBlock>().Where(k => k.entry.name == blockname).ToList();
            if (blocks.Count == 1)
                return blocks[0].entry.ID;

            return -1;
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            // The tree shows the number of TrackLine sections beside the node.
            tni.sequenceMessage = numLines.ToString();
        }

        /// <summary>
        /// Finds the time on this track nearest to a point, horizontally or in 3D. Each line with
        /// geometry and records is searched. A one-record line compares against that record. Other
        /// lines ask their touch tree for the nearest segment and a fraction along it. The smallest
        /// squared distance over all lines wins, and its time is interpolated in ticks. Returns
        /// DateTime.MinValue when nothing is found, and also when an ArgumentOutOfRangeException
        /// occurs during the search.
        /// </summary>
        public DateTime getTimeForPosition(EVector3D p_cm, out TrackLine trackLine, bool is3D = false)
        {
            trackLine = null;
            try
            {
                double squaredClosestDistance = double.MaxValue;
                DateTime result = DateTime.MinValue;
                List<TrackLine> tracklines = new List<TrackLine>();
                // Copies the children on the UI thread through MF_Invoke; the loop then works on
                // that snapshot.
                GlobalSingleton.MF_Invoke(() => tracklines.AddRange(getSelectables<TrackLine>()));
                foreach (TrackLine tl in tracklines)
                {
                    // Lines without a built polyline, touch tree, points or records are skipped.
                    if (tl == null) continue;
                    if (tl.m_Polyline3D == null) continue;
                    if (tl.m_Polyline3D.m_TouchTree == null) continue;
                    if (tl.m_Polyline3D.m_vPoints == null) continue;
                    if (tl.m_Polyline3D.m_vPoints.Count == 0) continue;
                    if (tl.m_vNavRecords.Count == 0) continue;
                    if (tl.m_vNavRecords.Count == 1)
                    {
                        double distSq = 0;

                        if (is3D)
                            distSq = tl.m_vNavRecords[0].SquaredDistance(p_cm);
                        else
                            distSq = tl.m_vNavRecords[0].squaredHorizontalDistance(p_cm);

                        if (distSq < squaredClosestDistance)
                        {
                            squaredClosestDistance = distSq;
                            trackLine = tl;
                            result = tl.m_vNavRecords[0].time;
                        }
                    }
                    else
                    {
                        int iclosest;
                        double dfrac;
                        bool is3DBool = !is3D;
                        tl.m_Polyline3D.m_TouchTree.FindNearestAlong(p_cm, null, out iclosest, out dfrac, is3DBool);
                        // The segment index must leave room for iclosest + 1 in the record list.
                        // NaN fractions are skipped.
                        if (0 <= iclosest && iclosest < tl.m_vNavRecords.Count - 1)
                            if (!double.IsNaN(dfrac))
                            {
                                TrackRecord p0 = tl.m_vNavRecords[iclosest];
                                TrackRecord p1 = tl.m_vNavRecords[iclosest + 1];

                                double distSq;
                                // The distance uses the segment start when the fraction is before
                                // the segment, the end when it is beyond, and the interpolated
                                // point otherwise.
                                if (dfrac < 0)
                                {
                                    if (is3D)
                                        distSq = p0.SquaredDistance(p_cm);
                                    else
                                        distSq = p0.squaredHorizontalDistance(p_cm);
                                }
                                else if (dfrac > 1)
                                {
                                    if (is3D)
                                        distSq = p1.SquaredDistance(p_cm);
                                    else
                                        distSq = p1.squaredHorizontalDistance(p_cm);
                                }
                                else
                                {
                                    // Point at fraction dfrac between the two records, written in
                                    // vector form.
                                    EVector3D p_cln = (p1 - p0) * dfrac + p0;
                                    if (is3D)
                                        distSq = p_cln.SquaredDistance(p_cm);
                                    else
                                        distSq = p_cln.squaredHorizontalDistance(p_cm);
                                }

                                if (distSq < squaredClosestDistance)
                                {
                                    squaredClosestDistance = distSq;
                                    long t1 = p0.time.Ticks;
                                    long t2 = p1.time.Ticks;
                                    // Tick interpolation: t1 + (t2 - t1) * dfrac. Example: records
                                    // at 10:00:00 and 10:00:02 with dfrac 0.25 give 10:00:00.500.
                                    // A fraction outside 0..1 extrapolates the time past the
                                    // segment ends, even though the distance was measured to the
                                    // endpoint.
                                    long t = (long)((t2 - t1) * dfrac + t1);
                                    result = new DateTime(t);
                                    trackLine = tl;
                                }
                            }
                    }
                }
                return result;

            }
            catch (ArgumentOutOfRangeException)
            {
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Loads an import template from a serializer file, then creates a new ETrack and fills it
        /// from the data file using that template. The template's result object is created here so
        /// that LoadFromTemplate can write its error code into it.
        /// </summary>
        internal static ETrack ImportTrackFromTemplate(string trackTemplatePath, string trackPath)
        {
            EImportTemplate et = new ETrack.ImportableBuilder().CreateImportableTemplate();
            ImportResult result = new ImportResult();
            et.result = result;
            Alvetro.Common.ESerializer.ESerializer ser = new ESerializer(trackTemplatePath);
            ser.Load(et, "ImportTemplate");
            ETrack track = new ETrack();
            track.LoadFromTemplate(et, trackPath);
            return track;
        }
        /// <summary>
        /// Plots speed for each TrackLine against seconds after t0. Each point is the distance
        /// between consecutive records in metres divided by their time difference, placed at the
        /// later record's time. Example: 150 cm covered in 0.5 s gives 3 m/s. With no lines an
        /// error is shown and no window opens.
        /// </summary>
        private void onShowTravelSpeed()
        {
            List<TrackLine> tracklines = getSelectables<TrackLine>();
            if (tracklines.Count == 0)
            {
                EMessageBox.ShowError("Can't show travel speed graph. No data.", "Show Travel Speed");
                return;
            }

            // t0 is the time of the first element of m_vAllRecords, and every line's x values are
            // measured from it.
            DateTime t0 = m_vAllRecords[0].time;
            TrackSpeedGraphWindow tsg = new TrackSpeedGraphWindow(this, t0, GetLabel() + " Travel Speed [m/s]");
            foreach (TrackLine tl in tracklines)
            {
                List<EVector2D> vxy = new List<EVector2D>();
                List<TrackRecord> vtr = tl.m_vNavRecords;
                for (int i = 1; i < vtr.Count; i++)
                {
                    double dz_cm = vtr[i].Distance(vtr[i - 1]);
                    double dz_m = dz_cm * 0.01;
                    double dt_sec = (vtr[i].time - vtr[i - 1].time).TotalSeconds;
                    double x_time_sec = (vtr[i].time - t0).TotalSeconds;
                    vxy.Add(new EVector2D(x_time_sec, dz_m / dt_sec));
                }
                GraphLine gl = new GraphLine(vxy);
                gl.drawType = GraphLine.DrawType.Line_Thick;
                tsg.painter.addLine(gl);
            }
            // The axis labels turn x seconds back into wall-clock time counted from t0.
            tsg.painter.xNumberFormat = new dateTimeNumberFormatter(t0, "yyyy-MM-dd HH:mm:ss");
            tsg.Show(GlobalSingleton.MF);
            // Registered as a draw object so its DrawGL can mark the hovered time in the 3D view.
            GlobalSingleton.DataModel.addDrawObject(tsg);
        }

        /// <summary>
        /// Graph window linked to the 3D view. Hovering places a sphere on the track at the hovered
        /// time, and double-clicking moves the camera target there.
        /// </summary>
        private class TrackSpeedGraphWindow : NMGraphWindow, DataModel.DrawListener
        {
            private DateTime t0;
            private EVector2D pos;

            public TrackSpeedGraphWindow(ETrack owner, DateTime t0, string caption)
                : base(owner, caption)
            {
                graphCtrl.MouseMove += GraphCtrl_MouseMove;
                graphCtrl.MouseLeave += GraphCtrl_MouseLeave;
                setDoubleClickMethod(onGraphDoubleClick);
                this.t0 = t0;
            }

            private void GraphCtrl_MouseLeave(object sender, EventArgs e)
            {
                // Null hides the marker in DrawGL.
                pos = null;
            }

            private void GraphCtrl_MouseMove(object sender, MouseEventArgs e)
            {
                // Converts the mouse pixel to graph coordinates with the inverse of the painter's
                // last transform, so x is seconds since t0. All views are redrawn so that DrawGL
                // shows the new marker.
                pos = painter?.lastTransform.invers()?.transform(new EVector2D(e.Location.X, e.Location.Y));
                GlobalSingleton.updateAllViews();
            }

            public void DrawGL(GLParameters glp)
            {
                // Returns early once the window is disposed or when the mouse has left the graph.
                if (IsDisposed)
                    return;
                if (pos == null)
                    return;

                DateTime time = t0.AddSeconds(pos.x);
                // The position comes from the owning track's GetPositionForTime without
                // extrapolation.
                EVector3D position = (getOwner() as ETrack).GetPositionForTime(time);
                glp.DrawSphereManip(position, 1);
            }

            private void onGraphDoubleClick(EVector2D p)
            {
                DateTime time = t0.AddSeconds(p.x);
                // Uses the data model's lookup over any track, not only the owner, and without
                // extrapolation.
                GlobalSingleton.setCameraTarget(GlobalSingleton.DataModel.GetAnyTrackPositionForTime(time, false));
            }
        }

        /// <summary>
        /// Shifts all records so that the first element of m_vAllRecords lands at a time the user
        /// types. The shift is newT0 - t0, applied through applyOffset. Example: a first record at
        /// 12:00:00 and input 12:00:05 add 5000 ms to every record. Input that cannot be parsed
        /// shows an error and changes nothing.
        /// </summary>
        private void onSetStartTime()
        {
            DateTime t0;
            if (!getT0(out t0, "Set start time"))
                return;

            string stringForm = t0.ToStringAA();
            string userInput = EUtil.GetUserString("Start Time?", "Set Start Time", stringForm);
            if (userInput == null)
                return;
            // parseTimeForgiving gives DateTime.MinValue when it cannot read the text, which is
            // checked below.
            DateTime newT0 = EUtil.parseTimeForgiving(userInput);
            if (newT0 == DateTime.MinValue)
            {
                EMessageBox.ShowError("Can't interpret " + userInput + " as time", "Set Start Time");
                return;
            }

            TimeSpan ts = newT0 - t0;
            applyOffset(ts.TotalMilliseconds);

        }

        private void onApplyOffsetInTime()
        {
            // The user enters four values in the order hours, minutes, seconds, milliseconds.
            List<double> v = EUtil.GetUserDoubles("Offset to add to records?", "Offset Track in Time", "Hours|Minutes|Seconds|Milliseconds", "RecentTrackOffset");
            if (v == null)
                return;
            if (v.Count != 4)
                return;

            // The four values are summed into one millisecond offset. Example: 1, 30, 0, 250 gives
            // 3600000 + 1800000 + 250 = 5400250 ms. Negative entries shift the records backwards.
            // Cancelling, or getting any count other than four, does nothing.
            double totalOfsetMS = 0;
            totalOfsetMS += v[0] * 1000 * 60 * 60;
            totalOfsetMS += v[1] * 1000 * 60;
            totalOfsetMS += v[2] * 1000;
            totalOfsetMS += v[3];

            applyOffset(totalOfsetMS);


        }

        /// <summary>
        /// Gives the time of the first element of m_vAllRecords. With no data it sets MinValue,
        /// returns false and shows an error titled with task, unless task is null.
        /// </summary>
        private bool getT0(out DateTime t0, string task)
        {
            if (m_vAllRecords.Any())
            {
                t0 = m_vAllRecords[0].time;
                return true;
            }
            t0 = DateTime.MinValue;
            if (task != null)
                EMessageBox.ShowError("No data", task);
            return false;
        }
        /// <summary>
        /// Shifts each record's time in place. Those TrackRecord objects are shared with the
        /// current TrackLines until sortRecords rebuilds them.
        /// </summary>
        private void applyOffset(double ms)
        {
            foreach (TrackRecord tr in m_vAllRecords)
                tr.time = tr.time.AddMilliseconds(ms);
            sortRecords();
        }
         
        /// <summary>
        /// The fly route follows the order of m_vAllRecords, in centimetres, and uses the track's
        /// name.
        /// </summary>
        public override void GetFlyRoute(out List<EVector3D> vRoute, out string sName)
        {
            vRoute = new List<EVector3D>(m_vAllRecords.Count);
            foreach (TrackRecord tr in m_vAllRecords)
                vRoute.Add(new EVector3D(tr.x, tr.y, tr.z));
            sName = EModel.Name;
        }

        /// <summary>
        /// Draws the frame overlay, then adds a legend message carrying the track colour as an RGB
        /// integer with the alpha channel masked off.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            drawFrameRecord(Glp);

            // Example: colour (200, 170, 0) gives 0xC8AA00, which is 13150720.
            int rgb = m_color.ToArgb() & 0xFFFFFF;//ignore alpha

            if (Glp.StaticPar.DrawLegend && hasData() && shouldDrawLegend)
            {
                Glp.AddMessage(GetLabel() + " [%LINE " + rgb.ToString() + "%]");
            }
            Glp.CheckGraphicsError(0x03457CEC);
        }

        /// <summary>
        /// Gets the interpolated record at the view's frame time, with extrapolation on. If one
        /// exists, it draws that record's frame and reports its position in metres and its roll,
        /// pitch and heading. Otherwise NaN is reported for the position and for all three angles.
        /// </summary>
        private void drawFrameRecord(GLParameters Glp)
        {
            if (!shouldDrawFrameRecord)
                return;

            double roll = double.NaN;
            double pitch = double.NaN;
            double heading = double.NaN;

            TrackRecord tr = GetPositionForTime(Glp.frametime, true);
            if (tr != null)
            {
                roll = tr.m_roll;
                pitch = tr.m_pitch;
                heading = tr.m_heading;
                TrackLine.drawCS(Glp, tr);
                GlobalSingleton.LiveDataHandler.AddPosition(this, new EVector3D(tr.x * 0.01, tr.y * 0.01, tr.z * 0.01), "Position", "Track");
            }
            else
            {
                GlobalSingleton.LiveDataHandler.AddPosition(this, EVector3D.NaN, "Position", "Track");
            }
            GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(this, roll, "Roll", "Track");
            GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(this, pitch, "Pitch", "Track");
            GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(this, heading, "Heading", "Track");
        }
        /// <summary>
        /// Both of these read the combined range from getTimeRange. With no valid lines the start
        /// is DateTime.MaxValue and the end is DateTime.MinValue.
        /// </summary>
        public DateTime getTrackStartTime()
        {
            DateTime dt1 = DateTime.MinValue;
            DateTime dt2 = DateTime.MinValue;
            getTimeRange(ref dt1, ref dt2);
            return dt1;
        }
        public DateTime getTrackEndTime()
        {
            DateTime dt1 = DateTime.MinValue;
            DateTime dt2 = DateTime.MinValue;
            getTimeRange(ref dt1, ref dt2);
            return dt2;
        }

        /// <summary>
        /// Spans the earliest start and the latest end over the TrackLine children whose own range
        /// is valid. With no such lines the result stays t0 = MaxValue and t1 = MinValue, so
        /// callers have to check before using it.
        /// </summary>
        public override void getTimeRange(ref DateTime t0, ref DateTime t1)
        {
            t0 = DateTime.MaxValue;
            t1 = DateTime.MinValue;

            foreach (TrackLine tl in m_Children.OfType<TrackLine>())
            {
                DateTime lineStart = DateTime.MaxValue;
                DateTime lineEnd = DateTime.MinValue;
                tl.getTimeRange(ref lineStart, ref lineEnd);
                if (lineStart.isValid() && lineEnd.isValid())
                {
                    if (lineStart < t0) t0 = lineStart;
                    if (lineEnd > t1) t1 = lineEnd;
                }
            }
        }

        /// <summary>
        /// False when the list is null or empty.
        /// </summary>
        public bool hasData()
        {
            return m_vAllRecords != null && m_vAllRecords.Any();
        }

        public EVector3D GetVideoPosition_cm()
        {
            return _videoCursor.Target?.GetPositionEND_cm();
        }

        /// <summary>
        /// Also stores the cursor time in videoCursor_dt. The value is MinValue when no cursor is
        /// attached.
        /// </summary>
        public DateTime GetVideoTime()
        {
            videoCursor_dt = _videoCursor.Target?.GetMySyncDateTime() ?? DateTime.MinValue;
            return videoCursor_dt;
        }


        public override bool IsBold()
        {
            // The active track is shown in bold in the tree.
            return IsActive();
        }

        private bool IsActive()
        {
            ETrack activeTrack = GetDataModel().getTrack(null);
            return this == activeTrack;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            setAnotherActiveTrack(mode);
        }

        /// <summary>
        /// When the active track is removed, the first remaining ETrack in the data model becomes
        /// active, or none if there is no other. Removals with ModeNothing leave the active track
        /// unchanged.
        /// </summary>
        private void setAnotherActiveTrack(RemoveEvents mode)
        {
            if (!IsActive())
                return;

            if (mode == RemoveEvents.ModeNothing) return;

            List<ETrack> tracks = GetDataModel().getSelectables<ETrack>();
            tracks.Remove(this);
            ETrack anotherTrack = tracks.Count > 0 ? tracks[0] : null;

            GetDataModel().setTrack(anotherTrack);

        }

        public void SetVideoTime(DateTime dt)
        {
            // Moves the video cursor, then opens the video window if needed and pauses playback
            // when the window is visible.
            GlobalSingleton.LogMessage("Moving video to " + dt.ToStringEE());
            _videoCursor.Target?.SetMySyncDateTime(dt);

            //open the video window and video if needed
            GlobalSingleton.DataModel.EnsureVideoWindowOpen();
            if (VideoWindow.FormVisible)
                VideoWindow.Instance.Pause();
        }

        /// <summary>
        /// Three-sample moving average over position and angles, returning new records and leaving
        /// the input unchanged. The sums start over the first three records. Each output is the
        /// current sums divided by 3, stamped with the centre sample's time, and then the window
        /// slides by removing v[i-1] and adding v[i+2]. Example: x values 0, 3, 6, 9, 12 give a
        /// first output with x 3 at the second record's time. Lists shorter than three are returned
        /// as they are.
        /// </summary>
        private List<TrackRecord> SmoothTrack(List<TrackRecord> v)
        {
            int Width = 3;
            int half = Width / 2;
            if (v.Count < Width) return v;
            double x = 0;
            double y = 0;
            double z = 0;
            double roll = 0;
            double pitch = 0;
            double heading = 0;
            for (int i = 0; i < Width; i++)
            {
                x += v[i].x;
                y += v[i].y;
                z += v[i].z;
                roll += v[i].m_roll;
                pitch += v[i].m_pitch;
                heading += v[i].m_heading;
            }
            List<TrackRecord> result = new List<TrackRecord>();
            for (int i = half; i < v.Count - Width; i++)
            {
                TrackRecord tr = new TrackRecord();
                tr.time = v[i].time;
                tr.x = x / Width;
                tr.y = y / Width;
                tr.z = z / Width;
                tr.m_roll = roll / Width;
                tr.m_pitch = pitch / Width;
                tr.m_heading = heading / Width;
                result.Add(tr);
                x -= v[i - half].x;
                y -= v[i - half].y;
                z -= v[i - half].z;
                roll -= v[i - half].m_roll;
                pitch -= v[i - half].m_pitch;
                heading -= v[i - half].m_heading;
                x += v[i + half + 1].x;
                y += v[i + half + 1].y;
                z += v[i + half + 1].z;
                roll += v[i + half + 1].m_roll;
                pitch += v[i + half + 1].m_pitch;
                heading += v[i + half + 1].m_heading;

            }
            return result;
        }
        /// <summary>
        /// F12 smooths the master list and each TrackLine's own records separately, then rebuilds
        /// each line's polyline from its smoothed records. The lines are not regenerated through
        /// sortRecords here.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.F12)
            {
                m_vAllRecords = SmoothTrack(m_vAllRecords);
                for (int i = 0; i < m_Children.Count; i++)
                {
                    ENMSelectable sel = (ENMSelectable)m_Children[i];
                    if (sel is TrackLine)
                    {
                        TrackLine line = (TrackLine)sel;
                        line.m_vNavRecords = SmoothTrack(line.m_vNavRecords);
                        line.m_Polyline3D = new EPolyline3D(0.01);
                        foreach (TrackRecord tr in line.m_vNavRecords)
                            line.m_Polyline3D.Add(tr);
                        line.m_Polyline3D.Update();
                    }
                }
                return true;
            }
            return base.OnKeyDown(e);
        }

        /// <summary>
        /// Keeps the attached cursor in step with need. When video or imaging exists, it reuses the
        /// model's cursor or creates one and attaches it. When neither exists, it removes the
        /// attached cursor from its parent and detaches it. On first attach with no stored time,
        /// the time defaults to two seconds after the track start. OnTimer calls this on every
        /// tick.
        /// </summary>
        private VideoCursor GetVideoCursor()
        {
            VideoCursor vc = _videoCursor.Target;
            bool d = VideoCursorRequired();
            if (vc != null)
            {
                if (d)
                    return vc;

                vc.m_Parent.RemoveChild(vc, RemoveEvents.ModeKeepData);
                _videoCursor.Target = null;
                return null;
            }
            else
            {
                if (!d)
                    return null;
                vc = GetDataModel().getVideoCursor();
                if (vc == null)
                {
                    vc = new VideoCursor();
                    vc.addToProject();
                }
                _videoCursor.Target = vc;
                if (videoCursor_dt == DateTime.MinValue)
                {
                    DateTime t0 = getTrackStartTime();
                    // getTrackStartTime gives MaxValue when no line has data, so both extreme
                    // values are excluded.
                    if (t0 != DateTime.MinValue && t0 != DateTime.MaxValue)
                    {
                        // AddSeconds throws near the limits of the DateTime range; that error is
                        // only logged.
                        try
                        {
                            DateTime dt = t0.AddSeconds(2);
                            videoCursor_dt = dt;
                        }
                        catch (Exception ex)
                        {
                            ECrashLog.writeLogLine(ex.ToString());
                        }
                    }
                }
                // The video manager, when present, is synced to videoCursor_dt, which may still be
                // MinValue at this point.
                GlobalSingleton.DataModel.getVideoManager(false)?.SetMySyncDateTime(videoCursor_dt);
                return vc;
            }
        }

        /// <summary>
        /// A cursor is needed when any Video exists under the video manager or any ImagingSeries
        /// exists under the imaging manager.
        /// </summary>
        private bool VideoCursorRequired()
        {
            if (HasVideo()) return true;
            if (HasImaging()) return true;
            return false;
        }

        private bool HasVideo()
        {
            if (GetDataModel() == null) return false;
            var vl = GetDataModel().getVideoManager(false);
            return vl?.getSelectables<Video>().FirstOrDefault() != null;
        }
        private bool HasImaging()
        {
            if (GetDataModel() == null) return false;
            var isl = GetDataModel().getSelectable<ImagingSeriesManager>();
            return isl?.getSelectables<ImagingSeries>().FirstOrDefault() != null;
        }

        /// <summary>
        /// Runs on every timer tick only to attach or detach the video cursor, and always returns
        /// false.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            GetVideoCursor();
            return false;
        }

        /// <summary>
        /// Appends records and shows them under the TrackLine named trackName, creating that line
        /// if it is missing. The line gets all of m_vAllRecords ordered by time, not only the new
        /// records, and no gap splitting or duplicate removal is done here. The whole update runs
        /// while holding the lock on the list.
        /// </summary>
        public void AddTrackRecords(List<TrackRecord> trackRecords, string trackName)
        {
            lock (m_vAllRecords)
            {
                m_vAllRecords.AddRange(trackRecords);
                // ToArray takes a snapshot of the children before the search by name.
                TrackLine track = m_Children.ToArray().OfType<TrackLine>().FirstOrDefault(childTrackLine => childTrackLine.EModel.Name == trackName);
                if (track == null)
                {
                    track = new TrackLine();
                    track.EModel.Name = trackName;
                    AddChild(track);
                }

                // Every append sorts the whole list again, so the cost grows with the total number
                // of records.
                List<TrackRecord> vSortedGroup = m_vAllRecords.OrderBy(trackRecord => trackRecord.time).ToList();
                track.m_vNavRecords = vSortedGroup;
                track.NavRecordsUpdated();

                Refresh(this);

                DataModel d = GetDataModel();
                // Without a data model the line is still updated, but no notification is sent.
                if (d == null)
                    return;
                d.Notify(NotificationType.OnNewRovInfoProvider, this);
            }
        }

        public void AddTrackRecord(TrackRecord trackRecord)
        {
            // A single record goes to the line named after this track.
            AddTrackRecords(new List<TrackRecord> { trackRecord }, EModel.Name);
        }

        /// <summary>
        /// Appends records and rebuilds all lines through sortRecords, under the same lock that
        /// AddTrackRecords uses.
        /// </summary>
        public void addData(List<TrackRecord> res)
        {
            lock (m_vAllRecords)
            {
                m_vAllRecords.AddRange(res);
                sortRecords();
            }
        }

        /// <summary>
        /// Parses a text file line by line into records using the descriptor. A line starting with
        /// #Source= sets the source description for the records that follow it, until the next such
        /// line. Lines that createTrackRecord cannot read are skipped. If readTextFile gives null,
        /// nothing is read. While the file is read, its name is pushed on the crash log.
        /// </summary>
        private static void ReadFile(FileDescriptor fd, List<TrackRecord> recs)
        {
            StreamReader sr = EFile.readTextFile(fd.m_sFile, false);
            if (sr == null)
            {
                return;
            }

            int lineno = 0;
            ECrashLog.sPushFile(fd.m_sFile);
            string sourcedesc = null;
            while (!sr.EndOfStream)
            {
                string sLine = sr.ReadLine();
                lineno++;

                if (sLine.StartsWith("#Source="))
                {
                    // 8 is the length of the "#Source=" prefix. The rest of the line, which may be
                    // empty, becomes the source description.
                    sourcedesc = sLine.Substring(8);
                    continue;
                }
                try
                {
                    TrackRecord tr = createTrackRecord(sLine, fd);
                    if (tr == null)
                        continue;
                    tr.sourcedesc = sourcedesc;
                    recs.Add(tr);


                }
                catch (Exception)
                {
                    ECrashLog.sLogMessage("**** EXCEPTION ****");
                    ECrashLog.sLogMessage("Line = [" + sLine + "]");
                    foreach (string s in RuntimeExecute.printObject(fd))
                        ECrashLog.sLogMessage(s);
                    // Rethrown after logging the line and the descriptor, so LoadTrack's catch
                    // turns the failure into a null result.
                    throw;
                }
            }
            ECrashLog.sPopFile(fd.m_sFile);

            sr.Close();
        }

        /// <summary>
        /// Turns one text line into a record, or returns null when it cannot. Fields come from
        /// SeperatorFunc if it is set, otherwise from splitting on the separator. The x, y and z
        /// columns must exist and parse, and they are stored multiplied by 100. Time gives hour,
        /// minute and fractional seconds. Date comes from the date column, or else from
        /// fd.startTime. Roll, pitch, heading and tide are optional: a missing column leaves the
        /// record's value as it was, and an unreadable one sets 0 through TryParse.
        /// </summary>
        private static TrackRecord createTrackRecord(string sLine, FileDescriptor fd)
        {
            if (sLine == null) return null;
            if (sLine == "") return null;

            string[] aRecord = (fd.SeperatorFunc != null) ? fd.SeperatorFunc(sLine) : sLine.Split(fd.separator);
            if (aRecord.Length == 0)
                return null;

            // Lines separated by spaces can have runs of spaces, so removeEmptyStrings packs the
            // non-empty fields to the front and column indices count real fields. Example: "a  b"
            // splits into a, "", b and becomes a, b, null.
            if (fd.separator == ' ')
                removeEmptyStrings(aRecord);

            bool bSucces = true;
            bSucces &= 0 <= fd.ix && fd.ix < aRecord.Length;
            bSucces &= 0 <= fd.iy && fd.iy < aRecord.Length;
            bSucces &= 0 <= fd.iz && fd.iz < aRecord.Length;
            if (!bSucces)
                return null;

            double x, y, z;
            bSucces &= double.TryParse(aRecord[fd.ix], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
            bSucces &= double.TryParse(aRecord[fd.iy], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
            bSucces &= double.TryParse(aRecord[fd.iz], NumberStyles.Float, CultureInfo.InvariantCulture, out z);
            if (!bSucces)
                return null;

            bSucces &= 0 <= fd.itime && fd.itime < aRecord.Length;
            if (!bSucces)
                return null;
            // The default time split treats '-' and ':' alike by mapping both to one separator
            // character. Example: 12:34:56.5 gives 12, 34 and 56.5. Any result other than three
            // parts rejects the line.
            string[] aTime = (fd.TimeFunc != null) ? fd.TimeFunc(aRecord[fd.itime]) : aRecord[fd.itime].Replace('-', '¤').Replace(':', '¤').Split('¤');
            if (aTime.Length != 3)
                return null;

            int hour, min;
            bSucces &= int.TryParse(aTime[0], NumberStyles.Float, CultureInfo.InvariantCulture, out hour);
            bSucces &= int.TryParse(aTime[1], NumberStyles.Float, CultureInfo.InvariantCulture, out min);

            double dsec;
            bSucces &= double.TryParse(aTime[2], NumberStyles.Float, CultureInfo.InvariantCulture, out dsec);
            if (!bSucces)
                return null;

            // Whole seconds and the fraction are separated, and the fraction is truncated to
            // milliseconds. Example: 56.5 gives 56 seconds and 500 ms.
            int sec = (int)dsec;
            int ms = (int)(1000 * (dsec - sec));


            int year, month, day;
            if (0 <= fd.idate && fd.idate < aRecord.Length)
            {
                // The positions of y, m and d in the format string decide which date part is
                // which. Example: format dmy with 09/04/07 gives day 9, month 4 and year 7, which
                // then becomes 2007.
                int iy = fd.sdateformat.ToLower().IndexOf('y');
                int im = fd.sdateformat.ToLower().IndexOf('m');
                int id = fd.sdateformat.ToLower().IndexOf('d');

                string[] aDate = (fd.DateFunc != null) ? fd.DateFunc(aRecord[fd.idate]) : aRecord[fd.idate].Replace('-', '¤').Replace('/', '¤').Replace('.', '¤').Split('¤');
                if (aDate.Length != 3)
                    return null;

                // Date parse failures accumulate in bSucces, which is checked after both branches.
                bSucces &= int.TryParse(aDate[iy], out year);
                bSucces &= int.TryParse(aDate[im], out month);
                bSucces &= int.TryParse(aDate[id], out day);
                // Two-digit years below 80 get 2000 added. Other values are used as written.
                if (year < 80)
                    year += 2000;
            }
            else
            {
                // With no date column, the file's start time supplies the date, and an hour
                // earlier than the start hour is read as the next day, which covers one midnight
                // crossing. Example: a start at 23:10 and a line at 00:02 give the day after the
                // start date.
                DateTime dt1 = fd.startTime;
                if (hour < fd.startTime.Hour)
                    dt1 = dt1.AddDays(1);
                year = dt1.Year;
                month = dt1.Month;
                day = dt1.Day;
            }
            if (!bSucces)
                return null;

            TrackRecord tr = new TrackRecord();
            tr.x = x * 100.0;
            tr.y = y * 100.0;
            tr.z = z * 100.0;
            try
            {
                // The DateTime constructor throws for impossible dates such as 31 February, and
                // such lines are dropped.
                tr.time = new DateTime(year, month, day, hour, min, sec, ms);
            }
            catch (Exception)
            {
                return null;
            }

            if (0 <= fd.iroll && fd.iroll < aRecord.Length)
                double.TryParse(aRecord[fd.iroll], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.m_roll);
            if (0 <= fd.ipitch && fd.ipitch < aRecord.Length)
                double.TryParse(aRecord[fd.ipitch], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.m_pitch);
            if (0 <= fd.iheading && fd.iheading < aRecord.Length)
                double.TryParse(aRecord[fd.iheading], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.m_heading);
            if (0 <= fd.itide && fd.itide < aRecord.Length)
                double.TryParse(aRecord[fd.itide], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.m_tide);

            return tr;
        }

        /// <summary>
        /// Moves the non-empty fields to the front in place and fills the rest with null. The array
        /// keeps its length, so index checks still pass and the later TryParse on a null fails.
        /// </summary>
        private static void removeEmptyStrings(string[] aRecord)
        {
            int n = 0;
            for (int i = 0; i < aRecord.Length; i++)
            {
                if (aRecord[i].Length > 0)
                {
                    aRecord[n++] = aRecord[i];
                }
            }

            while (n < aRecord.Length)
            {
                aRecord[n++] = null;
            }

            return;
        }

        /// <summary>
        /// Finds, over all TrackLines, the record nearest to pos in 3D. Each line's touch tree
        /// gives a candidate index, which must fall inside that line's record list. Candidates are
        /// compared by Distance and the nearest wins. Returns null when no line gives a candidate.
        /// </summary>
        private TrackRecord getNearestRecord(EVector3D pos)
        {
            TrackRecord tr = null;
            double dist = 1e300;
            foreach (TrackLine line in getSelectables<TrackLine>())
            {
                if (line != null)
                {
                    if (line.m_Polyline3D != null)
                    {
                        if (line.m_Polyline3D.m_TouchTree != null)
                        {
                            int id = line.m_Polyline3D.m_TouchTree.FindNearestPoint(pos, null);
                            if (0 <= id)
                            {
                                if (id < line.m_vNavRecords.Count)
                                {
                                    TrackRecord trnew = line.m_vNavRecords[id];
                                    double distnew = trnew.Distance(pos);
                                    if (tr == null || distnew < dist)
                                    {
                                        tr = trnew;
                                        dist = distnew;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return tr;
        }

        private void onCreateOffsetTrack()
        {
            // Hands the master records to the offset-track tool.
            CreateOffsetTrack.onCreateOffsetTrack(this, getRecords());

        }
        /// <summary>
        /// GetBytes never emits the byte-order mark, so the output has no BOM even though the
        /// encoding is created with one enabled.
        /// </summary>
        private static void AddText(FileStream fs, string value)
        {
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }
        private void onExportVisualSoftCsv()
        {
            // Both exporters receive the master list in its current order.
            ExportVisualSoftCsv ev = new ExportVisualSoftCsv(m_vAllRecords);
            ev.execute();
        }

        private void onExportAsciiNavInXtf()
        {
            ExportAsciiNav aInX = new ExportAsciiNav(m_vAllRecords);
            aInX.execute();
        }
        /// <summary>
        /// Writes one VTF row per whole second for each Video in the data model, from that video's
        /// start time to its end time, using the active track's interpolated record at each second.
        /// Columns: date, time, easting, northing, negated z as SENSOR Z, roll, pitch, heading,
        /// altitude, KP, camera count, the project area ID, the area ID derived from the videos at
        /// that second, and the time since the video's start.
        /// </summary>
        private void onExportSingleVideoTrackFormat()
        {
            ETrack track = GetDataModel().getTrack(null);
            List<Video> vl = GlobalSingleton.DataModel.getSelectables<Video>();
            
            string sFile = EFile.saveFileDialog("Video Track Format files (*.vtf)|*.vtf",
                                "C:\\temp",
                                "Export Video Track Format to File");
            if (sFile == null)
                return;
            using (FileStream fs = File.Create(sFile))
            {
               
                
                AddText(fs, "DATE,");
                AddText(fs, "TIME,");
                AddText(fs, "UTM EASTING,");
                AddText(fs, "UTM NORTHING,");
                AddText(fs, "SENSOR Z,");
                AddText(fs, "ROLL,");
                AddText(fs, "PITCH,");
                AddText(fs, "GYRO,");
                AddText(fs, "ALTITUDE,");
                AddText(fs, "KP,");
                AddText(fs, "NUMBER OF CAMERAS,");
                AddText(fs, "AREA ID,");
                AddText(fs, "VIDEOSET NAME,");
                AddText(fs, "TIME FROM START\r\n");
                foreach (var cl in vl)
                {
                    
                    DateTime t0 = cl.StartTime;
                    DateTime t1 = cl.EndTime;
                    // The loop below runs for every whole second i below the duration. Example: a
                    // 10.5 s video gives rows for i = 0 to 10.
                    TimeSpan duration = new TimeSpan(t1.Ticks - t0.Ticks);
                    double totalseconds = duration.TotalSeconds;
                    if (sFile == null) return;
                    BaseSurvey survey = GetDataModel().GetSurvey();
                    DataModel dm = GlobalSingleton.DataModel;
                    for (int i = 0; i < totalseconds; i++)
                    {
                        DateTime dt = t0.AddSeconds(i);
                        List<Video> vlist = VideoManager.GetVideosForTime(dt);
                        int numCams = vlist.Count;
                        string areaID = EPipeLine.GetAreaID(vlist, GetDataModel());
                        AddText(fs, dt.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
                        AddText(fs, "," + dt.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
                        // GetNavRecord extrapolates by default, so seconds beyond the ends of the
                        // track still get a position.
                        TrackRecord tr = track.GetNavRecord(dt);
                        double Easting = tr.x * 0.01;
                        double Northing = tr.y * 0.01;
                        double Depth = -1 * tr.z * 0.01;
                        AddText(fs, "," + Easting.ToString("F2", CultureInfo.InvariantCulture));
                        AddText(fs, "," + Northing.ToString("F2", CultureInfo.InvariantCulture));
                        AddText(fs, "," + Depth.ToString("F2", CultureInfo.InvariantCulture));
                        double roll = tr.m_roll;
                        double pitch = tr.m_pitch;
                        double heading = tr.m_heading;
                        AddText(fs, "," + roll.ToString("F2", CultureInfo.InvariantCulture));
                        AddText(fs, "," + pitch.ToString("F2", CultureInfo.InvariantCulture));
                        AddText(fs, "," + heading.ToString("F2", CultureInfo.InvariantCulture));
                        string Altitude = "";
                        if (survey != null)
                        {
                            // Altitude is the absolute difference between track z and the survey's
                            // averaged z at that point, in metres. Values of 100000 m or more
                            // leave the field empty.
                            double a = Math.Abs(tr.z - survey.GetBestZ(tr.x, tr.y, "Average")) * 0.01;
                            if (a < 100000)
                            {
                                Altitude = a.ToString("F2", CultureInfo.InvariantCulture);
                            }
                        }
                        AddText(fs, "," + Altitude);

                        double kp = dm.GetKp(new EVector3D(tr.x * 0.01, tr.y * 0.01, tr.z * 0.01));

                        string KP = "";
                        // KP values of 1e299 or above leave the field empty.
                        if (kp < 1e299)
                        {
                            KP = kp.ToString("F5", CultureInfo.InvariantCulture);
                        }
                        AddText(fs, "," + KP);


                        string NumOfCams = Convert.ToString(numCams);
                        AddText(fs, "," + NumOfCams);


                        // AreaId is the project-wide export setting, while areaID is computed from
                        // the videos at that second. Both are written, in that order.
                        string AreaId = GlobalSingleton.DataModel.projectSettings.exportSettings.m_sSurveyAreaId;
                        AddText(fs, "," + AreaId);

                        AddText(fs, "," + areaID);

                        // The elapsed time comes from the whole-second counter. Only its hour,
                        // minute, second and millisecond components are printed; days are not.
                        TimeSpan sinceStart = TimeSpan.FromSeconds(i);
                        string timeFromStart = string.Format("{0:00}:{1:00}:{2:00}.{3:000}",
                            sinceStart.Hours, sinceStart.Minutes, sinceStart.Seconds,
                            sinceStart.Milliseconds);
                        AddText(fs, "," + timeFromStart + "\r\n");
                    }
                }
            }
            EUtil.showFileReadyMessage(sFile, "Export Single Video Track Format to file has been successful!", true, true);
        }
        /// <summary>
        /// Same column layout as the single-video export, but the rows cover the active track from
        /// its start time to its end time, one per second, whether or not videos exist then.
        /// </summary>
        private void onExportVideoTrackFormat()
        {

            // Opretter en variabel kaldet track hvor den henter det aktive tracket ind.
            ETrack track = GetDataModel().getTrack("Export Video Track Format");
            // With no active track, an error is logged on the UI thread and nothing is written.
            if (track == null)
            {
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    GlobalSingleton.LogError("Failed to export video track format because track was null.");
                });
                return;
            }

            
            DateTime t0 = track.getTrackStartTime();
            DateTime t1 = track.getTrackEndTime();


            // On a track with no valid lines the start is MaxValue and the end is MinValue, which
            // gives a negative duration and no data rows.
            TimeSpan duration = new TimeSpan(t1.Ticks - t0.Ticks);
            double totalseconds = duration.TotalSeconds;

           

            string sFile = EFile.saveFileDialog("Video Track Format files (*.vtf)|*.vtf",
                                "C:\\temp",
                                "Export Video Track Format to File");
            if (sFile == null)
                return;

            BaseSurvey survey = GetDataModel().GetSurvey();
            DataModel dm = GlobalSingleton.DataModel;

            using (FileStream fs = File.Create(sFile))
            {
                
                AddText(fs, "DATE,");
                AddText(fs, "TIME,");
                AddText(fs, "UTM EASTING,");
                AddText(fs, "UTM NORTHING,");
                AddText(fs, "SENSOR Z,");
                AddText(fs, "ROLL,");
                AddText(fs, "PITCH,");
                AddText(fs, "GYRO,");
                AddText(fs, "ALTITUDE,");
                AddText(fs, "KP,");
                AddText(fs, "NUMBER OF CAMERAS,");
                AddText(fs, "AREA ID,");
                AddText(fs, "VIDEOSET NAME,");
                AddText(fs, "TIME FROM START\r\n");
               
                for (int i = 0; i < totalseconds; i++)
                {
                    DateTime dt = t0.AddSeconds(i);
                    List<Video> vlist = VideoManager.GetVideosForTime(dt);
                    int numCams = vlist.Count;
                    string areaID = EPipeLine.GetAreaID(vlist, GetDataModel());
                    AddText(fs, dt.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
                    AddText(fs, "," + dt.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    TrackRecord tr = track.GetNavRecord(dt);
                    double Easting = tr.x * 0.01;
                    double Northing = tr.y * 0.01;
                    double Depth = -1 * tr.z * 0.01;
                    AddText(fs, "," + Easting.ToString("F2", CultureInfo.InvariantCulture));
                    AddText(fs, "," + Northing.ToString("F2", CultureInfo.InvariantCulture));
                    AddText(fs, "," + Depth.ToString("F2", CultureInfo.InvariantCulture));
                    double roll = tr.m_roll;
                    double pitch = tr.m_pitch;
                    double heading = tr.m_heading;
                    AddText(fs, "," + roll.ToString("F2", CultureInfo.InvariantCulture));
                    AddText(fs, "," + pitch.ToString("F2", CultureInfo.InvariantCulture));
                    AddText(fs, "," + heading.ToString("F2", CultureInfo.InvariantCulture));
                    string Altitude = "";
                    if (survey != null)
                    {
                        double a = Math.Abs(tr.z - survey.GetBestZ(tr.x, tr.y, "Average")) * 0.01;
                        if (a < 100000)
                        {
                            Altitude = a.ToString("F2", CultureInfo.InvariantCulture);
                        }
                    }
                    AddText(fs, "," + Altitude);

                    double kp = dm.GetKp(new EVector3D(tr.x * 0.01, tr.y * 0.01, tr.z * 0.01));

                    string KP = "";
                    if (kp < 1e299)
                    {
                        KP = kp.ToString("F5", CultureInfo.InvariantCulture);
                    }
                    AddText(fs, "," + KP);


                    string NumOfCams = Convert.ToString(numCams);
                    AddText(fs, "," + NumOfCams);


                    string AreaId = GlobalSingleton.DataModel.projectSettings.exportSettings.m_sSurveyAreaId;
                    AddText(fs, "," + AreaId);

                    AddText(fs, "," + areaID);
                    

                    TimeSpan sinceStart = TimeSpan.FromSeconds(i);
                    string timeFromStart = string.Format("{0:00}:{1:00}:{2:00}.{3:000}",
                        sinceStart.Hours, sinceStart.Minutes, sinceStart.Seconds,
                        sinceStart.Milliseconds);
                    AddText(fs, "," + timeFromStart + "\r\n");
                }
            }
            EUtil.showFileReadyMessage(sFile, "Export of Video Track Format to file has been successful!", true, true);
            
        }
        private void onExportVideoTrackFormatFromImages()
        {
            // All the work is done by VtfFormatFromImages.
            VtfFormatFromImages vfi = new VtfFormatFromImages();
            vfi.SaveVTFfile();
        }

        private void onExportEtrFromPhotoDirectory()
        {
            // Writes an .etr file named track.etr inside the chosen folder, built from the times
            // in the names of the folder's files.
            string dir = EUtil.GetUserFolder("Select folder of files with time in file name", "Export .etr from photo directory", "PhotoDirectoryFolder", "c:\\temp");
            if (dir == null) return;
            string etrfile = dir + "\\track.etr";

            // ttt runs as ProgressForm's worker with progress reporting, and ttt2 runs afterwards
            // to show the finished file.
            ProgressForm.Start("Export .etr from photo directory", "Calculating position track", ti => ttt(dir, etrfile, ti), true, () => ttt2(etrfile), GlobalSingleton.MF);

        }

        /// <summary>
        /// For each file, the time read from its name is looked up on any track without
        /// extrapolation. Files whose time has no record are skipped. Records are written in the
        /// order Directory.GetFiles returns them.
        /// </summary>
        private void ttt(string dir, string etrfile, ProgressForm.ThreadInfo ti)
        {
            string[] allpics = Directory.GetFiles(dir);
            List<TrackRecord> result = new List<TrackRecord>();
            for (int i = 0; i < allpics.Length; i++)
            {
                string fn = Path.GetFileName(allpics[i]);
                ti.onProgress((double)i / allpics.Length, "(" + i + "/" + allpics.Length + ") " + fn);
                DateTime t = getTimeFromStrin(fn);
                TrackRecord trp = GetDataModel().GetAnyTrackRecordForTime(t, false);
                if (trp != null)
                    result.Add(trp);
            }
            saveAs(result, etrfile);
        }

        private void ttt2(string etrfile)
        {
            EUtil.showFileReadyMessage(etrfile, "Export .etr from photo directory", true, false);
        }

        private DateTime getTimeFromStrin(string fn)
        {
            // Dashes and dots are stripped before the forgiving parse, so the file extension's dot
            // goes too.
            return EUtil.parseTimeForgiving(fn.Replace("-", "").Replace(".", ""));
        }

        private void onActivate()
        {
            // Makes this the data model's active track.
            GetDataModel().setTrack(this);
        }

        /// <summary>
        /// Match-up needs the feature, at least two digitized lines, and different source and
        /// destination lines. Choosing the same line offers Retry or Abort, and Abort, returned as
        /// index 1, ends the command. The result replaces the records through setRecords, so it can
        /// be undone.
        /// </summary>
        private void onMatchUp()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Matchup, null))
                return;

            if (GetDataModel().getSelectables<EDigitizedLine>().Count < 2)
            {
                EMessageBox.Show("Need at least two digitized lines", "Match up", "OK", MessageIcon.Warning);
                return;
            }

            TrackMatchUpSettings sup = new TrackMatchUpSettings();
            while (true)
            {
                AutoForm af = new AutoForm(sup, "Match up Track", 300, true, null, null, 600);
                if (af.ShowDialog(GlobalSingleton.MF) == false)
                    return;

                if (sup.source == sup.destin)
                {
                    if (EMessageBox.Show("You must choose to difference lines", "Same Line", "Retry|Abort", MessageIcon.Warning) == 1)
                        return;
                    continue;
                }
                break;
            }

            // The distance setting is in metres, while polylines and records use centimetres.
            double maxDistance_cm = sup.maxDistance_m * 100;
            EPolyline3D source = new EPolyline3D(sup.allLines[sup.source].m_vPointList_cm, 0.01);
            EPolyline3D destin = new EPolyline3D(sup.allLines[sup.destin].m_vPointList_cm, 0.01);

            List<TrackRecord> vTrackRecords = doMatchUp(source, destin, maxDistance_cm, sup.interpolate);
            setRecords(vTrackRecords, "Track Match up");
        }

        /// <summary>
        /// Builds the matched records. When interpolating, new records are first created at the
        /// vertices of both lines. Then every existing record is moved onto the source line if a
        /// match within maxDistance_cm is found, and kept unchanged otherwise.
        /// </summary>
        private List<TrackRecord> doMatchUp(EPolyline3D source, EPolyline3D destin, double maxDistance_cm, bool interpolate)
        {
            List<TrackRecord> newpoints = new List<TrackRecord>();

            // The destination line serves as the along-axis that defines the cross-section planes.
            CurvedAxis ca = new CurvedAxis(destin.m_vPoints, null);

            if (interpolate)
            {
                appendMatchedUpRecords(source, source.m_vPoints, ca, newpoints, maxDistance_cm);
                appendMatchedUpRecords(source, destin.m_vPoints, ca, newpoints, maxDistance_cm);
            }

            foreach (TrackRecord tr in m_vAllRecords)
            {
                TrackRecord mu = matchUpRecord(tr, ca, source, maxDistance_cm);
                if (mu != null)
                    newpoints.Add(mu);
                else
                    newpoints.Add(tr);
            }

            return newpoints;

        }

        /// <summary>
        /// The plane passes through the nearest along-axis point on the destination, with the axis
        /// normal there as its normal. The parameter named maxDistance_m receives the centimetre
        /// value from doMatchUp.
        /// </summary>
        private static TrackRecord matchUpRecord(TrackRecord tr, CurvedAxis ca, EPolyline3D source, double maxDistance_m)
        {
            var ap = ca.findNearestAlong(tr, true);
            EPlane pl = new EPlane(ap.alongPoint, ap.planeNormal);
            return matchUpRecord(tr, source, maxDistance_m, pl);
        }

        /// <summary>
        /// The record must lie within maxDistance of the plane's anchor point. Then the source
        /// line's crossing with the plane that lies nearest the anchor, also within maxDistance,
        /// gives a shift d = anchor - crossing, which is added to a copy of the record. Example: an
        /// anchor at x 1000 cm and a crossing at x 990 cm move the record by +10 cm in x.
        /// </summary>
        private static TrackRecord matchUpRecord(TrackRecord tr, EPolyline3D source, double maxDistance, EPlane plane)
        {
            if (tr == null) return null;
            if (tr.SquaredDistance(plane.m_P) > maxDistance * maxDistance) return null;
            EVector3D n = getIntersection(plane, source, maxDistance);
            if (n == null) return null;
            EVector3D d = plane.m_P - n;
            TrackRecord ntr = tr.clone();
            ntr.Add(d);
            return ntr;
        }

        /// <summary>
        /// Creates records at the given points. A plane is built at each point as in matchUpRecord,
        /// GetRovInfoFromPlane interpolates where this track crosses it, and that record is shifted
        /// in the same way. Points with no crossing or no match add nothing.
        /// </summary>
        private void appendMatchedUpRecords(EPolyline3D source, List<EVector3D> dataPoints, CurvedAxis ca, List<TrackRecord> newpoints, double maxDistance_cm)
        {
            foreach (EVector3D dp in dataPoints)
            {
                var ap = ca.findNearestAlong(dp, true);
                EPlane pl = new EPlane(ap.alongPoint, ap.planeNormal);
                TrackRecord newrec = matchUpRecord(GetRovInfoFromPlane(pl), source, maxDistance_cm, pl);
                if (newrec != null)
                    newpoints.Add(newrec);
            }
        }

        private class TrackMatchUpSettings : MatchUpSettings
        {
            /// <summary>
            /// Starts at 0, and the form shows a warning until the value is above 0.
            /// </summary>
            public double maxDistance_m = 0;
            public bool interpolate;

            public override void ExposeGui(AutoControl.Handler v)
            {
                base.ExposeGui(v);
                v.DoubleWithXYUnit("Max Distance (Target->Data)", ref maxDistance_m, 1, (maxDistance_m > 0) ? null : "Distance must be > 0");
                v.Check("Interpolate (introduce new points at input line points)", ref interpolate, false, true);
            }

        }


        /// <summary>
        /// Undo entry for whole-list edits. It holds the list from before and after the edit, and
        /// Undo or Redo install one of them and rebuild the lines. Both lists are kept by
        /// reference, not copied.
        /// </summary>
        private class TrackUndo : UserEvent
        {
            private string name;
            public List<TrackRecord> oldList;
            public List<TrackRecord> newList;

            public TrackUndo(string name, ETrack t)
                : base(t)
            {
                this.name = name;
            }

            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>
        /// Collects every crossing of the plane with the source polyline and returns the one
        /// nearest the plane's anchor point, or null when none lies within maxDistance. With no
        /// crossings, squaredClosest stays at MaxValue and null is returned.
        /// </summary>
        private static EVector3D getIntersection(EPlane plane, EPolyline3D source, double maxDistance)
        {
            var linepoints = new List<EVector3D>();
            source.PlaneIntersections(plane, linepoints);
            EVector3D minpos = null;
            double squaredClosest = double.MaxValue;
            foreach (EVector3D pt in linepoints)
            {
                double distsq = pt.SquaredDistance(plane.m_P);
                if (distsq < squaredClosest)
                {
                    minpos = pt;
                    squaredClosest = distsq;
                }
            }
            if (squaredClosest > maxDistance * maxDistance)
                return null; //none was found
            return minpos;
        }

        /// <summary>
        /// Writes one line per record in m_vAllRecords order: the time as yyyyMMdd HH:mm:ss.fff,
        /// then easting, northing and z in metres with three decimals, separated by spaces.
        /// </summary>
        private void onExportStandardPositionFile()
        {
            string sFilename = EFile.saveFileDialog("Standard Position File (Time,CRP) (*.nav)|*.nav|All Files|*.*", null, "recentSavePosition");
            if (sFilename == null)
                return;

            StreamWriter sw = EFile.writeFile(sFilename);
            if (sw == null)
                return;

            const string c_atposTimeFormatString = "yyyyMMdd HH:mm:ss.fff"; // e.g. "20210817 15:07:45.391"
            
            StringBuilder sb = new StringBuilder(256);
            
            foreach (TrackRecord tr in m_vAllRecords)
            {
                sb.Clear();
                sb.Append(tr.time.ToString(c_atposTimeFormatString));
                sb.Append(' ');
                sb.Append((tr.x * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(' ');
                sb.Append((tr.y * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                sb.Append(' ');
                sb.Append((tr.z * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                sw.WriteLine(sb.ToString());
            }
            sw.Close();
            EUtil.showFileReadyMessage(sFilename, "Standard Position File", true, true);
        }


        /// <summary>
        /// A TrackUndo restores its old list and rebuilds the lines. Any other event goes to the
        /// base class.
        /// </summary>
        public override void Undo(UserEvent ue)
        {
            TrackUndo tu = ue as TrackUndo;
            if (tu != null)
            {
                m_vAllRecords = tu.oldList;
                sortRecords();
            }
            else
            {
                base.Undo(ue);
            }
        }

        public override void Redo(UserEvent ue)
        {
            // A TrackUndo installs its new list again. Any other event goes to the base class.
            TrackUndo tu = ue as TrackUndo;
            if (tu != null)
            {
                m_vAllRecords = tu.newList;
                sortRecords();
            }
            else
            {
                base.Redo(ue);
            }
        }

        /// <summary>
        /// Holds the boundary object picked through the "..." button while the dialog is open.
        /// </summary>
        private class CropBoundarySettings : AutoForm.Host
        {
            public ENMSelectable boundary = null;
            public void ExposeGui(AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Boundary", new string[] { "..." }, () => ObjectSelector.getLabel(boundary), i => ObjectSelector.selectBoundary(ref boundary));
            }
        }

        private void onCropToBoundary()
        {
            // Shown with Show and a callback rather than as a modal dialog, which lets the user
            // select a boundary in the tree while the form is open, as the error text below
            // describes.
            new AutoForm(new CropBoundarySettings(), "Crop to Boundary", 300, false, null, null, 600) {StartPosition = FormStartPosition.CenterScreen }
                .Show(GlobalSingleton.MF, onStartCropToBoundary, null);
        }

        /// <summary>
        /// Keeps only the records whose position lies inside the boundary polygon and replaces the
        /// list through setRecords, so the crop can be undone. If no boundary was picked, an error
        /// is shown and the data stays as it is.
        /// </summary>
        private void onStartCropToBoundary(AutoForm.Host h)
        {
            CropBoundarySettings cbs = h as CropBoundarySettings;
            if (cbs == null)
                return;


            if (cbs.boundary == null)
            {
                EMessageBox.ShowError("No boundary was selected. With the dialog open, select a boundary object in the project tree, then click on the dialog to set the selected boundary.", "No boundary");
                return;
            }
            EPolygon2D bounds = cbs.boundary.getPolylineCollectionBoundary(0.01);
            List<TrackRecord> newlist = new List<TrackRecord>(m_vAllRecords.Count);
            for (int i = 0; i < m_vAllRecords.Count; i++)
            {
                if (bounds.Contains(m_vAllRecords[i]))
                    newlist.Add(m_vAllRecords[i]);
            }
            newlist.TrimExcess();
            setRecords(newlist, "Track Crop");


        }

        /// <summary>
        /// Central replace-with-undo. The current list object is stored as the old state, the
        /// history gets the event, then the new list is installed and the lines are rebuilt.
        /// Passing m_vAllRecords itself would make the old and new states the same list.
        /// </summary>
        private void setRecords(List<TrackRecord> v, string actionText)
        {
            TrackUndo undo = new TrackUndo(actionText, this);
            undo.oldList = m_vAllRecords;
            undo.newList = v;
            GetDataModel().GetHistory().AddEvent(undo, false);
            m_vAllRecords = v;
            sortRecords();

        }

        /// <summary>
        /// Writes a .rep file. For each point of each Pipe-type digitized line, the nearest track
        /// record is found and the point is expressed as offsets in that record's body frame.
        /// Fields are separated by ';' and numbers use invariant culture. Points with no nearby
        /// record are skipped.
        /// </summary>
        private void onExportRelativePipe()
        {
            List<EDigitizedLine> vAll = GetDataModel().getSelectables<EDigitizedLine>();
            List<EDigitizedLine> vPipes = new List<EDigitizedLine>();
            foreach (EDigitizedLine line in vAll)
                if (line.m_type == EDigitizedLine.Types.Pipe)
                    vPipes.Add(line);

            if (vPipes.Count == 0)
            {
                EMessageBox.ShowError("No digitized lines of type Pipe", "Save Relative Pipe");
                return;
            }
            string sFile = EFile.saveFileDialog("Relative Pipe Files (*.rep)|*.rep");
            if (sFile == null)
                return;

            //Create RelPipe
            StreamWriter sw = EFile.writeFile(sFile);
            if (sw == null)
                return;

            sw.WriteLine("#Rep Format 1.02");
            sw.WriteLine("#Datetime; Easting; Northing; Depth; Roll; Pitch; Heading; d_forward; d_port; d_up; DVL; DOC; Cable Flag; Mean multibeam; KP");
            foreach (EDigitizedLine line in vPipes)
            {
                for (int i = 0; i < line.m_vPointList_cm.Count; i++)
                {
                    EVector3D p = line.m_vPointList_cm[i];
                    TrackRecord tr = getNearestRecord(p);
                    if (tr != null)
                    {
                        // The columns of the rotation matrix are taken as the right, forward and
                        // up axes at that record.
                        EMatrix3D r = EMatrix3D.rotationMatrixDEG(tr.m_roll, tr.m_pitch, tr.m_heading);

                        //reduce to two dim:
                        EVector3D eRight = r.col(0);
                        EVector3D eForward = r.col(1);
                        EVector3D eUp = r.col(2);
                        EPlane plForward = new EPlane(tr, eForward);
                        EPlane plRight = new EPlane(tr, eRight);
                        EPlane plUp = new EPlane(tr, eUp);
                        // Signed plane distances give the point's offset along each axis. Right
                        // and up are negated, which turns right into the port offset named in the
                        // header.
                        double dForward_cm = plForward.DistanceToPoint(p);
                        double dRight_cm = -plRight.DistanceToPoint(p);
                        double dUp_cm = -plUp.DistanceToPoint(p);

                        StringBuilder sb = new StringBuilder(200);
                        sb.Append(tr.time.ToString("yyyy-MM-dd HH-mm-ss.fffff"));
                        sb.Append(";");
                        sb.Append((tr.x * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append((tr.y * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append((tr.z * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append(tr.m_roll.ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append(tr.m_pitch.ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append(tr.m_heading.ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append((dForward_cm * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append((dRight_cm * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        sb.Append((dUp_cm * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        // The DVL column is always written as 0.
                        sb.Append((0.0).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");

                        if (GetDataModel().GetSurvey() != null)
                        {
                            // DOC is the record's z minus the survey z under the record, clamped
                            // to 0 or more. Example: z -5000 cm over a surface at -5030 cm gives
                            // 0.300. Without a survey the field is NA.
                            double zref_cm = GetDataModel().GetSurvey().GetBestZ(tr.x, tr.y);//altitude (at target xy)
                            double diff_cm = tr.z - zref_cm;// diff -> depth of keel = bad ( ideal = 0 )
                            diff_cm = Math.Max(0, diff_cm);
                            sb.Append((diff_cm * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        }
                        else
                            sb.Append("NA");

                        sb.Append(";");

                        // The first point of each pipe gets cable flag 1, which loadRep reads as
                        // the start of a new pipe.
                        sb.Append((i == 0) ? "1" : "0");//Cable flag

                        sb.Append(";");
                        // Mean multibeam is the survey z under the record in metres, or 0 without
                        // a survey.
                        sb.Append((((GetDataModel().GetSurvey() != null) ? GetDataModel().GetSurvey().GetBestZ(tr.x, tr.y) : 0) * 0.01).ToString("F3", CultureInfo.InvariantCulture));
                        sb.Append(";");
                        // KP at the record, or 0 without a KP provider.
                        sb.Append(((GetDataModel().GetKpProvider(null) != null) ? GetDataModel().GetKp(tr.x, tr.y) : 0).ToString("F3", CultureInfo.InvariantCulture));
                        sw.WriteLine(sb.ToString());
                    }
                }
            }
            sw.Close();
            EUtil.showFileReadyMessage(sFile, "Relative Pipe (*.rep)", true, false);
        }

        /// <summary>
        /// One pipe point from a .rep line: its time and its forward, left and up offsets in
        /// metres.
        /// </summary>
        private class CynetecPipeRecord
        {
            public DateTime time;
            public double forward;
            public double left;
            public double up;
        }

        /// <summary>
        /// Reads a .rep file. Lines with fewer than 11 fields, or starting with #, count as
        /// headers, and any such line marks the newer layout. A header line containing 1.01 marks a
        /// file whose roll and pitch are not used. Each data line yields a pipe point and, when
        /// columns 1 to 3 parse, an embedded track record in centimetres. The points are then
        /// placed in world coordinates against either the active track or the embedded records and
        /// added as Pipe lines.
        /// </summary>
        private static List<TrackRecord> loadRep(string fn, out bool loadFileAsTrack)
        {
            List<TrackRecord> trackRecords = new List<TrackRecord>();

            loadFileAsTrack = true;

            List<List<CynetecPipeRecord>> allpipes = new List<List<CynetecPipeRecord>>();
            List<CynetecPipeRecord> curpipe = new List<CynetecPipeRecord>();
            StreamReader sr = EUtil.openStreamReader(fn, true, 1);
            if (sr == null)
                return null;
            bool oldFormat = true;
            bool hasRoll = true;
            int lineno = 0;
            while (true)
            {
                lineno++;
                string sLine = sr.ReadLine();
                if (sLine == null)
                    break;
                string[] xs = EUtil.SplitString(sLine);
                if (xs.Length < 11 ||
                    xs.First().StartsWith("#"))
                {
                    oldFormat = false;//it has 13 or previous 15
                    if (xs.Contains("1.01"))//but actually has 15
                        hasRoll = false;//and doesn't have roll
                    continue;
                }

                CynetecPipeRecord ppr = new CynetecPipeRecord();
                ppr.time = EUtil.parseTimeForgiving(xs[0]);
                if (ppr.time == DateTime.MinValue)
                    continue;
                // Columns 7, 8 and 9 hold forward, left and up. A line that fails any of them is
                // skipped entirely, so it adds no track record either.
                if (!double.TryParse(xs[7], NumberStyles.Float, CultureInfo.InvariantCulture, out ppr.forward))
                    continue;
                if (!double.TryParse(xs[8], NumberStyles.Float, CultureInfo.InvariantCulture, out ppr.left))
                    continue;
                if (!double.TryParse(xs[9], NumberStyles.Float, CultureInfo.InvariantCulture, out ppr.up))
                    continue;

                //forgiving approach for roll pitch heading, set to NaN if not available

                //parse raw track
                {
                    bool b = true;
                    TrackRecord tr = new TrackRecord();
                    tr.time = ppr.time;//we can only use same time

                    b &= double.TryParse(xs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.x);
                    b &= double.TryParse(xs[2], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.y);
                    b &= double.TryParse(xs[3], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.z);
                    if (b)
                    {
                        tr.x *= 100;
                        tr.y *= 100;
                        tr.z *= 100;
                        // An angle that fails to parse becomes 0, because TryParse writes 0 on
                        // failure.
                        double.TryParse(xs[4], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.m_roll);
                        double.TryParse(xs[5], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.m_pitch);
                        double.TryParse(xs[6], NumberStyles.Float, CultureInfo.InvariantCulture, out tr.m_heading);
                        trackRecords.Add(tr);
                    }
                }
                //must be last, so we have info about currpipe
                if (xs.Length >= 13 && xs[12] == "1")
                {
                    //new pipe appear
                    if (curpipe.Count > 0)
                        allpipes.Add(curpipe);
                    // A cable flag of 1 closes the current pipe, if it is not empty, and starts a
                    // new one that begins with this point.
                    curpipe = new List<CynetecPipeRecord>();
                }
                curpipe.Add(ppr);


            }
            sr.Close();

            if (curpipe.Count > 0)
            {
                allpipes.Add(curpipe);
            }

            NaviModel.ProjectTree.LinesManager lm = GlobalSingleton.DataModel.GetDigitizedLineManager(true);

            ETrack track = GlobalSingleton.DataModel.getTrack(null);
            if (track != null)
            {
                // The answer to the active-or-embedded question is stored and reused. 0 means the
                // active track's records are used.
                int ia = Temp.getInt("UserAnswerToRelativeRep", -1);
                if (ia == -1)
                {
                    string tut = "Use Current Track|Use Embedded Track";
                    ia = EMessageBox.Show("Create REP line relative to Current Track\nor relative to the track data embedded in the REP file?", "Load REP data relative to?", tut, MessageIcon.Question);
                    Temp.setInt("UserAnswerToRelativeRep", ia);
                }
                if (ia == 0)
                {
                    // Pipe points are placed against the active track's own list, and the caller
                    // is told not to load the embedded records as a track.
                    trackRecords = track.m_vAllRecords;
                    loadFileAsTrack = false;
                }

            }

            foreach (List<CynetecPipeRecord> pipe in allpipes)
            {
                List<EVector3D> v = new List<EVector3D>();
                foreach (CynetecPipeRecord ppr in pipe)
                {
                    // Interpolated record at the pipe point's time, extrapolated beyond the ends.
                    // Points that get no record are skipped.
                    TrackRecord tr = GetNavRecord(ppr.time, trackRecords);
                    if (tr != null)
                    {
                        double roll = tr.m_roll;
                        double pitch = tr.m_pitch;
                        if (!hasRoll)
                        {
                            roll = 0;
                            pitch = 0;
                        }
                        EMatrix3D r = EMatrix3D.rotationMatrixDEG(roll, pitch, tr.m_heading);
                        EVector3D right = r.col(0);
                        EVector3D forward = r.col(1);
                        EVector3D up = r.col(2);
                        // World point = record + right * (-left) + forward * forward + up * (-up),
                        // with metres scaled to centimetres. Example: with identity axes, forward
                        // 1 m and left 0.5 m give (-50, +100, 0) cm from the record.
                        EVector3D pt = tr + right * -ppr.left * 100 + forward * ppr.forward * 100 + up * -ppr.up * 100;
                        // Files with no header line use this older axis-aligned form instead:
                        // forward is subtracted from x, left from y and up from z.
                        if (oldFormat)
                            pt = new EVector3D(tr.x - ppr.forward * 100, tr.y - ppr.left * 100, tr.z - ppr.up * 100);

                        v.Add(pt);
                    }
                }
                // Pipes with fewer than two placed points are not added.
                if (v.Count > 1)
                {
                    EDigitizedLine line = new EDigitizedLine(EDigitizedLine.Types.Pipe, v);
                    lm.AddChild(line);
                }
            }
            lm.Refresh();

            return trackRecords;
        }

        /// <summary>
        /// Logs the crop plane's point. When there is no KP provider, it also tries to add a KP for
        /// the terrain point under the mouse, as long as GetKp does not return 1e300.
        /// </summary>
        private void cropLogMessage(EPlane plane)
        {
            string msg = "Crop at (" + plane.m_P.ToString() + ")";
            if (GetDataModel().GetKpProvider(null) == null)
            {
                EVector3D mpos = GlobalSingleton.glp.m_TerrainIntersectionPoint;
                if (mpos != null)
                {
                    double kp = GetDataModel().GetKp(mpos * 0.01);
                    if (kp != 1e300)
                    {
                        msg += EUtil.FormatWithKPUnit(kp);
                    }
                }
            }
            msg += "\n";
            GlobalSingleton.LogMessage(msg);
        }

        /// <summary>
        /// Removes from m_vAllRecords the records between the crossing times that each TrackLine
        /// reports for the plane. Each line adds its pair of times in order. The records are then
        /// scanned in list order, and a record whose time equals the next stored time switches
        /// between keeping and dropping. Both boundary records are dropped along with everything
        /// between them. Matching uses exact time equality and relies on the list order following
        /// the order of the stored pairs. No TrackUndo entry is made.
        /// </summary>
        private void doCrop(EPlane plane)
        {
            cropLogMessage(plane);
            List<DateTime> dateTimes = new List<DateTime>();
            foreach (TrackLine tl in getSelectables<TrackLine>())
            {
                DateTime t0, t1;
                if (tl.getCropRecords(plane, out t0, out t1))
                {
                    GlobalSingleton.LogMessage(tl.GetLabel() + " at " + t0.ToString("yyyy-MM-dd HH-mm-ss.fff"));
                    Geometry.sortMinMax(ref t0, ref t1);
                    dateTimes.Add(t0);
                    dateTimes.Add(t1);
                }
            }

            //merge the data on time
            List<TrackRecord> newList = new List<TrackRecord>();
            bool inside = false;
            int id = 0;
            for (int i = 0; i < m_vAllRecords.Count; i++)
            {
                if (inside)
                {
                    if (m_vAllRecords[i].time == dateTimes[id])
                    {
                        inside = false;
                        id++;
                    }
                }
                else if (id < dateTimes.Count && m_vAllRecords[i].time == dateTimes[id])
                {
                    id++;
                    inside = true;
                }
                else
                {
                    newList.Add(m_vAllRecords[i]);
                }
            }

            m_vAllRecords = newList;
            sortRecords();
        }

        private void onCropAtOverlap()
        {
            // The crop tool needs a KP provider to get the plane normal.
            if (GetDataModel().GetKpProvider(null) == null)
            {
                EMessageBox.Show("Can't crop without a runline!", "Crop at overlap");
                return;
            }
            //start the cropping tool
            CropOverlapTool cut = new CropOverlapTool(this);
            // The tool stays the input listener until Escape is pressed or a click crops the
            // track.
            GlobalSingleton.DataModel.SetInputListener(cut, cut, "AddFix.cur");
        }

        /// <summary>
        /// Interactive crop tool. It draws a vertical quad at the mouse in the cutting plane, and
        /// on a click it closes itself and crops the track with that plane.
        /// </summary>
        private class CropOverlapTool : ENMSelectable
        {
            private ETrack track;

            public CropOverlapTool(ETrack track)
            {
                this.track = track;
            }

            public override bool OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyData == Keys.Escape)
                {
                    CloseTool();
                }
                // Escape closes the tool. The method returns true for every key.
                return true;
            }

            public override string ToString()
            {
                return "Crop Track";
            }
            protected void CloseTool()
            {
                GetDataModel().SetInputListenerToNothing();
            }

            /// <summary>
            /// Plane at the mouse's terrain point, whose normal is the normal returned with the KP
            /// turned 90 degrees about z, so (x, y) becomes (-y, x). Returns null when there is no
            /// terrain point or when GetKpAndNormal gives 1e300.
            /// </summary>
            private EPlane getPlane()
            {
                EVector3D mpos = MouseTouchInfo.Position_cm;
                if (mpos == null)
                    return null;

                EVector3D normal = new EVector3D();
                double kp = GlobalSingleton.DataModel.GetKpAndNormal(mpos * 0.01, ref normal);
                double x = normal.x;
                double y = normal.y;
                normal.x = -y;
                normal.y = x;
                if (kp == 1e300)
                    return null;

                return new EPlane(mpos, normal);
            }

            /// <summary>
            /// The quad lies in the plane, spanned by the up axis and up × normal. Its half-width
            /// is 0.3 of the camera distance and its half-height is half of that. Vertices are
            /// given relative to the camera target.
            /// </summary>
            public override void DrawTransparentGL(GLParameters Glp)
            {
                EPlane plane = getPlane();
                if (plane == null)
                    return;

                EVector3D v1 = new EVector3D(0, 0, 1);
                EVector3D v2 = v1.cross(plane.m_N);
                double d = Glp.Camera.CameraDistance_cm * 0.3;
                double h = d * 0.5;
                EVector3D p1 = plane.m_P - v2 * d - v1 * h;
                EVector3D p2 = plane.m_P - v2 * d + v1 * h;
                EVector3D p3 = plane.m_P + v2 * d + v1 * h;
                EVector3D p4 = plane.m_P + v2 * d - v1 * h;


                eGl.PushAttributes(eGl.AttributeMask.LightingBit);
                eGl.glColor(100, 100, 255, 230);
                EVector3D T = Glp.Camera.TargetENZ_cm;
                eGl.BeginQuads();
                eGl.glVertex(p1 - T);
                eGl.glVertex(p2 - T);
                eGl.glVertex(p3 - T);
                eGl.glVertex(p4 - T);
                eGl.End();
                eGl.PopAttributes();
            }

            public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
            {
                // Only a click with a terrain point under the mouse triggers the crop. The tool is
                // closed before cropping starts.
                if (!Glp.m_bClicked)
                    return false;
                if (MouseTouchInfo.Position_cm == null)
                    return false;

                CloseTool();
                track.doCrop(getPlane());
                return true;
            }
        }

        /// <summary>
        /// Keeps the records that fall on cells where the base survey gives DTM data. The survey's
        /// bounding box is gridded at about 1000 cells along its longer side, with a 3-cell border,
        /// and filled from the DTM and then fillSecondary. Records on cells holding int.MinValue
        /// are removed. Example: a box 250000 units wide gives cells 250 wide. The list is replaced
        /// directly, with no undo entry.
        /// </summary>
        private void onCropToDTM()
        {
            BaseSurvey b = BaseSurvey.getBaseSurvey("Remove Records");
            if (b == null)
                return;
            EBoundingBox box = b.GetBoundingBox();
            double size = Math.Max(box.dx, box.dy);
            int res = 1000;
            int gridSize = (int)Math.Round(size / res);

            // Bounds in cell units, rounded outwards.
            int xmin = (int)Math.Floor(box.xmin / gridSize);
            int ymin = (int)Math.Floor(box.ymin / gridSize);
            int xmax = (int)Math.Ceiling(box.xmax / gridSize);
            int ymax = (int)Math.Ceiling(box.ymax / gridSize);

            int borderWidth = 3;
            xmin -= borderWidth;
            ymin -= borderWidth;
            xmax += borderWidth;
            ymax += borderWidth;

            int width = xmax - xmin;
            int height = ymax - ymin;

            // Map origin in world units, at the lower-left corner of the padded grid.
            double X0 = xmin * gridSize;
            double Y0 = ymin * gridSize;

            IntMap m = new trackedIntMap(width, height, "ETrackMap");

            Transform tr = new Transform(new EVector2D(X0, Y0), gridSize, 0);
            b.GetDTMZ(m, tr, null, null);


            m.getBounds(ref xmin, ref ymin, ref xmax, ref ymax);
            m = m.fillSecondary(false, null);
            m.getBounds(ref xmin, ref ymin, ref xmax, ref ymax);

            List<TrackRecord> newlist = new List<TrackRecord>();
            for (int i = 0; i < m_vAllRecords.Count; i++)
            {
                TrackRecord tr1 = m_vAllRecords[i];

                // Cell index of the record relative to the map origin.
                int u = (int)((tr1.x - X0) / gridSize);
                int v = (int)((tr1.y - Y0) / gridSize);

                if (m.getPixel(u, v) != int.MinValue)
                {
                    newlist.Add(tr1);
                }
            }
            m_vAllRecords = newlist;
            sortRecords();
        }


        /// <summary>
        /// Reverses the order of the time stamps along the list and leaves the positions in place.
        /// The first record gets the last time, and so on. Example: times 1, 2, 3 at positions A,
        /// B, C become A 3, B 2, C 1. sortRecords then rebuilds the lines in the new time order.
        /// </summary>
        public void reverseTrack()
        {
            int iMax = m_vAllRecords.Count / 2;
            for (int i = 0; i < iMax; i++)
            {
                int j = m_vAllRecords.Count - 1 - i;
                DateTime dti = m_vAllRecords[i].time;
                DateTime dtj = m_vAllRecords[j].time;
                m_vAllRecords[i].time = dtj;
                m_vAllRecords[j].time = dti;
            }
            sortRecords();
        }

        /// <summary>
        /// Colours each line by video using cyan and red, and stores the choice so Notify applies
        /// it again after a reload.
        /// </summary>
        public void onColorByVideo()
        {
            _colorByVideo = true;
            foreach (TrackLine l in getSelectables<TrackLine>())
            {
                l.colorByVideo(Color.Cyan, Color.Red);
            }
        }

        /// <summary>
        /// The export points are all records, ordered by KP when a KP provider exists and by time
        /// otherwise. bInterpolate is always true.
        /// </summary>
        public override List<EVector3D> GetExportPointList(out string sName, out bool bInterpolate, double step)
        {
            sName = s_GetTypeName();
            bInterpolate = true;

            Func<TrackRecord, double> lu = x => x.time.Ticks;
            if (GetDataModel().GetKpProvider(null) != null)
                lu = flr;

            var vLine = m_vAllRecords.OrderBy(lu).Cast<EVector3D>().ToList();

            return vLine;
        }

        /// <summary>
        /// Any exception while loading becomes a null result.
        /// </summary>
        public static List<TrackRecord> LoadTrack(string fn, out bool loadFileAsTrack)
        {
            loadFileAsTrack = true;
            try
            {
                return LoadTrack_risky(fn, out loadFileAsTrack);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// An existing file is chosen by lowercase extension: .rep, .mgtr or .mngtr, and anything
        /// else goes through loadFromFile. A path that is not an existing file is read as a
        /// VisualSoft folder. Every result then passes through calculateMissingHeading, which also
        /// accepts null.
        /// </summary>
        private static List<TrackRecord> LoadTrack_risky(string fn, out bool loadFileAsTrack)
        {
            loadFileAsTrack = true;
            List<TrackRecord> res;
            string lfn = fn.ToLower();
            if (File.Exists(fn))
            {
                if (lfn.EndsWith(".rep"))
                {
                    res = ETrack.loadRep(fn, out loadFileAsTrack);
                }
                else if (lfn.EndsWith(".mgtr") || lfn.EndsWith(".mngtr"))
                {
                    res = MobulaTrackLoader.loadMobulaTrack(fn);
                }
                else
                    res = loadFromFile(fn);
            }
            else
            {
                res = ReadTemplateFileFromDirectoryFirstAndThenLoadCSVdata(@fn);
            }
            calculateMissingHeading(res);
            return res;
        }

        /// <summary>
        /// Column layout read from and written to the template text file. -1 marks a column that is
        /// not present.
        /// </summary>
        private class VisualSoftSetup : ISettingsObject
        {
            public int m_iTrackDate = -1;
            public string m_sTrackDateFormat = "ymd";
            public int m_iTrackTime = -1;
            public int m_iTrackEasting = -1;
            public int m_iTrackNorthing = -1;
            public int m_iTrackDepth = -1;
            public int m_iTrackRoll = -1;
            public int m_iTrackPitch = -1;
            public int m_iTrackHeading = -1;
            public int m_iTide = -1;
            public string m_sTrackFile = "*@current.csv";

            public void ListSettings(ESettingsFile sf)
            {
                sf.Section("TrackColumns")
                    .AddComment("This section defines in which file and columns to find data")
                    .AddComment("Please note:")
                    .AddComment("  Counting start at 0, meaning first column is column 0!")
                    .AddComment("  Value -1 means 'not present'")
                    .AddComment("Formats expected:")
                    .AddComment("  Date:       09/04/2007 or 09-04-07")
                    .AddComment("  DateFormat: Three characters 'ymd' in relavant order (year,month,day)")
                    .AddComment("  Time:       23:59:59 or 23:59:59.99");
                sf.Int(ref m_iTrackDate, "Date", -1);
                sf.String(ref m_sTrackDateFormat, "DateFormat", "ymd");
                sf.Int(ref m_iTrackTime, "Time", -1);
                sf.Int(ref m_iTrackEasting, "Easting", -1);
                sf.Int(ref m_iTrackNorthing, "Northing", -1);
                sf.Int(ref m_iTrackDepth, "Depth", -1);
                sf.Int(ref m_iTrackRoll, "Roll", -1);
                sf.Int(ref m_iTrackPitch, "Pitch", -1);
                sf.Int(ref m_iTrackHeading, "Heading", -1);
                sf.String(ref m_sTrackFile, "TrackFile", "*@current.csv");
            }
        }

        /// <summary>
        /// Reads tracks from a VisualSoft folder. The DATA_* subfolders are read in name order,
        /// with a column layout from alvetro.txt in the same folder. When the template is missing
        /// or incomplete, a default is saved, opened for editing and null is returned, so nothing
        /// is loaded until the user fixes it.
        /// </summary>
        private static List<TrackRecord> ReadTemplateFileFromDirectoryFirstAndThenLoadCSVdata(string directory)
        {
            bool bReadActualTime = true;
            FileDescriptor fd = new FileDescriptor();
            List<TrackRecord> recs = new List<TrackRecord>();
            //Lookup DATA directories
            string[] subdirs = Directory.GetDirectories(directory, "DATA_*");
            Array.Sort(subdirs);
            GlobalSingleton.LogMessage("Gathering data from " + subdirs.Length.ToString() + " VisualSoft DATA_* folders...");
            GlobalSingleton.LogMessage("- Loading template (alvetro.txt)");
            string eivatxt = directory + "\\alvetro.txt";
            VisualSoftSetup lay = new VisualSoftSetup();
            ESettingsFile layfile = new ESettingsFile();
            FileInfo fi = new FileInfo(eivatxt);
            if (File.Exists(eivatxt))
            {
                if (!layfile.Load(eivatxt, lay))
                {
                    string msg = "     Missing settings, please check fields!";
                    GlobalSingleton.LogMessage(msg);
                    EMessageBox.Show(msg, "Layout problem");
                    layfile.Save(eivatxt, lay);
                    GlobalSingleton.DataModel.StartTextEditor(eivatxt, false);
                    return null;
                }
            }
            else
            {
                GlobalSingleton.LogMessage("     Template file not found: " + eivatxt);
                GlobalSingleton.LogMessage("     Saving empty template file");
                EMessageBox.Show("Template not found, please define a layout in file:\n\n" + eivatxt + "\n\nA default file will be generated, and opened for editing. Please define the layout, save the template and try again.", "Please define layout");

                layfile.Save(eivatxt, lay);
                GlobalSingleton.DataModel.StartTextEditor(eivatxt, false);
                return null;
            }

            string sTrackDateFormatLc = lay.m_sTrackDateFormat.Trim().ToLower();
            // The date format must be three characters and contain y, m and d, for example dmy.
            if (sTrackDateFormatLc.Length != 3 || sTrackDateFormatLc.IndexOf('y') == -1 || sTrackDateFormatLc.IndexOf('m') == -1 || sTrackDateFormatLc.IndexOf('d') == -1)
            {
                EMessageBox.Show("DateFormat not formated correctly, must be three characters 'ymd' in relavant order", "Layout problem");
                GlobalSingleton.DataModel.StartTextEditor(eivatxt, false);
                EUtil.OpenFolder(fi.Directory.FullName);
                return null;
            }

            GlobalSingleton.LogMessage("- Reading tracks and events");
            for (int isub = 0; isub < subdirs.Length; isub++)
            {
                string subpath = subdirs[isub];
                string[] sfn = new string[0];
                try
                {
                    // The template's file pattern is tried first. If it throws or finds nothing,
                    // *@current.csv and then Track.csv are tried.
                    if (sfn.Length == 0)
                        sfn = Directory.GetFiles(subpath, lay.m_sTrackFile);
                }
                catch (Exception)
                {
                }
                if (sfn.Length == 0)
                    sfn = Directory.GetFiles(subpath, "*@current.csv");
                if (sfn.Length == 0)
                    sfn = Directory.GetFiles(subpath, "Track.csv");
                foreach (string csvfn in sfn)
                {
                    DirectoryInfo di = new DirectoryInfo(subpath);
                    // A folder name of the form DATA_yyyyMMddHHmmssfff, 22 characters long,
                    // supplies the start time for files that have no date column. fd is shared
                    // across folders, so a folder whose name does not parse keeps the start time
                    // from the previous folder.
                    if (di.Name.IndexOf("DATA_") == 0 && di.Name.Length == 22)
                    {
                        string syear = di.Name.Substring(5, 4);
                        string smonth = di.Name.Substring(9, 2);
                        string sday = di.Name.Substring(11, 2);
                        string shour = di.Name.Substring(13, 2);
                        string smin = di.Name.Substring(15, 2);
                        string ssec = di.Name.Substring(17, 2);
                        string sms = di.Name.Substring(19, 3);
                        int year, month, day, hour, min, sec, ms;
                        if (bReadActualTime &&
                            int.TryParse(syear, out year) &&
                            int.TryParse(smonth, out month) &&
                            int.TryParse(sday, out day) &&
                            int.TryParse(shour, out hour) &&
                            int.TryParse(smin, out min) &&
                            int.TryParse(ssec, out sec) &&
                            int.TryParse(sms, out ms) &&
                            1 <= month && month <= 12 &&
                            1 <= day && day <= 31 &&
                            0 <= hour && hour <= 23 &&
                            0 <= min && min <= 59 &&
                            0 <= sec && sec <= 59)
                        {
                            fd.startTime = new DateTime(year, month, day, hour, min, sec, ms);
                        }
                    }

                    // The same descriptor is refilled for every file. Column indices come from the
                    // template, and the separator is always a comma.
                    fd.m_sFile = csvfn;
                    fd.separator = ',';
                    fd.idate = lay.m_iTrackDate;
                    fd.sdateformat = lay.m_sTrackDateFormat;
                    fd.itime = lay.m_iTrackTime;
                    fd.ix = lay.m_iTrackEasting;
                    fd.iy = lay.m_iTrackNorthing;
                    fd.iz = lay.m_iTrackDepth;
                    fd.iroll = lay.m_iTrackRoll;
                    fd.ipitch = lay.m_iTrackPitch;
                    fd.iheading = lay.m_iTrackHeading;
                    fd.itide = lay.m_iTide;
                    ReadFile(fd, recs);
                }


            }

            if (recs.Count == 0)
            {
                GlobalSingleton.LogMessage("Didn't find track or events in the VisualSoft data base, please check file format template at:");
                GlobalSingleton.LogMessage(eivatxt);
            }
            return recs;
        }

        /// <summary>
        /// Picks a fixed column layout by extension, compared case-sensitively. .dat is
        /// space-separated with date, time, x, y and z at columns 0, 1, 4, 5 and 7. .ukooa uses
        /// fixed-width fields. Anything else is read as the .etr layout that saveAs writes.
        /// </summary>
        private static List<TrackRecord> loadFromFile(string fn)
        {
            FileDescriptor fd = new FileDescriptor();

            if (Path.GetExtension(fn) == ".dat")
            {
                GlobalSingleton.LogMessage("Loading NORCOM .dat file: " + Path.GetFileName(fn));
                fd.m_sFile = fn;
                fd.separator = ' ';
                fd.idate = 0;
                fd.sdateformat = "dmy";
                fd.itime = 1;
                fd.ix = 4;
                fd.iy = 5;
                fd.iz = 7;
            }
            else if (Path.GetExtension(fn) == ".ukooa")
            {
                fd = setupUkooa();
                fd.m_sFile = fn;
            }
            else
            {
                // Matches the saveAs line: a dd-MM-yy date, the time, then x, y, z, roll, pitch,
                // heading and tide. saveAs pads non-negative values with an extra space, and
                // removeEmptyStrings absorbs it.
                GlobalSingleton.LogMessage("Loading Alvetro Track .etr file: " + Path.GetFileName(fn));
                fd.m_sFile = fn;
                fd.separator = ' ';
                fd.idate = 0;
                fd.sdateformat = "dmy";
                fd.itime = 1;
                fd.iroll = 5;
                fd.ipitch = 6;
                fd.iheading = 7;
                fd.itide = 8;
                fd.ix = 2;
                fd.iy = 3;
                fd.iz = 4;
            }
            List<TrackRecord> recs = new List<TrackRecord>();
            ReadFile(fd, recs);
            return recs;
        }

        /// <summary>
        /// Sets up fixed-width UKOOA parsing. Only lines exactly 80 characters long give fields,
        /// cut at fixed offsets into 14 fields. x, y and z are fields 9 to 11, a three-digit
        /// day-of-year is field 12 and an hhmmss time is field 13. A line containing DATE OF SURVEY
        /// followed by dd.MM.yyyy sets the year captured by these lambdas, so that line has to come
        /// before the data.
        /// </summary>
        private static FileDescriptor setupUkooa()
        {
            FileDescriptor fd = new FileDescriptor();
            fd.ix = 9;
            fd.iy = 10;
            fd.iz = 11;
            fd.idate = 12;
            fd.itime = 13;
            fd.separator = '|';
            fd.sdateformat = "dmy";
            DateTime startdato = DateTime.MinValue;
            int year = 0;

            fd.SeperatorFunc = s =>
            {
                if (startdato == DateTime.MinValue && s.ToUpper().Contains("DATE OF SURVEY"))
                {
                    int ix = s.ToUpper().IndexOf("DATE OF SURVEY");
                    if (DateTime.TryParseExact(s.Substring(ix + "DATE OF SURVEY".Length).Trim(), "dd.MM.yyyy", null, DateTimeStyles.NoCurrentDateDefault, out startdato))
                        year = startdato.Year;
                }
                if (s.Length != 80)
                    return new string[0];

                List<string> rtn = new List<string>();
                rtn.Add(s.Substring(0, 1));
                rtn.Add(s.Substring(1, 12));
                rtn.Add(s.Substring(13, 3));
                rtn.Add(s.Substring(16, 1));
                rtn.Add(s.Substring(17, 1));
                rtn.Add(s.Substring(18, 1));
                rtn.Add(s.Substring(19, 6));
                rtn.Add(s.Substring(25, 10));
                rtn.Add(s.Substring(35, 11));
                rtn.Add(s.Substring(46, 9));
                rtn.Add(s.Substring(55, 9));
                rtn.Add(s.Substring(64, 6));
                rtn.Add(s.Substring(70, 3));
                rtn.Add(s.Substring(73, 6));
                return rtn.ToArray();
            };
            // Example: 134502 gives 13, 45 and 02. Any length other than 6 gives no parts, which
            // rejects the line.
            fd.TimeFunc = s => s.Length == 6 ? new string[] { s.Substring(0, 2), s.Substring(2, 2), s.Substring(4, 2) } : new string[0];
            fd.DateFunc = s =>
            {
                if (s.Length != 3)
                    return new string[0];

                int jul;
                if (int.TryParse(s, out jul))
                {
                    JulianCalendar jc = new JulianCalendar();
                    DateTime d = jc.AddDays(new DateTime(year, 1, 1), jul - 1);

                    // Returns day, month and year in that order to match the dmy format. Example:
                    // day 032 gives 01, 02 and the survey year.
                    return new string[] { d.ToString("dd"), d.ToString("MM"), year.ToString() };

                }
                return new string[0];
            };


            return fd;
        }

        /// <summary>
        /// Fills in headings only when every record has roll, pitch and heading all zero or NaN.
        /// Each heading then comes from the direction from the record 20 places before to the
        /// record 20 places after, clamped to the ends of the list. Example: in a 100-record list,
        /// record 5 uses records 0 and 25.
        /// </summary>
        private static void calculateMissingHeading(List<TrackRecord> recs)
        {
            if (recs == null)
                return;

            int result = 0;
            for (int i = 0; i < recs.Count; i++)
            {
                TrackRecord tr = recs[i];
                if (tr.m_roll == 0 || double.IsNaN(tr.m_roll)) result++;
                if (tr.m_pitch == 0 || double.IsNaN(tr.m_pitch)) result++;
                if (tr.m_heading == 0 || double.IsNaN(tr.m_heading)) result++;
            }

            if (result != recs.Count * 3)
                return;

            for (int i = 0; i < recs.Count; i++)
            {
                int iComp = i - 20;
                int iNext = i + 20;
                if (iComp < 0) iComp = 0;
                if (iNext >= recs.Count) iNext = recs.Count - 1;
                EVector3D comp = recs[iComp];
                EVector3D next = recs[iNext];
                EVector3D norm = next - comp;
                recs[i].m_heading = norm.heading();
            }
        }

        /// <summary>
        /// Column layout for the line parser. Optional columns are absent when their index is -1 or
        /// out of range. x, y, z, date and time default to column 0. The Func fields replace the
        /// default splitting of the line, the time and the date.
        /// </summary>
        private class FileDescriptor
        {
            public string m_sFile;
            public char separator;
            public int ix, iy, iz;
            public int idate;
            public int itime;
            public int iroll = -1;
            public int ipitch = -1;
            public int iheading = -1;
            public int itide = -1;
            public Func<string, string[]> SeperatorFunc = null;
            public Func<string, string[]> TimeFunc = null;
            public Func<string, string[]> DateFunc = null;
            public string sdateformat = "ymd";
            /// <summary>
            /// Supplies the date for files without a date column.
            /// </summary>
            public DateTime startTime = DateTime.MinValue;
        }

        /// <summary>
        /// Rebuilds the lines and always returns true.
        /// </summary>
        private bool sortRecords()
        {
            onSortRecords();
            return true;
        }

        /// <summary>
        /// Loads the file behind this node. A .rep placed against the current track returns false,
        /// so no records are added here.
        /// </summary>
        protected override bool Load()
        {
            var res = LoadTrack(selFileInfo.filepath, out  bool loadFileAsTrack);

            if (res == null)
                return false;

            if (!loadFileAsTrack)
                return false;
            
            addData(res);
            
            return true;
        }

        public TrackRecord GetNavRecord(DateTime dt, bool allowExtrapolate = true)
        {
            return GetNavRecord(dt, m_vAllRecords, allowExtrapolate);
        }

        /// <summary>
        /// Interpolates a record at dt from a time-ordered list, found by binary search with
        /// TrackRecord.TimeSorter. An exact hit uses frac 0 on that record. Otherwise the bracket
        /// is the pair around the insertion point, clamped to the first or last pair, so times
        /// outside the list give frac below 0 or above 1. Example: records at 10 s and 12 s with dt
        /// 11 s give frac 0.5. Without extrapolation, out-of-range times return the first or last
        /// record itself. Fewer than two records, or dt MinValue, give null.
        /// </summary>
        public static TrackRecord GetNavRecord(DateTime dt, List<TrackRecord> recs, bool allowExtrapolate = true)
        {
            if (recs.Count < 2)
                return null;

            if (dt == DateTime.MinValue)
                return null;

            double frac = 0;
            TrackRecord tr = new TrackRecord();
            tr.time = dt;
            int pos0 = recs.BinarySearch(tr, new TrackRecord.TimeSorter());
            int pos = pos0;

            if (pos < 0)
            {
                pos = ~pos;
                // Before the first record the first pair is used, and after the last record the
                // last pair is used.
                if (pos == 0) pos++;
                if (pos == recs.Count) pos--;
                int pre = pos - 1;
                DateTime v0 = recs[pre].time;
                DateTime v1 = recs[pos].time;
                double val = (dt - v0).TotalMilliseconds;
                double d = (v1 - v0).TotalMilliseconds;
                frac = val / d;
            }
            if (!allowExtrapolate && frac > 1)
                return recs.Last();
            if (!allowExtrapolate && frac < 0)
                return recs.First();
            tr = TrackRecord.interpolatePosRot(recs[pos0 < 0 ? pos - 1 : pos], recs[pos], frac);
            return tr;
        }

        public bool IsValid()
        {
            return hasData();
        }

        /// <summary>
        /// Each TrackLine lists where it crosses the plane as a segment and a fraction. When there
        /// are several crossings, the one whose interpolated point lies nearest the plane's anchor
        /// wins. Position, time and tide are interpolated linearly and the angles with
        /// InterpolateAngle, where heading passes true and roll and pitch pass false. Returns null
        /// when there is no crossing.
        /// </summary>
        public TrackRecord GetRovInfoFromPlane(EPlane plane)
        {
            TrackRecord res = null;
            List<TrackRecordFraction> vFraction = new List<TrackRecordFraction>();
            foreach (var v in wGetChildsOfType(typeof(TrackLine)))
            {
                if (v is TrackLine)
                {
                    TrackLine tl = (TrackLine)v;
                    vFraction.AddRange(tl.GetRovInfoFromPlane(plane));
                }
            }

            //Make sure we get the one that is closest to the destination
            if (vFraction.Count > 0)
            {
                TrackRecordFraction trf = vFraction[0];
                if (vFraction.Count > 1)
                {
                    double dist = int.MaxValue;
                    for (int i = 0; i < vFraction.Count; i++)
                    {
                        TrackLine tl = vFraction[i].line;
                        TrackRecord tr0 = tl.m_vNavRecords[vFraction[i].i0];
                        TrackRecord tr1 = tl.m_vNavRecords[vFraction[i].i1];
                        double dFraCom = vFraction[i].dFraction;
                        EVector3D test = new EVector3D((tr1.x - tr0.x) * dFraCom + tr0.x, (tr1.y - tr0.y) * dFraCom + tr0.y, (tr1.z - tr0.z) * dFraCom + tr0.z);
                        double testDist = plane.m_P.Distance(test);
                        if (testDist < dist)
                        {
                            dist = testDist;
                            trf = vFraction[i];
                        }
                    }
                }

                TrackLine tl1 = trf.line;
                TrackRecord tr2 = tl1.m_vNavRecords[trf.i0];
                TrackRecord tr3 = tl1.m_vNavRecords[trf.i1];
                double dFraDest = trf.dFraction;

                res = new TrackRecord();
                res.x = (tr3.x - tr2.x) * dFraDest + tr2.x;
                res.y = (tr3.y - tr2.y) * dFraDest + tr2.y;
                res.z = (tr3.z - tr2.z) * dFraDest + tr2.z;
                TimeSpan ts = tr3.time - tr2.time;
                res.time = tr2.time.AddMilliseconds(ts.TotalMilliseconds * dFraDest);
                res.m_tide = (tr3.m_tide - tr2.m_tide) * dFraDest + tr2.m_tide;

                res.m_roll = Geometry.InterpolateAngle(tr2.m_roll, tr3.m_roll, dFraDest, false);
                res.m_heading = Geometry.InterpolateAngle(tr2.m_heading, tr3.m_heading, dFraDest, true);
                res.m_pitch = Geometry.InterpolateAngle(tr2.m_pitch, tr3.m_pitch, dFraDest, false);
            }

            return res;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeBool(ref shouldDrawFrameRecord, "FrameRecord");
            ser.SerializeColor(ref m_color, "Color", m_color);
            ser.SerializeDouble(ref _pointSize_m, "PointSize", _pointSize_m);
            ser.SerializeBool(ref _colorByVideo, "ColorByVideo");
            ser.SerializeDouble(ref selectionThreshold, "SelectionThreshold", 10);

            // Before saving, the stored time is refreshed from the live cursor. With no cursor
            // attached, MinValue is saved.
            if (ser.IsSaving())
                videoCursor_dt = GetVideoTime();

            ser.SerializeDateTime(ref videoCursor_dt, "VideoCursorDateTime", DateTime.MinValue);
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            // After a project loads, video colouring is applied again if it was on, the video
            // cursor is attached and placed, and the lines are built from the loaded records.
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                if (_colorByVideo)
                    onColorByVideo();

                initVideoCursor();
                sortRecords();
            }
        }

        /// <summary>
        /// Sets the cursor to the saved time, or to two seconds after the track start when no time
        /// is saved. A start time of MinValue stops here, and exceptions are ignored.
        /// </summary>
        private void initVideoCursor()
        {
            VideoCursor vc = GetVideoCursor();
            if (vc == null)
                return;

            try
            {
                //positiom video cursor correctly
                if (videoCursor_dt == DateTime.MinValue)
                {
                    DateTime t0 = getTrackStartTime();
                    if (t0 == DateTime.MinValue)
                        return;
                    videoCursor_dt = t0.AddSeconds(2);
                }
                vc.SetMySyncDateTime(videoCursor_dt);
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Adds an adjustment to each record's z, looked up by KP or by time. KP mode needs a KP
        /// provider. Time mode needs an active track, whose time for each record's position feeds
        /// the adjuster. Returns false when the needed source is missing, leaving z unchanged.
        /// sortRecords is not called here.
        /// </summary>
        public override bool LevelAdjust(LevelAdjuster.Adjuster Adjuster)
        {
            if (Adjuster.UseKP)
            {
                if (GetDataModel().GetKpProvider(null) != null)
                {
                    foreach (TrackRecord tr in m_vAllRecords)
                    {
                        double kp = GetDataModel().GetKp(tr);
                        tr.z += Adjuster.GetAdjusting(kp);
                    }
                    return true;
                }
                return false;
            }
            else
            {
                if (GetDataModel().getTrack(null) != null)
                {
                    foreach (TrackRecord tr in m_vAllRecords)
                    {
                        DateTime dt = GetDataModel().getTimeForPosition(tr);
                        tr.z += Adjuster.GetAdjusting(dt);
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Samples a polyline given in metres at equal steps of sampleDistance_m along it, one
        /// sample every sampleDistance_m / rovSpeed_mps seconds starting at ctp.time. Positions are
        /// interpolated and scaled to centimetres. Heading is interpolated between per-vertex
        /// headings, and roll, pitch and tide are 0. Example: a 10 m line with 2 m spacing at 0.5
        /// m/s gives 6 samples, 4000 ms apart.
        /// </summary>
        public static List<TrackRecord> createTrackDataFromPolyline(List<EVector3D> v_m, CreateTrackParameters ctp)
        {
            List<TrackRecord> newrecords = new List<TrackRecord>();

            if (v_m == null)
                return null;

            if (v_m.Count < 2)
            {
                EMessageBox.Show("Can't create track from line with less than two points",
                                 "Invalid input", "OK", MessageIcon.Warning);
                return null;
            }

            // The interval is rounded to whole milliseconds.
            int intervalMS = (int)Math.Round(1000.0 * ctp.sampleDistance_m / ctp.rovSpeed_mps);


            List<double> vDal_m = Geometry.calculateDal(v_m);
            List<double> vHeadings = calcHeadings(v_m);

            int numSamples = (int)Math.Round(vDal_m.Last() / ctp.sampleDistance_m) + 1;
            DateTime dt = ctp.time;
            for (int j = 0; j < numSamples; j++)
            {
                double dal = j * ctp.sampleDistance_m;

                int i;
                double frac;
                Geometry.PointAlongLine(vDal_m, dal, out i, out frac);
                TrackRecord tr = new TrackRecord();
                tr.x = (v_m[i + 1].x - v_m[i].x) * frac + v_m[i].x;
                tr.y = (v_m[i + 1].y - v_m[i].y) * frac + v_m[i].y;
                tr.z = (v_m[i + 1].z - v_m[i].z) * frac + v_m[i].z;
                tr.x *= 100;
                tr.y *= 100;
                tr.z *= 100;

                tr.m_tide = 0;
                tr.m_roll = 0;
                tr.m_pitch = 0;
                double h1 = vHeadings[i];
                double h2 = vHeadings[i + 1];
                tr.m_heading = Geometry.InterpolateAngle(h1, h2, frac, true);
                tr.time = new DateTime(dt.Ticks);
                dt = dt.AddMilliseconds(intervalMS);

                newrecords.Add(tr);
            }
            return newrecords;
        }

        /// <summary>
        /// Builds records between consecutive waypoints. Each leg's length is the norm of the SE3
        /// logarithm of the relative pose, which with rovSpeed_mps sets the leg's duration. Samples
        /// every intervalMS are interpolated from the last record added towards the leg's end pose.
        /// The exact pose is added as a record only for the first waypoint, at ctp.time.
        /// </summary>
        public static List<TrackRecord> createTrackDataFromWaypoints(IEnumerable<Waypoint> waypoints, CreateTrackParameters ctp)
        {
            List<TrackRecord> newrecords = new List<TrackRecord>();

            int intervalMS = (int)Math.Round(1000.0 * ctp.sampleDistance_m / ctp.rovSpeed_mps);

            Waypoint prevWp = null;
            DateTime t = ctp.time;
            foreach (var wp in waypoints)
            {
                if (prevWp != null)
                {
                    TF aprev = TF.H_waypoint_world(prevWp.Roll, prevWp.Pitch, prevWp.Gyro, prevWp.Easting, prevWp.Northing, prevWp.Depth);
                    TF anext = TF.H_waypoint_world(wp.Roll, wp.Pitch, wp.Gyro, wp.Easting, wp.Northing, wp.Depth);
                    double dal_m = logm(anext * invH(aprev)).l2norm();

                    int millicsecs = (int)Math.Round(1000.0 * dal_m / ctp.rovSpeed_mps);
                    // The first sample of a leg comes one interval after the previous leg's end
                    // time. Samples continue up to and including the leg end.
                    DateTime dt0 = t.AddMilliseconds(intervalMS);
                    t = t.AddMilliseconds(millicsecs);
                    TrackRecord tr1 = new TrackRecord(anext, 0, t);
                    while (dt0 <= t)
                    {
                        newrecords.Add(TrackRecord.interpolatePosRot(newrecords.Last(), tr1, dt0));
                        dt0 = dt0.AddMilliseconds(intervalMS);
                    }
                }
                else
                {
                    TF a = TF.H_waypoint_world(wp.Roll, wp.Pitch, wp.Gyro, wp.Easting, wp.Northing, wp.Depth);
                    newrecords.Add(new TrackRecord(a, 0, t));
                }
                prevWp = wp;
            }
            return newrecords;
        }

        /// <summary>
        /// Heading per point from the normal list: each normal is mirrored in y, and its angle from
        /// the x axis is taken in degrees.
        /// </summary>
        public static List<double> calcHeadings(List<EVector3D> positions)
        {
            //convert list of 3d positions to headings
            List<EVector3D> normals = Geometry.CalculateNormalList(positions);
            List<double> headings = new List<double>();
            foreach (EVector3D n in normals)
            {
                EVector2D v2d = new EVector2D(n.x, -n.y);
                double a = v2d.anglexDEG();
                headings.Add(a);
            }
            return headings;
        }

        protected override string GetSaveFolderName()
        {
            return TrackManager.savefolder;
        }

        public override string GetFileExtension()
        {
            return TrackManager.fileExtension;
        }

        protected override bool DoFileSave(string absolutePath)
        {
            // Project saving writes the master list in the .etr text format through saveAs.
            return ETrack.saveAs(m_vAllRecords, absolutePath);
        }

        protected override void Save()
        {
        }
        public bool SaveAs(string fn)
        {
            return ETrack.saveAs(m_vAllRecords, fn);
        }
        /// <summary>
        /// Formats as dd-MM-yy HH:mm:ss.fff. The year is taken modulo 100, and loadFromFile's date
        /// parsing maps 0 to 79 back to 2000 to 2079.
        /// </summary>
        public static string DateToETrackString(DateTime inputTime)
        {
            string day = string.Format("{0:00}", inputTime.Day);
            string month = string.Format("{0:00}", inputTime.Month);
            string year = string.Format("{0:00}", inputTime.Year % 100);
            string hour = string.Format("{0:00}", inputTime.Hour);
            string minute = string.Format("{0:00}", inputTime.Minute);
            string second = string.Format("{0:00}", inputTime.Second);
            string millisecond = string.Format("{0:000}", inputTime.Millisecond);

            StringBuilder sb = new StringBuilder(1000);
            sb.Clear();
            sb.Append(day);
            sb.Append('-');
            sb.Append(month);
            sb.Append('-');
            sb.Append(year);
            sb.Append(' ');
            sb.Append(hour);
            sb.Append(':');
            sb.Append(minute);
            sb.Append(':');
            sb.Append(second);
            sb.Append('.');
            sb.Append(millisecond);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the .etr text format that loadFromFile reads back: a header line, then for each
        /// distinct sourcedesc a #Source= line followed by that group's records in time order.
        /// Positions are written in metres with two decimals, and angles and tide with three. A
        /// null sourcedesc is written as an empty value and reads back as an empty string. Returns
        /// false when the feature is disabled or the file cannot be opened.
        /// </summary>
        public static bool saveAs(List<TrackRecord> recs, string sPath)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.SaveProject))
                return false;

            CultureInfo ci = CultureInfo.InvariantCulture;
            StreamWriter sw = EFile.writeFile(sPath);
            if (sw == null)
                return false;

            StringBuilder sb = new StringBuilder(1000);

            sw.WriteLine("#DAY-MONTH-YEAR HOUR:MIN:SEC.AAA EASTING NORTHING DEPTH ROLL PITCH HEADING TIDE");

            var groups = recs.GroupBy(k => k.sourcedesc);
            foreach (IGrouping<string, TrackRecord> group in groups)
            {
                sw.WriteLine("#Source=" + group.Key);
                var sorted = group.OrderBy(u => u.time);
                foreach (TrackRecord tr in sorted)
                {
                    string date = DateToETrackString(tr.time);
                    string x = (tr.x * 0.01).ToString("F2", ci);
                    string y = (tr.y * 0.01).ToString("F2", ci);
                    string z = (tr.z * 0.01).ToString("F2", ci);
                    string roll = tr.m_roll.ToString("F3", ci);
                    string pitch = tr.m_pitch.ToString("F3", ci);
                    string heading = tr.m_heading.ToString("F3", ci);
                    string tide = tr.m_tide.ToString("F3", ci);
                    sb.Clear();
                    sb.Append(date);
                    sb.Append(' ');
                    sb.Append(x);
                    sb.Append(' ');
                    sb.Append(y);
                    sb.Append(' ');
                    sb.Append(z);
                    sb.Append(' ');
                    // Non-negative values get an extra space so that the columns line up with
                    // signed values.
                    if (tr.m_roll >= 0)
                        sb.Append(' ');
                    sb.Append(roll);
                    sb.Append(' ');
                    if (tr.m_pitch >= 0)
                        sb.Append(' ');
                    sb.Append(pitch);
                    sb.Append(' ');
                    if (tr.m_heading >= 0)
                        sb.Append(' ');
                    sb.Append(heading);
                    sb.Append(' ');
                    if (tr.m_tide >= 0)
                        sb.Append(' ');
                    sb.Append(tide);
                    sw.WriteLine(sb.ToString());
                }
            }
            sw.Close();
            return true;
        }


        /// <summary>
        /// Fills m_vAllRecords from a text file using the template's named columns. A line is kept
        /// only when easting, northing and date-time all parse; depth, heading, roll and pitch are
        /// optional. Positions are scaled to centimetres. On success the file name becomes the
        /// track name and the track is made active. With no records, errorCode is set to -1 and
        /// nothing else changes.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            bool bUseHeader = true;
            ImportTemplate et = (ImportTemplate)it;
            StreamReader sr = EFile.readTextFile(sFile, false);
            if (sr == null)
                return;

            double x, y, z;
            DateTime dt = DateTime.MinValue;
            SimpleGeodesy geo = null;
            // When the columns hold latitude and longitude, the project's geodesy is passed to
            // ParseEN for conversion.
            if (et.m_bGeographical)
                geo = GlobalSingleton.DataModel.GetGeodesy();
            while (true)
            {
                string sLine = sr.ReadLine();
                if (sLine == null)
                    break;
                string[] vColumns = et.SplitLine(sLine);
                if (bUseHeader)
                {
                    if (et.ParseEN(vColumns, et.m_sE, et.m_sN, out x, out y, geo) &&
                        et.parseDateTime(vColumns, et.m_sTime, et.m_sTimeFormat, et.m_sDate, et.m_sDateFormat, ref dt)
                        )
                    {
                        et.ParseDoubleWithZUnit(vColumns, et.m_sD, out z);
                        et.ParseDouble(vColumns, et.m_sHeading, out double heading);
                        et.ParseDouble(vColumns, et.m_sRoll, out double roll);
                        et.ParseDouble(vColumns, et.m_sPitch, out double pitch);
                        TrackRecord tr = new TrackRecord();
                        tr.x = x * 100.0;
                        tr.y = y * 100.0;
                        tr.z = z * 100.0;
                        tr.time = dt;
                        tr.m_heading = heading;
                        tr.m_roll = roll;
                        tr.m_pitch = pitch;
                        m_vAllRecords.Add(tr);
                    }
                }
            }
            sr.Close();

            if (m_vAllRecords.Count == 0)
            {
                et.result.errorCode = -1;
                et.result.errorMessage = "No records found";
                return;
            }
            et.result.errorCode = 0;


            sortRecords();
            EModel.Name = Path.GetFileNameWithoutExtension(sFile);
            GetDataModel()?.setTrack(this);
        }

        /// <summary>
        /// Column names and formats for template-based import. The properties expose the fields to
        /// a property grid, and Serialize stores the fields under fixed keys.
        /// </summary>
        public class ImportTemplate : EImportTemplate
        {
            public bool m_bGeographical;
            public string m_sE = "";
            public string m_sN = "";
            public string m_sD = "";
            public string m_sTime = "";
            public string m_sTimeFormat = "";
            public string m_sDate = "";
            public string m_sDateFormat = "yyyy.MM.dd";
            public string m_sRoll = "";
            public string m_sPitch = "";
            public string m_sHeading = "";

            public ImportTemplate()
                : base(null)
            {
            }

            [Category("1 Compulsory")]
            [DisplayName("Easting")]
            [Description("Column where easting (int meters) can be found.")]
            public string Easting
            {
                get { return m_sE; }
                set { m_sE = value; }
            }

            [Category("1 Compulsory")]
            [DisplayName("Northing")]
            [Description("Column where northing (int meters) can be found.")]
            public string Northing
            {
                get { return m_sN; }
                set { m_sN = value; }
            }

            [Category("1 Compulsory")]
            [DisplayName("Time")]
            [Description("Column for time. If date is in another column, use the optional date field and define the format in corrosponding date format field.")]
            public string Time
            {
                get { return m_sTime; }
                set { m_sTime = value; }
            }

            [Category("1 Compulsory")]
            [DisplayName("Time format")]
            [Description("Format of the time. Use characters y=year, M=month, d=date, H=hour, m=minute, s=second, f=decimalsecond. Leave empty for unixtime in seconds (eg 1627058937.004 or 1627058937). If date is in another column, use the optional field and define only hour, min and secs here. You can leave this field empty if the time is standard like \"HH:mm:ss.ff\".")]
            public string TimeFormat
            {
                get { return m_sTimeFormat; }
                set { m_sTimeFormat = value; }
            }

            [Category("2 Optional")]
            [DisplayName("Date")]
            [Description("If the date is in a separate column from the time field. Leave empty, of the date is already in the time field. Format the date in the 'Date format' field below.")]
            public string Date
            {
                get { return m_sDate; }
                set { m_sDate = value; }
            }

            [Category("2 Optional")]
            [DisplayName("Date format")]
            [Description("Use this field only if date is in a separate column from the time. Format of the date as y=year, M=month, d=date. Fx yyyy-MM-dd.")]
            public string DateFormat
            {
                get { return m_sDateFormat; }
                set { m_sDateFormat = value; }
            }

            [Category("2 Optional")]
            [DisplayName("Depth")]
            [Description("Column where depth (int meters) can be found. Leaving this field empty, applies z=0 to each record.")]
            public string Depth
            {
                get { return m_sD; }
                set { m_sD = value; }
            }

            [Category("2 Optional")]
            [DisplayName("Heading")]
            [Description("Heading or gyro, if any. Having this field field will apply heading to a 3D object when applied to a video cursor.")]
            public string Heading
            {
                get { return m_sHeading; }
                set { m_sHeading = value; }
            }

            [Category("2 Optional")]
            [DisplayName("Roll")]
            [Description("Roll, if any. Having this field field will apply roll to a 3D object when applied to a video cursor.")]
            public string Roll
            {
                get { return m_sRoll; }
                set { m_sRoll = value; }
            }

            [Category("2 Optional")]
            [DisplayName("Pitch")]
            [Description("Pitch, if any. Having this field field will apply pitch to a 3D object when applied to a video cursor.")]
            public string Pitch
            {
                get { return m_sPitch; }
                set { m_sPitch = value; }
            }

            [Category("2 Optional")]
            [DisplayName("Lat/Long")]
            [Description("If the easting and northing fields are in geographical coordinates in degrees.")]
            public bool Geographical
            {
                get { return m_bGeographical; }
                set { m_bGeographical = value; }
            }

            /// <summary>
            /// Saved templates contain these key names.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sE, "EastingColumn", "");
                ser.SerializeString(ref m_sN, "NorthingColumn", "");
                ser.SerializeString(ref m_sTime, "Time", "");
                ser.SerializeString(ref m_sTimeFormat, "TimeFormat", "");
                ser.SerializeString(ref m_sDate, "Date", "");
                ser.SerializeString(ref m_sDateFormat, "DateFormat", "");
                ser.SerializeString(ref m_sD, "DepthColumn", "");
                ser.SerializeString(ref m_sHeading, "Heading", "");
                ser.SerializeString(ref m_sRoll, "Roll", "");
                ser.SerializeString(ref m_sPitch, "Pitch", "");
                ser.SerializeBool(ref m_bGeographical, "Geographical", false);
            }

            /// <summary>
            /// Lists each configured column together with its role label.
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sE, "E");
                cl.Add(m_sN, "N");
                cl.Add(m_sD, "Depth");
                cl.Add(m_sDate, "Date");
                cl.Add(m_sTime, "Time");
                cl.Add(m_sHeading, "Heading");
                cl.Add(m_sRoll, "Roll");
                cl.Add(m_sPitch, "Pitch");
            }
        }

        /// <summary>
        /// Tells the import framework how to create the template and the track for the Track object
        /// type.
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName()
            {
                return "Track";
            }

            public override EImportTemplate CreateImportableTemplate()
            {
                return new ImportTemplate();
            }

            public override Importable CreateImportableInstance()
            {
                return new ETrack();
            }
        }

        public string GetFolderTypeName()
        {
            return null;
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            // New tracks are placed under the track manager.
            return GlobalSingleton.DataModel.GetTrackManager(true);
        }

        public virtual List<IActionItem> GetModifyActionItems()
        {
            return new List<IActionItem> {
                new ActionSeparator(),
                new ActionItem("Simplify...", DataModel.programFeatures.General,onSimplify)
            };
        }

        /// <summary>
        /// Thins each TrackLine's records with ETrackUtil.simplify using the user's record
        /// distance, then rebuilds m_vAllRecords from all lines, in line order. There is no
        /// sortRecords call and no undo entry here.
        /// </summary>
        private void onSimplify()
        {
            if (!hasData())
            {
                EMessageBox.ShowError("No records", "Simplify track");
                return;
            }
            List<double> v = AutoForm.GetDoublesFromUser("Remove records to simplify track", "Simplify track", "Record distance{XY}", true);
            if (v == null)
                return;
            double recordDistance_m = v[0];
            foreach (TrackLine line in getSelectables<TrackLine>())
            {
                line.m_vNavRecords = ETrackUtil.simplify(line.m_vNavRecords, recordDistance_m);
                line.NavRecordsUpdated();
            }
            List<TrackRecord> vrecs = new List<TrackRecord>();
            foreach (TrackLine line in getSelectables<TrackLine>())
            {
                vrecs.AddRange(line.m_vNavRecords);
            }
            m_vAllRecords = vrecs;
        }

        /// <summary>
        /// Collects the rough-track points of all lines, multiplied by 100, together with their
        /// KPs.
        /// </summary>
        public void GetRoughTrack(out List<EVector3D> vRoughPoints, out List<double> vRoughKps)
        {
            vRoughPoints = new List<EVector3D>();
            vRoughKps = new List<double>();
            foreach (TrackLine.Kp_Pos kp in m_Children.OfType<TrackLine>().SelectMany(line => line.m_vRoughTrack))
            {
                vRoughPoints.Add(kp.m_Point * 100.0);
                vRoughKps.Add(kp.m_dKp);
            }
        }

        /// <summary>
        /// Removing a TrackLine rebuilds the master list from the remaining lines, so that
        /// section's records are gone. ModeNothing removals and children that are not lines go to
        /// the base removal. Afterwards the item at the old index is selected.
        /// </summary>
        public override void RemoveChild(ESelectable sel, RemoveEvents mode)
        {
            int prevIndex = m_Children.IndexOf(sel);
            if (sel is TrackLine && mode != RemoveEvents.ModeNothing)
            {
                remove(sel as TrackLine);
            }
            else
            {
                base.RemoveChild(sel, mode);
            }

            SelectNext(prevIndex);
        }

        private void remove(TrackLine line)
        {
            if (line == null) return;
            List<TrackLine> cs = getSelectables<TrackLine>();
            List<TrackRecord> recs = new List<TrackRecord>(cs.Sum(k => k.m_vNavRecords.Count));
            foreach (TrackLine trackLine in cs)
            {
                if (trackLine != line)
                    recs.AddRange(trackLine.m_vNavRecords);
            }
            m_vAllRecords = recs;
            sortRecords();
        }

        /// <summary>
        /// True when dt lies strictly between the first and last record of any line. The end times
        /// themselves do not count.
        /// </summary>
        public bool TimeOnTrackLineExists(DateTime dt)
        {
            bool result = false;
            foreach (TrackLine line in getSelectables<TrackLine>())
            {
                if (dt > line.m_vNavRecords[0].time && dt < line.m_vNavRecords[line.m_vNavRecords.Count - 1].time)
                {
                    result = true;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Asks each line for a position and keeps the candidate with the smallest error the line
        /// reports. Returns null when no line gives a candidate.
        /// </summary>
        public TrackRecord GetPositionForTime(DateTime time, bool extrapolate = false)
        {
            double squaredError = double.MaxValue;
            TrackRecord position = null;
            foreach (object child in m_Children)
            {
                TrackLine line = child as TrackLine;
                if (line != null)
                {
                    double lineError;
                    TrackRecord candidate = line.GetPositionForTime(time, extrapolate, out lineError);
                    if (candidate != null && lineError < squaredError)
                    {
                        squaredError = lineError;
                        position = candidate;
                    }
                }
            }
            return position;
        }

        /// <summary>
        /// Asks only the track for which max(time - start, end - time) is largest. Example in
        /// minutes: track A from 0 to 60 and track B from 20 to 40, at time 30, give 30 and 10, so
        /// A is asked. Empty input or MinValue gives null, and an InvalidOperationException during
        /// the query also gives null.
        /// </summary>
        public static TrackRecord GetAnyPositionForTime(DateTime time, IEnumerable<ETrack> tracks, bool extrapolate = false)
        {
            if (time == DateTime.MinValue)
                return null;

            if (!tracks.Any())
                return null;

            try
            {
                return tracks
                    .MaxBy(t => (Math.Max((time - t.getTrackStartTime()).Ticks, (t.getTrackEndTime() - time).Ticks)))
                    .GetPositionForTime(time, extrapolate);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Resamples a path at a fixed spacing; interval is in metres and converted to centimetres.
        /// Input records closer than the spacing to the last output are passed over. At the first
        /// one farther away, the segment from the previous input record is cut with the sphere of
        /// radius interval around the last output, and the crossing becomes the next output.
        /// Example: points at 0 and 250 cm in x with a 1 m interval give 0, 100 and 200. Null input
        /// gives null, and zero or one record is returned as a new list.
        /// </summary>
        public static List<TrackRecord> InterpolateTrackRecords(List<TrackRecord> trackRecords, double interval)
        {
            if (trackRecords == null)
                return null;

            if (trackRecords.Count == 0)
                return new List<TrackRecord>();

            if (trackRecords.Count == 1)
                return new List<TrackRecord>(trackRecords);

            List<TrackRecord> newTrackRecords = new List<TrackRecord>() { trackRecords[0] };
            interval *= 100; //Interval in meters

            for (int i = 1; true;)
            {
                if (newTrackRecords.Last().Distance(trackRecords[i]) < interval)
                {
                    i++;
                    if (i == trackRecords.Count)
                        break;
                    continue;
                }

                TrackRecord A = trackRecords[i - 1];
                TrackRecord B = trackRecords[i];
                TrackRecord C = newTrackRecords.Last();
                if (Geometry.LineSphereIntersection(A, B, C, interval, out EVector3D intersect, out double fraction))
                {
                    newTrackRecords.Add(TrackRecord.Interpolate(A, B, fraction));
                }
            }

            return newTrackRecords;
        }

        /// <summary>
        /// Static interpolation on a time-ordered list, bracketing by bisection. Without
        /// extrapolation, times outside the list give null, and a single record is returned as a
        /// copy. With extrapolation, a single record is returned itself, not a copy. error_m is 0
        /// inside a bracket, the distance from the nearer end record when extrapolating, and NaN
        /// when null is returned. Example: records at 0 s and 4 s with time 5 s give frac 1.25.
        /// </summary>
        public static TrackRecord _GetPositionForTime(DateTime time, IReadOnlyList<TrackRecord> v, bool extrapolate, out double error_m)
        {
            error_m = double.NaN;

            if (v == null)
                return null;

            if (v.Count == 0)
                return null;

            if (time == DateTime.MinValue)
                return null;

            if (!extrapolate)
            {
                if (time < v.First().time)
                    return null;

                if (time > v.Last().time)
                    return null;

                if (v.Count == 1)
                    if (time == v[0].time)
                        return v[0].clone();
            }
            else
            {
                if (v.Count == 1)
                    return v[0];
            }


            int ib = 0;
            int ie = v.Count - 1;
            // Invariant: v[ib].time <= time, unless time comes before the list, and the loop
            // narrows until ib and ie are neighbours.
            while (ie - ib != 1)
            {
                int im = (ib + ie) / 2;
                if (time >= v[im].time)
                    ib = im;
                else
                    ie = im;
            }

            DateTime t0 = v[ib].time;
            DateTime t1 = v[ie].time;
            double ts = (time - t0).TotalSeconds;
            double tsTotal = (t1 - t0).TotalSeconds;
            double frac = ts / tsTotal;

            TrackRecord result = v[ib].Interpolate(v[ie], frac);
            if (frac < 0)
            {
                error_m = result.Distance(v[ib]);
            }
            else if (frac > 1)
            {
                error_m = result.Distance(v[ie]);
            }
            else
            {
                error_m = 0;
            }
            return result;
        }

        public override void addToProject()
        {
            // Adds the track to the track manager, selects it and makes it the active track.
            GlobalSingleton.DataModel.GetTrackManager(true).AddChild(this);
            Select(this);
            GetDataModel().setTrack(this);
        }

        /// <summary>
        /// A read-only view of the same list object, not a copy. It reflects in-place edits to the
        /// records, but not a later replacement of m_vAllRecords.
        /// </summary>
        public IReadOnlyList<TrackRecord> getRecords()
        {
            return m_vAllRecords;
        }

        /// <summary>
        /// True when p_cm equals the first or last element of m_vAllRecords. These are first and
        /// last in list order, not by time.
        /// </summary>
        public bool atStartOrEnd(EVector3D p_cm)
        {
            IReadOnlyList<TrackRecord> tracks = m_vAllRecords;

            if (tracks == null || !tracks.Any())
                return false;

            TrackRecord start = tracks.First();
            TrackRecord end = tracks.Last();
            if (p_cm.equalTo(start))
                return true;
            if (p_cm.equalTo(end))
                return true;
            return false;
        }

        /// <summary>
        /// KP of a record, used as the ordering key in GetExportPointList.
        /// </summary>
        private double flr(TrackRecord x)
        {
            return GetDataModel().GetKp(x);
        }
    }
}
