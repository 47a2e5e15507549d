namespace NaviModel.CellClusters
{
    // a run of adjacent cells on one y line
    public class CellStrip : System.IComparable<CellStrip>
    {
        // cell strip y coordinate
        public int y;
        public int xbeg;
        public int xend;
        // index within the list of strips
        public int index;

        // true if this strip has been added to a cluster
        public bool used = false;

        // true if this strip touches the edge of the image
        public bool edge = false;

        // sort in the y direction, then in the x direction
        public int CompareTo(CellStrip other)
        {
            int yComp = this.y.CompareTo(other.y);
            if (yComp != 0) { return yComp; }
            return this.xbeg.CompareTo(other.xbeg);
        }

        // true if this CellStrip overlaps in x the one specified
        internal bool overlapsx(CellStrip other)
        {
            // Bounds are inclusive, so strips sharing only one x column count as overlapping.
            if (other.xend < this.xbeg)
            {
                return false;
            }
            if (other.xbeg > this.xend)
            {
                return false;
            }
            return true;
        }

        // returns the x size of this cell strip
        internal int numCells()
        {
            return xend - xbeg + 1;
        }
    }
}
