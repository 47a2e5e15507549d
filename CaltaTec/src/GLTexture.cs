using System;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    /// <summary>
    /// Basic texture class. Support for functions creating textures from 
    /// loaded disc files.
    /// </summary>
    public class GLTexture
    {
        public eGl.GlTextureMap m_nTextureName;
        public int m_nW_px;
        public int m_nH_px;
        public float m_fScaleu; // What is needed to make power of 2?
        public float m_fScalev; // What is needed to make power of 2?
        public string FileName = "";

        /// <summary>
        /// Load texture from picture file in any standar picture file format. 
        /// </summary>
        public void Load(string sFile)
        {            
            FileName = sFile;
            // Width doubles as the load flag: 0 means not tried, -1 means tried and failed. Load
            // is therefore attempted once even if it fails, but FileName is still overwritten on
            // every call.
            if (m_nW_px != 0) return; // We probably already loaded the file.
            if (sFile == null) return;
            m_nW_px = -1; // we have tried to load, but couldn't so we need to mark it.
            try
            {
                int[] aPixels = null;
                int w_px = 8; // ... default size.
                int h_px = 8;

                if (System.IO.File.Exists(sFile))
                {
                    aPixels = loadPixels(sFile, ref w_px, ref h_px);
                }

                // A missing or unreadable file yields an 8 by 8 opaque grey texture instead of an
                // error.
                if (aPixels == null) // then we could not load the file, so just use a grey blank picture.
                {
                    aPixels = new int[w_px * h_px];

                    // fill it with opaque grey
                    for (int y = 0; y < h_px; y++)
                    {
                        for (int x = 0; x < w_px; x++)
                        {
                            int r = 150;
                            int g = 150;
                            int b = 150;
                            aPixels[x + y*w_px] = unchecked((int)0xff000000) | (r << 16) | (g << 8) | b;
                        }
                    }
                }

                int glw_px = 1;
                int glh_px = 1;

                aPixels = convertToOpenglSize(aPixels, w_px, h_px, ref glw_px, ref glh_px);

                // The fraction of the padded texture holding real pixels. For example, a 300 px
                // wide image padded to 512 gives u = 0.5859, so texture coordinates should be
                // scaled by this.
                m_fScaleu = ((float)w_px / (float)glw_px);
                m_fScalev = ((float)h_px / (float)glh_px);

                m_nTextureName = eGl.glGenTextures();
                eGl.BindTexture2D(m_nTextureName.ID);
                // Set texture wrap mode to repeat, so the outside edges blend in.
                eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);

                // Nice smoothing.
                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);

                // Push the texture to the graphics driver.
                eGl.TexImage2DAlpha(glw_px, glh_px, aPixels);

                m_nW_px = w_px; // Width of original picture that this texture originates from
                m_nH_px = h_px; // Height of original picture that this texture originates from
            }
            catch (System.Exception e)
            {
                Console.WriteLine("*** " + e.Message);
            }
        }

        /// <summary>
        /// Pads to the next power of two at or above each side. For example, 300x100 becomes
        /// 512x128, with the original in the first rows and columns and white filling the rest. If
        /// the input is null, the output is null and glw/glh are left untouched.
        /// </summary>
        public static int[] convertToOpenglSize(int[] aPixels, int w, int h, ref int glw_px, ref int glh_px)
        {
            // We need to make sure the texture has power of 2: 1,2,4,8,16,32,64,128,256,512,1024
            if (aPixels == null) return null;

            glw_px = 1;
            glh_px = 1;
            while (glw_px < w) glw_px *= 2; // OpenGL works with width and height of 2^number
            while (glh_px < h) glh_px *= 2; // OpenGL works with width and height of 2^number

            // When the texture is smaller than the next power of 2, pad with white pixels at the borders.
            int[] pixels = new int[glw_px * glh_px];
            int originalTexturePixelsIndex = 0;
            int glTexturePixelsIndex = 0;
            for (uint y = 0; y < h; y += 1)
            {
                for (uint x = 0; x < w; x += 1)
                {
                    pixels[glTexturePixelsIndex++] = aPixels[originalTexturePixelsIndex++];
                }
                for (int x = 0; x < (glw_px - w); x++)
                {
                    pixels[glTexturePixelsIndex++] = unchecked((int)0xffffffff);
                }
            }
            // Fills the remaining rows entirely, after the last source row.
            for (int i = 0; i < (glh_px - h) * glw_px; i++)
            {
                pixels[glTexturePixelsIndex++] = unchecked((int)0xffffffff);
            }
            return pixels;
        }

        /// <summary>
        /// Function that reads an image from a file into a OpenGL compatible image.
        /// The rows are stored bottom-up.
        /// </summary>
        public unsafe static int[] loadPixels(System.String sFile, ref int w, ref int h)
        {
            try
            {
                System.Drawing.Bitmap image;
                image = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(sFile);
                w = image.Width;
                h = image.Height;

                int[] pixels = new int[w * h];
                System.Drawing.Imaging.BitmapData data = image.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                int* src = (int*)(void*)data.Scan0;
                int index = 0;
                // The destination starts at the last row and steps back two rows after each copied
                // row, which flips the image vertically to match GL's bottom-up row order.
                int index2 = w * (h - 1);
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x += 1)
                    {
                        pixels[index2++] = src[index++];
                    }
                    index2 -= w * 2;
                }
                // Assumes a stride equal to w*4, which Format32bppArgb lock data has. Any
                // exception, for example an unreadable file, returns null, and the caller then
                // uses the grey image.
                image.UnlockBits(data); data = null;
                image.Dispose(); image = null;
                return pixels;
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Function that reads an image from a memory stored System.Drawing.Bitmap into a OpenGL compatible image.
        /// </summary>
        public unsafe static int[] loadPixelsFromBitmap(System.Drawing.Bitmap bm)
        {
            try
            {
                // Unlike loadPixels, rows are kept top-down and the bitmap is not disposed; the
                // caller owns it.
                int[] pixels = new int[bm.Width * bm.Height];
                System.Drawing.Imaging.BitmapData data = bm.LockBits(new System.Drawing.Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                int w = bm.Width;
                int h = bm.Height;
                int* src = (int*)(void*)data.Scan0;
                int index = 0;
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x += 1)
                    {
                        pixels[index] = src[index];
                        index++;
                    }
                }
                bm.UnlockBits(data);
                return pixels;
            }
            catch (System.Exception)
            {
            }
            return null;
        }
    }
}
