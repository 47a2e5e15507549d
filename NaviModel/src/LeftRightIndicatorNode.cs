/*
 * Project node that owns a left/right indicator window and links it to a live data value. The
 * window is created lazily on first access of _Window, with vv as its host. DynamicAxis and
 * MaxValue forward to the window, so reading either one creates it. OnTimer keeps the window title
 * in step with the label. When the linked provider is missing while a NaviPac connection node
 * exists, OnTimer logs diagnostics, pushes the project file to the crash log and throws
 * LeftRightException.
 */
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using Alvetro.Utils.LiveData;
using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public class LeftRightIndicatorNode : ENMSelectable
    {
        /// <summary>
        /// Thrown by OnTimer when the data link has been lost.
        /// </summary>
        public class LeftRightException : Exception
        {
        }

        private LeftRightIndicatorForm q;

        /// <summary>
        /// Never returns null: the first read creates the window, passing vv as its host.
        /// </summary>
        private LeftRightIndicatorForm _Window
        {
            get
            {
                if (q == null)
                {
                    q = new LeftRightIndicatorForm(this, vv);
                }

                return q;
            }
        }

        public bool DynamicAxis
        {
            get
            {
                // DynamixAxis is the window's own property name.
                return _Window.DynamixAxis;
            }
            set
            {
                _Window.DynamixAxis = value;
            }
        }

        public double MaxValue
        {
            get
            {
                return _Window.MaxValue;
            }
            set
            {
                _Window.MaxValue = value;
            }
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "LeftRightIndicator";
        }

        private LinkedDouble vv = new LinkedDouble();

        public LeftRightIndicatorNode()
        {

        }

        /// <summary>
        /// The node is named after the data series. It links vv to the series provider and logs
        /// that provider's GUID.
        /// </summary>
        public LeftRightIndicatorNode(TimeSeriesKey data)
        {
            EModel.Name = $"{data.DataName} Left/Right Indicator";
            vv.setLink(data.DataProvider as ENMSelectable, data.DataName);
            ECrashLog.sLogMessage("LeftRight created! " + vv.Provider.GUID.ToString());
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            var a = ((dynamicEntry)dgc.addBool("Dynamic Axis", nameof(DynamicAxis), "Use Dynamix Axis"));
            // Re-selecting this node lets the grid be built again, so the Max Axis Value field
            // shows or hides to match the new setting.
            a.onChanged += () =>
            {
                Select(this);
            };

            // A fixed maximum is only editable when the dynamic axis is off.
            if (!DynamicAxis)
                dgc.addDouble("Max Axis Value", nameof(MaxValue), string.Empty, 1d, "Maximum Axis Value");

            dgc.addDoubleLiveDataLinkedWithXYUnit("Host", vv, 1, "");
        }

        public override string GetLabel()
        {
            return $"L/R Indicator ({EModel.Name})";
        }

        public override bool OnTimer(int ticks)
        {
            // Always true, because the getter creates the window; the window therefore exists
            // after the first timer tick.
            if (_Window != null)
            {
                if (DirtyCheck.begin(this, "LRNameCheck")
                    .add(GetLabel())
                    .isDirty())
                {
                    _Window.Text = GetLabel();
                }
            }

            var np = GlobalSingleton.DataModel.getChild<NaviPacConnectionNode>();
            
            // A lost link is only reported while a NaviPac connection node exists.
            if (vv.Provider == null && np != null)
            {
                ECrashLog.sLogMessage("LeftRight lost connection! " + GUID.ToString());
                ECrashLog.sLogMessage(GUID.ToString());
                ECrashLog.sLogMessage(EModel.Name);
                ECrashLog.sLogMessage("NP Children");
                foreach (var n in np.m_Children.OfType<ENMSelectable>())
                {
                    ECrashLog.sLogMessage("\t" + n.Label + ":" + n.GetName() + ":" + n.GUID.ToString());
                }
                ECrashLog.sLogMessage("NP dictionary");

                var vessels = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();
                
                // Without a vessel list the method returns normally and does not throw.
                if (vessels == null)
                    return base.OnTimer(ticks);

                foreach (var n in vessels)
                {
                    ECrashLog.sLogMessage("\t" + n.ObjectNo.ToString() + ":" + n.GetName() + ":" + n.GUID.ToString());
                }
                
                // The project file is pushed to the crash log before the exception leaves OnTimer.
                ECrashLog.sPushFile(GlobalSingleton.DataModel._ProjectFilePath);
                throw new LeftRightException();
            }

            return base.OnTimer(ticks);
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                ECrashLog.sLogMessage("LeftRight created!!! " + vv?.Provider?.GUID.ToString());
            }
        }

        public override EDockForm getForm()
        {
            return _Window;
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            // The link is stored under the key "VAL".
            ser.LinkedDouble(vv, "VAL");
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            // Hides the visibility flag for this node.
            pf.hasVisible = false;
        }
    }
}
