/*
 * Builds a shading pass from a depth texture at three resolutions and blends the results into one
 * image. Init creates full, half and quarter-size float render targets plus a full-size mix
 * target, loads the "edl_shade" and "edl_mix" shaders once, and prepares a BilateralFilter for
 * each enabled level. Shade runs "edl_shade" for each level with the same depth and color inputs,
 * can smooth each level with its filter using depth as the guide, then draws into the mix target
 * with the three levels and depth on units 0 to 3. A nested settings host edits the public
 * parameters through an AutoForm.
 */
#region

using System;
using System.Windows.Forms;
using Alvetro;
using SelroNor;
using OpenTK.Graphics.OpenGL;
using Alvetro.Utils;

#endregion

namespace CaltaTec.Shaders
{
    public class EdlFilter : IglFilter
    {
        #region public fields

        /// <summary>
        /// Smoothing setup for one level. Init creates Filter only when Enabled is set, and Shade
        /// pushes HalfSize, Sigma and SigmaZ into it on every frame.
        /// </summary>
        public class EBilateralFilter
        {
            public BilateralFilter Filter;
            public uint HalfSize;
            public float Sigma;
            public float SigmaZ;

            public bool Enabled;
        }
        /// <summary>
        /// Level 0 works at full size, level 1 at half size and level 2 at quarter size.
        /// </summary>
        public EBilateralFilter BilateralFilter0;
        public EBilateralFilter BilateralFilter1;
        public EBilateralFilter BilateralFilter2;
        /// <summary>
        /// Passed to the shader as PerspectiveMode. The settings checkbox writes it as 1 or 0.
        /// </summary>
        public int PerspectiveMode = 1;
        /// <summary>
        /// Sent as Exp_scale. The Shadow slider sets it between 0 and 1000, and the presets set it
        /// too.
        /// </summary>
        public double ExpScale = 200;
        /// <summary>
        /// Sent as the Zoom uniform, and changed by the Edge slider and the presets.
        /// </summary>
        public float LightMod = 0.6f;
        /// <summary>
        /// Sent as ZM, while Znear is sent as Zm.
        /// </summary>
        public float Zfar = 5.0f;
        public float Znear = 0.2f;

        #endregion

        private Fbo _fboEdl0;
        private Fbo _fboEdl1;
        private Fbo _fboEdl2;
        private Shader _shaderEdl;

        private Fbo _fboMix;
        private Shader _shaderMix;

        #region private fields

        /// <summary>
        /// Eight unit offsets at 45-degree steps, stored as x,y pairs in 16 floats and uploaded as
        /// Neigh_pos_2D.
        /// </summary>
        private readonly float[] _neighbours;
        /// <summary>
        /// Light direction built by SetLightDir and uploaded as the three-component Light_dir.
        /// </summary>
        private float[] _lightDir;
        /// <summary>
        /// Depth texture from the last Shade call, which GetDepthTexture returns.
        /// </summary>
        private int _lastDepth;

        #endregion
        public EdlFilter()
        {
            // Filtros de profundidad
            BilateralFilter0 = new EBilateralFilter
            {
                Enabled = false, 
                HalfSize = 1, 
                Sigma = 1f, 
                SigmaZ = 0.2f
            };

            BilateralFilter1 = new EBilateralFilter
            {
                Enabled = true,
                HalfSize = 2, 
                Sigma = 2f,
                SigmaZ = 0.4f
            };

            BilateralFilter2 = new EBilateralFilter()
            {
                Enabled = true,
                HalfSize = 2,
                Sigma = 2f,
                SigmaZ = 0.4f
            };

            // Setting both angles to 90 degrees gives a light direction of about (0, 0, 1),
            // because sin φ = 1, cos θ ≈ 0 and cos φ ≈ 0.
            SetLightDir(90.0 * Math.PI / 180.0, 90.0 * Math.PI / 180.0);
            _neighbours = new float[16];
            // i = 0 gives (1, 0), i = 2 gives about (0, 1) and i = 5 gives about (-0.71, -0.71).
            for (var i = 0; i < 8; ++i)
            {
                _neighbours[2 * i] = (float) Math.Cos(i * Math.PI / 4.0);
                _neighbours[2 * i + 1] = (float) Math.Sin(i * Math.PI / 4.0);
            }
        }
        #region public methods

