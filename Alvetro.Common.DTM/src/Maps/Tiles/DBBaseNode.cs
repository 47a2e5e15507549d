using Alvetro.Common.MGeometry;
using System;
using System.Linq;


namespace Alvetro.Common.DTM.Maps.Tiles
{
    /// <summary>
    /// Quad-tree tile. Level 0 is the single root, centred on the origin; each deeper level doubles
    /// the tile index range on each axis.
    /// </summary>
    public abstract class DBBaseNode : IDisposable
    {
        /// <summary>
        /// The tree database containing this node (tile).  This could be any kind of "tree".
        /// </summary>
        public DBBaseTree m_BaseTreeQ;

        /// <summary>
        /// X coordinate in the quad tile index space, positively increasing to EastQ
        /// </summary>
        public int tx;

        /// <summary>
        /// Y coortindate in the quad tile index space, positively increasing to NorthQ
        /// </summary>
        public int ty;
        /// <summary>
        /// Level coordinate in the quad tile index space, positively increasing with increasing level
        /// </summary>
        public int tz;

        /// <summary>
        /// the EastQ coordinate of min of the box.
        /// </summary>
        public long m_nE0_cm;
        /// <summary>
        /// the NorthQ coordinate of min of the box.
        /// </summary>
        public long m_nN0_cm;
        /// <summary>
        /// Exclusive upper corner: min plus size, in centimetres.
        /// </summary>
        public long m_nE1_cm { get { return m_nE0_cm + m_nSize_cm; } }
        public long m_nN1_cm { get { return m_nN0_cm + m_nSize_cm; } }

        /// <summary>
        /// Bounding box stuff
        /// </summary>
        public EBoundingBox m_DataBox;
        /// <summary>
        /// The z range comes from the data box, truncated to int.
        /// </summary>
        public int m_nZ0_cm { get { return (int)m_DataBox.zmin; } }
        public int m_nZ1_cm { get { return (int)m_DataBox.zmax; } }

        /// <summary>
        /// Size of the node
        /// </summary>
        public long m_nSize_cm;


        /// <summary>
        /// children 
        /// 
        /// they go in (x, y), where the bit (x&1) is from the x coordinate,
        /// and the bit (y&1) is from the y coordinate.
        /// 
        /// So typical NESW ordering is 
        /// children[0] = SW
        /// children[1] = SE
        /// children[2] = NW
        /// children[3] = NE
        /// </summary>
        public DBBaseNode[] m_Children;
        /// <summary>
        /// neighbours
        /// 
        /// they go in (x, y), where the bit (x&1) is from the x coordinate,
        /// and the bit (y&1) is from the y coordinate.
        /// 
        /// So typical NESW ordering is: 
        /// neighbors[0] = W
        /// neighbors[1] = E
        /// neighbors[2] = S
        /// neighbors[3] = N
        /// </summary>
        protected DBBaseNode[] m_Neighbors;
        

        /// <summary>
        /// Initialize the neighbours.
        /// </summary>
        protected abstract void initNeighbors();

        /// <summary>
        /// Only the root initialises itself here. Other nodes are initialised by doCreateNode after
        /// createNode returns, so overrides can finish construction first.
        /// </summary>
        public DBBaseNode(DBBaseTree tree, int x, int y, int z)
        {
            m_BaseTreeQ = tree;
            tx = x;
            ty = y;
            tz = z;

            if (z == 0)
            {
                init();
            }
        }

        /// <summary>
        /// Find a child node, this node or nothing.
        /// 
        /// This does not try to create any nodes.
        /// </summary>
        public DBBaseNode diveFindNode(int x, int y, int z)
        {
            if (z == tz) // hey, found it!
            {
                if (x == tx && y == ty)
                    return this;
                // wrong node!
                return null;
            }
            // get the child that contains it (if it exists, because this is find, we don't create)
            DBBaseNode w;
            // The root's four children have indices -1 and 0 on each axis, so the root selects a
            // child by the sign of x and y.
            if (tz == 0)
            {
                w = m_Children[(x >= 0 ? 1 : 0) + (y >= 0 ? 2 : 0)];
            }
            else
            {
                // Below the root, the child bit is bit (z - tz - 1) of the target index, counted
                // from the target level. Example: tz=1 and z=3 reads bit 1 of x and of y.
                w = m_Children[((x >> z - tz - 1) & 1) + ((y >> z - tz - 1) & 1) * 2];
            }
            if (w == null)
                return null;
            return w.diveFindNode(x, y, z);
        }

