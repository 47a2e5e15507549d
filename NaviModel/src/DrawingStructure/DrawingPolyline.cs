/*
 * Models one drawable polyline: a list of 3D points in centimetres with colour, thickness and a
 * dash flag, plus a cached bounding box used by the mouse touch test. It can be built from either
 * of two mock types, copied from another polyline or created empty by name, and getPolylineMock
 * turns it back into a CADInfo mock. Editing goes through getPolylineCollection. The getPolylines
 * task exports the points in metres under the node name, and applyChanges records an undo event,
 * writes the edited points back in centimetres and asks the parent collection to refresh. Undo and
 * Redo replace the points from clones of the lists held in the event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.Concurrent;
using System.Linq;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using static NaviModel.DrawingStructure.DrawingUtilities;
using System.Threading.Tasks;
using Alvetro.Common.Utils;
using System.Windows.Forms;
using SelroNor;
using NaviModel.DrawingStructure;
using static CADManager.CADInfo;

namespace NaviModel.DrawingStructure
{
    public class DrawingPolyline : ENMSelectable, IDrawingPolyline
    {
        public int amountOfIndices;
        /// <summary>
        /// Stored for the parent through GetEBO and SetEBO. This class never creates or binds the
        /// buffer itself.
        /// </summary>
        private int ebo; //this need to be owned by the parent


        public List<double[]> all3DPoints_cm { get; set; }
        public Color color { get; set; }
        public float Thickness { get; set; }
        public bool Dashed { get; set; }
        public bool WipeoutPolyline { get; set; }
        public ENMSelectable MyParent { get; set; }
        
        /// <summary>
        /// Cached box over all3DPoints_cm. Only UpdateBbox rebuilds it, and GetBoundingBox and the
        /// touch test read it as it stands.
        /// </summary>
        EBoundingBox bbox = new EBoundingBox();
        public int GetEBO { get { return ebo; } }
        /// <summary>
        /// Write-only property, the counterpart of GetEBO.
        /// </summary>
        public int SetEBO { set { ebo = value; } }

        /// <summary>
        /// Copies the first three coordinates of each mock point into new arrays. A thickness of 0
        /// or less becomes 1, while 2.5 stays 2.5. Dashed is not read from this mock type and keeps
        /// its default of false.
        /// </summary>
        public DrawingPolyline(DrawingUtilities.PolylineMock polyMock)
        {
            this.EModel.Name = polyMock.name;
            this.all3DPoints_cm = polyMock.all3DPoints_cm;
            this.all3DPoints_cm = new List<double[]>(polyMock.all3DPoints_cm.Count);
            all3DPoints_cm.AddRange(polyMock.all3DPoints_cm.Select(i => new double[] { i[0], i[1], i[2] }));
            this.color = polyMock.color;
            this.Thickness = polyMock.Thickness <= 0 ? 1 : polyMock.Thickness;
            this.UpdateBbox();
        }

        /// <summary>
        /// Unlike the other mock constructor, this one takes the mock's point list by reference
        /// instead of copying it, and it also copies Dashed.
        /// </summary>
        public DrawingPolyline(CADManager.CADInfo.PolylineMock polyMock)
        {
            this.EModel.Name = polyMock.name;
            this.all3DPoints_cm = polyMock.all3DPoints_cm;
            this.color = polyMock.color;
            this.Thickness = polyMock.Thickness <= 0 ? 1 : polyMock.Thickness;
            this.Dashed = polyMock.Dashed;
            this.UpdateBbox();
        }

        /// <summary>
        /// Copies each point into a new array, so editing the copy leaves the source unchanged. The
        /// parent link is shared.
        /// </summary>
        public DrawingPolyline(DrawingPolyline polyline)
        {
            this.EModel.Name = polyline.GetName();
            this.all3DPoints_cm = new List<double[]>(polyline.all3DPoints_cm.Count);
            all3DPoints_cm.AddRange(polyline.all3DPoints_cm.Select(i => new double[] { i[0], i[1], i[2] }));
            this.color = polyline.color;
            this.Thickness = polyline.Thickness;
            this.Dashed = polyline.Dashed;
            this.MyParent = polyline.MyParent;
            UpdateBbox();
        }

        /// <summary>
        /// The point list stays unset and the box empty until points are assigned and UpdateBbox
        /// runs.
        /// </summary>
        public DrawingPolyline(string name)
            : base()
        {
            this.EModel.Name = name;
            Thickness = 1.0f;
        }

        public DrawingPolyline()
        {
        }

        /// <summary>
        /// Starts from a fresh box so that points removed earlier no longer widen it, then adds
        /// each point.
        /// </summary>
        public void UpdateBbox()
        {
            bbox = new EBoundingBox();
            foreach (var point in all3DPoints_cm)
            {
                bbox.Add(point);
            }
        }

        public Color GetColor()
        {
            return color;
        }

        public float GetThickness()
        {
            return Thickness;
        }

        /// <summary>
        /// Returns the live list itself, so changes made through it alter this polyline directly.
        /// </summary>
        public List<double[]> GetALL3DPoints_cm()
        {
            return all3DPoints_cm;
        }

        /// <summary>
        /// Flattens the points into x,y,z triples. For example, two points give 6 doubles,
        /// [x0,y0,z0,x1,y1,z1]. Entries after the third in a point are ignored.
        /// </summary>
        public double[] GetAll3DPoints_cm()
        {
            double[] A3DP = new double[all3DPoints_cm.Count * 3];
            int j = 0;
            for (int i = 0; i < all3DPoints_cm.Count; i++)
            {
                double[] newPoint = all3DPoints_cm[i];

                A3DP[j++] = newPoint[0];
                A3DP[j++] = newPoint[1];
                A3DP[j++] = newPoint[2];
            }
            return A3DP;
        }
        /// <summary>
        /// Empties the current list in place, then takes newAll3DPoints by reference without
        /// copying it.
        /// </summary>
        public void SetAllLines(List<double[]> newAll3DPoints)
        {
            all3DPoints_cm.Clear();
            all3DPoints_cm = newAll3DPoints;
        }

        public void GetPolylineCollectionParameters(PolylineCollectionParameters pcp,string name)
        {
            // Converts from centimetres to metres by multiplying by 0.01, so (250, -100, 30) cm
            // becomes (2.5, -1.0, 0.3) m. The name passed in is the key that ApplyChanges later
            // looks up.
            pcp.addLine(this, all3DPoints_cm.Select(p => new EVector3D(p[0] * 0.01, p[1] * 0.01, p[2] * 0.01)).ToList(),name);
        }

        /// <summary>
        /// If no edited line has this name, the points stay unchanged. Otherwise the list is
        /// cleared in place and refilled from metres times 100, so 2.5 m becomes 250 cm.
        /// </summary>
        public void ApplyChanges(ConcurrentDictionary<string,PolylineCollectionParameters.PCLine> modified, string name)
        {
            PolylineCollectionParameters.PCLine pcl;
            if (modified.TryGetValue(name,out pcl))
            {
                all3DPoints_cm.Clear();
                var points = pcl.getPoints();
                for (int i = 0; i < points.Count; i++)
                {
                    EVector3D point = points[i];
                    double[] newPoint = new double[] { point.X * 100, point.Y * 100, point.Z * 100 };
                    all3DPoints_cm.Add(newPoint);
                }

            }
        }

        public override EBoundingBox GetBoundingBox()
        {
            return bbox;
        }
        
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            // The camera clip test on the cached box skips the per-segment search for polylines
            // that are off screen.
            if (glp.Camera.CalculateClipCode(bbox) == ECamera.ClipCode.Outside)
                return null;

            // Searches along the segments for a point within mouseTouchDistance_px pixels of the
            // mouse. Null means no hit.
            EVector3D t = TouchAlong(all3DPoints_cm, bbox, glp.Camera, GLParameters.mouseTouchDistance_px);
            if (t != null)
                return new TouchedObject(t, this);
            else
                return null;
        }

        //----------------------------------------------------------------------
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addStringReadOnly("Name", EModel.Name);
            dgc.addStringReadOnly("Number of points", all3DPoints_cm.Count.ToString());
            dgc.addColor("Color", "color", "Polyline collection color");
            dynamicEntry de = dgc.addFloat("Line thickness", "Thickness", "", 1, "Choose line thickness");
            // Resets a thickness of 0 or less to 1, the same rule the mock constructors apply.
            de.onChanged += () =>
            {
                if (Thickness <= 0)
                    Thickness = 1;
            };
        }

        //----------------------------------------------------------------------
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = false; // I'll allow "switch off" in the DrawingPolylineCollection level
            pf.saveChildren = false;

        }

        //----------------------------------------------------------------------

        /// <summary>
        /// Abstracts all polylines that can be used for Export
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // A polyline without points takes part in no task at all, not even capability
            // collection.
            if (all3DPoints_cm.Count <= 0)
                return false;
            //Unused stuff when isBoundary == false
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = true;
                pcp.isBoundary = true;
                pcp.isSingleLine = true;
                // Unlike the Drawing level, a single polyline allows the number of points to
                // change.
                pcp.canChangeNumberOfPoints = true;
                return true;
            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                GetPolylineCollectionParameters(pcp,EModel.Name);
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {                
                // The undo event is built and added to history before the points change.
                // StoreModifiedPoints runs after the edit and the parent refresh, so the event
                // brackets the change.
                List<DrawingPolyline> oldPolylines = new List<DrawingPolyline>();
                oldPolylines.Add(this);
                PolylinesChangedEvent ure = new PolylinesChangedEvent(this, oldPolylines);
                GetDataModel().GetHistory().AddEvent(ure, false);


                var changedPoints = pcp.getLines();
                // Indexes the edited lines by name so that ApplyChanges can find this polyline's
                // line.
                var modifiedDict = RetrieveAllPClines(changedPoints);
                ApplyChanges(modifiedDict, EModel.Name);
                DrawingPolylineCollection drawingCollection = MyParent as DrawingPolylineCollection;
                if (drawingCollection != null)
                {
                    // The parent refresh is skipped when the parent is not a
                    // DrawingPolylineCollection.
                    drawingCollection.DrawingInfoChangedUpdateBBoxAndDataInGPU();
                }
                ure.StoreModifiedPoints(oldPolylines);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keys are line names. If several lines share a name, TryAdd keeps only one of them, and
        /// because of Parallel.ForEach which one is kept depends on thread scheduling.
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

        //------------UNDO REDO---------------//

        public override void Undo(UserEvent ue)
        {
            // Events of any other type are ignored.
            PolylinesChangedEvent pce = ue as PolylinesChangedEvent;
            if (pce == null)
                return;

            LoadHistory(pce.oldPolylines);
        }

        public override void Redo(UserEvent ue)
        {
            // Events of any other type are ignored.
            PolylinesChangedEvent pce = ue as PolylinesChangedEvent;
            if (pce == null)
                return;

            LoadHistory(pce.newPolylines);
        }

        /// <summary>
        /// Clones the stored lists so that this polyline shares no point list with the event. Only
        /// the first entry is used, which matches the one-element list that applyChanges builds.
        /// </summary>
        private void LoadHistory(List<DrawingPolyline> polylines)
        {
            List<DrawingPolyline> redoPolylines = PolylinesChangedEvent.CloneListToNewList(polylines);
            all3DPoints_cm = redoPolylines[0].all3DPoints_cm;
            DrawingPolylineCollection drawingCollection = MyParent as DrawingPolylineCollection;
            if (drawingCollection != null)
            {
                drawingCollection.DrawingInfoChangedUpdateBBoxAndDataInGPU();
            }
        }

        /// <summary>
        /// The mock gets this polyline's point list by reference, not a copy.
        /// </summary>
        public CADManager.CADInfo.PolylineMock getPolylineMock()
        {
            CADManager.CADInfo.PolylineMock pline = new CADManager.CADInfo.PolylineMock();
            pline.name = EModel.Name;
            pline.all3DPoints_cm = all3DPoints_cm;
            pline.color = color;
            pline.Thickness = Thickness;
            pline.Dashed = Dashed;

            return pline;
        }
    }
}
