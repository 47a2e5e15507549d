/*
 * View model for the rig-move window's anchor table, reached as a lazily created singleton through
 * Current. It defines the table columns, including a range column whose header carries the XY
 * unit. A toggle switches between the anchor and proposed-position views and retitles the window.
 * Anchors rebuilds its collection from the data model's RigMove on each read. The toggle is
 * persisted, and the dynamic grid offers a refresh button and the toggle.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Utils;
using System.Collections.ObjectModel;
using System.Linq;
using Alvetro.Common.Utils;
using NaviModel.NaviPac;

namespace NaviModel
{
    public class RigMoveViewModel : NaviPac.RigMove.ColumnViewModel
    {

        #region Members & Properties

        public ObservableCollection<Anchor> Anchors
        {
            get
            {
                // A new collection is built on each read, so edits to it do not reach the model.
                // It is empty when there is no RigMove.
                return new ObservableCollection<Anchor>(GlobalSingleton.DataModel.getSelectable<RigMove>()?.getSelectables<Anchor>() ?? new List<Anchor>());
            }
        }

        private NMReference<RigMove> _rigMove_ref = new NMReference<RigMove>();

        private bool _viewToggle = false;

        public bool ViewToggle
        {
            get { return _viewToggle; }
            set
            {
                _viewToggle = value;
                // Retitles the window at once; for example, true gives "RigMove Window [Proposed
                // Positions]".
                GlobalSingleton.MF._RigMoveViewWindow.Text = "RigMove Window [" + FormText + "]";
            }
        }

        public string UnitScheme => GlobalUnitScheme.GetXYUnit().ToString();

        public string FormText
        {
            get
            {
                if (!ViewToggle)
                {
                    return "Anchors";
                }
                return "Proposed Positions";
            }
        }

        public bool IsRigView
        {
            get
            {
                // Counts as rig view when there is no connection node or NaviPac is not online.
                NaviSuiteConnectionNode node = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
                if(node == null)
                {
                    return true;
                }
                return node.CurrentNaviPacNaviPacMode != NaviSuiteCommunication.HK_NAVIPAC_MODE.NAVIPAC_MODE_ONLINE;
            }
        }

        #endregion

        #region Constructors & Singleton

        public RigMoveViewModel()
        {
            // Column headers are built once here, so the range header keeps the unit that was
            // current at construction.
            _columnSettings = InitializeColumnsSettings();
        }
        protected override ColumnSetting[] InitializeColumnsSettings()
        {
            return new[]
            {
                          new ColumnSetting("Anchor Name","Name",0),
                          new ColumnSetting("Tug Name", "AssignedVehicle", 1),
                          new ColumnSetting("State", "State_FriendlyName", 2),
                          new ColumnSetting("Rng(" + UnitScheme + ")", "RangeInXYUnit", 3),
                          new ColumnSetting("Grid Brg", "GridBearing_degrees", 4),
                          new ColumnSetting("True Brg", "TrueBearing_degrees", 5),
                          new ColumnSetting("Tug ID", "VehicleNo", 6),
                          new ColumnSetting("Anchor ID","AnchorId",7),
                          new ColumnSetting("Show", "Visible", 8)
            };
        }

        private static object _threadLock = new object();
        private static RigMoveViewModel _current = null;

        public static RigMoveViewModel Current
        {
            get
            {
                // Locking makes creation happen once even with concurrent callers; the instance is
                // returned after the lock is released.
                lock (_threadLock)
                {
                    if (_current == null)
                    {
                        _current = new RigMoveViewModel();
                    }
                }
                return _current;
            }
        }

        #endregion

        #region Serializeable, Enumerable, & DynamicGrid

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Stored under "ShowProposedPositionView" with default false. It writes the field
            // directly, so the title-updating setter does not run.
            ser.SerializeBool(ref _viewToggle, "ShowProposedPositionView", false);
        }

        public override void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public override string GetTypeName()
        {
            return "AnchorsView";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("View Properties");
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("Refresh Rigmove View", () => "Refresh", RefreshDataContext, "");
            // The label reflects the current view, so it reads "Show Proposed Positions" while
            // that view is active.
            dgc.addBool(ViewToggle ? "Show Proposed Positions" : "Show Anchor Positions", "ViewToggle", "");
        }

        private void RefreshDataContext()
        {
            // Sets a temporary flag named "SetRigMoveDataContext" and then raises a change notice
            // for UnitScheme.
            Temp.setBool("SetRigMoveDataContext", true);
            OnPropertyChanged(nameof(UnitScheme));
        }
        #endregion

        public override bool OnChangeColumnsClick()
        {
            // The column editor opens only when the base accepts the click; otherwise false is
            // returned with nothing opened.
            if (!base.OnChangeColumnsClick())
            {
                return false;
            }
            GlobalSingleton.MF._RigMoveViewWindow?.rigMoveControl?.EditColumns();
            return true;
        }
    }
}
