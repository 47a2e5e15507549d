/*
 * Rebuilds five colour-mode objects (backscatter, standard, density, depth and slope) from an XML
 * colour-mode section. Each create method starts from hard-coded defaults and finds its element by
 * name among the CHILDREN of the given section with getColorMode. It then overwrites a default
 * only when the matching read helper gets a value. The helpers swallow every exception, so a
 * missing colour mode, a missing child element or an unparsable value leaves that default in place
 * instead of stopping the conversion. The palette name, invert flag and colour count come from a
 * PaletteV2 child and are applied through setPalette after the model fields are set.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Linq;
using Alvetro.Common.Utils;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class DataModel
    {
        private partial class Update14
        {
            private static NMColorMode create_new_cm_Backscatter(XElement colormodes)
            {
                // These defaults are used when COLORMODE_BACKSCATTER or any of its values is
                // missing: range 0 to 1, no fade, palette "Shire" and colour count 0.
                double from = 0;
                double to = 1;
                bool fade = false;
                string name = "Shire";
                bool invert = false;
                int numcols = 0;
                var cm = getColorMode(colormodes, "COLORMODE_BACKSCATTER");

                getDouble(cm, "from", ref from);
                getDouble(cm, "to", ref to);
                getBool(cm, "fade", ref fade);
                
                getString(cm, "PaletteV2/Name", ref name);
                getBool(cm, "PaletteV2/Invert", ref invert);
                getInt(cm, "PaletteV2/NumColors", ref numcols);

                var ret = new NMColorMode_Backscatter();
                ret.EModel.palette_from = from;
                ret.EModel.palette_to = to;
                ret.EModel.fade = fade;
                ret.setPalette(name, invert, numcols);
                return ret;
            }
            private static NMColorMode create_new_cm_Std(XElement colormodes)
            {
                // from is read with getInt, so only a whole number is taken. Text such as "0.5"
                // makes int.Parse throw, the exception is swallowed, and from stays 0 before it is
                // stored in palette_from.
                int from = 0;
                double to = 1;
                string name = "Shire";
                bool invert = false;
                int numcols = 0;
                var cm = getColorMode(colormodes, "COLORMODE_STD");

                getInt(cm, "from", ref from);
                getDouble(cm, "to", ref to);
                
                getString(cm, "PaletteV2/Name", ref name);
                getBool(cm, "PaletteV2/Invert", ref invert);
                getInt(cm, "PaletteV2/NumColors", ref numcols);

                var ret = new NMColorMode_Std();
                ret.EModel.palette_from=from;
                ret.EModel.palette_to = to;
                ret.setPalette(name, invert, numcols);
                
                return ret;
            }
            private static NMColorMode create_new_cm_Density(XElement colormodes)
            {
                int step = 1;
                double max_ppm2 = 1000;
                string name = "Shire";
                bool invert = false;
                int numcols = 0;
                var cm = getColorMode(colormodes, "COLORMODE_DENSITY");

                // STEP and MAX_PPM2 fill the density model; with neither present the result uses
                // step 1 and 1000.
                getInt(cm, "STEP", ref step);
                getDouble(cm, "MAX_PPM2", ref max_ppm2);
                
                getString(cm, "PaletteV2/Name", ref name);
                getBool(cm, "PaletteV2/Invert", ref invert);
                getInt(cm, "PaletteV2/NumColors", ref numcols);

                var ret = new NMColorMode_density();
                ret.EModel.step = step;
                ret.EModel.dMax_ppm2 = max_ppm2;
                ret.setPalette(name, invert, numcols);
                return ret;
            }
            private static NMColorMode create_new_cm_Depth(XElement colormodes)
            {
                double from = 0;
                double to = 100;
                bool fade = false;
                // "?" marks that no palette name has been found yet, so the older Palette element
                // can supply one when PaletteV2/Name is missing.
                string name = "?";
                bool invert = false;
                int numcols = 0;
                var cm = getColorMode(colormodes, "COLORMODE_DEPTH");

                getDouble(cm, "From", ref from);
                getDouble(cm, "To", ref to);
                getBool(cm, "Fade", ref fade);
                getString(cm, "PaletteV2/Name", ref name);
                getBool(cm, "PaletteV2/Invert", ref invert);
                getInt(cm, "PaletteV2/NumColors", ref numcols);

                // For example, with no PaletteV2/Name but a Palette element holding "X", the name
                // becomes "X". With neither element present, "?" remains and the next check puts
                // in "Shire".
                if (name == "?")
                    getString(cm, "Palette", ref name);

                if (name == "?")
                    name = "Shire";

                var ret = new NMColorMode_depth();
                ret.EModel.from_cm = from;
                ret.EModel.to_cm = to;
                ret.EModel.bFadeColors = fade;
                ret.setPalette(name, invert, numcols);
                return ret;
            }
            private static NMColorMode create_new_cm_Slope(XElement colormodes)
            {
                double max_deg = 15;
                
                string name = "Shire";
                bool invert = false;
                int numcols = 0;
                var cm = getColorMode(colormodes, "COLORMODE_SLOPE");

                getDouble(cm, "MAX_DEG", ref max_deg);
                
                getString(cm, "PaletteV2/Name", ref name);
                getBool(cm, "PaletteV2/Invert", ref invert);
                getInt(cm, "PaletteV2/NumColors", ref numcols);

                var ret = new NMColorMode_slope();
                ret.EModel.dMax_deg = max_deg;
                ret.setPalette(name, invert, numcols);
                
                return ret;
            }

            /// <summary>
            /// Returns the first child of the CHILDREN element whose element name equals name, or
            /// null when none matches. A null result is passed on to the getters, which then leave
            /// every default unchanged.
            /// </summary>
            private static XElement getColorMode(XElement colormodes, string name)
            {
                foreach (var c in colormodes.getElement("CHILDREN", true).Elements())
		        {
			        if (c.Name == name)
				        return c;
		        }
                return null;
            }

            /// <summary>
            /// Copies the element text into s. If the lookup or the Value access throws, the
            /// exception is swallowed and s keeps the caller's value.
            /// </summary>
            private static void getString(XElement e, string path, ref string s)
            {
                try
                {
                    s = e.getElement(path, true).Value;
                }
                catch (Exception) {}
            }
            /// <summary>
            /// Only the exact text "TRUE" gives true; "true", "1" or any other text gives false. A
            /// failed lookup leaves b as it was.
            /// </summary>
            private static void getBool(XElement e, string path, ref bool b)
            {
                try
                {
                    e = e.getElement(path, true);
                    b = e.Value == "TRUE";
                }
                catch (Exception) { };
            }
            /// <summary>
            /// int.Parse uses the current culture and throws on empty, fractional or out-of-range
            /// text; the catch then leaves i unchanged.
            /// </summary>
            private static void getInt(XElement e, string path, ref int i)
            {
                try
                {
                    e = e.getElement(path, true);
                    i = int.Parse(e.Value);
                }
                catch (Exception) { }
            }
            /// <summary>
            /// Parses with NumberStyles.Any and the invariant culture, so "12.5" reads as 12.5
            /// whatever the machine locale is. A null element or text that TryParse rejects returns
            /// early, and d keeps its default.
            /// </summary>
            public static void getDouble(XElement e, string path, ref double d)
            {
                try
                {
                    e = e.getElement(path, true);
                    if (!double.TryParse(e?.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var parsedValue))
                        return;

                    d = parsedValue;
                }
                catch (Exception) { };
            }

        }
    }
}
