/*
 * Draws a text panel of rendering counters, camera position and angles, managed-memory figures and
 * node-cache totals. The engine writes the public counter fields while it renders, and Draw prints
 * them one row each. The DrawLine overloads share a y cursor: each writes at y and moves it down
 * by the font height, and Draw resets it to 2 so every call starts at the top. Calling DrawLine
 * outside Draw keeps writing below the last row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


/// <summary>
/// The graphics engine collects statistics during drawing (frames, points drawn, etc). The class EDynamicParaters displays this statistics.
/// You may update the member variables to draw other data.
/// 
/// </summary>
namespace CaltaTec
{
    public class EDynamicParaters
    {
        public EDynamicParaters(GLParameters p)
        {
            glp = p;
        }

        /// <summary>
        /// Draw shows index 2 as outside, 1 as inside and 3 as partial culls; index 0 is never
        /// displayed.
        /// </summary>
        public int[] m_vClipCodeCounts = new int[4];

        #region Drawing helpers

        /// <summary>
        /// Vertical pixel position of the next row, shared by all DrawLine overloads.
        /// </summary>
        private int y;

        /// <summary>
        /// The font's Height sets the spacing between rows.
        /// </summary>
        private System.Drawing.Font f = Alvetro.Utils.EUtil.newFont("tahoma", 8);

        /// <summary>
        /// The unit is appended after a space only when it is non-empty. sUnit must not be null;
        /// pass an empty string for no unit.
        /// </summary>
        public void DrawLine(Graphics g, String sName, double dValue, int nNumDecimals, string sUnit)
        {
            String s = sName + ": " + Alvetro.Utils.EUtil.Format(dValue, "", 1, nNumDecimals);
            if (sUnit.Length > 0)
            {
                s = s + " " + sUnit;
            }
            g.DrawString(s, f, Brushes.Black, 2, y);
            y += f.Height;
        }

        public void DrawLine(Graphics g, String sName, double dValue, int nNumDecimals)
        {
            g.DrawString(sName + ": " + Alvetro.Utils.EUtil.Format(dValue, "", 1, nNumDecimals), f, Brushes.Black, 2, y);
            y += f.Height;
        }

        public void DrawLine(Graphics g, String sName, int nValue)
        {
            g.DrawString(sName + ": " + Alvetro.Utils.EUtil.Format(nValue, "", 1), f, Brushes.Black, 2, y);
            y += f.Height;
        }

        /// <summary>
        /// An empty sLine still advances y, which gives a blank spacer row.
        /// </summary>
        public void DrawLine(Graphics g, String sLine)
        {
            g.DrawString(sLine, f, Brushes.Black, 2, y);
            y += f.Height;
        }
        #endregion Drawing helpers

        /// <summary>
        /// Source of the camera values that Draw prints.
        /// </summary>
        private GLParameters glp;
        public int m_nFrameCount;
        public int m_nNumRawPointsDrawn;
        public int m_nNumRawPointsChecked;
        public int m_nNumOcNodesDrawn;

        //
        // Display list functionality
        //
        public int m_nListCount;
        public int m_nNumNodesCleared;
        public int m_nNumNodesPrepared;


        //
        // Engine statistics
        //
        public int m_nNumCullsIgnored;
        public int m_nNumNodesDrawn;
        public int m_nNumShadowNodesDrawn;
        public int m_nVertexBufferObjects;

        public int m_nVertexBufferMemory;

        public int m_nNextFileIndex;
        public double m_dRawPointsZ0;
        public double m_dRawPointsZ1;

        public bool m_bCameraMoving;

        /// <summary>
        /// Rows appear in call order, each one font height below the last, starting 2 pixels from
        /// the top.
        /// </summary>
        public void Draw(Graphics g, Rectangle cr)
        {
            y = 2;

            DrawLine(g, "GRAPHICS");
            DrawLine(g, "Frames", m_nFrameCount);
            DrawLine(g, "Raw Points Drawn", m_nNumRawPointsDrawn);
            DrawLine(g, "Raw Points Checked", m_nNumRawPointsChecked);
            DrawLine(g, "");
            DrawLine(g, "CAMERA");
            // The target is stored in centimetres and multiplied by 0.01 to show metres to 3
            // decimals: 12345 cm prints as 123.450.
            DrawLine(g, "X", glp.Camera.TargetENZ_cm.x * 0.01, 3);
            DrawLine(g, "Y", glp.Camera.TargetENZ_cm.y * 0.01, 3);
            DrawLine(g, "Z", glp.Camera.TargetENZ_cm.z * 0.01, 3);
            DrawLine(g, "Ax", glp.Camera.XAngle_deg, 2);
            DrawLine(g, "Az", glp.Camera.ZAngle_deg, 2);
            DrawLine(g, "Height", glp.Camera.Height_deg, 0);
            DrawLine(g, "Heading", glp.Camera.ZAngle_deg, 0);
            DrawLine(g, "");
            DrawLine(g, "-- DEBUG -- DEBUG -- DEBUG -- DEBUG --");
            DrawLine(g, "");
            DrawLine(g, "ENGINE STATISTICS");
            DrawLine(g, "m_nNumOcNodesDrawn", m_nNumOcNodesDrawn);
            DrawLine(g, "m_nListCount", m_nListCount);
            DrawLine(g, "m_nNumNodesCleared", m_nNumNodesCleared);
            DrawLine(g, "m_nNumNodesPrepared", m_nNumNodesPrepared);
            DrawLine(g, "Culls outside", m_vClipCodeCounts[2]);
            DrawLine(g, "Culls inside", m_vClipCodeCounts[1]);
            DrawLine(g, "Culls partial", m_vClipCodeCounts[3]);
            DrawLine(g, "m_nNumCullsIgnored", m_nNumCullsIgnored);
            DrawLine(g, "m_nNumNodesDrawn", m_nNumNodesDrawn);
            DrawLine(g, "m_nNumShadowNodesDrawn", m_nNumShadowNodesDrawn);
            DrawLine(g, "m_nVertexBufferObjects", m_nVertexBufferObjects);
            DrawLine(g, "m_nVertexBufferMemory", m_nVertexBufferMemory);
            DrawLine(g, "");
            DrawLine(g, "MEMORY");
            DrawLine(g, "INT BUFFER MEMORY ALLOCATED " + Alvetro.Utils.EUtil.Format(Alvetro.Utils.EDataManager.GetAllocatedMemoryInt(), "BYTES", 1));
            DrawLine(g, "FLOAT BUFFER MEMORY ALLOCATED " + Alvetro.Utils.EUtil.Format(Alvetro.Utils.EDataManager.GetAllocatedMemoryFloat(), "BYTES", 1));

            // Lists the garbage-collection counts for each generation, separated by slashes.
            DrawLine(g, "GC_GENS: "
                                        + System.GC.CollectionCount(0).ToString() + "/"
                                        + System.GC.CollectionCount(1).ToString() + "/"
                                        + System.GC.CollectionCount(2).ToString() + "/"
                                        + System.GC.CollectionCount(3).ToString());


            // Nodes still cached are the prepared count minus the cleared count: 120 prepared and
            // 45 cleared print as 120-45=75.
            DrawLine(g, "NODE CACHE " + m_nNumNodesPrepared.ToString() + "-" + m_nNumNodesCleared.ToString() + "=" + (m_nNumNodesPrepared - m_nNumNodesCleared).ToString() +"\n");
            DrawLine(g, "NODES DRAWN " + m_nNumNodesDrawn.ToString()+"\n");
            DrawLine(g, "NODES PREPARED " + m_nNumNodesPrepared.ToString()+"\n");
            DrawLine(g, "NODES CLEARED " + m_nNumNodesCleared.ToString() + "\n");
            // GetTotalMemory(false) reports managed heap bytes without forcing a collection first.
            DrawLine(g, "MEMORY USED " + Alvetro.Utils.EUtil.Format(System.GC.GetTotalMemory(false), "bytes", 1) + "\n");

            DrawLine(g, "");
            DrawLine(g, "SINGLE FILE");
            // Reads the sizes of the static DBNode collections directly.
            DrawLine(g, "DBNode.MapIDs.Count = " + DBNode.MapIDs.Count);
            DrawLine(g, "DBNode.colors.Count = " + DBNode.colors.Count);


          }

    }
}
