using System;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Maps.Tiles
{
    /// <summary>
    /// Base for a tree of tiles, as used by the DTM.  Specifically, either the NavigationDB subtrees (with NaviModelNodeDB nodes and NaviModelBaseDB root node), or 
    /// the NavigationDB TOC tree which has no node data, but is just used for holding the tree structure and some
    /// data about the subtrees.
    /// </summary>
    public class DBBaseTree : IDisposable
    {

        /// <summary>
        /// The root node of the node data tree - that is, the NaviModelBaseDB containing this subtree.
        /// or null if this is not a node data subtree.
        /// </summary>
        public NaviModelBaseDB dbQ;

        /// <summary>
        /// Nodes that need to be updated.
        /// </summary>
        public List<DBBaseNode> updateNodes = new List<DBBaseNode>();

        /// <summary>
        /// db may be null when the tree holds no node data.
        /// </summary>
        public DBBaseTree(NaviModelBaseDB db)
        {
            dbQ = db;
        }

        public virtual void Dispose()
        {
        }
    }
}
