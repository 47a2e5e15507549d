using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    /// <summary>
    /// Lazily created singleton that holds the embedded font files in one private collection.
    /// </summary>
    public class AlvetroFonts
    {

        static AlvetroFonts _ef;
        static AlvetroFonts ef { get {  if (_ef == null) _ef = new AlvetroFonts();  return _ef;  } }
        PrivateFontCollection pfc = new PrivateFontCollection();

        private AlvetroFonts()
        {
            add("Alvetro.Utils.Resources.AktivGrotesk_Std_Lt.ttf");

            add("Alvetro.Utils.Resources.Roboto-Regular.ttf");

            add("Alvetro.Utils.Resources.NotoSans-Regular.ttf");
        }
        /// <summary>
        /// A missing resource is skipped and any load error is swallowed, so a name then falls back
        /// to Arial.
        /// </summary>
        private void add(string resource)
        {
            try
            {
                Stream s = this.GetType().Assembly.GetManifestResourceStream(resource);
                if (s == null)
                    return;
                byte[] fontData = new byte[s.Length];
                s.Read(fontData, 0, (int)s.Length);
                s.Close();
                // The collection keeps using this memory, so it stays allocated for the process lifetime.
                IntPtr p = Marshal.AllocCoTaskMem(fontData.Length);
                Marshal.Copy(fontData, 0, p, fontData.Length);
                pfc.AddMemoryFont(p, fontData.Length);
            }
            catch (Exception)
            {
            }
        }
        Font getFontFromResource(string name, float size, bool bold)
        {
            FontStyle fb = bold ? FontStyle.Bold : FontStyle.Regular;
            // Matches on the family name inside the font file, which is why getFont maps short
            // names to these display names.
            FontFamily fam = pfc.Families.FirstOrDefault(k => k.Name == name);
            if (fam == null)
                return new Font("Arial", size, fb);
            return new Font(fam, size, fb);
        }
        /// <summary>
        /// get font with one of the following names (Not case sensitive)
        /// aktivgrotes roboto notosans
        /// </summary>
        /// <param name="name">one of the above font names - otherwise the font of that name is created as installed</param>
        /// <param name="size">size in points</param>
        /// <param name="bold">bold typeface</param>
        /// <returns></returns>
        public static Font getFont(string name, float size, bool bold = false)
        {
            // Only the three short names use embedded fonts; any other name is treated as an
            // installed font.
            string n = name.ToLower();
            if (n == "aktivgrotes")
                return ef.getFontFromResource("Aktiv Grotesk Light", size, bold);
            if (n == "roboto")
                return ef.getFontFromResource("Roboto", size, bold);
            if (n == "notosans")
                return ef.getFontFromResource("Noto Sans", size, bold);
            return new System.Drawing.Font(name, size, bold ? FontStyle.Bold : FontStyle.Regular);
        }
    }
}
