/*
 * Keeps show/hide flags for context items, keyed by a type name and an item name, in the ShowList
 * storage. Every pair passed to Filter or AddXMLData is also recorded in a per-type tree.
 * WriteXMLFilter can then export a complete list, writing items without a stored flag as shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Alvetro.Utils;

namespace NaviModel.Workspace
{
    public class ContextShowList : ShowList
    {
        /// <summary>
        /// Maps each type name to its item names in GetXmlString form; used only for export.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _TreeStructur = new Dictionary<string, HashSet<string>>();

        public override string GetXMLTag() => "ContextShowListXML"; 

        public override string GetFileName() => "ContextShowList.xml";

        public override string GetDefault()
        {
            return string.Format("<{0} version='1.0' date='{1:yyyy-MM-dd}' time='{1:HH:mm:ss}'>\r\n</{0}>", GetXMLTag(), System.DateTime.Now);
        }

        /// <summary>
        /// A null or empty item name maps to the empty key, so all such items share one flag.
        /// LoadData runs before the key is built.
        /// </summary>
        private string GetContextKey(string typeName, string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                return string.Empty;
            }

            LoadData();
            return GetXMLKey(typeName, itemName);
        }

        /// <summary>
        /// Adds the flag for the pair, or overwrites it if one is already stored.
        /// </summary>
        public void SetFilter(string typeName, string itemName, bool value)
        {
            var key = GetContextKey(typeName, itemName);
            if (_ShowList.ContainsKey(key))
            {
                _ShowList[key] = value;
            }
            else
            {
                _ShowList.Add(key, value);
            }
        }

        public void WriteXMLFilter(string sFile)
        {
            XElement xList = new XElement(GetXMLTag());

            foreach (var typeName in _TreeStructur.Keys)
            {
                var xtypes = new XElement(GetXmlString(typeName));
                // Empty item names are left out because an XML element cannot have an empty name.
                var itemNameList = _TreeStructur[typeName].ToList().Distinct().Where(x => !string.IsNullOrEmpty(x)).ToList();
                foreach (var itemName in itemNameList)
                {
                    var key = GetKey(typeName, itemName);
                    var value = true;
                    if (_ShowList.ContainsKey(key))
                    {
                        value = _ShowList[key];
                    }

                    var xItem = new XElement(itemName);
                    xItem.SetAttributeValue("Show", value);
                    xtypes.Add(xItem);
                }
                xList.Add(xtypes);
            }
            EUtil.WriteXml(sFile, xList);
        }

        /// <summary>
        /// Only records the pair in the tree; value is not used here.
        /// </summary>
        public override void AddXMLData(string type, string name, bool value)
        {
            AddToTree(type, name);
        }

        /// <summary>
        /// Items with no stored flag are shown by default, and the queried pair is recorded for
        /// export.
        /// </summary>
        public bool Filter(string typeName, string itemName)
        {
            var key = GetContextKey(typeName, itemName);
            var show = true;
            if (_ShowList.ContainsKey(key))
            {
                show = _ShowList[key];
            }
            AddToTree(typeName, itemName);
            return show;
        }

        private void AddToTree(string typeName, string itemName)
        {
            if (!_TreeStructur.ContainsKey(typeName))
            {
                _TreeStructur.Add(typeName, new HashSet<string>());
            }
            var itemStr = GetXmlString(itemName);
            if (!_TreeStructur[typeName].Contains(itemStr))
            {
                _TreeStructur[typeName].Add(itemStr);
            }
        }
    }
}
