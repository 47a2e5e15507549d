using SelroNor;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;


namespace NaviModel
{
    /// <summary>
    ///  This class rappresents a collection of polylines 
    /// </summary>
    public class OnlinePLineContainer : ENMSelectable
    {
        /// <summary>
        ///  Line counter
        /// </summary>
        static private int m_iLineCounter = 0;

        /// <summary>
        ///  String with online polyline container object ID
        /// </summary>
        private String id;

        /// <summary>
        ///  String with online polyline container label
        /// </summary>
        private string label;

        /// <summary>
        ///  Defines there the polyline container needs to be redrawned or not.
        /// </summary>
        private bool dirty = false;

        // Display settings

        /// <summary>
        ///  Display polyline segment lables with buildup segment types
        /// </summary>
        private Boolean m_bDisplaySegmentType = false;

        /// <summary>
        ///  Display polyline item lables, containing names of polyline names
        /// </summary>
        private Boolean m_bDisplayItemLables = false;

        /// <summary>
        ///  Draw polyline caption at bbox center in xy view position and chosen bbox z position
        /// </summary>
        private Boolean m_bdrawLineCaption = true;

        /// <summary>
        /// Caption settings for the whole container. The segment and item settings below are also
        /// pushed down to each child.
        /// </summary>
        private bool m_displayCaption = true;
        private OnlinePLine.LabelPositionPLine m_DisplayCaptionVerticalPosition = OnlinePLine.LabelPositionPLine.Center;
        private OnlinePLine.LabelPositionPLine m_DisplaySegmentLableVerticalPosition = OnlinePLine.LabelPositionPLine.Center;
        /// <summary>
        /// Fixed at 10 and exposed read-only, with no setter.
        /// </summary>
        private double m_dScalingFactor = 10.0;

        /// <summary>
        ///  Static call returning the string name of the Online Polyline class
        /// </summary>
        public static String s_GetTypeName()
        {
            return "ONLINEPLINECONTAINER";
        }

        /// <summary>
        ///  Method used to return the string name of the Online Polyline class instances
        /// </summary>
        public override String GetTypeName()
        {
            return OnlinePLineContainer.s_GetTypeName();
        }


        /// <summary>
        ///  Initialize a new instance of the online polyline container class
        /// </summary>
        public OnlinePLineContainer()
        {
            // Default constructor
        }

        /// <summary>
        ///  Initialize a new instance of the online polyline container class
        /// </summary>
        public OnlinePLineContainer(String id)
        {
            this.id = id;
            // Numbers come from one static counter shared by all containers, so auto labels run
            // "Line 1", "Line 2" and so on for as long as the process lives.
            this.label = "Line " + OnlinePLineContainer.GetNextLineNumber().ToString();
        }

        /// <summary>
        ///  Initialize a new instance of the online polyline container class. 
        /// </summary>
        public OnlinePLineContainer(String id, String label)
        {
            this.id = id;
            this.label = label;
        }

        public override void SetSelected(Boolean bSelected)
        {
            base.SetSelected(bSelected);
        }

        /// <summary>
        ///  Keep an updated line counter
        /// </summary>
        public static int GetNextLineNumber()
        {
            // The counter is not reset and is not synchronised.
            m_iLineCounter++;
            return m_iLineCounter;
        }

        /// <summary>
        ///   Hide ID parameter in property browser.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public String ID
        {
            get { return id; }
        }

        /// <summary>
        ///  Public method setting a flag telling whether the online polyline container caption should be drawed or not.
        ///  Caption is set in the middle of bbox in xy view direction and with chosen bbox z position.
        /// </summary>
        public void SetDrawLineCaption(Boolean val)
        {
            this.m_bdrawLineCaption = val;
        }
        /// <summary>
        ///  GetLabel method
        /// </summary>
        public override String GetLabel()
        {
            return this.label;
        }


        /// <summary>
        ///   Hide labels parameter in property browser.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string LABEL
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }


        /// <summary>
        ///  Calculate polyline container's bbox
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox br = new EBoundingBox();

            CalcBoundingBox(ref br);

