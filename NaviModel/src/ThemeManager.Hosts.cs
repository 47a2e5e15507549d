/*
 * Connects the current ThemeManager theme to two hosts. One returns fixed named bitmaps for
 * toggles, sliders, sections and combo boxes. The other forwards theme selection, colors, flags
 * and images.
 */
using System.Drawing;

namespace NaviModel
{
    class AutoFormImageHost : SelroNor.AutoControl.ACSkin.ImageHost
    {
        public Bitmap getChecksImage()
        {
            return ThemeManager.current.GetThemeBitmap("MaraToggle");
        }
        public Bitmap sliderKnobImage()
        {
            return ThemeManager.current.GetThemeBitmap("MaraSliderKnob");
        }
        public Bitmap sliderTrackImage()
        {
            return ThemeManager.current.GetThemeBitmap("MaraSliderTrack");
        }
        public Bitmap rangeTrackImage()
        {
            return ThemeManager.current.GetThemeBitmap("MaraRangeTrack");
        }
        public Bitmap sectionOpenCloseBitmap()
        {
            return ThemeManager.current.GetThemeBitmap("SectionOpenClose");
        }
        public Bitmap comboDropdownBitmap()
        {
            return ThemeManager.current.GetThemeBitmap("ComboDropdown");
        }
        public Bitmap comboDropdownManyBitmap()
        {
            return ThemeManager.current.GetThemeBitmap("ComboDropdownMany");
        }
    }
    public class ColorHost : Alvetro.Utils.AlvetroThemeColors.Host
    {
        public string getTheme()
        {
            return ThemeManager.current.theme;
        }
        public void setTheme(string name)
        {
            ThemeManager.SetCurrentTheme(name);
        }
        public Color getColor(string name, Color defaultval)
        {
            return ThemeManager.current.getColor(name, defaultval);
        }
        public bool getBool(string name, bool defaultval)
        {
            return ThemeManager.current.getBool(name, defaultval);
        }
        public Bitmap getImage(string name, int size, Color colorscale, Bitmap defaultimage)
        {
            int? size2 = null;
            if (size > 0) size2 = size;
            Color? colorscale2 = null;
            // Sizes of zero or below and Color.White are passed on as null. Color equality also
            // compares the color's name, so a white built from RGB values does not count as
            // Color.White here.
            if (colorscale != Color.White) colorscale2 = colorscale;
            return ThemeManager.current.GetThemeBitmap(name, size2, colorscale2, defaultimage);
        }
    }
}
