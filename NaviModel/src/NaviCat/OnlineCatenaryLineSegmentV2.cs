/*
 * Extends the online catenary line segment with physical cable properties, held in one
 * OnlineSegmentProperties object that is created when first needed. processSegment fills that
 * object when the feed delivers a CatenaryLineSegmentV2, converting tonnes to kg. Serialize also
 * saves the segment's name, colour, diameter, and its lists of points, labels and metadata,
 * followed by the properties. Loading marks the segment dirty. GetDynamicGrid adds a read-only
 * physical category only once properties exist, reading the values through protected getters that
 * return NaN before then.
 */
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
    /// <summary>
    /// A cable segment with physical cable properties, which are filled in from version 2 feed
    /// segments or from saved settings.
    /// </summary>
    public class OnlineCatenaryLineSegmentV2 : OnlineCatenaryLineSegment
    {
        //***************************************************************************
        //***************************************************************************
        protected OnlineSegmentProperties m_SegmentProperties = null;

        //***************************************************************************
        //***************************************************************************
        public OnlineCatenaryLineSegmentV2()
        {
        }

        //***************************************************************************
        //***************************************************************************
        public OnlineCatenaryLineSegmentV2(string name) : base(name) 
        {
        }
        //***************************************************************************
        //***************************************************************************
        public static new string s_GetTypeName() { return "CATENARYLINESEGMENTV2"; }
        //***************************************************************************
        //***************************************************************************
        public override string GetTypeName() { return s_GetTypeName(); }

        //***************************************************************************
        //***************************************************************************
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The inherited rows come first, so the physical category is listed after them.
            base.GetDynamicGrid(dgc);

            // The category is left out until version 2 data or a load has created the properties.
            if (m_SegmentProperties != null)
            {
                dgc.addCategory("Physical Properties");
                // This binds to the field 'name' by reflection. The read-only flag is set on top
                // of each entry.
                dgc.addString("Name", "name", " Cable name").setReadOnly(true); ;
                // Unlike the other rows, this one receives the diameter value itself rather than a
                // member name. It shows diameter_m as it was when the grid was built.
                dgc.addDoubleReadOnly("Diameter", diameter_m, "m", 1.0d, "Cable diameter. Note: the diameter might be scaled according to the global scaling parametres defined in NaviCat Options.").setReadOnly(true); ;
                // The string names on these rows match the protected properties below. Renaming
                // either side breaks the row.
                dgc.addDouble("Seabed Friction Coefficient", "SeabedFrictionCoefficient", "", 1.0d, 4, "Cable seabed friction coefficient.").setReadOnly(true); ;
                // Shown in kg because BreakLoad returns the converted value, not the feed's
                // tonnes.
                dgc.addDouble("Break Load", "BreakLoad", "kg", 1.0d, 2, "Cable break load [kg].").setReadOnly(true); ;
                dgc.addDouble("Drag Coefficient", "DragCoefficient", "", 1.0d, 2, "Cable drag Coefficient.").setReadOnly(true); ;
                // The label keeps the property name "ElongationPct" as it stands.
                dgc.addDouble("ElongationPct", "ElongationPct", "%", 1.0d, 2, "Elongation, cable stretch given in percent [%].").setReadOnly(true); ;
                // Both weights are per metre of cable, in kg/m after conversion.
                dgc.addDouble("Weight in Air", "WeightInAir", "kg/m", 1.0d, 2, "Cable weight in air [kg/m].").setReadOnly(true); ;
                dgc.addDouble("Weight in Water", "WeightInWater", "kg/m", 1.0d, 2, "Cable weight in water [kg/m].").setReadOnly(true); ;
            }
        }
        //***************************************************************************
        //***************************************************************************
        protected double SeabedFrictionCoefficient
        {
            // All property getters return NaN until the first version 2 feed data arrives or the
            // settings are loaded.
            get 
            {
                if (m_SegmentProperties == null)
                {
                    return double.NaN; 
                }
                return m_SegmentProperties.SeabedFrictionCoefficient; 
            }
        } 
        //***************************************************************************
        //***************************************************************************
        protected double BreakLoad
        {
            get 
            { 
                if (m_SegmentProperties == null)
                {
                    return double.NaN; 
                }
                // Returns the break load already converted to kg.
                return m_SegmentProperties.BreakLoad_kg; 
            }
        } 
        //***************************************************************************
        //***************************************************************************
        protected double DragCoefficient
        {
            get 
            { 
                if (m_SegmentProperties == null)
                {
                    return double.NaN; 
                }
                return m_SegmentProperties.DragCoefficient; 
            }
        } 
        //***************************************************************************
        //***************************************************************************
        protected double ElongationPct
        {
            get 
            { 
                if (m_SegmentProperties == null)
                {
                    return double.NaN; 
                }
                return m_SegmentProperties.ElongationPct; 
            }
        } 
        //***************************************************************************
        //***************************************************************************
        protected double WeightInAir
        {
            get 
            { 
                if (m_SegmentProperties == null)
                {
                    return double.NaN; 
                }
                // Returns kg per metre, converted from the feed's tonnes per metre.
                return m_SegmentProperties.WeightInAir_kg; 
            }
        } 
        //***************************************************************************
        //***************************************************************************
        protected double WeightInWater
        {
            get 
            { 
                if (m_SegmentProperties == null)
                {
                    return double.NaN; 
                }
                return m_SegmentProperties.WeightInWater_kg; 
            }
        }

        //***************************************************************************
        //***************************************************************************
        internal override void processSegment(CatenaryLineSegment seg)
        {
            // The base update runs first. If the base call returns early because of re-entry or
            // bad data, the properties below are still updated.
            base.processSegment(seg);

            // The "as" cast gives null for a version 1 segment. Such a segment updates only
            // through the base class and keeps any earlier physical properties.
            CatenaryLineSegmentV2 segV2 = seg as CatenaryLineSegmentV2;
            if (segV2 != null)
            {
                //Verison 2 of line segment, including more properties
                ProcessCatenaryLineSegmentV2(segV2);
            }
        }

        //***************************************************************************
        //***************************************************************************
        private void ProcessCatenaryLineSegmentV2(CatenaryLineSegmentV2 seg)
        {
            // The object is created on the first version 2 segment and then reused. Every field is
            // overwritten on each call.
            if(m_SegmentProperties == null)
            {
                m_SegmentProperties = new OnlineSegmentProperties();
            }

            m_SegmentProperties.SeabedFrictionCoefficient = seg.SeabedFrictionCoefficient;
            m_SegmentProperties.DragCoefficient           = seg.DragCoefficient;
            // The feed sends tonnes, which are stored as kg, for example 0.05 t/m becomes 50 kg/m.
            m_SegmentProperties.WeightInAir_kg            = seg.WeightInAirTpm * 1000.0d;
            m_SegmentProperties.WeightInWater_kg          = seg.WeightInWaterTpm * 1000.0d;
            // Break load uses the same factor, so 12.5 t is stored as 12500 kg.
            m_SegmentProperties.BreakLoad_kg              = seg.BreakLoadTon * 1000.0d;
            // Elongation is already a percentage and is copied unchanged.
            m_SegmentProperties.ElongationPct             = seg.ElongationPct;
        }

        //*****************************************************************************************
        //*****************************************************************************************
        public override void Serialize(ESerializer ser)
        {
            //Serialize common parameters
            base.Serialize(ser);

            // Geometry is saved only in version 2. On loading, the stored vertices replace v and
            // dirty triggers a rebuild on the next timer tick.
            ser.SerializeString(ref name, "SegmentType", string.Empty);
            // Each call reads or writes depending on the serializer's mode, so one key name serves
            // both directions. The last argument is the default given for the entry, for example
            // Color.Blue or 0.075 m.
            ser.SerializeColor(ref color, "SegmentColor", System.Drawing.Color.Blue);
            ser.SerializeDouble(ref diameter_m, "SegmentDiameter", 0.075d);
            // The three lists are saved separately. They must all be loaded together so that they
            // stay the same length.
            ser.SerializeListBinary<EVector3D>(ref v, "ListOfPoints");
            // Labels and metadata are stored as strings, one per point in v.
            ser.SerializeListBinary<string>(ref vLabelList, "ListOfLabels");
            ser.SerializeListBinary<string>(ref vMetaList, "ListOfMetaData");

            // A new object replaces the current properties on every load, as in the item class.
            if (ser.IsLoading())
            {
                //Load cable properties
                OnlineSegmentProperties properties = new OnlineSegmentProperties();
                ser.SerializeClass(properties, "SegmentProperties");
                m_SegmentProperties = properties;
                dirty = true;
            }
            // Saves the same "SegmentProperties" key that loading reads.
            if (ser.IsSaving())
            {
                //Save cable properties
                ser.SerializeClass(m_SegmentProperties, "SegmentProperties");
            }
        }
    }
}
