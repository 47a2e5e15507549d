/*
 * Holds the widgets drawn over a camera feed, a space indicator and a pilot overlay, and paints
 * them through an overlay bound to a Windows Forms control. After construction or deserialization,
 * Initialize must be called. A freshly built dashboard creates its space indicator and hides it,
 * while one restored by Serialize rebinds the existing child named "Space remaining" and lets the
 * pilot overlay find its widgets again. AddChild and RemoveChild keep the spaceIndicator field in
 * step with the child list. The context menu offers to add whichever of the two widgets is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using NaviModel.Photogrammetry.Interface;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;

namespace NaviModel.Photogrammetry.Overlay
{
    public class CameraFeedOverlayDashboard : OverlayDashboard, ICameraFeedOverlayDashboard, IOverlayPainter
    {
        private readonly IOverlayWithPainterFactory overlayPainterFactory;
        private readonly ICameraFeedWidgetFactory cameraFeedWidgetFactory;

        private IWidget spaceIndicator;

        private IWidget pilotOverlay;
        private IOverlayWithPainter dashboardOverlay;

        private bool isLoaded;

        private const string SpaceWidgetName = "Space remaining";


        public CameraFeedOverlayDashboard(
            ICameraFeedWidgetFactory cameraFeedWidgetFactory,
            IOverlayWithPainterFactory overlayPainterFactory)
        {
            // Only the case where both factories are null is rejected.
            if (cameraFeedWidgetFactory == null && overlayPainterFactory == null)
            {
                throw new ArgumentNullException("CameraFeedWidgetFactory and OverlayPainterFactory cannot be null");
            }
            this.cameraFeedWidgetFactory = cameraFeedWidgetFactory;
            this.overlayPainterFactory = overlayPainterFactory;
        }

        /// <summary>
        /// Builds the factories from the global VSLAM manager and creates the pilot overlay hidden,
        /// a step the factory-taking constructor skips.
        /// </summary>
        public CameraFeedOverlayDashboard()
        {
            ILiveDataProvider vslamProvider = GlobalSingleton.DataModel.GetManager<VSLAMManager>(false);
            cameraFeedWidgetFactory = new CameraFeedWidgetFactory(vslamProvider);
            overlayPainterFactory = new OverlayWithPainterFactory();

            InitializePilotOverlay();
        }

        public void Initialize()
        {
            if (isLoaded)
            {
                InitializeLoadedInstance();
                return;
            }

            InitializeNewInstance();
        }

        public void AddToDynamicGridContent(dynamicGridContent dynamicGridContent)
        {
            dynamicGridContent.addClass(this);
        }

        public void ShowSpaceIndicator()
        {
            spaceIndicator?.Show();
        }

        public void HideSpaceIndicator()
        {
            spaceIndicator?.Hide();
        }

        public bool HasSpaceIndicator()
        {
            return spaceIndicator != null;
        }

        public void CreateSpaceIndicator()
        {
            if (HasSpaceIndicator())
            {
                return;
            }

            SetSpaceIndicator(cameraFeedWidgetFactory.CreateSpaceIndicator());
        }

        /// <summary>
        /// Disposes any previous overlay first, so only one overlay is bound to a control at a
        /// time.
        /// </summary>
        public void InitOverlayForm(Control control)
        {
            dashboardOverlay?.Dispose();
            dashboardOverlay = overlayPainterFactory.Create(control, this);
        }

        public void UpdateOverlay()
        {
            dashboardOverlay?.UpdateOverlay();
        }

        public override void Dispose()
        {
            dashboardOverlay?.Dispose();
            dashboardOverlay = null;
            base.Dispose();
        }

        public void HidePilotOverlay()
        {
            pilotOverlay?.Hide();
        }

        public void ShowPilotOverlay()
        {
            pilotOverlay?.Show();
        }

        public bool IsPilotOverlayShown()
        {
            return ((PilotOverlay)pilotOverlay)?.IsShown() ?? false;
        }

        public override void AddChild(ESelectable sel)
        {
            // Duplicates are ignored; this check also ends the re-entry when SetSpaceIndicator
            // calls AddChild for a widget that is already a child.
            if (getChildren<ESelectable>().Contains(sel))
            {
                return;
            }

            base.AddChild(sel);

            IWidget iWidget = sel as IWidget;
            // Example: adding a widget named "Space remaining" reaches SetSpaceIndicator, whose
            // AddChild call returns at the duplicate check, and then the field is set.
            if (iWidget != null && iWidget.WidgetName == SpaceWidgetName)
            {
                SetSpaceIndicator(iWidget);
            }
        }

        public override void RemoveChild(ESelectable sel, RemoveEvents mode)
        {
            IWidget iWidget = sel as IWidget;
            // Clears the field so HasSpaceIndicator turns false and the context menu offers the
            // indicator again.
            if (iWidget != null && iWidget.WidgetName == SpaceWidgetName)
            {
                spaceIndicator = null;
            }

            base.RemoveChild(sel, mode);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            ActionEater eater = new ContextWrap(this, items);

            if (!HasSpaceIndicator())
            {
                eater.add("Add Space Indicator", CreateSpaceIndicator);
            }

            if (!HasPilotOverlay())
            {
                eater.add("Add Pilot Overlay", CreatePilotOverlay);
            }
        }

        public void Delete()
        {
            spaceIndicator?.Delete();
            dashboardOverlay?.Dispose();
            base.Delete();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // Only the pilot overlay's shown flag is written or read here; its widgets are
            // restored later by name in InitializeLoadedInstance.
            PilotOverlay pilotDashboard = (PilotOverlay)pilotOverlay;
            ser.SerializeSerializable(pilotDashboard, "PilotOverlay");
            pilotOverlay = pilotDashboard;

            if (ser.IsLoading())
            {
                // Marks a restored instance so Initialize rebinds existing children instead of
                // creating new ones.
                isLoaded = true;
            }
        }

        public void paintOverlay(GraphicsWrapper graphicsWrapper) => this.onPaint(graphicsWrapper, null);

        private void InitializeNewInstance()
        {
            CreateSpaceIndicator();
            HideSpaceIndicator();
        }

        private void InitializePilotOverlay()
        {
            CreatePilotOverlay();
            HidePilotOverlay();
        }

        private void CreatePilotOverlay()
        {
            // The pilot overlay's four widgets become children of this dashboard; if the factory
            // returns something other than a PilotOverlay the field ends up null.
            PilotOverlay p = cameraFeedWidgetFactory.CreatePilotOverlay() as PilotOverlay;
            p?.AddChildren(this);
            pilotOverlay = p;
        }

        private bool HasPilotOverlay()
        {
            return pilotOverlay != null;
        }

        private void InitializeLoadedInstance()
        {
            List<ENMSelectable> children = getChildren<ENMSelectable>();
            foreach (ENMSelectable child in children)
            {
                IWidget iWidget = child as IWidget;
                if (iWidget != null && iWidget.WidgetName == SpaceWidgetName)
                {
                    // Rebinds rather than creating: the widget is already a child, so
                    // SetSpaceIndicator only sets the field. If several children carry the name,
                    // the last one wins.
                    SetSpaceIndicator(iWidget);
                }
            }

            ((PilotOverlay)pilotOverlay).SetOverlays();
        }

        private void SetSpaceIndicator(IWidget widget)
        {
            // Widgets that are not ESelectable are kept in the field without joining the child
            // list.
            ESelectable sel = widget as ESelectable;
            if (sel != null)
            {
                AddChild(sel);
            }

            spaceIndicator = widget;
        }
    }
}
