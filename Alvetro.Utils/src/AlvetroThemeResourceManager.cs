using System;
using System.Reflection;
using System.Security;
using System.Resources;
using System.Globalization;

namespace Alvetro.Utils
{
    /// <summary>
    /// Extension to the resourcemanager so that the association for names ending on
    /// _LightTheme and _DarkTheme is auto added
    /// </summary>
    public class AlvetroThemeResourceManager : System.Resources.ResourceManager
    {
        public AlvetroThemeResourceManager()
        {
        }
        [SecuritySafeCritical]
        public AlvetroThemeResourceManager(Type resourceSource)
            : base(resourceSource)
        {
        }
        [SecuritySafeCritical]
        public AlvetroThemeResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly)
        {
        }
        [SecuritySafeCritical]
        public AlvetroThemeResourceManager(string baseName, Assembly assembly, Type usingResourceSet)
            : base(baseName, assembly, usingResourceSet)
        {
        }
        public override object GetObject(string name)
        {
            try
            {
                // Tries the name with a "_" plus the lower-case theme suffix first; if lookup
                // throws or finds nothing, falls back to the plain name. With ThemeName null the suffix is just
                // "_".
                return base.GetObject(name + "_" + AlvetroThemeColors.ThemeName?.ToLower()) ?? base.GetObject(name);
            }
            catch (Exception)
            {
                return base.GetObject(name);
            }
        }
        public override object GetObject(string name, CultureInfo culture)
        {
            try
            {
                return base.GetObject(name + "_" + AlvetroThemeColors.ThemeName?.ToLower(), culture) ?? base.GetObject(name, culture);
            }
            catch (Exception)
            {
                return base.GetObject(name, culture);
            }
        }
    }
}
