using System.Drawing;

namespace Alvetro.Common.Licence.Properties
{
    /// <summary>
    /// The part's images. The logo image is not in the sources, so the logo is drawn as the name in text.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap ALVETROLogo
        {
            get
            {
                var logo = new Bitmap(160, 40);
                using (var g = Graphics.FromImage(logo))
                using (var font = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold))
                {
                    g.Clear(Color.Transparent);
                    g.DrawString("ALVETRO", font, new SolidBrush(Color.FromArgb(0, 84, 166)), 2, 4);
                }
                return logo;
            }
        }
    }
}
