using System;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec.Textures
{
    /// <summary>
    /// A 2D texture whose pixels are kept in memory and uploaded when it is bound: SetValues may be called on
    /// any thread, Bind where the GL context is current. A width of 0 is taken from the first SetValues
    /// (the data's length over the height).
    /// </summary>
    public class Texture2D
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }

        public PixelInternalFormat InternalPixelFormat = PixelInternalFormat.Rgba;
        public TextureWrapMode TextureWrapModeS = TextureWrapMode.Repeat;
        public TextureWrapMode TextureWrapModeT = TextureWrapMode.Repeat;
        public TextureMinFilter TextureFilterMin = TextureMinFilter.Linear;
        public TextureMagFilter TextureFilterMag = TextureMagFilter.Linear;
        public float[] BorderColor;

        protected readonly object _sync = new object();
        protected float[] _values;
        private byte[] _bytes;
        protected PixelFormat _format;
        protected bool _dirty;
        private eGl.GlTextureMap _texture;

        public Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Number of components per pixel of a pixel format.</summary>
        protected static int Components(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Rgba: case PixelFormat.Bgra: return 4;
                case PixelFormat.Rgb: case PixelFormat.Bgr: return 3;
                case PixelFormat.Rg: case PixelFormat.LuminanceAlpha: return 2;
                default: return 1;
            }
        }

        /// <summary>Sets all pixels (rows of Width pixels, Height rows) as floats in the given format.</summary>
        public void SetValues(float[] values, PixelFormat format)
        {
            lock (_sync)
            {
                Width = values.Length / (Height * Components(format));
                _values = values;
                _bytes = null;
                _format = format;
                _dirty = true;
            }
        }

        /// <summary>Sets all pixels as bytes in the given format.</summary>
        public void SetValuesByte(byte[] values, PixelFormat format)
        {
            lock (_sync)
            {
                Width = values.Length / (Height * Components(format));
                _bytes = values;
                _values = null;
                _format = format;
                _dirty = true;
            }
        }

        /// <summary>Sets all pixels as packed 32-bit colours (0xAARRGGBB, as Color.ToArgb; Bgra lays them out in memory order).</summary>
        public void SetValuesByte(int[] values, PixelFormat format)
        {
            byte[] bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            SetValuesByte(bytes, format);
        }

        /// <summary>Binds the texture to the active texture unit, uploading pixels set since the last bind.</summary>
        public void Bind()
        {
            if (!_texture.isValid())
            {
                _texture = eGl.glGenTextures();
                _dirty = true;
            }
            GL.BindTexture(TextureTarget.Texture2D, _texture.ID);
            lock (_sync)
            {
                if (!_dirty || Width <= 0 || Height <= 0)
                    return;
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapModeS);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapModeT);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureFilterMin);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureFilterMag);
                if (BorderColor != null)
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureBorderColor, BorderColor);
                GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
                if (_bytes != null)
                    GL.TexImage2D(TextureTarget.Texture2D, 0, InternalPixelFormat, Width, Height, 0, _format, PixelType.UnsignedByte, _bytes);
                else if (_values != null)
                    GL.TexImage2D(TextureTarget.Texture2D, 0, InternalPixelFormat, Width, Height, 0, _format, PixelType.Float, _values);
                GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
                _dirty = false;
            }
        }
    }
}
