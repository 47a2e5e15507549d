/*
 * Holds one extra map server drawn over a background map, with its opacity, settings file name,
 * url, parent map name and index. The constructor adds it as a child of the given map and names it
 * after its index. After loading from file, baseMap is null until RefreshChanges finds the parent
 * by parentName. On load, Serialize rebuilds BGserver as a WMSserver from the stored settings file
 * name.
 */
namespace NaviModel.BackgroundMap
{
    using Alvetro.Common.ESerializer;
    using SelroNor;
    using NaviModel.Background;
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class ExtraTMSserver : ENMSelectable
    {
        /// <summary>
        /// Map to repaint on changes. It is set by the constructor, and after loading it is set by
        /// RefreshChanges.
        /// </summary>
        public NMBackgroundMap baseMap;
        /// <summary>
        /// Opacity in percent, from 0 (invisible) to 100 (opaque) per the grid hint; default 75.
        /// </summary>
        public double opacity_pct;
        /// <summary>
        /// Only the file name is stored. Serialize rebuilds the full path under the background maps
        /// server folder when loading.
        /// </summary>
        public string settingsFile;
        public string url;
        /// <summary>
        /// Stored so the link to the parent map can be restored by name after loading.
        /// </summary>
        public string parentName;
        /// <summary>
        /// Zero-based; the display name uses serverNumber + 1, so 0 gives "Extra server 1".
        /// </summary>
        public int serverNumber;
        public BGMapServer BGserver;

        public ExtraTMSserver()
        {
            this.opacity_pct = 75.0;
            this.settingsFile = "";
            this.url = "";
            this.parentName = "";
        }

        /// <summary>
        /// The full settingsFile path goes to the BGMapServer, but only its file name is kept for
        /// serialization.
        /// </summary>
        public ExtraTMSserver(NMBackgroundMap map, string settingsFile, string url, int serverNumber)
        {
            this.opacity_pct = 75.0;
            this.settingsFile = "";
            this.url = "";
            this.parentName = "";
            this.settingsFile = Path.GetFileName(settingsFile);
            this.url = url;
            this.serverNumber = serverNumber;
            this.parentName = map.GetName();
            this.BGserver = new BGMapServer(settingsFile);
            this.BGserver.name = "Extra server " + (serverNumber + 1);
            base.EModel.Name = this.BGserver.name;
            this.BGserver.urlcode = url;
            this.baseMap = map;
            map.AddChild(this);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dynamicEntry item = (dynamicEntry) dgc.addDouble("Opacity", "opacity_pct", "%", 1.0, "Opacity of the map. If you want it transparent, select a value lower than 100. 0 is totally invisible, 100 is totally opaque.");
            // When loaded from file baseMap may still be null, so the first change resolves the
            // parent through RefreshChanges and the second check then repaints.
            item.onChanged = (dynamicEntry.onChangedDel) Delegate.Combine(item.onChanged, new dynamicEntry.onChangedDel(delegate {
                if (this.baseMap == null)
                {
                    this.RefreshChanges();
                }
                if (this.baseMap != null)
                {
                    this.baseMap.RepaintBGmapFromRoot();
                }
            }));
            dgc.addCategory("Extra Servers");
            dgc.addStringReadOnly("Url", this.BGserver.urlcode);
        }

        public override string GetTypeName() => 
            s_GetTypeName();

        public override void OnDelete(object sender, EventArgs e)
        {
            base.OnDelete(sender, e);
            this.RefreshChanges();
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        public override void OnTreeNodeChecked(bool newState)
        {
            base.OnTreeNodeChecked(newState);
            this.RefreshChanges();
        }

        /// <summary>
        /// Repaints from the root when the parent is known. Otherwise it only looks for a
        /// background map whose name equals parentName and keeps it, with no repaint on that call;
        /// if several match, the last one wins.
        /// </summary>
        private void RefreshChanges()
        {
            if (this.baseMap != null)
            {
                this.baseMap.RepaintBGmapFromRoot();
            }
            else
            {
                foreach (NMBackgroundMap backgroundMap in GlobalSingleton.DataModel.getSelectables<NMBackgroundMap>())
                {
                    if (backgroundMap.EModel.Name == this.parentName)
                    {
                        this.baseMap = backgroundMap;
                    }
                }
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref this.opacity_pct, "opacity_pct", this.opacity_pct);
            ser.SerializeString(ref this.settingsFile, "settingsFile", this.settingsFile);
            ser.SerializeString(ref this.url, "url", this.url);
            ser.SerializeString(ref this.parentName, "parentName", this.parentName);
            ser.SerializeInt(ref this.serverNumber, "serverNumber", this.serverNumber);
            // The server is rebuilt only after the fields above are read, using the same naming as
            // the constructor.
            if (ser.IsLoading())
            {
                string str1 = Path.Combine(NMBackgroundMap.getBackgroundMapsServerFolder(), this.settingsFile);
                this.BGserver = new WMSserver(str1);
                this.BGserver.name = "Extra server " + (this.serverNumber + 1);
                base.EModel.Name = this.BGserver.name;
                this.BGserver.urlcode = this.url;
            }
        }

        public static string s_GetTypeName() => 
            "CHILDMAP";

        /// <summary>
        /// Success flag set by the worker thread that fetches this server's image for a tile.
        /// </summary>
        public class ImageRequestInfo
        {
            public bool gotImage;
        }
    }
}
