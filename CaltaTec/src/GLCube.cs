using System;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    public class GLCube
    {
        //vertices of a cube
        static float[] cube_vertices = new float[]{
            0,0,0,
            1,0,0,
            0,1,0,
            1,1,0,
            0,0,1,
            1,0,1,
            0,1,1,
            1,1,1
        };

        //counterclockwise index array of a cube (OpenGL standard)
        static uint[] cube_indices = new uint[]{
            2, 3, 0, 1, 5, 3, 7, 2, 6, 0, 4, 5, 6, 7
        };

        //OpenGL handlers for vertices and indices buffers
        static int vbo = -1;
        static int ebo = -1;

        /// <summary>
        /// Runs once on the first start call; needs a current GL context, and the handles stay
        /// valid only in that context.
        /// </summary>
        private static void init()
        {
            //create and populate buffer objects
            GL.GenBuffers(1, out vbo);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
            GL.BufferData<float>(
                BufferTarget.ArrayBuffer,
                (IntPtr)(cube_vertices.Length * sizeof(float)),
                cube_vertices,
                BufferUsageHint.StaticDraw
                );
            // Unbinds so later buffer calls elsewhere cannot write into the cube buffers.
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.GenBuffers(1, out ebo);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, ebo);
            GL.BufferData<uint>(
                BufferTarget.ElementArrayBuffer,
                (IntPtr)(cube_indices.Length * sizeof(uint)),
                cube_indices,
                BufferUsageHint.StaticDraw
                );
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
        }

        /// <summary>
        /// Leaves attribute 0 enabled and both buffers bound; paint must come after this and stop
        /// should follow.
        /// </summary>
        public static void start()
        { 
            //initialize buffer objects first time
            if (vbo == -1)
                init();
            //bind vertex buffer as array
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
            //creates pointer to "vPosition" attribute
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 3 * sizeof(float), IntPtr.Zero);
            //bind the pointer "vPosition" to the shader
            GL.EnableVertexAttribArray(0);

            //bind index buffer as the active one
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, ebo);
        }

        public static void paint()
        {
            // The 14 indices form one triangle strip: each index after the first two adds a
            // triangle with the previous two, giving 12 triangles for the 6 faces.
            GL.DrawElements(BeginMode.TriangleStrip, cube_indices.Length, DrawElementsType.UnsignedInt, 0);
        }

        public static void stop()
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindVertexArray(0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            // Attribute 0 is disabled here, so any other drawing that reads it must enable it
            // again.
            GL.DisableVertexAttribArray(0);
        }
    }
}