        /// <summary>
        /// The null checks let Reset run on a filter whose Init never ran or stopped partway.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _fboEdl0?.Reset();
            _fboEdl1?.Reset();
            _fboEdl2?.Reset();
            _fboMix?.Reset();
            _shaderEdl?.Reset();
            _shaderMix?.Reset();
            BilateralFilter0?.Filter?.Reset();
            BilateralFilter1?.Filter?.Reset();
            BilateralFilter2?.Filter?.Reset();
        }

        public override bool Init(int width, int height)
        {
            // Uses RGBA storage with linear filtering for the three levels.
            return Init(width, height, PixelInternalFormat.Rgba, TextureMagFilter.Linear);
        }

        public bool Init(
            int width, 
            int height, 
            PixelInternalFormat internalFormat,
            TextureMagFilter minMagFilter)
        {
            var success = true;
            // Render targets are created on first use and reused by later Init calls.
            if(_fboEdl0 == null)
                _fboEdl0 = new Fbo();
            if (!_fboEdl0.init(width, height))
            {
                ECrashLog.sLogMessage("[EDL Filter] FBO 1:1 initialization failed!");
                Reset();
                return false;
            }

            if(_fboEdl1 == null)
                _fboEdl1 = new Fbo();
            // Halving uses integer division, so a 1025 by 769 screen gives 512 by 384 here and 256
            // by 192 for the quarter level.
            if (!_fboEdl1.init(width / 2, height / 2))
            {
                ECrashLog.sLogMessage("[EDL Filter] FBO 1:2 initialization failed!");
                Reset();
                return false;
            }

            if(_fboEdl2 == null)
                _fboEdl2 = new Fbo();
            if (!_fboEdl2.init(width / 4, height / 4))
            {
                ECrashLog.sLogMessage("[EDL Filter] FBO 1:4 initialization failed!");
                Reset();
                return false;
            }

            // The &= operator makes all three color attachments get attempted before the combined
            // result is checked.
            success &= _fboEdl0.initColor(internalFormat, PixelFormat.Rgba, PixelType.Float, minMagFilter);
            success &= _fboEdl1.initColor(internalFormat, PixelFormat.Rgba, PixelType.Float, minMagFilter);
            success &= _fboEdl2.initColor(internalFormat, PixelFormat.Rgba, PixelType.Float, minMagFilter);
            if (!success)
            {
                ECrashLog.sLogMessage("[EDL Filter] FBO Could not initialize color tex");
                Reset();
                return false;
            }

            if(_fboMix == null)
                _fboMix = new Fbo();
            if (!_fboMix.init(width, height))
            {
                ECrashLog.sLogMessage("[EDL Filter] FBO 'mix' initialization failed!");
                Reset();
                return false;
            }
            // The mix target always samples with nearest filtering, whatever minMagFilter was
            // passed in.
            _fboMix.initColor(internalFormat, PixelFormat.Rgba, PixelType.Float, TextureMagFilter.Nearest);

            if (_shaderEdl == null)
            {
                _shaderEdl = Shader.Load("edl_shade");
                if (_shaderEdl == null)
                {
                    ECrashLog.sLogMessage("[EDL Filter] Could not load eld_shade");
                    Reset();
                    return false;
                }
            }

            if (_shaderMix == null)
            {
                _shaderMix = Shader.Load("edl_mix");
                if (_shaderMix == null)
                {
                    ECrashLog.sLogMessage("[EDL Filter] Could not load edl_mix");
                    Reset();
                    return false;
                }
            }

            // Each filter is sized for its level by divider 1, 2 or 4, matching the render target
            // it smooths.
            initBilateralFilter(ref BilateralFilter0, width, height, 1);
            initBilateralFilter(ref BilateralFilter1, width, height, 2);
            initBilateralFilter(ref BilateralFilter2, width, height, 4);

            ScreenWidth = width;
            ScreenHeight = height;
            return true;
        }

