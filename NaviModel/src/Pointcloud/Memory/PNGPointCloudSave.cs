using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// Writes points, moved by a position transform, as a PNG image. No file shows this layout; it is the
    /// program's own: the image is 1024 pixels wide and each point takes 4 pixels in a row, the first
    /// three hold x, y and z in centimetres as the 4 bytes (B, G, R, A) of a float, the fourth the colour
    /// (alpha 255); the rest of the last row is transparent black.
    /// </summary>
    public class PNGPointCloudSave
    {
        private const int Width = 1024;
        private readonly List<rgbiPoint> points;

        public PNGPointCloudSave(IPosTransform transform, List<rgbiPoint> points)
        {
            this.points = points.Select(p => PointCloudTransform.Apply(transform, p)).ToList();
        }

        public void WriteOut(BinaryWriter bw)
        {
            int height = Math.Max(1, (points.Count * 4 + Width - 1) / Width);
            var data = new byte[Width * height * 4];
            for (int k = 0; k < points.Count; k++)
            {
                var p = points[k];
                Buffer.BlockCopy(BitConverter.GetBytes((float)p.x), 0, data, k * 16, 4);
                Buffer.BlockCopy(BitConverter.GetBytes((float)p.y), 0, data, k * 16 + 4, 4);
                Buffer.BlockCopy(BitConverter.GetBytes((float)p.z), 0, data, k * 16 + 8, 4);
                data[k * 16 + 12] = p.b;
                data[k * 16 + 13] = p.g;
                data[k * 16 + 14] = p.r;
                data[k * 16 + 15] = 255;
            }
            using (var bmp = new Bitmap(Width, height, PixelFormat.Format32bppArgb))
            using (var ms = new MemoryStream())
            {
                var bits = bmp.LockBits(new Rectangle(0, 0, Width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(data, 0, bits.Scan0, data.Length);
                bmp.UnlockBits(bits);
                bmp.Save(ms, ImageFormat.Png);
                bw.Write(ms.ToArray());
            }
        }
    }
}
