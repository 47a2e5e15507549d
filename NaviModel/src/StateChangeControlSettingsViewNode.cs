/*
 * Binds one Anchor through a serializable reference and exposes its name, state, colour, assign
 * label and per-action enable flags to an anchor state-control form, which is created on first
 * request. A 300 ms global timer drives OnTick, which uses DirtyCheck to compare the anchor's
 * name, state, assignment and assign permission with the previous tick and raises PropertyChanged
 * for the dependent properties only when one changed. Init clears any timer target registered for
 * this node before adding OnTick, and Dispose removes it. Apply clicks from the form are passed on
 * to the anchor.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.NaviPac.RigMove;
using NaviSuiteCommunication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;

namespace NaviModel
{
    public class StateChangeControlSettingsViewNode : ENMSelectable, INotifyPropertyChanged, IDisposable
    {
        public NMReference<Anchor> _host = new NMReference<Anchor>();
        public Anchor Anchor => _host.Target;

        public bool DeAssignAfterAction { get; set; }

        public bool IsTug => GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.NPM_RIGMOVE_TUG;
        public bool IsNotTug => !IsTug;

        /// <summary>
        /// Always false in tug mode; otherwise it follows the fourth enable flag, which
        /// GetChoiceEnabled sets only for an assigned anchor in WPS_ASSIGNED.
        /// </summary>
        public bool DeAssignAfterActionEnabled => (GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.CurrentNaviPacNaviPacMode != NaviSuiteCommunication.HK_NAVIPAC_MODE.NPM_RIGMOVE_TUG)
            && AvailableChoices[3];

        public string Name
        {
            get
            {
                return $"Anchor Control: ({Anchor?.Name} : {Anchor?.Id})";
            }
        }

        public string State
        {
            get
            {
                return "Current State: " + Anchor?.AnchorState.FriendlyName();
            }
        }

        public System.Windows.Media.Color StateColor
        {
            get
            {
                if (Anchor != null)
                {
                    var clr = Anchor.AnchorColor;
                    return Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
                }
                else
                {
                    var clr = System.Drawing.Color.Gray;
                    return Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read, so bindings only see changes when OnTick raises
        /// PropertyChanged for this property.
        /// </summary>
        public List<bool> AvailableChoices => GetChoiceEnabled();

        public string AssignDeAssign => Anchor?.Assigned == true
                ? "De-assign"
                : "Assign";

        /// <summary>
        /// False when no anchor is bound; true only for an unassigned anchor, which is also the
        /// case where AssignDeAssign reads "Assign".
        /// </summary>
        public bool AllowAssigningOperation => Anchor == null ? false : !Anchor.Assigned;

        AnchorStateControlForm form;

        /// <summary>
        /// The form is created once and cached, and OnTick reads the same field to push context
        /// updates into it.
        /// </summary>
        public override SelroNor.EDockForm getForm()
        {
            {
                if (form is null)
                    form = new AnchorStateControlForm(this);
                return form;
            }
        }
        protected override void getPropertyFlags(PropertyFlags pf)
        {
        }

        public StateChangeControlSettingsViewNode() : base()
        {
            Init();
        }

        public StateChangeControlSettingsViewNode(Anchor a) : base()
        {
            _host.Target = a;
            Init();
        }

        void Init()
        {
            // Starting value: true when the anchor is granted or unacknowledged, false with no
            // anchor.
            DeAssignAfterAction =
                (Anchor?.AnchorState == NaviSuiteCommunication.HK_WAYPOINT_STATE.hkWaypointState_granted ||
                Anchor?.AnchorState == NaviSuiteCommunication.HK_WAYPOINT_STATE.hkWaypointState_unacknowledged);


            GlobalTimer.removeTimerTarget(this);
            GlobalTimer.addTimerTarget(OnTick, 300);
        }

        private void OnTick()
        {
            try
            {
                var name = Anchor?.Name;
                // With no anchor or an empty name the tick returns early, so no notifications are
                // raised.
                if (String.IsNullOrEmpty(name))
                    return;
                EModel.Name = name + " Anchor Handling Tool";
                var eventForm = form;

                // Uses its own dirty key, so the form's context is refreshed only when the anchor
                // name changes and not on every state change.
                if (DirtyCheck.begin(this, "StateChangeFormName").add(Anchor?.Name).isDirty())
                    eventForm?.SetContext(this);

                // Example: an assigned anchor moving from WPS_ASSIGNED to granted marks this key
                // dirty, so DeAssignAfterAction is recomputed as true and every dependent property
                // is notified once.
                if (DirtyCheck.begin(this, "stateChangeSettings")
                  .add(Anchor?.Name)
                  .add(Anchor?.AnchorState)
                  .add(Anchor?.Assigned)
                  .add(AllowAssigningOperation).isDirty())
                {
                    DeAssignAfterAction =
                        (Anchor?.AnchorState == NaviSuiteCommunication.HK_WAYPOINT_STATE.hkWaypointState_granted ||
                        Anchor?.AnchorState == NaviSuiteCommunication.HK_WAYPOINT_STATE.WPS_ASSIGNED);

                    OnPropertyChanged(nameof(AvailableChoices));
                    OnPropertyChanged(nameof(State));
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(StateColor));
                    OnPropertyChanged(nameof(AssignDeAssign));
                    OnPropertyChanged(nameof(AllowAssigningOperation));
                    OnPropertyChanged(nameof(DeAssignAfterActionEnabled));
                }

                // Tracked under a separate key so a change in the recomputed value is announced
                // only when the value actually differs from the last tick.
                if (DirtyCheck.begin(this, "stateChangeSettingsDeassign").add(DeAssignAfterAction).isDirty())
                    OnPropertyChanged(nameof(DeAssignAfterAction));

            }
            catch (Exception e) { Alvetro.Utils.ECrashLog.writeLogLine(e.ToString()); }
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Shows the anchor reference in the dynamic property grid under the label "Anchor".
            dgc.addReference("Anchor", _host, "");
        }

        /// <summary>
        /// Returns four flags, all false for a missing or unassigned anchor or any other state.
        /// Example: an assigned, granted anchor gives {true, false, true, false}, and in tug mode
        /// the first flag becomes false.
        /// </summary>
        public List<bool> GetChoiceEnabled()
        {
            var isTug = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.NPM_RIGMOVE_TUG;
            if (Anchor == null)
                return new List<bool>() { false, false, false, false };

            if (!Anchor.Assigned)
                return new List<bool>() { false, false, false, false };

            return Anchor.AnchorState switch
            {
                NaviSuiteCommunication.HK_WAYPOINT_STATE.hkWaypointState_unacknowledged => new List<bool>() { false, true, false, false },//cancel
                NaviSuiteCommunication.HK_WAYPOINT_STATE.WPS_ASSIGNED => new List<bool>() { true, false, false, true },//execute
                NaviSuiteCommunication.HK_WAYPOINT_STATE.hkWaypointState_granted => new List<bool>() {!isTug, false, true, false },//release
                _ => new List<bool>() { false, false, false, false },//empty
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Removes the timer registration so OnTick stops running for this node.
        /// </summary>
        public override void Dispose()
        {
            GlobalTimer.removeTimerTarget(this);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The anchor is stored as a reference under the key "AnchorHost", after the base class
            // fields.
            ser.SerializeReference<Anchor>(_host, "AnchorHost");
        }

        public void OnStateChangeFormApplyClicked(StateChangeControlSettingsViewNode arg1, HK_WAYPOINT_STATE arg2)
        {
            // With no anchor bound the click is ignored.
            Anchor?.OnStateChangeFormApplyClicked(arg1, arg2);
        }
    }
}
