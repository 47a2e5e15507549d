/*
 * Maps a requested index to a valid one according to list length and looping. create returns an
 * empty, single, looping or non-looping variant, and getNeighbors resolves i-1, i and i+1 through
 * it. Invalid indices come back as -1.
 */
namespace Alvetro.Common.MGeometry
{
    public abstract class FetchList
    {
        protected int Count;

        public abstract bool isValidIndex( int i );

        public abstract int getValidIndex( int i );

        protected FetchList(int n) {
            Count = n;
        }

        public static FetchList create( int Count, bool loop ) {
            if (Count == 0)  return new EmptyFL();

            // A single element gets SingleFL whether or not loop is set.
            if (Count == 1)  return new SingleFL(Count);

            if (loop)  return new LoopFL(Count);

            return new StandardFL(Count);
        }


        public bool getNeighbors(int i, out int prev, out int curr, out int next)
        {
            prev = getValidIndex(i - 1);
            curr = getValidIndex(i);
            next = getValidIndex(i + 1);

            // With StandardFL and Count 4, i = 0 yields prev = -1 and returns false, while LoopFL
            // maps -1 through Geometry.indexModuloCircularArray instead. SingleFL and EmptyFL
            // always return false, since some neighbor is -1.
            return isValidIndex(prev) && isValidIndex(curr) && isValidIndex(next);
        }
    }

    // *********************
    // class definitions
    // *********************
    public class EmptyFL : FetchList
    {
        public EmptyFL() : base(0)
        {
        }    

        public override bool isValidIndex(int i) => false;
        public override int getValidIndex( int i ) => -1;
    }

    public class SingleFL : FetchList
    {
        public SingleFL(int n) : base( n )
        {
        }

        public override bool isValidIndex(int i) => i == 0;
        public override int getValidIndex(int i) => i == 0 ? 0 : -1;
    }

    public class LoopFL : FetchList
    {
        public LoopFL(int n) : base(n)
        {
        }

        public override bool isValidIndex(int i) => 0 <= i && i < Count;
        /// <summary>
        /// In-range indices pass through unchanged; only out-of-range ones are wrapped.
        /// </summary>
        public override int getValidIndex(int i) => (0 <= i && i < Count) ? i : Geometry.indexModuloCircularArray( i, Count );

    }

    public class StandardFL : FetchList
    {
        public StandardFL(int n) : base(n)
        {
        }

        public override bool isValidIndex(int i) => 0 <= i && i < Count;
        public override int getValidIndex(int i) => (0 <= i && i < Count) ? i : -1;

    }

}
