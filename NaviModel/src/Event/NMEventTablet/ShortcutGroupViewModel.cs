/*
 * Holds the event tablet's "Shortcuts" group, whose children are the shortcut buttons that Init
 * creates. The view reads ShortcutButtons, which builds a fresh collection from the current
 * children on every read. OnTimer runs periodically and raises PropertyChanged for Visible, Name
 * and ShortcutButtons when its dirty checks report a change, so the view refreshes without the
 * children raising events of their own.
 */
using Alvetro.Common.Utils;
using NaviModel.Workspace;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Alvetro.Common.ESerializer;
using Alvetro.Utils.WPF;

namespace NaviModel.Event.NMEventTablet
{
    public class ShortcutGroupViewModel : ENMSelectable, INotifyPropertyChanged
    {
        public ShortcutGroupViewModel()
        {
            EModel.Name = "Shortcuts";
        }

        /// <summary>
        /// Returns a new collection on every get; when there are no children it returns an empty
        /// one instead of null.
        /// </summary>
        public ObservableCollection<ShortcutButtonViewModel> ShortcutButtons
        {
            get
            {
                return new ObservableCollection<ShortcutButtonViewModel>(GetChildren<ShortcutButtonViewModel>() ?? new List<ShortcutButtonViewModel>());
            }
        }
        
        public string Name
        {
            get { return EModel.Name; }
        }

        public bool Visible
        {
            get { return m_bVisible; }
        }

        /// <summary>
        /// Each button gets the same name and helper text, except the video button, whose helper
        /// text adds the current KP unit's short name in parentheses; the button's click handler
        /// matches that text by prefix. Children are added in the order listed, and each call adds
        /// another ten.
        /// </summary>
        public void Init()
        {
            var mnuEventRelocateDynamic = new ShortcutButtonViewModel("Move To Dynamic Property", "Move To Dynamic Property", Functions.GetThemeIcon("Event_Recalc_dynamic"));
            var mnuEventRelocateStatic = new ShortcutButtonViewModel("Move To Static Property", "Move To Static Property", Functions.GetThemeIcon("Event_Recalc_static"));
            var mnuEventRelocateToPipe = new ShortcutButtonViewModel("Move To Pipe", "Move To Pipe", Functions.GetThemeIcon("Event_Recalc_pipe"));
            var mnuEventRelocateToCameraTarget = new ShortcutButtonViewModel("Move To Camera Target", "Move To Camera Target", Functions.GetThemeIcon("Event_Recalc_target"));
            var mnuEventRelocateToVideo = new ShortcutButtonViewModel("Move To Video Cursor", "Move To Video Cursor(" + Alvetro.Utils.GlobalUnitScheme.GetKPUnitShortName() + ")", Functions.GetThemeIcon("Event_Recalc_video"));
            var mnuEventRelocateDrapeToDTM = new ShortcutButtonViewModel("Move To DTM", "Move To DTM", Functions.GetThemeIcon("Event_Recalc_surface"));
            var mnuEventRelocatePopup = new ShortcutButtonViewModel("Popup Properties", "Popup Properties", Functions.GetThemeIcon("Event_popup_properties"));
            var mnuOnlineLinkevents = new ShortcutButtonViewModel("Refresh Link Events", "Refresh Link Events", Functions.GetThemeIcon("Event_LinkEventRefresh_static"));
            var mnuEventRelocateToTrack = new ShortcutButtonViewModel("Move To Track", "Move To Track", Functions.GetThemeIcon("Event_RelocateToTrack"));
            var mnuEventRelocateToTrackBasedOnStatic = new ShortcutButtonViewModel("Move To Track Based On Static Property", "Move To Track Based On Static Property", Functions.GetThemeIcon("Event_RelocateToTrackBasedOnStatic"));

            AddChild(mnuEventRelocateDynamic);
            AddChild(mnuEventRelocateStatic);
            AddChild(mnuEventRelocateToPipe);
            AddChild(mnuEventRelocateToCameraTarget);
            AddChild(mnuEventRelocateToVideo);
            AddChild(mnuEventRelocateDrapeToDTM);
            AddChild(mnuEventRelocatePopup);
            AddChild(mnuOnlineLinkevents);
            AddChild(mnuEventRelocateToTrack);
            AddChild(mnuEventRelocateToTrackBasedOnStatic);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Visible and Name are checked separately, so each raises its own notification.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (DirtyCheck.begin(this, "groupViewModel")
                .add(Visible)
                .isDirty())
            {
                OnPropertyChanged("Visible");
            }

            if (DirtyCheck.begin(this, "groupViewModel")
                .add(Name)
                .isDirty())
            {
                OnPropertyChanged("Name");
            }

            // Count, names and GUIDs are all tracked, so adding, removing, renaming or swapping a
            // button notifies the view to read ShortcutButtons again.
            if (DirtyCheck.begin(this, "shortcutcheck3")
                .add(getSelectables<ShortcutButtonViewModel>().Count)
                .add(getSelectables<ShortcutButtonViewModel>().Select(o => o?.Name))
                .add(getSelectables<ShortcutButtonViewModel>().Select(o => o?.GUID.ToString()))
                .isDirty())
            {
                OnPropertyChanged("ShortcutButtons");
            }
                return base.OnTimer(ticks);
        }
    }
}
