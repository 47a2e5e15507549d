using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Alvetro.Common.MGeometry;
using OpenTK;

namespace NaviModel.Pictures
{
    /// <summary>
    /// A picture placed in the model at the pose it was taken from (see <see cref="PictureAlignments"/>).
    /// Positions are in centimetres in the frame x = east, y = -height, z = north; the camera looks
    /// along its z axis, x to the right, y down.
    /// </summary>
    public class SnapShot : ENMSelectable
    {
        /// <summary>Pixel (i, j) looks along (i * PixelAngle + imageCenter.x, j * PixelAngle + imageCenter.y, 1).</summary>
        private const double PixelAngle = 0.0001;

        public readonly PictureFileInfo fi;
        private readonly PictureAlignments alignments;
        private Vector3 position;
        /// <summary>Turns a camera direction into a model direction.</summary>
        public Matrix3 inv = Matrix3.Identity;
        public EVector2D imageCenter = new EVector2D(0, 0);

        public SnapShot(PictureAlignments alignments, PictureFile picture, PictureFileInfo fi) : base(fi.SimpleName)
        {
            this.alignments = alignments;
            this.fi = fi;
        }

        public Vector3 GetPosition() => position;

        private string SnapshotFile(string projectFolder) => Path.Combine(ProjectTree.PicturesFolder(projectFolder), "Snapshots", fi.SimpleName);

        /// <summary>Keeps a copy of the full picture in the "Snapshots" folder beside it.</summary>
        public void SaveFullAndCopy()
        {
            var folder = Path.Combine(Path.GetDirectoryName(fi.FullName), "Snapshots");
            Directory.CreateDirectory(folder);
            File.Copy(fi.FullName, Path.Combine(folder, fi.SimpleName), true);
        }

        /// <summary>Sets the pose from the alignments and the image centre from the picture size, without loading the pixels.</summary>
        public void LoadFast(string projectFolder)
        {
            using (var s = File.OpenRead(File.Exists(SnapshotFile(projectFolder)) ? SnapshotFile(projectFolder) : fi.FullName))
            using (var image = Image.FromStream(s, false, false))
                imageCenter = new EVector2D(-image.Width / 2 * PixelAngle, -image.Height / 2 * PixelAngle);

            if (!alignments.TryGetPose(fi.SimpleName, out var pose))
                return;
            position = new Vector3((float)(pose[0] * 100), (float)(-pose[2] * 100), (float)(pose[1] * 100));
            var h = pose[3] * Math.PI / 180;
            var forward = new Vector3((float)Math.Sin(h), 0, (float)Math.Cos(h));
            var right = new Vector3((float)Math.Cos(h), 0, (float)-Math.Sin(h));
            var down = new Vector3(0, 1, 0);
            var heading = new Matrix3(right, down, forward);
            inv = Matrix3.CreateRotationZ((float)(pose[5] * Math.PI / 180)) * Matrix3.CreateRotationX((float)(pose[4] * Math.PI / 180)) * heading;
        }

        /// <summary>The picture, turned upright by its EXIF orientation.</summary>
        public Image LoadCorrectOrientation(string projectFolder)
        {
            var fn = File.Exists(SnapshotFile(projectFolder)) ? SnapshotFile(projectFolder) : fi.FullName;
            Image image;
            using (var s = File.OpenRead(fn))
                image = new Bitmap(Image.FromStream(s));
            using (var original = Image.FromFile(fn))
                if (Array.IndexOf(original.PropertyIdList, 0x0112) >= 0)
                {
                    switch (original.GetPropertyItem(0x0112).Value[0])
                    {
                        case 3: image.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                        case 6: image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                        case 8: image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
                    }
                }
            return image;
        }

        /// <summary>
        /// The upright picture with its privacy mask applied: once the mask of the picture is complete, its
        /// image data (the edited picture, 4 bytes per pixel) replaces the pixels.
        /// </summary>
        public Image LoadCorrectOrientationPrivacyFix(string projectFolder)
        {
            var image = LoadCorrectOrientation(projectFolder);
            var pfp = new PicturePropertyStore(ProjectTree.PicturesFolder(projectFolder)).GetProperty(fi.hash);
            if (!pfp.privacyMaskComplete || pfp.privacyMaskImageData?.Length != 4 * image.Width * image.Height)
                return image;
            var fixedImage = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            var data = fixedImage.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pfp.privacyMaskImageData, 0, data.Scan0, pfp.privacyMaskImageData.Length);
            fixedImage.UnlockBits(data);
            image.Dispose();
            return fixedImage;
        }
    }
}
