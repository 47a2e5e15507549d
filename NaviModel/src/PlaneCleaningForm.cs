/*
 * Dockable dialog that shows a depth histogram for plane cleaning and reports range changes and
 * apply or close actions to a host. At most one instance is open at a time, held in `s_Instance`:
 * `OpenInstance` creates and shows it only when none exists, `setup` retargets the open one, and
 * every close path clears the field so a new one can open. Range changes from the histogram
 * control arrive through `OnEvent` and are passed on to the host with the form as sender.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public partial class PlaneCleaningForm : SelroNor.EDockForm, Alvetro.Utils.EventSender.Listener
    {
        /// <summary>
        /// Callbacks for the owner of the cleaning session: closing, a changed depth range, and
        /// applying under a name.
        /// </summary>
        public interface Host
        {
            void OnPlaneCleaningFormClosing(bool disableInputListener = true);
            void OnPlaneCleaningRangeChanged(PlaneCleaningForm sender, double d0, double d1);
            void ApplyPlaneCleaning(string name);
        }

        public Host m_Host;
        public string name;

        static PlaneCleaningForm s_Instance;

        /// <summary>
        /// Private, so instances come only from `OpenInstance`. Registers as a listener of the
        /// histogram control so its events reach `OnEvent`.
        /// </summary>
        PlaneCleaningForm(Host host, Histogram h, string name)
        {
            InitializeComponent();
            {
                this.DockAreas = DockAreas.Float | DockAreas.DockBottom | DockAreas.DockTop | DockAreas.DockLeft | DockAreas.DockRight;
                this.ShowHint = DockState.DockBottom;
            }
            // Closing disposes the form rather than hiding it, which matches clearing `s_Instance`
            // on close.
            this.HideOnClose = false;
            this.m_Host = host;
            this.userControlHistogramView1.sender.addListener(this);
            this.userControlHistogramView1.SetHistogram(h);
            this.userControlHistogramView1.xUnits = GlobalUnitScheme.GetZUnitShortName();
            this.userControlHistogramView1.labelScale = GlobalUnitScheme.GetZUnitScale() * 0.01;
            this.name = name;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Owner = GlobalSingleton.MF;
            this.ShowInTaskbar = false;
            this.Icon = EUtil.getApplicationIcon();
        }

        public void setCustomText(string txt) { userControlHistogramView1.customText = txt; }

        /// <summary>
        /// Does nothing if no form is open; it does not open one.
        /// </summary>
        public static void setup(Histogram h, string name)
        {
            if (s_Instance != null)
            {
                s_Instance.name = name;
                s_Instance.userControlHistogramView1.SetHistogram(h);
            }
        }

        /// <summary>
        /// "RangeChanged" carries a double array whose first two entries are passed on as the range
        /// bounds.
        /// </summary>
        public void OnEvent(string name, object args)
        {
            if (name == "RangeChanged")
            {
                double[] A = args as double[];
                m_Host.OnPlaneCleaningRangeChanged(this, A[0], A[1]);
            }
        }

        public static bool IsOpen()
        {
            return s_Instance != null;
        }

        /// <summary>
        /// If a form is already open, the call is ignored, including the new host, histogram and
        /// name.
        /// </summary>
        public static void OpenInstance(Host host, Histogram h, string name)
        {
            if (s_Instance == null)
            {
                s_Instance = new PlaneCleaningForm(host, h, name);
                s_Instance.Show(GlobalSingleton.MF.DockPanel);
            }
        }
        public static void CloseInstance()
        {
            if (s_Instance != null)
            {
                s_Instance.Close();
                s_Instance = null;
            }
        }
        /// <summary>
        /// Runs on every close, so the host is told with `false` and the singleton slot is freed.
        /// </summary>
        private void PlaneCleaningForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_Host != null)
            {
                m_Host.OnPlaneCleaningFormClosing(false);
            }
            s_Instance = null;
        }
        /// <summary>
        /// Applies under the current name, then closes; closing also clears the instance slot.
        /// </summary>
        private void onOk_Click(object sender, EventArgs e)
        {
            if (m_Host != null)
            {
                m_Host.ApplyPlaneCleaning(name);
            }
            CloseInstance();
        }
        private void onCancel_Click(object sender, EventArgs e)
        {
            Close();
            s_Instance = null;
        }
    }
}