        private void initBilateralFilter(ref EBilateralFilter filter, int width, int height, int divider)
        {
            // Disabled or null entries are left as they are. Shade also needs a non-null Filter,
            // so turning a level on later has no effect until Init runs again.
            if (filter != null && filter.Enabled)
            {
                if (filter.Filter == null)
                    filter.Filter = new BilateralFilter();
                // Inicializar el filtro
                if (!filter.Filter.Init(width / divider, height / divider))
                {
                    // On failure the level is switched off and its filter dropped, so Shade and
                    // the mix use that level's unsmoothed texture instead.
                    filter.Filter.Reset();
                    filter.Filter = null;
                    filter.Enabled = false;
                    return;
                }

                // The filter then draws under the orthographic projection that Shade pushes,
                // instead of pushing its own.
                filter.Filter.UseCurrentViewport = true;
            }
        }

        public override void Shade(ShaderParameters spParam)
        {
            // Nothing is drawn before a successful Init. Screens narrower or shorter than 4 pixels
            // are skipped, because the quarter level would be 0 pixels, for example 3 / 4 = 0.
            if (_fboEdl0 == null) return;
            if (ScreenWidth < 4 || ScreenHeight < 4) return;

            _lastDepth = spParam.depthTex;
            // All attributes and both matrix stacks are saved here and restored at the end. The
            // orthographic projection maps one unit to one full-size pixel.
            GL.PushAttrib(AttribMask.AllAttribBits);
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Ortho(0, ScreenWidth, 0, ScreenHeight, 0, 1);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();

            // Every level reads the same full-size depth and color. Only the output size, Sx, Sy
            // and Pix_scale change with scale.
            ShadeStep(_fboEdl0, 1, spParam.depthTex, spParam.screenTex);
            ShadeStep(_fboEdl1, 2, spParam.depthTex, spParam.screenTex);
            ShadeStep(_fboEdl2, 4, spParam.depthTex, spParam.screenTex);
            // Parameters are applied again each frame so edits from the settings form take effect.
            // screenTex is replaced by the level's output while depthTex stays as the guide, so
            // each filter writes its own smoothed copy.
            if (BilateralFilter0.Filter != null && BilateralFilter0.Enabled)
            {
                BilateralFilter0.Filter.SetParams(BilateralFilter0.HalfSize, BilateralFilter0.Sigma, BilateralFilter0.SigmaZ);
                spParam.screenTex = _fboEdl0.GetColorTexture();
                BilateralFilter0.Filter.Shade(spParam);
            }
            if (BilateralFilter1.Filter != null && BilateralFilter1.Enabled)
            {
                BilateralFilter1.Filter.SetParams(BilateralFilter1.HalfSize, BilateralFilter1.Sigma, BilateralFilter1.SigmaZ);
                spParam.screenTex = _fboEdl1.GetColorTexture();
                BilateralFilter1.Filter.Shade(spParam);
            }
            if (BilateralFilter2.Filter != null && BilateralFilter2.Enabled)
            {
                BilateralFilter2.Filter.SetParams(BilateralFilter2.HalfSize, BilateralFilter2.Sigma, BilateralFilter2.SigmaZ);
                spParam.screenTex = _fboEdl2.GetColorTexture();
                BilateralFilter2.Filter.Shade(spParam);
            }
            // The mix pass reads the three levels and the depth. screenTex was overwritten above,
            // so only depthTex is taken from the input here.
            _fboMix.Start();
            _shaderMix.Start();

            _shaderMix.SetUniform("s2_I1", 0);
            _shaderMix.SetUniform("s2_I2", 1);
            _shaderMix.SetUniform("s2_I4", 2);
            _shaderMix.SetUniform("s2_D", 3);
            // Level weights halve at each level: 1.0 for full size, 0.5 for half and 0.25 for
            // quarter.
            _shaderMix.SetUniform("A0", 1.0f);
            _shaderMix.SetUniform("A1", 0.5f);
            _shaderMix.SetUniform("A2", 0.25f);

            GL.ActiveTexture(TextureUnit.Texture3);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, spParam.depthTex);

