/*
 * Map object that wraps one sound velocity profile and draws it in the profile view, the 3D view
 * and the info panels. The wrapped ISVProfile supplies position, name, timestamp and depth and
 * velocity limits. Its SoundVelocityNaviEdit model supplies velocities by depth. Both drawing
 * paths colour by velocity through the chosen palette, scaled between
 * DrawMinProfileSoundVelocity_mps and DrawMaxProfileSoundVelocity_mps, and bound depth with the
 * Draw*ProfileDepth_m properties set from outside. Setting SymbolBrush or SymbolPen also sets the
 * waypoint colour, and SymbolWidth sets the pixel widths used by both views.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace NaviModel.SVProfiles
{
    public class NMSVProfile : E3DLink
    {
        /// <summary>
        /// Used only by ToString; the grid and info window format the timestamp with their own
        /// fixed pattern.
        /// </summary>
        private readonly string DateTimeFormatString = SVPHelper.GetDateTimeFormatString();

        private ISVProfile _profile;

        /// <summary>
        /// Minimum on-screen height, in pixels, of the depth range before the 3D column is drawn at
        /// all.
        /// </summary>
        private readonly double DrawSVProfileMinPixelThreshold = 20;
        private List<EVector2D> _svpProfileToDraw = new List<EVector2D>();

        private ISVModel _svModel;

        /// <summary>
        /// Default of 1,000,000 cm, that is 10,000 m. It is passed to GetPixelPositionInProfiler as
        /// the distance limit for each segment.
        /// </summary>
        private double _profileDistance_cm = 1000000;
        /// <summary>
        /// Kept at twice _symbolWidth by the SymbolWidth setter; the defaults 2 and 4 already
        /// match.
        /// </summary>
        private int _drawWidth_px = 4;
        private int _symbolWidth = 2; // 2D draw symbol width, given in pixel.
        private bool _selected;
        private string _paletteName;
        private NMPalette _nmPalette;
        private GraphicsWrapper.GraphicsBrush _symbolBrush;
        private GraphicsWrapper.GraphicsPen _symbolPen;

        public NMSVProfile(ISVProfile profile)
        {
            // A null profile throws here, so every later use of _profile can assume a value.
            _profile = profile ?? throw new ArgumentNullException(nameof(profile));
            SetPosition(profile.Position);
            _svModel = profile.GetModel(SVModelType.SoundVelocityNaviEdit);
            Name = profile.Name;
            ShowName = true;
        }

        public bool Selected
        {
            get { return _selected; }
            set 
            {
                _selected = value;
                SetSelected(_selected);
            }
        }

        public int GetId()
        {
            return _profile.Id;
        }

        public EVector3D GetPosition()
        {
            return _profile.Position;
        }

        public DateTime TimeStamp_utc
        {
            get { return _profile.TimeStamp_utc; }
        }

        public double MinDepth_m
        {
            get { return _profile.MinDepth_m; }
        }

        public double MaxDepth_m
        {
            get { return _profile.MaxDepth_m; }
        }

        public double MinSoundVelocity_mps
        {
            get { return _profile.MinSoundVelocity_mps; }
        }

        public double MaxSoundVelocity_mps
        {
            get { return _profile.MaxSoundVelocity_mps; }
        }

        public override string GetLabel()
        {
            return _profile.Name;
        }

        public override string ToString()
        {
            return $"{GetLabel()} - {TimeStamp_utc.ToString(DateTimeFormatString)}";
        }

        public GraphicsWrapper.GraphicsBrush SymbolBrush
        {
            get
            {
                return _symbolBrush;
            }
            set
            {
                _symbolBrush = value;
                // Reads the brush colour, so the brush must be non-null. Whichever of brush or pen
                // was set last decides WPColor.
                UpdateWPColor(_symbolBrush.Color);
            }
        }

        public GraphicsWrapper.GraphicsPen SymbolPen
        {
            get
            {
                return _symbolPen;
            }
            set
            {
                _symbolPen = value;
                UpdateWPColor(_symbolPen.Color);
            }
        }

        private void UpdateWPColor(Color color)
        {
            WPColor = color;
        }

        public int SymbolWidth
        {
            get
            {
                return _symbolWidth;
            }
            set
            {
                // Zero or negative widths are ignored. A width of 3 gives a 6-pixel draw width.
                if (value > 0)
                {
                    _symbolWidth = value;
                    _drawWidth_px = _symbolWidth * 2;
                }
            }
        }

        public string Palette
        {
            get { return _paletteName; }
            set
            {
                _paletteName = value;
                // The palette is looked up by name on every set. If the lookup returns null,
                // getPaletteColors falls back to its single-colour default.
                _nmPalette = GlobalSingleton.DataModel.getPalette(_paletteName);
            }
        }

        // 3D world min profile depth to draw (i.e. projected min depth at the requested profile length).
        public double DrawMinProfileDepth_m { get; set; }

        // 3D world max profile depth to draw  (i.e. projected max depth at the requested profile length).
        public double DrawMaxProfileDepth_m { get; set; }

        public double DrawMinProfileSoundVelocity_mps { get; set; }

        public double DrawMaxProfileSoundVelocity_mps { get; set; }

        /// <summary>
        /// Shares _profileDistance_cm with ProfileProjectionDistance_m, so setting either changes
        /// both. For example, 25 m is stored as 2500 cm.
        /// </summary>
        public double ProfileDistance_m 
        {
            get { return _profileDistance_cm * 0.01; }
            set { _profileDistance_cm = value * 100; }
        }

        public double ProfileProjectionDistance_m
        {
            get { return _profileDistance_cm * 0.01; }
            set { _profileDistance_cm = value * 100; }
        }

        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawProfile(g, profile);

            // Both brush and pen take the brush colour; the pen outlines the cross symbol at twice
            // the symbol width.
            GraphicsWrapper.GraphicsBrush brush = g.CreateBrush(_symbolBrush.Color);
            GraphicsWrapper.GraphicsPen pen = g.CreatePen(_symbolBrush.Color);
            pen.Width = SymbolWidth * 2;
            EVector3D profilePosition_cm = GetPosition();

            // Second reference point at the same x and y with z set to DrawMaxProfileDepth_m. It
            // lets a segment still draw when only the lower end is visible.
            var profilePosition_cm_max = new EVector3D(profilePosition_cm.x, profilePosition_cm.y, DrawMaxProfileDepth_m);
            foreach (var segment in profile.segments)
            {
                // Position in pixel coordinates
                profile.GetPixelPositionInProfiler(profilePosition_cm, out double xPos_Pr, out double yPos_Pr, segment, _profileDistance_cm);
                profile.GetPixelPositionInProfiler(profilePosition_cm_max, out double xMax_Pr, out double yMax_Pr, segment, _profileDistance_cm);

                // A segment is skipped only when both the profile point and the max-depth point
                // map to negative pixel coordinates.
                if ((xPos_Pr < 0 || yPos_Pr < 0) && (xMax_Pr < 0 || yMax_Pr < 0))
                {
                    continue;
                }

                // One-pixel-high strip, _drawWidth_px wide, offset left and up by SymbolWidth. Its
                // Top is moved down one pixel per loop pass.
                var rect = new ERectangle(xPos_Pr - SymbolWidth, yPos_Pr - SymbolWidth, _drawWidth_px, 1);

                double yPos_cm = profilePosition_cm.z;
                // Vertical scale of the profile view in metres per pixel. With z_cm_pr_pixel = 50,
                // strip n samples the model at the profile z plus n times 0.5, so strip 3 samples
                // 1.5 below.
                double zPos_m = profile.z_cm_pr_pixel * 0.01;

                double tempStartPixel = yPos_Pr;
                double tempPixel = 1;
                profile.LocalYtoGlobalZ(tempStartPixel);
                var v = profilePosition_cm.z ;

                // Paints one coloured strip per pixel, each coloured by the model velocity at that
                // strip's depth. The loop ends once the computed depth exceeds MaxDepth_m.
                while (v <= MaxDepth_m)
                {
                    v = yPos_cm + tempPixel * zPos_m;
                    var vSound = _svModel.GetModelValueAtDepth(v);
                    var paletteColorAtSvp = GetColorFromPalette(vSound, DrawMinProfileSoundVelocity_mps, DrawMaxProfileSoundVelocity_mps);
                    brush.Color = paletteColorAtSvp;

                    rect.Top = tempStartPixel + tempPixel;
                    g.FillRectangle(brush, rect);

                    tempPixel++;
                }

                // Registers a cross at the profile point for each drawn segment, with sel set to
                // this object so the profile view can link the symbol back to it.
                EProfile.ElementInfo info = new EProfile.ElementInfo
                {
                    x_px = xPos_Pr,
                    y_px = yPos_Pr,
                    index = 0,
                    ellipseh_px = SymbolWidth*2,
                    ellipsew_px = SymbolWidth*2,
                    symbol = EProfile.profileDefinition.PointSymbol.Cross,
                    pen = pen,
                    sel = this
                };
                profile.m_ElementCollection.Add(info);
            }
        }

        private Color GetColorFromPalette(double svVal, double minSvVal, double maxSvVal)
        {
            bool reverse = false;
            // The palette colour comes back as an EVector3D with red, green and blue in x, y and
            // z, rounded to whole numbers for Color.FromArgb.
            EVector3D color = ColorMapDisplayer.getPaletteColor(svVal, getPaletteColors(), minSvVal, maxSvVal, reverse);
            return Color.FromArgb((int)Math.Round(color.x), (int)Math.Round(color.y), (int)Math.Round(color.z));
        }

        private int[] getPaletteColors()
        {
            // Without a resolved palette, the fallback array below holds a single colour.
            if (_nmPalette != null)
            {
                return _nmPalette.m_Palette.GetOrgColors();
            }

            // Gray
            return new int[] { 8421504 };
        }

        public override void drawSolidProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawSolidProfile(g, profile);
        }

        public override void drawTouchOverlays(CaltaTec.GLParameters glp)
        {
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Profile information");

            dgc.addStringReadOnly("Name", GetLabel())
                .setDescription("Profile name");

            // Uses the invariant culture and a fixed pattern, so this text does not follow
            // DateTimeFormatString.
            dgc.addStringReadOnly("Timestamp", TimeStamp_utc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture))
                .setDescription("Profile timestamp in UTC.");

            dgc.addDoubleWithZUnitReadOnly("Minimum depth", MinDepth_m, 1, "Profile minimum depth.");

            dgc.addDoubleWithZUnitReadOnly("Maximum depth", MaxDepth_m, 1, "Profile maximum depth.");

            // The speed rows pass property names rather than values, unlike the depth rows above.
            dgc.addDoubleWithSpeedUnit("Minimum sound speed", nameof(MinSoundVelocity_mps), "Profile minimum sound speed.")
                .setReadOnly();

            dgc.addDoubleWithSpeedUnit("Maximum sound speed", nameof(MaxSoundVelocity_mps), "Profile maximum sound speed.")
                .setReadOnly();

            dgc.addBool("Has CTD data", nameof(HasCtdData), "True if the sound velocity profile contains CTD information.")
                .setReadOnly();
        }

        /// <summary>
        /// True when any of the five CTD-related data flags is set.
        /// </summary>
        private bool HasCtdData
        {
            get { return _profile.HasConductivityData
                    || _profile.HasTemperatureData
                    || _profile.HasSalinityData
                    || _profile.HasDensityData
                    || _profile.HasPressureData; }
        }

        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            base.DrawGL(Glp);

            // Don't draw 3D profile in 2D mode.
            if (Glp.Camera.Display2D)
            {
                return;
            }

            var profilePositionCm = GetPosition();

            // The depth range is converted to centimetres for the camera query. If the camera
            // cannot size it, or it is under DrawSVProfileMinPixelThreshold pixels tall, nothing
            // is drawn.
            var profileDepthRange = DrawMaxProfileDepth_m - DrawMinProfileDepth_m;
            var ok = Glp.Camera.TryGetScreenSize_px(profileDepthRange * 100, profilePositionCm * 100, out var screenHeightOfProfile_px);
            if (!ok)
            {
                return;
            }

            if (screenHeightOfProfile_px < DrawSVProfileMinPixelThreshold)
            {
                return;
            }

            var profilePositionAtMinDepth = new EVector3D(profilePositionCm.x, profilePositionCm.y, DrawMinProfileDepth_m);
            // Both points start at the minimum depth; their z values are overwritten for each
            // layer before drawing.
            var profilePositionAtMaxDepth = new EVector3D(profilePositionCm.x, profilePositionCm.y, DrawMinProfileDepth_m);

            // Constant SV model. Get layer depths and SV values.
            var modelLayers = _svModel.GetConstantModelLayers();
            // Each layer has depth in x and velocity in y. A line runs from a layer's depth to the
            // next layer's depth, coloured by the first layer's velocity. For example, with a
            // depth window of 0 to 50 and layers at 0, 10, 20 and 60, lines for 0–10 and 10–20 are
            // drawn.
            for (int i = 0; i < modelLayers.Count - 2; i++)
            {
                var layerDepthAtCurrent = modelLayers[i].x;
                var layerDepthAtNext = modelLayers[i+1].x;

                if (layerDepthAtCurrent < DrawMinProfileDepth_m) continue;
                // Breaking instead of continuing relies on layer depths increasing with the index.
                if (layerDepthAtNext > DrawMaxProfileDepth_m) break; // No more values in the requested scene.

                var layerSoundVelocity = modelLayers[i].y;
                profilePositionAtMinDepth.z = layerDepthAtCurrent;
                profilePositionAtMaxDepth.z = layerDepthAtNext;

                var paletteColor = GetColorFromPalette(layerSoundVelocity, DrawMinProfileSoundVelocity_mps, DrawMaxProfileSoundVelocity_mps);

                // Scaled by 100 to centimetres, as for the camera query. The line is twice the
                // symbol width.
                Glp.DrawLine(profilePositionAtMinDepth * 100, profilePositionAtMaxDepth * 100, paletteColor, SymbolWidth * 2);
            }
        }

        public override void getInfo(InfoWindowItems iw)
        {
            iw.addCategory("Profile information");
            iw.addString("Name", GetLabel());
            iw.addString("Timestamp", TimeStamp_utc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            iw.addDoubleWithZUnit("Minimum depth", MinDepth_m);
            iw.addDoubleWithZUnit("Maximum depth", MaxDepth_m);
            iw.addDouble("Minimum sound speed", MinSoundVelocity_mps, 1, "m/s", 2);
            iw.addDouble("Maximum sound speed", MaxSoundVelocity_mps, 1, "m/s", 2);
            iw.addBool("Has CTD data", HasCtdData);
        }

        public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
            base.collectMouseTouch(glp, v);
        }
    }
}
