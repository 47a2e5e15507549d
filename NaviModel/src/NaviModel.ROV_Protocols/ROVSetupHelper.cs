using System.Linq;
using NaviModel.VideoDisplay;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.ROV_Protocols
{
    /// <summary>
    /// Sets up the program for piloting a vehicle: the project tree with the properties below it,
    /// a map view, the camera manager with the vehicle's camera, and the live data overlay on it.
    /// </summary>
    internal static class ROVSetupHelper
    {
        /// <summary>The stream BlueROV-type vehicles (ArduSub companion) send to the topside.</summary>
        private const string ArduSubCameraAddress = "udp://0.0.0.0:5600";

        public static void PinProjectTreeAndPropertyView()
        {
            var mf = GlobalSingleton.MF;
            if (mf == null) return;
            mf._TreeForm.Show(mf.DockPanel, DockState.DockLeft);
            mf._PropForm.Show(mf._TreeForm.Pane, DockAlignment.Bottom, 0.45);
        }

        /// <summary>Adds a 3D map view when the project has none.</summary>
        public static void PinMapView()
        {
            var views = GlobalSingleton.DataModel.GetViews();
            if (views == null || views.getSelectables<NM3DViewNode>().Count > 0) return;
            NM3DViewNode vn = ENMSelectable.CreateAndNotify<NM3DViewNode>();
            views.AddChild(vn, true);
        }

        public static void AddCameraManager()
        {
            GlobalSingleton.DataModel.GetManager<CamerasManager>(true);
        }

        public static void AddBlueROVCamera(string name) => AddCamera(name, ArduSubCameraAddress);
        public static void AddFlappyCamera(string name) => AddCamera(name, ArduSubCameraAddress);
        public static void AddSimulatorCamera(string name, string address) => AddCamera(name, address);
        public static void AddVideoRayDefenderCamera(string name, string address) => AddCamera(name, address);

        public static void AddBlueROVCameraOverlay(ROV rov) => AddOverlay(rov);
        public static void AddSimulatorCameraOverlay(ROV rov) => AddOverlay(rov);
        public static void AddVideoRayDefenderCameraOverlay(ROV rov) => AddOverlay(rov);

        /// <summary>A camera of that name is made once; a second vehicle setup keeps the first.</summary>
        private static void AddCamera(string name, string address)
        {
            var manager = GlobalSingleton.DataModel.GetManager<CamerasManager>(true);
            if (FindCamera(manager, name) != null) return;
            manager.OnCreate(name, address);
        }

        /// <summary>Shows the live data dashboard over the vehicle's camera picture.</summary>
        private static void AddOverlay(ROV rov)
        {
            var manager = GlobalSingleton.DataModel.GetManager<CamerasManager>(false);
            var camera = manager == null ? null : FindCamera(manager, ROV.CameraName);
            camera?.OnAddScreenOverlay();
        }

        private static CameraInstance FindCamera(CamerasManager manager, string name)
        {
            return manager.GetCameras().FirstOrDefault(c => c != null && c.EModel.Name == name);
        }
    }
}
