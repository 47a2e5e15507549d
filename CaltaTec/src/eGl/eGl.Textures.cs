using System;
using System.Collections.Concurrent;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    public static partial class eGl
    {
        /// <summary>
        /// A GL texture name. A map that is collected without being deleted queues its name; cleanup(), called
        /// where the GL context is current, deletes the queued names.
        /// </summary>
        public class GlTextureMap
        {
            private static readonly ConcurrentQueue<int> _orphans = new ConcurrentQueue<int>();

            public int ID { get; private set; }

            /// <summary>A map without a texture yet (genTexture makes one).</summary>
            public GlTextureMap()
            {
            }

            internal GlTextureMap(int id)
            {
                ID = id;
            }

            /// <summary>Makes a new texture name for the map, deleting the one it held.</summary>
            public void genTexture()
            {
                delete();
                ID = GL.GenTexture();
                GC.ReRegisterForFinalize(this);
            }

            ~GlTextureMap()
            {
                if (ID > 0)
                    _orphans.Enqueue(ID);
            }

            public void delete()
            {
                if (ID > 0)
                    GL.DeleteTexture(ID);
                ID = 0;
                GC.SuppressFinalize(this);
            }

            /// <summary>Deletes the textures of collected maps.</summary>
            public static void cleanup()
            {
                int id;
                while (_orphans.TryDequeue(out id))
                    GL.DeleteTexture(id);
            }
        }

        public static GlTextureMap glGenTextures() { return new GlTextureMap(GL.GenTexture()); }
        public static void glDeleteTextures(GlTextureMap t) { t?.delete(); }
        public static bool isValid(this GlTextureMap t) { return t != null && t.ID > 0 && GL.IsTexture(t.ID); }

        public static void EnableTexture1D() { GL.Enable(EnableCap.Texture1D); }
        public static void DisableTexture1D() { GL.Disable(EnableCap.Texture1D); }
        public static void EnableTexture2D() { GL.Enable(EnableCap.Texture2D); }
        public static void DisableTexture2D() { GL.Disable(EnableCap.Texture2D); }
        public static void BindTexture1D(int id) { GL.BindTexture(TextureTarget.Texture1D, id); }
        public static void BindTexture2D(int id) { GL.BindTexture(TextureTarget.Texture2D, id); }

        public static void Texture1DWrap(eTextureWrapMode mode)
        {
            GL.TexParameter(TextureTarget.Texture1D, TextureParameterName.TextureWrapS, (int)mode);
        }

        public static void Texture2DWrap(eTextureWrapMode mode)
        {
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)mode);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)mode);
        }

        public static void Texture1DMinMagFilter(eTextureMinFilter min, eTextureMagFilter mag = eTextureMagFilter.Linear)
        {
            GL.TexParameter(TextureTarget.Texture1D, TextureParameterName.TextureMinFilter, (int)min);
            GL.TexParameter(TextureTarget.Texture1D, TextureParameterName.TextureMagFilter, (int)mag);
        }

        /// <summary>Sets the filters; without a mag filter the min filter's kind is used for both.</summary>
        public static void Texture2DMinMagFilter(eTextureMinFilter min, eTextureMagFilter? mag = null)
        {
            var m = mag ?? (min == eTextureMinFilter.Nearest ? eTextureMagFilter.Nearest : eTextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)min);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)m);
        }

        /// <summary>Uploads 0xAARRGGBB pixels to the bound 1D texture.</summary>
        public static void TexImage1DAlpha(int width, int[] argb)
        {
            GL.TexImage1D(TextureTarget.Texture1D, 0, PixelInternalFormat.Rgba, width, 0, PixelFormat.Bgra, PixelType.UnsignedByte, argb);
        }

        /// <summary>Uploads 0xAARRGGBB pixels (rows bottom-up) to the bound 2D texture.</summary>
        public static void TexImage2DAlpha(int width, int height, int[] argb)
        {
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, PixelFormat.Bgra, PixelType.UnsignedByte, argb);
        }

        /// <summary>Uploads one coverage byte per pixel to the bound 2D texture as an alpha texture.</summary>
        public static void TexImage2DAlpha(int width, int height, byte[] alpha)
        {
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Alpha, width, height, 0, PixelFormat.Alpha, PixelType.UnsignedByte, alpha);
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
        }

        /// <summary>Uploads 32-bit BGRA pixels (a locked bitmap's memory) to the bound 2D texture.</summary>
        public static void TexImage2D(int width, int height, IntPtr bgra)
        {
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, PixelFormat.Bgra, PixelType.UnsignedByte, bgra);
        }

        /// <summary>Uploads 32-bit pixels (0xAARRGGBB, a locked bitmap's memory) to the bound 2D texture.</summary>
        public static void TexImage2DAlpha(int width, int height, IntPtr argb) { TexImage2D(width, height, argb); }

        /// <summary>Replaces the bound 2D texture's pixels from a locked bitmap's memory (0xAARRGGBB).</summary>
        public static void SubImage2DAlpha(IntPtr argb, int width, int height)
        {
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, width, height, PixelFormat.Bgra, PixelType.UnsignedByte, argb);
        }

        public static void Texture2DBorder(float[] rgba) { GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureBorderColor, rgba); }

        /// <summary>Replaces the bound 2D texture's pixels (0xAARRGGBB).</summary>
        public static void SubImage2DAlpha(int[] argb, int width, int height)
        {
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, width, height, PixelFormat.Bgra, PixelType.UnsignedByte, argb);
        }

        public static void TextureEnvMode_Replace() { GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Replace); }
        public static void TextureEnvMode_Modulate() { GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Modulate); }

        public static void TextureGenSModeLinear() { GL.TexGen(TextureCoordName.S, TextureGenParameter.TextureGenMode, (int)TextureGenMode.ObjectLinear); }
        public static void TextureGenTModeLinear() { GL.TexGen(TextureCoordName.T, TextureGenParameter.TextureGenMode, (int)TextureGenMode.ObjectLinear); }
        public static void TextureGenS(double[] plane) { GL.TexGen(TextureCoordName.S, TextureGenParameter.ObjectPlane, plane); }
        public static void TextureGenT(double[] plane) { GL.TexGen(TextureCoordName.T, TextureGenParameter.ObjectPlane, plane); }
        public static void EnableTextureGenS() { GL.Enable(EnableCap.TextureGenS); }
        public static void DisableTextureGenST() { GL.Disable(EnableCap.TextureGenS); GL.Disable(EnableCap.TextureGenT); }

        /// <summary>Texture coordinates s and t from the vertex position through the planes s and t.</summary>
        public static void EnableTextureGen_Linear(double[] s, double[] t)
        {
            TextureGenSModeLinear(); TextureGenS(s); GL.Enable(EnableCap.TextureGenS);
            TextureGenTModeLinear(); TextureGenT(t); GL.Enable(EnableCap.TextureGenT);
        }
    }
}
