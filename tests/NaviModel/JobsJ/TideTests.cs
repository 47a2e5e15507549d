using System;
using System.IO;
using System.Linq;
using NaviModel.Tide;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsJ
{
    // N. Tide, in the main window behind the licence check.
    public class TideTests
    {
        static PortList DropPort(string name, string samples)
        {
            string fn = Path.Combine(Dir(), name + ".etd");
            File.WriteAllText(fn, "Tide Information\nPortID : 7\nName : " + name + "\nEasting : 1000.5\nNorthing : 2000.25\nMeanSeaLevel : 2.5\n" +
                "UTCTimeOffset : 0\nUse Admirality method : False\nConstant :S2,1.2,40\nConstant :S4,0.3,100\nConstant :S6,0.1,200\n" + samples);
            W.Answer("Tide file");
            W.Drop(fn);
            return W.Until(() => DM.GetManager<Tide>(true).m_Children.OfType<PortList>().FirstOrDefault(p => p.Name == name));
        }

        [Fact] // N66: a dropped .etd becomes a port; its current tide (the port's 10 s timer) is the harmonic sum of the file's constants.
        public void DroppedTideFileGivesAPortWhoseTideIsTheHarmonicSum()
        {
            var port = DropPort("Harbour", "");
            Assert.Equal(new[] { 1000.5, 2000.25, 2.5 }, W.Do(() => new[] { port.location.x, port.location.y, port.MeanSeaLevel }));
            Assert.Equal(new[] { "S2", "S4", "S6" }, W.Do(() => port.calc.Constants.Select(c => c.Item1).ToArray()));

            W.Until(() => port.timecalculation != default(DateTime) ? port : null, 30);
            var (t, tide) = W.Do(() => (port.timecalculation, port.currentTide_m));
            double h = t.Hour + t.Minute / 60.0 + t.Second / 3600.0, r = Math.PI / 180;
            double expected = 2.5 + 1.2 * Math.Cos((40 - 30 * h) * r) + 0.3 * Math.Cos((100 - 60 * h) * r) + 0.1 * Math.Cos((200 - 90 * h) * r);
            Assert.Equal(expected, tide, 6);
        }

        [Fact] // N66's own check: a sample line whose height does not parse is logged and skipped; the others are kept.
        public void TideFileSampleThatDoesNotParseIsSkipped()
        {
            var port = DropPort("Pier", "2024-01-02T10:00:00 1.5\n2024-01-02T10:30:00 abc\n2024-01-02T11:00:00 1.75\n");
            var samples = W.Do(() => port.TideValueList.ToList());
            Assert.Equal(new[] { 10, 11 }, samples.Select(s => s.Item1.Hour));
            Assert.Equal(new[] { 1.5, 1.75 }, samples.Select(s => s.Item2));
        }
    }
}
