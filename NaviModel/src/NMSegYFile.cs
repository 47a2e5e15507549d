/*
 * Loads a SEG-Y file as a scene item, draws its navigation track, and, for multi-line files with
 * the 3D grid option on, builds inline and crossline child lines and detects high-intensity areas.
 * Load only queues work on the command manager: a coarse track preview comes first, then a finer
 * pass that, for multi-line files with the grid option on, loads the full track, every trace
 * header into TraceHeaders, and finally the child line collections. The polyline stores the trace
 * index as a per-point attribute. GetMouseTouchPoint turns a mouse hit into the fraction
 * touchFrac, which getMouseTouchInfo turns back into a position and trace index for the cursor and
 * tooltip. The context-menu actions share TraceHeaders, the progress form pf and the two marker
 * lists, and end in a list window whose chosen rows become point events.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Event;
using NaviModel.Segy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel.Pointcloud.Memory;

namespace NaviModel
{
    /// <summary>
    /// Scene item for one SEG-Y file; traceCount and getMouseTouchInfo are virtual so derived types
    /// can change how trace indices and touches are resolved.
    /// </summary>
    public class NMSegYFile : ETopping
    {
        // a polyline that together with the track also includes TraceIndex as attributes.
        EPolyline3D polyline = new EPolyline3D();

        // a polyline that can be unticked to don't show
        EPolyline3D drawpolyline = new EPolyline3D();

        /// <summary>
        /// Replaced on every loadTrack call and shown as a class block in the property grid by
        /// GetDynamicGrid.
        /// </summary>
        private SegY.FileHeader fileHeader;
        /// <summary>
        /// Filled only by loadAllHeaders, so it stays null until the 3D grid load has run; entries
        /// may be null, and every loop here skips null entries.
        /// </summary>
        public SegY.TraceHeader[] TraceHeaders;

        /// <summary>
        /// Static, so one stored setting unlocks every instance; Load sets it from the
        /// "Fsmooth3DGrid" setting and nothing here resets it. It gates header loading, child line
        /// creation and the extra context-menu items.
        /// </summary>
        public static bool unlock3DgridFunctionality = false;

        /// <summary>
        /// Result of the 100 m preview load; it decides whether the fine pass loads headers and
        /// whether the grid shows the sample height and polyline fields.
        /// </summary>
        bool multiline = false;

        /// <summary>
        /// Normalised position of the last touch along the trace-index range, 0 at the first
        /// attribute and 1 at the last; NaN means nothing is touched, and getMouseTouchInfo ignores
        /// anything outside 0..1.
        /// </summary>
        public double touchFrac = -1;

        /// <summary>
        /// Vertical size of one sample; a sample index i becomes depth sampleDepth_m * i, so sample
        /// 250 at 0.1 lies at 25 m.
        /// </summary>
        public double sampleDepth_m = 0.1;       
        
        /// <summary>
        /// Top points gathered by the last automatic-event run; onQCMarkersCollection replaces the
        /// list at the start of each run.
        /// </summary>
        List<NMSegYFilters.SegyFilterTopPoint> MarkerCollection = new List<NMSegYFilters.SegyFilterTopPoint>();
        /// <summary>
        /// Areas found around the points in MarkerCollection, without duplicate centres; the QC
        /// list window shows them in reverse order and maps rows back to this list.
        /// </summary>
        List<SegyForm.SegYArea3D> Markerscollection = new List<SegyForm.SegYArea3D>();
        


        /// <summary>
        /// Progress form of the running long action; the worker loops poll its running flag to stop
        /// early and close it through MF_Invoke on the UI thread.
        /// </summary>
        public ProgressForm pf;

        /// <summary>
        /// When false, DrawGL draws an empty polyline and GetMouseTouchPoint reports no touch; it
        /// is serialised and cleared when the 3D grid headers load.
        /// </summary>
        bool showPolyline = true;


        public NMSegYFile()
        { 
        }

        /// <summary>
        /// Load only queues the track loading, so the polyline and bounding box are empty until the
        /// queued commands have run.
        /// </summary>
        public NMSegYFile(string fn)
        {
            this.SetFilePath(fn);
            this.Load();
        }
        /// <summary>
        /// Taken from the last attribute value, i.e. the trace index of the last track point, not
        /// the number of points: attributes 0, 500, 1999 give 1999. It is 0 while no attributes
        /// exist.
        /// </summary>
        public virtual int traceCount
        {
            get
            {
                if (polyline.m_aAttributeArray == null)
                {
                    return 0;
                }
                if (polyline.m_aAttributeArray.Count == 0)
                {
                    return 0;
                }
                return (int)polyline.m_aAttributeArray.Last();
            }
        }

        public static string s_GetTypeName()
        {
            return ("SegYFile");
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        /// <summary>
        /// Draws drawpolyline, which is empty when showPolyline is off, while the end-point circles
        /// still use the full polyline. Trace-index labels are drawn only while selected.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            if (!showPolyline)
                drawpolyline = new EPolyline3D();
            else
                drawpolyline = polyline;
            // Line attributes are pushed so the line width set below does not leak into later
            // drawing; PopAttributes at the end restores them.
            eGl.PushAttributes(new[] { eGl.AttributeMask.LineBit });

            base.DrawGL(Glp);

            eGl.LineWidth(getCurrentLineWidth(this,1));

            drawpolyline.m_bDrawAttributeWhenClose = false;
            drawpolyline.m_bDrawAttributeDirection = true;
            drawpolyline.m_bDrawAttributes = IsSelected(this);
            drawpolyline.m_dPointSize_m = 0;
            drawpolyline.DrawGL(Glp);


            // End circles appear on hover or selection, but the touch cursor only when selected.
            bool hasmouseTouched = MouseTouchInfo.isMouseTouched(this);
            bool selected = IsSelected(this);

            // draw circle at each end
            if (hasmouseTouched || selected)            
                Glp.drawStartAndEndPoints(polyline);

            if (selected)
                drawTouchCursor(Glp);
            

            eGl.PopAttributes();
        }
        /// <summary>
        /// The touch position is in metres and is scaled by 100 to centimetres, the same unit as
        /// the bounding box set in loadTrack.
        /// </summary>
        private void drawTouchCursor(GLParameters glp)
        {
            TouchPosition ti = getMouseTouchInfo();
            if (ti == null)
                return;

            glp.CameraLightBeg();
            glp.DrawSphereManip(ti.pos_m * 100.0, 1);
            glp.CameraLightEnd();
        }
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.sequenceMessage = EUtil.Format(traceCount);
        }

        /// <summary>
        /// The capability query reports one line; the polyline request adds the track points with
        /// the trace indices as a double attribute named "Trace Index". Any other task returns
        /// false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isSingleLine = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                pcp.addLine(this, Geometry.scale(polyline.m_vPoints, 1), this.EModel.Name).addAttributeDouble("Trace Index", polyline.m_aAttributeArray);

                return  true;
            }

            return false;
        }
        
        /// <summary>
        /// Converts touchFrac back into a trace index by scaling traceCount: traceCount 2000 and
        /// touchFrac 0.25 give trace index 500, whose position comes from the polyline attributes.
        /// Any exception yields null.
        /// </summary>
        public virtual TouchPosition getMouseTouchInfo()
        {
            try
            {
                if (double.IsNaN(touchFrac))
                    return null;
                if (touchFrac < 0)
                    return null;
                if (touchFrac > 1)
                    return null;

                double traceIndex = traceCount * touchFrac;
                EVector3D pt = getPositionAtAttribute(traceIndex);
                if (pt == null)
                    return null;
                // The position lookup uses the fractional index, while the reported index is
                // rounded to the nearest whole trace.
                return new TouchPosition() { pos_m = pt, index = (int)Math.Round(traceIndex) };
            }
            catch (Exception)
            {
            }
            return null;
        }

        public EVector3D getPositionAtAttribute(double traceIndex)
        {
            return polyline.getPositionAtAttribute(traceIndex);
        }

        /// <summary>
        /// Result of a touch lookup: position in metres and the rounded trace index.
        /// </summary>
        public class TouchPosition
        {
            public EVector3D pos_m;
            public int index;
        }

        /// <summary>
        /// Tooltip text of the form "&lt;label&gt; Trace &lt;index&gt;", or null when no valid
        /// touch is stored.
        /// </summary>
        public override string getTouchInfoText(TouchedObject to)
        {
            TouchPosition tp = getMouseTouchInfo();
            if (tp == null)
                return null;
            return GetLabel()+ " Trace " + EUtil.Format(tp.index);
        }

        /// <summary>
        /// Interpolates the trace-index attribute inside the touched segment, then normalises it to
        /// the first..last range. With attributes 0, 100, 200 and a hit halfway along segment 1,
        /// the value is 150 and touchFrac becomes 0.75. Exceptions are swallowed and return null.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            try
            {
                EVector3D touch = polyline?.TouchAlong(glp);
                // Setting NaN here makes getMouseTouchInfo return null, so the cursor and tooltip
                // disappear when nothing is touched or the polyline is hidden.
                if (touch == null || showPolyline == false)
                {
                    touchFrac = double.NaN;
                    return null;
                }
                int segmentIndex = polyline.m_nTouchAlongIndex;
                double fracWithin = polyline.m_dTouchAlongFraction;

                double preValue = polyline.m_aAttributeArray[segmentIndex];
                double InterValue = (polyline.m_aAttributeArray[segmentIndex + 1] - preValue) * fracWithin + preValue;
                double first = polyline.m_aAttributeArray.FirstOrDefault();
                double last = polyline.m_aAttributeArray.LastOrDefault();

                // When the first and last attributes are equal, this gives NaN or an infinity,
                // which getMouseTouchInfo rejects.
                touchFrac = (InterValue - first) / (last - first);

                return new TouchedObject(touch, this);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Nothing is written back to the SEG-Y file; the settings kept between sessions go through
        /// Serialize.
        /// </summary>
        protected override void Save()
        {

        }


        /// <summary>
        /// Reads the unlock setting first so the queued loading sees it, then returns at once; the
        /// real work runs in the command named after the file.
        /// </summary>
        protected override bool Load()
        {
            if (Recent.getBool("Fsmooth3DGrid",false))
            {
                unlock3DgridFunctionality = true;
            }
            GlobalSingleton.CmdManager.Add(Path.GetFileName(selFileInfo.filepath), delegate (object o, progressCallback cb)
            {
                loadTrack();
            }, null, 10);
            return true;
        }
        /// <summary>
        /// Loads the coarse 100 m preview, then queues the fine pass. It is queued only after the
        /// preview has finished, so the fine pass always sees the multiline result.
        /// </summary>
        private void loadTrack()
        {
            multiline = loadTrack(100);
            GlobalSingleton.CmdManager.Add(Path.GetFileName(selFileInfo.filepath), loadFineTrackAndHeaders, null, 20);

        }

        /// <summary>
        /// A single-line file is reloaded at a 3 m record distance. A multi-line file without the
        /// grid option keeps the 100 m preview. With the option on, it loads the full track (-1),
        /// all headers, then queues the line creation, which needs TraceHeaders.
        /// </summary>
        private void loadFineTrackAndHeaders(object a, progressCallback b)

        {
            //Check if we need to load all headers for button functionality.
            if (multiline == false)
            {
                loadTrack(3);
                return;
            }

            if (unlock3DgridFunctionality)
            {
                showPolyline = false;
                loadTrack(-1);
                loadAllHeaders(b);
                GlobalSingleton.CmdManager.Add("Add InLines and CrossLines", delegate (object c, progressCallback d)
                {
                    onAddInLines(d);
                }, null, 20);
            }
        }
        private void loadAllHeaders(progressCallback cb)
        {
            TraceHeaders = SegY.loadAllHeaders(cb, this.selFileInfo.filepath);
        }
        /// <summary>
        /// Replaces fileHeader, polyline and drawpolyline, then rebuilds the bounding box and
        /// refreshes the views. Returns the multiline flag reported by the preview loader.
        /// </summary>
        private bool loadTrack(double optimalRecordDistance_m)
        {
            // load fileheader
            fileHeader = SegY.loadFileHeader(this.selFileInfo.filepath);

            bool multiline;
            // first see if we have any tracks in the file that we can load. 
            polyline = SegY.loadTrackPreview(this.selFileInfo.filepath, optimalRecordDistance_m, out multiline);
            drawpolyline = polyline;

            EBoundingBox bb = new EBoundingBox();
            // Points with X or Y within 1e-10 of zero are left out of the bounding box; it is then
            // scaled by 100 from metres to centimetres.
            bb.Add(polyline.m_vPoints.Where(x => Math.Abs(x.X) > 0.0000000001 && Math.Abs(x.Y) > 0.0000000001));
            bb.Scale(100.0);
            this.m_BoundingBox_cm = bb;

            GlobalSingleton.updateAllViews();

            return multiline;
        }

        /// <summary>
        /// A file without child lines is shown in an existing SegyView with that view's current
        /// axis mode; nothing is shown when no SegyView exists.
        /// </summary>
        public override void OnSelected()
        {
            base.OnSelected();
            if (this is NMSegYLine)
                return;
            var br = (GetDataModel().GetViews().getSelectable<SegyView>());
            if (m_Children.Count == 0)
            {
                br?.setSegy(this, null, br.axismode);
            }

        }


        /// <summary>
        /// The three grid actions come after the base items, and only once child lines exist and
        /// the grid option is on; OnContextMenuCommand must count them in the same order.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            if (m_Children.Count > 0 && unlock3DgridFunctionality)
            {
                items.Add("View horizontal");
                items.Add("Find all horizontal areas");
                items.Add("Add automatic events...");
            }
        }

        /// <summary>
        /// The base consumes its own items and returns the remaining index, which this method
        /// counts down. A remainder of 1 runs onCalcualteHorizontalAreas, and the leftover index is
        /// returned for further handlers.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (m_Children.Count > 0 && unlock3DgridFunctionality)
            {
                if (nIndex-- == 0)
                {
                    onViewHorizontal();
                }
                if (nIndex-- == 0)
                {
                    onCalcualteHorizontalAreas();
                }
                if (nIndex-- == 0)
                {
                    onQCMarkersCollection();
                }
            }
            return nIndex;
        }
        /// <summary>
        /// Builds an index array aligned with TraceHeaders (-1 for null entries), creates and opens
        /// a SegyView if none exists, and shows every non-null trace as one line named
        /// "DigitizedLine" in horizontal mode.
        /// </summary>
        private void onViewHorizontal()
        {
            int[] DectinctLineNumbers = TraceHeaders.Select(x => x == null ? -1 : x.file_Index_number).ToArray();

            var br = (GetDataModel().GetViews().getSelectable<SegyView>());


            if (br == null)
            {
                br = new SegyView();

                GetDataModel().GetViews().AddChild(br, true);
                br.getForm();
            }
            if (m_Children.Count > 0)
            {
                var newline = new NMSegYLine("DigitizedLine", TraceHeaders.Where(x => x != null).ToList(), FilePath);
                br.horizontalLayerHeaders = TraceHeaders.Where(x => x != null).ToList();
                br.setSegy(newline, DectinctLineNumbers, SegyView.AxisMode.Horizontal);
            }
        }
        /// <summary>
        /// The calculation runs as a queued command while the progress form is shown modally;
        /// calculateHorizontalResult closes the form, which ends the dialog.
        /// </summary>
        private void onCalcualteHorizontalAreas()
        {
            pf = new ProgressForm("SegY high intensity areas calculation in progress", "Calculating for horizontal");

            GlobalSingleton.CmdManager.Add("SegY high intensity areas", calculateHorizontalResult);

            pf.ShowDialog(GlobalSingleton.MF);
        }
        /// <summary>
        /// Walks the sample indices as horizontal slices. For each slice that loads, the filter
        /// returns top points whose CenterPoint is an offset from the smallest inline and crossline
        /// numbers. The header with that exact inline/crossline supplies the XY position, and depth
        /// is sampleDepth_m * i.
        /// </summary>
        private void getHorizontalMarkers(List<NMSegYFilters.SegyFilterTopPoint> MarkerCollection, progressCallback cb)
        {
            EVector3D center = new EVector3D();
            // Starts at 1400 and is then overwritten by numSamples of the last non-null header, so
            // that header sets the slice count.
            int NumberOfSegments = 1400;
            for (int i = 0; i < TraceHeaders.Length; i++)
            {
                if (TraceHeaders[i] != null)
                {
                    // center accumulates the sum of all trace positions and is passed to
                    // LoadResult as it is.
                    center += TraceHeaders[i].pos_m;
                    NumberOfSegments = TraceHeaders[i].numSamples;
                }
            }



            SegYManager segyManager = new SegYManager();

            if (segyManager != null)
            {
                for (int i = 0; i < NumberOfSegments; i++)
                {


                    if (segyManager.SinglePointsourceFinder.LoadResult(i, center))
                    {

                        List<NMSegYFilters.SegyFilterTopPoint> TestActions = segyManager.TargerFilter.Filter(segyManager.SinglePointsourceFinder, sampleDepth_m);

                        // Null headers count as int.MaxValue, so they never become the minimum.
                        int inline0 = TraceHeaders.Min(x => x == null ? int.MaxValue : x.in_line_number);

                        int crossline0 = TraceHeaders.Min(x => x == null ? int.MaxValue : x.cross_line_number);

                        for (int j = 0; j < TestActions.Count; j++)
                        {
                            for (int u = 0; u < TraceHeaders.Length; u++)
                            {
                                if (TraceHeaders[u] != null)
                                {
                                    // Offset to absolute line numbers: with inline0 1000 and
                                    // CenterPoint.X 5 the match is inline 1005.
                                    int inline = inline0 + TestActions[j].CenterPoint.X;

                                    int crossline = crossline0 + TestActions[j].CenterPoint.Y;


                                    if (TraceHeaders[u].in_line_number == inline && TraceHeaders[u].cross_line_number == crossline)
                                    {
                                        TestActions[j].position_m = new EVector3D(TraceHeaders[u].pos_m);
                                        TestActions[j].position_m.z = (sampleDepth_m * i);
                                        TestActions[j].inlineNumber = TraceHeaders[u].in_line_number;
                                        TestActions[j].crosslineNumber = TraceHeaders[u].cross_line_number;
                                    }
                                }
                            }

                        }
                        MarkerCollection.AddRange(TestActions);
                    }
                    // Fraction of slices done, e.g. slice 700 of 1400 gives 0.5, for both the
                    // command callback and the progress form.
                    double value = (((double)i) * 1) / NumberOfSegments;
                    cb.Invoke(value, "Loading Line Results");

                    // When the user stops the progress form, the loop closes it on the UI thread
                    // and returns; markers added so far remain in the list.
                    if (!pf.running)
                    {
                        GlobalSingleton.MF_Invoke(() =>
                        {
                            pf.Close();
                        });
                        return;
                    }
                    // The progress form is refreshed every 20 slices, and the update is marshalled
                    // to the UI thread.
                    int inter = 20;
                    if (i % inter == 0)
                    {
                        GlobalSingleton.MF_Invoke(() =>
                        {
                            pf.onProgress(value, "Calculated events for " + i.ToString() + "/" + NumberOfSegments.ToString());
                        });
                    }

                }
            }
        }



        /// <summary>
        /// Appends the events of each child line in order. Cancellation is checked before each
        /// line, and the progress form is updated about 50 times: 120 lines give an update every 2
        /// lines.
        /// </summary>
        private void getMarkers(List<ENMSelectable> lines, List<NMSegYFilters.SegyFilterTopPoint> InlineMarkerCollection, string name, bool addCloud)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                

                var line1 = lines[i];

                double value = (((double)i) * 1) / lines.Count;

                if (!pf.running)
                {
                    GlobalSingleton.MF_Invoke(() =>
                    {
                        pf.Close();
                    });
                    return;
                }
                int inter = Math.Max(1, lines.Count / 50);
                if (i % inter == 0)
                {
                    GlobalSingleton.MF_Invoke(() =>
                    {
                        pf.onProgress(value, "Calculated events for " + i.ToString() + "/" + lines.Count.ToString());
                    });
                }

                InlineMarkerCollection.AddRange((line1 as NMSegYLine).getEventsInLine());
            }
        }
        /// <summary>
        /// Point cloud creation is marshalled to the UI thread through MF_Invoke.
        /// </summary>
        public void addPointCloud(List<EVector3D> positions, string name, List<double> intensity)
        {
            GlobalSingleton.MF_Invoke(() =>
            {
                MemoryPointCloud.addNewPointCloud(positions, name, intensity, false);
            });
        }

        /// <summary>
        /// The SegyForm is created on the UI thread, then runCalculation runs on the command thread
        /// with file indices aligned to TraceHeaders (-1 for null entries). The progress form is
        /// closed afterwards.
        /// </summary>
        public void calculateHorizontalResult(object lin, progressCallback cb)
        {
            SegyForm calculationFOrm = null;
            GlobalSingleton.MF_Invoke(() =>
            {
                calculationFOrm = new SegyForm(null);
            });

            calculationFOrm?.runCalculation(this, TraceHeaders?.Select(x => x != null ? x.file_Index_number : -1).ToArray(), true, cb);

            GlobalSingleton.MF_Invoke(() =>
            {
                pf.Close();
            });
        }



        /// <summary>
        /// Collects the file indices of all traces within 10 m horizontally (lenXY) of the point
        /// and asks a new SegyForm to find the area around it. The test is strict, so a trace
        /// exactly 10 m away is left out.
        /// </summary>
        private SegyForm.SegYArea3D findAreaAroundPoint(NMSegYFilters.SegyFilterTopPoint Point, bool savePointCloud)
        {
            double radious = 10;

            SegyForm calculation = new SegyForm(new SegyView());

            List<int> indices = new List<int>();
            for (int i = 0; i < TraceHeaders.Length; i++)
            {
                if (TraceHeaders[i] != null)
                {
                    if ((Point.position_m - TraceHeaders[i].pos_m).lenXY() < radious)
                    {
                        indices.Add(TraceHeaders[i].file_Index_number);
                    }
                }
            }
            return calculation.runFindAreaAroundPoint(this, indices.ToArray(), Point, savePointCloud, null);
        }

        /// <summary>
        /// Finds the inline and crossline collections by a case-insensitive name match; if several
        /// match, the last one wins. After two prompts it queues the worker, then shows the
        /// progress form without blocking.
        /// </summary>
        private void onQCMarkersCollection()
        {
             
            var lineCollections = getChildsOfType(typeof(NMSegYLineCollection));

            List<ENMSelectable> inlines = null;
            List<ENMSelectable> crosslines = null; ;
            for (int i = 0; i < lineCollections.Count; i++)
            {
                if ((lineCollections[i] as NMSegYLineCollection).EModel.Name.ToLower().Contains("InLine".ToLower()))
                {
                    inlines = lineCollections[i].getChildsOfType(typeof(NMSegYLine));
                }
                if ((lineCollections[i] as NMSegYLineCollection).EModel.Name.ToLower().Contains("CrossLine".ToLower()))
                {
                    crosslines = lineCollections[i].getChildsOfType(typeof(NMSegYLine));
                }

            }

            pf = new ProgressForm("Add automatic events ","Calculating events");

            var lines = getChildsOfType(typeof(NMSegYLine));

            int idx = -1;
            // Button indices follow the order in the list: 0 InLines, 1 CrossLines, 2 Horizontal,
            // 3 Cancel.
            idx = EMessageBox.Show("Use areas from ", "Select Area Source", "InLines|CrossLines|Horizontal|Cancel", MessageIcon.Question,null);

            if(idx == 3)
            {
                return;
            }

            bool addPointcloud = EMessageBox.Show("Include extra point cloud with marker points?","Include event markers as point cloud?",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes;

            // Without child lines nothing is queued; otherwise the first line is selected before
            // the work starts.
            if (lines.Count == 0)
                return;
            (lines.FirstOrDefault() as NMSegYLine).selectLine();


            // Fresh lists ensure that the list window and its closing handler index only this
            // run's results.
            MarkerCollection = new List<NMSegYFilters.SegyFilterTopPoint>();
            Markerscollection = new List<SegyForm.SegYArea3D>();
            GlobalSingleton.CmdManager.Add("Add xyz event markers for line ", delegate (object a, progressCallback cb)
            {        
                 if(idx == 0 && inlines != null)
                {
                    getMarkers(inlines, MarkerCollection, "InLine Markers",addPointcloud);
                }
                if (idx == 1 && crosslines != null)
                {
                    getMarkers(crosslines, MarkerCollection, "CrossLine Markers", addPointcloud);
                }
                if (idx == 2)
                {
                    getHorizontalMarkers(MarkerCollection, cb);
                }
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    var result = findAreaAroundPoint(MarkerCollection[i],addPointcloud);
                    // An area is dropped when its centre is within double.Epsilon of one already
                    // kept, so only exactly repeated centres are removed.
                    if (result != null && !Markerscollection.Any(x => (x.CenterPosistion - result.CenterPosistion).Length < double.Epsilon))
                    {
                        Markerscollection.Add(result);
                    }

                }
                // Runs after every marker has been searched, so the list window always receives
                // the finished Markerscollection.
                GlobalSingleton.MF_Invoke(() =>
                {
                    pf.Close();
                });
                GlobalSingleton.MF_Invoke(() =>
                {
                    OpenListSelectWindow();
                });
            });
            pf.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Shows one row per area, built from the end of Markerscollection, so row r maps to index
        /// Count - 1 - r: with 5 areas, row 0 is area 4. The selection and closing handlers use the
        /// same mapping.
        /// </summary>
        private void OpenListSelectWindow()
        {
            
            var lines = getChildsOfType(typeof(NMSegYLine));

            if (lines.Count == 0)
                return;


            List<List<string>> tabledata = new List<List<string>>();
            if (Markerscollection.Count == 0)
                return;
            for(int i = 0; i < Markerscollection.Count; i++)
            {
                var item = Markerscollection[Markerscollection.Count - i -1];
                List<string> rowDat = new List<string>();
                            
                rowDat.Add( item.maxIntensity.ToString("F2"));
                rowDat.Add( item.count.ToString());
                rowDat.Add( item.intensity.Average().ToString("F2"));
                rowDat.Add( item.InLineNumber.ToString());
                rowDat.Add( item.CrossLineNumber.ToString());
                rowDat.Add( item.CenterPosistion.x.ToString());
                rowDat.Add( item.CenterPosistion.y.ToString());
                rowDat.Add( item.CenterPosistion.z.ToString());

                tabledata.Add(rowDat);
            }


            var lsw = new ListSelectWindow(new List<string> { "Max Intensity", "Elements", "Average", "InLine", "CrossLine", "Easting", "Northing", "Depth"}, tabledata, true, "Event QC window");
            ListSelectControl ctrl = lsw.getListSelectControl();
            // Reads the row index from the item Tag, aims the camera at the area centre converted
            // from metres to centimetres, and selects the child line whose Label equals the area's
            // LineName.
            ctrl.onSelectionChanged += delegate
            {
                if (ctrl.listView1.SelectedItems.Count == 0)
                    return;
                int readindx = (int)ctrl.listView1.SelectedItems[0].Tag;
                GLParameters glp = GlobalSingleton.glp;
                if (glp == null)
                    return;
                
                var current = Markerscollection[Markerscollection.Count - readindx -1];

                EVector3D position = current.CenterPosistion * 100;
                glp.Camera.SetTarget(position);


                var lin = lines.FirstOrDefault(x => x.Label == current.LineName);
                if(lin != null)
                {
                    (lin as NMSegYLine).selectLine();
                }


            };
            lsw.FormClosing += LswOnFormClosing;

            lsw.Show(GlobalSingleton.MF);


        }

        /// <summary>
        /// On OK, each chosen row becomes a PointEvent "AutoT" at the area centre, added to the
        /// SegyView's target event type. Area is Size_Sqr times Height of the area bounds. If no
        /// SegyView exists, a new unattached one is asked for the target type, and nothing is added
        /// when it has none.
        /// </summary>
        private void LswOnFormClosing(object sender, FormClosingEventArgs formClosingEventArgs)
        {
            if ((sender as ListSelectWindow).DialogResult == DialogResult.OK)
            {
                List<int> idx = (sender as ListSelectWindow).selectedIndices;
                SegyView br = (GetDataModel().GetViews().getSelectable<SegyView>());
                if (br == null)
                {
                    br = new SegyView();
                }
                EventType obj = br.getTargetEventType();
                if (obj == null)
                    return;
                for (int i = 0; i < idx.Count; i++)
                {
                    var current = Markerscollection[Markerscollection.Count - idx[i] - 1];
                    PointEvent pe = new PointEvent("AutoT", current.CenterPosistion);
                    pe.Length = current.bb.Diagonal();
                    pe.Height = current.bb.Height;
                    pe.Area = current.bb.Size_Sqr * current.bb.Height;
                    pe.AddStaticValue("File", Path.GetFileName(FilePath));
                    pe.AddStaticValue("Max Intensity", current.maxIntensity.ToString("F3", CultureInfo.InvariantCulture));
                    obj.AddEvent(pe, false, true);
                    obj.Refresh();
                }
            }
        }

        /// <summary>
        /// Numbers every non-null header by its array position, then groups the headers by inline
        /// and crossline offset from the minimum. Inlines 1000..1003 give 4 groups, and a trace on
        /// inline 1002 goes to group 2, "InLine 1002". A group exists for every number in the
        /// range, even one with no traces.
        /// </summary>
        private void onAddInLines(progressCallback cb)
        {
            if (TraceHeaders == null)
                return;
            var InLineCollection = new NMSegYLineCollection();
            InLineCollection.EModel.Name = "InLines";
            // Tree changes go through MF_Invoke to the UI thread, while the grouping below runs on
            // the command thread.
            GlobalSingleton.MF_Invoke(() =>
            {
                AddChildNoLog(InLineCollection);
            });

            List<SegY.TraceHeader> traceheaders = new List<SegY.TraceHeader>();


            // make sure each TraceHeader has a file index to store this in the lines
            for (int i = 0; i < TraceHeaders.Length; i++)
            {
                if (TraceHeaders[i] != null)
                {
                    // This index is what the line views and calculations later use to read a trace
                    // back from the file, so it must match the position in TraceHeaders.
                    TraceHeaders[i].file_Index_number = i;
                    traceheaders.Add(TraceHeaders[i]);
                }
            }

            var CrossLineCollection = new NMSegYLineCollection();
            CrossLineCollection.EModel.Name = "CrossLines";
            GlobalSingleton.MF_Invoke(() =>
            {
                AddChildNoLog(CrossLineCollection);
            });

            int[] inlinevals = traceheaders.Select(x => x.in_line_number).ToArray();
            int[] crosslinevals = traceheaders.Select(x => x.cross_line_number).ToArray();

            int minInline = inlinevals.Min();
            int maxInline = inlinevals.Max();
            int minCrossline = crosslinevals.Min();
            int maxCrossline = crosslinevals.Max();

            List<List<SegY.TraceHeader>> inlines = new List<List<SegY.TraceHeader>>();
            List<List<SegY.TraceHeader>> crosslines = new List<List<SegY.TraceHeader>>();

            for (int i = minInline; i < maxInline + 1; i++)
            {
                inlines.Add(new List<SegY.TraceHeader>());
            }


            for (int i = minCrossline; i < maxCrossline + 1; i++)
            {
                crosslines.Add(new List<SegY.TraceHeader>());
            }
            for (int i = 0; i < traceheaders.Count; i++)
            {
                int inline = traceheaders[i].in_line_number - minInline;
                int crossline = traceheaders[i].cross_line_number - minCrossline;
                inlines[inline].Add(traceheaders[i]);
                crosslines[crossline].Add(traceheaders[i]);
            }
            List<NMSegYLine> InLines = new List<NMSegYLine>();
            for (int i = 0; i < inlines.Count; i++)
            {
                NMSegYLine line = new NMSegYLine("InLine " + (i + minInline).ToString(), (i + +minInline), inlines[i] , selFileInfo.filepath);
                InLines.Add(line);
            }
            List<NMSegYLine> CrossLines = new List<NMSegYLine>();
            for (int i = 0; i < crosslines.Count; i++)
            {
                NMSegYLine line = new NMSegYLine("CrossLine " + (i + minCrossline).ToString(), (i + minCrossline), crosslines[i], selFileInfo.filepath);
                CrossLines.Add(line);
            }


            // The lines are built off the UI thread and attached in two batches on the UI thread.
            GlobalSingleton.MF_Invoke(() =>
            {
                foreach (NMSegYLine line in InLines)
                {
                    InLineCollection.AddChildNoLog(line);
                }
            });
            GlobalSingleton.MF_Invoke(() =>
            {
                foreach (NMSegYLine line in CrossLines)
                {
                    CrossLineCollection.AddChildNoLog(line);
                }
            });





        }

        /// <summary>
        /// Groups headers by each given line number, scanning all headers once per number, and
        /// reports progress per line. Any mode other than InLine groups by crossline number.
        /// </summary>
        private List<NMSegYLine> AddLines(List<SegY.TraceHeader> traceHeaders, int[] DectinctLineNumbers, LineMode LineMode, progressCallback cb)
        {
            int NumberOfLines = DectinctLineNumbers.Length;

            List<NMSegYLine> entries = new List<NMSegYLine>();

            for (int i = 0; i < NumberOfLines; i++)
            {
                cb.Invoke(((double)i) / DectinctLineNumbers.Length, "SegY adding " + LineMode.ToString());
                List<SegY.TraceHeader> TracHeaders = new List<SegY.TraceHeader>();
                if (LineMode == LineMode.InLine)
                {
                    TracHeaders = traceHeaders.Where(x => x.in_line_number == DectinctLineNumbers[i]).ToList();
                }
                else
                {
                    TracHeaders = traceHeaders.Where(x => x.cross_line_number == DectinctLineNumbers[i]).ToList();
                }

                NMSegYLine test = new NMSegYLine((LineMode == LineMode.InLine ? "InLine " : "CrossLine ") + DectinctLineNumbers[i].ToString(), DectinctLineNumbers[i], TracHeaders, selFileInfo.filepath);
                entries.Add(test);
            }

            return entries;
        }

        /// <summary>
        /// The sample height and polyline fields appear only for multi-line files; their second
        /// arguments are the names of the fields they edit.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            if (multiline)
            {
                dgc.addDoubleWithZUnit("Sample height", "sampleDepth_m", 1, "Height of each sample element");
                dgc.addBool("Show polyline", "showPolyline", "Enable the drawing of the polyline");
            }
            // add information about the fileheader
            dgc.addClass(fileHeader);
        }

        /// <summary>
        /// Grouping mode for AddLines; only InLine is tested there.
        /// </summary>
        public enum LineMode
        { InLine, CrossLine, Horizontal}
        /// <summary>
        /// Only sampleDepth_m and showPolyline are stored, with defaults 0.1 and true; the key for
        /// showPolyline is "ShowPolyline".
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref sampleDepth_m, "sampleDepth_m", 0.1);
            ser.SerializeBool(ref showPolyline, "ShowPolyline", true);
        }
        /// <summary>
        /// Only stores the setting; the grid option takes effect the next time Load runs, because
        /// Load reads it there.
        /// </summary>
        public static void s_onDrametix3DSegyGrid(logWindowParams parameters)
        {
            Recent.setBool("Fsmooth3DGrid", true);

        }

    }
}
