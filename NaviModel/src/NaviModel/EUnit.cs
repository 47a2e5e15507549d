/*
 * Holds the number of centimetres in one metre.
 */
namespace NaviModel
{
    /// <summary>Unit factors.</summary>
    public static class EUnit
    {
        public const double m_cm_per_m = 100;
    }
}
