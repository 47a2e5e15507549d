using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;
using CaltaTec.Shaders;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    public static partial class eGl
    {
        public const BufferUsageHint staticDraw = BufferUsageHint.StaticDraw;

        #region buffers (VBO, EBO)
        public static void DeleteBuffer(int buffer) { if (buffer > 0) GL.DeleteBuffer(buffer); }

        /// <summary>Fills a vertex buffer (made when vbo is 0) with the data; the buffer is left unbound.</summary>
        public static void StoreVertexDataInGPU<T>(ref int vbo, T[] data, BufferUsageHint usage) where T : struct
        {
            if (vbo == 0)
                vbo = GenBuffer();
            UpdateVertexDataInGPU(vbo, data, usage);
        }

        /// <summary>Replaces a vertex buffer's data.</summary>
        public static void UpdateVertexDataInGPU<T>(int vbo, T[] data, BufferUsageHint usage) where T : struct
        {
            BufferData(BufferTarget.ArrayBuffer, vbo, data, usage);
        }

        /// <summary>Fills an element (index) buffer (made when ebo is 0) with the data; the buffer is left unbound.</summary>
        public static void StoreElementDataInGPU<T>(ref int ebo, T[] data, BufferUsageHint usage) where T : struct
        {
            if (ebo == 0)
                ebo = GenBuffer();
            UpdateElementDataInGPU(ebo, data, usage);
        }

        /// <summary>Makes a new element buffer holding the data and appends its name to the list.</summary>
        public static void StoreElementDataInGPU<T>(List<int> ebos, T[] data, BufferUsageHint usage) where T : struct
        {
            int ebo = 0;
            StoreElementDataInGPU(ref ebo, data, usage);
            ebos.Add(ebo);
        }

        public static void UpdateElementDataInGPU<T>(int ebo, T[] data, BufferUsageHint usage) where T : struct
        {
            BufferData(BufferTarget.ElementArrayBuffer, ebo, data, usage);
        }

        private static void BufferData<T>(BufferTarget target, int buffer, T[] data, BufferUsageHint usage) where T : struct
        {
            GL.BindBuffer(target, buffer);
            GL.BufferData(target, (IntPtr)(data.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))), data, usage);
            GL.BindBuffer(target, 0);
        }

        /// <summary>Makes a vertex buffer (when vbo is 0) of size bytes, for UpdateBufferStorage to fill.</summary>
        public static void CreateBufferStorage(ref int vbo, int size)
        {
            if (vbo == 0)
                vbo = GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)size, IntPtr.Zero, BufferUsageHint.DynamicDraw);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        }

        /// <summary>Writes the data at the start of a buffer made by CreateBufferStorage.</summary>
        public static void UpdateBufferStorage<T>(int vbo, T[] data) where T : struct
        {
            if (data == null)
                return;
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
            GL.BufferSubData(BufferTarget.ArrayBuffer, IntPtr.Zero, (IntPtr)(data.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))), data);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        }

        public static void ResetBinding(BufferTarget target) { GL.BindBuffer(target, 0); }

        /// <summary>Binds a buffer of x, y, z floats as the vertex positions (attribute 0).</summary>
        public static void BindVBO_Float(int vbo)
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 3 * sizeof(float), IntPtr.Zero);
            GL.EnableVertexAttribArray(0);
        }

        /// <summary>Binds a buffer of floats, components per vertex, to the shader's named attribute.</summary>
        public static void BindVBO_Float(Shader shader, string attribute, int vbo, int components)
        {
            int loc = GetAttribLocation(shader, attribute);
            if (loc < 0)
                return;
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
            GL.EnableVertexAttribArray(loc);
            GL.VertexAttribPointer(loc, components, VertexAttribPointerType.Float, false, components * sizeof(float), IntPtr.Zero);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        }

        public static void BindEBO(int ebo) { GL.BindBuffer(BufferTarget.ElementArrayBuffer, ebo); }

        /// <summary>Unbinds the vertex and element buffers and disables the position attribute BindVBO_Float enabled.</summary>
        public static void ResetVBO_EBO_Bindings()
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.DisableVertexAttribArray(0);
        }

        public static int GetAttribLocation(Shader shader, string attribute) { return GL.GetAttribLocation(shader.GetProgramID, attribute); }

        public static void DisableAttributes(Shader shader, List<string> attributes)
        {
            foreach (var a in attributes)
            {
                int loc = GetAttribLocation(shader, a);
                if (loc >= 0)
                    GL.DisableVertexAttribArray(loc);
            }
        }

        /// <summary>Draws count indices of the bound element buffer from index start as a line strip.</summary>
        public static void DrawLineStrip(int count, int start, float width, bool dashed)
        {
            GL.LineWidth(width);
            if (dashed)
                LineStrippleAAAA();
            GL.DrawElements(PrimitiveType.LineStrip, count, DrawElementsType.UnsignedInt, (IntPtr)(start * sizeof(uint)));
            if (dashed)
                GL.Disable(EnableCap.LineStipple);
        }

        public static void DrawLineStrip(Color color, float width, int count, int start, bool dashed)
        {
            glColor(color);
            DrawLineStrip(count, start, width, dashed);
        }

        /// <summary>Draws count indices of the bound element buffer from index start as a polygon, filled or as its outline.</summary>
        public static void DrawPolygon(int count, int start, float width, bool fill)
        {
            GL.LineWidth(width);
            GL.DrawElements(fill ? PrimitiveType.Polygon : PrimitiveType.LineLoop, count, DrawElementsType.UnsignedInt, (IntPtr)(start * sizeof(uint)));
        }

        /// <summary>Draws count indices of the bound element buffer from index start as points of the given size.</summary>
        public static void DrawPoints(int count, int start, float size)
        {
            GL.PointSize(size);
            GL.DrawElements(PrimitiveType.Points, count, DrawElementsType.UnsignedInt, (IntPtr)(start * sizeof(uint)));
        }

        /// <summary>Draws the first count vertices of the bound attribute arrays as points.</summary>
        public static void DrawPoints(int count) { GL.DrawArrays(PrimitiveType.Points, 0, count); }

        /// <summary>Uploads x, y, z floats and r, g, b(, a) bytes to the two buffers and draws them as points.</summary>
        public static void RenderPointsWithColorUsingVBO(int positionVbo, int colorVbo, float[] points, byte[] colors)
        {
            if (points == null || colors == null || points.Length < 3)
                return;
            UpdateVertexDataInGPU(positionVbo, points, BufferUsageHint.StreamDraw);
            UpdateVertexDataInGPU(colorVbo, colors, BufferUsageHint.StreamDraw);
            int n = points.Length / 3;
            DrawColoredPoints(positionVbo, VertexPointerType.Float, colorVbo, colors.Length / n, n);
        }

        /// <summary>Draws count points from a buffer of x, y, z doubles and one of r, g, b bytes (as UpdateBufferStorage filled them).</summary>
        public static void RenderPointsFromVBO(int positionVbo, int colorVbo, int count)
        {
            if (count > 0)
                DrawColoredPoints(positionVbo, VertexPointerType.Double, colorVbo, 3, count);
        }

        private static void DrawColoredPoints(int positionVbo, VertexPointerType type, int colorVbo, int colorComponents, int count)
        {
            GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, positionVbo);
            GL.VertexPointer(3, type, 0, IntPtr.Zero);
            GL.EnableClientState(ArrayCap.ColorArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, colorVbo);
            GL.ColorPointer(colorComponents, ColorPointerType.UnsignedByte, 0, IntPtr.Zero);
            GL.DrawArrays(PrimitiveType.Points, 0, count);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.PopClientAttrib();
        }
        #endregion

        #region matrices, states and shapes
        public static float[] GetModelViewMatrixF()
        {
            var m = new float[16];
            GL.GetFloat(GetPName.ModelviewMatrix, m);
            return m;
        }

        public static float[] GetModelProjectionMatrixF()
        {
            var m = new float[16];
            GL.GetFloat(GetPName.ProjectionMatrix, m);
            return m;
        }

        public static void Scale(double s) { GL.Scale(s, s, s); }

        /// <summary>
        /// Turns to a motion sensor's attitude (degrees): heading clockwise about z, then pitch (bow up) about x,
        /// then roll (starboard down) about y.
        /// </summary>
        public static void glRotateToMotionSensor(double roll_deg, double pitch_deg, double heading_deg)
        {
            GL.Rotate(heading_deg, 0, 0, -1);
            GL.Rotate(pitch_deg, 1, 0, 0);
            GL.Rotate(roll_deg, 0, 1, 0);
        }

        public static void glRect(double x1, double y1, double x2, double y2) { GL.Rect(x1, y1, x2, y2); }

        public static void BeginPolygon() { GL.Begin(PrimitiveType.Polygon); }

        public static void PolygonModeFrontAndBack_Fill() { GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill); }
        public static void PolygonModeFrontAndBack_Line() { GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line); }
        public static void CullFaceBack() { GL.CullFace(CullFaceMode.Back); }

        /// <summary>Additive blending: what is drawn lightens what is behind it by its alpha.</summary>
        public static void BlendModeHighlight() { GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One); GL.Enable(EnableCap.Blend); }

        public static void EnablePointSmoothWithBlend() { EnablePointSmooth(); EnableBlend(); }
        public static void DisablePointSmoothWithBlend() { DisablePointSmooth(); DisableBlend(); }

        /// <summary>The current colour as r, g, b, a (0..1).</summary>
        public static float[] getCurrentColor()
        {
            var c = new float[4];
            GL.GetFloat(GetPName.CurrentColor, c);
            return c;
        }

        /// <summary>The camera light with a dim ambient, full diffuse and no specular part, at the eye.</summary>
        public static void BeginCameraLight() { BeginCameraLight(0.2, 0.8, 0, null); }

        /// <summary>Draws the points (x, y, z), coloured by rgba bytes when given.</summary>
        public static void DrawVertexArray(double[] xyz, byte[] rgba) { DrawVertexArray(xyz, rgba, xyz.Length / 3); }

        /// <summary>Draws the first count points of an x, y, z array.</summary>
        public static void DrawVertexArray(double[] xyz, int count) { DrawVertexArray(xyz, null, count); }

        /// <summary>Draws points from an x, y, z float array, coloured by r, g, b(, a when withAlpha) bytes when given.</summary>
        public static void DrawVertexArray(float[] xyz, byte[] colors, bool withAlpha)
        {
            if (xyz.Length < 3)
                return;
            GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.VertexPointer(3, VertexPointerType.Float, 0, xyz);
            if (colors != null)
            {
                GL.EnableClientState(ArrayCap.ColorArray);
                GL.ColorPointer(withAlpha ? 4 : 3, ColorPointerType.UnsignedByte, 0, colors);
            }
            GL.DrawArrays(PrimitiveType.Points, 0, xyz.Length / 3);
            GL.PopClientAttrib();
        }

        /// <summary>Draws textured triangles: x, y, z vertices, s, t texture coordinates and sets of vertex indices.</summary>
        public static void DrawTriangleSets(float[] vertices, float[] texCoords, List<ushort[]> triangleSets)
        {
            GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.VertexPointer(3, VertexPointerType.Float, 0, vertices);
            GL.EnableClientState(ArrayCap.TextureCoordArray);
            GL.TexCoordPointer(2, TexCoordPointerType.Float, 0, texCoords);
            foreach (var set in triangleSets)
                GL.DrawElements(PrimitiveType.Triangles, set.Length, DrawElementsType.UnsignedShort, set);
            GL.PopClientAttrib();
        }

        /// <summary>Draws the outline through the points (relative to p0) as a closed line.</summary>
        public static void drawBoundary(List<EVector3D> points, EVector3D p0)
        {
            GL.Begin(PrimitiveType.LineLoop);
            foreach (var p in points)
                GL.Vertex3(p.x - p0.x, p.y - p0.y, p.z - p0.z);
            GL.End();
        }

        /// <summary>The width of a text that DrawString draws height units high.</summary>
        public static double getWidth(string text, double height)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            using (var font = new Font(FontFamily.GenericSansSerif, 32, GraphicsUnit.Pixel))
            using (var probe = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(probe))
            {
                var s = Size.Ceiling(g.MeasureString(text, font));
                return height * s.Width / s.Height;
            }
        }
        #endregion
    }
}
