namespace NaviModel
{
    /// <summary>
    /// A pair of bounds (for example a time span chosen with a range slider); the caller keeps
    /// lower &lt;= upper.
    /// </summary>
    public class ValueRange<T>
    {
        public T lower;
        public T upper;

        public ValueRange(T lower, T upper)
        {
            this.lower = lower;
            this.upper = upper;
        }
    }
}
