using System.Linq;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project-tree folder of the background maps (NMBackgroundMap), saved under "Maps" with the extension ".bgmap".
    /// </summary>
    public class MapsManager : ProjectTreeManager
    {
        public static string savefolder = "Maps";
        public static string fileExtension = ".bgmap";

        public MapsManager() : base(savefolder) { }

        public static string s_GetTypeName()
        {
            return "Maps";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>The open window choosing the server of a new background map, or null.</summary>
        public System.Windows.Forms.Form BackgroundSelectorForm { get; private set; }

        /// <summary>
        /// Opens a window listing the map servers (NMBackgroundMap.readServerList); the one chosen (double
        /// click or OK) becomes a new background map in this folder.
        /// </summary>
        public void onNewBackgroundMap()
        {
            var servers = NaviModel.Background.NMBackgroundMap.readServerList().Where(o => o.urlcode != null).ToList();
            var form = new System.Windows.Forms.Form { Text = "Select Background Map", Width = 360, Height = 420, StartPosition = System.Windows.Forms.FormStartPosition.CenterParent };
            var list = new System.Windows.Forms.ListBox { Dock = System.Windows.Forms.DockStyle.Fill };
            list.Items.AddRange(servers.Select(o => (object)o.name).ToArray());
            var ok = new System.Windows.Forms.Button { Text = "OK", Dock = System.Windows.Forms.DockStyle.Bottom };
            System.Action choose = () =>
            {
                if (list.SelectedIndex < 0)
                    return;
                var map = new NaviModel.Background.NMBackgroundMap();
                AddChild(map);
                map.selectServer(servers[list.SelectedIndex]);
                form.Close();
            };
            list.DoubleClick += (s, e) => choose();
            ok.Click += (s, e) => choose();
            form.Controls.Add(list);
            form.Controls.Add(ok);
            form.FormClosed += (s, e) => BackgroundSelectorForm = null;
            BackgroundSelectorForm = form;
            form.Show(GlobalSingleton.MF);
        }
    }
}
