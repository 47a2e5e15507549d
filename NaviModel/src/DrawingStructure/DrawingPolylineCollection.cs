/*
 * Draws a collection of polylines that belongs to a Drawing parent, keeping one combined bounding
 * box and packing every polyline's points into a single shared OpenGL vertex buffer and element
 * buffer. Edits go through DrawingInfoChangedUpdateBBoxAndDataInGPU, which rebuilds the box and
 * only flags gpuState. The next DrawPolylineCollection call runs CheckGPUState, which re-uploads
 * the data before drawing. Points are uploaded relative to the box center and drawn with a
 * translation, so large coordinates stay small in float form. Each polyline records its own index
 * count and index offset, so DrawLinestrips can draw it as a separate strip with its own color and
 * width.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CADManager;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using OpenTK.Graphics.OpenGL;

namespace NaviModel.DrawingStructure
{
    /// <summary>
    /// Each contained polyline points back here through MyParent. That link is set on construction
    /// and on loading, and cleared by OnRemoved.
    /// </summary>
    public class DrawingPolylineCollection : ENMSelectable
    {
        public bool Disabled { get; set; }
        /// <summary>
        /// Read by CheckGPUState. With init the buffers are created on the next draw, with update
        /// they are refreshed, and after either the state becomes ready.
        /// </summary>
        public Drawing.GPUstate gpuState;

        /// <summary>
        /// Vertex count (three floats per vertex) of the last full allocation. StoreInfoInGPU
        /// reallocates only when a rebuild needs more vertices than this.
        /// </summary>
        protected int amountOfPointsInVBO;
        /// <summary>
        /// Buffer handles, where zero means no buffer; DeleteBuffers relies on that.
        /// </summary>
        protected int linestripsVBO;
        protected int linestripsEBO;

        protected Color color = Color.White;
        protected float lineThickness = 1f;

        protected List<DrawingPolyline> allPolylines = new List<DrawingPolyline>();
        protected EBoundingBox bbox = new EBoundingBox();
        protected EVector3D drawCenter_cm = new EVector3D();

        protected FloatingRadioForm unitForm;
        protected string unitFormName = "";
        protected string selectedUnit;

        /// <summary>
        /// Set by DrawPolylineCollection after culling and the size test. While it is false,
        /// GetMouseTouchPoint returns null, so collections that were not drawn cannot be picked.
        /// </summary>
        protected bool needToDraw;

        /// <summary>
        /// Setting this pushes the new color into every polyline, which overwrites any per-polyline
        /// color. The "Color" grid entry in GetDynamicGrid refers to this property by name.
        /// </summary>
        protected Color Color
        {
            get { return color; }
            set
            {
                color = value;
                UpdateAllColors();
            }
        }
        /// <summary>
        /// The setter goes through UpdateThickness. There, zero or negative values become 1 before
        /// being applied to every polyline.
        /// </summary>
        protected float LineThickness
        {
            get { return lineThickness; }
            set
            {
                lineThickness = value;
                UpdateThickness();
            }
        }

        public string GetSelectedUnit
        {
            get { return selectedUnit; }
        }
        public List<DrawingPolyline> GetAllPolylines
        {
            get { return allPolylines; }
        }

        public DrawingPolylineCollection()
        {
        }
        /// <summary>
        /// Keeps the given list object itself rather than a copy, links each polyline to this
        /// collection and computes the bounding box. GPU buffers are not built here.
        /// </summary>
        public DrawingPolylineCollection(List<DrawingPolyline> polylines, string polyCollectionName)
        {
            EModel.Name = polyCollectionName;
            allPolylines = polylines;
            selectedUnit = DrawingUtilities.GetProjectUnit();
            InformChildrenAboutTheirParent();

            UpdateBbox();
        }

        public Drawing GetParent
        {
            get { return m_Parent as Drawing; }
        }
        /// <summary>
        /// Deletion is decided by the parent Drawing; without a Drawing parent the answer is always
        /// false.
        /// </summary>
        public override bool canBeDeleted()
        {
            Drawing drowing = GetParent;
            if (drowing != null && drowing.canBeDeleted())
                return true;
            return false;
        }

        /// <summary>
        /// Frees both buffers in one call and zeroes the handles, so a repeated call returns at the
        /// early check.
        /// </summary>
        public void DeleteBuffers()
        {
            if (linestripsVBO == 0 && linestripsEBO == 0)
                return;

            eGl.DeleteBuffers(2, new int[2] { linestripsVBO, linestripsEBO });
            linestripsVBO = 0;
            linestripsEBO = 0;
        }

        /// <summary>
        /// sBackup keeps the unit held before a load, so a loaded unit that differs can be treated
        /// as a unit change.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            string sBackup = selectedUnit;
            base.Serialize(ser);

            ser.SerializeString(ref selectedUnit, "selectedUnit", "");

            if (ser.IsSaving())
            {
                ser.SerializeColor(ref color, "color", Color.White);
                ser.SerializeFloat(ref lineThickness, "lineThickness", 1f);
            }

            // Color and thickness are read into locals and assigned through the properties only
            // when they differ. That way polylines are recolored or re-thickened only on a real
            // change.
            if (ser.IsLoading())
            {
                Color color = default(Color);
                ser.SerializeColor(ref color, "color", Color.White);
                if (color != Color)
                    Color = color;

                float lineThickness = 1f;
                ser.SerializeFloat(ref lineThickness, "lineThickness", 1f);
                if (lineThickness != LineThickness)
                    LineThickness = lineThickness;


                // sBackup is null for an object made with the parameterless constructor, so a
                // fresh object takes the loaded unit without rescaling. Otherwise the points are
                // converted from the old unit to the loaded one.
                if (sBackup != null && sBackup != selectedUnit)
                {
                    ScaleUnitHasChanged(selectedUnit, sBackup);
                    GlobalSingleton.updateAllViews(this);
                }
            }
        }

        /// <summary>
        /// Fills the fields from the DrawingUtilities form of the data. Fields are written
        /// directly, bypassing the property setters, so each polyline keeps its own color and
        /// thickness. A null polyline list leaves the current list in place. This method does not
        /// rebuild the box or flag the GPU data.
        /// </summary>
        public virtual void FeedInfoIntoVariablesV1(DrawingUtilities.SerializableInfo serInfo)
        {
            EModel.Name = serInfo.polyName;
            color = serInfo.color;
            lineThickness = serInfo.lineThickness;
            selectedUnit = serInfo.selectedUnit;
            List<DrawingUtilities.PolylineMock> allPols = serInfo.allPolylines;
            if (allPols != null)
            {
                allPolylines = new List<DrawingPolyline>(allPols.Count);
                foreach (DrawingUtilities.PolylineMock polMock in allPols)
                {
                    DrawingPolyline poly = new DrawingPolyline(polMock);
                    allPolylines.Add(poly);
                }
            }
            InformChildrenAboutTheirParent();
        }

        /// <summary>
        /// Same as FeedInfoIntoVariablesV1 but for the CADInfo form, which is the form
        /// GetSerializableInfo produces.
        /// </summary>
        public virtual void FeedInfoIntoVariables(CADInfo.SerializableInfo serInfo)
        {
            EModel.Name = serInfo.polyName;
            color = serInfo.color;
            lineThickness = serInfo.lineThickness;
            List<CADInfo.PolylineMock> allPols = serInfo.allPolylines;
            if (allPols != null)
            {
                allPolylines = new List<DrawingPolyline>(allPols.Count);
                foreach (CADInfo.PolylineMock polMock in allPols)
                {
                    DrawingPolyline poly = new DrawingPolyline(polMock);
                    allPolylines.Add(poly);
                }
            }
            selectedUnit = serInfo.selectedUnit;
            InformChildrenAboutTheirParent();
        }

        /// <summary>
        /// With deletion set the back references are cleared; otherwise each polyline is linked to
        /// this collection.
        /// </summary>
        private void InformChildrenAboutTheirParent(bool deletion = false)
        {
            foreach (DrawingPolyline poly in allPolylines)
            {
                if (deletion)
                    poly.MyParent = null;
                else
                    poly.MyParent = this;
            }
        }

        /// <summary>
        /// Rebuilds the box from scratch, asking each polyline to refresh its own box first. With
        /// no polylines the new empty box is kept, and DrawPolylineCollection returns when the box
        /// is not valid.
        /// </summary>
        public virtual void UpdateBbox()
        {
            bbox = new EBoundingBox();
            foreach (DrawingPolyline poly in allPolylines)
            {
                poly.UpdateBbox();
                bbox.Add(poly.GetBoundingBox());
            }
        }
        /// <summary>
        /// Only flags the data; the actual upload waits for CheckGPUState on the next draw.
        /// </summary>
        private void UpdateDataInGPU()
        {
            gpuState = Drawing.GPUstate.update;
        }

        public static string s_GetTypeName()
        {
            return "DrawingPolylineCollection";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Items are offered only once the parent Drawing reports its info ready. The single item
        /// added here is "Unit Scale", placed after the base items.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            Drawing drowing = GetParent;
            if (drowing == null || !drowing.drawingInfoReady)
                return;

            base.GetContextMenuItems(items);
            items.Add(new ToolStripSeparator());
            items.Add("Unit Scale");   //1
        }
        /// <summary>
        /// The base consumes its own items and returns the index relative to what remains, so 0
        /// here means "Unit Scale". For example, a base result of 0 opens the form and returns -1,
        /// while a base result of 2 returns 1 for any further handler.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                onUnitScale();
            return nIndex;
        }

        /// <summary>
        /// Hook that StoreInfoInGPU calls after all polyline data is appended. An override may add
        /// centered x,y,z floats and indices, and must advance index_indicator by the number of
        /// vertices it adds. It does nothing here.
        /// </summary>
        public virtual void GetPotentialExtraInfo(List<float> allPoints_cm, List<uint> allIndices, ref int index_indicator)
        {
        }

        /// <summary>
        /// Only one form is opened at a time, tracked by its window title. The chosen unit is not
        /// read here; OnTimer polls it.
        /// </summary>
        private void onUnitScale()
        {
            if (DrawingUtilities.CheckIfUnitFormIsOpened(unitFormName))
                return;

            unitForm = new FloatingRadioForm(UnitScheme.GetXYUnits(), selectedUnit, EModel.Name);
            unitFormName = unitForm.Text;
            unitForm.Start(GlobalSingleton.MF);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Polyline collection Info");

            dgc.addColor("Color", "Color", "Polyline collection color");

            // The thickness field is offered only when the collection has polylines, because
            // setting it overwrites every polyline's own thickness.
            if (allPolylines.Count > 0)
            {
                string zDescription = "Choose the preferred thickness for the lines.\n" +
                                      "NOTE:Value of 1 is the default. " +
                                      "Polylines inside this collection might have different thickness from each other.\n" +
                                      "By changing the value you agree that all of the polylines will have the same chosen thickness.";
                dgc.addFloat("Lines Thickness", "LineThickness", "", 1, zDescription);
            }

            dgc.addIntReadOnly("Polylines", allPolylines.Count, "", 1, "Number of polylines this collection has");
        }

        /// <summary>
        /// Order matters: points are scaled in place first, then the box is rebuilt and the GPU
        /// data flagged, and only then is the new unit stored.
        /// </summary>
        public virtual void ScaleUnitHasChanged(string newSelectedUnit, string oldSelectedUnit)
        {
            double scale = DrawingUtilities.getConversionScale(oldSelectedUnit, newSelectedUnit);
            UpdateAllPoints(scale);
            DrawingInfoChangedUpdateBBoxAndDataInGPU();
            selectedUnit = newSelectedUnit;

            onMoveTo();
        }

        /// <summary>
        /// Scales each point array returned by every polyline with the given factor.
        /// </summary>
        protected virtual void UpdateAllPoints(double scale)
        {
            foreach (DrawingPolyline poly in allPolylines)
            {
                List<double[]> allPoints = poly.GetALL3DPoints_cm();
                for (int ii = 0; ii < allPoints.Count; ii++)
                    DrawingUtilities.Scale(allPoints[ii], scale);
            }
        }

        protected virtual void UpdateAllColors()
        {
            foreach (DrawingPolyline poly in allPolylines)
                poly.color = color;
        }

        /// <summary>
        /// A zero or negative thickness, such as 0 or -2, is stored as 1 before being applied to
        /// all polylines.
        /// </summary>
        private void UpdateThickness()
        {
            if (lineThickness <= 0)
                lineThickness = 1f;
            foreach (DrawingPolyline poly in allPolylines)
                poly.Thickness = lineThickness;
        }

        /// <summary>
        /// Converts each polyline to its mock form and bundles them with name, unit, color and
        /// thickness. FeedInfoIntoVariables reads the same structure back.
        /// </summary>
        public virtual CADInfo.SerializableInfo GetSerializableInfo()
        {
            List<CADInfo.PolylineMock> allPols = new List<CADInfo.PolylineMock>(allPolylines.Count);
            foreach (DrawingPolyline poly in allPolylines)
                allPols.Add(poly.getPolylineMock());
            CADInfo.SerializableInfo si = new CADInfo.SerializableInfo(allPols, EModel.Name, selectedUnit, color, lineThickness);
            return si;
        }

        public override moveToOptions ableToMoveTo()
        {
            return moveToOptions.withinMyParentType;
        }

        public override EBoundingBox GetBoundingBox()
        {
            return bbox;
        }

        /// <summary>
        /// Polls the open unit form. When its unit differs from the current one, points are
        /// rescaled from the current unit to the form's unit, the revision is bumped and views are
        /// refreshed. The base redraw result is returned unchanged.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool redraw = base.OnTimer(ticks);
            if (unitForm != null && DrawingUtilities.CheckIfUnitFormIsOpened(unitFormName))
            {
                if (selectedUnit != unitForm.selectedUnit)
                {
                    ScaleUnitHasChanged(unitForm.selectedUnit, selectedUnit);
                    UpdateRevisionNumber();
                    GlobalSingleton.updateAllViews(this);
                }
            }
            return redraw;
        }

        /// <summary>
        /// The GPU state check runs before any culling, so pending uploads happen even when nothing
        /// ends up drawn.
        /// </summary>
        public virtual void DrawPolylineCollection(GLParameters Glp, ref int renderedEntities)
        {
            CheckGPUState();
            if (!bbox.IsValid)
                return;

            // Drawing stops if the box is outside the view or the parent is not a Drawing.
            if (Glp.Camera.CalculateClipCode(bbox) == ECamera.ClipCode.Outside || !(m_Parent is Drawing))
            {
                needToDraw = false;
                return;
            }
            else
            {
                Drawing parentDrawing = m_Parent as Drawing;
                // The threshold is camera distance times cameraDistanceScale, floored at 1 pixel,
                // and it is written onto the parent Drawing. For example, if that product is 5, a
                // collection whose longest edge spans 3 pixels on screen is skipped.
                double onScreenSize = Glp.Camera.ScreenSize_px(bbox.LongestEdge(), bbox.Center);
                parentDrawing.requiredPixels = Glp.Camera.CameraDistance_cm * Drawing.cameraDistanceScale;
                if (parentDrawing.requiredPixels < 1)
                    parentDrawing.requiredPixels = 1;

                if (onScreenSize < parentDrawing.requiredPixels)
                {
                    needToDraw = false;
                    return;
                }

                needToDraw = true;
                EVector3D s = Glp.Camera.TargetENZ_cm;
                drawCenter_cm = bbox.Center;
                // Points were uploaded relative to the box center, so this translation by center
                // minus camera target places them back in the scene.
                eGl.PushMatrix();
                eGl.glTranslate(drawCenter_cm - s);

                // The current and color-buffer attributes are saved so the per-strip colors and
                // widths set in DrawLinestrips are restored afterwards.
                eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.CurrentBit, eGl.AttributeMask.ColorBufferBit });

                GL.BindBuffer(BufferTarget.ArrayBuffer, linestripsVBO);
                // Attribute 0 reads three floats per vertex with a 12-byte stride (3 × 4 bytes),
                // matching the tightly packed x,y,z layout written by StoreInfoInGPU.
                GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 12, IntPtr.Zero);
                GL.EnableVertexAttribArray(0);
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, linestripsEBO);
                // Exceptions are logged instead of thrown, so the bindings, attributes and matrix
                // below are still restored.
                if (allPolylines.Count > 0)
                    try
                    {
                        DrawLinestrips(Glp, parentDrawing.requiredPixels, ref renderedEntities);
                    }
                    catch (Exception e)
                    {
                        ECrashLog.sLogMessage(e.Message);
                    }
                ResetBindings();

                eGl.PopAttributes();
                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// init creates the buffers and update refreshes them; either way the state then becomes
        /// ready, so uploads happen once per change.
        /// </summary>
        protected void CheckGPUState()
        {
            if (gpuState == Drawing.GPUstate.init)
                StoreInfoInGPU(true);
            else if (gpuState == Drawing.GPUstate.update)
                StoreInfoInGPU(false);

            gpuState = Drawing.GPUstate.ready;
        }
        protected void ResetBindings()
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindVertexArray(0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.DisableVertexAttribArray(0);
        }

        /// <summary>
        /// Each polyline gets the same pixel-size cull as the whole collection, and
        /// renderedEntities counts only the strips actually drawn. An empty polyline color falls
        /// back to the collection color. Each strip uses the index count and offset recorded for it
        /// in StoreInfoInGPU.
        /// </summary>
        protected virtual void DrawLinestrips(GLParameters Glp, double pixelSizeOnScreen, ref int renderedEntities)
        {
            for (int ii = 0; ii < allPolylines.Count; ii++)
            {
                DrawingPolyline poly = allPolylines[ii];
                EBoundingBox gbb = poly.GetBoundingBox();

                double sizeOnscreen = Glp.Camera.ScreenSize_px(gbb.LongestEdge(), gbb.Center);
                if (sizeOnscreen < pixelSizeOnScreen)
                    continue;

                renderedEntities++;
                Color c = poly.color.IsEmpty ? color : poly.color;

                float latestWidth = getCurrentLineWidth(poly, poly.Thickness);
                eGl.DrawLineStrip(c, latestWidth, poly.amountOfIndices, poly.GetEBO, poly.Dashed);
            }
        }

        /// <summary>
        /// The first polyline in list order that reports a hit wins. Nothing is returned when the
        /// collection was not drawn or the parent Drawing has touch turned off.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            Drawing d = m_Parent as Drawing;
            if (!needToDraw || (d != null && !d.getMouseTouch))
                return null;

            foreach (DrawingPolyline poly in allPolylines)
            {
                TouchedObject to = poly.GetMouseTouchPoint(glp);
                if (to != null)
                    return to;
            }
            return null;
        }

        #region External Code Compatibility

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
            InformChildrenAboutTheirParent(true);
        }

        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
        }

        /// <summary>
        /// Dispatches on the requested task; any other task returns false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                CollectCapabilities(pcp);
                return true;
            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                GetPolylines(pcp);
                return true;
            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                ApplyChanges(pcp);
                return true;
            }
            return false;
        }

        public virtual void GetPolylines(PolylineCollectionParameters pcp)
        {
            RetrieveAllPointsFromPolylines(pcp);
        }

        public virtual void CollectCapabilities(PolylineCollectionParameters pcp)
        {
            pcp.canApplyChanges = true;
            pcp.isBoundary = true;
            // isSingleLine is true only when there is exactly one polyline.
            pcp.isSingleLine = allPolylines.Count == 1;
            pcp.canChangeNumberOfPoints = true;
        }

        /// <summary>
        /// The history event is created before the changes and given the modified points
        /// afterwards, so it holds both states for Undo and Redo. The box and GPU data are
        /// refreshed even when there are no polylines.
        /// </summary>
        public virtual void ApplyChanges(PolylineCollectionParameters pcp)
        {
            var pcLines = pcp.getLines();
            ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified = RetrieveAllPClines(pcLines);

            if (allPolylines != null && allPolylines.Count > 0)
            {
                DrawingUtilities.PolylinesChangedEvent polPtsEvt = new DrawingUtilities.PolylinesChangedEvent(this, allPolylines);
                GetDataModel().GetHistory().AddEvent(polPtsEvt, false);

                ApplyChangesToPolylines(modified);

                polPtsEvt.StoreModifiedPoints(allPolylines);
            }
            DrawingInfoChangedUpdateBBoxAndDataInGPU();
        }
        /// <summary>
        /// Builds a lookup from line name to line in parallel. With duplicate names TryAdd keeps
        /// only one entry, and which one is kept does not follow list order.
        /// </summary>
        protected ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> RetrieveAllPClines(List<PolylineCollectionParameters.PCLine> pcLines)
        {
            ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified = new ConcurrentDictionary<string, PolylineCollectionParameters.PCLine>();
            Parallel.ForEach(pcLines, (pcln) =>
            {
                modified.TryAdd(pcln.name, pcln);
            });
            return modified;
        }

        /// <summary>
        /// Only polyline-change events are handled: Undo loads the old polylines, and Redo loads
        /// the new ones.
        /// </summary>
        public override void Undo(UserEvent ue)
        {
            if (!(ue is DrawingUtilities.PolylinesChangedEvent lpCollection))
                return;
            LoadHistory(lpCollection.oldPolylines);
        }

        public override void Redo(UserEvent ue)
        {
            if (!(ue is DrawingUtilities.PolylinesChangedEvent lpCollection))
                return;
            LoadHistory(lpCollection.newPolylines);
        }
        /// <summary>
        /// Empties the current list, replaces it with the list built by CloneListToNewList, then
        /// rebuilds the box and flags the GPU data.
        /// </summary>
        public void LoadHistory(List<DrawingPolyline> polylines)
        {
            allPolylines.Clear();
            allPolylines = DrawingUtilities.PolylinesChangedEvent.CloneListToNewList(polylines);
            DrawingInfoChangedUpdateBBoxAndDataInGPU();
        }

        protected void RetrieveAllPointsFromPolylines(PolylineCollectionParameters pcp)
        {
            if (allPolylines == null)
                return;

            string plName = "DrawingPolyline";
            int counter = 0;
            for (int ii = 0; ii < allPolylines.Count; ii++)
            {
                // Names take the form collection name + "_DrawingPolyline_" + position, for
                // example "Roads_DrawingPolyline_0", "Roads_DrawingPolyline_1".
                // ApplyChangesToPolylines builds the same names, so edited lines map back by
                // position.
                string myName = EModel.Name + $"_{plName}_{counter}";
                ((IDrawingPolyline)allPolylines[ii])?.GetPolylineCollectionParameters(pcp, myName);
                counter++;
            }
        }

        protected void ApplyChangesToPolylines(ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified)
        {
            //Note: Caution: order of points must be preserved.
            string polyClassName = "DrawingPolyline";
            int counter = 0;
            foreach (DrawingPolyline poly in allPolylines)
            {
                // Must produce exactly the names made in RetrieveAllPointsFromPolylines.
                // Reordering allPolylines between those two calls would send changes to the wrong
                // polyline.
                string collName = EModel.Name + $"_{polyClassName}_{counter}";
                ((IDrawingPolyline)poly).ApplyChanges(modified, collName);
                counter++;
            }
        }

        #endregion

        /// <summary>
        /// The box is rebuilt before the GPU flag because StoreInfoInGPU centers the points on the
        /// box center. The parent Drawing is then told its info changed.
        /// </summary>
        public virtual void DrawingInfoChangedUpdateBBoxAndDataInGPU()
        {
            UpdateBbox();
            UpdateDataInGPU();
            HelmsmanSyncingStuff();
        }

        /// <summary>
        /// Marks the parent Drawing as updated and bumps its revision, when there is a parent.
        /// </summary>
        private void HelmsmanSyncingStuff()
        {
            Drawing dr = GetParent;
            if (dr != null)
            {
                dr.infoUpdated = true;
                dr.UpdateRevisionNumber();
            }
        }

        /// <summary>
        /// Flattens all polylines into one float array and one index array with running indices.
        /// For example, polylines of 3 and 2 points get indices 0,1,2 (offset 0, count 3) and 3,4
        /// (offset 3, count 2), leaving indexIndicator at 5.
        /// </summary>
        internal void StoreInfoInGPU(bool initialDraw)
        {
            List<float> allPoints = new List<float>();
            List<uint> allIndices = new List<uint>();
            int indexIndicator = 0;

            //Note: to avoid having issues with huge coordinates we will center all points around the bounding box center and 
            //we will draw this collection based on the center parameter
            EVector3D center = bbox.Center;

            for (int ii = 0; ii < allPolylines.Count; ii++)
            {
                DrawingPolyline poly = allPolylines[ii];
                double[] points = poly.GetAll3DPoints_cm();
                // Three doubles per point, so size is the vertex count of this polyline.
                var size = (points.Length / 3);
                uint[] indices = new uint[size];
                for (int ind = 0; ind < size; ind++)
                    indices[ind] = (uint)(ind + indexIndicator);
                indexIndicator += size;
                // Each coordinate is shifted by the box center; the draw translation adds this
                // offset back.
                for (int iz = 0; iz < points.Length; iz += 3)
                {
                    points[iz] -= center.X;
                    points[iz + 1] -= center.Y;
                    points[iz + 2] -= center.Z;
                }

                for (int jj = 0; jj < points.Length; jj++)
                    allPoints.Add((float)points[jj]);

                // Records this strip's index count and its starting position within allIndices,
                // which DrawLinestrips passes to the strip draw call.
                poly.amountOfIndices = indices.Length;
                poly.SetEBO = allIndices.Count;
                allIndices.AddRange(indices);
            }
            GetPotentialExtraInfo(allPoints, allIndices, ref indexIndicator);

            // A first draw always allocates. Later rebuilds reallocate only when the vertex count
            // grows past the recorded one; otherwise the existing buffers are overwritten in
            // place, and the recorded count keeps the larger value.
            if (initialDraw)
            {
                eGl.StoreVertexDataInGPU(ref linestripsVBO, allPoints.ToArray(), BufferUsageHint.StaticDraw);
                eGl.StoreElementDataInGPU(ref linestripsEBO, allIndices.ToArray(), BufferUsageHint.StaticDraw);
                amountOfPointsInVBO = allPoints.Count / 3;
            }
            else
            {
                if (allPoints.Count / 3 > amountOfPointsInVBO)
                {
                    eGl.StoreVertexDataInGPU(ref linestripsVBO, allPoints.ToArray(), BufferUsageHint.StaticDraw);
                    eGl.StoreElementDataInGPU(ref linestripsEBO, allIndices.ToArray(), BufferUsageHint.StaticDraw);
                    amountOfPointsInVBO = allPoints.Count / 3;
                }
                else
                {
                    eGl.UpdateVertexDataInGPU(linestripsVBO, allPoints.ToArray(), BufferUsageHint.StaticDraw);
                    eGl.UpdateElementDataInGPU(linestripsEBO, allIndices.ToArray(), BufferUsageHint.StaticDraw);
                }
            }
        }
    }
}
