namespace Alvetro.Common.Licence.WPF
{
    /// <summary>
    /// The colour theme the licence dialogs are drawn in; the logo is greyed in the dark theme.
    /// </summary>
    public static class AlvetroThemeColors
    {
        public enum Themes
        {
            Dark,
            Light,
        }

        public static Themes Theme { get; set; } = Themes.Light;
    }
}
