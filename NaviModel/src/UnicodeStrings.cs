/*
 * Supplies arrow characters as strings for display text.
 */
namespace NaviModel
{
    public class UnicodeStrings
    {
        public static string RightArrow() { return "→"; }
        public static string LeftArrow() { return "←"; }
    }
}
