/*
 * Talks to a WMS map service. It reads the capabilities document to build the layer list, fills
 * GetMap URLs for one 256-pixel tile box, and loads the returned PNG as a Bitmap. Init must run
 * after urlcode is set: it loads layers, detects server-specific extra settings, and restores
 * enabled layer flags from Recent. For overlays, loadTileFromMultipleServers fetches the visible
 * extra servers on parallel threads and bakes all images into one. GetFilenameForMultipleServers
 * builds a cache name from the same inputs, so each overlay mix is cached apart.
 */
namespace NaviModel.BackgroundMap
{
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using SelroNor;
    using Alvetro.Utils;
    using NaviModel;
    using NaviModel.Background;
    using NaviModel.BackgroundMap.WMS;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Linq;

    public class WMSserver : BGMapServer
    {
        public IExtraSettingsWMS extraSettings;
        /// <summary>
        /// Substituted for [version]; ListSettings can overwrite it from the settings file's
        /// Version entry.
        /// </summary>
        private string wmsVersion = "1.3.0";
        /// <summary>
        /// Bracketed placeholders are filled by SetCapabilitiesURL and SetMapURL; GetMap asks for a
        /// transparent 256 by 256 PNG in EPSG:3857.
        /// </summary>
        private readonly string getCapabilitiesURL = "[url]?SERVICE=WMS&VERSION=[version]&REQUEST=GetCapabilities";
        private readonly string getMapURL = "[url]?SERVICE=WMS&VERSION=[version]&REQUEST=GetMap&FORMAT=image%2Fpng&TRANSPARENT=TRUE&LAYERS=[layer]&CRS=EPSG:3857&STYLES=[style]&WIDTH=256&HEIGHT=256&BBOX=[minE]%2C[minN]%2C[maxE]%2C[maxN]";
        /// <summary>
        /// Sent as the STYLES value; no code in this class assigns it, so it stays empty.
        /// </summary>
        private string style = "";
        /// <summary>
        /// Filled from the capabilities document or from serialized settings; enabled flags decide
        /// what is requested and what goes into cache names.
        /// </summary>
        public List<Layer> layers = new List<Layer>();
        public bool useCachedImages = true;

        public WMSserver(string settingsFile) : base(settingsFile)
        {
        }

        /// <summary>
        /// Rebuilds layers from the namespace-stripped capabilities XML. Only Layer elements nested
        /// inside another Layer and having a Name are taken, so the outer container layer is
        /// skipped; a name seen before is ignored.
        /// </summary>
        private void ExtractLayers(XDocument doc)
        {
            this.layers.Clear();
            foreach (XElement layerElement in doc.Root?.Descendants("Layer").ToList<XElement>())
            {
                if (layerElement.Parent.Name == "Layer")
                {
                    XElement nameElement = layerElement.Element("Name");
                    XElement titleElement = layerElement.Element("Title");
                    XElement abstractElement = layerElement.Element("Abstract");
                    if (nameElement != null)
                    {
                        string layerName = nameElement.Value;
                        string layerTitle = (titleElement != null) ? titleElement.Value : "";
                        string layerAbstract = "";
                        if (abstractElement != null)
                        {
                            layerAbstract = abstractElement.Value;
                        }
                        bool flag = false;
                        foreach (Layer layer in this.layers)
                        {
                            if (layer.name == layerName)
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            Layer item = new Layer();
                            item.name = layerName;
                            item.title = layerTitle;
                            // Each flag is remembered under the key server name + "_" + layer
                            // name, and defaults to off.
                            item.enabled = Alvetro.Utils.Recent.getBool(this.name + "_" + item.name, false);
                            item.description = this.GetDescription(layerName, layerAbstract);
                            this.layers.Add(item);
                        }
                    }
                }
            }
            // If nothing is enabled, the first layer is switched on and saved, so a freshly read
            // non-empty list has something to request.
            if ((this.layers.FindAll(x => x.enabled).Count == 0) && (this.layers.Count > 0))
            {
                this.layers[0].enabled = true;
                this.SaveRecentActiveLayers();
            }
        }

