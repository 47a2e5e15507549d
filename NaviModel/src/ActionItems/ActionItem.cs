/*
 * Represents one clickable menu entry: a name, a main click handler and an optional extra one,
 * plus display state (visible, enabled, checked, shortcut, icon). Constructors that take a
 * required feature hide the entry at creation when DataModel.CheckProgramFeature rejects that
 * feature. After construction, the display state changes only through the fluent Set methods, and
 * each of them raises PropertyChanged so bound views refresh. Icons are resolved by name through a
 * chain of fallback sources, from the install folder down to the current theme.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Controls;
using Alvetro.Utils;
using static NaviModel.DataModel;
using Image = System.Windows.Controls.Image;

namespace NaviModel.ActionItems
{    
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class ActionItem : IActionItem, INotifyPropertyChanged
    {
        public String Name { get; }
        /// <summary>
        /// The click handlers stay publicly settable and take no part in equality or hashing.
        /// </summary>
        public Action OnClick { get; set; }
        public Action OnClickExtra { get; set; }
        /// <summary>
        /// The two-argument constructor leaves this at the enum's default value and skips the
        /// feature check.
        /// </summary>
        public programFeatures RequiredFeature { get; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        /// <summary>
        /// Stays null until SetChecked is first called; no member sets it back to null.
        /// </summary>
        public bool? IsChecked { get; private set; } = null;
        public string Shortcut { get; private set; } = null;
        public string Icon { get; private set; } = null;
        
        /// <summary>
        /// Creates a visible entry without any feature check.
        /// </summary>
        public ActionItem(string name, Action action)
        {
            this.Name = name;
            this.OnClick = action;
        }

        public ActionItem(string name, programFeatures requiredFeature, Action action)
        {
            this.Name = name;
            this.RequiredFeature = requiredFeature;
            // The feature is checked only here at construction; any later change of visibility
            // comes only from SetVisible.
            if (!DataModel.CheckProgramFeature(false, requiredFeature))
                IsVisible = false;

            this.OnClick = action;
            
        }
        public ActionItem(string name, programFeatures requiredFeature, Action action, string icon)
        {
            this.Name = name;
            this.RequiredFeature = requiredFeature;
            if (!DataModel.CheckProgramFeature(false, requiredFeature))
                IsVisible = false;

            this.OnClick = action;
            Icon = icon;
        }
        public ActionItem(string name, programFeatures requiredFeature, Action action, Action actionExtra, string icon)
        {
            this.Name = name;
            this.RequiredFeature = requiredFeature;
            if (!DataModel.CheckProgramFeature(false, requiredFeature))
                IsVisible = false;

            this.OnClick = action;
            this.OnClickExtra = actionExtra;
            Icon = icon;

        }
        public ActionItem(string name, programFeatures requiredFeature, string shortcut, Action action)
        {
            this.Name = name;
            this.RequiredFeature = requiredFeature;
            if (!DataModel.CheckProgramFeature(false, requiredFeature))
                IsVisible = false;

            this.OnClick = action;
            this.Shortcut = shortcut;
        }
        /// <summary>
        /// Shortcut and icon come before the action here, unlike the order in the other
        /// constructors.
        /// </summary>
        public ActionItem(string name, programFeatures requiredFeature, string shortcut, string icon, Action action)
        {
            this.Name = name;
            this.RequiredFeature = requiredFeature;
            if (!DataModel.CheckProgramFeature(false, requiredFeature))
                IsVisible = false;

            this.OnClick = action;
            this.Shortcut = shortcut;
            Icon = icon;
        }
        /// <summary>
        /// Each setter names its property explicitly, because the caller-name default of
        /// OnPropertyChanged would otherwise report the method name, such as SetVisible, which
        /// bindings would not match.
        /// </summary>
        public ActionItem SetVisible(bool isVisible)
        {
            this.IsVisible = isVisible;
            OnPropertyChanged("IsVisible");
            return this;
        }

        public ActionItem SetEnabled(bool isEnabled)
        {
            this.IsEnabled = isEnabled;
            OnPropertyChanged("IsEnabled");
            return this;
        }

        public ActionItem SetShortcut(string shortcut)
        {
            this.Shortcut = shortcut;
            OnPropertyChanged("Shortcut");
            return this;
        }

        public ActionItem SetIcon(string iconName)
        {
            Icon = iconName;
            OnPropertyChanged("Icon");
            return this;
        }

        public ActionItem SetChecked(bool isChecked)
        {
            IsChecked = isChecked;
            OnPropertyChanged("IsChecked");
            return this;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares display state only; RequiredFeature and both click handlers are ignored, so two
        /// entries with different actions but equal text and state count as equal.
        /// </summary>
        protected bool Equals(ActionItem other)
        {
            return Name == other.Name && IsVisible == other.IsVisible && IsEnabled == other.IsEnabled && IsChecked == other.IsChecked && Shortcut == other.Shortcut && Icon == other.Icon;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so an instance of a subclass never equals a plain
            // ActionItem.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ActionItem)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the same fields that Equals compares, multiplying by 397 before each xor so
            // that field order affects the result; a null IsChecked contributes 0, and null
            // strings are hashed as empty ones.
            int hashCode = Name != null ? Name.GetHashCode() : "".GetHashCode();
            hashCode = (hashCode * 397) ^ IsVisible.GetHashCode();
            hashCode = (hashCode * 397) ^ IsEnabled.GetHashCode();
            hashCode = (hashCode * 397) ^ IsChecked.GetHashCode();
            hashCode = (hashCode * 397) ^ (Shortcut != null ? Shortcut.GetHashCode() : "".GetHashCode());
            hashCode = (hashCode * 397) ^ (Icon != null ? Icon.GetHashCode() : "".GetHashCode());
            return hashCode;
        }

        /// <summary>
        /// Returns icon as image or NULL if icon does not exist
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public Image GetIconImage(int size)
        {
            // Wraps the bitmap in a WPF Image after conversion by ConvertBitmap; when no icon is
            // found the result is null rather than an empty Image.
            Image icon = null;
            var iconBitmap = GetIconBitmap(size);
            if (iconBitmap != null)
            {
                icon = new Image()
                {
                    Source = iconBitmap.ConvertBitmap()
                };
            }
            return icon;
        }
        

        public Bitmap GetIconBitmap(int size)
        {
            return IconBitmap(size, Icon);
        }
        

        /// <summary>
        /// Returns icon or NULL if icon does not exist
        /// </summary>
        /// <param name="size"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static Bitmap IconBitmap(int size, string icon)
        {
            // A missing icon name skips every lookup.
            if (icon == null)
            {

                return null;
            }
            Bitmap bitmap = null;
            
            
            // Lookup order: a file in the install icon folder, then an Icon resource of that name,
            // then EUtil.getIconImage, then the current theme's bitmap. Only the last step
            // receives size; the others return whatever size their source holds.
            string path=Alvetro.Utils.EUtil.GetIconPathFromInstallIconFolder(icon);
            if(File.Exists(path))
            {
                bitmap = new System.Drawing.Bitmap(path);

            }
            else
            {
                // The resource is used only if it is a System.Drawing.Icon; a resource of any
                // other type becomes null through the as cast, and the lookup falls through to the
                // next source.
                Icon icon2 = Alvetro.Utils.Properties.Resources.ResourceManager.GetObject(icon) as System.Drawing.Icon;


                if (icon2 != null)
                {
                    bitmap = icon2.ToBitmap();
                }
                else
                {
                    bitmap = Alvetro.Utils.EUtil.getIconImage(icon);

                    if (bitmap == null)
                    {
                        // This is the final fallback; its result, possibly null, is returned
                        // unchanged.
                        bitmap = ThemeManager.current.GetThemeBitmap(icon, size);
                    }
                }
            }
            return bitmap;
        }
    }
}
