/*
 * Backs a single clickable shortcut on the event tablet: it carries a name, a helper text and a
 * Base64 image, and exposes a click command that relocates or acts on the currently selected
 * event. The helper text also chooses the click action, so it is persisted with the image through
 * Serialize. OnTimer runs periodically to create the command if it is missing and to push Visible,
 * Name and Image change notifications to the bound view. Every action looks up the selected item
 * itself and does nothing unless that item is an Event.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using Alvetro.Utils.WPF;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace NaviModel.Event.NMEventTablet
{
    public class ShortcutButtonViewModel : ENMSelectable, INotifyPropertyChanged
    {
        /// <summary>
        /// Base64 text of the button bitmap, produced in the constructor or restored by Serialize.
        /// </summary>
        private string _image;
        /// <summary>
        /// Doubles as the tooltip text and the key that OnClickHandler switches on.
        /// </summary>
        private string _helperText;

        public string Name
        {
            get { return EModel.Name; }
        }

        public string HelperText
        {
            get { return _helperText; }
        }

        public string Image
        {
            get { return _image; }
        }

        public bool Visible
        {
            get { return m_bVisible; }
        }

        /// <summary>
        /// Set by the full constructor, or lazily by OnTimer when the parameterless constructor
        /// left it null.
        /// </summary>
        public RelayCommand OnClickCommand { get; set; }

        public ShortcutButtonViewModel() { }

        public ShortcutButtonViewModel(string name, string ht, Bitmap b)
        {
            EModel.Name = name;
            _helperText = ht;
            // The bitmap is converted once to a string, so the view binds to text and the value
            // can go through the string serializer.
            _image = EventType.ImageToBase64(b);
            OnClickCommand = new RelayCommand(OnClickHandler);
        }

        /// <summary>
        /// Base state goes first, then the two strings under the keys "Image64" and "HelperText";
        /// passing them by ref lets the same call fill the fields back in.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref _image, "Image64");
            ser.SerializeString(ref _helperText, "HelperText");
        }

        public override bool OnTimer(int ticks)
        {
            // A button built with the parameterless constructor has no command until its first
            // tick.
            if (OnClickCommand == null)
                OnClickCommand = new RelayCommand(OnClickHandler);

            // All three values share one check, so a change in any of them raises notifications
            // for all three.
            var dc = DirtyCheck.begin(this, "ShortcutButtonViewModel")
                .add(Visible)
                .add(Name)
                .add(Image);
            if (dc.isDirty())
            {
                OnPropertyChanged("Visible");
                OnPropertyChanged("Name");
                OnPropertyChanged("Image");
            }
            return base.OnTimer(ticks);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Actions are chosen by helper text, not by name; text that matches no case does nothing.
        /// </summary>
        private void OnClickHandler()
        {
            // The video button's helper text carries a unit suffix, for example "Move To Video
            // Cursor(km)" if the unit's short name is "km", so it is matched by prefix and mapped
            // to the plain case label.
            var action = _helperText != null && _helperText.StartsWith("Move To Video Cursor")
                ? "Move To Video Cursor"
                : _helperText;
            switch (action)
            {
                case "Move To Dynamic Property":
                    ButtonRecalcDynamic_Click();
                    break;
                case "Move To Static Property":
                    ButtonRecalcStatic_Click();
                    break;
                case "Move To Pipe":
                    ButtonRelocateToPipe_Click();
                    break;
                case "Move To Camera Target":
                    ButtonRelocateToCameraTarget_Click();
                    break;
                case "Move To Video Cursor":
                    ButtonMoveToVideo_Click();
                    break;
                case "Move To DTM":
                    ButtonDrapeToDTM_Click();
                    break;
                case "Popup Properties":
                    ButtonPopupProperties_Click();
                    break;
                case "Refresh Link Events":
                    ButtonLinkEvents_Click();
                    break;
                case "Move To Track":
                    ButtonRelocateToTrack_Click();
                    break;
                case "Move To Track Based On Static Property":
                    ButtonRecalcRelocateToTrackBasedOnStatic_Click();
                    break;
            }
        }

        private void ButtonRelocateToCameraTarget_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event)
            {
                (obj as Event).RecalcPosition(EventRelocation.BasedOn.CameraTarget);
            }
        }

        private void ButtonRelocateToTrack_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event)
            {
                (obj as Event).RecalcPosition(EventRelocation.BasedOn.Track);
            }
        }

        /// <summary>
        /// Opens the static-property dialog; on OK the event is first moved to the track and then
        /// repositioned by the chosen static property, in that order.
        /// </summary>
        private void ButtonRecalcRelocateToTrackBasedOnStatic_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event)
            {
                var evt = (obj as Event);
                // The dialog lists the event's static keys; on Cancel nothing moves.
                var form = new RecalculateBasedOnPropertyForm(evt.GetStaticKeys(), "Static", 0);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    evt.RecalcPosition(EventRelocation.BasedOn.Track);
                    evt.RecalcPosition(EventRelocation.BasedOn.StaticProperty, form.PropertyType, form.PropertyName);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the data model holds at least one pipeline.
        /// </summary>
        private static void ButtonRelocateToPipe_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if ((obj is Event) &&
                (GlobalSingleton.DataModel.getSelectables<EPipeLine>().Count > 0))
            {
                (obj as Event).RecalcPosition(EventRelocation.BasedOn.Pipe);
            }
        }

        private void ButtonRecalcStatic_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event)
            {
                var evt = (obj as Event);
                var form = new RecalculateBasedOnPropertyForm(evt.GetStaticKeys(), "Static", 0);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    evt.RecalcPosition(EventRelocation.BasedOn.StaticProperty, form.PropertyType, form.PropertyName);
                }
            }
        }

        /// <summary>
        /// Same flow as the static variant, but the dialog offers the event's dynamic keys.
        /// </summary>
        private void ButtonRecalcDynamic_Click()
        {

            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event)
            {
                var evt = (obj as Event);
                var form = new RecalculateBasedOnPropertyForm(evt.GetDynamicKeys(), "Dynamic", 0);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    evt.RecalcPosition(EventRelocation.BasedOn.Dynamicproperty, form.PropertyType, form.PropertyName);
                }
            }
        }

        /// <summary>
        /// Skipped when the video manager reports no videos.
        /// </summary>
        private static void ButtonMoveToVideo_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event && ProjectTree.VideoManager.VideoCount() > 0)
            {
                (obj as Event).RecalcPosition(EventRelocation.BasedOn.VideoCursor);
            }
        }

        /// <summary>
        /// Draping needs a survey; with none loaded the event stays where it is.
        /// </summary>
        private static void ButtonDrapeToDTM_Click()
        {

            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event && GlobalSingleton.DataModel.GetSurvey() != null)
                (obj as Event).RecalcPosition(EventRelocation.BasedOn.DTM);
        }

        /// <summary>
        /// Relinks every event in the selected event's parent collection, not just the selected
        /// one.
        /// </summary>
        private static void ButtonLinkEvents_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event)
                (obj as Event).getParent<EventCollection>().LinkEvents();
        }

        private static void ButtonPopupProperties_Click()
        {
            var obj = GlobalSingleton.DataModel.GetSelectedItem();
            if (obj is Event)
            {
                Event evt = obj as Event;
                // Properties pop up only when the event's direct parent is an EventType; under any
                // other parent nothing happens.
                EventType eType = evt.m_Parent as EventType;
                if (eType != null)
                    eType.ActOnPopupProperties(evt, true);
            }
        }

    }
}