        /// <summary>
        /// The server's Abstract wins when it has any non-space character. Otherwise a fixed text
        /// is returned for a set of known names, or "Enable &lt;name&gt; layer" for any other.
        /// </summary>
        private string GetDescription(string layer, string potentialDescription)
        {
            if (!string.IsNullOrWhiteSpace(potentialDescription))
            {
                return potentialDescription;
            }
            switch (layer)
            {
                case "ENC":
                    return "Electronic Navigational Charts";
                case "IENC":
                    return "Inland ENC";
                case "AML_CLB":
                case "AML_ESB":
                case "AML_LBO":
                case "AML_MFF":
                case "AML_RAL":
                case "AML_SBO":
                    return "Advanced Military Layer";
                case "AML_3":
                    return "Advanced Military Layer v3.0";
                case "AML_ALL":
                    return "All AML layers";
                case "DNC":
                    return "Digital Nautical Chart";
                case "VMAP0":
                    return "Vector Map Level 0";
                case "VMAP1":
                    return "Vector Map Level 1";
                case "ARINC":
                    return "ARINC Aviation Charts";
                case "DTED":
                    return "Digital Terrain Elevation Data";
                case "NENC":
                    return "Navionics ENC";
                default:
                    return $"Enable {layer} layer";
            }
        }

        /// <summary>
        /// Builds the cache folder, then level,tx,ty, then each enabled layer name and any
        /// extra-settings text, all joined by commas. Example: level 5, tile 10,12 with ENC and DNC
        /// enabled gives &lt;cache&gt;\5,10,12,ENC,DNC.
        /// </summary>
        public string GetFilenameForWMSmap(int level, long tx, long ty)
        {
            string path = $"{base.getCacheFolder()}\\{level},{tx},{ty}";
            if (this.layers.Count > 0)
            {
                foreach (Layer layer in this.layers.FindAll(x => x.enabled))
                {
                    path = path + "," + layer.name;
                }
            }
            if (this.extraSettings != null)
            {
                path = path + "," + this.extraSettings.AppendExtraInfoForCaching();
            }
            return LegalCachePath(path);
        }

        /// <summary>
        /// Keeps the folder as is and passes only the file part through EUtil.GetLegalFileName;
        /// GetFileNameWithoutExtension first drops anything after the last dot in that part.
        /// </summary>
        private static string LegalCachePath(string path)
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            fileNameWithoutExtension = EUtil.GetLegalFileName(fileNameWithoutExtension);
            return (Path.GetDirectoryName(path) + @"\" + fileNameWithoutExtension);
        }

        /// <summary>
        /// Works like GetFilenameForWMSmap but also encodes each visible extra server.
        /// extraServersVisibility is read by position and needs an entry for every extra server,
        /// and each server is cast to ExtraWMSserver.
        /// </summary>
        public override string GetFilenameForMultipleServers(int level, long tx, long ty, List<ExtraTMSserver> extraServers, List<bool> extraServersVisibility)
        {
            string path = $"{base.getCacheFolder()}\\{level},{tx},{ty}";
            if (this.layers.Count > 0)
            {
                foreach (Layer layer in this.layers.FindAll(x => x.enabled))
                {
                    path = path + "," + layer.name;
                }
            }
            // num advances for every server, visible or not, so it stays aligned with the
            // visibility list.
            int num = 0;
            foreach (ExtraWMSserver extraServer in from x in extraServers select (ExtraWMSserver) x)
            {
                if (extraServersVisibility[num])
                {
                    if (extraServer.WMSserver.layers.Count > 0)
                    {
                        foreach (Layer extraLayer in extraServer.WMSserver.layers.FindAll(x => x.enabled))
                        {
                            path = path + "," + extraLayer.name;
                        }
                        // Opacity is part of the name, so a tile baked at another opacity is not
                        // reused; it is added only when that server has layers.
                        path = path + ",opacity_" + extraServer.opacity_pct;
                    }
                    num++;
                }
                else
                {
                    num++;
                }
            }
            if (this.extraSettings != null)
            {
                path = path + "," + this.extraSettings.AppendExtraInfoForCaching();
            }
            // Visible extra servers' extra-settings text follows this server's own, in list order.
            num = 0;
            foreach (ExtraWMSserver settingsServer in from x in extraServers select (ExtraWMSserver) x)
            {
                if (extraServersVisibility[num])
                {
                    if (settingsServer.WMSserver.extraSettings != null)
                    {
                        path = path + "," + settingsServer.WMSserver.extraSettings.AppendExtraInfoForCaching();
                    }
                    num++;
                }
                else
                {
                    num++;
                }
            }
            return LegalCachePath(path);
        }

