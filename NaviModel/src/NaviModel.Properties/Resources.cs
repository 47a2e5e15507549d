using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace NaviModel.Properties
{
    /// <summary>
    /// The program's resources. The art is not in the sources, so every image is a blank
    /// (transparent) placeholder of the size the callers draw it at, and the resource manager
    /// answers every image name with such a placeholder.
    /// </summary>
    public static class Resources
    {
        private static Bitmap blank(int w, int h)
        {
            var bm = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bm)) g.Clear(Color.Transparent);
            return bm;
        }

        /// <summary>Looks images up by name (the main form's and the theme's icons).</summary>
        public static ResourceManager ResourceManager { get; } = new BlankImages();

        private class BlankImages : ResourceManager
        {
            public override object GetObject(string name) => blank(32, 32);

            public override object GetObject(string name, CultureInfo culture) => blank(32, 32);
        }

        public static Bitmap NoImage { get { return blank(16, 16); } }
        public static Bitmap status_red { get { return blank(16, 16); } }
        public static Bitmap Collapse_16 { get { return blank(16, 16); } }
        public static Bitmap Expand_16 { get { return blank(16, 16); } }
        public static Bitmap close { get { return blank(16, 16); } }
        public static Bitmap UcaStandardSetup { get { return blank(400, 300); } }
        /// <summary>The report banner: the full page width, 96 points tall.</summary>
        public static Bitmap banner { get { return blank(595, 96); } }
        public static Icon bulletListIcon { get { return Icon.FromHandle(blank(16, 16).GetHicon()); } }

        /// <summary>
        /// The table of program features per product (header "Feature,&lt;products&gt;", then one row
        /// per feature with a mark under each product that has it). The table is not in the sources:
        /// this one lists every product with one row, RequireDongle marked for all of them (it turns
        /// on the licence check at start-up and the dongle watch), and grants no other feature, so
        /// every other feature check refuses.
        /// </summary>
        public static string DongleLicense
        {
            get
            {
                string[] products = Enum.GetNames(typeof(ApplicationType));
                return "Feature," + string.Join(",", products) + "\n"
                    + "RequireDongle," + string.Join(",", products.Select(p => "x")) + "\n";
            }
        }

        /// <summary>
        /// The casing table written on first use (a header, then one casing per line: id, outer and
        /// inner diameter in inches): a few standard API casing sizes (size and weight per foot).
        /// </summary>
        public static string DefaultCasingSpecifications
        {
            get
            {
                return "ID\tOuterDiameter_inch\tInnerDiameter_inch\n"
                    + "4-1/2in_11.6lb/ft\t4.500\t4.000\n"
                    + "5-1/2in_17lb/ft\t5.500\t4.892\n"
                    + "7in_26lb/ft\t7.000\t6.276\n"
                    + "9-5/8in_47lb/ft\t9.625\t8.681\n"
                    + "13-3/8in_68lb/ft\t13.375\t12.415\n"
                    + "20in_94lb/ft\t20.000\t19.124\n";
            }
        }
    }

    /// <summary>The program's user settings (the name the callers import; they read none yet).</summary>
    public sealed class Settings
    {
    }
}
