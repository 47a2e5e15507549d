/*
 * Holds a colour palette as packed ARGB ints and draws with it as a two-row GL texture whose width
 * is padded to a power of two. Drawing code brackets its geometry between a start call and the
 * matching end call. The start call pushes GL state, binds the texture and refreshes its pixels
 * from the palette. Geometry then picks colours either through setColor texture coordinates or, in
 * the fitted and scaled modes, through a texture matrix that maps values onto the palette. The
 * texture is created on the first start call, and changes made by setColors appear at the next
 * start. getScaleValue places a value between minimum and maximum as a fraction from 0 to 1.
 */
using static CaltaTec.eGl;

using Alvetro.Common.MGeometry;

using System;
using System.Collections.Generic;

namespace CaltaTec
{
    public class PaletteTexture
    {

        /// <summary>
        /// colors holds one packed ARGB int per palette entry. texturename and texturepixels stay
        /// null until the first start call.
        /// </summary>
        GlTextureMap texturename; int[] colors;
        int[] texturepixels;
        int texWidth;

        public PaletteTexture(int[] colors)
        {
            this.colors = colors;
        }

        /// <summary>What getScaleValue reads from a point.</summary>
        public enum ScaleParameter { Height, Intensity, Red, Green, Blue }

        float minimum, maximum;

        /// <summary>
        /// A palette of width x height colours given as RGBA bytes, row by row, spanning the values from minimum to
        /// maximum; glControl is the GL window it is drawn in.
        /// </summary>
        public PaletteTexture(Controls.OpenGLWinFormsControl glControl, byte[] rgba, int width, int height, float minimum, float maximum)
        {
            // Each RGBA quadruple is packed as ARGB: bytes (10,20,30,255) become 0xFF0A141E. rgba
            // needs at least 4 × width × height bytes.
            colors = new int[width * height];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = rgba[4 * i + 3] << 24 | rgba[4 * i] << 16 | rgba[4 * i + 1] << 8 | rgba[4 * i + 2];
            this.minimum = minimum;
            this.maximum = maximum;
        }

        /// <summary>Where a point falls on the palette, 0 at minimum and 1 at maximum, by the value parameter picks.</summary>
        public double getScaleValue(ScaleParameter parameter, double z, double intensity, byte r, byte g, byte b)
        {
            double value = parameter == ScaleParameter.Intensity ? intensity : parameter == ScaleParameter.Red ? r :
                           parameter == ScaleParameter.Green ? g : parameter == ScaleParameter.Blue ? b : z;
            // With minimum 100 and maximum 200, a value of 150 gives 0.5. Values outside the range
            // give results below 0 or above 1, and equal bounds make the divisor zero.
            return (value - minimum) / (maximum - minimum);
        }

        public int[] getPalette()
        {
            return colors;
        }
        private void createTexture()
        {
            // (texture width must be a power of two)
            int tmp = 1;
            while (tmp < colors.Length) tmp *= 2; texWidth = tmp;
            texturepixels = new int[tmp * 2];
            updateTexture();

            // Any earlier texture is deleted so that recreating it does not leak the old one.
            if (texturename != null) glDeleteTextures(texturename);

            texturename = glGenTextures(); BindTexture2D(texturename.ID);
            Texture2DWrap(eTextureWrapMode.ClampToEdge);
            TexImage2DAlpha(texturepixels.Length / 2, 2, texturepixels);
        }

        private void updateTexture()
        {
            // Both rows get the palette, and the spare columns repeat the last colour so sampling
            // past the end gives that colour. This requires at least one colour.
            Array.Copy(colors, texturepixels, colors.Length);
            Array.Copy(colors, 0, texturepixels, texturepixels.Length / 2, colors.Length);
            if (colors.Length < texturepixels.Length)
            {
                for (int i = colors.Length; i < texturepixels.Length / 2; i++)
                {
                    texturepixels[i] = colors[colors.Length - 1];
                    texturepixels[i + texturepixels.Length / 2] = colors[colors.Length - 1];
                }
            }
            // Only the first row is forced opaque. The second row keeps each colour's own alpha.
            for (int i = 0; i < texturepixels.Length / 2; i++)
            {
                texturepixels[i] |= unchecked((int)0xFF000000);
            }
        }