        /// <summary>
        /// Layers are fetched only when none were restored by SerializeSettings. Extra settings are
        /// detected before LoadRecentSettings so that call can restore them too.
        /// </summary>
        public void Init()
        {
            if (this.layers.Count == 0)
            {
                this.LoadLayers();
            }
            this.extraSettings = this.CheckIfServerHasExtraSettings();
            this.LoadRecentSettings();
        }

        internal override Bitmap loadTile(int level, long tx, long ty)
        {
            try
            {
                // A nonzero mapType or a null layer list yields no tile.
                if ((base.mapType != 0) || (this.layers == null))
                {
                    return null;
                }
                // Turns the tile indexes into the corner coordinates used for BBOX.
                EUtil.GetEastingNorthingBBfromTileRequest(level, tx, ty, out EVector2D westNorthCorner, out EVector2D eastSouthCorner);
                Stream responseFromURL = this.GetResponseFromURL(this.SetMapURL(westNorthCorner, eastSouthCorner));
                return ((responseFromURL != null) ? new Bitmap(responseFromURL) : null);
            }
            catch (Exception exception)
            {
                // Any failure, including an unreadable image stream, is logged with a code and
                // yields null.
                GlobalSingleton.MF_BeginInvoke(delegate {
                    GlobalSingleton.LogError("E43899 " + exception.Message);
                });
                return null;
            }
        }

        /// <summary>
        /// The main image goes first at opacity 1, and each visible extra server is fetched on its
        /// own background thread. All threads are joined before EUtil.BakeImagesOfSameSizeIntoOne
        /// combines the lists, so the call blocks until the slowest fetch ends.
        /// </summary>
        public override Bitmap loadTileFromMultipleServers(int level, long tx, long ty, List<ExtraTMSserver> extraServers, List<bool> extraServersVisibility)
        {
            List<Bitmap> imgs = new List<Bitmap>();
            List<float> opas = new List<float>();
            try
            {
                if ((base.mapType != 0) || (this.layers == null))
                {
                    return null;
                }
                EUtil.GetEastingNorthingBBfromTileRequest(level, tx, ty, out EVector2D westNorthCorner, out EVector2D eastSouthCorner);
                string url = this.SetMapURL(westNorthCorner, eastSouthCorner);
                Stream responseFromURL = this.GetResponseFromURL(url);
                Bitmap item = (responseFromURL != null) ? new Bitmap(responseFromURL) : null;
                // If the main server returns nothing, only overlay images are baked.
                if (item != null)
                {
                    imgs.Add(item);
                    opas.Add(1f);
                }
                List<Thread> workerThreads = new List<Thread>();
                // j counts every server, so it indexes extraServersVisibility in step with the
                // enumerator.
                int j = 0;
                using (List<ExtraTMSserver>.Enumerator enumerator = extraServers.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ExtraWMSserver server = (ExtraWMSserver) enumerator.Current;
                        if (extraServersVisibility[j])
                        {
                            ExtraTMSserver.ImageRequestInfo imgInfo = new ExtraTMSserver.ImageRequestInfo();
                            string serverUrl = server.WMSserver.SetMapURL(westNorthCorner, eastSouthCorner);
                            // server, serverUrl and imgInfo are declared inside the loop, so each
                            // thread captures its own values; the URL is built on this thread
                            // before the start.
                            Thread thread = new Thread(() => this.GetImageFromExtraServer(imgs, opas, serverUrl, (float) server.opacity_pct, imgInfo)) {
                                IsBackground = true
                            };
                            workerThreads.Add(thread);
                            thread.Start();
                            j++;
                        }
                        else
                        {
                            j++;
                            continue;
                        }
                    }
                }
                // Only after every Join are imgs and opas complete.
                foreach (Thread workerThread in workerThreads)
                {
                    workerThread.Join();
                }
                return EUtil.BakeImagesOfSameSizeIntoOne(imgs, opas);
            }
            catch (Exception exception)
            {
                GlobalSingleton.MF_BeginInvoke(delegate {
                    GlobalSingleton.LogError("E780091 " + exception.Message);
                });
                return null;
            }
        }

