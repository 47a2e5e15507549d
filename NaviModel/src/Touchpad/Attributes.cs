/*
 * Looks for a state= token in the attribute string and returns the matching skin colour; a null,
 * empty or unmatched string gives transparent.
 */
using System.Drawing;

namespace NaviModel.Touchpad
{
    class Attributes
    {
        public static Color getStateColor(PaintArgs pa, string attributes)
        {
            if (string.IsNullOrEmpty(attributes) == false)
            {
                // Tokens are tested in this order and the first match wins.
                if (attributes.Contains("state=unknown")) return pa.skin.tabstateunknown;
                if (attributes.Contains("state=good")) return pa.skin.tabstategood;
                if (attributes.Contains("state=bad")) return pa.skin.tabstatebad;
                if (attributes.Contains("state=warning")) return pa.skin.tabstatewarning;
                if (attributes.Contains("state=offline")) return pa.skin.off;
            }
            return Color.Transparent;
        }
    }
}
