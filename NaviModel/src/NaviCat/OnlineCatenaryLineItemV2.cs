/*
 * Extends the online catenary line item with physical properties (seabed friction, drag, weight in
 * air and in water), held in one OnlineItemProperties object that is created when first needed.
 * CopyTo fills that object only when the source is a CatenaryLineItemV2, converting tonnes to kg.
 * Serialize writes the object under "ItemProperties" and loads it back. GetDynamicGrid shows the
 * values as a read-only category only once the object exists, reading them through the protected
 * getters, which return NaN until then.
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
using System.Drawing.Drawing2D;

namespace NaviModel.NaviCat
{
    /// <summary>
    /// An attached item with physical properties, which are filled in from version 2 feed items or
    /// from saved settings.
    /// </summary>
    public class OnlineCatenaryLineItemV2 : OnlineCatenaryLineItem
    {
        //***************************************************************************
        //***************************************************************************
        protected OnlineItemProperties m_ItemProperties = null;

        //***************************************************************************
        //***************************************************************************
        public OnlineCatenaryLineItemV2()
        {
        }

        //***************************************************************************
        //***************************************************************************
        public OnlineCatenaryLineItemV2(string itemName) : base(itemName)
        {
        }

        //***************************************************************************
        //***************************************************************************
        public static new string s_GetTypeName() { return "ONLINECATENARYLINEITEMV2"; }
        //***************************************************************************
        //***************************************************************************
        public override string GetTypeName() { return s_GetTypeName(); }
       
       
        //***************************************************************************
        //***************************************************************************        
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The inherited rows are added first, so the physical category comes after them in the
            // grid.
            base.GetDynamicGrid(dgc);

            // Until a version 2 item or a loaded setting has created the properties, the category
            // is left out entirely rather than shown with NaN values.
            if (m_ItemProperties != null)
            {
                dgc.addCategory("Physical Properties");
                // As for the other rows, the second argument names the member the row reads. This
                // one reads "Name" and shows it under the label "Type".
                dgc.addString("Type", "Name", "Type and name for catenary item.").setReadOnly(true); ;
                // These string names match the protected properties below, which the rows read. A
                // rename must change both places, or the row loses its source.
                dgc.addDouble("Seabed Friction Coefficient", "SeabedFrictionCoefficient", "", 1.0d, 4, "Cable seabed friction coefficient.").setReadOnly(true); ;
                dgc.addDouble("Drag Coefficient", "DragCoefficient", "", 1.0d, 2, "Object drag coefficient.").setReadOnly(true); ;
                // The unit is kg because the property returns the value already converted from the
                // feed's tonnes.
                dgc.addDouble("Weight in Air", "WeightInAir", "kg", 1.0d, 2, "Object weight in air [kg].").setReadOnly(true); ;
                // Weight in water can be negative, which means uplift.
                dgc.addDouble("Weight in Water", "WeightInWater", "kg", 1.0d, 2, "Object weight in water. Negative values indicate uplift [kg].").setReadOnly(true); ;

            }
        }
        //***************************************************************************
        //***************************************************************************
        protected double SeabedFrictionCoefficient
        {
            // All property getters return NaN until the first version 2 feed item arrives or the
            // settings are loaded.
            get
            {
                if (m_ItemProperties == null)
                {
                    return double.NaN;
                }
                return m_ItemProperties.SeabedFrictionCoefficient;
            }
        }
        //***************************************************************************
        //***************************************************************************
        protected double DragCoefficient
        {
            get
            {
                if (m_ItemProperties == null)
                {
                    return double.NaN;
                }
                return m_ItemProperties.DragCoefficient;
            }
        }
       
        //***************************************************************************
        //***************************************************************************
        protected double WeightInAir
        {
            get
            {
                if (m_ItemProperties == null)
                {
                    return double.NaN;
                }
                // Returns the stored kg value, not the feed's tonnes.
                return m_ItemProperties.WeightInAir_kg;
            }
        }
        //***************************************************************************
        //***************************************************************************
        protected double WeightInWater
        {
            get
            {
                if (m_ItemProperties == null)
                {
                    return double.NaN;
                }
                return m_ItemProperties.WeightInWater_kg;
            }
        }

        //***************************************************************************
        //***************************************************************************
        public override void CopyTo(CatenaryLineItem src)
        {
            // The base copy always runs first. Properties change only for version 2 items, so a
            // version 1 item leaves the earlier values in place.
            base.CopyTo(src);

            // The "as" cast gives null for any item that is not a CatenaryLineItemV2, so only
            // version 2 sources reach the property update.
            CatenaryLineItemV2 srcV2 = src as CatenaryLineItemV2;
            if (srcV2 != null)
            {
                //Verison 2 of line items, including more properties
                ProcessCatenaryLineItemV2(srcV2);
            }            
        }
        //***************************************************************************
        //***************************************************************************
        private void ProcessCatenaryLineItemV2(CatenaryLineItemV2 src)
        {
            // The object is created on the first version 2 item and reused after that. All four
            // values are overwritten on every call, so none keeps a value from an earlier item.
            if (m_ItemProperties == null)
            {
                m_ItemProperties = new OnlineItemProperties();
            }

            m_ItemProperties.SeabedFrictionCoefficient = src.SeabedFrictionCoefficient;
            m_ItemProperties.DragCoefficient           = src.DragCoefficient;
            // Tonnes are converted to kg, for example 1.2 t becomes 1200 kg.
            m_ItemProperties.WeightInAir_kg            = src.WeightInAirTon * 1000.0d;
            // The same conversion applies to a negative value, so -0.3 t of uplift is stored as
            // -300 kg.
            m_ItemProperties.WeightInWater_kg          = src.WeightInWaterTon * 1000.0d;
        }

        //*****************************************************************************************
        //*****************************************************************************************
        public override void Serialize(ESerializer ser)
        {
            //Serialize common parameters
            base.Serialize(ser);

            // Loading and saving use the same key, "ItemProperties", so a saved item reads its
            // properties back.
            if (ser.IsLoading())
            {
                //Load item properties
                OnlineItemProperties props = new OnlineItemProperties();
                // A new instance replaces the current one on every load, whether or not the file
                // held any item properties.
                ser.SerializeClass(props, "ItemProperties");
                // After a load the field is never null. The grid then shows the category, and the
                // getters return the loaded values instead of NaN.
                m_ItemProperties = props;
            }
            // Writes whatever the field holds at save time. That is the most recent feed or loaded
            // values.
            if (ser.IsSaving())
            {
                //Save item properties
                ser.SerializeClass(m_ItemProperties, "ItemProperties");
            }
        }
    }
}
