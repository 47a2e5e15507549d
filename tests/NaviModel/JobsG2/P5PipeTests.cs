using System.IO;
using System.Linq;
using System.Reflection;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG2.Steps;

namespace Tests.JobsG2
{
    // G41: the program's own UKOOA pipe file (.p5pipe: "#key=value" header, then "x y z" lines in the #unit given
    // before them; values before "#unit" are in metres) dropped
    // becomes a pipe; the project's save (behind its SaveProject check) writes it into the project's P5Pipes folder
    // in metres, and that file dropped again gives the same pipe.
    public class P5PipeTests
    {
        [Fact]
        public void P5PipeFileLoadsSavesWithTheProjectInMetresAndReadsBack()
        {
            var input = Path.Combine(Dir(), "Flowline.p5pipe");
            File.WriteAllText(input, "#P594SOURCE=flow.p594\n#pipe=Flowline 7\n#pipeDiameter=0.4064\n#pipeDiameterInHeader=16 inch\n#unit=cm\n" +
                "50010000 664000000 -12050\n50015000 664005000 -12100\n50023000 664008000 -11980\n");
            EUkooaP5Pipe[] Pipes() => W.Do(() => DM.getSelectables<EUkooaP5Pipe>().Where(p => p.Name == "Flowline 7").ToArray());
            W.Answer("UKooa");
            W.Drop(input);
            var pipe = W.Until(() => Pipes().FirstOrDefault());
            Assert.Equal(("flow.p594", 0.4064, "16 inch"), (pipe.Source, pipe.Diameter, pipe.DiameterInHeader));
            var points = new[] { (500100.0, 6640000.0, -120.5), (500150.0, 6640050.0, -121.0), (500230.0, 6640080.0, -119.8) };
            Assert.Equal(points, W.Do(() => pipe.Coordinates.m_vPoints.Select(p => (p.x, p.y, p.z)).ToArray()));

            W.Answer();
            W.Menu("savetoolstripbutton");
            Assert.Contains("\nSaveProject\n", W.Message("Missing Program Feature"));
            W.Do(() => typeof(DataModel).GetMethod("savenow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(DM, new object[] { DM.ProjectStyle }));
            string saved = W.Do(() => pipe.selFileInfo.filepath);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(W.ProjectFile), "Data", "P5Pipes"), Path.GetDirectoryName(saved));
            Assert.Equal(".p5pipe", Path.GetExtension(saved));
            var lines = File.ReadAllLines(saved);
            Assert.Equal(new[] { "#p594Source=flow.p594", "#pipe=Flowline 7", "#unit=m" }, lines.Take(3));
            Assert.Contains("#pipeDiameter=0.406400", lines);
            Assert.Equal(new[] { "500100.00000 6640000.00000 -120.50000", "500150.00000 6640050.00000 -121.00000", "500230.00000 6640080.00000 -119.80000" },
                lines.Where(l => !l.StartsWith("#")));

            W.Answer("UKooa");
            W.Drop(saved);
            Assert.True(W.Wait(() => Pipes().Length == 2));
            var again = Pipes().Last();
            Assert.Equal(("flow.p594", 0.4064, "16 inch"), (again.Source, again.Diameter, again.DiameterInHeader));
            Assert.Equal(points, W.Do(() => again.Coordinates.m_vPoints.Select(p => (p.x, p.y, p.z)).ToArray()));
        }
    }
}
