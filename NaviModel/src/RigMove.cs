/*
 * Acts as the rig move node, holding the line styles and proposed-position settings used to draw
 * waypoints by state. It stores them together with the shared RigMoveViewModel settings and fills
 * the property grid, context menu and info window. Adding a child or loading a project only sets a
 * temporary flag. The next OnTimer tick that finds children clears the flag and refreshes the rig
 * move window's data context. While the parent's rig move message counter is reported dirty, the
 * flag is set again so refreshes continue on later ticks. Removing the node disposes the current
 * view model.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using NaviSuiteCommunication;

namespace NaviModel
{
    public class RigMove : NaviPacConnectionType, INotifyPropertyChanged
    {
        private NMReference<RigMoveViewModel> _rigMoveViewModel = new NMReference<RigMoveViewModel>();

        public bool DrapePropesedRadius;
        /// <summary>
        /// Radius in metres; the default of 20 matches the default used when serializing.
        /// </summary>
        public double ProposedPositionRadius_m = 20;

        public bool ShowProposed = true;

        /// <summary>
        /// One line style for each waypoint state, selected by GetSettingsFromState. DCCSettings
        /// covers all the remaining operational states.
        /// </summary>
        public eGLLineStyle ProposedSettings = new eGLLineStyle("Proposed", AlvetroThemeColors.RigMoveProposedColor, 0xf0f0, 1);
        public eGLLineStyle TrackingSettings = new eGLLineStyle("Tracking", AlvetroThemeColors.RigMoveTrackingColor, 0xf0f0, 2);
        public eGLLineStyle LaidSettings = new eGLLineStyle("Laid", AlvetroThemeColors.RigMoveLaidColor, 0xf0f0, 1);
        public eGLLineStyle RackedSettings = new eGLLineStyle("Racked", AlvetroThemeColors.RigMoveRackedColor, 0xf0f0, 1);
        public eGLLineStyle DCCSettings = new eGLLineStyle("DCC", Color.DarkGray, 0xaaaa, 1);

        public RigMove()
        {
            EModel.Name = "Rig Move";
        }

        public static new string s_GetTypeName()
        {
            return "RigMove";
        }

        public override string GetTypeName()
        {
            return RigMove.s_GetTypeName();
        }

        public RigMove(string name) : base(name)
        {
        }

        public override void AddChild(ESelectable sel)
        {
            base.AddChild(sel);
            // Defers the data-context refresh to the next OnTimer tick rather than doing it here.
            Temp.setBool("SetRigMoveDataContext", true);
        }

        private static void ShowRigMoveForm()
        {
            // Toggles the window only while it is hidden, so calling this on an open window leaves
            // it as it is.
            if (!GlobalSingleton.MF._RigMoveViewWindow.Visible)
            {
                GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._RigMoveViewWindow);
            }
        }

        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            if (nEvent is ENMSelectable.NotificationType.OnNewProjectLoaded)
            {
                Temp.setBool("SetRigMoveDataContext", true);
            }
        }

        public override bool OnTimer(int ticks)
        {
            // Needs at least one child. With none, the flag stays set and the refresh waits until
            // a child exists.
            if (Temp.getBool("SetRigMoveDataContext", false) && m_Children.Count > 0)
            {
                // Cleared before the refresh so that a re-set by the dirty check below is not
                // overwritten.
                Temp.setBool("SetRigMoveDataContext", false);
                GlobalSingleton.MF._RigMoveViewWindow.SetDataContext();

                // When the parent's rig move message counter is reported dirty under this key, the
                // flag is raised again so the next tick refreshes once more.
                if (DirtyCheck.begin(this, "rigViewAnchorMessages")
                              .add(getParent<NaviPacConnectionNode>().RigMoveMessageCounter)
                              .isDirty())
                {
                    Temp.setBool("SetRigMoveDataContext", true);
                }
            }


            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Maps a waypoint state to its line style. The seven operational states share DCCSettings,
        /// and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public eGLLineStyle GetSettingsFromState(HK_WAYPOINT_STATE state)
        {
            switch (state)
            {
                case HK_WAYPOINT_STATE.WPS_RACKED:
                    return RackedSettings;
                case HK_WAYPOINT_STATE.WPS_TRACKING:
                    return TrackingSettings;
                case HK_WAYPOINT_STATE.WPS_LAID:
                    return LaidSettings;
                case HK_WAYPOINT_STATE.WPS_PROPOSED:
                    return ProposedSettings;
                case HK_WAYPOINT_STATE.OUT_OF_BOTTOM:
                case HK_WAYPOINT_STATE.DRIVING:
                case HK_WAYPOINT_STATE.PARK:
                case HK_WAYPOINT_STATE.DRAGGING:
                case HK_WAYPOINT_STATE.FLUSH:
                case HK_WAYPOINT_STATE.DIVE_CHECK_DONE:
                case HK_WAYPOINT_STATE.MANUAL:
                    return DCCSettings;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);

            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            ContextWrap cw = new ContextWrap(this, items);

            cw.addSeparator();

            // Both entries open the same window and differ only in the ViewToggle value they set
            // first. Each also passes the current toggle, negated or plain, as its last argument.
            cw.add("Show Rig Move Anchor Form", () => OnShowRigMoveForm(), true, !RigMoveViewModel.Current.ViewToggle);
            cw.add("Show Proposed Position Form", () => OnShowProposedForm(), true, RigMoveViewModel.Current.ViewToggle);

            cw.addSeparator();

            // The null-conditional call does nothing when there is no NaviPacConnectionNode
            // parent.
            cw.add("Broadcast Message", () => getParent<NaviPacConnectionNode>()?.BroadCastTugMessage());

        }

        private void OnShowProposedForm()
        {
            RigMoveViewModel.Current.ViewToggle = true;
            ShowRigMoveForm();
        }

        private void OnShowRigMoveForm()
        {
            RigMoveViewModel.Current.ViewToggle = false;
            ShowRigMoveForm();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Proposed Position Settings");
            dgc.addBool("Show", nameof(ShowProposed));
            dgc.addDoubleWithXYUnit("Radius", nameof(ProposedPositionRadius_m));
            dgc.addBool("Drape Circle to Surface", nameof(DrapePropesedRadius));


            dgc.addCategory("Shape");
            // Each line style is added as its own class section, followed by the shared view
            // model's settings.
            dgc.addClass(ProposedSettings);
            dgc.addClass(TrackingSettings);
            dgc.addClass(LaidSettings);
            dgc.addClass(RackedSettings);
            dgc.addClass(DCCSettings);

            dgc.addClass(RigMoveViewModel.Current);
        }

        public override void Serialize(ESerializer ser)
        {
            // Base data is written first. The strings below are the stored keys, so renaming one
            // stops earlier saved values from matching it.
            base.Serialize(ser);

            ser.SerializeClass(ProposedSettings, "ProposedSettings");
            ser.SerializeClass(TrackingSettings, "TrackingSettings");
            ser.SerializeClass(LaidSettings, "LaidSettings");
            ser.SerializeClass(RackedSettings, "RackedSettings");
            ser.SerializeClass(DCCSettings, "DCCSettings");

            // ShowProposed and the radius carry defaults of true and 20, the same values as the
            // field initializers.
            ser.SerializeBool(ref ShowProposed, nameof(ShowProposed), true);
            ser.SerializeBool(ref DrapePropesedRadius, "DrapeProposedRadius");
            ser.SerializeDouble(ref ProposedPositionRadius_m, nameof(ProposedPositionRadius_m), 20);

            // The shared view model's settings are stored under this node.
            ser.SerializeSerializable(RigMoveViewModel.Current, "RigMoveViewSettings");

        }

        public override void getInfo(InfoWindowItems iw)
        {
            base.getInfo(iw);
            iw.addCategory("Columns");

            // Lists each column setting in DisplayIndex order, next to the display index of the
            // window column with the same header. The second number is empty when no such column
            // is found.
            var columns = RigMoveViewModel.Current.ColumnSettings;

            if (columns is null)
                return;

            foreach (var setting in columns.OrderBy(o => o.DisplayIndex))
            {
                var col = GlobalSingleton.MF._RigMoveViewWindow.Columns?.FirstOrDefault(o => o.Header.ToString() == setting.Header);
                iw.addString(setting.PropertyName, setting.DisplayIndex + " " + col?.DisplayIndex);

            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = false;
            pf.hasVisible = true;

            pf.saveChildren = true;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            // Disposes the shared view model before the base removal; the null-conditional skips
            // this when there is none.
            RigMoveViewModel.Current?.Dispose();
            base.OnRemoved(mode);
        }
    }


}
