/*
 * Runs an interactive test of progressive mesh simplification. On the first DrawGL call it builds
 * an 11 by 11 grid with a sunken centre vertex, then each frame draws it. The triangles of the
 * next collapse entry are shown in green and its two vertices are marked with spheres. The plus
 * and minus keys step the same GLodMesh back and forth. So does a slider form that OnTimer opens
 * once, and the slider handler keeps its own count in collapses.
 */
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Windows.Forms;

namespace NaviModel
{
   class NMTestLodMesh : ENMSelectable
   {
      /// <summary>
      /// Created on the first DrawGL call; OnKeyDown, OnTimer and the slider handler do nothing
      /// until then.
      /// </summary>
      private GLodMesh m_SimpleMesh = null;
      /// <summary>
      /// Number of collapses made through the slider; key presses do not change it.
      /// </summary>
      private int collapses = 0;
      /// <summary>
      /// Slider form; once it is set, OnTimer does not open another.
      /// </summary>
      private SliderForm sf = null;

      /// <summary>
      /// Builds n by n vertices on a grid with spacing ss in x and y, all flat at z = 0 except the
      /// centre vertex.
      /// </summary>
      static GLodMesh buildMesh()
      {
         int n = 11;
         int ss = 100;

         float[] vtx = new float[n * n * 3];
         int nVtx = 0;
         for(int l = 0; l < n; l++)
            for(int k = 0; k < n; k++)
            {
               vtx[nVtx++] = k * ss;
               vtx[nVtx++] = l * ss;
               vtx[nVtx++] = 0;
            }

         // Vertex at column 5, row 5 has index 5 + 5*11 = 60, the grid centre; its z component is
         // set to -500, giving the mesh a pit.
         vtx[(5 + 5 * n) * 3 + 2] = -500;

         // Each of the (n-1)^2 = 100 cells is split into two triangles of three indices, 600 in
         // all; the largest vertex index, 120, fits in ushort.
         ushort[] idx = new ushort[(n - 1) * (n - 1) * 2 * 3];
         nVtx = 0;
         for(int l = 0; l < n - 1; l++)
            for(int k = 0; k < n - 1; k++)
            {
               // Vertex (k,l) has index l*n + k; the first triangle uses corners (k,l), (k+1,l),
               // (k,l+1) and the second (k+1,l), (k+1,l+1), (k,l+1), so the two share a diagonal.
               idx[nVtx++] = (ushort)(l * n + k);
               idx[nVtx++] = (ushort)(l * n + (k + 1));
               idx[nVtx++] = (ushort)((l + 1) * n + k);

               idx[nVtx++] = (ushort)(l * n + (k + 1));
               idx[nVtx++] = (ushort)((l + 1) * n + (k + 1));
               idx[nVtx++] = (ushort)((l + 1) * n + k);
            }

         GLodMesh mesh = new GLodMesh(vtx, idx, null);

         return mesh;
      }

      public override void DrawGL(GLParameters glp)
      {
         if(m_SimpleMesh == null)
            m_SimpleMesh = buildMesh();

         // Every vertex is drawn with the camera target subtracted, so coordinates are relative to
         // the target.
         var target = glp.Camera.TargetENZ_cm;
         // The collapse entry at m_nNextCollapse is the one shown: its edge triangles in green and
         // its two vertices as spheres.
         var next = m_SimpleMesh.m_vCollapseList[m_SimpleMesh.m_nNextCollapse];

         eGl.PolygonModeFrontAndBack_Fill();
         eGl.BeginTriangles();
         for(int i = 0; i < m_SimpleMesh.m_nNumTriangles; i++)
         {
            GTriangle t = m_SimpleMesh.m_vTriangles[i];
            // Other triangles get a red shade of 128 + (index % 8) * 7, so original index 13 gives
            // 128 + 5*7 = 163; values stay within 128..177.
            if(next.m_EdgeTriangles.Contains(t))
               eGl.glColor(0, 255, 0);
            else
               eGl.glColor((byte)(128 + t.m_nOriginalIndex % 8 * 7), (byte)0, (byte)0);

            foreach(GVertex v in t.m_aVertices)
            {
               eGl.glVertex(
                  v.x - target.x,
                  v.y - target.y,
                  v.z - target.z);
            }
         }
         eGl.End();

         // Second pass draws the same triangles again as black outlines over the fill.
         eGl.PolygonModeFrontAndBack_Line();
         eGl.glColor(0, 0, 0);
         eGl.BeginTriangles();
         for(int i = 0; i < m_SimpleMesh.m_nNumTriangles; i++)
         {
            GTriangle t = m_SimpleMesh.m_vTriangles[i];

            foreach(GVertex v in t.m_aVertices)
            {
               eGl.glVertex(
                  v.x - target.x,
                  v.y - target.y,
                  v.z - target.z);
            }
         }
         eGl.End();

         glp.AddDebugMessage("Triangles: " + m_SimpleMesh.m_nNumTriangles);
         glp.AddDebugMessage("Vertices: " + m_SimpleMesh.m_nNumVertices);

         eGl.PolygonModeFrontAndBack_Fill();
         eGl.glColor(255, 128, 128);
         glp.DrawSphere(next.m_VertexU, target, 1);

         eGl.glColor(128, 255, 128);
         glp.DrawSphere(next.m_VertexV, target, 1);

         eGl.DisableDepthTest();
         // Cost and neighbour counts are reported for the U vertex only.
         glp.AddDebugMessage("cheapest vertex: " + next.m_VertexU.m_nOriginalIndex);
         glp.AddDebugMessage("neighbor triangles: " + next.m_VertexU.m_vTriangles.Count);
         glp.AddDebugMessage("neighbor vertices: " + next.m_VertexU.m_vVertices.Count);
         glp.AddDebugMessage("cost: " + next.m_VertexU.m_dCost);
      }

      /// <summary>
      /// Plus collapses one more step and minus undoes one; once the mesh exists every key is
      /// reported as handled.
      /// </summary>
      public override bool OnKeyDown(KeyEventArgs e)
      {
         if(m_SimpleMesh == null)
            return false;

         if(e.KeyCode == Keys.Add)
            m_SimpleMesh.Collapse();
         if(e.KeyCode == Keys.Subtract)
            m_SimpleMesh.UnCollapse();

         return true;
      }


      public override bool OnTimer(int ticks)
      {
         if(m_SimpleMesh == null)
            return false;

         // The slider opens only once, on the first tick after the mesh has been built.
         if(sf != null)
            return false;

         // Slider range runs from 0 to the triangle count, starting at the current collapses
         // value.
         sf = new SliderForm("Collapses", "c", 0, m_SimpleMesh.m_vTriangles.Count, collapses, false);
         sf.SliderChanged += new SliderForm.OnSliderChanged(sf_SliderChanged);
         MainForm.showFormCentered(sf);
         return false;
      }

      /// <summary>
      /// Steps the mesh toward the slider value one operation at a time, stopping early if Collapse
      /// or UnCollapse returns false. The value is not rounded: from collapses = 3 and fraction
      /// 5.5, the first loop reaches 6 and the second undoes one, ending at 5.
      /// </summary>
      void sf_SliderChanged(string id, double fraction)
      {
         if(m_SimpleMesh == null)
            return;

         while(collapses < fraction)
            if(m_SimpleMesh.Collapse())
               collapses++;
            else
               break;
         while(collapses > fraction)
            if(m_SimpleMesh.UnCollapse())
               collapses--;
            else
               break;

         // Redraws the views so the new level shows.
         GlobalSingleton.updateAllViews();
      }
   }
}
