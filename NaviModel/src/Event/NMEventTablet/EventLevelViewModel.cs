/*
 * Holds the display and creation settings for one event type's tablet button, and turns a click or
 * a keyboard shortcut into event creation on that type. The constructor copies the type's settings
 * into this object's own fields. OnTimer, which runs repeatedly, does three things: it finds the
 * type again by its stored GUID when the reference is empty, keeps that GUID in step with the type
 * it finds, and raises PropertyChanged for the bound properties when their combined hash changes.
 * Serialize saves and restores the copied settings, and converts an older enum-based create mode
 * into the string form. The property grid and the context menu let the user change the icon, size,
 * font size, placement options and shortcut.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.WPF;
using NaviModel.ProjectTree;
using PhotogrammetryUtils;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using WMouseButtons = System.Windows.Forms.MouseButtons;
using WMouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace NaviModel.Event.NMEventTablet
{
    public class EventLevelViewModel : ENMSelectable, INotifyPropertyChanged
    {
        private Color _color;
        private string _image;
        private int _width;
        private int _height;
        /// <summary>
        /// Kept next to the reference so that OnTimer can look the type up again when the reference
        /// does not resolve, for example after loading.
        /// </summary>
        private Guid eventTypeGuid;

        public EventType eventType
        {
            get { return eventTypeRef.Target; }
        }

        private NMReference<EventType> eventTypeRef = new NMReference<EventType>();

        public ButtonTagData.EventingStandardMode EventingStandardMode;

        public string CreateAtModeAfterCreation;

        public EventType.MouseMode ShapeMouseMode;

        public ButtonTagData.SnapToEnum SnapToAfterCreation;

        private double _fontSize = 16;

        public Shortcut ShortcutKey;

        /// <summary>
        /// Leaves OnClickCommand null and sets no target. OnTimer creates the command, and
        /// Serialize fills the fields when loading.
        /// </summary>
        public EventLevelViewModel()
        {
        }

        public EventLevelViewModel(EventType et)
        {
            // A null type leaves every field at its default and no command is created here. The
            // first OnTimer call creates it.
            if (et == null)
                return;

            eventTypeRef.Target = et;
            // Name is copied, not linked. Renaming the type later does not rename this button.
            EModel.Name = eventType.EModel.Name;
            _image = eventType.ButtonImageInBase64;
            _color = eventType.m_EventGui.SymbolColor;
            _width = eventType.ButtonSettingsForTablet.Width;
            _height = eventType.ButtonSettingsForTablet.Height;
            eventTypeGuid = eventType.GUID;
            EventingStandardMode = eventType.EventingStandardMode;
            CreateAtModeAfterCreation = eventType.CreateAtModeAfterCreation;
            ShapeMouseMode = eventType.ShapeMouseMode;
            SnapToAfterCreation = eventType.SnapToAfterCreation;
            ShortcutKey = eventType.ShortcutKey;

            OnClickCommand = new RelayCommand(OnClickHandler);
        }

        public string Name { get { return EModel.Name; } }

        /// <summary>
        /// The stored System.Drawing colour is converted to a WPF colour each time this is read.
        /// </summary>
        public System.Windows.Media.Color Color { get { return Anchor.GetMediaColorFromDrawingColor(_color); } }

        public double ButtonFontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                // The setter raises no PropertyChanged. A new value reaches the UI only when
                // OnTimer sees a changed hash.
                _fontSize = value;
            }
        }

        public string Image { get { return _image; } }

        /// <summary>
        /// Hides the base member and exposes it read-only for binding.
        /// </summary>
        new public bool Visible => this.m_bVisible;

        public ICommand OnClickCommand { get; set; }

        private void OnClickHandler()
        {
            // With no resolved type, a click or shortcut does nothing.
            eventType?.CreateEvent(this);
        }

        public int Width { get { return _width; } }

        public int Height { get { return _height; } }

        public bool IsEventButtonEnabled
        {
            // This is the only display value read live from the type. It is false while the type
            // is unresolved.
            get { return eventType?.IsEventButtonEnabled ?? false; }
        }

        public override bool OnTimer(int ticks)
        {
            if (OnClickCommand == null)
                OnClickCommand = new RelayCommand(OnClickHandler);

            if (eventType == null && !eventTypeGuid.Equals(Guid.Empty))
            {
                // If the event manager is missing or no type has the GUID, the target stays null
                // and the lookup runs again on the next tick.
                eventTypeRef.Target = GlobalSingleton.DataModel.GetEventManager(false)?.getSelectables<EventType>().FirstOrDefault(o => o.GUID.Equals(eventTypeGuid));
            }

            var thisDirtyList = DirtyCheck.getList(this);
            // When the resolved type changes, the stored GUID follows it. If the target is not
            // resolved, the stored GUID is kept so the lookup above can retry.
            if (thisDirtyList.begin("eventLevelViewModel").add(eventType?.GUID.GetHashCode()).isDirty())
            {
                eventTypeGuid = eventType?.GUID ?? eventTypeGuid;
            }

            // All eight bound values go into one hash. A change to any one of them raises
            // notifications for all eight.
            Hash hash = new Hash();
            hash.add(Visible);
            hash.add(Name);
            hash.add(Image);
            hash.add(Width);
            hash.add(Height);
            hash.add(Color.GetHashCode());
            hash.add(ButtonFontSize);
            hash.add(IsEventButtonEnabled);

            if (thisDirtyList.begin("eventLevelViewModelProperties").add(hash.val).isDirty())
            {
                // While no type is resolved, a changed hash is still recorded but nothing is
                // raised.
                if (eventType != null)
                {
                    OnPropertyChanged(nameof(Visible));
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(Image));
                    OnPropertyChanged(nameof(Width));
                    OnPropertyChanged(nameof(Height));
                    OnPropertyChanged(nameof(Color));
                    OnPropertyChanged(nameof(ButtonFontSize));
                    OnPropertyChanged(nameof(IsEventButtonEnabled));
                }
            }

            return base.OnTimer(ticks);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The CallerMemberName default goes unused in this class, because each call passes nameof
        /// explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            GetDynamicGridForPlacement(dgc);
        }

        private void GetDynamicGridForPlacement(dynamicGridContent dgc)
        {
            dgc.addTextButton("Icon", () => "", OnClickNewIcon);
            dgc.addTextButton("Size", () => $"{_width}, {_height}", SetButtonSize);
            // Binds through the field name, so the grid edits _fontSize directly and bypasses the
            // ButtonFontSize setter.
            dgc.addDouble("Font Size", nameof(_fontSize));

            dgc.addCategory("Placement");

            dgc.addTextButton("Create at", () => CreateAtModeAfterCreation, OnClickChangeCreateEventAtMode,
                "Where to create the event");

            dgc.addEnum("Snap to ", nameof(SnapToAfterCreation), "What to snap to when event is created");
            dgc.addEnum("Event Shape ", nameof(ShapeMouseMode), "What shape the event will use");
            dgc.addEnum("Eventing Mode", nameof(EventingStandardMode), "Eventing mode");

            dgc.addTextButton("Shortcut", () => ShortcutKey.ToString(), () =>
            {
                // Only Shortcut values not already used in the application's shortcut settings are
                // offered. The chosen index points into this filtered list.
                var shortCuts =
                    Enum.GetValues(typeof(Shortcut)).OfType<Shortcut>().Where(o =>
                        !GlobalSingleton.NaviModelOptions.GetShortcutSettings().ShortCuts.Select(si => si.keys)
                            .Contains(o)).ToList();

                var towrite = shortCuts.Select(o => new List<string> { o.ToString() }).ToList();

                var index = EUtil.listSelect(new List<string> { "shortcut" }, towrite, "Select Shortcut");

                // A negative index, such as when the dialog is cancelled, leaves the shortcut
                // unchanged.
                if (index >= 0)
                    SetShortcut(shortCuts.ToList()[index]);



            }, "Keyboard Shortcut used to create events");
        }

        private void OnClickNewIcon()
        {
            // When an icon exists, the answers map as 0 = remove, 1 = go on to pick a file, 2 =
            // cancel. With no icon, the file dialog opens straight away.
            if (string.IsNullOrEmpty(Image) == false)
            {
                var res = EMessageBox.Show("Change Icon", "Icon", "Remove Icon?|Change Icon|Cancel");
                if (res == 0)
                {
                    _image = "";
                    return;
                }
                if (res == 2)
                    return;
            }

            var filePath = EFile.openFileDialog("Bitmap(*.bmp)|*.bmp", EventManager.GetFolderPath(true), @"Button Icon");
            if (string.IsNullOrEmpty(filePath)) return;
            var bit = new System.Drawing.Bitmap(filePath);
            // The bitmap is stored as a base64 string. The Image change reaches the UI on the next
            // OnTimer hash check.
            _image = EventType.ImageToBase64(bit);
        }

        private void OnClickChangeCreateEventAtMode()
        {
            CreateAtModeAfterCreation = ButtonTagData.CreateAtModes.GetCreateAtModeFromUser(CreateAtModeAfterCreation);
        }

        /// <summary>
        /// The same method both reads and writes, and each default applies when its key is absent
        /// on load.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(eventTypeRef, "eventType");
            ser.SerializeGuid(ref eventTypeGuid, "EventTypeGuid", Guid.Empty);

            ser.SerializeInt(ref _width, "Width", 120);
            ser.SerializeInt(ref _height, "Height", 60);

            ser.SerializeString(ref _image, "Image64", "");
            ser.SerializeColor(ref _color, "Color", System.Drawing.Color.CornflowerBlue);

            ser.SerializeDouble(ref _fontSize, "FontSize", 16);

            ser.SerializeEnum(ref SnapToAfterCreation, "SnapTo", ButtonTagData.SnapToEnum.NoSnap);

            // The legacy "Mode" enum is read only while loading. It is turned into its description
            // and then used as the default for "CreateMode". Newer data therefore overrides it,
            // older data keeps the converted value, and saving writes only "CreateMode".
            if (ser.IsLoading())
            {
                //backwards compatibility.
                var modes = ButtonTagData.CreateAtModes.Modes.StartEventMode;
                ser.SerializeEnum(ref modes, "Mode", ButtonTagData.CreateAtModes.Modes.StartEventMode);

                CreateAtModeAfterCreation = modes.itemDescription();
            }

            ser.SerializeString(ref CreateAtModeAfterCreation, "CreateMode", CreateAtModeAfterCreation);

            ser.SerializeEnum(ref EventingStandardMode, "EventingStandardMode", ButtonTagData.EventingStandardMode.Normal);

            ser.SerializeEnum(ref ShapeMouseMode, "EventShapeMouseMode", EventType.MouseMode.Point);

            // The shortcut is stored by name. On load the name is parsed without regard to case,
            // and an unrecognised name makes Enum.TryParse set ShortcutKey to its default,
            // Shortcut.None.
            var shortc = ShortcutKey.ToString();
            ser.SerializeString(ref shortc, "Shortcut", Shortcut.None.ToString());

            if (ser.IsLoading())
            {
                Enum.TryParse(shortc, true, out ShortcutKey);
            }
        }

        /// <summary>
        /// Sets the size without notification. The bound Width and Height update on the next
        /// OnTimer hash check.
        /// </summary>
        public void setSize(int w, int h)
        {
            _width = w;
            _height = h;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Edit button size");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base handles its own menu entries first and returns the index relative to the
            // entries that follow. For example, 0 selects "Edit button size" and returns -1, and 2
            // returns 1 for later handlers.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                SetButtonSize();
            }
            return nIndex;
        }

        private void SetButtonSize()
        {
            EventTabletNode.EditButtonSizes(this);
        }

        public void SetShortcut(Shortcut shortcut)
        {
            ShortcutKey = shortcut;
            ActivateShortcut();
        }

        public void ActivateShortcut()
        {
            // The registration under this object's tree path is removed first, so calling this
            // again replaces the old binding instead of adding a second one.
            GlobalSingleton.DataModel.RemoveShortcut(GetTreePath(typeof(EventCollection)));

            // Shortcut.None only unregisters, so this button is left with no key.
            if (ShortcutKey == Shortcut.None)
            {
                return;
            }

            // The registered action is the same handler as the click command, so the key creates
            // an event only while a type is resolved.
            GlobalSingleton.DataModel.AddShortcut(GetTreePath(typeof(EventCollection)), OnClickHandler,"Events", ShortcutKey);
        }
    }
}
