/*
 * Holds the display settings of the 3D map view: visibility flags for screen overlays and hover
 * tooltips, atmosphere and background colour, clipping, raw point display and detail level. Values
 * come from three sources: field initializers, the Recent store read by the constructor through
 * loadRecent, and the ESerializer pass in Serialize. Property setters and the grid change hooks
 * write back to Recent under keys made by getrecentname. GetDynamicGrid builds the settings panel
 * by field name, and the private wrappers read those same fields by reflection to persist edits.
 * SaveOverlayState, DisableOverlay and RestoreOverlayState work as a trio that strips overlays for
 * a while and then puts them back from a queue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec.Shaders;
using static CaltaTec.EStaticParameters;

namespace CaltaTec
{
    /// <summary>
    /// Settings object created per GLParameters instance. Most fields are public so the dynamic
    /// grid can bind to them by name, so renaming a field changes both its grid binding and, for
    /// persisted ones, its Recent key.
    /// </summary>
    public class EStaticParameters
    {
        /// <summary>
        /// Reference to the application that contains the parameter settings.
        /// </summary>
        private GLParameters glp;

        //fog mode
        public efog EnvironmentType = efog.Sky;
        //fog color
        public efogcolor FogColorType = efogcolor.Green;

        //do we snap to pipes
        public bool m_bSnapPipe = false;
        //do we automatically move forward when digitizing pipes
        public bool m_bAutoForwardPipeDigitizing = false;

        //do we want to fill the secondary info ?
        public bool m_bFillSecondary = false;
        //do we want to do smooth point in 3D
        public bool m_bPointSmooth = false;

        //do we want to draw the tooltips menu
        public bool m_bDrawToolMessage = true;

        //do we want to draw the border box
        private bool m_bDrawBoundingBox = Recent.getBool("DrawBoundingBox", false);

        //do we want to draw a triangle grid
        public bool m_bDrawTriangleGrid = false;

        //turn on linear filtering for textures
        //if false, linear filtering turned off
        //if true it is on.
        public bool m_bLinearFiltering = true;

        //max node size in pixels
        public double m_dMaxNodeSize_px = 256;

        //if clipping
        public EVector3D ClippingPlaneNormal;
        /// <summary>
        /// Thickness used for clipping, in metres. The grid edits it with a Z unit, and Serialize
        /// stores it as "ClippingPlaneThickness" with default 1.
        /// </summary>
        public double ClippingPlaneThichness_m = 1.0;

        //do we want to draw a grid in the center of the screen
        public bool m_bDrawProfileGrid = false;
        //the size of the grid
        public double profileGridSize = 0.7;

        /// <summary>
        /// Do we draw a grid delimiting 25 m2 squares at the user-defined depth.
        /// </summary>
        public bool m_bDrawSurfaceGrid = false;

        //showboxmode
        public BoxMode DrawBoxMode = BoxMode.NONE;
        
        //where would the user like the surface grid to be fixed ? 
        public DepthMode surfaceGridMode = DepthMode.FollowTarget;
        //if surfacegrid is followtarget then
        public double m_dSurfaceGridDepth_cm = 0.0;

        //do we draw the water surface
        private bool m_bDrawWaterSurface = false;
        //transparency
        public double m_dWaterSurfaceTranparency_pct = 30;
        //depth of the water surface
        public double m_dWaterSurfaceDepth_cm = 0.0;

        //do we edit runline profile
        public bool m_bEditRunline = false;
        //do we want to draw target in the display ?
        public bool m_bDrawTarget = true;
        //do we want to draw north arrow
        public bool m_bDrawNorthArrow = true;
        //do we want to draw target location
        public bool m_bDrawTargetLocation = true;
        //do we want to draw legend in the display ?
        public bool m_bDrawLegend = true;
        //do we want to draw palette in the display ?
        public bool m_bDrawPalette = true;
        //do we want to display the scalebar
        public bool m_bDrawScalebar = true;
        //do we want to include geodetic coordinates in legend
        public bool m_bGeodesyInTitle = true;

        //draw screen overlays(overriden by individual)
        public bool m_bDrawScreenOverlays = true;

        /// <summary>
        /// Each of these getters ANDs the master switch m_bDrawScreenOverlays with the item's own
        /// flag, so the master hides all six without losing the individual choices. For example,
        /// master false and m_bDrawLegend true gives DrawLegend false, and switching the master
        /// back on shows the legend again.
        /// </summary>
        public bool DrawNorthArrow => m_bDrawScreenOverlays && m_bDrawNorthArrow;
        public bool DrawTarget => m_bDrawScreenOverlays && m_bDrawTarget;
        public bool DrawTargetLocation => m_bDrawScreenOverlays && m_bDrawTargetLocation;
        public bool DrawLegend => m_bDrawScreenOverlays && m_bDrawLegend;
        public bool DrawPalette => m_bDrawScreenOverlays && m_bDrawPalette;
        public bool DrawScalebar => m_bDrawScreenOverlays && m_bDrawScalebar;

        /// <summary>
        /// Toggled only from the Graphics section of the grid. Neither flag is read from Recent or
        /// written by Serialize in this class.
        /// </summary>
        public bool m_bDTMVerticalSplit = false;
        public bool m_bDTMSimplifiedMesh = false;

        /// <summary>
        /// Master switch for hover tooltips, which every Draw...Overlay getter below ANDs with its
        /// own flag. Serialize stores it as "DrawHoverInformation", and grid edits reach Recent
        /// through into.
        /// </summary>
        public bool m_bDrawHoverInformation = false;
        /// <summary>
        /// The private per-item hover flags are visible outside only through their ANDed getters.
        /// loadRecent and the reflection wrappers read and write them by field name.
        /// </summary>
        private bool m_bDrawPipeOverlay = true;
        public bool DrawPipeOverlay => m_bDrawHoverInformation && m_bDrawPipeOverlay;
        private bool m_bDrawFlagOverlay = true;
        public bool DrawFlagOverlay => m_bDrawHoverInformation && m_bDrawFlagOverlay;
        private bool m_bDrawPipeTrackerOverlay = true;
        public bool DrawPipeTrackerOverlay => m_bDrawHoverInformation && m_bDrawPipeTrackerOverlay;
        private bool m_bDrawTrackOverlay = true;
        public bool DrawTrackOverlay => m_bDrawHoverInformation && m_bDrawTrackOverlay;
        /// <summary>
        /// Unlike their neighbours these two flags are public, so callers can read the raw value
        /// without the master switch applied.
        /// </summary>
        public bool m_bDrawDtmCellOverlay = false;
        public bool m_bDrawWellPathOverlay = true;
        public bool DrawDtmCellOverlay => m_bDrawHoverInformation && m_bDrawDtmCellOverlay;
        public bool DrawWellPathOverlay => m_bDrawHoverInformation && m_bDrawWellPathOverlay;
        private bool m_bDrawShapeOverlay = true;
        public bool DrawShapeOverlay => m_bDrawHoverInformation && m_bDrawShapeOverlay;
        private bool m_bDrawDigitizingRangeBearing = false;
        public bool DrawDigitizingRangeBearing => m_bDrawHoverInformation && m_bDrawDigitizingRangeBearing;
        private bool m_bDrawSBIOverlay = true;
        public bool DrawSBIOverlay => m_bDrawHoverInformation && m_bDrawSBIOverlay;

        //given in pixels, the number of pixels the 3D target should be for a given target image
        public double TargetSize_px => 100;

        /// <summary>
        /// Unlike the other overlay getters, this one ignores m_bDrawScreenOverlays.
        /// </summary>
        public bool GeodesyInTitle => m_bGeodesyInTitle;

        //if get local zoom in 3D or not
        public bool localzoom3D = false;

        //background color
        public System.Drawing.Color m_BackgroundColor = System.Drawing.Color.FromArgb(10,20,30);

        //clipping mode
        public ClippingModes ClippingMode = ClippingModes.None;

        //do we draw an outline around the selected object ?
        public bool selectedOutline = false;

        //the detail in the view

        public DetailLevel Detail = DetailLevel.high;

        //draw raw points
        public bool m_bDrawRawPoints = false;
        //show raw points scan
        public bool m_bShowRawPointsScan = false;
        //show raw points box
        public bool m_bShowRawPointsBoxes = false;

        //how thick the points should be drawn with
        public double m_dRawPointsCubeSize_px = 4;

        //should good points be drawn
        public bool m_bShowGoodPoints = true;
        //should rejected points be drawn
        public bool m_bShowDeletedPoints = true;
        //do we show the raw statistics ?
        public bool m_bShowRawStatistics = true;
        //total window diameter the mouse shows of raw points
        public double m_dRawPointsWindowDiameterx_m = 10.0;
        //should rejected dots be drawn in a different color ?
        public Color m_DeletedPointsColor = Recent.getColor("ColorRejectedPoints", Color.FromArgb(255, 0, 0));
        public Color m_FilteredPointsColor = Recent.getColor("FilteredPointsColor", Color.FromArgb(0, 0, 255));
        //what mode should we use when coloring ?
        public rawPointsColorMode m_eRawPointsColorMode = rawPointsColorMode.Quality;

        /// <summary>
        /// RGBA fog colours indexed by the ordinal of efogcolor, so entry 0 goes with Blue, 1 with
        /// Green and 2 with Black. Reordering that enum or this table changes which colour each
        /// choice yields.
        /// </summary>
        private static float[][] FogColors = new float[][]
        {
            new float[]{ 0.11764706f, 0.23529412f, 0.39215687f, 1f } ,
            new float[]{ 0.29f,0.47f,0.44f,1f } ,
            new float[]{ 0f,0f,0f,1f }
        };

        /// <summary>
        /// Gives a colour only for the Fog atmosphere; Solid and Sky return null, so callers must
        /// handle null.
        /// </summary>
        public float[] m_aFogColor
        {
            get
            {
                if (EnvironmentType == efog.Solid)
                    return null;
                if (EnvironmentType == efog.Sky)
                    return null;
                // LightGray is tested first because its ordinal, 4, lies outside the table.
                if (FogColorType == efogcolor.LightGray)
                    return new float[] { 0.83f, 0.83f, 0.83f, 1f };
                // Background has ordinal 3, which also falls outside the table, so it reaches the
                // last branch.
                int n = (int)FogColorType;
                if (0 <= n && n < FogColors.Length)
                    return FogColors[n];
                // Scales the background colour to 0..1 with alpha 1. For example, the default
                // (10,20,30) gives about {0.039, 0.078, 0.118, 1}.
                return new float[] 
                {
                    m_BackgroundColor.R / 255f,m_BackgroundColor.G / 255f,m_BackgroundColor.B / 255f,1
                };
            }
        }

        /// <summary>
        /// m_bSolidBackground is true for both Solid and Fog, so Sky is the only atmosphere without
        /// a flat background.
        /// </summary>
        public bool Fog => EnvironmentType == efog.Fog;
        public bool m_bSolidBackground => EnvironmentType == efog.Solid || EnvironmentType == efog.Fog;

        /// <summary>
        /// Initialised from Recent with the same keys that the matching property setters below
        /// write, so a toggled value survives a restart.
        /// </summary>
        public bool _selectionFilterEnabled = Recent.getBool("SelectionFilterEnabled", true);
        public bool _lockNorthUpin2D = Recent.getBool("LockNorthUpIn2D", false);
        public bool _edlEnabled = Recent.getBool("EdlShaderEnabled", true);
        
        /// <summary>
        /// Does this render environment have a water surface.
        /// </summary>
        public bool WaterSurface => m_bDrawWaterSurface;

        public System.Drawing.Color BackgroundColor => m_BackgroundColor;

        /// <summary>
        /// The setter persists the value under "DrawBoundingBox", the same key the field
        /// initializer reads.
        /// </summary>
        public bool DrawBoundingBox
        {
            get => m_bDrawBoundingBox;
            set
            {
                m_bDrawBoundingBox = value;
                Recent.setBool("DrawBoundingBox", m_bDrawBoundingBox);
            }
        }

        /// <summary>
        /// Read from Recent at construction. The setter writes it back, and so do DisableOverlay
        /// and RestoreOverlayState, because they go through this property.
        /// </summary>
        private bool m_bDrawWorldGrid = Recent.getBool("DrawWorldGrid", true);
        public bool DrawWorldGrid
        {
            get => m_bDrawWorldGrid;
            set
            {
                m_bDrawWorldGrid = value;
                Recent.setBool("DrawWorldGrid", m_bDrawWorldGrid);
            }
        }

        /// <summary>
        /// Read by this initializer and again in loadRecent, both under "DrawWorldShoreLines" with
        /// default true, because getrecentname strips the "m_b" prefix from the field name.
        /// </summary>
        private bool m_bDrawWorldShoreLines = Recent.getBool("DrawWorldShoreLines", true);
        public bool DrawWorldShoreLines
        {
            get => m_bDrawWorldShoreLines;
            set
            {
                m_bDrawWorldShoreLines = value;
                Recent.setBool("DrawWorldShoreLines", m_bDrawWorldShoreLines);
            }
        }

        /// <summary>
        /// Lighting options kept as a separate object; no member of this class reads, persists or
        /// serializes them.
        /// </summary>
        public LightSettings lightSettings = new LightSettings();

        /// <summary>
        /// Setting stores the value, then pushes it to the view's GLFilter when glp, the view and
        /// the filter all exist; any exception from that push is swallowed. Because the null check
        /// returns from the setter, Recent is updated only when a filter is present.
        /// </summary>
        public bool EdlEnabled
        {
            get => _edlEnabled;
            set
            {
                _edlEnabled = value;
                try
                {
                    if (glp?.m_MapView3D?.GLFilter == null)
                        return;
                    glp.m_MapView3D.GLFilter.Enabled = value;
                }
                catch { }
                Recent.setBool("EdlShaderEnabled", value);
            }
        }

        /// <summary>
        /// The early return skips the Recent write when the value does not change.
        /// </summary>
        public bool LockNorthUpin2D
        {
            get => _lockNorthUpin2D;
            set
            {
                if (_lockNorthUpin2D == value)
                    return;
                _lockNorthUpin2D = value;
                Recent.setBool("LockNorthUpIn2D", value);
            }
        }

        /// <summary>
        /// Unlike EdlEnabled, this setter reaches glp.m_MapView3D.SelectionFilter with no null
        /// checks, so glp and its view must exist before it is set.
        /// </summary>
        public bool SelectionFilterEnabled
        {
            get => _selectionFilterEnabled;
            set
            {
                _selectionFilterEnabled = value;
                glp.m_MapView3D.SelectionFilter.Enabled = value;
                Recent.setBool("SelectionFilterEnabled", value);
            }
        }

        /// <summary>
        /// Grid-building state used by into and outof. properties_on hides child rows while a
        /// group's master toggle is off, and tabin counts open groups so child labels get a "- "
        /// prefix.
        /// </summary>
        private bool properties_on = true;
        private int tabin;


        /// <summary>
        /// Node box drawing mode, offered only in the DEBUG section of the grid.
        /// </summary>
        public enum BoxMode
        {
            NONE,
            NODEBOX,
            DATABOX,
        }

        /// <summary>
        /// Solid and Fog both count as a solid background. Only Fog turns on fog and a fog colour,
        /// and Sky gives neither.
        /// </summary>
        public enum efog
        {
            Solid,
            Sky,
            Fog,
        }

        /// <summary>
        /// Member order matters: m_aFogColor uses the ordinal of the first three members as an
        /// index into FogColors.
        /// </summary>
        public enum efogcolor
        {
            Blue,
            Green,
            Black,
            Background,
            LightGray
        }

        /// <summary>
        /// Serialized as "SurfaceGridMode" with default FollowTarget. The grid shows it only while
        /// m_bDrawSurfaceGrid is on.
        /// </summary>
        public enum DepthMode
        {
            FollowTarget,
            FixedDepth
        }

        /// <summary>
        /// Ordered from finest to coarsest. get_circle_detail maps each level to a segment count,
        /// from 64 down to 6.
        /// </summary>
        public enum DetailLevel
        {
            ultra_high,
            super_high,
            very_high,
            high,
            normal,
            low
        }

        /// <summary>
        /// Serialized as "ClippingMode" with default None.
        /// </summary>
        public enum ClippingModes
        {
            None,
            Horizontal,
            Vertical,
            Camera 
        }

        /// <summary>
        /// Colour mode for raw points, default Quality, serialized as "DtmPointsColorMode".
        /// </summary>
        public enum rawPointsColorMode
        {
            Beam,
            Block,
            Depth,
            Head,
            Scan,
            Quality
        }

        /// <summary>
        /// Stores the owning parameters object, then replaces the field initializer values with
        /// whatever Recent holds. glp may be null, which IsEdlModeSet and SetEdlSettings tolerate.
        /// </summary>
        public EStaticParameters(GLParameters p)
        {
            glp = p;
            loadRecent();
        }

        /// <summary>
        /// Each call reads the Recent key made from the field name, so the name given to nameof
        /// must match the one used when saving. For example, nameof(m_bDrawTarget) becomes key
        /// "DrawTarget". m_BackgroundColor keeps its full name because the replace is
        /// case-sensitive and it contains "m_B", not "m_b".
        /// </summary>
        private void loadRecent()
        {
            m_bDrawTarget = loadrecent(nameof(m_bDrawTarget), true);
            m_bDrawNorthArrow = loadrecent(nameof(m_bDrawNorthArrow), true);
            m_bDrawTargetLocation = loadrecent(nameof(m_bDrawTargetLocation), true);
            m_bDrawLegend = loadrecent(nameof(m_bDrawLegend), true);
            m_bDrawPalette = loadrecent(nameof(m_bDrawPalette), true);
            // The default here is false while the field initializer is true, so with no stored
            // value the scalebar starts hidden.
            m_bDrawScalebar = loadrecent(nameof(m_bDrawScalebar), false);
            m_bDrawPipeOverlay = loadrecent(nameof(m_bDrawPipeOverlay), true);
            m_bDrawFlagOverlay = loadrecent(nameof(m_bDrawFlagOverlay), true);
            m_bDrawPipeTrackerOverlay = loadrecent(nameof(m_bDrawPipeTrackerOverlay), true);
            m_bDrawTrackOverlay = loadrecent(nameof(m_bDrawTrackOverlay), true);
            m_bDrawDtmCellOverlay = loadrecent(nameof(m_bDrawDtmCellOverlay), false);
            m_bDrawWellPathOverlay = loadrecent(nameof(m_bDrawWellPathOverlay), true);
            m_bDrawShapeOverlay = loadrecent(nameof(m_bDrawShapeOverlay), true);
            m_bDrawDigitizingRangeBearing = loadrecent(nameof(m_bDrawDigitizingRangeBearing), false);
            m_bDrawSBIOverlay = loadrecent(nameof(m_bDrawSBIOverlay), true);
            m_bDrawWorldShoreLines = loadrecent(nameof(m_bDrawWorldShoreLines), true);
            m_bGeodesyInTitle = loadrecent(nameof(m_bGeodesyInTitle), true);
            m_bDrawWaterSurface = loadrecent(nameof(m_bDrawWaterSurface), false);
            // Enum settings go through the generic loadrecent, which calls Recent.getEnum.
            // saveRecentEnum writes them as the member name via ToString.
            Detail = loadrecent(nameof(Detail), DetailLevel.high);
            EnvironmentType = loadrecent(nameof(EnvironmentType), efog.Sky);
            FogColorType = loadrecent(nameof(FogColorType), efogcolor.Green);
            m_BackgroundColor = loadrecent(nameof(m_BackgroundColor), Color.FromArgb(10, 20, 30));
        }

        /// <summary>
        /// Get or set the color to use for rejected points.
        /// </summary>
        public Color DeletedPointsColor
        {
            get => m_DeletedPointsColor;
            // Persists under "ColorRejectedPoints", the key the field initializer reads.
            set
            {
                m_DeletedPointsColor = value;
                Recent.setColor("ColorRejectedPoints", value);
            }
        }
        /// <summary>
        /// Get or set the color to use for points filtered off in NaviEdit.
        /// </summary>
        public Color FilteredPointsColor
        {
            get => m_FilteredPointsColor;
            // Persists under "FilteredPointsColor", the key the field initializer reads.
            set
            {
                m_FilteredPointsColor = value;
                Recent.setColor("FilteredPointsColor", value);
            }
        }

        /// <summary>
        /// Captures 13 values in a fixed order. RestoreOverlayState dequeues them in exactly this
        /// order with hard casts, so any entry added, removed or moved must change in both methods.
        /// The colour and enum values are boxed into the queue.
        /// </summary>
        internal System.Collections.Generic.Queue<object> SaveOverlayState()
        {
            var q = new System.Collections.Generic.Queue<object>();
            q.Enqueue(m_bDrawScreenOverlays);
            q.Enqueue(m_bDrawNorthArrow);
            q.Enqueue(m_bDrawPalette);
            q.Enqueue(m_bDrawScalebar);
            q.Enqueue(m_bDrawLegend);
            q.Enqueue(m_bDrawTargetLocation);
            q.Enqueue(m_bDrawTarget);
            q.Enqueue(m_bDrawToolMessage);
            // These property reads return the current field values at the moment of capture.
            q.Enqueue(BackgroundColor);
            q.Enqueue(EnvironmentType);
            q.Enqueue(FogColorType);
            q.Enqueue(DrawWorldGrid);
            q.Enqueue(DrawWorldShoreLines);
            return q;
        }

        /// <summary>
        /// Turns off every screen overlay, the tool message and the world grid. For Black, White or
        /// Transparent it also forces a Solid atmosphere with that colour; other modes keep the
        /// current background. Call SaveOverlayState first, since this method keeps no copy of the
        /// old values.
        /// </summary>
        internal void DisableOverlay(GLParameters.BgMode m)
        {
            m_bDrawScreenOverlays = false;
            m_bDrawNorthArrow = false;
            m_bDrawPalette = false;
            m_bDrawScalebar = false;
            m_bDrawLegend = false;
            m_bDrawTargetLocation = false;
            m_bDrawTarget = false;
            m_bDrawToolMessage = false;
            if (m == GLParameters.BgMode.Black)
            {
                m_BackgroundColor = Color.Black;
                EnvironmentType = efog.Solid;
            }
            if (m == GLParameters.BgMode.White)
            {
                m_BackgroundColor = Color.White;
                EnvironmentType = efog.Solid;
            }
            if (m == GLParameters.BgMode.Transparent)
            {
                // Transparent is represented by the colour (1,0,1). Because its red and blue are
                // non-zero, isBlackBackground reports false for it.
                m_BackgroundColor = Color.FromArgb(1, 0, 1);
                EnvironmentType = efog.Solid;
            }
            // This goes through the property, so false is also written to Recent for DrawWorldGrid
            // until RestoreOverlayState sets it back.
            DrawWorldGrid = false;
            return;
        }

        /// <summary>
        /// Null is accepted and ignored. The queue must come from SaveOverlayState and can be used
        /// once, since this consumes it; a queue with fewer than 13 items makes Dequeue throw.
        /// </summary>
        internal void RestoreOverlayState(System.Collections.Generic.Queue<object> overlayState)
        {
            if (overlayState == null)
                return;
            m_bDrawScreenOverlays = (bool)overlayState.Dequeue();
            m_bDrawNorthArrow = (bool)overlayState.Dequeue();
            m_bDrawPalette = (bool)overlayState.Dequeue();
            m_bDrawScalebar = (bool)overlayState.Dequeue();
            m_bDrawLegend = (bool)overlayState.Dequeue();
            m_bDrawTargetLocation = (bool)overlayState.Dequeue();
            m_bDrawTarget = (bool)overlayState.Dequeue();
            m_bDrawToolMessage = (bool)overlayState.Dequeue();
            m_BackgroundColor = (Color)overlayState.Dequeue();
            EnvironmentType = (efog)overlayState.Dequeue();
            FogColorType = (efogcolor)overlayState.Dequeue();
            // Restoring through the properties writes the grid and shore-line values to Recent
            // again.
            DrawWorldGrid = (bool)overlayState.Dequeue();
            DrawWorldShoreLines = (bool)overlayState.Dequeue();
        }

        /// <summary>
        /// Returns true only when both "shadow" and "edge" are present, parse as invariant-culture
        /// floats, and exactly equal the filter's ExpScale and LightMod. For example,
        /// {shadow:"0.5", edge:"1"} matches a filter holding 0.5f and 1f. A null glp or dictionary,
        /// a missing filter or key, or a bad number gives false.
        /// </summary>
        public bool IsEdlModeSet(Dictionary<string, string> pars)
        {
            if (glp == null)
                return false;
            if (pars == null)
                return false;
            var cf = glp.m_MapView3D.GLFilter;
            if (cf == null)
                return false;
            var ef = cf;
            if (pars.TryGetValue("shadow", out string ss) && pars.TryGetValue("edge", out string es))
            {
                if (float.TryParse(ss, NumberStyles.Float, CultureInfo.InvariantCulture, out float shadow))
                {
                    if (float.TryParse(es, NumberStyles.Float, CultureInfo.InvariantCulture, out float edge))
                    {
                        if (shadow == ef.ExpScale && edge == ef.LightMod)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes both values straight to the filter. Without glp or a filter it does nothing, and
        /// in either case nothing is persisted.
        /// </summary>
        public void SetEdlSettings(float shadow, float edge)
        {
            if (glp == null)
                return;
            var cf = glp.m_MapView3D.GLFilter;
            if (cf == null)
                return;
            cf.ExpScale = shadow;
            cf.LightMod = edge;
        }

        /// <summary>
        /// Flips the flag only. Recent is not touched, but Serialize stores it as "FillSecondary".
        /// </summary>
        public void toggleFillSecondary()
        {
            m_bFillSecondary = !m_bFillSecondary;
            return;
        }

        /// <summary>
        /// Flips the flag only. Serialize stores it as "LinearFiltering".
        /// </summary>
        public void toggleLinearFiltering()
        {
            m_bLinearFiltering = !m_bLinearFiltering;
            return;
        }

        /// <summary>
        /// Writes the field directly, so unlike the grid's Atmosphere row nothing is saved to
        /// Recent.
        /// </summary>
        public void SetEnvironmentType(efog environmentType)
        {
            EnvironmentType = environmentType;
        }

        /// <summary>
        /// Writes the field directly, so unlike the grid's colour rows nothing is saved to Recent.
        /// </summary>
        public void SetBackgroundColor(System.Drawing.Color color)
        {
            m_BackgroundColor = color;
        }


        /// <summary>
        /// Adds the settings grid rows from the current field values, binding each row to a field
        /// or property by name. Sections that depend on a toggle or mode are added only when it is
        /// on at call time, so the rows follow the state at the moment of the call. Rows added
        /// through the local addBool, addEnum and addColor wrappers also save edits to Recent; rows
        /// added directly on dgc do not. debuginfo adds a DEBUG section.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc, bool debuginfo)
        {
            dgc.addCategory("DTM Points");
            dgc.addBool("Visible", nameof(m_bDrawRawPoints), "Toggle points on/off in the view.");
            if (m_bDrawRawPoints)
            {
                dgc.addDouble("- Points size", nameof(m_dRawPointsCubeSize_px), "px", 1, "Size of points in pixels.");
                dgc.addDoubleWithXYUnit("- Box size", nameof(m_dRawPointsWindowDiameterx_m), 1, "Width of the box in where points are picked up for display.");
                dgc.addEnum("- Colour mode", nameof(m_eRawPointsColorMode), "Color mode for points.");
                dgc.addBool("- Accepted", nameof(m_bShowGoodPoints), "Toggle accepted points on/off in the view.");
                dgc.addBool("- Rejected", nameof(m_bShowDeletedPoints), "Toggle rejected points on/off in the view.");
                dgc.addColor("- Rejected Colour", nameof(DeletedPointsColor), "Colour of rejected points.");
                dgc.addColor("- Filtered Colour", nameof(FilteredPointsColor), "Colour of points filtered off in NaviEdit.");
                dgc.addBool("- Show Statistics", nameof(m_bShowRawStatistics), "Show statistics of the visible points.");
                dgc.addBool("- Show nearest scan", nameof(m_bShowRawPointsScan), "Show scan nearest to the target.");
            }
            dgc.addCategory("Environment");
            // The local addEnum persists changes. The Atmosphere choice on the next line decides
            // which colour rows follow.
            addEnum(dgc, "Detail level", nameof(Detail), "Detail level in the 3d view. Choose a lower detail level if your computer can't keep a proper frame rate.");
            addEnum(dgc, "Atmosphere", nameof(EnvironmentType), "Type of background atmosphere for the view.");
            // Fog shows the fog colour choice, and only the Background fog colour exposes
            // m_BackgroundColor. Solid exposes it directly, and Sky shows no colour row.
            if (EnvironmentType == efog.Fog)
            {
                addEnum(dgc, "- Background Colour", nameof(FogColorType), "Fog color to use.");
                if (FogColorType == efogcolor.Background)
                {
                    addColor(dgc, "- Fog Color", nameof(m_BackgroundColor), "Color to fade to.");
                }
            }
            if (EnvironmentType == efog.Solid)
            {
                addColor(dgc, "- Background Color", nameof(m_BackgroundColor), "Solid background color.");
            }
            dgc.addCategory("Clipping plane");
            dgc.addEnum("Mode", nameof(ClippingMode), "What direction the clipping should be, if any.");
            dgc.addDoubleWithZUnit("Thickness", nameof(ClippingPlaneThichness_m), 1.0, "Thickness of the clipping");
            dgc.addCategory("Misc");
            dgc.addBool("Profile Grid", nameof(m_bDrawProfileGrid), "Toggle on/off a vertical profile grid in the center of the view.");
            if (m_bDrawProfileGrid)
            {
                dgc.addDouble("- Profile Grid Size", nameof(profileGridSize), "", 1.0,"Size of the profile grid, where 1 is approximately the whole screen, and 0.5 if half a screen.");
            }
            dgc.addBool("Surface Grid", nameof(m_bDrawSurfaceGrid), "Toggle on/off a surface grid in the display.");
            if (m_bDrawSurfaceGrid)
            {
                dgc.addEnum("- Surface Grid Depth Mode", nameof(surfaceGridMode), "If surface grid should follow camera, or stay at a fixed depth.");
                dgc.addDoubleWithZUnit("- Surface Grid Depth", nameof(m_dSurfaceGridDepth_cm), 0.01,"The z-coordinate at which the horizontal surface grid is drawn. Adjust this value to move the surface grid up and down.");
            }
            addBool(dgc, "Water Surface", nameof(m_bDrawWaterSurface), "Toggle on/off a transparent surface, typically representing the water level.");
            if (m_bDrawWaterSurface)
            {
                dgc.addDouble("- Water Surface Opacity", nameof(m_dWaterSurfaceTranparency_pct), "%", 1, "Transparency of the water surface, if enabled. 0% makes the surface totally invisible. 100% makes the water surface totally opaque.");
                dgc.addDoubleWithZUnit("- Water Surface Depth", nameof(m_dWaterSurfaceDepth_cm), 0.01,"Z-coordinate of the transparent water surface plane.");
            }
            addBool(dgc, "Show Geographic Coordinates", nameof(m_bGeodesyInTitle), "Toggle on/off lat/lon in legend, and setup settings in window title.");
            dgc.addCategory("Scene Overlay");
            dgc.addBool("Shore Lines", nameof(m_bDrawWorldShoreLines), "Draw world shore lines");
            dgc.addBool("World Grid", nameof(m_bDrawWorldGrid), "Draw world grid");
            dgc.addBool("Bounding Box", nameof(m_bDrawBoundingBox), "Draw bounding box of selected object in the 3D view.");
            dgc.addCategory("Screen Overlay");
            // into adds the master row, then hides the following addBool rows if the master is off
            // and prefixes them with "- ". outof must close each into so later sections are shown
            // and unindented.
            into(dgc,"Visible",nameof(m_bDrawScreenOverlays),"Toggle all screen overlays on/off.");
            addBool(dgc, "Target", nameof(m_bDrawTarget), "Draw camera target in the 3D view. For example turn it off for a screen shot of the terrain.");
            addBool(dgc, "Target Info", nameof(m_bDrawTargetLocation), "Toggle target location printed in lower right corner on/off.");
            addBool(dgc, "North Arrow", nameof(m_bDrawNorthArrow), "Draw a north arrow in the upper left corner.");
            addBool(dgc, "Legend", nameof(m_bDrawLegend), "Toggle legend in upper right corner on/off.");
            addBool(dgc, "Palette", nameof(m_bDrawPalette), "Toggle palette of active survey on/off in the 3D view.");
            addBool(dgc, "Scalebar", nameof(m_bDrawScalebar), "Toggle scalebar on/off");
            outof();
            dgc.addCategory("Hover Information");
            // Same grouping for hover items: with m_bDrawHoverInformation off, only the master row
            // appears.
            into(dgc, "Visible", nameof(m_bDrawHoverInformation), "Toggle all hover information.");
            addBool(dgc, "Pipe", nameof(m_bDrawPipeOverlay), "Toggle pipe node information on/off. Pipe information is written when mouse is over mouse node.");
            addBool(dgc, "Flags", nameof(m_bDrawFlagOverlay), "Toggle pipe marker overlay.");
            addBool(dgc, "Pipetracker", nameof(m_bDrawPipeTrackerOverlay), "Toggle pipetracker information on/off for when hovering over pipetracker pints in 3d view.");
            addBool(dgc, "Track", nameof(m_bDrawTrackOverlay), "Toggle track information on/off.");
            addBool(dgc, "DTM cell", nameof(m_bDrawDtmCellOverlay), "Show cell info tooltip when hovering a cell");
            addBool(dgc, "Well path", nameof(m_bDrawWellPathOverlay), "Show well path tooltip when hovering a well path");
            addBool(dgc, "Shape", nameof(m_bDrawShapeOverlay), "Toggle shape overlay");
            addBool(dgc, "Digitize Range Bearing", nameof(m_bDrawDigitizingRangeBearing), "Toggle range and bearing on/off when digitizing.");
            addBool(dgc, "SBI", nameof(m_bDrawSBIOverlay), "Toggle SBI voxel overlay on/off.");
            outof();
            dgc.addCategory("Graphics");
            dgc.addBool("Point Smooth", nameof(m_bPointSmooth), "Toggle point smooth on/off");
           
            // These rows bind to properties, so edits run the setters that update the view's
            // filters and Recent.
            dgc.addBool("EDL", nameof(EdlEnabled), "");
            dgc.addBool("Selection outline", nameof(SelectionFilterEnabled), "");
           
            dgc.addBool("Vertical error based", nameof(m_bDTMVerticalSplit), "");
            dgc.addBool("Simplify node mesh", nameof(m_bDTMSimplifiedMesh), "");

            // Debug rows bind straight to fields and are never persisted.
            if (debuginfo)
            {
                dgc.addCategory("DEBUG");
                dgc.addBool("Raw point boxes", nameof(m_bShowRawPointsBoxes), "Toggle database boxes on/off.");
                dgc.addEnum("Node Boxes", nameof(DrawBoxMode),"");
                dgc.addBool("Triangle Grid", nameof(m_bDrawTriangleGrid), "");
                dgc.addBool("Local zoom in 3D", nameof(localzoom3D), "");
                dgc.addBool("Selected object outline", nameof(selectedOutline), "");
            }
            
        }



        /// <summary>
        /// Reads or writes the settings through ser, depending on its direction. The two point
        /// colours go through locals so that, on loading, the property setters run and copy the
        /// loaded colours to Recent. For the DTM point fields the default given is the current
        /// value, so a missing key leaves the field unchanged.
        /// </summary>
        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            var c1 = DeletedPointsColor;
            var c2 = FilteredPointsColor;

            ser.SerializeBool(ref m_bDrawHoverInformation, "DrawHoverInformation", false);
            ser.SerializeBool(ref m_bDrawScreenOverlays, "DrawScreenOverlays", true);
            
            ser.SerializeBool(ref m_bFillSecondary, "FillSecondary", false);
            ser.SerializeBool(ref m_bLinearFiltering, "LinearFiltering", true);
            
            ser.SerializeBool(ref m_bDrawTarget, "DrawTarget3D", true);
            ser.SerializeBool(ref m_bDrawNorthArrow, "DrawNorthArrow", true);
            ser.SerializeBool(ref m_bDrawLegend, "DrawLegend", true);
            ser.SerializeBool(ref m_bGeodesyInTitle, "GeodesyInTitle", true);
            ser.SerializeBool(ref m_bDrawTargetLocation, "TargetLocation", true);
            ser.SerializeBool(ref m_bDrawSurfaceGrid, "DrawSurfaceGrid", false);
            ser.SerializeBool(ref m_bDrawWorldGrid, "WorldGrid", true);
            ser.SerializeBool(ref m_bDrawWorldShoreLines, "ShoreLines", true);
            ser.SerializeBool(ref m_bDrawPalette, "DrawPalette", true);
            ser.SerializeBool(ref m_bDrawScalebar, "DrawScalebar", true);
            ser.SerializeBool(ref m_bDrawWellPathOverlay, "DrawWellPathOverlay", true);
            ser.SerializeBool(ref m_bDrawShapeOverlay, "DrawShapeOverlay", true);
            ser.SerializeBool(ref m_bDrawDtmCellOverlay, "DrawCellOverlay", true);
            
            ser.SerializeEnum(ref surfaceGridMode, "SurfaceGridMode", DepthMode.FollowTarget);
            ser.SerializeDouble(ref m_dSurfaceGridDepth_cm, "SurfaceGridDepth", 0);
            ser.SerializeEnum(ref EnvironmentType, "Atmosphere", efog.Sky);
            ser.SerializeEnum(ref FogColorType, "FogColor", efogcolor.Green);
            ser.SerializeColor(ref m_BackgroundColor, "BackgroundColor", Color.Black);
            ser.SerializeDouble(ref ClippingPlaneThichness_m, "ClippingPlaneThickness", 1);
            ser.SerializeEnum(ref ClippingMode, "ClippingMode", ClippingModes.None);
            ser.SerializeBool(ref m_bDrawRawPoints, "DrawDtmPoints", m_bDrawRawPoints);
            ser.SerializeDouble(ref m_dRawPointsCubeSize_px, "DtmPointsSize", m_dRawPointsCubeSize_px);
            ser.SerializeDouble(ref m_dRawPointsWindowDiameterx_m, "DtmPointsBoxSize", m_dRawPointsWindowDiameterx_m);
            ser.SerializeEnum(ref m_eRawPointsColorMode, "DtmPointsColorMode", m_eRawPointsColorMode);
            ser.SerializeBool(ref m_bShowGoodPoints, "DtmPointsShowGood", m_bShowGoodPoints);
            ser.SerializeBool(ref m_bShowDeletedPoints, "DtmPointsShowRejected", m_bShowDeletedPoints);
            ser.SerializeBool(ref m_bShowRawStatistics, "DtmPointsShowRawStatistics", m_bShowRawStatistics);
            ser.SerializeBool(ref m_bShowRawPointsScan, "DtmPointsShowRawPointsScan", m_bShowRawPointsScan);
            ser.SerializeColor(ref c1, "DtmPointsDeletedColor", DeletedPointsColor);
            ser.SerializeColor(ref c2, "DtmPointsFilteredColor", FilteredPointsColor);
            // The locals are copied back only on load; on save they already equal the properties.
            if (ser.IsLoading())
            {
                DeletedPointsColor = c1;
                FilteredPointsColor = c2;
            }
            return;
        }

        /// <summary>
        /// The master row is added before properties_on is updated, so the master itself is always
        /// shown. Its current value then decides whether the group's child rows appear.
        /// </summary>
        private void into(dynamicGridContent dgc, string text, string varname, string desc)
        {
            addBool(dgc, text, varname,desc);
            properties_on = getbool(varname);
            tabin++;
        }

        /// <summary>
        /// Reopens the row filter and drops one indent level. Calls must pair one-to-one with into.
        /// </summary>
        private void outof()
        {
            properties_on = true;
            tabin--;
        }

        /// <summary>
        /// Skipped while properties_on is false. Any open group adds a "- " prefix, so "Legend"
        /// becomes "- Legend". The change hook saves the field to Recent under its stripped name.
        /// </summary>
        private void addBool(dynamicGridContent dgc, string text, string varname, string desc)
        {
            if (!properties_on)
                return;
            string s = text;
            if (tabin > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("- ");
                sb.Append(text);
                s = sb.ToString();
            }
            dgc.addBool(s, varname, desc).onChanged = () =>
            {
                saveRecentBool(varname);
            };
        }

        /// <summary>
        /// Unlike addBool, this ignores properties_on and adds no prefix.
        /// </summary>
        private void addEnum(dynamicGridContent dgc, string text, string varname, string desc)
        {
            dgc.addEnum(text, varname, desc).onChanged = () =>
            {
                saveRecentEnum(varname);
            };
        }

        private void addColor(dynamicGridContent dgc, string text, string varname, string desc)
        {
            dgc.addColor(text, varname, desc).onChanged = () =>
            {
                saveRecentColor(varname);
            };
        }

        /// <summary>
        /// varname must name a Color field, or the cast throws.
        /// </summary>
        private void saveRecentColor(string varname)
        {
            string name = getrecentname(varname);
            var v = (Color) getFieldValue(varname);
            Recent.setColor(name, v);
        }

        /// <summary>
        /// Stores the enum member name as a string, which loadrecent later reads back through
        /// Recent.getEnum.
        /// </summary>
        private void saveRecentEnum(string varname)
        {
            string name = getrecentname(varname);
            string v = getenum(varname);
            Recent.setString(name, v);
        }

        private string getenum(string varname)
        {
            var v = getFieldValue(varname);
            return v.ToString();
        }

        private void saveRecentBool(string varname)
        {
            string name = getrecentname(varname);
            bool v = getbool(varname);
            Recent.setBool(name, v);
        }

        private bool getbool(string varname)
        {
            return (bool)getFieldValue(varname);
        }

        /// <summary>
        /// Looks up an instance field by name on the runtime type, public or not. varname must name
        /// a field rather than a property, because GetField finds only fields.
        /// </summary>
        private object getFieldValue(string varname)
        {
            FieldInfo fi = GetType().GetField(varname,
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            var v = fi.GetValue(this);
            return v;
        }

        /// <summary>
        /// The three overloads read Recent with the stripped key: bools through getBool, value
        /// types through getEnum and colours through getColor. For bool and Color arguments,
        /// overload resolution picks the exact non-generic overload over the generic one.
        /// </summary>
        static bool loadrecent(string varname, bool defaultval)
        {
            return Recent.getBool(getrecentname(varname), defaultval);
        }

        static T loadrecent<T>(string varname, T defaultval) where T : struct
        {
            return Recent.getEnum(getrecentname(varname), defaultval);
        }
        static System.Drawing.Color loadrecent(string varname, System.Drawing.Color defaultval)
        {
            return Recent.getColor(getrecentname(varname), defaultval);
        }

        /// <summary>
        /// Removes every ordinal "m_b". For example, "m_bDrawScalebar" gives "DrawScalebar", and
        /// "Detail" is unchanged.
        /// </summary>
        static string getrecentname(string varname)
        {
            //m_b is a stupid notation standing for mostly boolean. but it really means a member variable
            // that is of type bool.
            return varname.Replace("m_b", "");
        }

        /// <summary>
        /// Maps detail to a circle segment count: ultra_high 64, super_high 48, very_high 32, high
        /// 20, normal 12, and low or any other value 6.
        /// </summary>
        internal int get_circle_detail()
        {
            if (Detail == DetailLevel.ultra_high)
                return 64;
            if (Detail == DetailLevel.super_high)
                return 48;
            if (Detail == DetailLevel.very_high)
                return 32;
            if (Detail == DetailLevel.high)
                return 20;
            if (Detail == DetailLevel.normal)
                return 12;
            return 6;
        }
        /// <summary>
        /// Masks off alpha with 0xffffff, so any colour with zero red, green and blue counts as
        /// black whatever its alpha. Solid checks the background colour. Fog is black for the Black
        /// fog colour, or for Background with a black background colour. Sky and the other fog
        /// colours give false.
        /// </summary>
        public bool isBlackBackground()
        {
            if (EnvironmentType == efog.Solid)
                return (m_BackgroundColor.ToArgb() & 0xffffff) == 0;
            if (EnvironmentType == efog.Fog)
            {
                if (FogColorType == efogcolor.Black)
                    return true;
                if (FogColorType == efogcolor.Background)
                    return (m_BackgroundColor.ToArgb() & 0xffffff) == 0;
            }
            return false;
        }
    }
}
