/*
 * Builds a unit sphere mesh, uploads it to GPU buffers and draws it as indexed triangles. Callers
 * use start, then paint, then stop; start runs init on first use, and init fills the shared vertex
 * and index arrays through createTriangles before copying them into vbo and ebo. All these static
 * fields are shared by every caller, and vbo equal to -1 means nothing has been uploaded yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    public class GLSphere
    {
        //vertices and triangle indices of the sphere
        static float[] vertices;
        static int[] indices;

        //OpenGL handlers for vertices and indices buffers
        static int vbo = -1;
        static int ebo = -1;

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
            // The count is the number of indices, not triangles: 5 latitude bands times 10
            // longitude steps times 6 gives 300. The offset 0 reads from the index buffer that
            // start bound.
            GL.DrawElements(BeginMode.Triangles, indices.Length, DrawElementsType.UnsignedInt, 0);
        }

        /// <summary>
        /// Undoes start's bindings and disables attribute slot 0 so later draws don't read from the
        /// sphere buffers.
        /// </summary>
        public static void stop()
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindVertexArray(0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.DisableVertexAttribArray(0);
        }

        /// <summary>
        /// createTriangles has to run first, because both buffer sizes come from the lengths of the
        /// arrays it produces.
        /// </summary>
        private static void init()
        {
            createTriangles(out vertices, out indices);

            //create and populate buffer objects
            GL.GenBuffers(1, out vbo);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
            GL.BufferData<float>(
                BufferTarget.ArrayBuffer,
                (IntPtr)(vertices.Length * sizeof(float)),
                vertices,
                BufferUsageHint.StaticDraw
                );
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.GenBuffers(1, out ebo);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, ebo);
            GL.BufferData<Int32>(
                BufferTarget.ElementArrayBuffer,
                (IntPtr)(indices.Length * sizeof(Int32)),
                indices,
                BufferUsageHint.StaticDraw
                );
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
        }

        private static void createTriangles(out float[] vertices, out int[] triangles)
        {
            List<float> verticesList = new List<float>();
            // With these counts the grid holds 6 rows of 11 vertices, which makes 66 vertices or
            // 198 floats. The column where j equals nlongitudes repeats the position of j = 0, so
            // the index loop never has to wrap around.
            int nlatitudes = 5;
            int nlongitudes = 10;
            double PI = Math.PI;
            double z, zr = 0;
            double x,  yr = 0;
            for (int i = 0; i <= nlatitudes; i++)
            {
                // lat0 runs from -PI/2 to PI/2, so z goes from -1 to 1 and zr is the ring radius.
                // Rows 0 and 5 therefore collapse to the poles.
                double lat0 = PI * (-0.5f + (double)i / nlatitudes);
                z = Math.Sin(lat0);
                zr = Math.Cos(lat0);

                for (int j = 0; j <= nlongitudes; j++)
                {
                    double lng = 2 * PI * j / nlongitudes;
                    x = Math.Cos(lng) * zr;
                    yr = Math.Sin(lng) * zr;
                    verticesList.Add((float)x); verticesList.Add((float)yr); verticesList.Add((float)z);
                }
            }

            List<int> trianglesList = new List<int>();
            // xincy is the row stride, 11 vertices per latitude row.
            int xincx = 1, xincy = nlongitudes + 1;
            for (int i = 0; i < nlatitudes; i++)
            {
                for (int j = 0; j < nlongitudes; j++)
                {
                    // For i=1 and j=2 this gives A=13, B=14, C=25 and D=24. Each quad is split
                    // into the triangles ABD and BCD.
                    int A = j * xincx + i * xincy;
                    int B = (j + 1) * xincx + i * xincy;
                    int C = (j + 1) * xincx + (i + 1) * xincy;
                    int D = j * xincx + (i + 1) * xincy;
                    trianglesList.Add(A);
                    trianglesList.Add(B);
                    trianglesList.Add(D);
                    trianglesList.Add(B);
                    trianglesList.Add(C);
                    trianglesList.Add(D);
                }
            }

            vertices = verticesList.ToArray();
            triangles = trianglesList.ToArray();
        }

    }
}