            // For each level, the filtered texture is used when its filter exists and is enabled,
            // and the raw level texture otherwise.
            GL.ActiveTexture(TextureUnit.Texture2);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D,
                BilateralFilter2.Filter != null && BilateralFilter2.Enabled
                    ? BilateralFilter2.Filter.GetColorTexture()
                    : _fboEdl2.GetColorTexture());
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D,
                BilateralFilter1.Filter != null && BilateralFilter1.Enabled
                    ? BilateralFilter1.Filter.GetColorTexture()
                    : _fboEdl1.GetColorTexture());

            GL.ActiveTexture(TextureUnit.Texture0);
            // Unit 0 is handled last, so units 1 to 3 are already bound when
            // eGl.DisplayTexture2DPosition runs with the full-screen rectangle.
            eGl.DisplayTexture2DPosition(
                BilateralFilter0.Filter != null && BilateralFilter0.Enabled
                    ? BilateralFilter0.Filter.GetColorTexture()
                    : _fboEdl0.GetColorTexture(), 0, 0, ScreenWidth, ScreenHeight);

            // Units 1 to 3 are unbound and their texturing is disabled. Unit 0 is not changed
            // here.
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.Disable(EnableCap.Texture2D);
            GL.ActiveTexture(TextureUnit.Texture2);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.Disable(EnableCap.Texture2D);
            GL.ActiveTexture(TextureUnit.Texture3);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.Disable(EnableCap.Texture2D);

            _shaderMix.Stop();
            _fboMix.Stop();

            // Matrices and attributes are restored in the reverse order of the pushes at the top.
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();
            eGl.PopAttributes();
        }
        #endregion

        /// <summary>
        /// Renders one level. Depth goes on unit 0 through eGl.DisplayTexture2DPosition into a
        /// ScreenWidth / scale by ScreenHeight / scale rectangle, and color is bound on unit 1.
        /// With a 1024 by 768 screen and scale 4, Sx and Sy are 256 and 192.
        /// </summary>
        private void ShadeStep(Fbo fbo, int scale, int texDepth, int texColor)
        {
            fbo.Start();
            _shaderEdl.Start();

            _shaderEdl.SetUniform("s1_color", 1);
            _shaderEdl.SetUniform("s2_depth", 0);
            _shaderEdl.SetUniform("Sx", (float) ScreenWidth / scale);
            _shaderEdl.SetUniform("Sy", (float) ScreenHeight / scale);
            _shaderEdl.SetUniform("Zoom", LightMod);
            _shaderEdl.SetUniform("PerspectiveMode", PerspectiveMode);
            _shaderEdl.SetUniform("Pix_scale", (float) scale);
            _shaderEdl.SetUniform("Exp_scale", (float) ExpScale);
            _shaderEdl.SetUniform("Zm", Znear);
            _shaderEdl.SetUniform("ZM", Zfar);
            _shaderEdl.SetUniform("Light_dir", _lightDir, 3);
            _shaderEdl.SetUniform("Neigh_pos_2D", _neighbours, 2);

            GL.ActiveTexture(TextureUnit.Texture1);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, texColor);
            GL.ActiveTexture(TextureUnit.Texture0);
            eGl.DisplayTexture2DPosition(texDepth, 0, 0, ScreenWidth / scale, ScreenHeight / scale);

            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GL.Disable(EnableCap.Texture2D);
            _shaderEdl.Stop();
            fbo.Stop();
        }

        /// <summary>
        /// The filter's output color is the mix result.
        /// </summary>
        public override int GetColorTexture()
        {
            return GetTexture(0);
        }

        public override int GetDepthTexture()
        {
            return _lastDepth;
        }

        /// <summary>
        /// Maps indices to textures: 0 and 1 are mix color and depth, 2 and 3 are full-size level
        /// color and depth, 4 and 5 are half and quarter color, and 6 is the level 1 filter output.
        /// Any other index gives 0.
        /// </summary>
        public int GetTexture(int texID)
        {
            switch (texID)
            {
                case 0:
                    return _fboMix.GetColorTexture();
                case 1:
                    return _fboMix.GetDepthTexture();
                case 2:
                    return _fboEdl0.GetColorTexture();
                case 3:
                    return _fboEdl0.GetDepthTexture();
                case 4:
                    return _fboEdl1.GetColorTexture();
                case 5:
                    return _fboEdl2.GetColorTexture();
                case 6:
                    return BilateralFilter1.Filter.GetColorTexture();
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Converts spherical angles to a unit vector, with phi measured from the y axis and theta
        /// turning in the x-z plane. Each call allocates a new array that replaces the one Shade
        /// uploads.
        /// </summary>
        public void SetLightDir(double theta_rad, double phi_rad)
        {
            _lightDir = new float[3];
            _lightDir[0] = (float) (Math.Sin(phi_rad) * Math.Cos(theta_rad));
            _lightDir[1] = (float) Math.Cos(phi_rad);
            _lightDir[2] = (float) (Math.Sin(phi_rad) * Math.Sin(theta_rad));
        }

        /// <summary>
        /// Opens the form with Show, so it does not block, using ShaderSettings as host and the
        /// form that contains glp.m_MapView3D as owner.
        /// </summary>
        public void Settings(bool advanced, GLParameters glp)
        {
            var settingsForm = new AutoForm(
                new ShaderSettings(this, advanced, glp),
                "EDL Settings", 300);
            settingsForm.Show(((ContainerControl) glp.m_MapView3D).ParentForm);
        }

        #region configuracion del shader

        /// <summary>
        /// These are static, so the light-angle slider positions are shared by every EdlFilter.
        /// Values are multiples of π, and 0.5 matches the constructor's 90 degrees.
        /// </summary>
        private static float _lighta = 0.5f;
        private static float _lightb = 0.5f;

        /// <summary>
        /// Host for AutoForm. ExposeGui gets a handler whose Check, Slider and Buttons calls take
        /// their values by ref.
        /// </summary>
        private class ShaderSettings : AutoForm.Host
        {
            private readonly EdlFilter _filter;
            private readonly bool _advanced;
            private GLParameters _glp;
            public ShaderSettings(EdlFilter filter,bool advanced, GLParameters glp)
            {
                _filter = filter;
                _advanced = advanced;
                _glp = glp;
            }
            public void ExposeGui(AutoControl.Handler v)
            {
                if (_filter == null) return;

                try
                {
                    // EdlEnabled is read into a local, passed to the checkbox, and then written
                    // back.
                    var check = _glp.StaticPar.EdlEnabled;
                    v.Check("Enabled", ref check);
                    _glp.StaticPar.EdlEnabled = check;
                    v.Slider("Shadow", ref _filter.ExpScale, 0.0, 1000.0);
                    v.Slider("Edge", ref _filter.LightMod, 0.0f, 5.0);
                    v.Buttons("Presets", new[] {"Default", "High", "Thick"}, onClick);
                    if (_advanced)
                    {
                        // These checkboxes only change Enabled. A filter that Init never created
                        // stays absent until Init runs again.
                        v.Check("bilateralFilter0", ref _filter.BilateralFilter0.Enabled);
                        v.Check("bilateralFilter1", ref _filter.BilateralFilter1.Enabled);
                        v.Check("bilateralFilter2", ref _filter.BilateralFilter2.Enabled);
                        v.Slider("Znear", ref _filter.Znear, 0.0f, 5.0);
                        v.Slider("Zfar", ref _filter.Zfar, 0.0f, 5.0);
                        // PerspectiveMode appears as a checkbox: 1 shows as checked, and unchecked
                        // writes back 0.
                        check = _filter.PerspectiveMode == 1;
                        v.Check("PerspectiveMode", ref check);
                        _filter.PerspectiveMode = check ? 1 : 0;
                        var lighta = _lighta;
                        var lightb = _lightb;
                        v.Slider("Light a", ref lighta, 0.0f, 2.0);
                        v.Slider("Light b", ref lightb, 0.0f, 2.0);
                        // SetLightDir runs only when a slider has moved. For example, Light a =
                        // 1.0 gives theta = π.
                        if (lighta != _lighta || lightb != _lightb)
                        {
                            _filter.SetLightDir(Math.PI * lighta, Math.PI * lightb);
                            _lighta = lighta;
                            _lightb = lightb;
                        }
                    }

                    // Asks for a repaint after every pass so changes show at once. Any exception
                    // thrown in the pass is swallowed.
                    _glp.updateView(); // repinta
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Preset indices follow the button order. 0 (Default) restores the initial values 200
            /// and 0.6, 1 (High) raises the shadow scale to 600, and 2 (Thick) uses 60 with an edge
            /// value of 2.6.
            /// </summary>
            private void onClick(int id)
            {
                if (id == 0)
                {
                    _filter.ExpScale = 200; _filter.LightMod = 0.6f;
                }
                if (id == 1)
                {
                    _filter.ExpScale = 600; _filter.LightMod = 0.6f;
                }
                if (id == 2)
                {
                    _filter.ExpScale = 60; _filter.LightMod = 2.6f;
                }
            }
        }
        #endregion
    }
}
