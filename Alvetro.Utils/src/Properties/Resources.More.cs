using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Alvetro.Utils.Properties
{
    // More of the library's (placeholder) images, and lookup by name.
    public static partial class Resources
    {
        public static Icon exportIcon { get { return Icon.FromHandle(blank(16, 16).GetHicon()); } }
        public static Icon settingsIcon { get { return Icon.FromHandle(blank(16, 16).GetHicon()); } }
        public static Bitmap ToolbarThumb { get { return blank(16, 16); } }

        /// <summary>Finds a resource of this class by its name (null when there is none).</summary>
        private class ByName : ResourceManager
        {
            public override object GetObject(string name, CultureInfo culture)
            {
                return typeof(Resources).GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            }

            public override object GetObject(string name) => GetObject(name, null);
        }

        public static ResourceManager ResourceManager { get; } = new ByName();
    }
}
