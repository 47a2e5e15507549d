using System;
using System.Windows.Forms;
using Xunit;
using static Tests.JobsG.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsG
{
    // G40: the catenary tool (log command "catenarytool") shows the length of a cable laid on a flat seabed from its
    // sliders: with R = touch-down tension / wet weight, depth D and chute height h, the hanging part is
    // L = sqrt(D^2 + 2RD) and the straight part above the water h(D+R)/L.
    public class CatenaryTests
    {
        [Fact]
        public void CatenaryLengthFollowsTheSlidersInputs()
        {
            W.Command("catenarytool");
            var f = W.Settings("Catenary");
            W.Do(() => { Open(f, "Cable properties"); Open(f, "Environment"); Open(f, "Result"); });
            // Slider positions are 0..1000 over each row's range.
            double At(string row, int pos, double min, double max)
            {
                W.Do(() => ((TrackBar)Row(f, row)).Value = pos);
                return min + (max - min) * pos / 1000.0;
            }
            At("Seabed slope", 500, -45, 45);
            double H = At("Touch down tension", 600, 0, 1000), w = At("Cable wet weight", 196, 1, 200);
            double D = At("Touch down depth", 198, 1, 500), h = At("Chute height", 250, 0, 20);
            double R = H / w, L = Math.Sqrt(D * D + 2 * R * D);
            Assert.Equal(L + h * (D + R) / L, Number(W.Do(() => Row(f, "Catenary length").Text)), 2);
            Assert.Equal(R, Number(W.Do(() => Row(f, "Bending radius mimimum").Text)), 2);
            W.Do(() => f.Close());
        }
    }
}