        public abstract DBBaseNode createNode(DBBaseTree tree, int x, int y, int z);
        /// <summary>
        /// Approximate byte count from fixed field sizes plus one reference per child slot.
        /// m_Children must already be allocated by init.
        /// </summary>
        public virtual int GetMemorySize()
        {
            return 4 * 3 
                + 8 * 4
                + 4 * 2
                + 8 * 5
                + 8 * (m_Children.Length);
        }

        protected virtual long mapSize_cm(int z)
        {
            NaviModelBaseDB d = m_BaseTreeQ.dbQ;
            // With no database the size is 1 cm, so a tree can be built without one.
            if (d == null)
                // error - used for testing
                return 1;
            return d.mapSize_cm(z);
        }

        /// <summary>
        /// Sizes and positions the node from its level and index, then sets up neighbours last,
        /// once the bounds are known.
        /// </summary>
        protected virtual void init()
        {
            m_Children = new DBBaseNode[4];
            m_nSize_cm = mapSize_cm(tz);
            if (tz == 0)
            {
                // The root is centred on the origin, so its corner is at minus half its size.
                m_nE0_cm = -m_nSize_cm / 2;
                m_nN0_cm = -m_nSize_cm / 2;
            }
            else
            {
                // Below the root, a tile's corner is its index times its size; negative indices
                // give tiles west or south of the origin.
                m_nE0_cm = tx * m_nSize_cm;
                m_nN0_cm = ty * m_nSize_cm;
            }

            m_DataBox = new EBoundingBox();
            m_DataBox.xmin = m_nE0_cm;
            m_DataBox.xmax = m_nE1_cm;
            m_DataBox.ymin = m_nN0_cm;
            m_DataBox.ymax = m_nN1_cm;

            initNeighbors();
        }

        public virtual void Dispose()
        {
            // Locks on the child array, so creating children and disposing them should share that
            // lock.
            lock( m_Children )
            {
                for (int i = 0; i < 4; i++)
                {
                    if (m_Children[i] != null)
                    {
                        m_Children[i].Dispose();
                    }

                }
            }
        }

        /// <summary>
        /// Create the children of this node
        /// 
        /// Note that the children of a node is NOT the same as
        /// the node above it.
        /// </summary>
        public virtual void createChilds()
        {
            // Root children are fixed at indices -1 and 0 in both axes at level 1, in the order
            // SW, SE, NW, NE.
            if (tz == 0)
            {
                if (m_Children[0] == null)
                {
                    m_Children[0] = doCreateNode(m_BaseTreeQ, -1, -1, 1);
                }
                if (m_Children[1] == null)
                {
                    m_Children[1] = doCreateNode(m_BaseTreeQ, 0, -1, 1);
                }
                if (m_Children[2] == null)
                {
                    m_Children[2] = doCreateNode(m_BaseTreeQ, -1, 0, 1);
                }
                if (m_Children[3] == null)
                {
                    m_Children[3] = doCreateNode(m_BaseTreeQ, 0, 0, 1);
                }
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                if (m_Children[i] == null)
                {
                    // Slot i uses bit 0 for east and bit 1 for north. Example: parent (3,5) at
                    // slot 3 creates child (7,11).
                    int cx = tx * 2 + (i & 1); // of the four children, if this one is the west, then the lower bit of i is not set.
                    int cy = ty * 2 + ((i & 2) >> 1); // if this one is the south, then the top bit of i is not set
                    DBBaseNode child = doCreateNode(m_BaseTreeQ, cx, cy, tz + 1);
                    m_Children[i] = child;
                }
            }
        }

        /// <summary>
        /// Every non-root node is initialised right after creation.
        /// </summary>
        protected DBBaseNode doCreateNode(DBBaseTree tree, int x, int y, int z)
        {
            DBBaseNode node = createNode(tree, x, y, z);
            node.init();
            return node;
        }
    }

}