        // draws one line of the texture at the specified location
        public void startDrawing(double opacity = 1.0)
        {
            // endDrawing pops this push, so each startDrawing must be paired with one endDrawing.
            PushAttributes(AttributeMask.EnableBit, AttributeMask.TextureBit);
            if (texturepixels == null) createTexture();
            EnableTexture2D(); DisableTextureGenST();
            BindTexture2D(texturename.ID);
            TextureEnvMode_Replace();
            setWrapAndBorder(null);
            // Pixels are refreshed on every start, so palette edits made through setColors appear
            // without recreating the texture.
            updateTexture();
            SubImage2DAlpha(texturepixels, texturepixels.Length / 2, 2);
            Texture2DMinMagFilter(eTextureMinFilter.Linear);

            // Modulate multiplies the texture by white with alpha opacity, so opacity scales the
            // drawn alpha.
            EnableBlend(); glColor(1, 1, 1, opacity); TextureEnvMode_Modulate();
        }

        public void startDrawingFittet(bool blend = true, float[] borderColor = null)
        {
            PushAttributes(AttributeMask.EnableBit, AttributeMask.TextureBit, AttributeMask.TransformBit);
            if (texturepixels == null) createTexture();
            EnableTexture2D(); DisableTextureGenST(); BindTexture2D(texturename.ID); TextureEnvMode_Replace();
            setWrapAndBorder(borderColor);
            updateTexture();

            SubImage2DAlpha(texturepixels, texturepixels.Length / 2, 2);
            Texture2DMinMagFilter(blend ? eTextureMinFilter.Linear : eTextureMinFilter.Nearest);

            // The texture matrix maps s 0..1 onto texel centres. With 100 colours and a width of
            // 128, the scale is 99/128 and the shift 0.5/128, so s = 1 lands on texel 99.5/128. t
            // is mapped to 0.25 + 0.5t, running from the centre of the first row to the centre of
            // the second.
            float pixelShift = 0.5f / texWidth;
            MatrixModeTexture();
            float scale = (colors.Length - 1f) / texWidth;
            PushMatrix(); LoadIdentity();
            if (blend) glTranslate(pixelShift, 0.25, 0.0);
            else glTranslate(0, 0.25, 0.0);
            Scale(scale, 0.5, 1.0);
            MatrixModeModelView();
        }

        private static void setWrapAndBorder(float[] borderColor)
        {
            if (borderColor == null) return;
            if (borderColor.Length != 4) return;

            Texture2DWrap(eGl.eTextureWrapMode.ClampToBorder);
            Texture2DBorder(borderColor);
        }

        public void StartDrawingScaled(float minimum_value, float maximum_value)
        {
            // The fitted mapping is extended so a raw value v gives s = (v - minimum_value) /
            // range. For example, bounds 100 to 200 and v 150 give 0.5.
            startDrawingFittet();
            float range = maximum_value - minimum_value;
            MatrixModeTexture();
            Scale(1 / range, 1, 1);
            glTranslate(-minimum_value, 0, 0);
            MatrixModeModelView();
        }
        // set texture-coordinates for the correct color.
        public void setColor(int index)
        {
            // index 5 in a 128-wide texture gives s = 5.5/128 and t = 0.25, the centre of that
            // texel in the opaque first row.
            double x = index + 0.5; double y = 0.5; double tx = texturepixels.Length * 0.5, ty = 2;
            double x2 = x / tx; double y2 = y / ty;
            TexCoord(x2, y2);
        }

        public void setColor(double colorindex, double light)
        {
            // Both inputs are clamped. light 0 gives t 0.25, the first row, and light 1 gives t
            // 0.75, the second row, so values in between blend the rows under linear filtering.
            if (colorindex > colors.Length - 1) colorindex = colors.Length - 1;
            if (colorindex < 0) colorindex = 0;
            if (light < 0) light = 0;
            if (light > 1) light = 1;
            double x = colorindex + 0.5; double y = light + 0.5; double tx = texturepixels.Length * 0.5, ty = 2;
            double x2 = x / tx; double y2 = y / ty;
            TexCoord(x2, y2);
        }

        public void endDrawing()
        {
            PopAttributes();
        }

        public void endDrawingFittet()
        {
            // This pops the texture matrix pushed by startDrawingFittet before the attributes, and
            // leaves modelview mode current.
            MatrixModeTexture(); PopMatrix(); MatrixModeModelView();
            PopAttributes();
        }
        public void endDrawingScaled()
        {
            endDrawingFittet();
        }

        public void setColors(List<EVector3D> source)
        {
            if (source == null) return;
            if (colors == null) return;
            // At most the current palette size is copied and extra entries are ignored, so the
            // palette never changes length.
            int k = Math.Min(source.Count, colors.Length);
            for (int i = 0; i < k; i++)
            {
                colors[i] = source[i].toArgb();
            }
        }


        public int getNumColors()
        {
            return colors.Length;
        }
    }
}
