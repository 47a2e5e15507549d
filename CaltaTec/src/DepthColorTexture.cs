using System.Linq;
using System.Windows.Forms;

namespace CaltaTec
{
    public class DepthColorTexture
    {
        eGl.GlTextureMap texture1dname = new eGl.GlTextureMap();
        int[] texture1dpixels;

        public void setColors(int[] colors)
        {
            texture1dpixels = colors;
            texture1dname.delete();
        }

        void createTexture()
        {
            if (texture1dpixels == null || texture1dpixels.Length == 0)
            {
                // Without colours set, a 256-entry rainbow palette is packed as opaque 0xAARRGGBB
                // with alpha 255.
                byte[][] palette = GLParameters.calcRainbowPalette(256);

                texture1dpixels = new int[palette.Length];
                for (int i = 0; i < palette.Length; i++)
                {
                    int pixel = 255;

                    pixel <<= 8;
                    pixel |= palette[i][0];

                    pixel <<= 8;
                    pixel |= palette[i][1];

                    pixel <<= 8;
                    pixel |= palette[i][2];

                    texture1dpixels[i] = pixel;
                }
            }

            texture1dname.genTexture();
            eGl.BindTexture1D(texture1dname.ID);

            // Clamping keeps depths outside the range at the end colours instead of wrapping round
            // the scale.
            eGl.Texture1DWrap(eGl.eTextureWrapMode.ClampToEdge);
            eGl.TexImage1DAlpha(texture1dpixels.Length, texture1dpixels);
        }

        public void startDrawing()
        {
            eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.EnableBit, eGl.AttributeMask.TextureBit });
            // setColors deletes the texture, so it is rebuilt here on the next draw.
            if (texture1dpixels == null || texture1dpixels.Length == 0 || (!texture1dname.isValid()))
            {
                createTexture();
            }

            eGl.EnableTexture1D();
            eGl.EnableTextureGenS();

            eGl.BindTexture1D(texture1dname.ID);

            eGl.Texture1DMinMagFilter(eGl.eTextureMinFilter.Linear, eGl.eTextureMagFilter.Linear);
            eGl.TextureGenSModeLinear();
        }

        /// <summary>
        /// Defines the linear texture generation plane for the s coordinate, so that the 1D color texture
        /// follows the z value. A z value equal to colorCenter_z maps to the middle of the color scale.
        /// </summary>
        /// <param name="colorCenter_z">The z value the lies in the center of the color scale</param>
        /// <param name="playCenter_z">The number of centimeters colorCenter_z is from the center of the display volumen</param>
        /// <param name="range_cm">The z range covered by the whole color scale</param>
        public void setupTexGen(double colorCenter_z, double playCenter_z, double range_cm)
        {
            double x = 0.0;
            double y = 0.0;
            double z = 1.0 / range_cm; //range
            // s = z/range + w, so z equal to colorCenter_z - playCenter_z gives s = 0.5. With
            // range 1000, a point 500 cm above that gives s = 1.
            double w = (playCenter_z - colorCenter_z) * z + 0.5; //offset
            eGl.TextureGenS(new double[] { x, y, z, w });

        }

        public void endDrawing()
        {
            // Must pair with startDrawing, which pushes the enable and texture state.
            eGl.PopAttributes();
        }
    }
}
