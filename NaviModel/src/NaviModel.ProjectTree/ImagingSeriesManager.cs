using NaviModel.VideoImaging;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project tree folder of the image series: one <see cref="ImagingSeries"/> per camera. Stills are
    /// named after their time, "yyyyMMdd-HHmmss.fff" (then "@camera" when the camera is known).
    /// </summary>
    public partial class ImagingSeriesManager : ProjectTreeManager
    {
        public static string savefolder = "Images Series";

        private static readonly string[] s_ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff" };

        public static new string s_GetTypeName()
        {
            return "ImagingSeries";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public ImagingSeriesManager() : base(savefolder) { }

        /// <summary>The series of this folder, to be laid onto the terrain (see PhotoSeriesProjection.InitializeNMCM).</summary>
        public PhotoSeriesProjection getPhotoSeriesObjForDraping => new PhotoSeriesProjection(m_Children.OfType<ImagingSeries>().ToList());

        /// <summary>The time in a still's file name, or DateTime.MinValue when the name holds none.</summary>
        public static DateTime GetDateTimeFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return DateTime.MinValue;
            string name = Path.GetFileNameWithoutExtension(path);
            int at = name.IndexOf('@');
            if (at >= 0)
                name = name.Substring(0, at);
            if (DateTime.TryParseExact(name, new[] { "yyyyMMdd-HHmmss.fff", "yyyyMMdd-HHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                return time;
            return DateTime.MinValue;
        }

        /// <summary>The camera in a still's file name (after '@'), or the folder's name.</summary>
        private static string GetCameraFromPath(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            int at = name.IndexOf('@');
            return at >= 0 ? name.Substring(at + 1) : Path.GetFileName(Path.GetDirectoryName(path));
        }

        /// <summary>Adds the time-named stills of a folder to the project's image series.</summary>
        public static void AddFolder(string dir)
        {
            var manager = GlobalSingleton.DataModel.GetManager<ImagingSeriesManager>(true);
            manager._AddFolder(dir);
            manager.Refresh(manager);
        }

        /// <summary>
        /// Adds the time-named stills of a folder (and its subfolders) to this manager, one series per
        /// camera, in time order.
        /// </summary>
        public void _AddFolder(string dir)
        {
            var images = Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => s_ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Where(f => GetDateTimeFromPath(f) != DateTime.MinValue);
            foreach (var camera in images.GroupBy(GetCameraFromPath))
            {
                var series = m_Children.OfType<ImagingSeries>().FirstOrDefault(o => o.EModel.Name == camera.Key);
                if (series == null)
                {
                    series = new ImagingSeries(camera.Key);
                    AddChild(series);
                }
                series.ImagePaths = series.ImagePaths.Union(camera).OrderBy(GetDateTimeFromPath).ToList();
            }
        }

        /// <summary>
        /// The image as PNG bytes; an image larger than <paramref name="maxResolution"/> in either
        /// direction is scaled to <paramref name="targetResolution"/> first.
        /// </summary>
        public static byte[] ReadAsPNGAndLimitResolution(string path, (int, int) targetResolution, (int, int) maxResolution)
        {
            using (var image = Image.FromFile(path))
            using (var ms = new MemoryStream())
            {
                if (image.Width > maxResolution.Item1 || image.Height > maxResolution.Item2)
                {
                    using (var scaled = new Bitmap(image, new Size(targetResolution.Item1, targetResolution.Item2)))
                        scaled.Save(ms, ImageFormat.Png);
                }
                else
                    image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
