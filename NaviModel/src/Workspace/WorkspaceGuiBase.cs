/*
 * Builds the menu model for the workspace GUI from the workspace XML document. CreateGui treats
 * each child of the root as one top-level menu, and GetItem walks each menu's elements
 * recursively. An element with children becomes a container or split button, and a leaf becomes a
 * button, separator, dynamic container or an entry from SpecialItems. Element names are looked up
 * in Functions to find the workspace function, while attributes supply text, icon and extra
 * parameters, with icons resolved in one fixed order through GetIcon.
 */
using NaviModel.GUI.Menu;
using static NaviModel.Workspace.Functions;
using NaviModel.GUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NaviModel.Workspace
{
    public abstract class WorkspaceGuiBase : WorkspaceXML
    {
        /// <summary>
        /// Prebuilt items keyed by element name. A leaf element whose name is here is returned as
        /// is, before any function lookup, so one instance can appear in several menus.
        /// </summary>
        internal readonly Dictionary<string, EMenuItem> SpecialItems = new Dictionary<string, EMenuItem>();

        public virtual List<EMenuContainer> CreateGui()
        {
            var root = GetXmlData();

            var guiItems = new List<EMenuContainer>();
            // A missing file yields a null root and a root with another tag is ignored, so both
            // give an empty menu list rather than an error.
            if (root == null || root.Name.ToString() != GetXMLTag())
            {
                return guiItems;
            }

            //Extract Menus
            foreach (var menuElement in root.Elements())
            {
                // Elements that resolve to no item, such as unknown names, come back null and are
                // dropped here.
                var childItems = menuElement.Elements().Select(GetItem).Where(x => x != null).ToList();
                childItems = ExpandSplitButtons(childItems);
                // Menus with no resolvable items are left out. The decoded element name is passed
                // as both of the first two arguments, so "File_Menu" shows as "File Menu".
                if (childItems.Any())
                {
                    var menu = new EMenuContainer(GetStringFromXml(menuElement.Name.ToString()), GetStringFromXml(menuElement.Name.ToString()), childItems);
                    guiItems.Add(menu);
                }
            }

            return guiItems;
        }

        /// <summary>
        /// Flattens split buttons at this level only: each becomes two sibling entries, the button
        /// followed by its SubContainer, and other items keep their position.
        /// </summary>
        private List<EMenuItem> ExpandSplitButtons(List<EMenuItem> list)
        {
            var retList = new List<EMenuItem>();
            foreach (var child in list)
            {
                if (child is ESplitMenuButton)
                {
                    retList.Add(child as EMenuButton);
                    retList.Add((child as ESplitMenuButton).SubContainer);
                }
                else
                {
                    retList.Add(child);
                }
            }

            return retList;
        }

        /// <summary>
        /// With children, the children are built first. If the element names a function that yields
        /// a split button, a split button without a click handler becomes a plain container reusing
        /// its image, icon function and visibility, and one with a handler keeps the children in
        /// SubContainer. Any other element with children becomes a plain container whose icon comes
        /// from its attributes or name. A leaf is taken from SpecialItems, else built from its
        /// function, else null.
        /// </summary>
        EMenuItem GetItem(XElement element)
        {
            var name = element.Name.ToString();
            var attribute = element.Attributes().ToList();
            var childItems = new List<EMenuItem>();
            if (element.HasElements)
            {
                childItems = element.Elements().Select(GetItem).Where(x => x != null).ToList();

                var fun = Functions.GetFunction(name);

                if (fun != null)
                {
                    if (GetItemFromFunction(fun, attribute, childItems) is ESplitMenuButton splitMenu)
                    {
                        if (splitMenu.OnClickEvent == null)
                        {
                            return new EMenuContainer(element.Name.ToString(), GetStringFromXml(element.Name.ToString()), childItems,splitMenu.Image, splitMenu.IconFunc, splitMenu.IsVisible, null);
                        }
                   
                        splitMenu.SubContainer = new EMenuContainer(element.Name.ToString(), GetStringFromXml(element.Name.ToString()), childItems);
                        return splitMenu;
                    }
                    
                }
                    
                return new EMenuContainer(element.Name.ToString(), GetStringFromXml(element.Name.ToString()), childItems,GetIcon(null,attribute.ToList(),element.Name.ToString()));
            }

            if (SpecialItems.ContainsKey(name))
            {
                return SpecialItems[name];
            }

            var fun1 = Functions.GetFunction(name);
            var item = GetItemFromFunction(fun1, attribute);
            if (item != null)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// A null function gives null so unknown names drop out. Passing childItems, even an empty
        /// list, makes a split button instead of a plain button. Separators take nothing from the
        /// element, and dynamic containers use the attributes only for their icon.
        /// </summary>
        EMenuItem GetItemFromFunction(WorkspaceFunction fun, IList<XAttribute> attribute = null, IEnumerable<EMenuItem> childItems = null)
        {
            if (fun == null) return null;
            if (fun is WorkSpaceSeparator)
            {
                return NaviModel.GUI.Menu.EMenuSeparator.Create();
            }
            if (fun is WorkSpaceContainer)
            {
                return GetMenuContainer(fun as WorkSpaceContainer, attribute);
            }

            var action = GetIcon(fun, attribute);
            var text = GetTextFromAttributes(attribute);

            var parameterDictionary = GetParametersFromAttributes(attribute);

            if (childItems != null)
            {
               return ESplitMenuButton.Create(fun, action, childItems, text, parameterDictionary);
            }
            return NaviModel.GUI.Menu.EMenuButton.Create(fun, action, text, parameterDictionary);
        }

        /// <summary>
        /// The attribute name is matched case-insensitively, the last match wins, and null means no
        /// text was given.
        /// </summary>
        string GetTextFromAttributes(IEnumerable<XAttribute> attribute)
        {
            string text = null;
            if (attribute != null)
            {
                foreach (var atr in attribute)
                {
                    if (atr.Name.ToString().ToLower().Equals("text"))
                    {
                        text = atr.Value;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Every attribute except icon (any case) is passed on keyed by local name, so icon="a.png"
        /// param="3" gives {param: "3"}. Null input gives null, not an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetParametersFromAttributes(
            IEnumerable<XAttribute> attribute)
        {
            if (attribute == null)
            {
                return null;
            }
            return attribute
                .Where(y => !y.Name.LocalName.Equals("icon", StringComparison.InvariantCultureIgnoreCase))
                .ToDictionary(x => x.Name.LocalName,
                    x => x.Value);
        }
        
        /// <summary>
        /// Tries an icon attribute, then an image looked up by name at 32x32, then the function's
        /// Icon, then a theme icon named by IconFunc applied to the attribute parameters. The first
        /// non-null result wins, and null means none was found.
        /// </summary>
        public static Bitmap GetIcon(WorkspaceFunction fun, IList<XAttribute> attribute, String name = null)
        {
            var action = GetIconFromAttributes(attribute) ??
                Alvetro.Utils.EUtil.getIconImage(name, new Size(32, 32));
            if (action == null && fun != null)
            {
                action = fun.Icon;
                if (action == null && fun.IconFunc != null)
                {
                    action = Functions.GetThemeIcon(fun.IconFunc.Invoke(GetParametersFromAttributes(attribute)));
                }
            }

            return action;
        }

        /// <summary>
        /// The container gets a factory instead of a fixed list: each call asks GetSubItemsFunc for
        /// fresh functions and builds them without attributes, so those items use default text and
        /// icons. UpdateItems is passed by reference, so the constructor receives the field itself.
        /// </summary>
        private EMenuContainer GetMenuContainer(WorkSpaceContainer fun, IList<XAttribute> attribute)
        {
            var icon = GetIcon(fun, attribute);

            var cont = new EMenuContainer(GetXmlString(fun.Text), fun.Text,
                () => fun.GetSubItemsFunc.Invoke().Select(x => GetItemFromFunction(x)).ToList(),
                ref fun.UpdateItems, icon, fun.IsEnabled);
            return cont;
        }

        /// <summary>
        /// A value is tried as a path, then relative to the current workspace folder, with each
        /// file found scaled to 32x32. If neither exists, it is used as a theme icon name. With
        /// several icon attributes, a later one replaces an earlier result only when its file is
        /// found.
        /// </summary>
        protected static Bitmap GetIconFromAttributes(IEnumerable<XAttribute> attribute)
        {
            Bitmap action = null;
            if (attribute != null)
            {
                foreach (var atr in attribute)
                {
                    if (atr.Name.ToString().ToLower().Equals("icon"))
                    {
                        var value = atr.Value;
                        if (File.Exists(value))
                        {
                            action = Alvetro.Utils.EUtil.resizeImage(new Bitmap(atr.Value), 32, 32);
                        }
                        else
                        {
                            var newPath = Path.Combine(GlobalSingleton.CurrentWorkspace.Folder.FullName, value);
                            if (File.Exists(newPath))
                            {
                                action = Alvetro.Utils.EUtil.resizeImage(new Bitmap(newPath), 32, 32);
                            }
                        }

                        if (action == null)
                        {
                            var b = Functions.GetThemeIcon(value);
                            if (b != null)
                            {
                                action = b;
                            }
                        }
                    }
                }
            }
            return action;
        }
    }
}