        /// <summary>
        /// Fetches an extra server's image for the tile and adds it, with its opacity (percent made a fraction),
        /// to the images to bake; the lists are shared by the fetching threads.
        /// </summary>
        private void GetImageFromExtraServer(List<Bitmap> imgs, List<float> opas, string url, float opacity_pct, ExtraTMSserver.ImageRequestInfo imgInfo)
        {
            Stream response = this.GetResponseFromURL(url);
            if (response == null)
                return;
            var img = new Bitmap(response);
            // Both adds happen under one lock, so each bitmap and its opacity share an index
            // whatever order the threads finish in.
            lock (imgs)
            {
                imgs.Add(img);
                opas.Add(opacity_pct / 100f);
            }
            imgInfo.gotImage = true;
        }

        /// <summary>
        /// A null response leaves layers as they were; exceptions are only logged.
        /// </summary>
        private void LoadLayers()
        {
            try
            {
                Stream responseFromURL = this.GetResponseFromURL(this.SetCapabilitiesURL());
                if (responseFromURL != null)
                {
                    XDocument doc = EUtil.RemoveXmlns(XDocument.Load(responseFromURL));
                    this.ExtractLayers(doc);
                }
            }
            catch (Exception exception)
            {
                GlobalSingleton.MF_BeginInvoke(delegate {
                    GlobalSingleton.LogError("Could not extract layers with this message: " + exception.Message);
                });
            }
        }

        /// <summary>
        /// Overwrites every enabled flag, including flags restored by SerializeSettings, with the
        /// Recent value, default off.
        /// </summary>
        private void LoadRecentSettings()
        {
            for (int j = 0; j < this.layers.Count; j++)
            {
                this.layers[j].enabled = Alvetro.Utils.Recent.getBool(this.name + "_" + this.layers[j].name, false);
            }
            if (this.extraSettings != null)
            {
                this.extraSettings.LoadRecentExtraSettings(this.name);
            }
        }

        /// <summary>
        /// currentClientObject picks the object that the next bound property names refer to: this
        /// server for the cache flags, each Layer for its enabled entry, and bgMap otherwise.
        /// </summary>
        internal override void LoadDynamicGrid(NMBackgroundMap bgMap, dynamicGridContent dgc)
        {
            dgc.addCategory("WMS Server");
            dgc.addStringReadOnly("Url", this.urlcode);
            dgc.addStringReadOnly("Cache", base.getCacheFolder());
            dgc.currentClientObject = this;
            dgc.addBool("Load Cached Images", "useCachedImages", "Select if you would like to use cached images or not");
            dgc.addBool("Cache Images", "cacheImages", "Select if you would like to cache images or not");
            dgc.currentClientObject = bgMap;
            dgc.addCategory("Layers");
            for (int j = 0; j < this.layers.Count; j++)
            {
                Layer layer = this.layers[j];
                dgc.currentClientObject = layer;
                // Label is the layer's title, or its name when the title is blank.
                string categoryName = !string.IsNullOrWhiteSpace(layer.title) ? layer.title : layer.name;
                dynamicEntry enabledEntry = (dynamicEntry) dgc.addBool(categoryName, "enabled", layer.description);
                // Toggling a layer saves all flags to Recent and repaints the map.
                enabledEntry.onChanged = (dynamicEntry.onChangedDel) Delegate.Combine(enabledEntry.onChanged, new dynamicEntry.onChangedDel(delegate {
                    this.SaveRecentActiveLayers();
                    bgMap.RepaintBGmapFromRoot();
                }));
            }
            if (this.extraSettings != null)
            {
                // Extra settings add their own entries and repaint the map on change.
                this.extraSettings.SetSettings(delegate {
                    bgMap.RepaintBGmapFromRoot();
                }, dgc, this.name);
            }
            dgc.currentClientObject = bgMap;
        }

