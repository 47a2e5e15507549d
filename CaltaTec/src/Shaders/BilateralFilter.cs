/*
 * Smooths a color texture with a depth-guided bilateral kernel into its own float render target.
 * Init sizes an RGB render target and loads the "bilateral" shader once. SetParams clamps the
 * kernel and rebuilds a table of spatial Gaussian weights. Shade binds color to unit 0 and depth
 * to unit 1, uploads the table and both sigmas, and draws one screen-sized quad into the render
 * target, which GetColorTexture then exposes. Shade does nothing until an Init call has succeeded,
 * because IsValid stays false otherwise.
 */
#region

using System;
using OpenTK.Graphics.OpenGL;
using Alvetro.Utils;

#endregion

namespace CaltaTec.Shaders
{
    public class BilateralFilter : IglFilter
    {
        /// <summary>
        /// Largest accepted kernel half size. The weight table holds (7 + 1) squared = 64 entries,
        /// so any clamped size fits.
        /// </summary>
        private const uint KernelMaxHalfSize = 7;
        /// <summary>
        /// When true, Shade does not push its own orthographic projection and identity modelview,
        /// and draws with whatever matrices the caller has set.
        /// </summary>
        public bool UseCurrentViewport;
        /// <summary>
        /// Spatial weights for one quadrant of the kernel, stored row by row with a stride of half
        /// size + 1. Only the first (half + 1) squared entries are meaningful.
        /// </summary>
        private readonly float[] _dampingPixelDist;
        private readonly Fbo _fbo;
        private uint _halfSpatialSize;
        private float _spatialSigma;
        private float _depthSigma;
        private Shader _shader;

        public BilateralFilter()
        {
            _fbo = new Fbo();
            _dampingPixelDist = new float[(KernelMaxHalfSize + 1) * (KernelMaxHalfSize + 1)];
            // The defaults are half size 2, spatial sigma 2 and depth sigma 0.4, and the table is
            // filled even before Init.
            SetParams(2, 2.0f, 0.4f);
        }

        public override void Reset()
        {
            base.Reset();
            _shader?.Reset();
            _fbo?.Reset();
        }

        public override bool Init(int width, int height)
        {
            if (width == 0 || height == 0)
            {
                ECrashLog.sLogMessage("[BilateralFilte] Error in size");
                return false;
            }

            // IsValid is cleared first, so a failed re-Init leaves Shade returning at once.
            IsValid = false;
            // FBO
            if (!_fbo.init(width, height))
            {
                ECrashLog.sLogMessage("[BilateralFilte] Could not initialize FBO");
                Reset();
                return false;
            }

            if (!_fbo.Start())
            {
                ECrashLog.sLogMessage("[BilateralFilte] Could not start FBO");
                Reset();
                return false;
            }

            // The color attachment uses float RGB with nearest sampling.
            _fbo.initColor(PixelInternalFormat.Rgb, PixelFormat.Rgb, PixelType.Float, TextureMagFilter.Nearest, TextureTarget.Texture2D);
            _fbo.Stop();

            // The shader is loaded only once and is reused when Init is called again with new
            // sizes.
            if (_shader == null)
            {
                _shader = Shader.Load("bilateral");
                if (_shader == null)
                {
                    ECrashLog.sLogMessage("[BilateralFilte] Could not load bilateral shaders");
                    Reset();
                    return false;
                }
            }

            ScreenWidth = width;
            ScreenHeight = height;
            IsValid = true;
            return true;
        }

        public void SetParams(uint halfSpatialSize, float spatialSigma, float depthSigma)
        {
            // Half sizes above 7 are clamped, so 10 becomes 7, which keeps every index inside the
            // 64-entry table.
            _halfSpatialSize = Math.Min(halfSpatialSize, KernelMaxHalfSize);
            _spatialSigma = spatialSigma;
            _depthSigma = depthSigma;
            UpdateDampingTable();
        }

        private void UpdateDampingTable()
        {
            // The Gaussian denominator is 2 * (half * sigma)^2. With the defaults 2 and 2.0 it is
            // 2 * 16 = 32, so offset (1,1) gets exp(-2/32) ≈ 0.94 and offset (2,2) gets exp(-8/32)
            // ≈ 0.78.
            var denominator = _halfSpatialSize * _spatialSigma;
            denominator = 2.0f * (denominator * denominator);
            for (uint y = 0; y <= _halfSpatialSize; y++)
                for (uint x = 0; x <= _halfSpatialSize; x++)
                    _dampingPixelDist[y * (_halfSpatialSize + 1) + x] =
                        (float) Math.Exp((y * y + x * x) / (-denominator));
        }

        public override int GetColorTexture()
        {
            return  _fbo.GetColorTexture();
        }

        public override int GetDepthTexture()
        {
            return _fbo.GetDepthTexture();
        }

        public override void Shade(ShaderParameters spParam)
        {
            if (!IsValid) return;
            if (!_fbo.IsValid || !_shader.IsValid) return;

            // Reading the error flag clears any GL error left pending by earlier drawing.
            GL.GetError();

            if (!UseCurrentViewport)
            {
                GL.MatrixMode(MatrixMode.Projection);
                GL.PushMatrix();
                GL.LoadIdentity();
                GL.Ortho(0, ScreenWidth, 0, ScreenHeight, 0, 1);

                GL.MatrixMode(MatrixMode.Modelview);
                GL.PushMatrix();
                GL.LoadIdentity();
            }

            _fbo.Start();
            _shader.Start();

            // The sampler uniforms name texture units, image on unit 0 and depth on unit 1,
            // matching the binds below.
            _shader.SetUniform("s2_I", 0);
            _shader.SetUniform("s2_D", 1);
            _shader.SetUniform("SX", (float) ScreenWidth);
            _shader.SetUniform("SY", (float) ScreenHeight);
            _shader.SetUniform("NHalf", (int) _halfSpatialSize);
            // The table is passed as a scalar array, with a component count of 1.
            _shader.SetUniform("DistCoefs", _dampingPixelDist, 1);
            _shader.SetUniform("SigmaDepth", _depthSigma);

            // Depth is bound on unit 1 first, so unit 0 is the active unit, holding the color
            // texture, when the quad is drawn.
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, spParam.depthTex);
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, spParam.screenTex);

            // Shade
            GL.Color4(1.0f, 1.0f, 1.0f, 1.0f);
            // One quad covers 0..ScreenWidth by 0..ScreenHeight with texture coordinates 0..1, so
            // each output pixel samples its matching input texel.
            GL.Begin(PrimitiveType.Quads);

            GL.TexCoord2(0.0f, 0.0f);
            GL.Vertex2(0, 0);
            GL.TexCoord2(1.0f, 0.0f);
            GL.Vertex2(ScreenWidth, 0);
            GL.TexCoord2(1.0f, 1.0f);
            GL.Vertex2(ScreenWidth, ScreenHeight);
            GL.TexCoord2(0.0f, 1.0f);
            GL.Vertex2(0, ScreenHeight);
            GL.End();

            // This unbinds unit 0, which is still active, then unit 1, and finally reselects unit
            // 0 as the active unit.
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            _shader.Stop();
            _fbo.Stop();
            GL.ActiveTexture(TextureUnit.Texture0);

            // pop projection matrix
            if (!UseCurrentViewport)
            {
                // These pops match the pushes made at the start, under the same condition, so both
                // matrix stacks stay balanced.
                GL.MatrixMode(MatrixMode.Projection);
                GL.PopMatrix();
                // pop modelview
                GL.MatrixMode(MatrixMode.Modelview);
                GL.PopMatrix();
            }
        }
    }
}
