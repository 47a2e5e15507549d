/*
 * Renders one catenary line item as a model object placed from a CatenaryLineItem source,
 * optionally with a straight pennant line from the item's raw position to its drawn, offset
 * position. CopyTo is the entry point: it copies name, position, size, color and type, and for
 * cable-parameter items decides whether the pennant line is shown. DrawGL then draws the base
 * object and, when that flag is set, the prepared polyline. GetTextInformation builds the
 * on-screen label from the name, position and depth flags. Delete, move, live data and motion data
 * are switched off for these items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using NaviModel;
using NaviModel.NaviCat;
using NaviModel.SafetyZones;

using Alvetro.NaviCat;
using Alvetro.NaviCat.Online;

using System.Drawing;
using System.Drawing.Drawing2D;


namespace NaviModel.NaviCat
{
    public class OnlineCatenaryLineItem : ENCSelectableItem                                                   
    {
        /// <summary>
        /// Set only by CopyTo for CableParameters items and read by DrawGL on each draw; for other
        /// item types CopyTo leaves it at its previous value.
        /// </summary>
        private bool m_bDoDrawPennantLine = false;
        private bool m_bDisplayItemLabel = false;

        /// <summary>
        /// Item dimensions in meters as copied from the source; CalcBoundingBox pairs x with
        /// easting, y with northing and z with depth.
        /// </summary>
        public Alvetro.Common.MGeometry.EVector3D size_m = new EVector3D(0, 0, 0);
        public CatenaryItemTypes itemType = CatenaryItemTypes.Model;
        public Color itemColor = Color.Empty;

        private EPolyline3D m_Polyline = new EPolyline3D();
        /// <summary>
        /// Holds the pennant start and end points. CopyTo overwrites entries 0 and 1 in place, so
        /// the list must always keep at least two entries.
        /// </summary>
        public List<EVector3D> m_VertesPoints = new List<EVector3D>();  //pennant/vertices vector list

        //********************************************************************************************************
        //********************************************************************************************************
        //********************************************************************************************************
        #region external code by navicat

        //***************************************************************************
        public OnlineCatenaryLineItem() : base("LineItem") 
        {
            // Seeds both pennant endpoints so CopyTo can index them without growing the list.
            m_VertesPoints.Add(new EVector3D());
            m_VertesPoints.Add(new EVector3D());
        }
        
        //***************************************************************************
        public OnlineCatenaryLineItem(string itemName) : base(itemName)
        {
            m_VertesPoints.Add(new EVector3D());
            m_VertesPoints.Add(new EVector3D());
        }

        //***************************************************************************
        public static string s_GetTypeName() { return "ONLINECATENARYLINEITEM"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        //***************************************************************************
        //***************************************************************************        
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        
            dgc.addCategory("Display Settings");
            // Adds an editable row for the DisplayItemLabel property, which switches the name part
            // of GetTextInformation on or off.
            dgc.add("Item lables", "DisplayItemLabel").setDescription("Display item lables for the individual line segments");
        }

        //***************************************************************************
        //***************************************************************************
        public override bool HasContextMenuItemDelete()
        {
            return false; // No delete of individual line items
        }

        //***************************************************************************
        //***************************************************************************
        public override bool HasContextMenuItemMoveDown()
        {
            return false; // No move of individual line items
        }

        //***************************************************************************
        //***************************************************************************
        public override bool HasContextMenuItemMoveUp()
        {
            return false; // No move of individual line items
        }


        //***************************************************************************
        //***************************************************************************
        public override bool HasLiveDataSupport()
        {
            return false;
        }

        //***************************************************************************
        protected override bool HasMotionDataSupport()
        {
            return false;
        }

        //***************************************************************************
        //***************************************************************************
        public override void DrawGL(GLParameters Glp)
        {
            // The base object is drawn first and the pennant line on top of it, using the polyline
            // that CopyTo prepared.
            base.DrawGL(Glp);
            if (m_bDoDrawPennantLine)
            {
                m_Polyline.DrawGL(Glp);
            }
        }
        #endregion        
       
        //***************************************************************************
        //***************************************************************************
      
        public virtual void CopyTo(CatenaryLineItem src)
        {
            // Copies the source item into this display item. Nothing here reads the source later,
            // so it must be called again whenever the source changes.
            EModel.Name = src.Name;

            // The drawn position is the source position plus its draw offset in meters, with index
            // 0 as northing, 1 as easting and 2 as vertical depth; each value is multiplied by 100
            // because SetPositionEND_cm takes centimeters. For example, position (10, 20, 5) with
            // offset (0, 0, -3) gives 1000, 2000 and 200 cm.
            double northing = (src.position_m[0] + src.drawOffset_m[0]);
            double easting = (src.position_m[1] + src.drawOffset_m[1]);
            double verticaldepth = (src.position_m[2] + src.drawOffset_m[2]);
            this.SetPositionEND_cm(northing * 100.0d, easting * 100.0d, verticaldepth * 100.0d);

            // When m_Object is null, only size_m keeps the dimensions; source size index 0 becomes
            // length, 1 height and 2 width, each in centimeters.
            if (m_Object != null)
            {
                m_Object.SetLength(src.size_m[0] * 100.0d);
                m_Object.SetHeight(src.size_m[1] * 100.0d);
                m_Object.SetWidth(src.size_m[2] * 100.0d);
            }

            size_m.set(new EVector3D(src.size_m));
            itemColor = src.Color;
            itemType = src.type;

            // Only cable-parameter items can get a pennant line, and only when the vertical draw
            // offset is larger in magnitude than the item height size_m[1]. For example, an offset
            // of -5 m with a height of 2 m shows the line, while -1.5 m hides it.
            if (itemType == CatenaryItemTypes.CableParameters)
            {
                if (Math.Abs(src.drawOffset_m[2]) > src.size_m[1])
                {
                    // Endpoint 0 is the raw source position and endpoint 1 the offset position the
                    // item is drawn at; both stay in meters.
                    m_VertesPoints[0].set(new EVector3D(src.position_m));
                    m_VertesPoints[1].set(new EVector3D(src.position_m[0] + src.drawOffset_m[0], src.position_m[1] + src.drawOffset_m[1], src.position_m[2] + src.drawOffset_m[2]));

                    m_Polyline.SetColor(this.itemColor);
                    m_Polyline.SetPoints(m_VertesPoints,1.0d);
                    m_bDoDrawPennantLine = true;
                }
                else
                {
                    m_bDoDrawPennantLine = false;
                }
            }
        }
        //***************************************************************************
        //***************************************************************************
        
        public bool DisplayItemLabel
        {
            get { return m_bDisplayItemLabel; }
            set { m_bDisplayItemLabel = value; }
        }

        //***************************************************************************
        //***************************************************************************
        public override EBoundingBox GetBoundingBox() 
        {
            // Returns the base box unchanged; CalcBoundingBox below is not used here.
            return base.GetBoundingBox();
        }

        //***************************************************************************
        //***************************************************************************
        protected override string GetTextInformation(GLParameters Glp)
        {
            // Adds the name when item labels are on, then northing and easting, then depth, each
            // according to its flag. When the name is off but position is on, the text begins with
            // a newline.
            string text = string.Empty;

            if (m_bDisplayItemLabel)
            {
                text += EModel.Name;
            }
            if (m_bDrawPosition)
            {
                string easting = EUtil.FormatWithXYUnit(Easting, true);
                string northing = EUtil.FormatWithXYUnit(Northing, true);
                
                text += "\nN " + northing;
                text += "\nE " + easting;
            }
            if (m_bDrawDepth)
            {
                string Depthtext = EUtil.FormatWithZUnit(Depth);
                text += "\nDEPTH " + Depthtext;
            }
            return text;
                        
        }

        //***************************************************************************
        //***************************************************************************        
        public void CalcBoundingBox(ref EBoundingBox boundingBox)
        {
            // Half of each dimension is converted to centimeters, so the box is centered on the
            // item. For example, a size_m.x of 2 m with an easting of 10 gives an Xhalf of 100 and
            // an x range from 900 to 1100.
            double Xhalf = this.size_m.x * 100.0d / 2;
            double Yhalf = this.size_m.y * 100.0d / 2;
            double Zhalf = this.size_m.z * 100.0d / 2;

            double xmin = this.Easting * 100.0d - Xhalf;
            double ymin = this.Northing * 100.0d - Yhalf;
            double zmin = this.Depth * 100.0d - Zhalf;

            double xmax = this.Easting * 100.0d + Xhalf;
            double ymax = this.Northing * 100.0d + Yhalf;
            double zmax = this.Depth * 100.0d + Zhalf;

            // Only widens the box it is given and never resets it, so the caller must pass an
            // empty box or one that already holds other items.
            if (xmax > boundingBox.xmax) boundingBox.xmax = xmax;
            if (xmin < boundingBox.xmin) boundingBox.xmin = xmin;
            if (ymax > boundingBox.ymax) boundingBox.ymax = ymax;
            if (ymin < boundingBox.ymin) boundingBox.ymin = ymin;
            if (zmax > boundingBox.zmax) boundingBox.zmax = zmax;
            if (zmin < boundingBox.zmin) boundingBox.zmin = zmin;
        }

        //*****************************************************************************************
        //*****************************************************************************************
        public override void Serialize(ESerializer ser)
        {
            //Serialize common parameters
            base.Serialize(ser);

            // Only the label flag is stored beyond the base data; the pennant state returns with
            // the next CopyTo.
            ser.SerializeBool(ref m_bDisplayItemLabel, "DisplayItemLabel", true);            
        }
    }
}
