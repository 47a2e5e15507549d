namespace gppg
{
    /// <summary>
    /// Merging of locations
    /// </summary>
    /// <typeparam name="YYLTYPE">location type</typeparam>
    public interface IMerge<YYLTYPE>
    {
        /// <summary>
        /// Returns one location that covers this location through the given last one.
        /// </summary>
        YYLTYPE Merge(YYLTYPE last);
    }
}
