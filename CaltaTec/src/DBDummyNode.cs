/*
 * Builds a tile node at tx, ty, tz and can surround it with its eight same-level neighbours,
 * loading their meshes through wLoad with the same prepare data.
 */
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    public class DBDummyNode : DBNode
    {
        private DBDummyNode[] hardReferences = new DBDummyNode[9];

        public DBDummyNode(DBTree tree, int x, int y, int z, bool loadNeighbors, Maps.PrepareData pd) : base(tree, x, y, z)
        {
            init();
            // Neighbours are built with loadNeighbors false, so construction stops after one ring;
            // such nodes get their m_Mesh set by the caller.
            if (loadNeighbors)
            {
                createNeighbors(pd);
            }

        }

        private void createNeighbors(Maps.PrepareData pd)
        {
            m_Neighbors = new DBNode[9];
            // Load Neighbors
            int ctr = 0;
            for (int ydx = -1; ydx <= 1; ydx++)
            {
                for (int xdx = -1; xdx <= 1; xdx++)
                {
                    // Slots run row by row, ctr = (ydx+1)*3 + (xdx+1), e.g. ydx=-1, xdx=1 gives 2;
                    // slot 4 is this node itself and stays null.
                    if (ctr == 4)
                    {
                        ctr++;
                        continue;
                    }

                    DBDummyNode neighbor = new DBDummyNode(
                        m_Tree,
                        tx + xdx,
                        ty + ydx,
                        tz,
                        false,
                        pd
                    );
                    neighbor.m_Mesh = neighbor.wLoad(pd);
                    m_Neighbors[ctr] = neighbor;
                    hardReferences[ctr] = neighbor;
                    ctr++;
                }
            }



            // This node's own mesh is loaded only after all eight neighbours.
            m_Mesh = wLoad(pd);

        }
    }
}
