using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    /// <summary>
    /// A camera's mounting on the vessel (offset in metres, heading and pitch in degrees) under the
    /// camera's name, and the folder handling of an image series taken by it.
    /// </summary>
    public class CameraType
    {
        public string m_sName;
        public double posx_m;
        public double posy_m;
        public double posz_m;
        public double heading;
        public double pitch;

        private static readonly string[] imageExtensions = { ".JPG", ".JPEG", ".PNG", ".TIF", ".TIFF", ".BMP" };

        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref posx_m, "CameraPosX", 0);
            ser.SerializeDouble(ref posy_m, "CameraPosY", 0);
            ser.SerializeDouble(ref posz_m, "CameraPosZ", 0);
            ser.SerializeDouble(ref heading, "CameraHeading", 0);
            ser.SerializeDouble(ref pitch, "CameraPitch", 0);
        }

        /// <summary>The image files directly in each folder, in folder order; missing folders give none.</summary>
        public static List<string> GetImagesFromFolders(List<string> folders)
        {
            return folders.Where(Directory.Exists)
                .SelectMany(f => Directory.GetFiles(f).Where(x => imageExtensions.Contains(Path.GetExtension(x).ToUpperInvariant())))
                .ToList();
        }

        /// <summary>The distinct folders the images lie in, in the order first met.</summary>
        public static List<string> GetFoldersFromPaths(List<string> paths)
        {
            return paths.Select(Path.GetDirectoryName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