        /// <summary>
        /// Uses the same server-and-layer key that ExtractLayers and LoadRecentSettings read.
        /// </summary>
        public void SaveRecentActiveLayers()
        {
            for (int j = 0; j < this.layers.Count; j++)
            {
                Alvetro.Utils.Recent.setBool(this.name + "_" + this.layers[j].name, this.layers[j].enabled);
            }
        }

        /// <summary>
        /// Every "?" is removed from urlcode because both request templates already put one right
        /// after [url].
        /// </summary>
        public override void ListSettings(ESettingsFile sf)
        {
            base.ListSettings(sf);
            if (this.urlcode.Contains("?"))
            {
                this.urlcode = this.urlcode.Replace("?", "");
            }
            sf.String(ref this.wmsVersion, "Version", this.wmsVersion);
        }

        /// <summary>
        /// Detection uses the lowercased urlcode. For a SevenCs match, urlcode is replaced by a
        /// fixed local address when EUtil finds the named app installed. Returns null when neither
        /// check matches.
        /// </summary>
        private IExtraSettingsWMS CheckIfServerHasExtraSettings()
        {
            string str = this.urlcode.ToLower();
            if (NaviModel.BackgroundMap.WMS.SevenCs.isSevenCServer(str))
            {
                string dir = "";
                if (EUtil.CheckIfAppIsInstalledAndGetBackDirectory("ChartServer", ref dir))
                {
                    this.urlcode = "http://localhost:8080";
                }
                return new NaviModel.BackgroundMap.WMS.SevenCs();
            }
            if (NaviModel.BackgroundMap.WMS.FCOOserver.isFCOOServer(str))
            {
                return new NaviModel.BackgroundMap.WMS.FCOOserver(this.name, this.urlcode);
            }
            return null;
        }

        private string SetCapabilitiesURL()
        {
            string str = this.getCapabilitiesURL;
            if (str.IndexOf("[url]") >= 0)
            {
                str = str.Replace("[url]", this.urlcode);
            }
            // The > 0 test holds because [version] never starts the template.
            if (str.IndexOf("[version]") > 0)
            {
                str = str.Replace("[version]", this.wmsVersion);
            }
            return str;
        }

        /// <summary>
        /// minE and maxN come from the west-north corner, and minN and maxE from the east-south
        /// corner. Round-trip "R" formatting with the invariant culture keeps full precision and a
        /// dot as decimal separator.
        /// </summary>
        public string SetMapURL(EVector2D westNorthCorner_m, EVector2D eastSouthCorner_m)
        {
            string mapUrl = this.getMapURL;
            if (mapUrl.IndexOf("[url]") >= 0)
            {
                mapUrl = mapUrl.Replace("[url]", this.urlcode);
            }
            if (mapUrl.IndexOf("[version]") > 0)
            {
                mapUrl = mapUrl.Replace("[version]", this.wmsVersion);
            }
            if (mapUrl.IndexOf("[layer]") > 0)
            {
                mapUrl = mapUrl.Replace("[layer]", this.RequestLayers());
            }
            if (mapUrl.IndexOf("[style]") > 0)
            {
                mapUrl = mapUrl.Replace("[style]", this.style);
            }
            if (((mapUrl.IndexOf("[minE]") > 0) && (mapUrl.IndexOf("[minN]") > 0)) && ((mapUrl.IndexOf("[maxE]") > 0) && (mapUrl.IndexOf("[maxN]") > 0)))
            {
                CultureInfo invariantCulture = CultureInfo.InvariantCulture;
                string minEasting = westNorthCorner_m.x.ToString("R", (IFormatProvider) invariantCulture);
                string minNorthing = eastSouthCorner_m.y.ToString("R", (IFormatProvider) invariantCulture);
                string maxEasting = eastSouthCorner_m.x.ToString("R", (IFormatProvider) invariantCulture);
                string maxNorthing = westNorthCorner_m.y.ToString("R", (IFormatProvider) invariantCulture);
                mapUrl = mapUrl.Replace("[minE]", minEasting);
                mapUrl = mapUrl.Replace("[minN]", minNorthing);
                mapUrl = mapUrl.Replace("[maxE]", maxEasting);
                mapUrl = mapUrl.Replace("[maxN]", maxNorthing);
            }
            // Extra settings may append further parameters last.
            if (this.extraSettings != null)
            {
                mapUrl = this.extraSettings.AppendExtraInfo(mapUrl);
            }
            return mapUrl;
        }

