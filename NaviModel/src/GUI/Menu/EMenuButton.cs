/*
 * Represents a clickable menu entry whose checked, enabled and visible state and whose icon are
 * worked out by optional delegates from one parameter dictionary. The constructor stores those
 * delegates together with the static appearance settings. UpdateButtonState later runs the
 * delegates against Parameters and reloads the theme icon only when the icon name changes. It then
 * notifies onUpdateStatus subscribers, and any exception on that path disables the button. Create
 * builds a button from a WorkspaceFunction, falling back to the function's own text and icon.
 */
namespace NaviModel.GUI.Menu
{
    using System;
    using NaviModel.Workspace;
    using System.Collections.Generic;
    using System.Drawing;

    using static NaviModel.Workspace.Functions;

    public class EMenuButton : EMenuItem
    {
        public EMenuButton(string name, DisplayStyle displayStyle, Bitmap image, Func<Dictionary<string, string>, string> iconFunc, bool imageScaling, string text, object tag, Func<Dictionary<string, string>, bool> isCheckedFunc , Func<Dictionary<string, string>, bool> isEnableFunc, Func<Dictionary<string, string>, bool> isVisibleFunc, Action<Dictionary<string, string>> onClickAction, Dictionary<string, string> vParameters)
            : base(name, text)
        {
            this.IconDisplayStyle = displayStyle;
            this.IconScaling = imageScaling;
            this.Image = image;
            this.Tag = tag;
            this.IconFunc = iconFunc;
            this.IsChecked = isCheckedFunc;
            this.IsEnabled = isEnableFunc;
            this.IsVisible = isVisibleFunc;
            this.OnClickEvent = onClickAction;
            this.Parameters = vParameters;

            // A button with a visibility delegate starts hidden, and one with an enable delegate
            // starts disabled, until UpdateButtonState first evaluates them; without a delegate
            // the flag is true and stays true, since UpdateButtonState also reads a null delegate
            // as true.
            if (isVisibleFunc == null)
            {
                this.Visible = true;
            }
            else
            {
                this.Visible = false;
            }

            if (isEnableFunc == null)
            {
                this.Enabled = true;
            }
            else
            {
                this.Enabled = false;
            }
        }

        public delegate void UpdateStatusDelegate();
        public UpdateStatusDelegate onUpdateStatus;

        /// <summary>
        /// Icon name last returned by IconFunc, so the theme icon is looked up only when that name
        /// changes.
        /// </summary>
        private string _lastDynamicIconName;

        public DisplayStyle IconDisplayStyle { get; private set; }

        public bool IconScaling { get; private set; }

        public Bitmap Image { get; private set; }

        public Bitmap DynamicImage { get; private set; }

        public object Tag { get; private set; }

        public Action<Dictionary<string, string>> OnClickEvent { get; private set; }

        public bool Checked { get; set; }

        public bool Enabled { get; set; }

        public bool Visible { get; set; }

        public Dictionary<string, string> Parameters { get; set; }
        public readonly Func<Dictionary<string, string>, string> IconFunc;

        private readonly Func<Dictionary<string, string>, bool> IsChecked;

        private readonly Func<Dictionary<string, string>, bool> IsEnabled;
        
        public readonly Func<Dictionary<string, string>, bool> IsVisible;

        public enum DisplayStyle
        {
            Image,
            ImageAndText,
            Text,
            None,
        }

        public override void UpdateButtonState()
        {
            try
            {
                // Missing delegates give checked false, enabled true and visible true.
                this.Checked = this.IsChecked != null && this.IsChecked(this.Parameters);
                this.Enabled = this.IsEnabled == null || this.IsEnabled(this.Parameters);
                this.Visible = this.IsVisible == null || this.IsVisible(this.Parameters);

                if (this.IconFunc != null)
                {
                    var newDynamicIconName = this.IconFunc(this.Parameters);
                    // Because this cache starts as null, a first result of null leaves
                    // DynamicImage unset.
                    if (newDynamicIconName != _lastDynamicIconName)
                    {
                        _lastDynamicIconName = newDynamicIconName;
                        this.DynamicImage = Functions.GetThemeIcon(_lastDynamicIconName);
                    }
                }

                // Subscribers run only after every state value and the icon have been refreshed,
                // and not at all if anything above threw.
                this.onUpdateStatus?.Invoke();
            }
            catch (Exception)
            {
                // An exception from any delegate, the icon lookup or a subscriber only disables
                // the button; values assigned before the throw keep their new state.
                this.Enabled = false;
            }
        }

        public static EMenuButton Create(WorkspaceFunction wFun, Bitmap icon = null, string text = null, Dictionary<string, string> vParameters = null)
        {
            // Spaces become underscores, so a function text of "Open File" gives the name
            // "Open_File".
            var name = wFun.Text.Replace(' ', '_');

            string strNewText = null;
            // When vParameters is null, the result is a null bool? and GetValueOrDefault yields
            // false. The text is therefore a "text" entry in vParameters, else the text argument,
            // else wFun.Text.
            var resultReplaceName = vParameters?.TryGetValue("text", out strNewText);
            text = resultReplaceName.GetValueOrDefault() ? strNewText : text ?? wFun.Text;

            if (icon == null)
            {
                icon = wFun.Icon;
            }

            var onClicked = wFun.Functionality;
            var imageScaling = wFun.ImageScaling;
            var displayStyle = DisplayStyle.Image;
            // With neither an argument icon nor a function icon, the button shows text only.
            if (icon == null)
            {
                displayStyle = DisplayStyle.Text;
            }

            // The tag is always null for buttons made here.
            return new EMenuButton(name, displayStyle, icon, wFun.IconFunc, imageScaling, text, null, wFun.IsChecked, wFun.IsEnabled, wFun.IsVisible, onClicked,vParameters);
        }
    }
}
