/*
 * Menu-building contract: each add overload puts one item into a menu, addMenu opens a submenu,
 * and the Action<ActionEater> overload takes a callback that is handed an ActionEater to add items
 * into.
 */
using System;

namespace NaviModel
{
    public interface ActionEater
    {
        /// <summary>
        /// Returns an ActionEater, so calls can be chained.
        /// </summary>
        ActionEater add(string text, Action action, bool enabled = true, bool ischecked = false, string shortcut = null);
        ActionEater addMenu(string text);
        void add(string text, Action<ActionEater> getItems);
        void addSeparator();
    }
}
