/*
 * Wraps fixed-function OpenGL in static methods shared by the renderer. Most methods forward to
 * one GL call; the others combine several. BeginOrthogonal, BeginCameraLight and BeginSunlight
 * each push state that EndOrthogonal, EndCameraLight and EndSunlight pop, so these calls must be
 * paired and nested. Mouse picking keeps a static table from objects to 8-bit ids; drawing writes
 * an id into the stencil buffer and GetMouseSelectionObject maps it back. Text is drawn from
 * textures rendered with System.Drawing and cached per string, and every method shares the current
 * GL state, including the matrix mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Alvetro.Common.MGeometry;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    /// <summary>
    /// The project's thin layer over OpenGL (through OpenTK): matrix and attribute stacks, immediate-mode
    /// drawing, textures, lights and a few composite helpers (cylinders, text, screen-aligned textures).
    /// All calls act on the GL context current on the calling thread.
    /// </summary>
    public static partial class eGl
    {
        /// <summary>
        /// The values equal the GL attribute bits, so an OR of them casts straight to AttribMask in
        /// PushAttributes.
        /// </summary>
        [Flags]
        public enum AttributeMask
        {
            CurrentBit = (int)AttribMask.CurrentBit,
            PointBit = (int)AttribMask.PointBit,
            LineBit = (int)AttribMask.LineBit,
            PolygonBit = (int)AttribMask.PolygonBit,
            LightingBit = (int)AttribMask.LightingBit,
            FogBit = (int)AttribMask.FogBit,
            DepthBufferBit = (int)AttribMask.DepthBufferBit,
            ViewportBit = (int)AttribMask.ViewportBit,
            TransformBit = (int)AttribMask.TransformBit,
            EnableBit = (int)AttribMask.EnableBit,
            ColorBufferBit = (int)AttribMask.ColorBufferBit,
            HintBit = (int)AttribMask.HintBit,
            TextureBit = (int)AttribMask.TextureBit,
            StencilBufferBit = (int)AttribMask.StencilBufferBit,
        }

        /// <summary>
        /// Each value equals its GL constant, so it can be cast to int when passed to GL.
        /// </summary>
        public enum eTextureMinFilter { Nearest = (int)TextureMinFilter.Nearest, Linear = (int)TextureMinFilter.Linear, LinearMipmapLinear = (int)TextureMinFilter.LinearMipmapLinear }
        public enum eTextureMagFilter { Nearest = (int)TextureMagFilter.Nearest, Linear = (int)TextureMagFilter.Linear }
        public enum eTextureWrapMode { Clamp = (int)TextureWrapMode.Clamp, ClampToEdge = (int)TextureWrapMode.ClampToEdge, ClampToBorder = (int)TextureWrapMode.ClampToBorder, Repeat = (int)TextureWrapMode.Repeat }
        /// <summary>
        /// Anchor sides used by DrawString to place text relative to its position.
        /// </summary>
        public enum xAlign { Left, Middle, Right }
        public enum yAlign { Bottom, Middle, Top }

        #region matrices
        /// <summary>
        /// These act on whichever matrix stack the current matrix mode selects.
        /// </summary>
        public static void PushMatrix() { GL.PushMatrix(); }
        public static void PopMatrix() { GL.PopMatrix(); }
        public static void LoadIdentity() { GL.LoadIdentity(); }
        /// <summary>
        /// Arrays hold 16 values in column-major order, as GL expects.
        /// </summary>
        public static void LoadMatrix(double[] m) { GL.LoadMatrix(m); }
        public static void MultiplyMatrix(double[] m) { GL.MultMatrix(m); }
        public static void MatrixModeProjection() { GL.MatrixMode(MatrixMode.Projection); }
        public static void MatrixModeModelView() { GL.MatrixMode(MatrixMode.Modelview); }
        public static void MatrixModeTexture() { GL.MatrixMode(MatrixMode.Texture); }
        public static void glTranslate(double x, double y, double z) { GL.Translate(x, y, z); }
        public static void glTranslate(EVector3D v) { GL.Translate(v.x, v.y, v.z); }
        /// <summary>
        /// The angle is in degrees, about the axis x, y, z.
        /// </summary>
        public static void Rotate(double angle_deg, double x, double y, double z) { GL.Rotate(angle_deg, x, y, z); }
        public static void Scale(double x, double y, double z) { GL.Scale(x, y, z); }

        /// <summary>Multiplies the current matrix by a perspective projection (gluPerspective).</summary>
        public static void Perspective(double fovy_deg, double aspect, double zNear, double zFar)
        {
            // f is the cotangent of half the vertical angle: fovy 90 gives f = 1, and aspect 2
            // then scales x by 0.5 and y by 1. The array is column-major, so the -1 in the third
            // column copies -z into w for the perspective divide, and zNear and zFar map to depths
            // -1 and 1.
            double f = 1.0 / Math.Tan(fovy_deg * Math.PI / 360.0);
            GL.MultMatrix(new double[] {
                f / aspect, 0, 0, 0,
                0, f, 0, 0,
                0, 0, (zFar + zNear) / (zNear - zFar), -1,
                0, 0, 2 * zFar * zNear / (zNear - zFar), 0 });
        }

        /// <summary>Pushes both matrices and sets an orthogonal projection; EndOrthogonal restores them.</summary>
        public static void BeginOrthogonal(double left, double right, double bottom, double top, double zNear, double zFar)
        {
            // Each stack is pushed before it is overwritten, so coordinates map straight onto the
            // given box; modelview is left as the current mode.
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Ortho(left, right, bottom, top, zNear, zFar);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
        }

        public static void EndOrthogonal()
        {
            // Pops the same two stacks that BeginOrthogonal pushed; called without it, it pops the
            // caller's matrices. Modelview is left as the current mode.
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();
        }

        /// <summary>
        /// Returns a new column-major copy of 16 values.
        /// </summary>
        public static double[] GetModelViewMatrix()
        {
            var m = new double[16];
            GL.GetDouble(GetPName.ModelviewMatrix, m);
            return m;
        }

        /// <summary>
        /// Returns the projection matrix as a new column-major copy of 16 values.
        /// </summary>
        public static double[] GetModelProjectionMatrix()
        {
            var m = new double[16];
            GL.GetDouble(GetPName.ProjectionMatrix, m);
            return m;
        }

        public static void Viewport(int x, int y, int width, int height) { GL.Viewport(x, y, width, height); }
        /// <summary>
        /// The viewport's origin is the bottom-left corner of the window.
        /// </summary>
        public static void Viewport(int width, int height) { GL.Viewport(0, 0, width, height); }
        public static void DepthRange(double zNear, double zFar) { GL.DepthRange(zNear, zFar); }
        #endregion

        #region attributes and states
        public static void PushAttributes(params AttributeMask[] masks)
        {
            // ORs all the masks together; with none, an empty mask is still pushed and still needs
            // a PopAttributes.
            AttributeMask m = 0;
            foreach (var a in masks) m |= a;
            GL.PushAttrib((AttribMask)m);
        }
        public static void PopAttributes() { GL.PopAttrib(); }

        public static void EnableLighting() { GL.Enable(EnableCap.Lighting); }
        public static void DisableLighting() { GL.Disable(EnableCap.Lighting); }
        public static void EnableDepthTest() { GL.Enable(EnableCap.DepthTest); }
        public static void DisableDepthTest() { GL.Disable(EnableCap.DepthTest); }
        /// <summary>
        /// While enabled, glColor sets the ambient and diffuse material of both faces.
        /// </summary>
        public static void EnableColorMaterial() { GL.ColorMaterial(MaterialFace.FrontAndBack, ColorMaterialParameter.AmbientAndDiffuse); GL.Enable(EnableCap.ColorMaterial); }
        public static void DisableColorMaterial() { GL.Disable(EnableCap.ColorMaterial); }
        public static void EnableCullFace() { GL.Enable(EnableCap.CullFace); }
        public static void DisableCullFace() { GL.Disable(EnableCap.CullFace); }
        /// <summary>Culls front faces (and turns culling on).</summary>
        public static void CullFaceFront() { GL.CullFace(CullFaceMode.Front); GL.Enable(EnableCap.CullFace); }
        public static void EnableLineSmooth() { GL.Enable(EnableCap.LineSmooth); }

        /// <summary>The viewport: x, y, width, height.</summary>
        public static int[] GetViewPort() { var v = new int[4]; GL.GetInteger(GetPName.Viewport, v); return v; }
        public static void EnableStencilTest() { GL.Enable(EnableCap.StencilTest); }
        public static void EnablePointSmooth() { GL.Enable(EnableCap.PointSmooth); }
        public static void DisablePointSmooth() { GL.Disable(EnableCap.PointSmooth); }
        /// <summary>
        /// Standard alpha blending: the source is weighted by its alpha, the destination by one
        /// minus that alpha.
        /// </summary>
        public static void EnableBlend() { GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha); GL.Enable(EnableCap.Blend); }
        public static void DisableBlend() { GL.Disable(EnableCap.Blend); }
        public static void LineWidth(float width_px) { GL.LineWidth(width_px); }
        public static float getLineWidth() { float w; GL.GetFloat(GetPName.LineWidth, out w); return w; }
        public static void PointSize(float size_px) { GL.PointSize(size_px); }
        /// <summary>
        /// The pattern is a 16-bit mask; unchecked keeps its bits when the int is out of short
        /// range, so 0xAAAA becomes a negative short with the same bits. It also turns stippling
        /// on.
        /// </summary>
        public static void LineStripple(int factor, int pattern) { GL.LineStipple(factor, unchecked((short)pattern)); GL.Enable(EnableCap.LineStipple); }
        /// <summary>
        /// Each bit covers one pixel at factor 1, so 0xAAAA alternates drawn and skipped pixels.
        /// </summary>
        public static void LineStrippleAAAA() { LineStripple(1, 0xAAAA); }

        public static void Clear(float r, float g, float b, float a)
        {
            GL.ClearColor(r, g, b, a);
            // Depth and stencil are cleared too, which also erases selection ids written through
            // SetMouseSelectionObject.
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);
        }

        /// <summary>Clears with an rgb or rgba colour array (0..1).</summary>
        public static void Clear(float[] c) { Clear(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f); }

        /// <summary>The state the scene drawing starts from.</summary>
        public static void DefaultState()
        {
            // Lequal lets fragments at equal depth pass, so geometry drawn again at the same depth
            // still shows.
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            EnableBlend();
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.Texture2D);
            GL.Disable(EnableCap.CullFace);
            GL.ShadeModel(ShadingModel.Smooth);
            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
        }

        /// <summary>Writes the pending GL error, if any, to the console; true when there was one.</summary>
        public static bool CheckOpenGLError()
        {
            // GetError returns one pending error flag per call, so further errors may remain after
            // this one.
            var e = GL.GetError();
            if (e == ErrorCode.NoError)
                return false;
            Console.WriteLine("OpenGL error: " + e);
            return true;
        }

        /// <summary>Null when the context offers what the program needs (OpenGL 1.5 or later), else the reason.</summary>
        public static string SanityCheckOpenGL()
        {
            string v = GetVersion();
            if (string.IsNullOrEmpty(v))
                return "No OpenGL context";
            Version ver;
            // Only the first space-separated token is parsed, so "2.1.0 extra text" gives 2.1.0; a
            // first token that is not a dotted number is reported as unknown.
            if (!Version.TryParse(v.Split(' ')[0], out ver))
                return "Unknown OpenGL version: " + v;
            // Version compares field by field: 1.4.2 fails, while 1.5 and 3.0 pass.
            if (ver < new Version(1, 5))
                return "OpenGL 1.5 or later is needed, found " + v + " (" + GetRenderer() + ")";
            return null;
        }

        public static string GetVersion() { return GL.GetString(StringName.Version); }
        public static string GetVendor() { return GL.GetString(StringName.Vendor); }
        public static string GetRenderer() { return GL.GetString(StringName.Renderer); }
        public static int GetTextureMaxSize() { int s; GL.GetInteger(GetPName.MaxTextureSize, out s); return s; }

        /// <summary>The current colour as 0xAARRGGBB.</summary>
        public static int getCurrentColorInt()
        {
            var c = new float[4];
            GL.GetFloat(GetPName.CurrentColor, c);
            // Each component from 0 to 1 is scaled and rounded to nearest, so 0.5 gives 128; alpha
            // ends up in the top byte.
            return Color.FromArgb((int)(c[3] * 255 + 0.5), (int)(c[0] * 255 + 0.5), (int)(c[1] * 255 + 0.5), (int)(c[2] * 255 + 0.5)).ToArgb();
        }

        public static int color_to_ARGB(Color c) { return c.ToArgb(); }

        /// <summary>The depth buffer value (0..1) at a window position (origin bottom left).</summary>
        public static float getDepthBufferZ(double winx_px, double winy_px)
        {
            // Reads one value from the currently bound read framebuffer; the position is truncated
            // to whole pixels.
            float z = 1;
            GL.ReadPixels((int)winx_px, (int)winy_px, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.DepthComponent, PixelType.Float, ref z);
            return z;
        }
        #endregion

        #region mouse selection through the stencil buffer
        /// <summary>
        /// The index is the stencil id; slot 0 holds null so that 0, the cleared stencil value,
        /// maps to no object.
        /// </summary>
        private static readonly List<object> _selectionObjects = new List<object> { null };
        /// <summary>
        /// Reverse map from object to id, so an object drawn again reuses its id.
        /// </summary>
        private static readonly Dictionary<object, int> _selectionIds = new Dictionary<object, int>();

        /// <summary>What is drawn from now on writes the object's id into the stencil buffer (null: stops it).</summary>
        public static void SetMouseSelectionObject(object o)
        {
            // Null only stops the writing; the stencil test stays enabled and the stencil function
            // is unchanged.
            if (o == null)
            {
                GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Keep);
                return;
            }
            int id;
            if (!_selectionIds.TryGetValue(o, out id))
            {
                // Ids must fit the 8-bit stencil mask. With 256 entries (null plus ids 1 to 255),
                // a new object would need 256, so the table restarts, every id is forgotten and
                // the new object gets 1. Stencil values written before the restart then map to
                // whichever object takes that id next.
                if (_selectionObjects.Count > 255)
                {
                    _selectionObjects.RemoveRange(1, _selectionObjects.Count - 1);
                    _selectionIds.Clear();
                }
                id = _selectionObjects.Count;
                _selectionObjects.Add(o);
                _selectionIds.Add(o, id);
            }
            GL.Enable(EnableCap.StencilTest);
            // The test always passes with reference value id, and Replace on depth pass writes the
            // id wherever a fragment is drawn; fragments failing the depth test keep the old
            // value.
            GL.StencilFunc(StencilFunction.Always, id, 0xff);
            GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
        }

        /// <summary>The object whose id a stencil value holds, or null.</summary>
        public static object GetMouseSelectionObject(int stencilValue)
        {
            // 0, negative values and ids at or beyond the table's current size give null.
            return stencilValue > 0 && stencilValue < _selectionObjects.Count ? _selectionObjects[stencilValue] : null;
        }
        #endregion

        #region immediate mode
        /// <summary>
        /// Each Begin must be closed by End; in between, GL accepts only per-vertex calls such as
        /// vertices, colours, normals and texture coordinates.
        /// </summary>
        public static void BeginLines() { GL.Begin(PrimitiveType.Lines); }
        public static void BeginLineLoop() { GL.Begin(PrimitiveType.LineLoop); }
        public static void BeginLineStrip() { GL.Begin(PrimitiveType.LineStrip); }
        public static void BeginQuads() { GL.Begin(PrimitiveType.Quads); }
        public static void BeginQuadStrip() { GL.Begin(PrimitiveType.QuadStrip); }
        public static void BeginTriangles() { GL.Begin(PrimitiveType.Triangles); }
        public static void BeginTriangleFan() { GL.Begin(PrimitiveType.TriangleFan); }
        public static void BeginTriangleStrip() { GL.Begin(PrimitiveType.TriangleStrip); }
        public static void BeginPoints() { GL.Begin(PrimitiveType.Points); }
        public static void End() { GL.End(); }

        public static void glVertex(double x, double y) { GL.Vertex2(x, y); }
        public static void glVertex(double x, double y, double z) { GL.Vertex3(x, y, z); }
        public static void glVertex(EVector3D v) { GL.Vertex3(v.x, v.y, v.z); }
        /// <summary>The vertex v - origin (points kept in world terms drawn relative to the camera target).</summary>
        public static void glVertex(EVector3D v, EVector3D origin) { GL.Vertex3(v.x - origin.x, v.y - origin.y, v.z - origin.z); }
        /// <summary>
        /// Takes the OpenTK double vector's components directly.
        /// </summary>
        public static void glVertex(OpenTK.Vector3d v) { GL.Vertex3(v.X, v.Y, v.Z); }
        public static void glVertex(EVector2D v) { GL.Vertex2(v.x, v.y); }
        public static void Normal(double x, double y, double z) { GL.Normal3(x, y, z); }
        public static void glNormal(EVector3D n) { GL.Normal3(n.x, n.y, n.z); }
        public static void TexCoord(double s, double t) { GL.TexCoord2(s, t); }

        /// <summary>Colour components 0..255.</summary>
        public static void glColor(byte r, byte g, byte b) { GL.Color3(r, g, b); }
        public static void glColor(byte r, byte g, byte b, byte a) { GL.Color4(r, g, b, a); }
        /// <summary>
        /// Ints are cast to byte, which keeps only the low 8 bits, so 300 becomes 44.
        /// </summary>
        public static void glColor(int r, int g, int b) { GL.Color3((byte)r, (byte)g, (byte)b); }
        /// <summary>Colour components 0..1.</summary>
        public static void glColor(double r, double g, double b) { GL.Color3(r, g, b); }
        public static void glColor(double r, double g, double b, double a) { GL.Color4(r, g, b, a); }
        public static void glColor(float r, float g, float b) { GL.Color3(r, g, b); }
        public static void glColor(float r, float g, float b, float a) { GL.Color4(r, g, b, a); }
        /// <summary>An rgb colour 0xRRGGBB (any alpha bits are ignored).</summary>
        public static void glColor(int rgb) { GL.Color3((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb); }
        /// <summary>A colour 0xAARRGGBB.</summary>
        public static void glColor4(int argb) { GL.Color4((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24)); }
        /// <summary>
        /// Uses the Color's own alpha; the next overload replaces it with the given one.
        /// </summary>
        public static void glColor(Color c) { GL.Color4(c.R, c.G, c.B, c.A); }
        public static void glColor(Color c, byte alpha) { GL.Color4(c.R, c.G, c.B, alpha); }
        /// <summary>Colour components 0..255 as r, g, b (and a).</summary>
        public static void glColor(byte[] c) { if (c.Length > 3) GL.Color4(c[0], c[1], c[2], c[3]); else GL.Color3(c[0], c[1], c[2]); }
        /// <summary>
        /// Float components run from 0 to 1; both array overloads need at least three entries and
        /// use a fourth as alpha.
        /// </summary>
        public static void glColor(float[] c) { if (c.Length > 3) GL.Color4(c[0], c[1], c[2], c[3]); else GL.Color3(c[0], c[1], c[2]); }
        #endregion

        /// <summary>Points as an x, y, z array, moved by -offset (offset null: as they are); for WGle.gle.DrawPipe.</summary>
        public static double[] newPositionArray(List<EVector3D> points, EVector3D offset)
        {
            // Point i fills entries 3i to 3i + 2, so (5, 6, 7) with offset (1, 1, 1) becomes 4, 5,
            // 6.
            var r = new double[points.Count * 3];
            for (int i = 0; i < points.Count; i++)
            {
                r[3 * i] = points[i].x - (offset?.x ?? 0);
                r[3 * i + 1] = points[i].y - (offset?.y ?? 0);
                r[3 * i + 2] = points[i].z - (offset?.z ?? 0);
            }
            return r;
        }

        #region buffers and lists
        /// <summary>
        /// Returns one new buffer name.
        /// </summary>
        public static int GenBuffer() { int b; GL.GenBuffers(1, out b); return b; }
        public static void DeleteBuffers(int count, int[] buffers) { GL.DeleteBuffers(count, buffers); }
        public static void DeleteList(int list) { GL.DeleteLists(list, 1); }

        /// <summary>Draws points from an x,y,z array of integers (cm).</summary>
        public static void DrawVertexArray(int[] xyz)
        {
            // With fewer than three values nothing is drawn; the integer division drops a trailing
            // incomplete point.
            if (xyz.Length < 3)
                return;
            // Saving the client vertex-array state lets PopClientAttrib undo the enable below.
            GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.VertexPointer(3, VertexPointerType.Int, 0, xyz);
            GL.DrawArrays(PrimitiveType.Points, 0, xyz.Length / 3);
            GL.PopClientAttrib();
        }

        /// <summary>Draws points from an x,y,z array.</summary>
        public static void DrawVertexArray(double[] xyz)
        {
            // The count is the number of whole points in the array.
            DrawVertexArray(xyz, null, xyz.Length / 3);
        }

        /// <summary>Draws count points from an x,y,z array, coloured by an rgba byte array when given.</summary>
        public static void DrawVertexArray(double[] xyz, byte[] rgba, int count)
        {
            // count is a number of points, not array entries; rgba needs four bytes per point.
            if (count <= 0)
                return;
            GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.VertexPointer(3, VertexPointerType.Double, 0, xyz);
            // Without rgba the colour array stays off, and every point takes the current colour.
            if (rgba != null)
            {
                GL.EnableClientState(ArrayCap.ColorArray);
                GL.ColorPointer(4, ColorPointerType.UnsignedByte, 0, rgba);
            }
            GL.DrawArrays(PrimitiveType.Points, 0, count);
            GL.PopClientAttrib();
        }
        #endregion

        #region lights and materials
        /// <summary>A light at the camera (position in eye space; null: at the eye, shining along the view).</summary>
        public static void BeginCameraLight(double ambient, double diffuse, double specular, float[] position)
        {
            // Saves the lighting and enable state so EndCameraLight brings back the previous
            // lights.
            GL.PushAttrib(AttribMask.LightingBit | AttribMask.EnableBit);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            // GL transforms a light position by the modelview matrix at the moment it is set; with
            // identity loaded the position is taken in eye space, so the light moves with the
            // camera.
            GL.LoadIdentity();
            // w = 0 makes the light directional: (0, 0, 1, 0) shines from behind the eye along the
            // view direction, -z.
            GL.Light(LightName.Light0, LightParameter.Position, position ?? new float[] { 0, 0, 1, 0 });
            GL.PopMatrix();
            GL.Light(LightName.Light0, LightParameter.Ambient, Gray(ambient));
            GL.Light(LightName.Light0, LightParameter.Diffuse, Gray(diffuse));
            GL.Light(LightName.Light0, LightParameter.Specular, Gray(specular));
            GL.Enable(EnableCap.Light0);
            GL.Enable(EnableCap.Lighting);
            // Normalize rescales normals changed by the modelview matrix, for example by Scale, to
            // unit length before lighting.
            GL.Enable(EnableCap.Normalize);
            EnableColorMaterial();
        }

        public static void EndCameraLight() { GL.PopAttrib(); }

        /// <summary>A white light from above (a sun at the zenith, in world space).</summary>
        public static void BeginSunlight()
        {
            GL.PushAttrib(AttribMask.LightingBit | AttribMask.EnableBit);
            // The position goes through the current modelview, so the direction is fixed in world
            // space when the world transform is loaded. w = 0 makes the light directional from
            // (0.3, 0.3, 1), mostly from above and slightly tilted.
            GL.Light(LightName.Light1, LightParameter.Position, new float[] { 0.3f, 0.3f, 1f, 0f });
            GL.Light(LightName.Light1, LightParameter.Ambient, Gray(0.3));
            GL.Light(LightName.Light1, LightParameter.Diffuse, Gray(0.7));
            GL.Enable(EnableCap.Light1);
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.Normalize);
            EnableColorMaterial();
        }

        public static void EndSunlight() { GL.PopAttrib(); }

        /// <summary>
        /// The arrays are RGBA and apply to both faces; while colour material is enabled, glColor
        /// overrides the ambient and diffuse set here.
        /// </summary>
        public static void Material(float[] ambient, float[] diffuse, float[] specular, float shininess)
        {
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, ambient);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, diffuse);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Specular, specular);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Shininess, shininess);
        }

        /// <summary>
        /// Opaque grey RGBA with the same value in all three colour channels.
        /// </summary>
        private static float[] Gray(double v) { return new float[] { (float)v, (float)v, (float)v, 1f }; }
        #endregion

        #region shapes
        /// <summary>
        /// A cylinder (or cone) along +z from radius r0 at z = 0 to radius r1 at z = height, with the given number
        /// of sides; closed adds the end discs.
        /// </summary>
        public static void DrawCylinder(double r0, double r1, double height, int segments, bool closed)
        {
            // slope is the z part of the side normal before normalising: r0 = 2, r1 = 1, height 1
            // gives (x, y, 1), leaning up as the side narrows. Height 0 gives slope 0 instead of
            // dividing by zero.
            double slope = height == 0 ? 0 : (r0 - r1) / height;
            GL.Begin(PrimitiveType.QuadStrip);
            // segments + 1 pairs close the strip, because i = segments lands back on angle 2π.
            for (int i = 0; i <= segments; i++)
            {
                double a = 2 * Math.PI * i / segments, x = Math.Cos(a), y = Math.Sin(a);
                GL.Normal3(x, y, slope);
                GL.Vertex3(r0 * x, r0 * y, 0);
                GL.Vertex3(r1 * x, r1 * y, height);
            }
            GL.End();
            if (!closed)
                return;
            // The bottom disc faces -z at z = 0, and the top disc faces +z at z = height.
            foreach (var end in new[] { new { r = r0, z = 0.0, n = -1.0 }, new { r = r1, z = height, n = 1.0 } })
            {
                // A zero radius is a cone tip, so no disc is drawn there.
                if (end.r == 0)
                    continue;
                GL.Begin(PrimitiveType.TriangleFan);
                GL.Normal3(0, 0, end.n);
                GL.Vertex3(0, 0, end.z);
                for (int i = 0; i <= segments; i++)
                {
                    // Multiplying by n reverses the angle for the bottom disc, so both discs wind
                    // counterclockwise when seen from outside.
                    double a = 2 * Math.PI * i / segments * end.n;
                    GL.Vertex3(end.r * Math.Cos(a), end.r * Math.Sin(a), end.z);
                }
                GL.End();
            }
        }

        /// <summary>Draws a 2D texture as a quad over the window rectangle x, y, w, h (current matrices).</summary>
        public static void DisplayTexture2DPosition(int texture, double x, double y, double w, double h)
        {
            // Leaves Texture2D enabled and the texture bound on the active unit; callers restore
            // that state themselves, as Shade does with PushAttrib.
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, texture);
            // A white colour means a modulating texture environment shows the texels unchanged.
            GL.Color4(1f, 1f, 1f, 1f);
            GL.Begin(PrimitiveType.Quads);
            // Texture coordinate (0, 0) sits at the bottom-left corner x, y, so texture row 0 is
            // drawn at the bottom.
            GL.TexCoord2(0, 0); GL.Vertex2(x, y);
            GL.TexCoord2(1, 0); GL.Vertex2(x + w, y);
            GL.TexCoord2(1, 1); GL.Vertex2(x + w, y + h);
            GL.TexCoord2(0, 1); GL.Vertex2(x, y + h);
            GL.End();
        }

        /// <summary>
        /// Keyed by the text itself; each entry holds the texture and its pixel width and height.
        /// </summary>
        private static readonly Dictionary<string, Tuple<GlTextureMap, int, int>> _textTextures = new Dictionary<string, Tuple<GlTextureMap, int, int>>();

        /// <summary>
        /// Draws a text at x, y, z turned by zAngle about z and then yAngle about y; the text is height units high,
        /// kept margin units from the anchor on the side the alignment gives.
        /// </summary>
        public static void DrawString(double x, double y, double z, string text, double yAngle, double zAngle, double height, double margin,
            xAlign xAlign = xAlign.Left, yAlign yAlign = yAlign.Bottom, Color? color = null, bool depthTest = true)
        {
            if (string.IsNullOrEmpty(text))
                return;
            Tuple<GlTextureMap, int, int> t;
            // An entry is rendered again when its texture reports itself as not valid.
            if (!_textTextures.TryGetValue(text, out t) || !t.Item1.isValid())
            {
                t = TextTexture(text);
                _textTextures[text] = t;
            }
            // The width keeps the bitmap's aspect: a 200 x 40 pixel texture at height 2 is 10
            // units wide.
            double w = height * t.Item2 / t.Item3;
            // Left starts margin past the anchor, Right ends margin before it, and Middle centres:
            // width 10 and margin 1 give x0 = 1, -11 or -5.
            double x0 = xAlign == xAlign.Left ? margin : xAlign == xAlign.Right ? -margin - w : -w / 2;
            double y0 = yAlign == yAlign.Bottom ? margin : yAlign == yAlign.Top ? -margin - height : -height / 2;

            // Saves the enables, texture binding, current colour and blend settings changed below;
            // PopAttrib restores them.
            GL.PushAttrib(AttribMask.EnableBit | AttribMask.TextureBit | AttribMask.CurrentBit | AttribMask.ColorBufferBit);
            GL.PushMatrix();
            // The quad is turned by yAngle about y first, then by zAngle about z, and is then
            // moved to x, y, z, so it always turns about its anchor.
            GL.Translate(x, y, z);
            GL.Rotate(zAngle, 0, 0, 1);
            GL.Rotate(yAngle, 0, 1, 0);
            if (!depthTest) GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Lighting);
            EnableBlend();
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, t.Item1.ID);
            // Modulate multiplies the white glyph texels by the colour, so the text takes that
            // colour while the transparent background stays transparent.
            GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Modulate);
            var c = color ?? Color.White;
            GL.Color4(c.R, c.G, c.B, c.A);
            GL.Begin(PrimitiveType.Quads);
            // t = 1 is at the bottom because the bitmap's rows are stored top-down; this keeps the
            // text upright.
            GL.TexCoord2(0, 1); GL.Vertex3(x0, y0, 0);
            GL.TexCoord2(1, 1); GL.Vertex3(x0 + w, y0, 0);
            GL.TexCoord2(1, 0); GL.Vertex3(x0 + w, y0 + height, 0);
            GL.TexCoord2(0, 0); GL.Vertex3(x0, y0 + height, 0);
            GL.End();
            GL.PopMatrix();
            GL.PopAttrib();
        }

        /// <summary>A white-on-transparent texture of the text (rows top-down), with its pixel size.</summary>
        private static Tuple<GlTextureMap, int, int> TextTexture(string text)
        {
            // Glyphs are always rendered at a font size of 32 pixels, so the texture resolution
            // does not depend on the drawn height.
            using (var font = new Font(FontFamily.GenericSansSerif, 32, GraphicsUnit.Pixel))
            {
                Size s;
                // MeasureString needs a Graphics, which a 1 x 1 bitmap provides. The size is
                // rounded up and kept at least 1 x 1, so any text still yields a bitmap.
                using (var probe = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(probe))
                    s = Size.Ceiling(g.MeasureString(text, font));
                using (var bmp = new Bitmap(Math.Max(1, s.Width), Math.Max(1, s.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        // Clearing to transparent leaves alpha only where glyph pixels are drawn.
                        g.Clear(Color.Transparent);
                        g.DrawString(text, font, Brushes.White, 0, 0);
                    }
                    var tex = glGenTextures();
                    BindTexture2D(tex.ID);
                    // Linear filtering smooths glyph edges when scaled, and edge clamping keeps
                    // texels from the opposite border out of the quad.
                    Texture2DMinMagFilter(eTextureMinFilter.Linear, eTextureMagFilter.Linear);
                    Texture2DWrap(eTextureWrapMode.ClampToEdge);
                    // Locking exposes the ARGB pixel rows for the upload; they are unlocked right
                    // after, before the bitmap is disposed.
                    var d = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    TexImage2D(bmp.Width, bmp.Height, d.Scan0);
                    bmp.UnlockBits(d);
                    // The bitmap's pixel size goes back with the texture, since DrawString needs
                    // it for the aspect ratio.
                    return Tuple.Create(tex, bmp.Width, bmp.Height);
                }
            }
        }
        #endregion
    }
}
