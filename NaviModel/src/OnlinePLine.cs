/*
 * Holds one polyline's vertices with parallel per-vertex label and metadata lists, and draws it in
 * OpenGL through an EPolyline3D plus optional text captions. The set methods and display
 * properties only change fields and raise the dirty flag; OnTimer then copies diameter, color and
 * vertices into the polyline and reports whether it rebuilt, so geometry edits show after the next
 * timer call. The vertex list v also serves as the lock object that most methods take before
 * touching the lists, shared by the writers, the bounding box, label drawing and export. When this
 * line or its parent OnlinePLineContainer is selected, DrawGL sets the polyline color to white
 * before drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.ComponentModel;
using Alvetro.Utils;

namespace NaviModel
{
    public class OnlinePLine : ENMSelectable
    {
        public string id; //Online object ID
        public string name = string.Empty;
        public string label = string.Empty;
        public double diameter_m;
        public Color color;

        /// <summary>
        /// Render copy of the vertices; it is refreshed from v only inside OnTimer, so drawing code
        /// that reads m_vPoints sees the state from the last timer call, not the latest setVertex.
        /// </summary>
        EPolyline3D polyline = new EPolyline3D();

        /// <summary>
        /// Set by every change that affects drawing and cleared only by OnTimer after it has pushed
        /// the change into polyline.
        /// </summary>
        private bool dirty = false;
        /// <summary>
        /// Vertex slots, which may be null; setNumPoints keeps it the same length as vLabelList and
        /// vMetaList, so index i in all three lists refers to the same vertex.
        /// </summary>
        public List<EVector3D> v = new List<EVector3D>();
        public List<string> vLabelList = new List<string>();
        public List<string> vMetaList = new List<string>();

        public enum LabelPositionPLine
        {
            Top, 
            Center,
            Bottom
        };

        private bool m_bDisplaySegmentType = false;
        private LabelPositionPLine m_DisplaySegmentLableVerticalPosition = LabelPositionPLine.Center;
        private bool m_bDisplayItemLables = false;

        public static String s_GetTypeName()
        {
            return "ONLINEPLINE";
        }

        public override String GetTypeName()
        {
            return OnlinePLine.s_GetTypeName();
        }

        public override string GetLabel()
        {
            return id;
        }

        [DisplayName("Number of vertex")]
        [Category("Information")]
        [PropertyOrder(5)]
        [Description("Number of vertex points")]
        public int NumberOfVertexPoints
        {
            // Counts slots, including null vertices left by setNumPoints.
            get 
            {
                lock (v)
                {
                    return v.Count;
                }
            }
        }

        [DisplayName("Segment type")]
        [Category("Display Settings")]
        [PropertyOrder(10)]
        [Description("Display line segment type labels for line")]
        public Boolean DisplaySegmentType
        {
            get { return m_bDisplaySegmentType; }
            set
            {
                m_bDisplaySegmentType = value;
                dirty = true;
            }
        }

        [DisplayName("Segment label position")]
        [Category("Display Settings")]
        [PropertyOrder(11)]
        [Description("Vertical position for the line segment type lable at center of boundingbox")]
        public LabelPositionPLine DisplaySegmentLableVerticalPosition
        {
            get { return m_DisplaySegmentLableVerticalPosition; }
            set 
            {
                m_DisplaySegmentLableVerticalPosition = value;
                dirty = true;
            }
        }

        [DisplayName("Item lables")]
        [Category("Display Settings")]
        [PropertyOrder(15)]
        [Description("Display item lables for the individual line segments")]
        public Boolean DisplayItemLables
        {
            get { return m_bDisplayItemLables; }
            set
            {
                m_bDisplayItemLables = value;
                dirty = true;
            }
        }

        /// <summary>
        /// Builds a new box on each call, so nothing is cached; CalcBoundingBox does the work.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox br = new EBoundingBox();
            CalcBoundingBox(ref br);
            return br;
        }

        /// <summary>
        /// Only widens the box it is given and never resets it, so a caller can pass one box
        /// through several lines, as the container does to get one box for all its lines. Null
        /// vertices are skipped, and an empty list leaves the box as passed in.
        /// </summary>
        public void CalcBoundingBox(ref EBoundingBox boundingBox)
        {
            double x = double.NaN;
            double y = double.NaN;
            double z = double.NaN;

            lock (v)
            {
                foreach (EVector3D vertex in v)
                {
                    if (vertex != null)
                    {
                        // Coordinates are scaled by 100, the same factor applied to points before
                        // they are compared with Camera.TargetENZ_cm, so the box is in those
                        // units; a vertex at x = 1.5 gives 150.0.
                        x = vertex.x * 100.0;
                        y = vertex.y * 100.0;
                        z = vertex.z * 100.0;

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

        /// <summary>
        /// Replaces an existing slot only; an index below 0 or at or past Count is ignored, so the
        /// list never grows here and setNumPoints must size it first.
        /// </summary>
        public void setVertex(EVector3D p, int i)
        {
            if (i < 0)
                return;

            lock (v)
            {
                if (i >= v.Count)
                    return;

                v[i] = p;
            }
            dirty = true;
        }

        internal void setNumPoints(int nPoints)
        {
            lock (v)
            {
                if (v.Count < nPoints)
                {
                    int nPointsToAdd = nPoints - v.Count;
                    v.InsertRange(0, new List<EVector3D>(nPointsToAdd));
                    vLabelList.InsertRange(0, new List<string>(nPointsToAdd));
                    vMetaList.InsertRange(0, new List<string>(nPointsToAdd));

                    // The new slots are the nulls appended by this loop, so growing from 3 to 5
                    // points keeps indexes 0 to 2 and adds null at 3 and 4 in all three lists.
                    for(int i = 0; i < nPointsToAdd; i++)
                    {
                        v.Add(null);
                        vLabelList.Add(null);
                        vMetaList.Add(null);
                    }
                }
                else if (v.Count > nPoints)
                {
                    // Shrinking drops entries from the front: going from 5 to 3 removes indexes 0
                    // and 1, so the last three vertices move to indexes 0 to 2 together with their
                    // labels and metadata.
                    int nPointsToRemove = v.Count - nPoints;
                    v.RemoveRange(0, nPointsToRemove);
                    vLabelList.RemoveRange(0, nPointsToRemove);
                    vMetaList.RemoveRange(0, nPointsToRemove);
                }
                dirty = true;
            }
        }

        /// <summary>
        /// Compares before assigning, so repeated updates with the same value do not force a
        /// rebuild in OnTimer; setColor, setName and setLabel follow the same rule.
        /// </summary>
        internal void setDiameter(double diameter)
        {
            if(this.diameter_m != diameter)
            {
                this.diameter_m = diameter;
                dirty = true;
            }
        }

        internal void setColor(Color color)
        {
            if(this.color != color)
            {
                this.color = color;
                dirty = true;
            }
        }

        /// <summary>
        /// A null name is ignored rather than clearing the stored name, so the caption keeps
        /// showing the previous name.
        /// </summary>
        internal void setName(string name)
        {
            if (name == null)
                return;

            
            if (this.name != name)
            {
                this.name = name;
                dirty = true;
            }
        }

        internal void setLabel(string label)
        {
            if (label == null)
                return;
            if (this.label.CompareTo(label) != 0)
            {  
                this.label = label;
                dirty = true;
            }
        }

        /// <summary>
        /// Like setVertex, this writes under the lock on v.
        /// </summary>
        internal void setVertexLabel(int idx, string sLabel)
        {
            if (vLabelList == null)
                return;

            if (idx < 0)
                return;

            lock (v)
            {
                if (idx >= vLabelList.Count)
                    return;

                vLabelList[idx] = sLabel;
            }
            dirty = true;
        }

        /// <summary>
        /// Same index rules as setVertexLabel: out-of-range indexes are ignored, so the slots must
        /// already exist from setNumPoints.
        /// </summary>
        internal void setVertexMetaData(int idx, string sMeta)
        {
            if (vMetaList == null)
                return;

            if (idx < 0)
                return;

            if (idx >= vMetaList.Count)
                return;

            vMetaList[idx] = sMeta;
            dirty = true;
        }

        public override void DrawGL(GLParameters Glp)
        {
            if (IsSelected(this))
            {
                // SetSelectedProperties also marks dirty, so the next OnTimer rebuild reapplies
                // the stored color together with the current points.
                SetSelectedProperties();
            }
            else if(m_Parent is OnlinePLineContainer && IsSelected((ENMSelectable)m_Parent))
            {
                SetSelectedProperties();
            }

            // Draws the polyline as it stood at the last OnTimer call.
            polyline.DrawGL(Glp);

            DrawPolyLineLabelsAndMetaInfo(Glp);
            DrawVertexLabelsAndMetaInfo(Glp);

        }

        private void SetSelectedProperties()
        {
            polyline.SetColor(Color.White);
            dirty = true;
        }

        private void DrawPolyLineLabelsAndMetaInfo(GLParameters Glp)
        {
            if (!IsVisible())
                return;

            // Decide the initial position of the lable or captions
            // center is default.
            OnlinePLine.LabelPositionPLine iDisplayLableCaptionPosition = OnlinePLine.LabelPositionPLine.Center;

            // Captions stay off unless DisplaySegmentType is set; the container pushes its own
            // setting here through SetDisplaySegmentType.
            if (!m_bDisplaySegmentType)
                return;

            iDisplayLableCaptionPosition = m_DisplaySegmentLableVerticalPosition;

            // Requires the first and last rendered points to exist; these come from v as copied at
            // the last OnTimer call.
            if (polyline.m_vPoints.Count > 0 && polyline.m_vPoints[0] != null && polyline.m_vPoints[polyline.m_vPoints.Count - 1] != null)
            {
                // Need to calculate at what position to put the caption text according to the following formula:
                //
                //  1. First calculate the boundingbox for the online polyline object
                //  2. Calculate the target position in ENZ coordinates
                //  3. Based on chose initial position, calculate a new position in ENZ coordinates
                //  4. Move the position of the caption or label by:
                //      eGl.glTranslate(newPositionENZ.x - targetPositionENZ.x,newPositionENZ.y - targetPositionENZ.y,newPositionENZ.z - targetPositionENZ.z);
                //
                EVector3D vTargetPositionENZ = Glp.Camera.TargetENZ_cm;
                EBoundingBox bbox = new EBoundingBox();
                CalcBoundingBox(ref bbox);
                EVector3D position = null;
                switch (iDisplayLableCaptionPosition)
                {
                    // Top uses bbox.zmin and Bottom uses bbox.zmax, while x and y always come from
                    // the box center.
                    case OnlinePLine.LabelPositionPLine.Top:
                        position = bbox.Center;
                        position.z = bbox.zmin;
                        break;
                    case OnlinePLine.LabelPositionPLine.Center:
                        position = bbox.Center;
                        break;
                    case OnlinePLine.LabelPositionPLine.Bottom:
                        position = bbox.Center;
                        position.z = bbox.zmax;
                        break;
                    default:
                        position = bbox.Center;
                        break;
                }
                // Move to new position using translate function
                eGl.PushMatrix();
                // The shift is the caption position minus the camera target, both in the units of
                // CalcBoundingBox; PopMatrix undoes it so later drawing is unaffected.
                eGl.glTranslate(position.x - vTargetPositionENZ.x, position.y - vTargetPositionENZ.y, position.z - vTargetPositionENZ.z);

                if (this.name != null)
                {
                    // Draws the line's name, not its label or id.
                    Glp.DrawStringPost(name, 0, 2, false, false);
                }

                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// Draws each non-empty vertex label at its vertex, matching labels to rendered points by
        /// index, so label i goes to m_vPoints[i].
        /// </summary>
        private void DrawVertexLabelsAndMetaInfo(GLParameters Glp)
        {
            if(!this.IsVisible())
                 return;

            if (!m_bDisplayItemLables)
                return;

            // Display the item lables for all polyline segments
            if (polyline.m_vPoints.Count > 0)
            {
                // Current camera position
                EVector3D vTargetPositionENZ = Glp.Camera.TargetENZ_cm;
                eGl.PushMatrix();

                int i = 0;
                lock (v)
                {
                foreach (String s in vLabelList)
                {
                    // Example: labels {"A", null, "C"} with three non-null points draw A at point
                    // 0 and C at point 2; labels past the point count or at null points are
                    // skipped.
                    if (s != null && s.CompareTo(String.Empty) != 0 && i < polyline.m_vPoints.Count && polyline.m_vPoints[i] != null)
                    {
                        // Scaled by 100 to match Camera.TargetENZ_cm and the bounding box units.
                        EVector3D vPositionENZ = polyline.m_vPoints[i] * 100.0;
                        eGl.PushMatrix();
                        eGl.glTranslate(vPositionENZ.x - vTargetPositionENZ.x,
                            vPositionENZ.y - vTargetPositionENZ.y,
                            vPositionENZ.z - vTargetPositionENZ.z);

                        Glp.DrawStringPost(s, 1, 2, false, false);
                        eGl.PopMatrix();
                    }

                    i++;
                }
                }

                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// Returns the dirty state seen on entry, so true means the polyline was rebuilt on this
        /// call and false means nothing changed.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool returnValue = dirty;

            if (dirty)
            {
                // Converts the metre diameter by a factor of 100: diameter_m = 0.3 gives a line
                // diameter of 30.
                polyline.m_dLineDiameter_cm = this.diameter_m * 100.0;
                polyline.m_dPointSize_m = 0.0;
                polyline.SetColor(color);
                lock (v)
                {
                    // Passes the polyline's own resolution back in, so only the points change; the
                    // lock keeps the copy consistent with concurrent setVertex calls.
                    polyline.SetPoints(v, polyline.m_dPointsResolution_m);
                }
                dirty = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Adds every slot of v in order while holding the lock, so the copy reflects one state of
        /// the list.
        /// </summary>
        internal void AppendPolyLineToList(ref List<EVector3D> v3dList)
        {
            lock (v)
            {
                foreach (EVector3D element in v)
                {
                    v3dList.Add(element);
                }
            }
        }

        /// <summary>
        ///  Need to call this method when modifying a polylines properties since it's not using the 
        ///  objects display settings for the moment.
        /// </summary>
        internal void SetDisplaySegmentLableVerticalPosition(LabelPositionPLine displaySegmentLableVerticalPosition)
        {
            // Leaves dirty unchanged, unlike the property setter; the draw methods read this field
            // on every frame, so no rebuild is needed.
            m_DisplaySegmentLableVerticalPosition = displaySegmentLableVerticalPosition;
        }

        /// <summary>
        ///  Need to call this method when modifying a polylines properties since it's not using the 
        ///  objects display settings for the moment.
        /// </summary>
        internal void SetDisplaySegmentType(Boolean displaySegmentType)
        {
            m_bDisplaySegmentType = displaySegmentType;
        }

        /// <summary>
        ///  Need to call this method when modifying a polylines properties since it's not using the 
        ///  objects display settings for the moment.
        /// </summary>
        internal void SetDisplayItemLables(Boolean displayItemLables)
        {
            m_bDisplayItemLables = displayItemLables;
        }
    } /// class OnlinePLine

} /// namespace NaviModel
