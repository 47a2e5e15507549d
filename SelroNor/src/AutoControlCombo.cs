namespace SelroNor
{
    /// <summary>The look of the combo boxes AutoControl makes: a combo takes the style set when its row is first met.</summary>
    public static class AutoControlCombo
    {
        public enum defaultStyles { STANDARD, DROPDOWN }

        /// <summary>A defaultStyles value: STANDARD draws the system combo box, DROPDOWN a flat one.</summary>
        public static int defaultStyle = (int)defaultStyles.STANDARD;
    }
}
