/*
 * Holds the profile's display flags and colors. The boolean flags start from values remembered
 * under Recent keys; the cut line and plane properties write back on every set, and the menu
 * handlers store the other flags under the same keys they are read from.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using CaltaTec;
using static Alvetro.Utils.GlobalUnitScheme;
using System.Drawing;

namespace NaviModel
{
    partial class EProfile
    {
        DirtyCheck profilePathDirty = new DirtyCheck();
        /// <summary>
        /// Shows or hides the cursor line (drawn in 2d and in the plane).
        /// </summary>
        public bool m_bDrawCursorLine = Recent.getBool("DrawCursorLine", true);

        /// <summary>
        /// Draw Cut Line us
        /// </summary>
        public bool m_bDrawCutLine 
        {
            get { return m_bDrawCutLine_; }
            set 
            {
                m_bDrawCutLine_ = value;
                Recent.setBool( "DrawCrossProfileCutline", value );
            }
        }
        public bool m_bDrawProfilePlane
        {
            get { return m_bDrawProfilePlane_; }
            set
            {
                m_bDrawProfilePlane_ = value;
                Recent.setBool("DrawCrossProfilePlane", value);
            }
        }

        /// <summary>
        /// Draw grid lines in profile
        /// </summary>
        public bool m_bDrawGrid = Recent.getBool("DrawCrossProfileGrid", true);
        public bool m_bDrawLegend = Recent.getBool("DrawCrossProfileLegend", true);
        public bool m_drawDeleted = Recent.getBool("DrawCrossProfileDeleted", true);
        protected bool m_bDrawProfileNameOn3DProfile;

        public bool m_bDrawCutLine_ = Recent.getBool("DrawCrossProfileCutline", true);
        public bool m_bDrawProfilePlane_ = Recent.getBool("DrawCrossProfilePlane", true);
        /// <summary>
        /// Color.Empty means no user choice, so drawProfileWindow keeps the skin colors for grid
        /// and background.
        /// </summary>
        public Color m_GridColor = Color.Empty;
        public Color m_BackGroundColor = Color.Empty;
        public Color m_MeasureToolTextColor = Color.Yellow;

        protected bool m_bShowThicknessProperty = true;
    }
}
