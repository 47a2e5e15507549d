/*
 * Renders a 3D map scene into a WinForms OpenGL control. The scene comes from an IDrawRoot set
 * through SetDrawRoot. OnLoad registers RenderScene, which picks one of two pipelines by
 * m_spParam.outlineActivated; each draws the scene, optionally through the offscreen Fbo and
 * shader filters, then the 2D overlay, then calls OnEndDraw. Mouse, key and drop events go to the
 * camera and the draw root, and call updateView when either reports a change; OnTimer invalidates
 * the control only when m_GlParam's update flag was set. A resize sets _updateFbo so the next
 * frame resizes the FBO and filters, and an initialisation failure drops the FBO and turns EDL
 * off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using CaltaTec.Shaders;

namespace CaltaTec
{
	/// <summary>
	/// Contains an OpenGL widget.
	/// </summary>
	public class MapView3D : CaltaTec.Controls.OpenGLWinFormsControl
	{
		/// <summary>
		/// Shared with m_GlParam by the constructor, so camera moves and render parameters act on
		/// the same object.
		/// </summary>
		public ECamera m_Camera = new ECamera();
		public GLParameters m_GlParam = new GLParameters();
		public ShaderParameters m_spParam = new ShaderParameters();
		public List<IglFilter> GLFilters = new List<IglFilter>();
		/// <summary>
		/// Set with m_nMouseDownTickCount in OnMouseDown; OnMouseUp compares against both to decide
		/// whether the press was a click.
		/// </summary>
		private Point m_MouseDownPosition_px;
		private int m_nMouseDownTickCount;
		private IDrawRoot m_DrawRoot;
		/// <summary>
		/// Null when hardware EDL is off in the recent settings, or after initFbo fails;
		/// RenderScene_Risky then draws straight to the window.
		/// </summary>
		private Fbo _fbo;
		public EdlFilter GLFilter;
		public SinglePassFilter SelectionFilter;
		/// <summary>
		/// Set once the handle is destroyed so later size changes no longer touch the camera or
		/// request an FBO rebuild.
		/// </summary>
		private bool _closing;
		public void SetDrawRoot( IDrawRoot r )
		{
			m_DrawRoot = r;
		}

		public GLParameters GlParam
		{
			get { return m_GlParam; }
		}

		public MapView3D( )
		{
			m_GlParam.Camera = m_Camera;
			m_GlParam.m_MapView3D = this;
			HandleDestroyed += new EventHandler( OnHandleDestroyed );

			AllowDrop = true;
			DragEnter += new DragEventHandler(OnDragEnter);
			DragDrop += new DragEventHandler(OnDragDrop);
		}
		
		/// <summary>
		/// The FBO and filters exist only when the "edlHardwareEnabled" setting is true, which is
		/// the default. Add order matters: each enabled filter reads the textures left by the one
		/// before, so the selection filter works on the EDL output.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			SetRenderFunction(RenderScene);

			if (Alvetro.Utils.Recent.getBool("edlHardwareEnabled", true))
			{
				_fbo = new Fbo();
				GLFilter = new EdlFilter();
				// Values set through EdlShadow/EdlEdge before OnLoad live only in the backing
				// fields, so they are copied in here.
				GLFilter.ExpScale = _savedEdlShadow;
				GLFilter.LightMod = _savedEdlEdge;
				GLFilter.Enabled = GlParam.StaticPar.EdlEnabled;
				GLFilters.Add(GLFilter);
				SelectionFilter = new SinglePassFilter("selection");
				SelectionFilter.Enabled = GlParam.StaticPar.SelectionFilterEnabled;
				GLFilters.Add(SelectionFilter);
			}
		}
		
		public bool HasFbo { get {return _fbo != null;} }
		public bool UseEdl { get; set; }
		
		private double _savedEdlShadow = 200;
		/// <summary>
		/// The setter always writes the backing field, so the value survives while GLFilter is null
		/// (before OnLoad or after a failed init) and is applied when a filter is created.
		/// </summary>
		public double EdlShadow { get {return GLFilter == null ? _savedEdlShadow : GLFilter.ExpScale;} set {_savedEdlShadow = value; if (GLFilter != null) GLFilter.ExpScale = value;} }
		private float _savedEdlEdge = 0.6f;
		public float EdlEdge { get {return GLFilter == null ? _savedEdlEdge : GLFilter.LightMod;} set {_savedEdlEdge = value; if (GLFilter != null) GLFilter.LightMod = value;} }
		
		/// <summary>
		/// Errors are printed, written to the crash log and rethrown, so a failing frame still
		/// reaches the caller.
		/// </summary>
		protected void RenderScene()
		{
			try {
				if (m_spParam.outlineActivated)
					RenderScene_Risky();
				else
					RenderScene_Risky_old();
				
				int did;
				GL.GetInteger(GetPName.AttribStackDepth, out did);
				
			} catch(Exception e ) {
				Console.WriteLine(e);
				ECrashLog.sLogMessage("DrawException: " + e);
				ECrashLog.sOnCrash(e);
				throw(e);
			}
		}
		
		/// <summary>
		/// Pipeline used when outlines are active. Without an FBO it draws directly. Otherwise
		/// UpdateFBOResolution may null _fbo when initFbo fails, hence the second null check.
		/// </summary>
		private void RenderScene_Risky() {
			//pass 1 : draw scene
			
			if(_fbo == null) {
				
				DrawGL();
				Draw2DOverlay();
				m_DrawRoot?.OnEndDraw();
				return;
			}
			
			UpdateFBOResolution();
			var fbo = _fbo;
			if(fbo == null)
				return;
			
			fbo.Start();
			DrawGL();
			// Read while the FBO is still bound, so the stencil comes from the FBO's depth-stencil
			// attachment rather than the window.
			UpdateStencilTexture();
			fbo.Stop();

			m_spParam.screenTex = fbo.GetColorTexture();
			m_spParam.depthTex = fbo.GetDepthTexture();
			
			// Filter chain: m_spParam holds the current color/depth textures, and each enabled
			// filter replaces them with its outputs. With both filters on, selection shades the
			// EDL result; with none on, the raw FBO color is shown.
			foreach( var f in GLFilters ) {
				if (!f.Enabled)
					continue;
				
				f.Shade(m_spParam);
				
				m_spParam.screenTex = f.GetColorTexture();
				m_spParam.depthTex = f.GetDepthTexture();
			}
			
			DrawFboOnScreen(m_spParam.screenTex);
			
			Draw2DOverlay();
			m_DrawRoot?.OnEndDraw();
		}
		
		/// <summary>
		/// Pipeline used when outlines are off. The whole frame is skipped when TryUpdateFBO
		/// reports the window too small. Only GLFilter is applied here, never the selection filter.
		/// </summary>
		private void RenderScene_Risky_old()
		{
			if( !TryUpdateFBO() )
				return;
			
			// The FBO is used only when EDL is enabled and the FBO reports itself valid; otherwise
			// the scene goes straight to the window.
			bool useFbo = GlParam.StaticPar.EdlEnabled && _fbo != null && _fbo.IsValid;
			if(useFbo)
				_fbo.Start();
			
			GL.PushMatrix();
			m_GlParam.CheckGraphicsError(14546769);
			{
				m_GlParam.BeginRender();
				if( m_DrawRoot != null ) {
					m_DrawRoot.BeginRender( m_GlParam );
					m_DrawRoot.DrawGL( m_GlParam );
					
				}
			}
			m_GlParam.EndRender();
			GL.PopMatrix();
			if(useFbo) {
				_fbo.Stop();
				m_spParam.screenTex = _fbo.GetColorTexture();
				m_spParam.depthTex = _fbo.GetDepthTexture();
				
				if(GLFilter != null) {
					GLFilter.Shade(m_spParam);
					m_spParam.screenTex = GLFilter.GetColorTexture();
					// Back to the window framebuffer so the filtered texture is drawn on screen.
					GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
				}
				
				if(GL.IsTexture(m_spParam.screenTex))
				{
					eGl.Viewport(_fbo.Width, _fbo.Height);
					GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit | AttribMask.DepthBufferBit | AttribMask.EnableBit | AttribMask.ColorBufferBit);
					GL.Clear (ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
					GL.Disable(EnableCap.DepthTest);
					GL.Enable(EnableCap.Texture2D);
					eGl.MatrixModeProjection();
					eGl.LoadIdentity();
					GL.Ortho(0, Width, 0, Height, -1, 1);
					eGl.MatrixModeModelView();
					GL.DrawBuffer(DrawBufferMode.Back);
					
					GL.PushMatrix();
					//fbo draw at window coords
					eGl.DisplayTexture2DPosition(m_spParam.screenTex, 0, 0, Width, Height);
					GL.BindTexture(TextureTarget.Texture2D, 0);
					GL.PopMatrix();
					eGl.PopAttributes();
				}
			}
			
			GL.PushAttrib(AttribMask.EnableBit | AttribMask.ColorBufferBit);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL.Enable(EnableCap.Blend);
			GL.DepthFunc(DepthFunction.Lequal);
			if( m_DrawRoot != null ) {
				m_DrawRoot.DrawOverlay( GlParam );
			}
			eGl.PopAttributes();
			
			m_DrawRoot?.OnEndDraw();
		}
		
		/// <summary>
		/// Updates the FBO resolution only if needed from last time
		/// </summary>
		/// <returns>true if FBO is availible.</returns>
		private bool TryUpdateFBO()
		{
			// The flag is cleared before the size check, so a tiny window (4 px or less on a side)
			// skips only the first frame after a resize. Later frames return true and keep the old
			// FBO size until the next resize.
			if(_updateFbo)
			{
				_updateFbo = false;
				
				if(Width <= 4 || Height <= 4)
					return false;
				
				if(_fbo != null)
					initFbo(Width, Height);
				
				if(GLFilter != null)
					initGlFilter(Width, Height);
			}
			return true;
		}

		private void UpdateStencilTexture()
		{
			// One float per pixel, rebuilt every frame: an 800x600 view allocates 480000 floats.
			var arr = new float[Width * Height];
			
			GL.ReadPixels(0, 0, Width, Height, PixelFormat.StencilIndex, PixelType.Float, arr);
			
			var target = TextureTarget.Texture2D;
			
			// The texture is created lazily once. Nearest filtering and clamping keep stencil
			// values from blending across pixels or wrapping at the edges.
			if(m_spParam.stencilTex <= 0)
			{
				m_spParam.stencilTex = GL.GenTexture();
				GL.BindTexture(target, m_spParam.stencilTex);
				eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Nearest);
				GL.TexParameter(target, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
				GL.TexParameter(target, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
			}
			
			GL.BindTexture(target, m_spParam.stencilTex);
			// The stencil values are uploaded as a single red float channel at the current window
			// size, replacing the previous image.
			GL.TexImage2D(target, 0, PixelInternalFormat.R32f, Width, Height, 0, PixelFormat.Red, PixelType.Float, arr);
			GL.BindTexture(target, 0);
		}
		
		/// <summary>
		/// Starts true so the first frame sizes the FBO and filters to the window.
		/// </summary>
		private bool _updateFbo = true;
		
		/// <summary>
		/// Same resize logic as TryUpdateFBO without the result; a tiny window just keeps the old
		/// resources.
		/// </summary>
		private void UpdateFBOResolution()
		{
			if (!_updateFbo)
				return;
			
			_updateFbo = false;
			
			if(Width <= 4 || Height <= 4)
				return;
			
			if( _fbo != null )
				initFbo(Width, Height);
			
			if(GLFilter != null)
				initGlFilter(Width, Height);
		}
		
		/// <summary>
		/// Slightly modified DisplayTexture2DPosition
		/// reset framebuffer
		/// set viewport to size of textures
		/// filter settings are not right in displayTexture2d (chose for screen bli-nearest but filter is set to tex params)
		/// </summary>
		/// <param name="screenTex"></param>
		private void DrawFboOnScreen(int screenTex)
		{
			// Callers reach this only with a non-null _fbo, whose size sets the viewport. An
			// orthographic projection in window pixels with depth testing off lets the full-window
			// quad always pass. Pushed attributes are restored afterwards.
			GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			if(GL.IsTexture(screenTex))
			{
				eGl.Viewport(_fbo.Width, _fbo.Height);
				GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit | AttribMask.DepthBufferBit | AttribMask.EnableBit | AttribMask.ColorBufferBit);
				GL.Clear (ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
				GL.Disable(EnableCap.DepthTest);
				GL.Enable(EnableCap.Texture2D);
				eGl.MatrixModeProjection();
				eGl.LoadIdentity();
				GL.Ortho(0, Width, 0, Height, -1, 1);
				eGl.MatrixModeModelView();
				GL.DrawBuffer(DrawBufferMode.Back);
				
				GL.PushMatrix();
				//fbo draw at window coords
				eGl.DisplayTexture2DPosition(screenTex, 0, 0, Width, Height);
				GL.BindTexture(TextureTarget.Texture2D, 0);
				GL.PopMatrix();
				eGl.PopAttributes();
			}
		}
		
		/// <summary>
		/// Draws scene without clearing buffers.
		/// </summary>
		protected virtual void DrawGL( )
		{
			// Push/pop keeps the draw root's matrix changes from leaking into the filters and
			// overlay that follow.
			GL.PushMatrix();
			m_GlParam.CheckGraphicsError(14546769);
			
			m_GlParam.BeginRender();
			if( m_DrawRoot != null ) {
				m_DrawRoot.BeginRender( m_GlParam );
				m_DrawRoot.DrawGL( m_GlParam );
			}
			m_GlParam.EndRender();
			GL.PopMatrix();
		}
		
		/// <summary>
		/// Draw overlay without clear, flush
		/// </summary>
		private void Draw2DOverlay()
		{
			// Alpha blending is enabled for overlay drawing; enable and color-buffer state are
			// restored by PopAttributes.
			GL.PushAttrib(AttribMask.EnableBit | AttribMask.ColorBufferBit);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL.Enable(EnableCap.Blend);
			GL.DepthFunc(DepthFunction.Lequal);
			if( m_DrawRoot != null ) {
					m_DrawRoot.DrawOverlay( GlParam );
			}
			eGl.PopAttributes();
		}

		private void OnHandleDestroyed( object sender, EventArgs e )
		{
			_closing = true;
			m_GlParam.StopThread( );
			if( _fbo != null )
				_fbo.Reset( );
		}

		/// <summary>
		/// Counts consecutive timer ticks without an update; it resets when the view is invalidated
		/// and wraps back to 0 at 100.
		/// </summary>
		private Int32 collectTimeout = 0;

		public void OnTimer()
		{
			// The camera's timer step is told whether both the application and this control have
			// focus.
			bool bHasFocus = Alvetro.Utils.EUtil.ApplicationIsFocused() && Focused;
			if( m_Camera.OnTimer( bHasFocus ) ) {
				m_GlParam.updateView();
			}
			// The six light values are recorded every tick; when dc reports them dirty, the view
			// is updated.
			dc.begin();
			dc.add(m_GlParam.StaticPar.lightSettings.m_dLightAzimuth_deg );
			dc.add(m_GlParam.StaticPar.lightSettings.m_dLightHeight_deg );
			dc.add(m_GlParam.StaticPar.lightSettings.m_dSpecularIntensity_pct);
			dc.add(m_GlParam.StaticPar.lightSettings.m_dSpecularOpening_deg);
			dc.add(m_GlParam.StaticPar.lightSettings.m_dDiffuseRange_deg);
			dc.add(m_GlParam.StaticPar.lightSettings.m_bLightEnabled);
			if(dc.isDirty())
				m_GlParam.updateView();
			// Repainting happens only here, so redraws follow timer ticks rather than each input
			// event.
			if( m_GlParam.clearUpdateFlag() )
			{
				Invalidate();
				collectTimeout = 0;
			}
			else
			{
				collectTimeout++;
				
				if(collectTimeout == 100)
				{
					collectTimeout = 0;
				}
			}
		}
		private DirtyCheck dc = new DirtyCheck();
		
		
		protected override void OnMouseMove( MouseEventArgs e )
		{
			if( m_Camera.OnMouseMove( e ) ) {
				m_GlParam.updateView( );
			}
			// The draw root sees every move even when the camera already used it.
			if( m_DrawRoot != null ) {
				if( m_DrawRoot.OnMouseMove( m_GlParam, e ) ) {
					m_GlParam.updateView( );
				}
			}
		}

		public bool MouseInView()
		{
			return RectangleToScreen( ClientRectangle ).Contains( Cursor.Position );
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			if (m_DrawRoot == null)
				return;
				
			m_DrawRoot.OnMouseLeave( m_GlParam );
			m_GlParam.updateView( );
		}
		delegate void doDrop_del( string[] a );

		// drop files
		private void OnDragEnter( object sender, DragEventArgs e )
		{
			// Only file drops are accepted, as a copy; for other data the effect is left
			// unchanged.
			if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) {
				e.Effect = DragDropEffects.Copy;
			}
		}
		private void OnDragDrop( object sender, DragEventArgs e )
		{
			if( m_DrawRoot != null ) {
				if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) {
					// File names are sorted, then doDrop is queued with BeginInvoke so it runs
					// after this drag-drop handler returns.
					List<string> filenames = new List<string>( (string[])e.Data.GetData( DataFormats.FileDrop ) );
					filenames.Sort( );
					this.BeginInvoke( new doDrop_del( doDrop ), new object[] { filenames.ToArray( ) } );
					m_GlParam.updateView( );
				}
			}
		}
		private void doDrop( string[] files )
		{
			m_DrawRoot.OnDragDrop( files, true );
			m_GlParam.updateView( );
		}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// The draw root gets the wheel first; if it consumes it, the camera does not zoom.
			if( m_DrawRoot != null ) {
				if( m_DrawRoot.OnMouseWheel( m_GlParam, e ) ) {
					m_GlParam.updateView( );
					return;
				}
			}
			if( m_Camera.OnMouseWheel( e ) ) {
				m_GlParam.updateView( );
			}
		}
		protected override void OnDoubleClick(EventArgs e)
		{
			if( m_DrawRoot != null ) {
				if( m_DrawRoot.OnDoubleClick( m_GlParam, e ) ) {
					m_GlParam.updateView( );
				}
			}
			base.OnDoubleClick( e );
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_MouseDownPosition_px = e.Location;
			m_nMouseDownTickCount = Environment.TickCount;

			if( m_DrawRoot != null ) {
				if( m_DrawRoot.OnMouseDown( m_GlParam, e ) ) {
					m_GlParam.updateView( );
				}
			}
			base.OnMouseDown( e );
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Calc time difference
			Int32 dt = Environment.TickCount - m_nMouseDownTickCount;
			// A release counts as a click if the cursor did not move or if less than 150 ms
			// passed. A release at (12,10) after a press at (10,10), 200 ms later, is not a click;
			// any release within 100 ms is.
			bool samePoint = m_MouseDownPosition_px.X == e.Location.X && m_MouseDownPosition_px.Y == e.Location.Y;

			m_GlParam.m_bClicked = samePoint || dt < 150; // limit in ms

			if( m_DrawRoot != null ) {
				if( m_GlParam.StaticPar.DrawNorthArrow && m_GlParam.m_bClicked && e.Button == MouseButtons.Left ) {
					// A click on the north arrow toggles 2D/3D and returns at once, skipping the
					// draw root's OnMouseUp and base.OnMouseUp.
					if( m_GlParam.getNorthArrowRect( ).Contains( e.X, e.Y ) ) {
						// toggle between 2D and 3D view
						m_GlParam.Camera.Toggle2D3D( );
						return;
					} else {
						if( m_DrawRoot.OnMouseUp( m_GlParam, e ) ) {
							m_GlParam.updateView( );
						}
					}
				} else {
					if( m_DrawRoot.OnMouseUp( m_GlParam, e ) ) {
						m_GlParam.updateView( );
					}
				}
			}
			base.OnMouseUp( e );
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The draw root always sees the key first.
			m_DrawRoot?.OnKeyDown( e );
			if( e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown ) {
				if( m_GlParam.StaticPar.ClippingMode == EStaticParameters.ClippingModes.Vertical ) {
					// The step is 90% of the clipping thickness, converted from metres to the
					// camera's centimetres: 2 m gives 2*100*0.9 = 180 cm along the heading.
					Double dClippingThickness = m_GlParam.StaticPar.ClippingPlaneThichness_m * 100 * 0.9;
					EVector3D heading = m_GlParam.Camera.heading3D;
					EVector3D targetENZ = m_GlParam.Camera.TargetENZ_cm;
					if( e.KeyCode == Keys.PageUp ) {
						m_GlParam.Camera.SetTarget( targetENZ + heading * dClippingThickness );
					}
					if( e.KeyCode == Keys.PageDown ) {
						m_GlParam.Camera.SetTarget( targetENZ - heading * dClippingThickness );
					}
				}
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			
			if(_closing)
				return;
			
			// The camera gets the new size now, but the FBO and filters are rebuilt at the next
			// frame.
			m_Camera.SetWindowSize_px( Width, Height );
			m_GlParam.updateView();
			_updateFbo = true;
		}
		
		/// <summary>
		/// Tries to damn hard to create a working FBO
		/// </summary>
		/// <param name="w">new width</param>
		/// <param name="h">new height</param>
		/// <returns></returns>
		private bool initFbo(int w, int h)
		{
			// On failure the FBO is dropped and EDL disabled, so the render paths fall back to
			// drawing directly to the window.
			if(!initFboSafe(ref _fbo, w, h))
			{
				ECrashLog.sLogMessage("[MapView3D] Could not initialize FBO");
				_fbo = null;
				
				try
				{
					if(GlParam.StaticPar != null)
						GlParam.StaticPar.EdlEnabled = false;
				}
				catch (Exception e)
				{
					ECrashLog.sLogMessage("[MapView3D] Error disabling edl: " + e);
				}
				
				return false;
			}
			
			return true;
		}
		
		System.Version _GLversion;
		
		private bool initFboSafe(ref Fbo fbo, int w, int h)
		{
			// A rebuild is needed only when the size changed.
			if(fbo != null && fbo.Width == w && fbo.Height == h)
				return true;
			
			if(_GLversion == null)
			{
				try
				{
					string ver = GL.GetString(StringName.Version);
					// The version is parsed once from the first space-separated token: a string
					// starting with "3.3.0 Build" gives 3.3.0. A parse failure returns false.
					_GLversion = new System.Version(ver.Split(' ')[0]);
				}
				catch(Exception e)
				{
					ECrashLog.sLogMessage("Error getting FBO OpenGL Version: " + e);
					return false;
				}
			}
			
			// Below OpenGL 3 both the FBO and the EDL filter are dropped.
			if(_GLversion.Major < 3)
			{
				ECrashLog.sLogMessage("EDL Disabled. OpenGL version too low: " + _GLversion.ToString());
				fbo = null;
				GLFilter = null;
				return false;
			}
			
			var newFbo = fbo;
			// The caller's reference is cleared during the rebuild and assigned only after all
			// three steps succeed, so a failed rebuild leaves it null.
			fbo = null;
			
			if(newFbo == null)
				newFbo = new Fbo();
			
			//order does matter! when init independent of each other result can become weird!
			if(!newFbo.init(w, h) || !newFbo.initColor(PixelInternalFormat.Rgba, PixelFormat.Rgba, PixelType.UnsignedByte, TextureMagFilter.Nearest, TextureTarget.Texture2D) ||
			   !newFbo.initDepth(TextureWrapMode.ClampToBorder, PixelInternalFormat.Depth24Stencil8, TextureMagFilter.Nearest, TextureTarget.Texture2D))
			{
				newFbo = null;
				m_GlParam.StaticPar.EdlEnabled = false;
				return false;
			}

			//assign last
			fbo = newFbo;
			return true;
		}
		
		private bool initGlFilter(int w, int h)
		{
			// Returns false when no EDL filter exists; it skips the work when that filter already
			// matches the size.
			if(GLFilter == null)
				return false;
			
			if(GLFilter.ScreenWidth == w && GLFilter.ScreenHeight == h)
				return true;
			
			// Every filter in GLFilters is sized; the first failure disables EDL and stops the
			// loop.
			foreach (IglFilter f in GLFilters) {
				if (!f.Init(w, h))
				{
					ECrashLog.sLogMessage("[MapView3D] Could not initialize GLfilters");
					GlParam.StaticPar.EdlEnabled = false;
					return false;
				}
			}
			
			var flt = GLFilter;
			// GLFilter stays null during its own init, so a failed init leaves it null and the EDL
			// pass is skipped afterwards.
			GLFilter = null;
			
			if(!flt.Init(w, h))
			{
				ECrashLog.sLogMessage("[MapView3D] Could not initialize GLfilter");
				GlParam.StaticPar.EdlEnabled = false;
				return false;
			}

			//assign last
			GLFilter = flt;
			return true;
		}

		/// <summary>
		/// These view toggles call the camera only; onNorthUp alone also requests a view update.
		/// </summary>
		public void onToggle2D( )
		{
			m_Camera.Toggle2D( );
		}
		public void onToggle3D( )
		{
			m_Camera.Toggle3D( );
		}
		public void onToggleSideView( )
		{
			m_Camera.ToggleSideView( );
		}
		public void onCycleView( )
		{
			m_Camera.CycleView( );
		}
		public void onNorthUp( )
		{
			m_Camera.NorthUp( );
			GlParam.updateView( );
		}

		public void onToggleClippingPlanes()
		{
			var clipMode = m_GlParam.StaticPar.ClippingMode;
			
			// When clipping is off, the last saved mode comes back, with Camera if none was saved.
			// When it is on, the current mode is saved and clipping turns off, so toggling twice
			// restores the same mode.
			if(clipMode == EStaticParameters.ClippingModes.None)
				clipMode = Alvetro.Utils.Recent.getEnum<EStaticParameters.ClippingModes>("ClipMode",
				                                                                      EStaticParameters.ClippingModes.Camera);
			else
			{
				
				Alvetro.Utils.Recent.setEnum("ClipMode", clipMode);
				clipMode = EStaticParameters.ClippingModes.None;
			}
			
			m_GlParam.StaticPar.ClippingMode = clipMode;
		}
	}
}
