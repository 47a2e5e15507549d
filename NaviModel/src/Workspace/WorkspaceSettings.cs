/*
 * Reads the workspace settings file into a flat, case-insensitive key-value table and offers typed
 * lookups with defaults. Init clears the table and reloads it. Each element under the root is
 * recorded under its lowercased name with its attribute value, recursing into child elements.
 * ActionList then applies a fixed set of settings through WorkspaceAction objects, which read
 * their values through the current workspace and invoke a bool or string handler.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Alvetro.Utils;
using NaviModel.OnlineConnection;

namespace NaviModel.Workspace
{
    public class WorkspaceSettings : WorkspaceXML
    {
        public override string GetDefault()
        {
            // Template written when the file is missing. The root's version, date and time
            // attributes are not read back, since loading only visits elements under the root.
            var DefaultTxt = string.Format("<{0} version='1.0' date='{1:yyyy-MM-dd}' time='{1:HH:mm:ss}'>\r\n" +
                                           " <ZCONVENTION Value=\"DOWN\" />\r\n" +
                                           " <DEFAULTSHOWGEODESY Value=\"FALSE\" />\r\n" +
                                           "</{0}>", GetXMLTag(), System.DateTime.Now);
            return DefaultTxt;
        }

        public override string GetXMLTag()
        {
            return "Settings";
        }

        public override string GetFileName()
        {
            return "Settings.xml";
        }

        /// <summary>
        /// Only a stored "true", in any case, gives true. Any other stored value, such as "1" or
        /// "yes", gives false, not the default.
        /// </summary>
        public bool GetValue(string key, bool defaultAnswer)
        {
            var k = key.ToLower();
            if (_ShowList.ContainsKey(k))
            {
                return _ShowList[k].ToLower().Equals("true");
            }

            return defaultAnswer;
        }

        /// <summary>
        /// Parsing uses invariant culture with NumberStyles.Any, so "1,000" gives 1000 and "12.0"
        /// gives 12. A value of "12.5" or a missing key returns the default.
        /// </summary>
        public int GetValue(string key, int defaultAnswer)
        {
            var k = key.ToLower();
            if (_ShowList.ContainsKey(k) && int.TryParse(_ShowList[k], NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }

            return defaultAnswer;
        }

        public string GetValue(string key, string defaultAnswer)
        {
            var k = key.ToLower();

            if (_ShowList.ContainsKey(k))
            {
                return _ShowList[k];
            }

            return defaultAnswer;
        }

        public void LoadSettings()
        {
            var root = GetXmlData();

            if (root == null || root.Name.ToString() != GetXMLTag())
            {
                return;
            }

            foreach (var element in root.Elements())
            {
                AddData(element);
            }
        }

        public override void Init()
        {
            _ShowList.Clear();
            LoadSettings();
        }

        /// <summary>
        /// Keys are the bare element name, lowercased, at any depth, and the value is each
        /// attribute's value whatever the attribute is called. Dictionary.Add throws on a repeated
        /// key, so each name may appear once and carry a single attribute.
        /// </summary>
        void AddData(XElement node)
        {
            foreach (var attribute in node.Attributes())
            {
                _ShowList.Add(node.Name.ToString().ToLower(), attribute.Value);
            }
            foreach (var element in node.Elements())
            {
                AddData(element);
            }
        }

        private readonly Dictionary<string, string> _ShowList = new Dictionary<string, string>();

        public static class ActionList
        {
            /// <summary>
            /// Runs the handlers in list order against the current workspace's settings.
            /// </summary>
            public static void ExecuteActionSettings()
            {
                foreach (var workspaceAction in WorkspaceActions)
                {
                    workspaceAction.Execute();
                }
            }

            private static void OnDefaultShowGeodesySetup(bool value)
            {
                Recent.doKeyExist("GeodesyInTitle");
            }

            private static void OnZConversionSetup(string value)
            {
            }

            /// <summary>
            /// Connects only when the setting is true. The host is read from Recent under
            /// NAVIPACCONNECTION and falls back to 127.0.0.1.
            /// </summary>
            private static void OnNaviPacConnectionSetup(bool connect)
            {
                if (connect)
                {
                    GlobalSingleton.DataModel.onConnectToNaviPac(Recent.getString("NAVIPACCONNECTION", "127.0.0.1"),
                        4884);
                }
            }

            private static void OnNaviScanConnectionSetup(bool connect)
            {
                if (connect)
                {
                    NMOnlineConnection.AddLocalNaviScanConnection();
                }
            }

            /// <summary>
            /// Method groups pick the constructor by signature. OnZConversionSetup takes a string,
            /// so it gets a string value, while the others get bool values.
            /// </summary>
            private static List<WorkspaceAction> WorkspaceActions = new List<WorkspaceAction>()
            {
                new WorkspaceAction("ZCONVENTION", OnZConversionSetup),
                new WorkspaceAction("NAVIPACCONNECTION", OnNaviPacConnectionSetup),
                new WorkspaceAction("NAVISCANCONNECTION", OnNaviScanConnectionSetup),
                new WorkspaceAction("DEFAULTSHOWGEODESY", OnDefaultShowGeodesySetup),
            };
        }

        /// <summary>
        /// Holds a setting key and one handler, and the constructor used decides which delegate is
        /// set.
        /// </summary>
        internal class WorkspaceAction
        {
            private string _key;
            private System.Action<bool> _actionBool;
            private System.Action<string> _actionString;

            public WorkspaceAction(string key, System.Action<bool> action)
            {
                _key = key;
                _actionBool = action;
            }

            public WorkspaceAction(string key, System.Action<string> action)
            {
                _key = key;
                _actionString = action;
            }

            /// <summary>
            /// Reads the key with default false for a bool handler or an empty string for a string
            /// handler, then invokes that handler.
            /// </summary>
            public void Execute()
            {
                if (_actionBool != null)
                {
                    var enabled = GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting(_key,
                        false);
                    _actionBool.Invoke(enabled);
                }

                if (_actionString != null)
                {
                    var text = GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting(_key,
                        string.Empty);
                    _actionString.Invoke(text);
                }
            }
        }
    }
}
