using System;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;

namespace Alvetro.DBIO
{
    /// <summary>
    /// A georeferenced image: packed colours per pixel and the affine pixel (centre) to geo (metres) matrix
    /// read from the image's world file.
    /// </summary>
    public abstract class ImageReader
    {
        public int width;
        public int height;
        public EMatrix3D image_pxl_ToGeo_m = EMatrix3D.EYE();

        public abstract int this[int x, int y] { get; }

        /// <summary>The world file beside an image: extension's first and last letter + 'w' (a.tif -> a.tfw).</summary>
        public static string worldFileName(string fn)
        {
            string ext = Path.GetExtension(fn);
            if (string.IsNullOrEmpty(ext) || ext.Length < 3)
                return Path.ChangeExtension(fn, ".wld");
            return Path.ChangeExtension(fn, "." + ext[1] + ext[ext.Length - 1] + "w");
        }

        /// <summary>
        /// Reads the six world file lines (x size, row rotation, column rotation, y size, x and y of the
        /// upper-left pixel centre); false when the file is missing or not six numbers.
        /// </summary>
        /// <summary>Reads the image's georeferencing (pixel to metres) from its world file; readers of formats that carry it in the file override this.</summary>
        public virtual bool readWorldCoordinates(string fn) => tryReadWorldfile(worldFileName(fn));

        public bool tryReadWorldfile(string wfn)
        {
            try
            {
                if (!File.Exists(wfn))
                    return false;
                string[] lines = File.ReadAllLines(wfn);
                double[] v = new double[6];
                int n = 0;
                foreach (string line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    if (n == 6 || !double.TryParse(line.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[n]))
                        return false;
                    n++;
                }
                if (n != 6)
                    return false;
                image_pxl_ToGeo_m = new EMatrix3D(new double[] { v[0], v[2], v[4], v[1], v[3], v[5], 0, 0, 1 });
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
