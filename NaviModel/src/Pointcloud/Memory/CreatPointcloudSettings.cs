using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>Settings for writing a new point cloud file, from the open clouds or from the pictures (privacy point cloud).</summary>
    public class CreatPointcloudSettings : Host
    {
        /// <summary>Write the new cloud as a compressed (octree binary) file; without it nothing is written.</summary>
        public bool compression = true;
        /// <summary>The file the new cloud is written to.</summary>
        public string fnFull = "";
        /// <summary>Only points whose intensity lies between these fractions (0..1) of the intensity range are written.</summary>
        public double intensityfrac0 = 0, intensityfrac1 = 1;
        /// <summary>The file the privacy point cloud is written to.</summary>
        public string aprivacyfn = "";
        /// <summary>Write the privacy point cloud as PNG instead of octree binary.</summary>
        public bool png1310;
        /// <summary>Open the privacy point cloud once written.</summary>
        public bool aload = true;
        /// <summary>The size of the cloud the settings were made for, in centimetres.</summary>
        public double scale_cm;
        public double cameraOrientationFactor = 1;

        public CreatPointcloudSettings()
        {
        }

        public CreatPointcloudSettings(double scale_cm)
        {
            this.scale_cm = scale_cm;
        }

        public void Init(double cameraOrientationFactor)
        {
            this.cameraOrientationFactor = cameraOrientationFactor;
        }

        public void ExposeGui(Handler v)
        {
            v.Check("Compression", ref compression, false);
            v.File(() => fnFull, s => fnFull = s, "PointCloud file", "PointCloud (*.pc)|*.pc");
            v.Double("Intensity from (0..1)", ref intensityfrac0, "", false);
            v.Double("Intensity to (0..1)", ref intensityfrac1, "", false);
            v.File(() => aprivacyfn, s => aprivacyfn = s, "Privacy PointCloud file", "PointCloud (*.pc;*.png)|*.pc;*.png");
            v.Check("Save as PNG", ref png1310, false);
            v.Check("Open as new pointcloud", ref aload, false);
        }
    }
}
