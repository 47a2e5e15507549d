/*
 * Extends the menu button with a drop-down part that holds a sequence of sub-items and an
 * assignable container for them. Create mirrors the base factory: it derives the name, text, icon
 * and display style from a WorkspaceFunction and passes the sub-items through.
 */
namespace NaviModel.GUI.Menu
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using static NaviModel.Workspace.Functions;

    public class ESplitMenuButton : EMenuButton
    {
        public ESplitMenuButton(string name, DisplayStyle displayStyle, Bitmap image, Func<Dictionary<string, string>, string> iconFunc,
            bool imageScaling, string text, object tag, Func<Dictionary<string, string>, bool> isCheckedFunc, Func<Dictionary<string, string>, bool> isEnableFunc, Func<Dictionary<string, string>, bool> isVisibleFunc,
            Action<Dictionary<string, string>> onClickAction, Dictionary<string, string> vParameters, IEnumerable<EMenuItem> subItems)
            : base(name, displayStyle, image, iconFunc, imageScaling, text, tag, isCheckedFunc, isEnableFunc,isVisibleFunc, onClickAction,vParameters)
		{
            this.SubItems = subItems;
        }

        public IEnumerable<EMenuItem> SubItems { get; private set; }

        public EMenuContainer SubContainer { get; set; }

        /// <summary>
        /// This hides the base Create. Here the text comes only from the argument or wFun.Text, and
        /// a "text" entry in vParameters is not used.
        /// </summary>
        public static new ESplitMenuButton Create(WorkspaceFunction wFun, Bitmap icon, IEnumerable<EMenuItem> subItems, string text = null, Dictionary<string, string> vParameters = null)
        {
            var name = wFun.Text.Replace(' ', '_');

            var newText = text;
            if (text == null)
            {
                newText = wFun.Text;
            }

            if (icon == null)
            {
                icon = wFun.Icon;
            }

            var onClicked = wFun.Functionality;
            var imageScaling = wFun.ImageScaling;
            var displayStyle = DisplayStyle.Image;
            // With no icon from either source, the button falls back to text-only display, as in
            // the base factory.
            if (icon == null)
            {
                displayStyle = DisplayStyle.Text;
            }

            // The tag is always null, and the sub-items are stored exactly as passed, including
            // null.
            return new ESplitMenuButton(name, displayStyle, icon, wFun.IconFunc, imageScaling, newText, null, wFun.IsChecked, wFun.IsEnabled, wFun.IsVisible, onClicked, vParameters, subItems);
        }
    }
}
