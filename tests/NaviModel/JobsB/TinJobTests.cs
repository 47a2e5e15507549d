using System.IO;
using System.Linq;
using NaviModel;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB
{
    // Job C21: an .xyz file dropped as "TIN model" is triangulated into a TIN survey.
    public class TinJobTests
    {
        [Fact]
        public void C21_ADroppedXyzFileBecomesATinThatCarriesItsPlane()
        {
            // z = 10 + (e - E0 - 0.5): a plane, so every triangle inside holds it exactly.
            var f = Xyz(Path.Combine(Dir(), "tin.xyz"), E0, N0, 6, (i, j) => 10 + i);
            W.Answer("TIN model");
            W.Drop(f);
            var t = W.Until(() => DM.GetProjectManager(false).getSelectables<TinSurvey>().FirstOrDefault(x => x.EModel.Name == "tin" && x.GetFastZ((E0 + 1) * 100, (N0 + 1) * 100) != int.MinValue));
            Assert.Equal(1175, W.Do(() => t.GetFastZ((E0 + 2.25) * 100, (N0 + 3.1) * 100)), 0);
            Assert.Equal(1400, W.Do(() => t.GetFastZ((E0 + 4.5) * 100, (N0 + 0.9) * 100)), 0);
            Assert.Equal(int.MinValue, W.Do(() => t.GetFastZ((E0 + 7) * 100, (N0 + 1) * 100)));
        }
    }
}
