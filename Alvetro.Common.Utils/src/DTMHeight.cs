namespace Alvetro.Common.Utils
{
    /// <summary>Heights read from terrain models.</summary>
    public static class DTMHeight
    {
        /// <summary>
        /// The marker of a point a terrain model has no height for: int.MinValue, as the surfaces leave it
        /// (so a point given this value and left unchanged had no model under it).
        /// </summary>
        public const int nWaterDepth = int.MinValue;
    }
}
