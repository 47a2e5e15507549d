namespace Alvetro.Common.PointCloud
{
    /// <summary>
    /// A buffer for loading points. The buffer consists of 4 1-dimensional arrays: X,Y,Z and Attributes.
    /// The Attributes array is an array of arrays, which is why it is two-dimensional.
    /// Since points are loaded by blob in the database, we use Counter to track how many points have been
    /// loaded so far into the buffer. However, since blobs can contain less than a 100k points, we use ConsumedCounter
    /// later on to indicate how many points from the buffer we have consumed
    /// </summary>
    public class LoaderPointsBuffer
    {
        /// <summary>
        /// Indicates how many points have been loaded into the buffer.
        /// </summary>
        public int Counter { get; set; }

        /// <summary>
        /// The amount that the buffer can hold.
        /// </summary>
        public int Capacity { get; private set; }

        /// <summary>
        /// The double array containing the X coordinate. It has Size amount of points.
        /// </summary>
        public double[] XArray { get; private set; }

        /// <summary>
        /// The double array containing the Y coordinate. It has Size amount of points.
        /// </summary>
        public double[] YArray { get; private set; }

        /// <summary>
        /// The double array containing the Z coordinate. It has Size amount of points.
        /// </summary>
        public double[] ZArray { get; private set; }

        /// <summary>
        /// The attributes List containing a list of attributes per point. It has Size*NumberOfAttributes amount of points.
        /// </summary>
        public double[][] AttributesArray { get; private set; }

        /// <summary>
        /// Capacity is fixed here; nothing in this class grows the arrays, so callers must keep
        /// Counter at or below Capacity themselves.
        /// </summary>
        public LoaderPointsBuffer(int bufferSize, int attributesAmount)
        {
            Counter = 0;
            Capacity = bufferSize;

            XArray = new double[Capacity];
            YArray = new double[Capacity];
            ZArray = new double[Capacity];
            // Each point gets its own attribute row, so AttributesArray[i][k] is attribute k of
            // point i. For example, 100000 points with 5 attributes make 100000 rows of 5 doubles
            // each.
            AttributesArray = new double[Capacity][];

            // A jagged array holds only null rows until each row is allocated, so every row is
            // created up front to avoid null access later.
            for (int i = 0; i < bufferSize; i++)
            {
                AttributesArray[i] = new double[attributesAmount];
            }
        }
    }
}