            return br;
        }


        /// <summary>
        ///  Update the bouning box values for all polylines contained in the container
        /// </summary>
        public void CalcBoundingBox(ref EBoundingBox boundingBox)
        {
            // Iterate over the child objects 
            foreach (Object entry in m_Children)
            {
                // Only OnlinePLine children count toward the box. Other children, such as
                // NaviPacObject, are ignored.
                if (entry is OnlinePLine)
                {
                    // Calculate polyline bbox
                    (entry as OnlinePLine).CalcBoundingBox(ref boundingBox);
                }
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add(new ToolStripSeparator());

            items.Add(new ToolStripMenuItem("Save to xyz file...", null, new EventHandler(this.OnSavePolylinesToFile)));
        }

        // Event Handler
        public void OnSavePolylinesToFile(Object sender, EventArgs e)
        {
            // Refuses an empty container before asking the user for a file name.
            if (this.m_Children.Count <= 0)
            {
                EMessageBox.Show("Unable to save xyz file as no polylines are available");
                return;
            }

            string fileName = EFile.saveFileDialog("XYZ Export (*.xyz)|*.xyz");
            // A null file name means the user cancelled the dialog, and nothing is written.
            if (fileName != null)
            {
                List<EVector3D> v3dList = new List<EVector3D>();

                // Iterate over the child objects 
                foreach (OnlinePLine entry in this.m_Children.OfType<OnlinePLine>())
                {
                    // Append polylines to v3dList vector list
                    entry.AppendPolyLineToList(ref v3dList);
                }

                // All lines are written into one file, one after another, with no break between
                // polylines.
                if (v3dList.Count > 0)
                {
                    // Save to xyz file
                    this.SaveXYZFile(fileName, v3dList);
                }
                else
                    EMessageBox.Show("Unable to save xyz file, no vertex points found in selected polylines");
            }
        }

        /// <summary>
        ///  Method saving the 3D points in the v3dList to an xyz file 
        ///  The x value and y value format are using '.' (dot) as the culture separator style
        /// </summary>
        private void SaveXYZFile(String fileName, List<EVector3D> v3dList)
        {
            // use "." as the numbers delimeters 
            CultureInfo ci = CultureInfo.InvariantCulture;
            // Errors are shown to the user and not rethrown, so callers never see a failed export.
            TextWriter w = null;
            try
            {
                // Open handle to the txt writer
                w = new StreamWriter(fileName);

                // Iterate over the 3D position in the list and save each line in the xyz file
                foreach (EVector3D element in v3dList)
                {
                    w.WriteLine(element.x.ToString(ci) + "," + element.y.ToString(ci) + "," + element.z.ToString(ci));
                }
            }
            catch (Exception ex)
            {
                EMessageBox.Show("Error exporting xyz file: " + fileName + " " + ex.Message);
            }
            finally
            {
                // Closing in finally releases the file handle even if a write fails partway.
                if (w != null)
                    w.Close();
            }
        }

        protected override Boolean IsSelected(ENMSelectable s)
        {
            return base.IsSelected(s);
        }

        [DisplayName("Line caption")]
        [Category("Display Settings")]
        [PropertyOrder(5)]
        [Description("Display caption for line")]
        public Boolean DisplayCaption
        {
            get { return m_displayCaption; }
            set
            {
                m_displayCaption = value;
                dirty = true;
            }
        }

        [DisplayName("Caption position")]
        [Category("Display Settings")]
        [PropertyOrder(6)]
        [Description("Vertical Caption position for line at center of boundingbox")]
        public OnlinePLine.LabelPositionPLine DisplayCaptionVerticalPosition
        {
            get { return m_DisplayCaptionVerticalPosition; }
            set
            {
                m_DisplayCaptionVerticalPosition = value;
                dirty = true;
            }
        }

        /// <summary>
        ///  If you select this property (true) then callouts will be labelled with types
        /// </summary>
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

                // Assigning displaysegmenttype flag to the child objects internally
                // object are using the settings in the parent objects 
                foreach (OnlinePLine entry in this.m_Children.OfType<OnlinePLine>())
                {
                    entry.SetDisplaySegmentType(m_bDisplaySegmentType);
                }

                dirty = true;
            }
        }

        [DisplayName("Segment label position")]
        [Category("Display Settings")]
        [PropertyOrder(11)]
        [Description("Vertical position for the line segment type lable at center of boundingbox")]
        public OnlinePLine.LabelPositionPLine DisplaySegmentLableVerticalPosition
        {
            get { return m_DisplaySegmentLableVerticalPosition; }
            set
            {
                m_DisplaySegmentLableVerticalPosition = value;

                // Assigning segmenttype position flag to the child objects internally
                // object are using the settings in the parent objects 
                foreach (OnlinePLine entry in this.m_Children.OfType<OnlinePLine>())
                {
                    entry.SetDisplaySegmentLableVerticalPosition(m_DisplaySegmentLableVerticalPosition);
                }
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

                // Assigning itemlables flag to the child objects internally
                // object are using the settings in the parent objects 
                foreach (OnlinePLine entry in this.m_Children.OfType<OnlinePLine>())
                {
                    entry.SetDisplayItemLables(m_bDisplayItemLables);
                }

                dirty = true;
            }
        }

        /// <summary>
        ///  Hide scaling factor parameter in property browser and set scaling to 10.0,
        ///  in order to make a bboximage being 10 times bigger than the selected polyline segment.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public double SelectScalingFactor
        {
            get { return this.m_dScalingFactor; }
        }

        /// <summary>
        ///   GetPolyline method
        ///   Return online polyline object instance from navipac scene based on input object id.
        /// </summary>
        public OnlinePLine GetPolyLine(String id)
        {
            OnlinePLine res = null;
            // The search runs on the UI thread through MF_Invoke, so it does not race with
            // AddPolyLine changing m_Children.
            GlobalSingleton.MF_Invoke(new MethodInvoker(() =>
            {
                // Run through the child instance
                foreach (SelroNor.ESelectable entry in this.m_Children)
                {
                    if (entry is OnlinePLine)
                    {
                        OnlinePLine polyLine = (OnlinePLine)entry; 
                        if (polyLine.id == id)
                        {
                            res = polyLine;
                            // This return leaves only the lambda. The result reaches the caller
                            // through the captured res.
                            return;
                        }
                    }
                }
            }
            ));
            // Returns null when no child has the given id.
            return res;
        }

        /// <summary>
        ///   GetNavipacObject method
        ///   Return navipac object instance from navipac scene based on input object id.
        /// </summary>
        public NaviPacObject GetNaviPacObject(String id)
        {
            NaviPacObject res = null;
            // Same UI-thread lookup as GetPolyLine, but it matches on m_sObj.
            GlobalSingleton.MF_Invoke(new MethodInvoker(() =>
                {
                    // Run through the child instance
                    foreach (SelroNor.ESelectable entry in this.m_Children)
                {
                    if (entry is NaviPacObject)
                    {
                        NaviPacObject npo = (NaviPacObject)entry; 
                        if (npo.m_sObj == id)
                        {
                            res = npo;
                            return;
                        }
                    }
                }
            }
            ));
            return res;
        }



        /// <summary>
        ///   Add a polyline to the polyline container.
        /// </summary>
        public void AddPolyLine(OnlinePLine polyLine)
        {
            // Added, sorted and refreshed on the UI thread, so the tree and drawing see a sorted
            // list.
            GlobalSingleton.MF_Invoke(new MethodInvoker(() =>
            {
                AddChild(polyLine);
                m_Children.Sort();
                Refresh(this);
            }
            ));
        }


        /// <summary>
        ///   Add a navipac object to the polyline container.
        /// </summary>
        public void AddNaviPacObject(NaviPacObject npo)
        {
            GlobalSingleton.MF_Invoke(new MethodInvoker(() =>
            {
                AddChild(npo);
                m_Children.Sort();
                Refresh(this);
            }
            ));
        }

        private void DrawLineCaption(GLParameters Glp)
        {
            if (!IsVisible())
                return;

            if (!DisplayCaption)
                return;
  
            // Decide the initial position of the lable or captions
            // center is default.
            OnlinePLine.LabelPositionPLine iDisplayLableCaptionPosition = m_DisplayCaptionVerticalPosition;

            // Need to calculate at what position to put the caption text according to the following formula:
            //
            //  1. First calculate the boundingbox for the online polyline object
            //  2. Calculate the target position in ENZ coordinates
            //  3. Based on chose initial position, calculate a new position in ENZ coordinates
            //  4. Move the position of the caption or label by:
            //      eGl.glTranslate(newPositionENZ.x - targetPositionENZ.x,newPositionENZ.y - targetPositionENZ.y,newPositionENZ.z - targetPositionENZ.z);

            EBoundingBox bbox = new EBoundingBox();

            // The box is the union of all polyline children, so the caption sits over the whole
            // group.
            CalcBoundingBox(ref bbox);

            EVector3D vTargetPositionENZ = Glp.Camera.TargetENZ_cm;
            EVector3D position = null;
            switch (iDisplayLableCaptionPosition)
            {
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
            // Moves the drawing to the caption's offset from the camera target, in centimetres.
            eGl.glTranslate(position.x - vTargetPositionENZ.x, position.y - vTargetPositionENZ.y, position.z - vTargetPositionENZ.z);

            if (LABEL != null)
            {
                Glp.DrawString(label, 2, 0);
            }

            eGl.PopMatrix();
        }

        public override void DrawGL(GLParameters Glp)
        {
            // The base draws the children first, and the container caption is drawn on top.
            base.DrawGL(Glp);

            if (m_bdrawLineCaption)
            {
                DrawLineCaption(Glp);
            }
        }


    } /// class OnlinePLineContainer : ENMSelectable

} /// namespace NaviModel
