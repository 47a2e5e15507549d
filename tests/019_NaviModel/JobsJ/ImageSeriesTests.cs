using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using NaviModel;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsJ
{
    public class ImageSeriesTests
    {
        [Fact] // J60: a dropped folder of georeferenced JPGs (world files beside them) is offered as an image series, whose load
               // asks for the LoadGeoImage program feature: the feature table (not in the sources; its stand-in grants none) refuses it.
        public void DroppedImageFolderRunsToTheGeoImageFeatureCheck()
        {
            string d = Dir();
            for (int i = 0; i < 3; i++)
            {
                using (var b = new Bitmap(32, 24))
                {
                    using (var g = Graphics.FromImage(b)) g.Clear(Color.FromArgb(40 * i, 100, 200));
                    b.Save(Path.Combine(d, "img" + i + ".jpg"), ImageFormat.Jpeg);
                }
                File.WriteAllText(Path.Combine(d, "img" + i + ".jgw"), "0.5\n0\n0\n-0.5\n" + (1000 + 16 * i) + "\n2000\n");
            }
            W.Answer("Image Series");
            W.Drop(d);
            Assert.Contains("LoadGeoImage", W.Message("Missing Program Feature"));
            Assert.Empty(W.Do(() => DM.getSelectables<GeoImageLibrary>()));
        }
    }
}
