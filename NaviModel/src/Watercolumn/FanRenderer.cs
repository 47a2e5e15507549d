/*
 * Draws a sonar fan as a textured triangle fan, coloured by a shader that maps the intensity image
 * through a palette texture. DrawGL saves GL state and can first draw a black wireframe of the
 * fan. It then binds both textures, starts the shader, draws the fan and restores state. Texture
 * objects and the shader are created on first use and reused. The palette is uploaded again only
 * when its hash changes, and the image storage is reallocated only when its size changes.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using CaltaTec;
using OpenTK.Graphics.OpenGL;

namespace NaviModel.Watercolumn;

internal class FanRenderer
{
	private eGl.GlTextureMap _textureMapPalette;

	private CaltaTec.Shaders.Shader _colorTableShader;

	private eGl.GlTextureMap _textureMap;

	public bool drawTriangleLines;

	/// <summary>
	/// Number of rim segments; 10 over the default -45 to 45 span places rim vertices every 9
	/// degrees.
	/// </summary>
	public int numTriangles = 10;

	public double abeg = -45.0;

	public double aend = 45.0;

	public PaletteBridge palette = new PaletteBridge();

	/// <summary>
	/// Distance of the rim vertices from the apex.
	/// </summary>
	public double radius = 1000.0;

	public void DrawGL(CaltaTec.GLParameters Glp, float[] imagef, int w, int h, double min, double max)
	{
		double alpha = 1.0;
		// Saves line, polygon, enable and texture state so the wireframe pass and texture setup do
		// not leak into later drawing.
		OpenTK.Graphics.OpenGL.GL.PushAttrib(AttribMask.LineBit | AttribMask.PolygonBit | AttribMask.EnableBit | AttribMask.TextureBit);
		if (drawTriangleLines)
		{
			OpenTK.Graphics.OpenGL.GL.LineWidth(2f);
			OpenTK.Graphics.OpenGL.GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
			OpenTK.Graphics.OpenGL.GL.Disable(EnableCap.Texture2D);
			OpenTK.Graphics.OpenGL.GL.Color4(0.0, 0.0, 0.0, 1.0);
			drawFan();
			OpenTK.Graphics.OpenGL.GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
		}
		OpenTK.Graphics.OpenGL.GL.Enable(EnableCap.Texture2D);
		OpenTK.Graphics.OpenGL.GL.Color4(1.0, 1.0, 1.0, alpha);
		// Textures are bound inside startShader, before the shader's samplers are pointed at units
		// 0 and 1.
		startShader(imagef, w, h, alpha, min, max);
		drawFan();
		stopShader();
		eGl.PopAttributes();
	}

	private void stopShader()
	{
		_colorTableShader?.Stop();
	}

	private void startShader(float[] imagef, int w, int h, double alpha, double min, double max)
	{
		bindTexture(imagef, w, h);
		// The shader is loaded once, and its onUpdated callback redraws every view. If loading
		// yields null, the fan is still drawn, just without the shader's uniforms.
		if ((object)_colorTableShader == null)
		{
			_colorTableShader = CaltaTec.Shaders.Shader.Load("IntensityFanRenderer");
			_colorTableShader.onUpdated = delegate
			{
				GlobalSingleton.updateAllViews();
			};
		}
		if ((object)_colorTableShader != null)
		{
			_colorTableShader.Start();
			_colorTableShader.SetUniform("intensityMap", 0);
			_colorTableShader.SetUniform("palette", 1);
			_colorTableShader.SetUniform("Alpha", (float)alpha);
			_colorTableShader.SetUniform("min", (float)min);
			_colorTableShader.SetUniform("max", (float)max);
		}
	}

	/// <summary>
	/// The apex at the origin gets texture v = 0, and each rim vertex gets v = 1 with u equal to
	/// its fraction of the angle span. This matches FanCS.uv2enz, where u is angle and v is range.
	/// The rim lies in the local XZ plane.
	/// </summary>
	public void drawFan()
	{
		double startAngle = abeg;
		double endAngle = aend;
		OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.TriangleFan);
		OpenTK.Graphics.OpenGL.GL.TexCoord2(0, 0);
		eGl.glVertex(new Alvetro.Common.MGeometry.EVector3D(0.0, 0.0, 0.0));
		for (int i = 0; i <= numTriangles; i++)
		{
			double fraction = 1.0 * (double)i / (double)numTriangles;
			Alvetro.Common.MGeometry.EVector2D eVector2D = new Alvetro.Common.MGeometry.EVector2D(fraction * (endAngle - startAngle) + startAngle);
			double x = eVector2D.x * radius;
			double z = eVector2D.y * radius;
			Alvetro.Common.MGeometry.EVector3D eVector3D = new Alvetro.Common.MGeometry.EVector3D(x, 0.0, z);
			OpenTK.Graphics.OpenGL.GL.TexCoord2(fraction, 1.0);
			eGl.glVertex(eVector3D);
		}
		OpenTK.Graphics.OpenGL.GL.End();
	}

	private void bindTexture(float[] intensityMap, int resx, int resy)
	{
		if ((object)_textureMap == null)
		{
			_textureMap = eGl.glGenTextures();
		}
		if ((object)_textureMapPalette == null)
		{
			_textureMapPalette = eGl.glGenTextures();
		}
		// The palette upload is skipped unless the palette hash differs from the last call; colors
		// becomes a colors.Length by 1 BGRA texture.
		if (DirtyCheck.begin(this, "paletteChange").add(palette.getHash()).isDirty())
		{
			int[] colors = palette.getColors();
			OpenTK.Graphics.OpenGL.GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, _textureMapPalette.ID);
			OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureWrapS, 33071);
			OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureWrapT, 33071);
			OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureBorderColor, new int[4]);
			OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMinFilter, 9729);
			OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMagFilter, 9729);
			OpenTK.Graphics.OpenGL.GL.TexImage2D(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba, colors.Length, 1, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte, colors);
		}
		// The palette goes on unit 1 and the image on unit 0, matching the shader's sampler
		// uniforms; ending on unit 0 makes the following parameter and upload calls act on the
		// image texture.
		OpenTK.Graphics.OpenGL.GL.ActiveTexture(OpenTK.Graphics.OpenGL.TextureUnit.Texture1);
		OpenTK.Graphics.OpenGL.GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, _textureMapPalette.ID);
		OpenTK.Graphics.OpenGL.GL.ActiveTexture(OpenTK.Graphics.OpenGL.TextureUnit.Texture0);
		OpenTK.Graphics.OpenGL.GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, _textureMap.ID);
		OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureWrapS, 33069);
		OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureWrapT, 33069);
		OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureBorderColor, new int[4]);
		OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMinFilter, 9728);
		OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMagFilter, 9728);
		// Float rows are read with no padding between them.
		OpenTK.Graphics.OpenGL.GL.PixelStore(OpenTK.Graphics.OpenGL.PixelStoreParameter.UnpackAlignment, 1);
		// Full TexImage2D storage is allocated only when width or height differ from the previous
		// call; otherwise TexSubImage2D overwrites the existing storage, which needs the same
		// size.
		if (DirtyCheck.begin(this, "imagesize").add(resx).add(resy).isDirty())
		{
			OpenTK.Graphics.OpenGL.GL.TexImage2D(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelInternalFormat.R32f, resx, resy, 0, OpenTK.Graphics.OpenGL.PixelFormat.Luminance, OpenTK.Graphics.OpenGL.PixelType.Float, intensityMap);
		}
		else
		{
			OpenTK.Graphics.OpenGL.GL.TexSubImage2D(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, 0, 0, resx, resy, OpenTK.Graphics.OpenGL.PixelFormat.Luminance, OpenTK.Graphics.OpenGL.PixelType.Float, intensityMap);
		}
	}
}
