using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using CaltaTec;
using SelroNor;

namespace NaviModel.Live_Data
{
    /// <summary>
    /// Base of the live distance nodes (to another object, a line, a surface, the mouse cursor):
    /// the From object (and the To object where shown), the drawing settings and the last result.
    /// </summary>
    public abstract class LiveDistanceProviderBase : ENMSelectable
    {
        protected NMReference<E3DLink> FromRef = new NMReference<E3DLink>();
        protected NMReference<E3DLink> ToRef = new NMReference<E3DLink>();

        /// <summary>False where the To end is not an object (a line, a surface, the cursor).</summary>
        protected bool showTo = true;

        protected LiveDistanceSettings _liveDistanceSettings = new LiveDistanceSettings();

        public E3DLink From => FromRef?.Target;
        public E3DLink To => ToRef?.Target;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Reference");
            dgc.addReference("From", FromRef, "The object the distance is measured from");
            if (showTo)
                dgc.addReference("To", ToRef, "The object the distance is measured to");
            dgc.addClass(_liveDistanceSettings);
            base.GetDynamicGrid(dgc);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(FromRef, "From");
            if (showTo)
                ser.SerializeReference(ToRef, "To");
            _liveDistanceSettings.Serialize(ser);
        }
    }

    /// <summary>Range and grid bearing between two positions, as last calculated.</summary>
    public class LiveDistanceResult
    {
        public double Range2D_m;
        public double Range3D_m;
        public double GridBearing_deg;
    }

    /// <summary>How a distance is drawn (colour, line width and stipple, annotation) and its last result.</summary>
    public class LiveDistanceSettings : dynamicGridContent.IPropertyHost
    {
        public LiveDistanceResult liveDistanceResult = new LiveDistanceResult();

        private Color _color = Color.AliceBlue;
        private int m_DisplayLineWidth = 1;
        private int m_DisplayLineStyle = 0xFFFF;
        private bool showAnnotation = true;

        public Color Color => _color;
        public int LineWidth => m_DisplayLineWidth;
        public int LineStyle => m_DisplayLineStyle;
        public bool ShowAnnotation => showAnnotation;

        /// <summary>The 16-bit line stipple pattern as text: each 1 bit is '-', each 0 bit a space.</summary>
        public string TrackStyle
        {
            get { return Convert.ToString(m_DisplayLineStyle, 2).Replace("1", "-").Replace("0", " "); }
            set { m_DisplayLineStyle = Convert.ToInt32(value.Replace("-", "1").Replace(" ", "0"), 2); }
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Display");
            dgc.addList("Track Style", nameof(TrackStyle), NaviModel.Runline.NMRunline.GetTrackStyles(), "Style to draw the track with");
            dgc.addInt("Track Width", nameof(m_DisplayLineWidth), string.Empty, 1, "Width of track line");
            dgc.addColor("Color", nameof(_color), "Color of the distance line");
            dgc.addBool("Show Annotation", nameof(showAnnotation), "Toggle Annotation on and off");
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeInt(ref m_DisplayLineStyle, "m_DisplayLineStyle", m_DisplayLineStyle);
            ser.SerializeColor(ref _color, "_color", _color);
            ser.SerializeInt(ref m_DisplayLineWidth, "m_DisplayLineWidth", m_DisplayLineWidth);
            ser.SerializeBool(ref showAnnotation, "ShowAnnotation", true);
        }
    }
}
