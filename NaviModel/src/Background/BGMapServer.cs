using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using NaviModel.BackgroundMap;
using SelroNor;

namespace NaviModel.Background
{
    /// <summary>
    /// A tile map server in the web-map tile scheme (level z, column x from the west, row y from
    /// the north), read from a "*.ms.txt" settings file in the MapServers folder. urlcode holds the
    /// tile address with [z], [x] and [y] in place of the tile numbers. The server with no urlcode
    /// is the "no map" choice. Tiles are cached as "level,x,y.png" in the server's cache folder.
    /// </summary>
    public class BGMapServer : ISettingsObject
    {
        public string name = "None";
        public string urlcode = null;
        public string comment = "";
        /// <summary>Hash of the pixels of the image the server sends for a tile it does not have; 0 = none known.</summary>
        public int invalidImageHash = 0;
        /// <summary>0 is a web-map (EPSG:3857) tile server, the only kind requested over the network.</summary>
        public int mapType = 0;
        public bool cacheImages = true;
        public int tileSize_px = 256;
        /// <summary>Whether a parent tile is drawn where the server has no tile of the next level.</summary>
        public bool parentsCover = true;
        /// <summary>The settings file the server was read from (saveLocally writes it back).</summary>
        private string settingsFile = null;

        public BGMapServer()
        {
        }

        public BGMapServer(string settingsFile)
        {
            this.settingsFile = settingsFile;
            ESettingsFile.load(this, settingsFile);
        }

        public virtual void ListSettings(ESettingsFile sf)
        {
            sf.String(ref name, "Name", Path.GetFileName(settingsFile ?? "").Replace(".ms.txt", "").Replace(".wms.txt", ""));
            sf.String(ref urlcode, "URL", "");
            sf.String(ref comment, "Comment", "");
            sf.Int(ref invalidImageHash, "InvalidImageHash", 0);
            sf.Int(ref mapType, "MapType", 0);
            sf.Boolean(ref cacheImages, "CacheImages", true);
            sf.Int(ref tileSize_px, "TileSize", 256);
            sf.Boolean(ref parentsCover, "ParentsCoverForNonExistingTiles", true);
        }

        public bool saveAs(string fn)
        {
            return ESettingsFile.save(this, fn);
        }

        /// <summary>Writes the server back to the file it was read from (or to the MapServers folder).</summary>
        public bool saveLocally()
        {
            if (settingsFile == null)
                settingsFile = NMBackgroundMap.getBackgroundMapsServerFolder() + "\\" + EUtil.GetLegalFileName(name) + ".ms.txt";
            return saveAs(settingsFile);
        }

        public virtual void saveInFolder(string folder)
        {
            saveAs(folder + @"\" + name + ".ms.txt");
        }

        /// <summary>Two servers are the same map when they ask the same address.</summary>
        public bool equals(BGMapServer other)
        {
            return other != null && other.GetType() == GetType()
                && string.Equals(urlcode, other.urlcode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The cache folder name: the server name made a legal file name.</summary>
        public string getCacheID()
        {
            return urlcode == null ? null : EUtil.GetLegalFileName(name);
        }

        /// <summary>The tile cache of this server; null for the "no map" server.</summary>
        public string getCacheFolder()
        {
            string id = getCacheID();
            return id == null ? null : NMBackgroundMap.getBackgroundMapsCacheRootFolder() + "\\" + id;
        }

        public void prepareCache()
        {
            string dir = getCacheFolder();
            if (dir != null) Directory.CreateDirectory(dir);
        }

        public virtual bool useCache() => cacheImages;

        public int getTileSize_px() => tileSize_px;

        public bool parentsCoverForNonExistingTiles() => parentsCover;

        /// <summary>Only WMS servers take extra servers baked over their tiles.</summary>
        public static bool CheckIfItIsAMultipleServer(BGMapServer server) => server is WMSserver;

        internal virtual Bitmap loadTile(int level, long tx, long ty)
        {
            if (mapType != 0 || string.IsNullOrEmpty(urlcode)) return null;
            string url = urlcode.Replace("[z]", level.ToString()).Replace("[x]", tx.ToString()).Replace("[y]", ty.ToString());
            Stream response = GetResponseFromURL(url);
            if (response == null) return null;
            try
            {
                // A web response can't seek, which an image read needs: the tile is read into memory first.
                var data = new MemoryStream();
                response.CopyTo(data);
                return new Bitmap(data);
            }
            catch (ArgumentException)
            {
                // the answer was not an image
                return null;
            }
        }

        public virtual string GetFilenameForMultipleServers(int level, long tx, long ty, List<ExtraTMSserver> extraServers, List<bool> extraServersVisibility)
        {
            return $"{getCacheFolder()}\\{level},{tx},{ty}";
        }

        public virtual Bitmap loadTileFromMultipleServers(int level, long tx, long ty, List<ExtraTMSserver> extraServers, List<bool> extraServersVisibility)
        {
            return loadTile(level, tx, ty);
        }

        /// <summary>
        /// Returns null on any request failure after logging it on the UI thread.
        /// </summary>
        protected Stream GetResponseFromURL(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = EUtil.GetApplicationName() + " " + EUtil.GetApplicationVersionSVNRevCompensated();
                return ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            }
            catch (Exception ex)
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("E434198 " + ex.Message)));
                return null;
            }
        }

        /// <summary>
        /// The (griddiv + 1)^2 grid over the tile in project coordinates (cm): row 0 is the north
        /// edge, column 0 the west edge, matching the image. texcoords are the image fractions;
        /// iMap gives each grid point its index in points, or -1 where the projection fails.
        /// </summary>
        public void buildTriangles(long tx, long ty, int level, int griddiv, SimpleGeodesy geo, List<EVector2D> points, List<EVector2D> texcoords, List<int> iMap)
        {
            double n = Math.Pow(2.0, level);
            for (int y = 0; y <= griddiv; y++)
            {
                double fy = (double)y / griddiv;
                double lat = 180.0 / Math.PI * Math.Atan(Math.Sinh(Math.PI - 2.0 * Math.PI * (ty + fy) / n));
                for (int x = 0; x <= griddiv; x++)
                {
                    double fx = (double)x / griddiv;
                    double lon = (tx + fx) / n * 360.0 - 180.0;
                    EVector2D en_m = null;
                    try
                    {
                        en_m = geo.WGS84LonLat2EN_m(new EVector2D(lon, lat));
                    }
                    catch (Exception) { }
                    if (en_m == null || double.IsNaN(en_m.x) || double.IsNaN(en_m.y) || double.IsInfinity(en_m.x) || double.IsInfinity(en_m.y))
                    {
                        iMap.Add(-1);
                        continue;
                    }
                    iMap.Add(points.Count);
                    points.Add(new EVector2D(en_m.x * 100.0, en_m.y * 100.0));
                    texcoords.Add(new EVector2D(fx, fy));
                }
            }
        }

        internal virtual void LoadDynamicGrid(NMBackgroundMap bgMap, dynamicGridContent dgc)
        {
            // a tile server has no layers to choose
        }

        internal virtual void SerializeSettings(ESerializer ser)
        {
            ser.SerializeBool(ref cacheImages, "cacheImages", cacheImages);
        }

        public override string ToString() => name;
    }
}
