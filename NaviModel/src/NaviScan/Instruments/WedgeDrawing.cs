/*
 * Draws one sonar wedge packet with OpenGL. DrawTransparentGL is the entry point. It uploads the
 * beam intensities, plus optional highlight and label images, into textures on units 0, 2 and 3,
 * and puts the palette on unit 1. The colorTable shader reads those same units while the textured
 * fan is drawn over the beam bearings. A range/bearing grid, an intensity histogram and
 * segmentation markers are then drawn on top. The view comes either from a camera re-target around
 * the sonar or from the instrument's world pose. Textures and the shader are created on first use
 * and kept for later calls, and DirtyCheck decides whether a texture gets new storage or an
 * in-place update.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using CaltaTec.Shaders;
using ImageProcessing.Utils;
using static NaviScanCommunication.NaviScanPackages;
using OpenTK.Graphics.OpenGL;
using static SelroNor.dynamicGridContent;
using static CaltaTec.eGl;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Display settings are edited through GetDynamicGrid and saved through Serialize, both of
    /// which refer to the fields below by name.
    /// </summary>
    class WedgeDrawing : IPropertyHost, ESerializable
    {
        /// <summary>
        /// One palette entry and one histogram bin per possible byte value, so any intensity byte
        /// indexes a bin directly.
        /// </summary>
        private const int noColors = 256;
        /// <summary>
        /// Supplies the colour table that goes to texture unit 1; its hash decides when that table
        /// is uploaded again.
        /// </summary>
        private readonly PaletteBridge palette = new PaletteBridge();

        private bool gridEnabled = true;
        private bool histogramEnabled = true;

        /// <summary>
        /// UpdateHistogram swaps in a new array each time; renderIntensityHistogram reads whatever
        /// array is current.
        /// </summary>
        private int[] intensityHistogram = new int[noColors];

        /// <summary>
        /// Alpha is used both as the shader's Alpha uniform and as the vertex colour alpha in
        /// drawWedgeTexture.
        /// </summary>
        private double alpha = 1.0;
        private double gain = 1.0;
        private double gamma = 1.0;

        /// <summary>
        /// Each texture object is created on first use and reused: data on unit 0, highlight on
        /// unit 2, label on unit 3, palette on unit 1.
        /// </summary>
        private GlTextureMap _textureMap;
        private GlTextureMap highlightedTextureMap;
        private GlTextureMap _labelTextureMap;
        private GlTextureMap _textureMapPalette;

        /// <summary>
        /// Loaded on the first draw. If loading returns null, the wedge is still drawn, just
        /// without the palette shader.
        /// </summary>
        private Shader _colorTableShader;
        private float _brightness;
        private float _contrast;
        public WedgeDrawing()
        {
            ((Alvetro.Common.Model.Base)palette.EModel).Name = "Sonar";
        }

        /// <summary>
        /// Precondition: a current GL context. The textures are bound before the shader is started,
        /// so its sampler uniforms find the data on the expected units.
        /// </summary>
        public void DrawTransparentGL(
            GLParameters glp,
            WedgeInstrumentDataV2Full p,
            bool renderaswedge,
            uint[] intensityIndicies = null,
            bool shouldShowHighlightedPoints = false,
            byte[] labelImage = null,
            bool showLabelImage = false,
        List<FLS_SegmentationObject> _segmentationObjects = null)
        {
            // No bearings means there is nothing to draw; with the grid on, at least two beams are
            // required before anything is drawn.
            if (p == null || p.BeamBearings_deg.Length == 0) return;
            if (gridEnabled && p.BeamBearings_deg.Length < 2) return;

            // Saves the state changed below; the PopAttributes at the end restores it.
            PushAttributes(AttributeMask.TextureBit | AttributeMask.ColorBufferBit |
                           AttributeMask.EnableBit | AttributeMask.PolygonBit |
                           AttributeMask.LineBit | AttributeMask.CurrentBit);

            // The image is noBeams texels wide (one column per beam) and noLines texels tall (one
            // row per range line), so BeamIntensities must hold noBeams*noLines bytes.
            int noBeams = (int)p.Packet.number_of_beams;
            int noLines = (int)p.Packet.number_of_lines;

            // The extreme bearings set the view framing and the grid's angular span.
            float bearingL_deg = p.BeamBearings_deg.Min();
            float bearingR_deg = p.BeamBearings_deg.Max();

            try
            {
                // Puts the data on unit 0 and the palette on unit 1 before the shader samplers are
                // set to those units.
                bindTexture(p.BeamIntensities, noBeams, noLines);

                if (shouldShowHighlightedPoints)
                {
                    // Starts all zero; HighlightPoints fills only the cells around the selected
                    // indices.
                    byte[] selectedIntensities = new byte[p.BeamIntensities.Length];
                    HighlightPoints(p, intensityIndicies, selectedIntensities, noBeams);
                    BindHighlightedTexture(selectedIntensities, noBeams, noLines);
                }

                if (showLabelImage && labelImage != null)
                {
                    BindLabelTexture(labelImage, noBeams, noLines);
                }

                // Read before placeViewTarget can move the target, so both branches offset the
                // geometry by the target as it was at the start of this frame.
                EVector3D old = glp.Camera.TargetENZ_cm;
                // Packet radii are in metres and drawing is in centimetres; the first line gives
                // the inner radius of the fan and the last line the outer radius.
                double wedgeRadius_cm = p.Packet.radius_of_last_line_m * 100f;
                double wedgeStartRadius_cm = p.Packet.radius_of_first_line_m * 100f;

                PushMatrix();

                // Wedge mode centres the view on the sonar and shows the histogram; otherwise the
                // wedge is placed in the world from the instrument and mounting pose.
                if (renderaswedge)
                {
                    UpdateHistogram(p.BeamIntensities);
                    placeViewTarget(glp,
                                    wedgeRadius_cm,
                                    bearingL_deg,
                                    bearingR_deg
                    );

                    if (histogramEnabled)
                        renderIntensityHistogram(glp);

                    //move drawing to NED origin
                    glTranslate(new EVector3D(0, 0, 0) - old);
                }
                else
                {
                    //wedge instrument transform
                    double crp_easting = p.Packet.instrument.crp_easting * 100;
                    // Positions are scaled from metres to centimetres, while the angles are passed
                    // through unchanged.
                    double crp_northing = p.Packet.instrument.crp_northing * 100;
                    double crp_depth = p.Packet.instrument.crp_depth * 100f;
                    double crp_gyro = p.Packet.instrument.crp_gyro;
                    double crp_roll = p.Packet.instrument.crp_roll;
                    double crp_pitch = p.Packet.instrument.crp_pitch;
                    double mnt_x = p.Packet.instrument.mnt_x;
                    double mnt_y = p.Packet.instrument.mnt_y;
                    double mnt_z = p.Packet.instrument.mnt_z;
                    double mnt_heading = p.Packet.instrument.mnt_heading;
                    double mnt_roll = p.Packet.instrument.mnt_roll;
                    double mnt_pitch = p.Packet.instrument.mnt_pitch;

                    // In 2D display the wedge is drawn flat: depth is fixed and roll and pitch are
                    // zeroed.
                    if (glp.Camera.Display2D)
                    {
                        crp_depth = -1;
                        crp_roll = 0;
                        crp_pitch = 0;
                    }

                    //translate to NED origin
                    glTranslate(crp_easting - old.x,
                      crp_northing - old.y,
                      crp_depth - old.z);

                    //rotation is of the instrument
                    glRotateToMotionSensor(crp_roll, crp_pitch, crp_gyro);

                    //added mounting offsets
                    glTranslate(mnt_x * 100, mnt_y * 100, mnt_z * 100);
                    // Mounting rotations are applied heading, then roll, then pitch, each about a
                    // negative axis.
                    Rotate(mnt_heading, 0, 0, -1);
                    Rotate(mnt_roll, 0, -1, 0);
                    Rotate(mnt_pitch, -1, 0, 0);
                }

                // The shader is loaded only once and reused on later frames.
                if (_colorTableShader == null)
                    _colorTableShader = Shader.Load("colorTable");

                if (_colorTableShader != null)
                {
                    _colorTableShader.Start();
                    // Sampler units 0 and 1 match the ActiveTexture calls in bindTexture.
                    _colorTableShader.SetUniform("texData", 0);
                    _colorTableShader.SetUniform("texPalette", 1);
                    _colorTableShader.SetUniform("Gain", (float)gain);
                    _colorTableShader.SetUniform("Alpha", (float)alpha);
                    _colorTableShader.SetUniform("Gamma", (float)gamma);
                    _colorTableShader.SetUniform("Brightness", (float)_brightness);
                    _colorTableShader.SetUniform("Contrast", (float)_contrast);

                    // highLightCheck is set to 1 for highlighted frames and back to 0 otherwise.
                    if (shouldShowHighlightedPoints)
                    {
                        // Unit 2 matches BindHighlightedTexture.
                        _colorTableShader.SetUniform("texHighlightData", 2);
                        _colorTableShader.SetUniform("highLightCheck", 1);
                    }
                    else
                    {
                        _colorTableShader.SetUniform("highLightCheck", 0);
                    }
                    if (showLabelImage && labelImage != null)
                    {
                        // Unit 3 matches BindLabelTexture.
                        _colorTableShader.SetUniform("texLabelData", 3);
                        _colorTableShader.SetUniform("labelCheck", 1);
                    }
                    else
                    {
                        _colorTableShader.SetUniform("labelCheck", 0);
                    }
                }
                //drawing
                drawWedgeTexture(wedgeStartRadius_cm,
                                    wedgeRadius_cm,
                                    p.BeamBearings_deg,
                                    noBeams,
                                    alpha);

                // The shader is stopped before the grid and markers are drawn, so those use plain
                // vertex colours.
                _colorTableShader?.Stop();

                // Drawn inside the same matrix push, so the grid follows the wedge transform.
                if (gridEnabled)
                    drawGrid(glp,
                            wedgeRadius_cm,
                            bearingL_deg,
                            bearingR_deg,
                            true
                            );

                if (showLabelImage && _segmentationObjects != null)
                    DrawSegmentationObjects(glp, _segmentationObjects);

                // Matches the PushMatrix before the view/pose branch.
                PopMatrix();
            }
            catch (Exception e)
            {
                // Logs the error and rethrows it to the caller.
                Console.WriteLine(e);
                throw;
            }

            PopAttributes();
        }


        /// <summary>
        /// Each object gets a 6 cm square at its centroid plus two lines from the centroid along
        /// its eigenvectors. World positions are in metres and are scaled by 100 to centimetres.
        /// </summary>
        void DrawSegmentationObjects(GLParameters glp, List<FLS_SegmentationObject> segmentationObjects)
        {
            if (segmentationObjects == null) return;
            foreach (var v in segmentationObjects)
            {
                //draw cross
                if (v.Linearity > 0.5)
                {
                    glColor(Color.LawnGreen);
                    LineWidth(5f);
                }
                else
                {
                    glColor(Color.Orange);
                    LineWidth(2f);
                }
                BeginLineLoop();
                // A half-size of 3 cm gives a square 6 cm across.
                double cms = 3;
                glVertex(v.CentroidWorld_m.x * 100 + cms, v.CentroidWorld_m.y * 100 + cms);
                glVertex(v.CentroidWorld_m.x * 100 + cms, v.CentroidWorld_m.y * 100 - cms);

                glVertex(v.CentroidWorld_m.x * 100 - cms, v.CentroidWorld_m.y * 100 - cms);
                glVertex(v.CentroidWorld_m.x * 100 - cms, v.CentroidWorld_m.y * 100 + cms);
                End();

                glColor(Color.Crimson);
                double length = v.BBYmax_m - v.BBYmin_m;
                double width = v.BBXmax_m - v.BBXmin_m;
                if (width > length)
                {
                    double aux = width;
                    width = length;
                    length = aux;
                }
                var v1 = new EVector3D(v.CentroidWorld_m * 100);
                var v2 = new EVector3D(v.CentroidWorld_m * 100 + v.EigenVector1World_m * 100 * length * 0.5);
                // A line loop with two vertices draws a single segment.
                BeginLineLoop();
                glVertex(v1);
                glVertex(v2);
                End();

                glColor(Color.Blue);
                var v3 = new EVector3D(v.CentroidWorld_m * 100 + v.EigenVector2World_m * 100 * width * 0.5);
                BeginLineLoop();
                glVertex(v1);
                glVertex(v3);
                End();
            }
        }

        /// <summary>
        /// For each selected index, the source intensity is copied into 20 cells in the same column
        /// (row offsets -10..9, each a step of noBeams) and 20 cells in the same row (offsets
        /// -10..9). Example: with noBeams 256 and index 1000, the column cells run from 1000-2560
        /// to 1000+2304 and the row cells from 990 to 1009.
        /// </summary>
        private static void HighlightPoints(
            WedgeInstrumentDataV2Full p,
            uint[] intensityIndicies,
            byte[] selectedIntensities,
            int noBeams
            )
        {
            int[] pTop = new int[20];
            int[] pBottom = new int[20];
            for (int i = 0; i < 20; i++)
            {
                int pTopVal = (i - 10) * noBeams;
                pTop[i] = pTopVal;
            }
            for (int i = 0; i < 20; i++)
            {
                int pBottomVal = (i - 10) * 1;
                pBottom[i] = pBottomVal;
            }

            for (int j = 0; j < intensityIndicies.Length; j++)
            {
                uint currentIndex = intensityIndicies[j];
                // currentIndex must lie within BeamIntensities, or the array access throws.
                byte currIntenisty = p.BeamIntensities[currentIndex];

                for (uint k = 0; k < 20; k++)
                {
                    int varpTop = pTop[k];
                    int varpBottom = pBottom[k];

                    // A negative offset wraps to a very large uint and fails the upper-bound test
                    // below, so cells past either end are skipped; only indices 1..Length-1 are
                    // written.
                    uint indexTop = (uint)(currentIndex + varpTop);
                    uint indexBottom = (uint)(currentIndex + varpBottom);

                    if (indexTop > 0 && indexTop < selectedIntensities.Length)
                        selectedIntensities[indexTop] = (byte)currIntenisty;
                    if (indexBottom > 0 && indexBottom < selectedIntensities.Length)
                        selectedIntensities[indexBottom] = (byte)currIntenisty;
                }
            }
        }

        /// <summary>
        /// If either bearing is beyond ±90°, the full circle is framed: target at the origin and
        /// height equal to the diameter. Otherwise the target sits halfway out along +Y and the
        /// height is the radius. The height gets a 10% margin and is converted from cm to m.
        /// Example: radius 5000 cm and bearings -60..60 give target (0, 2500, 0) and screenHeight
        /// 55 m.
        /// </summary>
        private static void placeViewTarget(
            GLParameters glp,
            double _wedgeRadius_cm,
            double bearingL_deg,
            double bearingR_deg
            )
        {
            EVector3D newTarget;
            double heigth = 0.0;

            // EFLS(full circle) code
            if (Math.Abs(bearingL_deg) > 90 || Math.Abs(bearingR_deg) > 90)
            {
                newTarget = new EVector3D(0, 0, 0);
                heigth = _wedgeRadius_cm * 2;
            }
            else
            {
                newTarget = new EVector3D(0, _wedgeRadius_cm * 0.5, 0);
                heigth = _wedgeRadius_cm;
            }

            // The target is set only when it has changed, so the camera is not reset on every
            // frame.
            if (!newTarget.equalTo(glp.Camera.TargetENZ_cm))
                glp.Camera.SetTarget(newTarget);

            glp.Camera.screenHeight_m = heigth * 0.01 * 1.1;
        }

        public static void getTicksForOuterAngle(double openingAngle, out int step, out int aL, out int aR)
        {
            // Half the opening is rounded up to a multiple of 30°. Example: opening 130 gives 65,
            // then ceil(65/30)=3, so ticks run from -90 to 90 in steps of 15; an opening of 360
            // gives -180..180.
            int halfAngle = (int)Math.Ceiling(Math.Abs(openingAngle / 2.0) / 30.0) * 30;

            step = 15;
            aL = -halfAngle;
            aR = halfAngle;
        }

        private void bindTexture(byte[] image, int _noOfBeams, int _noOfLines)
        {
            if (_textureMap == null)
                _textureMap = glGenTextures();

            if (_textureMapPalette == null)
                _textureMapPalette = glGenTextures();

            // The palette texture is uploaded again only when DirtyCheck reports a changed palette
            // hash under this object's "paletteChange" key.
            if (DirtyCheck.begin(this, "paletteChange")
                                 .add(palette.getHash())
                                 .isDirty())
            {
                // The colours go up as a one-pixel-tall texture as wide as the colour count, with
                // each int read as BGRA bytes.
                int[] colors = palette.getColors();

                GL.BindTexture(TextureTarget.Texture2D, _textureMapPalette.ID);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureBorderColor, new int[] { 1, 0, 0, 1 });
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, colors.Length, 1, 0,
                              PixelFormat.Bgra, PixelType.UnsignedByte, colors);
            }

            // The palette goes on unit 1, then unit 0 is made active with the data texture, so the
            // parameter calls below apply to the data texture.
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, _textureMapPalette.ID);

            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, _textureMap.ID);

            // Outside the image the sampler returns transparent black.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToBorder);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToBorder);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureBorderColor, new int[] { 0, 0, 0, 0 });
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);

            // Rows are single bytes per texel and may be any width, so unpack alignment must be 1
            // or rows that are not a multiple of 4 would be misread.
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            // Storage is reallocated only when the beam or line count changes; otherwise
            // TexSubImage2D overwrites the existing storage of the same size.
            if (DirtyCheck.begin(this, "imagesize")
                          .add(_noOfBeams)
                          .add(_noOfLines)
                          .isDirty())
            {
                GL.TexImage2D<byte>(TextureTarget.Texture2D, 0, PixelInternalFormat.R8, _noOfBeams, _noOfLines, 0,
                              PixelFormat.Luminance, PixelType.UnsignedByte, image);
            }
            else
                GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, _noOfBeams, _noOfLines,
                       PixelFormat.Luminance, PixelType.UnsignedByte, image);
        }

        /// <summary>
        /// Same upload pattern as bindTexture, but on unit 2 and with its own DirtyCheck key, so
        /// size changes are tracked separately.
        /// </summary>
        private void BindHighlightedTexture(byte[] image,
                                            int _noOfBeams,
                                            int _noOfLines)
        {
            if (highlightedTextureMap == null)
                highlightedTextureMap = glGenTextures();

            GL.ActiveTexture(TextureUnit.Texture2);
            GL.BindTexture(TextureTarget.Texture2D, highlightedTextureMap.ID);

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToBorder);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToBorder);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);

            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);

            DirtyCheck dc = DirtyCheck.begin(this, "highlightedImage")
                                      .add(_noOfBeams)
                                      .add(_noOfLines);

            if (dc.isDirty())
            {
                GL.TexImage2D<byte>(TextureTarget.Texture2D, 0, PixelInternalFormat.R8, _noOfBeams, _noOfLines, 0,
                PixelFormat.Luminance, PixelType.UnsignedByte, image);
            }

            else
                GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, _noOfBeams, _noOfLines,
                      PixelFormat.Luminance, PixelType.UnsignedByte, image);
        }

        /// <summary>
        /// Same upload pattern on unit 3, with its own "labelImage" size key.
        /// </summary>
        private void BindLabelTexture(byte[] labelImage,
                                            int _noOfBeams,
                                            int _noOfLines)
        {
            if (_labelTextureMap == null)
                _labelTextureMap = glGenTextures();

            GL.ActiveTexture(TextureUnit.Texture3);
            GL.BindTexture(TextureTarget.Texture2D, _labelTextureMap.ID);

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToBorder);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToBorder);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);

            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);

            DirtyCheck dc = DirtyCheck.begin(this, "labelImage")
                                      .add(_noOfBeams)
                                      .add(_noOfLines);

            if (dc.isDirty())
            {
                GL.TexImage2D<byte>(TextureTarget.Texture2D, 0, PixelInternalFormat.R8, _noOfBeams, _noOfLines, 0,
                PixelFormat.Luminance, PixelType.UnsignedByte, labelImage);
            }

            else
                GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, _noOfBeams, _noOfLines,
                      PixelFormat.Luminance, PixelType.UnsignedByte, labelImage);
        }
        /// <summary>
        /// Counts every intensity byte into its bin. A byte is always 0..255, so indexing can't go
        /// out of range. The finished array replaces the field in one assignment.
        /// </summary>
        private void UpdateHistogram(byte[] intensities)
        {
            int[] hist = new int[noColors];
            for (int i = 0; i < intensities.Length; ++i)
                ++hist[intensities[i]];

            intensityHistogram = hist;
        }

        /// <summary>
        /// A triangle strip holds two vertices per beam: outer radius at texture v=1 and inner
        /// radius at v=0. The u coordinate is the centre of that beam's texel column,
        /// (i+0.5)/noBeams. Example: with 4 beams, u is 0.125, 0.375, 0.625, 0.875.
        /// </summary>
        private static void drawWedgeTexture(double _wedgeStartRadius_cm,
                                     double _wedgeRadius_cm,
                                     float[] _beamBearings_deg,
                                     int _noOfBeams,
                                     double alpha)
        {
            double r0 = _wedgeStartRadius_cm,
                   r1 = _wedgeRadius_cm;

            double x0, y0, x1, y1;

            float[] beams = _beamBearings_deg;

            if (beams == null) return;

            // Only the enable state is saved here, because texturing is switched on just for this
            // strip.
            PushAttributes(AttributeMask.EnableBit);

            EnableTexture2D();
            glColor(1.0, 1.0, 1.0, alpha);

            BeginTriangleStrip();
            for (int i = 0; i < beams.Length; ++i)
            {
                double tx = ((double)(i + 0.5)) / (_noOfBeams);

                rb2xy(r1, beams[i], out x1, out y1);
                rb2xy(r0, beams[i], out x0, out y0);

                TexCoord(tx, 1.0);
                glVertex(x1, y1, 0);

                TexCoord(tx, 0.0);
                glVertex(x0, y0, 0);
            }

            End();

            PopAttributes();
        }

        /// <summary>
        /// Bearing is measured from +Y toward +X: 0° gives (0, r) and 90° gives (r, 0).
        /// </summary>
        private static void rb2xy(double range_cm, double bearing_deg, out double x, out double y)
        {
            y = Math.Cos(bearing_deg * (Math.PI / 180d)) * range_cm;
            x = Math.Sin(bearing_deg * (Math.PI / 180d)) * range_cm;
        }

        public static void drawGrid(GLParameters glp, double _wedgeRadius_cm,
        double abeg, double aend, bool labels_up)
        {
            // The span is twice the larger absolute bearing, capped at a full circle. Example:
            // bearings -60..45 give 120.
            double angle = Math.Max(Math.Abs(abeg), Math.Abs(aend)) * 2.0;

            if (angle > 360) angle = 360;

            PushAttributes(AttributeMask.CurrentBit);

            PushMatrix();

            // dpp is centimetres per screen pixel; labels are drawn only when the text is taller
            // than 6 px.
            double dpp = 100.0 * glp.Camera.screenHeight_m / glp.Camera.m_nWindowSizeY_px;
            double minPx0 = 6.0 * dpp;

            var coord = glp.Camera.GLGetCurrentMatrix();
            double planeDistance =
                  new EPlane(coord.P, coord.Z).DistanceToPoint(new EVector3D(0, 0, 0));

            glTranslate(0, 0, planeDistance);

            bool labels_down = !labels_up;

            double x1, y1;
            // The grid step is a rounded value near a fifth of the radius in the display unit,
            // converted back to cm. The text height is 3% of the radius.
            double nice = Geometry.FindNiceStep(_wedgeRadius_cm * 0.01 / 5, GlobalUnitScheme.GetXYUnitScale()) * 100;

            double textHeight = _wedgeRadius_cm * 0.03;

            LineWidth(1.0f);
            glColor(Color.White);

            // Range rings stop at the radius rounded up to a whole step. Example: radius 5000 cm
            // with step 1000 gives 5000.
            double maxrange = Math.Ceiling((_wedgeRadius_cm - 1) / nice) * nice;

            getTicksForOuterAngle(angle, out var vstep, out var hleft, out var hright);

            if (textHeight > minPx0)
                for (double r = nice; r <= maxrange; r += nice)
                {
                    string sr = (r / 100.0 * GlobalUnitScheme.GetXYUnitScale()).ToString();

                    double a1;
                    // Below 180°, range labels go at both fan edges; for wider fans they are
                    // placed once along bearing 0.
                    if (angle < 180)
                    {
                        a1 = hleft;
                        rb2xy(r, a1, out x1, out y1);
                        DrawString(x1, y1, 0, sr, -a1, 90, textHeight, textHeight,
                        xAlign.Right, yAlign.Middle, null, labels_down);

                        a1 = hright;
                        rb2xy(r, a1, out x1, out y1);
                        DrawString(x1, y1, 0, sr, -a1, 90, textHeight, textHeight,
                        xAlign.Left, yAlign.Middle, null, labels_down);
                    }
                    else
                    {
                        a1 = 0;
                        rb2xy(r, a1, out x1, out y1);
                        DrawString(x1, y1, 0, sr, -a1, 90, textHeight, textHeight,
                        xAlign.Left, yAlign.Bottom, null, labels_down);
                    }
                }

            if (textHeight > minPx0)
                for (int a = hleft; a <= hright; a += vstep)
                {
                    // -180 is skipped because it coincides with +180 when the full circle is
                    // drawn.
                    if (a != -180)
                    {
                        rb2xy(maxrange, a, out x1, out y1);

                        yAlign valign = labels_down ? yAlign.Bottom : yAlign.Top;
                        DrawString(x1, y1, 0, a.ToString("D"), -a, 90, textHeight, textHeight * 1.0,
                        xAlign.Middle, valign, null, labels_down);
                    }
                }

            // The faint grid has arcs sampled every 2° and spokes every 2*vstep degrees.
            glColor(255, 255, 255, 35);

            for (double r = nice; r <= maxrange; r += nice)
            {
                BeginLineStrip();

                for (int a = hleft; a <= hright; a += 2)
                {
                    rb2xy(r, a, out x1, out y1);
                    glVertex(x1, y1, 0);
                }

                End();
            }

            for (int a = hleft; a <= hright; a += vstep * 2)
                if (a != -180)
                {
                    rb2xy(maxrange, a, out x1, out y1);

                    BeginLines();

                    glVertex(x1, y1, 0);
                    glVertex(0f, 0f, 0f);

                    End();
                }

            PopMatrix();
            PopAttributes();
        }

        /// <summary>
        /// A 256×256 box is scaled to 10% of the screen width and placed near the lower-right of
        /// the view. Bar heights are log-scaled so the largest bin reaches 255. Example: max 1000
        /// and bin count 10 give 255*ln10/ln1000 = 85. A count of 1 gives zero height, and if the
        /// max is 1 every bar is zero.
        /// </summary>
        private void renderIntensityHistogram(GLParameters glp)
        {
            EVector3D target = glp.Camera.TargetENZ_cm;

            PushMatrix();
            PushAttributes(AttributeMask.TextureBit | AttributeMask.CurrentBit);

            double width = glp.Camera.screenWidth_m * 100.0 * 0.1;
            double dist = width * 0.3;

            double dx = glp.Camera.screenWidth_m * 100.0 * 0.5 - width - dist;
            double dy = glp.Camera.screenHeight_m * 100.0 * 0.5 - dist;

            EVector3D right = glp.Camera.m_CamX, up = glp.Camera.m_CamY;

            // Adding and then subtracting target leaves a pure screen-space offset (right by dx,
            // down by dy); the rotation that follows keeps the box aligned with the screen.
            glTranslate(target + right * dx - up * dy - target);
            Rotate(glp.Camera.ZAngle_deg, 0, 0, -1);

            Scale(width / 255.0, width / 255.0, 1.0);

            DisableTexture2D();
            glColor(255, 255, 255, 60);

            BeginLineLoop();
            glVertex(0, 0);
            glVertex(255, 0);
            glVertex(255, 255);
            glVertex(0, 255);
            End();

            int maxHeight = intensityHistogram.Max(); // max height pixel column
            glColor(255, 255, 255, 100);

            BeginLines();
            if (maxHeight > 0)
            {
                double dlh = Math.Log((double)maxHeight);
                for (int i = 0; i < intensityHistogram.Length; ++i)
                {
                    double unscaledHeight = intensityHistogram[i] > 0 && dlh > 0
                        ? 255.0 * Math.Log((double)intensityHistogram[i]) / dlh
                        : 0.0;
                    glVertex(i, 0);
                    glVertex(i, unscaledHeight);
                }
            }
            End();
            PopAttributes();
            PopMatrix();
        }

        #region EFLS
        /// <summary>
        /// The second argument of each entry names the field being edited, so renaming a field
        /// without updating its string breaks that control.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addBool("Grid", "gridEnabled");
            dgc.addBool("Histogram", "histogramEnabled");

            dgc.addSlider("Opacity", "alpha", "%", 100, 0, 1);
            dgc.addCategory("Gain and adjustments");
            dgc.addSlider("Gain", "gain", "", 1, 1, 10, "Gain intensity");
            dgc.addSlider("Gamma", "gamma", "%", 1, 0, 20);
            dgc.addSlider("Brightness", nameof(_brightness), "%", 1, -1, 1);
            dgc.addClass(palette);
        }

        #endregion

        #region Serializer
        /// <summary>
        /// The key strings are the stored names; changing them means earlier saved values are no
        /// longer loaded.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref gain, "Gain", 1.0);
            ser.SerializeDouble(ref alpha, "Opacity", 0.8);

            ser.SerializeSerializable(palette, "Palette");

            ser.SerializeDouble(ref gamma, nameof(gamma), 1.0);

            ser.SerializeFloat(ref _brightness, nameof(_brightness), 0);
        }

        /// <summary>
        /// Nothing is stored as a list.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        { }
        public string GetTypeName() { return nameof(WedgeDrawing); }
        #endregion Serializer
    }
}
