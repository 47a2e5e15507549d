/*
 * Holds blob entries, each a block ID, a file ID and a z range, that can be appended to and
 * deduplicated by block ID.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Points.DAL
{
    public class BlobList
    {
        public class ID
        {
            public int blockID;
            public int fileID;
            public long zlow;
            public long zhigh;
            public ID(int blockID, int fileID, long zlow, long zhigh)
            {
                this.blockID = blockID;
                this.fileID = fileID;
                this.zhigh = zhigh;
                this.zlow = zlow;
            }
        }
        public int Length { get { return IDs.Count; } }
        public List<ID> IDs = new List<ID>();

        public BlobList()
        {

        }

        public void Add(ID i)
        {
            IDs.Add(i);
        }

        /// <summary>
        /// Entries added this way get a zero z range.
        /// </summary>
        public void Add(int blockID, int fileID)
        {
            IDs.Add(new ID(blockID,fileID,0,0));
        }
        /// <summary>
        /// Returns only the block ID of entry i.
        /// </summary>
        public int this[int i]
        {
            get { return IDs[i].blockID; }
        }

        public void AddRange(BlobList pointBlockCollection)
        {
            IDs.AddRange(pointBlockCollection.IDs);
        }

        /// <summary>
        /// Sorts by block ID and keeps the first entry of each run of equal IDs. List.Sort is
        /// unstable, so which duplicate survives, with its file ID and z range, is not fixed. The
        /// list is replaced rather than edited in place.
        /// </summary>
        public void removeDuplicate()
        {
            if (IDs.Count == 0)
                return;

            IDs.Sort(new IDSorter());

            var a = new List<ID>();
            a.Add(IDs[0]);
            for (int i = 1; i < IDs.Count; i++)
                if ( IDs[i].blockID != IDs[i - 1].blockID)
                    a.Add(IDs[i]);
            IDs = a;
        }

        private class IDSorter : IComparer<ID>
        {
            public int Compare(ID x, ID y)
            {
                return x.blockID.CompareTo(y.blockID);
            }
        }
    }

}
