using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    /// <summary>
    /// Records the screen as numbered PNG frames in a folder (one per drawn 3D frame) and packs them to
    /// out.mp4 in the temp folder with the ffmpeg.exe next to the program. The frame folder's layout is this
    /// program's own.
    /// </summary>
    public class ScreenRecorder
    {
        private readonly Rectangle bounds;
        private readonly Point mouseOrigin;
        private readonly string path;
        private readonly bool force30fps;
        private int frames;

        /// <summary>How long the recording ran; pack plays the frames over this time unless 30 fps is forced.</summary>
        public TimeSpan RecordingTime;

        /// <summary>
        /// bounds: the screen rectangle to record; Rectangle.Empty records the 3D view (the current GL
        /// viewport). mouseOrigin: the screen point of the recorded area's corner when the mouse cursor is
        /// drawn into the frames, Point.Empty for no cursor.
        /// </summary>
        public ScreenRecorder(Rectangle bounds, Point mouseOrigin, string path, bool force30fps)
        {
            this.bounds = bounds;
            this.mouseOrigin = mouseOrigin;
            this.path = path;
            this.force30fps = force30fps;
            Directory.CreateDirectory(path);
        }

        /// <summary>Stores the current frame (called when the 3D view has drawn).</summary>
        public void saveFrame()
        {
            using (Bitmap bmp = bounds.IsEmpty ? readViewport() : readScreen())
            {
                if (mouseOrigin != Point.Empty)
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        Point p = Cursor.Position;
                        Cursors.Default.Draw(g, new Rectangle(p.X - mouseOrigin.X, p.Y - mouseOrigin.Y, Cursors.Default.Size.Width, Cursors.Default.Size.Height));
                    }
                }
                bmp.Save(Path.Combine(path, "frame" + frames.ToString("D6") + ".png"), ImageFormat.Png);
            }
            frames++;
        }

        private Bitmap readScreen()
        {
            Bitmap bmp = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            return bmp;
        }

        private static Bitmap readViewport()
        {
            int[] vp = new int[4];
            GL.GetInteger(GetPName.Viewport, vp);
            Bitmap bmp = new Bitmap(vp[2], vp[3], System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, vp[2], vp[3]), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            GL.PixelStore(PixelStoreParameter.PackAlignment, 4);
            GL.ReadPixels(vp[0], vp[1], vp[2], vp[3], OpenTK.Graphics.OpenGL.PixelFormat.Bgr, PixelType.UnsignedByte, data.Scan0);
            bmp.UnlockBits(data);
            bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
            return bmp;
        }

        /// <summary>Packs the frames to out.mp4 in the temp folder; progress gets 0..1 as ffmpeg reports frames.</summary>
        public void pack(Action<double> progress)
        {
            string output = Path.Combine(Alvetro.Utils.EUtil.getTempFolder(), "out.mp4");
            double seconds = RecordingTime.TotalSeconds;
            double fps = force30fps || frames == 0 || seconds <= 0 ? 30 : frames / seconds;
            var psi = new ProcessStartInfo(Path.Combine(Alvetro.Utils.EUtil.GetInstallFolder(), "ffmpeg.exe"),
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "-y -framerate {0:0.###} -i \"{1}\" -c:v libx264 -pix_fmt yuv420p -vf \"pad=ceil(iw/2)*2:ceil(ih/2)*2\" \"{2}\"",
                    fps, Path.Combine(path, "frame%06d.png"), output))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            using (Process p = Process.Start(psi))
            {
                string line;
                while ((line = p.StandardError.ReadLine()) != null)
                {
                    Match m = Regex.Match(line, @"frame=\s*(\d+)");
                    if (m.Success && frames > 0)
                        progress(Math.Min(1.0, int.Parse(m.Groups[1].Value) / (double)frames));
                }
                p.WaitForExit();
            }
            progress(1.0);
        }
    }
}
