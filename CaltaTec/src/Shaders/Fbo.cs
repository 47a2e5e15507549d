/*
 * Runs a full-screen shader pass into an off-screen target. Fbo owns one framebuffer and its
 * colour and optional depth textures. init must come before initColor and initDepth, because those
 * allocate storage at the Width and Height that init stores. Every method that binds the
 * framebuffer only to inspect or attach puts the previous binding back. SinglePassFilter keeps one
 * Fbo and one loaded shader. Init sizes them, Shade draws the incoming screen texture through the
 * shader into the Fbo with depth and stencil on units 1 and 2, and GetColorTexture hands out the
 * result, or the input image while the filter is not valid.
 */
using System;
using Alvetro.Utils;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec.Shaders
{
    /// <summary>
    /// An off-screen frame buffer with a colour texture and, optionally, a depth(-stencil) texture.
    /// Between Start and Stop everything drawn goes into it, with the viewport set to its size.
    /// </summary>
    public class Fbo
    {
        /// <summary>
        /// GL names, 0 while not created; Reset returns all three to 0, and IsValid and Start treat
        /// 0 as absent.
        /// </summary>
        private int _fbo;
        private int _colorTex;
        private int _depthTex;
        /// <summary>
        /// Set by Start so that Stop pops the viewport attribute only when Start actually pushed
        /// it.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Size from the last successful init: NewTexture allocates storage at this size and Start
        /// sets the viewport to it.
        /// </summary>
        public int Width { get; private set; }
        public int Height { get; private set; }

        public bool IsValid
        {
            get
            {
                // Without a framebuffer or a colour attachment the buffer cannot be complete, so
                // no GL query is made.
                if (_fbo == 0 || _colorTex == 0)
                    return false;
                // The completeness check needs the framebuffer bound, so the current binding is
                // read first and restored afterwards; querying never changes the drawing target.
                int old;
                GL.GetInteger(GetPName.FramebufferBinding, out old);
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, _fbo);
                var status = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, old);
                return status == FramebufferErrorCode.FramebufferComplete;
            }
        }

        /// <summary>Creates the frame buffer for the given size, dropping textures of an earlier size.</summary>
        public bool init(int width, int height)
        {
            // Sizes of zero or less are refused before Reset, so a failed call keeps any existing
            // buffer as it was.
            if (width <= 0 || height <= 0)
                return false;
            // Deletes textures whose storage has the old size; initColor and initDepth must be
            // called again afterwards.
            Reset();
            // Reading the error here clears any pending one, so the check below reports only an
            // error raised by GenFramebuffer.
            GL.GetError();
            _fbo = GL.GenFramebuffer();
            Width = width;
            Height = height;
            return _fbo > 0 && GL.GetError() == ErrorCode.NoError;
        }

        public bool initColor(PixelInternalFormat internalFormat, PixelFormat format, PixelType type, TextureMagFilter filter,
            TextureTarget target = TextureTarget.Texture2D)
        {
            // Requires init first, since the texture is sized from Width and Height.
            if (_fbo == 0)
                return false;
            // Replacing the colour texture deletes the old one, so a handle taken earlier from
            // GetColorTexture no longer names it.
            if (_colorTex != 0)
                GL.DeleteTexture(_colorTex);
            // The magnification filter also serves as the minification filter; colour textures
            // always clamp to edge.
            _colorTex = NewTexture(target, internalFormat, format, type, filter, TextureWrapMode.ClampToEdge);
            return Attach(FramebufferAttachment.ColorAttachment0, target, _colorTex);
        }

        public bool initDepth(TextureWrapMode wrap, PixelInternalFormat internalFormat, TextureMagFilter filter,
            TextureTarget target = TextureTarget.Texture2D)
        {
            if (_fbo == 0)
                return false;
            if (_depthTex != 0)
                GL.DeleteTexture(_depthTex);
            // Combined depth-stencil formats need the DepthStencil pixel format, packed
            // UnsignedInt248 data and the combined attachment point. Any other format is taken as
            // plain depth with float data: Depth24Stencil8 goes to DepthStencilAttachment,
            // DepthComponent24 to DepthAttachment.
            bool stencil = internalFormat == PixelInternalFormat.Depth24Stencil8 || internalFormat == PixelInternalFormat.Depth32fStencil8;
            _depthTex = NewTexture(target, internalFormat,
                stencil ? PixelFormat.DepthStencil : PixelFormat.DepthComponent,
                stencil ? PixelType.UnsignedInt248 : PixelType.Float, filter, wrap);
            return Attach(stencil ? FramebufferAttachment.DepthStencilAttachment : FramebufferAttachment.DepthAttachment, target, _depthTex);
        }

        private int NewTexture(TextureTarget target, PixelInternalFormat internalFormat, PixelFormat format, PixelType type,
            TextureMagFilter filter, TextureWrapMode wrap)
        {
            // Allocates storage only: the null data pointer leaves the contents undefined until
            // drawn into. The texture is unbound again so it does not stay bound on the active
            // unit.
            int t = GL.GenTexture();
            GL.BindTexture(target, t);
            GL.TexParameter(target, TextureParameterName.TextureMinFilter, (int)filter);
            GL.TexParameter(target, TextureParameterName.TextureMagFilter, (int)filter);
            GL.TexParameter(target, TextureParameterName.TextureWrapS, (int)wrap);
            GL.TexParameter(target, TextureParameterName.TextureWrapT, (int)wrap);
            GL.TexImage2D(target, 0, internalFormat, Width, Height, 0, format, type, IntPtr.Zero);
            GL.BindTexture(target, 0);
            return t;
        }

        /// <summary>
        /// Binds this framebuffer only for the attachment and restores the previous binding; a GL
        /// error is logged with the attachment name and returned as false.
        /// </summary>
        private bool Attach(FramebufferAttachment attachment, TextureTarget target, int texture)
        {
            int old;
            GL.GetInteger(GetPName.FramebufferBinding, out old);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _fbo);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, attachment, target, texture, 0);
            // Read before the binding is restored, so the rebind cannot add an error of its own.
            var error = GL.GetError();
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, old);
            if (error != ErrorCode.NoError)
                ECrashLog.sLogMessage("[Fbo] Attaching " + attachment + " failed: " + error);
            return error == ErrorCode.NoError;
        }

        /// <summary>Directs drawing into the buffer; false when it cannot be bound.</summary>
        public bool Start()
        {
            if (_fbo == 0)
                return false;
            // Pushing the viewport attribute lets Stop restore the caller's viewport after it is
            // set to the buffer size.
            GL.PushAttrib(AttribMask.ViewportBit);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _fbo);
            GL.Viewport(0, 0, Width, Height);
            _started = true;
            return true;
        }

        public void Stop()
        {
            // Always binds the default framebuffer 0, whatever was bound before Start.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            // Stop without Start, or a second Stop, pops nothing, so the attribute stack stays
            // balanced.
            if (_started)
                GL.PopAttrib();
            _started = false;
        }

        public int GetColorTexture() { return _colorTex; }
        public int GetDepthTexture() { return _depthTex; }

        /// <summary>Frees the buffer and its textures.</summary>
        public void Reset()
        {
            // Deletes only what exists, so Reset on a fresh or already reset instance does
            // nothing; zeroing the names makes IsValid and Start see the buffer as gone.
            if (_colorTex != 0) GL.DeleteTexture(_colorTex);
            if (_depthTex != 0) GL.DeleteTexture(_depthTex);
            if (_fbo != 0) GL.DeleteFramebuffer(_fbo);
            _colorTex = _depthTex = _fbo = 0;
            Width = Height = 0;
        }
    }

    /// <summary>One shader pass over the screen: the named shader reads colour (unit 0), depth (1) and stencil (2).</summary>
    public class SinglePassFilter : IglFilter
    {
        /// <summary>
        /// Name given to Shader.Load and shown in log messages.
        /// </summary>
        private readonly string _name;
        private readonly Fbo _fbo = new Fbo();
        private Shader _shader;
        /// <summary>
        /// Input textures of the latest Shade call, recorded even while the filter is not valid so
        /// they can be passed through.
        /// </summary>
        private int _lastColor, _lastDepth;

        public SinglePassFilter(string shaderName)
        {
            _name = shaderName;
        }

        public override void Reset()
        {
            base.Reset();
            // Dropping the shader makes the next Init load it again.
            _shader?.Reset();
            _shader = null;
            _fbo.Reset();
        }

        public override bool Init(int width, int height)
        {
            // Cleared first so that any failure below leaves the filter passing its input through.
            IsValid = false;
            // The colour target is RGBA with one byte per channel and nearest filtering; no depth
            // texture is attached because depth is passed through unchanged.
            if (!_fbo.init(width, height) || !_fbo.initColor(PixelInternalFormat.Rgba, PixelFormat.Rgba, PixelType.UnsignedByte, TextureMagFilter.Nearest))
            {
                ECrashLog.sLogMessage("[" + _name + " filter] Could not initialize FBO");
                Reset();
                return false;
            }
            // The shader survives a resize; only Reset drops it, so Init after a size change
            // reloads nothing.
            if (_shader == null)
                _shader = Shader.Load(_name);
            if (_shader == null)
            {
                // A failed load also frees the buffer just created.
                Reset();
                return false;
            }
            ScreenWidth = width;
            ScreenHeight = height;
            IsValid = true;
            return true;
        }

        public override void Shade(ShaderParameters spParam)
        {
            // Recorded before the validity check so GetColorTexture and GetDepthTexture can return
            // the inputs when the pass does not run.
            _lastColor = spParam.screenTex;
            _lastDepth = spParam.depthTex;
            if (!IsValid)
                return;
            // Saves every attribute, including the Texture2D enable that DisplayTexture2DPosition
            // turns on. Pushes and pops nest in reverse order: attributes, then matrices, then the
            // viewport pushed by Start.
            GL.PushAttrib(AttribMask.AllAttribBits);
            // An orthogonal projection in pixels makes the quad below cover the whole buffer.
            eGl.BeginOrthogonal(0, ScreenWidth, 0, ScreenHeight, -1, 1);
            _fbo.Start();
            _shader.Start();
            // Sampler uniforms hold texture unit numbers, matching the bindings below.
            _shader.SetUniform("s2_color", 0);
            _shader.SetUniform("s2_depth", 1);
            _shader.SetUniform("s2_stencil", 2);
            _shader.SetUniform("SX", (float)ScreenWidth);
            _shader.SetUniform("SY", (float)ScreenHeight);
            _shader.SetUniform("outlineActivated", spParam.outlineActivated ? 1 : 0);
            _shader.SetUniform("outlineWidth", spParam.outlineWidth);
            _shader.SetUniform("outlineColor", spParam.outlineColor);
            // Units 2 and 1 are bound first so unit 0 is active last; DisplayTexture2DPosition
            // binds the screen texture on whichever unit is active.
            GL.ActiveTexture(TextureUnit.Texture2);
            GL.BindTexture(TextureTarget.Texture2D, spParam.stencilTex);
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, spParam.depthTex);
            GL.ActiveTexture(TextureUnit.Texture0);
            eGl.DisplayTexture2DPosition(spParam.screenTex, 0, 0, ScreenWidth, ScreenHeight);
            // Unbinding all three units keeps the input textures from staying bound after the
            // pass.
            GL.ActiveTexture(TextureUnit.Texture2);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            _shader.Stop();
            _fbo.Stop();
            eGl.EndOrthogonal();
            GL.PopAttrib();
        }

        /// <summary>The filtered image; while the filter cannot run, the image it was given.</summary>
        public override int GetColorTexture() { return IsValid ? _fbo.GetColorTexture() : _lastColor; }
        /// <summary>
        /// Depth is never filtered, so the input depth texture is always returned.
        /// </summary>
        public override int GetDepthTexture() { return _lastDepth; }
    }
}
