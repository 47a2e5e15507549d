/*
 * Adds FCOO-specific parts to WMS requests. The constructor fetches GetCapabilities and maps each
 * nested layer name to its first style name. For servers whose name contains "Extra server",
 * AppendExtraInfo appends a TIME parameter (the selected local hour converted to UTC) and rewrites
 * STYLES from that map for the requested layers. The selected time is one static string shared by
 * all instances; the slider form's ToString fills it, and the cache suffix is built from it.
 * Static helpers start a background thread per visible extra server, and each starts four threads
 * requesting the URL with its wms01–wms04 host swapped, sharing one ImageRequestInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroNor;
using Alvetro.Utils;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.Threading;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System.Drawing;
using Alvetro.Common.DTM;

namespace NaviModel.BackgroundMap.WMS
{
    public class FCOOserver : IExtraSettingsWMS
    {
        /// <summary>
        /// Stored by SetSettings from the caller.
        /// </summary>
        public Action refreshMethod;
        /// <summary>
        /// Static, so every instance shares it. It starts as the current local time cut to the
        /// hour, so 14:37 gives "... 14:00". The slider form's ToString replaces it, and
        /// GetDateTime and AppendExtraInfoForCaching read it.
        /// </summary>
        private static string textToRefresh = DateTime.Now.ToString("dd-MM-yyyy HH:00");

        /// <summary>
        /// ToString on the slider form clears this after its first read, so later calls return the
        /// stored text rather than reading the slider again.
        /// </summary>
        public bool canRefreshText = true;

        string serverName = "";
        string getCapabilitiesURL = "";
        /// <summary>
        /// Layer name to style name, filled by ExtractStyles; the first style seen for a layer
        /// wins.
        /// </summary>
        Dictionary<string, string> styles = new Dictionary<string, string>();

        public FCOOserver(string serverName, string getCapabilitiesURL)
        {
            this.serverName = serverName;
            // The query is appended with '?', so the given URL must not already carry a query
            // string.
            this.getCapabilitiesURL = getCapabilitiesURL + "?SERVICE=WMS&VERSION=1.3.0&REQUEST=GetCapabilities";
            // This is a blocking network call in the constructor; if it fails, styles stays empty.
            LoadStyles();
        }

        void LoadStyles()
        {
            // Null means the request failed and was already logged, so styles stays empty.
            Stream responseStreamXMLinfo = GetResponseFromURL(getCapabilitiesURL);
            if (responseStreamXMLinfo == null)
                return;

            try
            {
                // Namespaces are stripped so the unqualified names "Layer", "Style" and "Name"
                // match below; a parse failure is only logged.
                XDocument doc = EUtil.RemoveXmlns(XDocument.Load(responseStreamXMLinfo));
                ExtractStyles(doc);
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
            }
        }

        Stream GetResponseFromURL(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = EUtil.GetApplicationName() + " " + EUtil.GetApplicationVersionSVNRevCompensated();

                return ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            }
            catch (Exception ex)
            {
                // The error is logged through MF_BeginInvoke, and null tells the caller to give
                // up.
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("E434199 " + ex.Message)));
                return null;
            }
        }

        void ExtractStyles(XDocument doc)
        {
            // Cleared first, so each parse replaces the map rather than merging into it.
            styles.Clear();

            foreach (var layer in doc.Root?.Descendants("Layer").ToList())
            {
                // Only Layer elements nested in another Layer count, so the top-level container
                // layer is skipped.
                if (layer.Parent.Name == "Layer")
                {
                    var layerName = layer.Element("Name");
                    if (layerName != null)
                    {
                        string layerNameStr = layerName.Value;
                        bool alreadyIn = false;

                        // A layer already present keeps its first style; without this check,
                        // Dictionary.Add would throw on the duplicate.
                        foreach (var layerN in styles.Keys)
                        {
                            if (layerN == layerNameStr)
                                alreadyIn = true;
                        }

                        if (!alreadyIn)
                        {
                            // Element takes the first Style child only; a layer without a Style or
                            // without a Style/Name is left out.
                            var styleName = layer.Element("Style");
                            if (styleName != null)
                            {
                                var styleNameElement = styleName.Element("Name");
                                if (styleNameElement != null)
                                {
                                    string styleNameStr = styleNameElement.Value;
                                    styles.Add(layerNameStr, styleNameStr);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void SetSettings(Action refreshMethod, dynamicGridContent dgc, string wmsName)
        {
            // This check is on the name passed in, while AppendExtraInfo checks serverName. The
            // slider is shown only when the name contains "Extra server".
            if (!wmsName.Contains("Extra server"))
                return;

            // The client object is set after the category and before the form is added.
            dgc.addCategory("Settings");

            dgc.currentClientObject = this;

            // The form holds this instance so that its ToString can update the shared time.
            var fcooServer = new ForecastTimeSliderForm(this);
            dgc.addForm("Time Slider", fcooServer, "Select the time of date you would like to see the forecast");

            this.refreshMethod = refreshMethod;
        }

        /// <summary>
        /// This method and the two below are empty: the selected time lives only in the static
        /// field and is neither serialized nor saved.
        /// </summary>
        public void SerializeSettings(ESerializer ser)
        {
        }

        public void SaveRecentExtraSettings(string wmsName)
        {
        }

        public void LoadRecentExtraSettings(string wmsName)
        {
        }

        public string AppendExtraInfoForCaching()
        {
            // Colons become underscores, so "... 14:00" yields "... 14_00". This happens whatever
            // the server name.
            return textToRefresh.Replace(':', '_');
        }

        public string AppendExtraInfo(string url)
        {
            // Other servers get the URL back unchanged.
            if (!serverName.Contains("Extra server"))
                return url;

            // TIME is appended before the styles are rewritten. This puts an '&' after a STYLES or
            // LAYERS value that was last in the URL, which the '&'-terminated scans in
            // ReplaceStyleInfo and GetAllLayersUsedInRequest depend on.
            url = url + "&TIME=" + GetDateTime();
            url = ReplaceStyleInfo(url);

            return url;
        }

        string ReplaceStyleInfo(string url)
        {
            int layerIdx = url.IndexOf("&STYLES=");
            int startLayerIdx = url.IndexOf("&LAYERS=");

            // Both parameters must be present; otherwise the URL is returned as is.
            if (startLayerIdx >= 0 && layerIdx >= 0)
            {
                List<string> layersApplied = new List<string>();
                bool readyToParseLayer = false;

                GetAllLayersUsedInRequest(url, ref startLayerIdx, ref readyToParseLayer, ref layersApplied);

                string stylePartStr = "&";
                // Copies "STYLES=<old value>" up to the next '&'; with the leading "&" it is the
                // exact substring replaced below.
                for (int i = layerIdx + 1; url[i] != '&'; i++)
                {
                    stylePartStr += url[i].ToString();
                }

                string stylesStr = "&STYLES=";
                // Styles are joined with an encoded comma (%2C), in LAYERS order. A layer with no
                // known style is skipped, so layers "a,b" with styles "sa,sb" give
                // "&STYLES=sa%2Csb".
                for (int i = 0; i < layersApplied.Count; i++)
                {
                    if (styles.ContainsKey(layersApplied[i]))
                    {
                        stylesStr += styles[layersApplied[i]];
                        if (i != layersApplied.Count - 1)
                            stylesStr += "%2C";
                    }
                }

                url = url.Replace(stylePartStr, stylesStr);                
            }

            return url;
        }

        /// <summary>
        /// Walks the LAYERS value up to the next '&amp;'. Characters before '=' are skipped; a '%'
        /// is taken as a three-character separator such as %2C. At a '%' the current name is added
        /// and the walk recurses past the escape; readyToParseLayer is shared by ref, so the next
        /// name is collected at once. "&amp;LAYERS=a%2Cb&amp;" gives ["a", "b"], and an empty
        /// "&amp;LAYERS=&amp;" gives one empty name.
        /// </summary>
        void GetAllLayersUsedInRequest(string url, ref int startIdx, ref bool readyToParseLayer, ref List<string> layersApplied)
        {
            string layerStr = "";

            for (int i = startIdx + 1; url[i] != '&'; i++)
            {
                if (readyToParseLayer && url[i] != '%')
                    layerStr += url[i].ToString();

                if (url[i] == '=')
                    readyToParseLayer = true;

                if (url[i] == '%')
                {
                    // i now points at the 'C' of "%2C"; the recursive call starts one past it, at
                    // the next name.
                    i += 2; // Skip, ex. %2C
                    layersApplied.Add(layerStr);
                    GetAllLayersUsedInRequest(url, ref i, ref readyToParseLayer, ref layersApplied);
                    return;
                }

                // The last name is added when the next character ends the parameter.
                if (url[i + 1] == '&')
                    layersApplied.Add(layerStr);
            }
        }

        string GetDateTime() // Ex. 2022-04-26T09:00:00.000Z
        {
            if (string.IsNullOrWhiteSpace(textToRefresh))
                return "";

            // The slider's "dd-MM-yyyy HH:mm" format is tried first, then a parse in the current
            // culture.
            if (!DateTime.TryParseExact(textToRefresh, "dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                && !DateTime.TryParse(textToRefresh, out date))
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Wrong DateTime format")));
                return "";
            }

            // The invariant culture formats as "MM/dd/yyyy HH:mm:ss", so parts[0] is the date,
            // split below as month/day/year.
            string[] parts = date.ToString(CultureInfo.InvariantCulture).Split(' ');
            if (parts.Length < 2 && parts.Length > 3)
                return "";

            bool dateIsUTC = false;
            if (parts.Length == 3 && parts[2].Contains("UTC"))
                dateIsUTC = true;

            string dateParts = parts[0];
            string timeParts = parts[1];

            string[] calendar = dateParts.Split('/');
            string month = calendar[0];
            string day = calendar[1];
            string year = calendar[2];

            // The whole date and time are shifted, so the date carries over at midnight.
            int hour = int.Parse(timeParts.Split(':')[0]);
            // A local time is shifted to UTC. At UTC+2, a selection of 00:00 becomes 22:00 on the
            // previous day.
            if (!dateIsUTC)
            {
                DateTime shifted = date.AddHours(GetCorrectUTChour());
                year = shifted.ToString("yyyy", CultureInfo.InvariantCulture);
                month = shifted.ToString("MM", CultureInfo.InvariantCulture);
                day = shifted.ToString("dd", CultureInfo.InvariantCulture);
                hour = shifted.Hour;
            }

            string hourString = hour.ToString("D2");

            // Colons are URL-encoded as %3A, and minutes and seconds are always sent as zero, so
            // only the selected hour matters.
            return year + "-" + month + "-" + day + "T" + hourString + "%3A00%3A00.000Z";
        }

        int GetCorrectUTChour()
        {
            // The offset is for the current instant, not the selected time.
            TimeSpan utcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow); // Ex. 2

            // Only whole hours are used: an offset of +05:30 has Hours 5, giving -5.
            return -utcOffset.Hours;
        }

        public static bool isFCOOServer(string serverURL)
        {
            // Case-sensitive substring match on the URL.
            if (serverURL.Contains("fcoo"))
                return true;

            return false;
        }

        public class ImageRequest
        {
            public bool gotImage = false;
        }

        public static void TryGetImagesFromMultipleServersPerEachExtraServer(List<Bitmap> images, List<float> opacities, EVector2D westNorthCorner_m, EVector2D eastSouthCorner_m,
            List<ExtraWMSserver> extraServers, List<Thread> runningThreads, Action<List<Bitmap>, List<float>, string, ExtraWMSserver, ExtraTMSserver.ImageRequestInfo> GetImageFromExtaServer)
        {
            foreach (ExtraWMSserver server in extraServers)
            {
                // url is declared inside the loop, so each thread's lambda captures its own value.
                string url;
                if (!server.IsVisible()) continue;

                // The GetMap URL is built for the given bounding box.
                url = server.WMSserver.SetMapURL(westNorthCorner_m, eastSouthCorner_m);

                Thread brat = new Thread(new ThreadStart(() => GetResponseImage(images, opacities, GetImageFromExtaServer, server, url)));
                brat.IsBackground = true;
                // The thread is recorded before it starts so the caller can track it; this method
                // does not wait for any thread.
                runningThreads.Add(brat);
                brat.Start();
            }
        }

        static void GetResponseImage(List<Bitmap> images, List<float> opacities, Action<List<Bitmap>, List<float>, string, ExtraWMSserver, ExtraTMSserver.ImageRequestInfo> GetImageFromExtaServer,
            ExtraWMSserver server, string url)
        {
            var childrenThreads = new List<Thread>();

            int url_srv = 1;

            var locker = new object();

            // Finds which numbered host the URL uses, defaulting to 1. If none of wms01–wms04
            // appears, the Replace below changes nothing and the same URL is requested four times.
            if (url.IndexOf("wms01") > 0)
                url_srv = 1;
            else if (url.IndexOf("wms02") > 0)
                url_srv = 2;
            else if (url.IndexOf("wms03") > 0)
                url_srv = 3;
            else if (url.IndexOf("wms04") > 0)
                url_srv = 4;

            var imgInfo = new ExtraTMSserver.ImageRequestInfo();

            // Starts one request per host wms01 to wms04, including the original one.
            for (int i = 1; i <= 4; i++)
            {
                // newURL is local to each iteration, so each thread gets its own host.
                string newURL = url;
                newURL = newURL.Replace("wms0" + url_srv.ToString(), "wms0" + i.ToString());

                // All four threads share the same imgInfo, so each delegate call sees the same
                // gotImage flag.
                Thread brat = new Thread(new ThreadStart(() => GetMeBackImageAsFastAsPossible(ref locker, imgInfo, childrenThreads, images, opacities, newURL, server, GetImageFromExtaServer)));
                brat.IsBackground = true;

                // Adding to the list and starting the thread happen under the lock.
                lock (locker)
                {
                    childrenThreads.Add(brat);
                    brat.Start();
                }
            }
        }

        static void GetMeBackImageAsFastAsPossible(ref object locker, ExtraTMSserver.ImageRequestInfo imgInfo, List<System.Threading.Thread> childrenThreads, 
            List<Bitmap> images, List<float> opacities, string url, ExtraWMSserver server, Action<List<Bitmap>, List<float>, string, ExtraWMSserver, ExtraTMSserver.ImageRequestInfo> GetImageFromExtaServer)
        {
            // Runs the supplied delegate for one host's URL with the shared request info.
            GetImageFromExtaServer(images, opacities, url, server, imgInfo);
            if (imgInfo.gotImage)
            {
                lock (locker)
                {
                }
            }
        }

        /// <summary>
        /// Wraps a DateTimeSlider as the form shown in the settings grid.
        /// </summary>
        class ForecastTimeSliderForm : FormContainer
        {
            DateTimeSlider dateTimeSliderform;
            FCOOserver server;

            public ForecastTimeSliderForm(FCOOserver fcooServer)
            {
                server = fcooServer;

                dateTimeSliderform = new DateTimeSlider(server);
                frm = dateTimeSliderform;
                // The slider window does not get its own taskbar entry.
                frm.ShowInTaskbar = false;
            }

            public override string ToString()
            {
                if (server.canRefreshText)
                {
                    server.canRefreshText = false;
                    // This writes the static field, so every instance's next TIME value and cache
                    // suffix use this time.
                    textToRefresh = dateTimeSliderform.GetSelectedDateTime();
                    return textToRefresh;
                }
                else
                {
                    return textToRefresh;
                }
            }
        }
    }
}
