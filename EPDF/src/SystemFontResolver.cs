using System;
using System.Diagnostics;
using System.IO;
using PdfSharp.Fonts;

namespace EPDF
{
    /// <summary>
    /// Finds the font files for the family names the reports ask for ("Arial", "Helvetica"):
    /// PDFsharp's own Windows font lookup first, else the system's fontconfig (fc-match), which
    /// also picks a substitute when the family itself is not installed.
    /// </summary>
    internal class SystemFontResolver : IFontResolver
    {
        private static readonly bool onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        public SystemFontResolver()
        {
            // PDFsharp looks in the Windows font folder only when asked to.
            if (onWindows)
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var info = PlatformFontResolver.ResolveTypeface(familyName, isBold, isItalic);
            if (info != null || onWindows)
                return info;

            string pattern = familyName + (isBold ? ":bold" : "") + (isItalic ? ":italic" : "");
            var start = new ProcessStartInfo("fc-match", "-f \"%{file}\" \"" + pattern + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(start))
            {
                string file = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return File.Exists(file) ? new FontResolverInfo(file) : null;
            }
        }

        /// <summary>The face name is the font file's path.</summary>
        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}