        /// <summary>
        /// Joins enabled names with an encoded comma and encodes colons. Example: enabled "a:b" and
        /// "c" give "a%3Ab%2Cc"; with none enabled the result is empty.
        /// </summary>
        private string RequestLayers()
        {
            List<Layer> enabledLayers = this.layers.FindAll(x => x.enabled);
            string layerList = "";
            string separator = "%2C";
            for (int j = 0; j < enabledLayers.Count; j++)
            {
                string name = enabledLayers[j].name;
                layerList += name;
                // Runs on the whole list built so far; earlier parts have no colons left, so only
                // the new name changes.
                layerList = this.CheckIfLayerNameHadASemiColonAndIfYesReplaceItWithURLencoding(layerList);
                if (j != (enabledLayers.Count - 1))
                {
                    layerList += separator;
                }
            }
            return layerList;
        }

        private string CheckIfLayerNameHadASemiColonAndIfYesReplaceItWithURLencoding(string layer)
        {
            if (layer.Contains<char>(':'))
            {
                layer = layer.Replace(":", "%3A");
                // Replace already swapped every colon, so this call finds none and returns.
                layer = this.CheckIfLayerNameHadASemiColonAndIfYesReplaceItWithURLencoding(layer);
            }
            return layer;
        }

        /// <summary>
        /// Restoring the layer list here lets Init skip the capabilities request.
        /// </summary>
        internal override void SerializeSettings(ESerializer ser)
        {
            ser.SerializeList<Layer>(ref this.layers, "WMSLayers");
            ser.SerializeBool(ref this.useCachedImages, "useCachedImages", this.useCachedImages);
            ser.SerializeBool(ref base.cacheImages, "cacheImages", base.cacheImages);
        }

        /// <summary>
        /// Requires extraSettings to be non-null, as Init sets it for detected servers.
        /// </summary>
        internal void SerializeExtraSettings(ESerializer ser)
        {
            this.extraSettings.SerializeSettings(ser);
        }

        public override void saveInFolder(string folder)
        {
            // Writes to <folder>\<name>.wms.txt.
            base.saveAs(folder + @"\" + this.name + ".wms.txt");
        }

        public override bool useCache() =>
            this.useCachedImages;

        /// <summary>
        /// A single WMS layer: request name, display title, whether it is requested, and the grid
        /// description.
        /// </summary>
        public class Layer : ESerializable
        {
            public string name = "";
            public string title = "";
            public bool enabled = false;
            public string description = "";

            public void Serialize(ESerializer ser)
            {
                ser.SerializeString(ref this.name, "name", this.name);
                ser.SerializeString(ref this.title, "title", this.title);
                ser.SerializeBool(ref this.enabled, "enabled", this.enabled);
                ser.SerializeString(ref this.description, "description", this.description);
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }

            public string GetTypeName() => 
                s_GetTypeName();

            public static string s_GetTypeName() => 
                "LAYERS";
        }
    }
}
