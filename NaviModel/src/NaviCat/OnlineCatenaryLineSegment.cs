/*
 * Mirrors one segment of a catenary line as a drawable, selectable polyline whose vertices come
 * from a CatenaryLineSegment. processSegment copies the segment's name, color and diameter,
 * resizes the vertex list to the segment's total count and writes the delivered vertex range from
 * a flat array of centimeter values. Those setters only mark the segment dirty. OnTimer then
 * rebuilds the polyline from the vertex list, and DrawGL draws that polyline with an optional type
 * label and any attributes. The vertex list v is locked by the update, drawing, bounding-box and
 * export paths because they all read or change it. Users cannot delete, move or remove segments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel;
using NaviModel.SafetyZones;
using CaltaTec;
using static NaviModel.EProfile;
using System.Drawing;
using System.Drawing.Drawing2D;
using Alvetro.NaviCat;
using Alvetro.NaviCat.Online;

namespace NaviModel.NaviCat
{
    public class OnlineCatenaryLineSegment : ENCSelectable
    {
        public override bool SupportsAttributes()
        {
            return true;
        }

        override protected void addAttributeMenu(ToolStripItemCollection m)
        {
            // Safety-zone attributes can only be added while the SafetyZones program feature is
            // enabled; the menu entry creates an OnlineCatSafetyZone.
            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.SafetyZones, null))
            {
                m_Attributes.addNewMenuEntry(m, SafetyZone2.s_GetMenuName(), typeof(OnlineCatSafetyZone));
            }
        }

        //***************************************************************************
        //***************************************************************************                
        public string name = string.Empty;        
        /// <summary>
        /// Line diameter in meters; OnTimer turns it into a point size in meters and a line
        /// diameter in centimeters.
        /// </summary>
        public double diameter_m;
        public Color color;
        protected EPolyline3D polyline = new EPolyline3D();
        /// <summary>
        /// Vertex positions in meters, indexed by the absolute point number used by the source
        /// segment's start and end indexes.
        /// </summary>
        public List<EVector3D> v = new List<EVector3D>();
        /// <summary>
        /// Per-vertex labels and metadata; setNumPoints grows and shrinks these lists together with
        /// v by the same count.
        /// </summary>
        public List<string> vLabelList = new List<string>();
        public List<string> vMetaList = new List<string>();
        /// <summary>
        /// Set by any change that affects the built polyline and cleared by OnTimer once it has
        /// rebuilt.
        /// </summary>
        protected bool dirty;        
        //***************************************************************************
        //***************************************************************************                
        public OnlineCatenaryLineSegment() : base("LineSegment") 
        {
            m_Attributes = new ECAttributeHandler(this);
        }
        //***************************************************************************
        //***************************************************************************
        public OnlineCatenaryLineSegment(string name) : base(name) 
        {
            m_Attributes = new ECAttributeHandler(this);
        }
        //***************************************************************************
        //***************************************************************************                
        public static string s_GetTypeName() { return "CATENARYLINESEGMENT"; }
        //***************************************************************************
        //***************************************************************************
        public override string GetTypeName() { return s_GetTypeName(); }
        //***************************************************************************
        //***************************************************************************
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Information");
            // The read-only vertex count is taken from v.Count at the moment the grid is built.
            dgc.addIntReadOnly("Number of vertex", NumberOfVertexPoints, "", 1.0d, "Number of vertex points in segment").setReadOnly(true);

            dgc.addCategory("Display Settings");
            dgc.addBool("Segment type", "DisplaySegmentType", "Display line segment type labels for line");
            dgc.add("Segment label position", "DisplaySegmentLableVerticalPosition").setDescription("Vertical position for the line segment type lable at center of boundingbox");
            dgc.addBool("Display nodes", "DisplaySegmentNodes", "Display nodes for line segment");

            AddAttributeToDynamicGrid(dgc);
        }
        //***************************************************************************
        //***************************************************************************
        private int NumberOfVertexPoints
        {
            get { return v.Count; }
        }
        //***************************************************************************
        //***************************************************************************        
        private bool m_bDisplaySegmentType = false;
        private bool DisplaySegmentType
        {
            get
            {
                return m_bDisplaySegmentType;
            }
            set
            {
                m_bDisplaySegmentType = value;
                dirty = true;
            }
        }
        //***************************************************************************
        //***************************************************************************
        private LabelPosition m_DisplaySegmentLableVerticalPosition = LabelPosition.Center;
        public LabelPosition DisplaySegmentLableVerticalPosition
        {
            get
            {
                return m_DisplaySegmentLableVerticalPosition;
            }
            set
            {
                m_DisplaySegmentLableVerticalPosition = value;
                dirty = true;
            }
            
        }
        //***************************************************************************
        //***************************************************************************        
        private bool m_bDisplaySegmentNodes = false;
        public bool DisplaySegmentNodes
        {
            get
            {
                return m_bDisplaySegmentNodes;
            }
            set
            {
                m_bDisplaySegmentNodes = value;
                // Showing nodes doubles the point size that OnTimer gives the polyline, while the
                // line diameter stays the same. For example, a 0.04 m diameter gives 0.08 m nodes.
                m_dScalingFactor = m_bDisplaySegmentNodes ? 2.0d : 1.0d;
                dirty = true;
            }
        }

        //***************************************************************************
        //***************************************************************************
        public override bool HasContextMenuItemDelete()
        {
            return false; // No delete of individual line segments
        }

        public override bool CanRemoveChild(ESelectable sel){
            return false;//Cannot remove segments AT ALL - they are controlled by the main device
        }
        //***************************************************************************
        //***************************************************************************
        public override bool HasContextMenuItemMoveDown()
        {
            return false; // No move of individual line segments
        }
        //***************************************************************************
        //***************************************************************************
        public override bool HasContextMenuItemMoveUp()
        {
            return false; // No move of individual line segments
        }
        //***************************************************************************
        //***************************************************************************
        private double m_dScalingFactor = 1.0d;
        [System.ComponentModel.Browsable(false)]
        public double SelectScalingFactor
        {
            get
            {
                return m_dScalingFactor;
            }
        }

        //***************************************************************************
        //***************************************************************************
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // A capability query is answered by reporting a single line. A polyline request adds
            // the current vertices at scale 1.0 with this segment's label. Any other task returns
            // false as not handled.
            switch (pcp.t)
            {
                case PolylineCollectionParameters.polylineTask.collectCapabilities:
                    pcp.isSingleLine = true;
                    return true;//we have yes

                case PolylineCollectionParameters.polylineTask.getPolylines:
                    lock (v)
                    {
                        // The vertices are read inside the lock so that setNumPoints and setVertex
                        // cannot change v while it is copied out.
                        pcp.addLine(this, Geometry.scale(v, 1.0d), GetLabel());
                    }
                    return true;//we have it
                default: return false;
            }
        }
        //***************************************************************************
        //***************************************************************************
        public override EBoundingBox GetBoundingBox() 
        {
            // The result depends on the starting state of a new EBoundingBox, because
            // CalcBoundingBox only widens it.
            EBoundingBox bbox = new EBoundingBox();
            CalcBoundingBox(ref bbox);
            return bbox;
        }
        //***************************************************************************
        //***************************************************************************        
        public void CalcBoundingBox(ref EBoundingBox boundingBox) 
        {
            // Each vertex is converted from meters to centimeters and the given box is widened to
            // contain it. Null entries are skipped, and an empty list leaves the box unchanged.
            // The NaN starting values are never read, because each one is assigned before use.
            double x = double.NaN, y = double.NaN, z = double.NaN;
            lock (v)
            {
                foreach(EVector3D p in v)
                {
                    if (p != null){
                        x = p.x*100.0d;
                        y = p.y*100.0d;
                        z = p.z*100.0d;
                        if (x > boundingBox.xmax)  
                            boundingBox.xmax = x;
                        if (x < boundingBox.xmin)  
                            boundingBox.xmin = x;
                        if (y > boundingBox.ymax)  
                            boundingBox.ymax = y;
                        if (y < boundingBox.ymin)  
                            boundingBox.ymin = y;
                        if (z > boundingBox.zmax)  
                            boundingBox.zmax = z;
                        if (z < boundingBox.zmin)  
                            boundingBox.zmin = z;
                    }    
                }    
            }    
        }
        //***************************************************************************
        //***************************************************************************        
        public void setVertex(EVector3D p, int i)
        {
            // Negative or too-large indexes are ignored rather than growing the list, so
            // setNumPoints must size v first; processSegment calls them in that order. The stored
            // element is p itself, not a copy.
            if (i < 0)
            {
                return;
            }

            lock (v)
            {
                if (i >= v.Count)
                {
                    return;
                }

                v[i] = p;
            }                
            dirty = true;
        }

        //***************************************************************************
        //***************************************************************************        
        public void setVertex(EVector3D p, int i, bool isDirty)
        {
            if (i < 0)
            {
                return;
            }

            lock (v)
            {
                if (i >= v.Count)
                {
                    return;
                }

                v[i] = p;
            }
            // Unlike the overload above, this sets dirty to the given value and can clear a
            // pending change. processSegment passes false for each vertex and marks dirty once
            // after its loop.
            dirty = isDirty;
        }
        
        //***************************************************************************
        //***************************************************************************        
        internal void setNumPoints(int nPoints)
        {
            lock(v)
            {
                // New entries are appended at the end as copies of the current first point, or of
                // a default vector when the list is empty, and their labels and metadata start
                // empty. For example, resizing 3 points to 5 appends two copies of v[0].
                if (v.Count < nPoints)
                {
                    // Add new ones at the end of the list

                    // Create a local variable to keep a copy of the position of the first vector point
                    // If (v.Count == 0), it will only create a local variable without vectors in v
                    // If (v.Count > 0)), the local variable will be set to v[0]
                    EVector3D firstPointInVectorPointlist = new EVector3D();
                    if(v.Count > 0)
                    {
                        firstPointInVectorPointlist.set(v[0]);
                    }

                    int nNewPoints = nPoints - v.Count;      // n new points needs to be added
                    v.InsertRange(0, new List<EVector3D>(nNewPoints));
                    vLabelList.InsertRange(0, new List<string>(nNewPoints));
                    vMetaList.InsertRange(0, new List<string>(nNewPoints));

                    // Add new points with the value from firstPointInVectorPointlist
                    for (int i = 0; i < nNewPoints; ++i)
                    {
                        v.Add(new EVector3D(firstPointInVectorPointlist));
                        vLabelList.Add(string.Empty);
                        vMetaList.Add(string.Empty);
                    }
                }
                else if (v.Count > nPoints)
                {
                    // Remove first ones
                    int nNewPoints = (v.Count-nPoints);
                    // Shrinking drops entries from the front and keeps the last ones: resizing 5
                    // points to 3 removes indexes 0 and 1 from all three lists.
                    v.RemoveRange(0, nNewPoints);
                    vLabelList.RemoveRange(0, nNewPoints);
                    vMetaList.RemoveRange(0, nNewPoints);
                }

                // Marks dirty even when the count did not change.
                dirty = true;
            }
        }
        //***************************************************************************
        //***************************************************************************
        internal void setDiameter(double diameter)
        {
            // A change smaller than 0.00001 m counts as no change, so repeating the same diameter
            // does not force a rebuild.
            if (Math.Abs(diameter_m - diameter) > 0.00001d)
            {
                diameter_m = diameter;
                dirty = true;
            }
        }
        //***************************************************************************
        //***************************************************************************
        internal void setColor(Color color)
        {
            if (this.color != color)
            {
                this.color = color;
                dirty = true;
            }
        }
        //***************************************************************************
        //***************************************************************************                
        internal void setName(string name)
        {
            // A null name is ignored. The model name is written on every call, but dirty is set
            // only when the stored name text differs.
            if (name == null) return;

            EModel.Name = name;
            if (this.name != name)
            {
                this.name = name;
                dirty = true;
            }
        }
        //***************************************************************************
        //***************************************************************************                        
        internal void setVertexLabel(int idx, string sLabel)
        {
            // Indexes follow the same numbering as v; out-of-range indexes are ignored, and this
            // list is written without taking the lock.
            if (vLabelList == null) { return; }
            if (idx < 0){ return; }
            if (idx >= vLabelList.Count){ return; }
            vLabelList[idx] = sLabel;
            dirty = true;
        }
        //***************************************************************************
        //***************************************************************************                                
        internal void setVertexMetaData(int idx, string sMeta)
        {
            if (vMetaList == null) { return; }
            if (idx < 0){ return; }
            if (idx >= vMetaList.Count){ return; }
            vMetaList[idx] = sMeta;
            dirty = true;
        }
                
        //***************************************************************************
        //***************************************************************************
        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {

            // Draws the points of the built polyline rather than v, so the profile shows the state
            // from the last OnTimer rebuild, with each point as a yellow circle, before the base
            // profile drawing.
            foreach (EVector3D p in polyline.m_vPoints)
            {
                profile.drawPoint(g, p, string.Empty, profileDefinition.PointSymbol.Circle, 5, System.Drawing.Color.Yellow, true, null);
            }
            base.drawProfile(g, profile);
        }

        //***************************************************************************
        //***************************************************************************
        public override void DrawGL(GLParameters Glp)
        {
            // Draws the polyline as last rebuilt by OnTimer, then the optional type label, then
            // the attributes.
            polyline.DrawGL(Glp);
            DrawPolyLineLabel(Glp);
            DrawAttributes(Glp); // Draw attributes
        }

        //***************************************************************************
        //***************************************************************************        
        private void SetSelectedProperties()
        {
            // The white color is replaced by the segment color at the next rebuild, because
            // setting dirty makes OnTimer call SetColor(color).
            polyline.SetColor(Color.White);
            dirty = true;
        }
        //***************************************************************************
        //***************************************************************************
        private void DrawPolyLineLabel(GLParameters Glp) 
        {
            // The label is drawn only when the segment is visible, type labels are on, a name is
            // set and the built polyline has at least one point.
            if (!IsVisible())
                return;

            if (!m_bDisplaySegmentType)
                return;

            if (string.IsNullOrEmpty(name))
                return;

            if (polyline.m_vPoints.Count <= 0)
                return;

            LabelPosition VerticalPosition = m_DisplaySegmentLableVerticalPosition;
            EVector3D camTargetENZ = Glp.Camera.TargetENZ_cm;
            EBoundingBox boundingBox = new EBoundingBox();

            // The label is anchored at the center of the vertex bounding box in centimeters. Top
            // moves it to the box's smallest z and Bottom to its largest z, and any other value
            // falls back to the center.
            CalcBoundingBox(ref boundingBox);

            EVector3D pos = null;
            switch (VerticalPosition)
            {
                case LabelPosition.Top:
                    pos = boundingBox.Center;
                    pos.z = boundingBox.zmin;
                    break;
                case LabelPosition.Center:
                    pos = boundingBox.Center;
                    break;
                case LabelPosition.Bottom:
                    pos = boundingBox.Center;
                    pos.z = boundingBox.zmax;
                    break;
                default:
                    pos = boundingBox.Center;
                    break;
            }

            eGl.PushMatrix();
            // The label is placed relative to the camera target, and both values are in
            // centimeters, which is why CalcBoundingBox scales the meter vertices by 100.
            eGl.glTranslate(pos.x - camTargetENZ.x, pos.y - camTargetENZ.y, pos.z - camTargetENZ.z);
            Glp.DrawStringPost(name, 0, 2, false, false, null, null);       
            eGl.PopMatrix();

        }
        //***************************************************************************
        //***************************************************************************
        public override bool OnTimer(int ticks)
        {
            // The dirty state is saved before the rebuild clears it, so the return value tells the
            // caller whether this tick changed the polyline. Selection doubles both sizes, but
            // that only takes effect on a tick where dirty is set.
            bool dirtySave = dirty;
            double scaleFactorSelected = 1.0d;
            if (IsSelected(this)){
                scaleFactorSelected *= 2.0d;
            }

            if (dirty)
            {
                // For example, a diameter of 0.05 m with nodes shown and the segment selected
                // gives a point size of 0.05 × 2 × 2 = 0.2 m and a line diameter of 5 × 2 = 10 cm.
                polyline.m_dPointSize_m = diameter_m * m_dScalingFactor * scaleFactorSelected;
                polyline.m_dLineDiameter_cm = (diameter_m * 100.0d) * scaleFactorSelected;
                polyline.SetColor(color);
                lock(v) {
                    polyline.SetPoints(v,1.0);
                }
                dirty = false;
            }
            return dirtySave ;
        }

        //***************************************************************************
        //***************************************************************************        
        internal void AppendPolyLineToList(ref List<EVector3D> v3dList)
        {
            lock (v)
            {
                // Appends the same vertex objects, not copies, to the caller's list while holding
                // the lock.
                v3dList.AddRange(v);
            }
        }

        //***************************************************************************
        //***************************************************************************
        internal void SetDisplaySegmentLableVerticalPosition(LabelPosition displaySegmentLableVerticalPosition)
        {
            // These internal setters skip the dirty flag, and DrawPolyLineLabel reads both fields
            // on every draw, so no rebuild is needed.
            m_DisplaySegmentLableVerticalPosition = displaySegmentLableVerticalPosition;
        }

        //***************************************************************************
        //***************************************************************************
        internal void SetDisplaySegmentType(bool displaySegmentType) 
        {
            m_bDisplaySegmentType = displaySegmentType;
        }

        //***************************************************************************
        //***************************************************************************
        private bool m_bSegmentIsProcessing = false;
        internal bool ProcessSegmentInProgress{ get{ return m_bSegmentIsProcessing; } }
        internal virtual void processSegment(CatenaryLineSegment seg)
        {
            if (ProcessSegmentInProgress)
            {
                return;
            }

            try
            {
                m_bSegmentIsProcessing = true;

                //Segment properties
                setName(seg.Name);
                setColor(seg.Color);
                setDiameter(seg.Diameter_m);

                //Set the total number of data points in the list of vertex points
                int nTotal = seg.positionTotalIdx;
                int nStart = seg.positionStartIdx;
                int nEnd = seg.positionEndIdx;
                if (nTotal < 0 || seg.positionArray_enzcm == null)
                {
                    // A negative total or a missing array stops here and leaves the vertex list as
                    // it was.
                    return;
                }
                setNumPoints(nTotal);                                

                double x = 0.0d;
                double y = 0.0d;
                double z = 0.0d;

                // The flat array holds three centimeter values per vertex, which are read in order
                // and divided by 100 into meters; its first triple always goes to index nStart.
                // The loop stops after nEnd or when fewer than three values remain. For example,
                // nStart 4, nEnd 6 and a 9-value array fill vertices 4, 5 and 6, while a 6-value
                // array fills only 4 and 5.
                int item = 0;                
                for (int i = nStart; i <= nEnd && item + 2 < seg.positionArray_enzcm.Length; i++)
                {
                    x = seg.positionArray_enzcm[item] / 100.0d;
                    item++;
                    y = seg.positionArray_enzcm[item] / 100.0d;
                    item++;
                    z = seg.positionArray_enzcm[item] / 100.0d;
                    item++;

                    EVector3D pos = new EVector3D(x, y, z);
                    // setVertex drops indexes outside the count set by setNumPoints, and passing
                    // false avoids marking dirty for each vertex.
                    setVertex(pos, i, false);
                }

                // A single dirty mark covers the whole update, so the next OnTimer rebuilds the
                // polyline once.
                dirty = true;
            }            
            finally
            {
                m_bSegmentIsProcessing = false;
            }
        }

        //*****************************************************************************************
        //*****************************************************************************************
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // Only display settings are stored here; vertices, name, color and diameter come back
            // with the next processSegment. Saved data is matched by these key strings, so
            // changing them changes what is loaded.
            ser.SerializeBool(ref m_bDisplaySegmentNodes, "DisplaySegmentNodes", false);
            ser.SerializeBool(ref m_bDisplaySegmentType, "DisplaySegmentType", false);

            ser.SerializeEnum<LabelPosition>(ref m_DisplaySegmentLableVerticalPosition, "DisplaySegmentLabelVerticalPosition", LabelPosition.Center);
        }
    }
}
