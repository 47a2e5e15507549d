/*
 * Builds the extra query text that a chart WMS server is sent: a single summed flag number for
 * CSBOOL and a comma-separated list of depths and list positions for CSVALUE. SetSettings binds
 * each field to a control in the settings grid. Each change writes all fields to Recent under keys
 * prefixed with the WMS name and then calls the refresh action it was given.
 * LoadRecentExtraSettings reads those same keys back. AppendExtraInfo and
 * AppendExtraInfoForCaching read the fields at the moment they are called, so a refresh after a
 * change both requests and caches tiles for the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;

namespace NaviModel.BackgroundMap.WMS
{
	/// <summary>
	/// Chart display settings sent as CSBOOL and CSVALUE. They are saved per WMS name so they carry
	/// over between sessions.
	/// </summary>
	public class SevenCs : IExtraSettingsWMS
	{
        /// <summary>
        /// These field names are repeated as strings in SetSettings, in the Recent keys and in the
        /// csboolValues keys, so a rename has to be made in all of those places.
        /// </summary>
        public bool lightsOn = true;
        public bool shallowSoundingsOn = true;
        public bool deepSoundingsOn = true;
        public bool contourLabelsOn = true;
        public bool chartBoundariesOn = true;
        public bool textOn = true;
        public bool grayScalesOn = false;
        /// <summary>
        /// The four depth values are sent unchanged as plain integers in CSVALUE, in the order
        /// fixed by Set7CsSettingsValues.
        /// </summary>
        public int safetyContour = 10;
        public int shallowContour = 5;
        public int deepContour = 15;
        public int safetyDepth = 10;
        /// <summary>
        /// The selected string must exactly match an entry in its list, case included. Otherwise
        /// its CSVALUE position becomes 0.
        /// </summary>
        public string symbolSet = "Traditional";
        public List<string> symbolSetList = new List<string>() { "Traditional", "Simplified" };
        public string displayCategory = "Standard";
        public List<string> displayCategoryList = new List<string>() { "Base", "Standard", "All" };
        public string colorScheme = "Day";
        public List<string> colorSchemeList = new List<string>() { "Day", "Dusk", "Night" };

        /// <summary>
        /// The flag values are added together, so each must stay unique and must not collide with
        /// the sums of the others.
        /// </summary>
        public Dictionary<string, int> csboolValues = new Dictionary<string, int>()
        {
            { "lightsOn", 1},
            { "textOn", 2 },
            { "shallowSoundingsOn", 80 },
            { "deepSoundingsOn", 100 },
            { "grayScalesOn", 400 },
            { "chartBoundariesOn", 2000 },
            { "contourLabelsOn", 4000 }
        };

        /// <summary>
        /// wmsName is not checked here. Each handler captures it only to build the Recent keys, and
        /// refreshMethod is captured by the handlers rather than stored on the object.
        /// </summary>
        public void SetSettings(Action refreshMethod, dynamicGridContent dgc, string wmsName)
        {
            dgc.addCategory("Settings");

            dgc.currentClientObject = this;

            // Delegate.Combine keeps any handler already on onChanged and runs this one after it,
            // so the grid's own update of the field happens before the save.
            var lightsOnCheckbox = (dynamicEntry)dgc.addBool("Lights", "lightsOn", "Light flare and light sectors");
            // Each change saves the settings first and then refreshes, so a reload sees the new
            // values.
            lightsOnCheckbox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(lightsOnCheckbox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var shallowSoundingsOnCheckbox = (dynamicEntry)dgc.addBool("Shallow Soundings", "shallowSoundingsOn",
                "Show shallow soundings");
            shallowSoundingsOnCheckbox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(shallowSoundingsOnCheckbox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var deepSoundingsOnCheckbox = (dynamicEntry)dgc.addBool("Deep Soundings", "deepSoundingsOn",
                "Show deep soundings");
            deepSoundingsOnCheckbox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(deepSoundingsOnCheckbox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var contourLabelsOnCheckbox = (dynamicEntry)dgc.addBool("Contour Labels", "contourLabelsOn",
                "Show contour labels");
            contourLabelsOnCheckbox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(contourLabelsOnCheckbox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var chartBoundariesOnCheckbox = (dynamicEntry)dgc.addBool("Chart Boundaries", "chartBoundariesOn",
                "Show chart boundaries");
            chartBoundariesOnCheckbox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(chartBoundariesOnCheckbox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var textOnCheckbox = (dynamicEntry)dgc.addBool("Text", "textOn",
                "Chart object names, e.g. of cities, land regions, sea areas, navigational aids");
            textOnCheckbox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(textOnCheckbox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var grayScalesOnCheckbox = (dynamicEntry)dgc.addBool("Gray Scales", "grayScalesOn",
                 "Show gray scales");
            grayScalesOnCheckbox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(grayScalesOnCheckbox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var safetyContourText = (dynamicEntry)dgc.addIntWithZUnit("Safety Contour", "safetyContour", 1.0,
                "Depth areas with depth less than the safety contour will be symbolized in light blue, otherwise in light grey");
            safetyContourText.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(safetyContourText.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var shallowContourText = (dynamicEntry)dgc.addIntWithZUnit("Shallow Contour", "shallowContour", 1.0,
                "Depth area with depth less than the shallow contour will be symbolized in dark blue, otherwise in light blue");
            shallowContourText.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(shallowContourText.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var deepContourText = (dynamicEntry)dgc.addIntWithZUnit("Deep Contour", "deepContour", 1.0,
                "Depth areas with depth less than the deep contour will be symbolized in grey, otherwise in light grey");
            deepContourText.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(deepContourText.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var safetyDepthText = (dynamicEntry)dgc.addIntWithZUnit("Safety Depth", "safetyDepth", 1.0,
                "Defines the limit of shallow soundings (black) and deep soundings (grey)");
            safetyDepthText.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(safetyDepthText.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            // The list controls offer the same lists that Set7CsSettingsValues later searches, so
            // a value picked here always maps to a position from 1 up.
            var symbolSetTextComboBox = dgc.addList("Symbol Set", "symbolSet", symbolSetList,
                "Simplified or traditional (paper chart) symbolization of buoys, beacons and navigational area boundaries");
            symbolSetTextComboBox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(symbolSetTextComboBox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var displayCategoryComboBox = dgc.addList("Display Category", "displayCategory", displayCategoryList,
                "S-52 Display Category Base, Standard or Other (Base = minimum, other = all chart objects)");
            displayCategoryComboBox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(displayCategoryComboBox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));

            var colorSchemeComboBox = dgc.addList("Color Scheme", "colorScheme", colorSchemeList,
                "S-52 Color Scheme (Day, Dusk or Night)");
            colorSchemeComboBox.onChanged = (dynamicEntry.onChangedDel)System.Delegate.Combine(colorSchemeComboBox.onChanged, new dynamicEntry.onChangedDel(() => { SaveRecentExtraSettings(wmsName); refreshMethod(); }));
        }

        /// <summary>
        /// Keys must stay stable or saved files will no longer load. The current value is the
        /// default when a key is missing.
        /// </summary>
        public void SerializeSettings(ESerializer ser)
        {
            // Each field is passed by ref so the serializer can write a loaded value into it.
            // These keys are capitalised and have no WMS name prefix, so they are independent of
            // the Recent keys.
            ser.SerializeBool(ref lightsOn, "LightsOn", lightsOn);
            ser.SerializeBool(ref shallowSoundingsOn, "ShallowSoundingsOn", shallowSoundingsOn);
            ser.SerializeBool(ref deepSoundingsOn, "DeepSoundingsOn", deepSoundingsOn);
            ser.SerializeBool(ref contourLabelsOn, "ContourLabelsOn", contourLabelsOn);
            ser.SerializeBool(ref chartBoundariesOn, "ChartBoundariesOn", chartBoundariesOn);
            ser.SerializeBool(ref textOn, "TextOn", textOn);
            ser.SerializeBool(ref grayScalesOn, "GrayScalesOn", grayScalesOn);
            ser.SerializeInt(ref safetyContour, "SafetyContour", safetyContour);
            ser.SerializeInt(ref shallowContour, "ShallowContour", shallowContour);
            ser.SerializeInt(ref deepContour, "DeepContour", deepContour);
            ser.SerializeInt(ref safetyDepth, "SafetyDepth", safetyDepth);
            ser.SerializeString(ref symbolSet, "SymbolSet", symbolSet);
            ser.SerializeString(ref displayCategory, "DisplayCategory", displayCategory);
            ser.SerializeString(ref colorScheme, "ColorScheme", colorScheme);
        }

        /// <summary>
        /// Keys are the WMS name plus "_" plus the field name. Two WMS entries with different names
        /// therefore keep separate settings, and renaming an entry leaves its old values behind.
        /// Every key must match the one read in LoadRecentExtraSettings.
        /// </summary>
        public void SaveRecentExtraSettings(string wmsName)
        {
            Recent.setBool(wmsName + "_lightsOn", lightsOn);
            Recent.setBool(wmsName + "_shallowSoundingsOn", shallowSoundingsOn);
            Recent.setBool(wmsName + "_deepSoundingsOn", deepSoundingsOn);
            Recent.setBool(wmsName + "_contourLabelsOn", contourLabelsOn);
            Recent.setBool(wmsName + "_chartBoundariesOn", chartBoundariesOn);
            Recent.setBool(wmsName + "_textOn", textOn);
            Recent.setBool(wmsName + "_grayScalesOn", grayScalesOn);
            Recent.setInt(wmsName + "_safetyContour", safetyContour);
            Recent.setInt(wmsName + "_shallowContour", shallowContour);
            Recent.setInt(wmsName + "_deepContour", deepContour);
            Recent.setInt(wmsName + "_safetyDepth", safetyDepth);
            Recent.setString(wmsName + "_symbolSet", symbolSet);
            Recent.setString(wmsName + "_displayCategory", displayCategory);
            Recent.setString(wmsName + "_colorScheme", colorScheme);
        }

        /// <summary>
        /// Until this runs for a given WMS name, requests and cache keys use the initial field
        /// values.
        /// </summary>
        public void LoadRecentExtraSettings(string wmsName)
        {
            // The current field values are the fallbacks, so settings never saved keep their
            // initial defaults.
            lightsOn = Recent.getBool(wmsName + "_lightsOn", lightsOn);
            shallowSoundingsOn = Recent.getBool(wmsName + "_shallowSoundingsOn", shallowSoundingsOn);
            deepSoundingsOn = Recent.getBool(wmsName + "_deepSoundingsOn", deepSoundingsOn);
            contourLabelsOn = Recent.getBool(wmsName + "_contourLabelsOn", contourLabelsOn);
            chartBoundariesOn = Recent.getBool(wmsName + "_chartBoundariesOn", chartBoundariesOn);
            textOn = Recent.getBool(wmsName + "_textOn", textOn);
            grayScalesOn = Recent.getBool(wmsName + "_grayScalesOn", grayScalesOn);
            safetyContour = Recent.getInt(wmsName + "_safetyContour", safetyContour);
            shallowContour = Recent.getInt(wmsName + "_shallowContour", shallowContour);
            deepContour = Recent.getInt(wmsName + "_deepContour", deepContour);
            safetyDepth = Recent.getInt(wmsName + "_safetyDepth", safetyDepth);
            symbolSet = Recent.getString(wmsName + "_symbolSet", symbolSet);
            displayCategory = Recent.getString(wmsName + "_displayCategory", displayCategory);
            colorScheme = Recent.getString(wmsName + "_colorScheme", colorScheme);
        }

        /// <summary>
        /// Both parameters are always appended, even when all flags are off; the result is then
        /// "&amp;CSBOOL=&amp;CSVALUE=...". Because the text starts with '&amp;', the url must
        /// already carry a query string.
        /// </summary>
        public string AppendExtraInfo(string url)
        {
            url = url + "&CSBOOL=" + GetWhatToShow7Csettings();

            url = url + "&CSVALUE=" + Set7CsSettingsValues();

            return url;
        }

        /// <summary>
        /// Used as a cache key so tiles made with different chart settings are kept apart.
        /// </summary>
        public string AppendExtraInfoForCaching()
        {
            // With the initial values this gives "6183,10%2C5%2C15%2C10%2C1%2C2%2C1". The flags
            // sum to 1+2+80+100+2000+4000, since gray scales are off. The CSVALUE part is the four
            // depths followed by positions 1, 2 and 1.
            var url = GetWhatToShow7Csettings() + ",";
            url += Set7CsSettingsValues();
            return url;
        }

        /// <summary>
        /// Sums the flags that are on. For example, text and lights alone give 3. When every flag
        /// is off, it returns an empty string rather than "0".
        /// </summary>
        string GetWhatToShow7Csettings()
        {
            string str = "";
            int result = 0;
            // The additions can come in any order because only the total is sent.
            if (textOn)
                result += csboolValues["textOn"];
            if (shallowSoundingsOn)
                result += csboolValues["shallowSoundingsOn"];
            if (deepSoundingsOn)
                result += csboolValues["deepSoundingsOn"];
            if (contourLabelsOn)
                result += csboolValues["contourLabelsOn"];
            if (lightsOn)
                result += csboolValues["lightsOn"];
            if (chartBoundariesOn)
                result += csboolValues["chartBoundariesOn"];
            if (grayScalesOn)
                result += csboolValues["grayScalesOn"];

            // A total of zero leaves str empty. A cache key for all flags off therefore starts
            // with a comma.
            if (result != 0)
                str = result.ToString();

            return str;
        }

        string Set7CsSettingsValues()
        {
            string str = "";
            // %2C is an encoded comma, so the whole list travels as a single query value. The
            // caching key reuses the same encoded text.
            string separator = "%2C";

            // Sends a 1-based index. A value missing from its list gives 0.
            var symbolSetIndex = symbolSetList.FindIndex(x => x == symbolSet) + 1;
            // For example, "Standard" is at zero-based position 1 in displayCategoryList, so 2 is
            // sent. An unknown value gives FindIndex -1, so 0 is sent.
            var displayCategoryIndex = displayCategoryList.FindIndex(x => x == displayCategory) + 1;
            var colorSchemeIndex = colorSchemeList.FindIndex(x => x == colorScheme) + 1;

            // Order is fixed: safety, shallow, deep contour, safety depth, symbol set, display
            // category, colour scheme, joined by encoded commas.
            str = str + safetyContour.ToString() + separator +
                shallowContour.ToString() + separator +
                deepContour.ToString() + separator +
                safetyDepth.ToString() + separator +
                symbolSetIndex.ToString() + separator +
                displayCategoryIndex.ToString() + separator +
                colorSchemeIndex.ToString();

            return str;
        }

        /// <summary>
        /// Substring tests; "7c" matches any URL containing those two characters.
        /// </summary>
        public static bool isSevenCServer(string serverURL)
        {
            // Contains here is a case-sensitive ordinal test, so a URL containing only "7C" or
            // "SevenC" does not match.
            if (serverURL.Contains("7c") || serverURL.Contains("sevenc") || serverURL.Contains("sevensea"))
            {
                return true;
            }

            return false;
        }
    }
}
