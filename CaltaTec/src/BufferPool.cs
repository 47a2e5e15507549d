namespace CaltaTec
{
    /// <summary>
    /// Holds a reusable temporary buffer. The buffer is only reallocated when a larger size is requested.
    /// </summary>
    public class BufferPool
    {
        /// <summary>
        /// Get a buffer with a given minimum size, as an array of double items.
        /// </summary>
        public double[] getDoubleArray(int minsize)
        {
            if (m_aValues == null)
                m_aValues = new double[minsize];
            // Grows only, with no shrink. Earlier contents are discarded on growth and the same
            // array is returned to every caller, so buffers must not be held across calls.
            if (m_aValues.Length < minsize)
                m_aValues = new double[minsize];
            return m_aValues;
        }

        private double[] m_aValues;
    }
}
