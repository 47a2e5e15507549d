/*
 * Describes a hit point in 3D space together with the terrain node it hit and that node's tree
 * level and camera distance. It reads the elevation and color values under the point from that
 * node's mesh grids. The node is held only weakly, so it can be collected, and the lookups then
 * return their "no value" results.
 */
using System;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM.Maps.ColorModes;
using System.Collections.Generic;

namespace CaltaTec
{
    public class EMouseIntersectionPoint3D : EVector3D
    {
        public EVector3D m_N;

        private WeakReference weakNode = new WeakReference(null);
        public DBNode node
        {
            get
            {
                return weakNode.Target as DBNode;
            }
            set
            {
                weakNode = new WeakReference(value);
            }
        }
        public int treeLevel;
        public double m_dCameraDistance_cm;

        public void getTouchInfo(out int dtmz, out double colorValue)
        {
            // These starting values are the "no value" results returned on every early exit or
            // exception.
            dtmz = int.MinValue;
            colorValue = 1e+300;
            try
            {
                DBNode pNode = this.node;
                if (pNode == null) return;
                if (pNode.m_Mesh == null) return;
                double u = this.x - pNode.m_nE0_cm;
                double v = this.y - pNode.m_nN0_cm;

                // Maps the offset within the node to a grid cell. For example, with mapSize 64, a
                // size of 1000 cm and u = 250, x = 16.
                int x = (int)(pNode.m_Mesh.mapSize * u / pNode.m_nSize_cm);
                int y = (int)((pNode.m_Mesh.mapSize * v) / pNode.m_nSize_cm);


                // Returns with no value when the camera is nearer than twice the node size and the
                // level is below 32.
                if (m_dCameraDistance_cm < pNode.m_nSize_cm * 2 && treeLevel < 32)
                {
                    return;
                }

                // Row-major index into grids of mapSize by mapSize cells.
                int indez = x + y * pNode.m_Mesh.mapSize;
                if (pNode.m_Mesh.geometryMap != null)
                {
                    dtmz = pNode.m_Mesh.geometryMap[indez];
                }
                if (pNode.m_Mesh.colorMapValues != null)
                {
                    colorValue = pNode.m_Mesh.colorMapValues[indez];
                }
            }
            catch (Exception) { }
        }

        public void getTouchInfoIntensity(ColMode_IntensityDisplayer dis, out double colorValue)
        {
            colorValue = 1e+300;
            try
            {
                DBNode pNode = this.node;
                if (pNode == null) return;
                if (pNode.m_Mesh == null) return;
                if (pNode.m_Mesh.colorModeData == null) return;
                double u = this.x - pNode.m_nE0_cm;
                double v = this.y - pNode.m_nN0_cm;

                // n becomes the length of the last non-null array, which is taken as a square grid
                // of side sqrt(n).
                int n = 1;
                foreach (int[] idata in pNode.m_Mesh.colorModeData)
                {
                    if (idata != null)
                        n = idata.Length;
                }
                // Rescales cells to the intensity grid. For example, with n = 256 and u = 500 of
                // 1000 cm, x = 16 × 0.5 = 8.
                double dmultiF = (Math.Sqrt(n) * 1.0) / pNode.m_Mesh.mapSize;


                int x = (int)(pNode.m_Mesh.mapSize * u * dmultiF / pNode.m_nSize_cm);
                int y = (int)((pNode.m_Mesh.mapSize * v * dmultiF) / pNode.m_nSize_cm);

                if (pNode.m_Mesh.colorModeData != null)
                {
                    int r = (int)Math.Sqrt(n);
                    List<int> lheadifo = dis.getHeadInfo(pNode.m_Mesh.dbhashcode);
                    colorValue = dis.getIntensityValue(x, y, r, pNode.m_Mesh.colorModeData, false, lheadifo);
                }
            }
            catch (Exception) { }
        }
    }
}
