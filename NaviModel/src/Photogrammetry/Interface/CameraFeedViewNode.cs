/*
 * Tree node that owns one camera feed window, an optional video pipeline drawn into that window,
 * and at most one bound overlay dashboard. Both constructors create the form at once and listen
 * for its native handle creation, so the pipeline and overlay are re-pointed whenever the window
 * is rebuilt. Initialize then binds the dashboard: a fresh node gets a new one, while a
 * deserialized node rebinds the first dashboard found among its children. The context menu and
 * property grid offer adding or removing the overlay, and each timer tick redraws it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.GeneralObject;
using NaviModel.Photogrammetry.Overlay;

namespace NaviModel.Photogrammetry.Interface
{
	public class CameraFeedViewNode : ENMSelectable
	{
		private readonly ICameraFeedOverlayDashboardFactory cameraFeedOverlayDashboardFactory;
		private readonly ICameraFeedFormFactory cameraFeedFormFactory;
		
		private ICameraFeedForm cameraFeedForm;
		private IWindowPipeline cameraFeedStreamHandler;
		/// <summary>
		/// Set by Serialize when loading; it makes Initialize rebind an existing dashboard child
		/// instead of creating one.
		/// </summary>
		private bool isLoaded;

		public ICameraFeedOverlayDashboard CameraFeedOverlayDashboard { get; private set; }

		public CameraFeedViewNode(ICameraFeedOverlayDashboardFactory cameraFeedOverlayDashboardFactory, ICameraFeedFormFactory cameraFeedFormFactory)
		{
			this.cameraFeedOverlayDashboardFactory = cameraFeedOverlayDashboardFactory;
			this.cameraFeedFormFactory = cameraFeedFormFactory;
			CreateCameraFeedForm();
		}

		public CameraFeedViewNode()
		{
			this.cameraFeedOverlayDashboardFactory = new CameraFeedOverlayDashboardFactory();
			this.cameraFeedFormFactory = new CameraFeedFormFactory(this);
			CreateCameraFeedForm();
		}

		public void SetSpaceIndicatorVisibility(bool visible)
		{
			if (CameraFeedOverlayDashboard == null)
			{
				return;
			}

			if (visible)
			{
				CameraFeedOverlayDashboard.ShowSpaceIndicator();
			}
			else
			{
				CameraFeedOverlayDashboard.HideSpaceIndicator();
			}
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

		public bool HasDashboard()
		{
			return CameraFeedOverlayDashboard != null;
		}

		public void SetWindowPipeline(IWindowPipeline windowPipeline)
		{
			this.cameraFeedStreamHandler = windowPipeline;
			// The field is assigned before the handle is read, so a later handle re-creation, seen
			// in GForm_HandleCreated, rebinds this same pipeline.
			this.cameraFeedStreamHandler.SetWindowHandle(cameraFeedForm.Handle);
		}

		public void RemoveScreenOverlay()
		{
			CameraFeedOverlayDashboard?.Delete();
			CameraFeedOverlayDashboard?.Dispose();
			CameraFeedOverlayDashboard = null;
		}

		public void CreateScreenOverlay()
		{
			CreateCameraFeedOverlayDashboard();
		}

		public void SetName(string name)
		{
			EModel.Name = name;
			cameraFeedForm.GetControl().Text = name;
		}

		public override void AddChild(ESelectable sel)
		{
			// A child that is already present is ignored, and this check also ends the nested
			// AddChild made from SetCameraFeedOverlayDashboard.
			if(this.getChildren<ESelectable>().Contains(sel))
				return;
			base.AddChild(sel);
			if (sel is ICameraFeedOverlayDashboard cameraFeedOverlayDashboard)
			{
				// Only the first dashboard child is bound; any further ones stay ordinary
				// children.
				if(this.CameraFeedOverlayDashboard != null)
					return;
				
				SetCameraFeedOverlayDashboard(cameraFeedOverlayDashboard);
			}
		}

		public override void RemoveChild(ESelectable sel, RemoveEvents mode)
		{
			// The property is cleared only when the removed child is the bound dashboard; every
			// other child passes straight to the base.
			if (sel is ICameraFeedOverlayDashboard controlOverlayDashboard && CameraFeedOverlayDashboard == controlOverlayDashboard)
			{
				CameraFeedOverlayDashboard = null;
			}
			base.RemoveChild(sel, mode);
		}

		public override EDockForm getForm()
		{
			// Null when the factory gave no form.
			return cameraFeedForm?.GetForm();
		}

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			var ctxWrap = new ContextWrap(this, items);

			// The entry toggles: remove when a dashboard is bound, add otherwise.
			if (HasDashboard())
			{
				ctxWrap.add("Remove screen overlay", RemoveScreenOverlay);
			}
			else
			{
				ctxWrap.add("Add screen overlay", CreateScreenOverlay);
			}
		}

		public override void GetDynamicGrid(dynamicGridContent dynamicGridContent)
		{
			base.GetDynamicGrid(dynamicGridContent);
			dynamicGridContent.addCategory("Video View");

			if (HasDashboard())
			{
				dynamicGridContent.addTextButton("Remove Overlay", () => "Remove screen overlay", RemoveScreenOverlay, "Remove the overlay");
			}
			else
			{
				dynamicGridContent.addTextButton("Add Overlay", () => "Add screen overlay", CreateScreenOverlay, "Add an overlay to the video window to display various data");
			}
		}

		public override bool OnTimer(int ticks)
		{
			// Redraws the overlay on each tick while a dashboard is bound; the base still decides
			// the return value.
			if (CameraFeedOverlayDashboard != null)
			{
				CameraFeedOverlayDashboard.UpdateOverlay();
			}
			return base.OnTimer(ticks);
		}

		public override void Dispose()
		{
			base.Dispose();
			// The handle event is dropped before the overlay and pipeline are torn down, so a late
			// handle creation cannot reach them.
			UnsubscribeToFormHandleEvent();
			RemoveScreenOverlay();
			cameraFeedStreamHandler?.Dispose();
			cameraFeedStreamHandler = null;
			cameraFeedForm?.Dispose();
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			// Only loading sets the flag; saving leaves it unchanged.
			if (ser.IsLoading())
			{
				isLoaded = true;
			}
		}

		/// <summary>
		/// AddChild calls back here only when no dashboard is set yet, so the property is assigned
		/// before AddChild to avoid binding twice.
		/// </summary>
		private void SetCameraFeedOverlayDashboard(ICameraFeedOverlayDashboard cameraFeedOverlayDashboard)
		{
			CameraFeedOverlayDashboard = cameraFeedOverlayDashboard;

			if (cameraFeedOverlayDashboard is ESelectable esel)
			{
				AddChild(esel);
			}

			// With no form the attach step is skipped, but Initialize still runs on the dashboard.
			if (cameraFeedForm != null)
			{
				cameraFeedOverlayDashboard.InitOverlayForm(cameraFeedForm.GetControl());
			}

			cameraFeedOverlayDashboard.Initialize();
		}

		private void CreateCameraFeedOverlayDashboard()
		{
			SetCameraFeedOverlayDashboard(cameraFeedOverlayDashboardFactory.Create());
		}

		private void CreateCameraFeedForm()
		{
			cameraFeedForm = cameraFeedFormFactory.Create();
			SubscribeToFormHandleEvent();
		}

		private void SubscribeToFormHandleEvent()
		{
			if (cameraFeedForm == null)
			{
				return;
			}
			cameraFeedForm.HandleCreated += GForm_HandleCreated;
		}

		private void UnsubscribeToFormHandleEvent()
		{
			if (cameraFeedForm == null)
			{
				return;
			}
			cameraFeedForm.HandleCreated -= GForm_HandleCreated;
		}

		private void GForm_HandleCreated(object sender, EventArgs e)
		{
			// A new native window makes the old handle stale, so the pipeline is rebuilt on the
			// new handle and the overlay is reattached to the control.
			if (sender is Control control)
			{
				cameraFeedStreamHandler?.SetWindowHandle(control.Handle);
				CameraFeedOverlayDashboard?.InitOverlayForm(control);
			}
		}

		private void InitializeNewInstance()
		{
			CreateCameraFeedOverlayDashboard();
		}

		private void InitializeLoadedInstance()
		{
			// The loop stops at the first dashboard child; with none, the node stays without an
			// overlay.
			var children = this.getChildren<ENMSelectable>();
			foreach (var child in children)
			{
				if (child is ICameraFeedOverlayDashboard cameraFeedOverlayDashboard)
				{
					SetCameraFeedOverlayDashboard(cameraFeedOverlayDashboard);
					return;
				}
			}
		}
	}
}
