using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using NaviModel;
using NaviModel.Tide;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsH2
{
    // N66: ports typed in, in the main window behind the licence check.
    public class TideJobs
    {
        /// <summary>The harmonic sum of one S2 constant (30 deg/h) of this amplitude and phase at t (UTC).</summary>
        static double S2(DateTime t, double amplitude, double phase) =>
            amplitude * Math.Cos((phase - 30 * (t.Hour + t.Minute / 60.0)) * Math.PI / 180);

        // "Add port and tidal parameters..." on the ports makes the port typed (position, mean sea level, the S2 constant, the
        // harmonic method); its "Tide calculator..." gives the harmonic sum at the time typed and keeps it when asked; its
        // "Add secondary port..." makes a port of the same constants scaled and shifted by what is typed; its "Tide graph..."
        // docks its tide over the days the graph window shows.
        [Fact]
        public void APortTypedInCalculatesItsTideAndItsSecondaryPorts()
        {
            var ports = W.Do(() => DM.GetManager<Tide>(true));
            W.Answer();
            W.Context(ports, "Add port and tidal parameters...");
            W.Fill("Add Port", ("Port name", "Quay"), ("Easting", "1000.5"), ("Northing", "2000.25"), ("Mean sea level", "2.5"),
                ("S2 amplitude", "0.3"), ("S2 phase", "100"), ("Use Admiralty method", "false"));
            var port = W.Until(() => ports.m_Children.OfType<PortList>().FirstOrDefault(p => p.Name == "Quay"));
            Assert.Equal(new[] { 1000.5, 2000.25, 2.5 }, W.Do(() => new[] { port.location.x, port.location.y, port.MeanSeaLevel }));

            var t = new DateTime(2024, 3, 1, 6, 0, 0);
            W.Context(port, "Tide calculator...");
            var calc = W.Settings("Tide Calculator - Quay");
            W.Do(() =>
            {
                Row(calc, "Calculation time").Text = t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                ((System.Windows.Forms.CheckBox)Row(calc, "Save tide calculation")).Checked = true;
                Click(calc, "Calculate Tide");
            });
            W.Do(() => Click(calc, "OK"));
            Assert.True(W.Wait(() => (bool)Field(port, "persistedCalculatorTide")));
            Assert.Equal(2.5 + S2(t, 0.3, 100), (double)Field(port, "calculatedTide_m"), 6);

            W.Context(port, "Add secondary port...");
            W.Fill("Secondary Port", ("Scale factor ", "0.5"), ("Hour offset ", "1"));
            var secondary = W.Until(() => port.m_Children.OfType<PortList>().FirstOrDefault());
            Assert.Equal("Quay Secondary", secondary.Name);
            // The secondary port's calculator is a new one, on the Admiralty method (its default), whatever its primary's.
            var admiralty = W.Do(() => port.calc.Clone(port.calc));
            admiralty.useAdmiralityMethod = true;
            foreach (var at in new[] { t, t.AddHours(5) })
                Assert.Equal(2.5 + 0.5 * admiralty.GetTideAtTime(at.AddHours(1)), W.Do(() => secondary.calc.GetTideAtTime(at, secondary.MeanSeaLevel)), 6);

            W.Context(port, "Tide graph...");
            var view = W.Until(() => W.Form.DockPanel.Contents.OfType<TideDataView>().FirstOrDefault(v => v.Text == "Quay"));
            var heights = W.Do(() => view.tideGraphPainterControl.painter.lines.Single().pts.Select(p => p.y).ToList());
            Assert.True(heights.Count > 96);
            Assert.InRange(heights.Min(), 2.2 - 1e-6, 2.21);
            Assert.InRange(heights.Max(), 2.79, 2.8 + 1e-6);
        }

        // "Edit..." on a typed port: the constants typed there are the ones its project saves (its constant list).
        [Fact]
        public void APortsEditedConstantsAreTheOnesItSaves()
        {
            var ports = W.Do(() => DM.GetManager<Tide>(true));
            W.Answer();
            W.Context(ports, "Add port and tidal parameters...");
            W.Fill("Add Port", ("Port name", "Jetty"), ("S2 amplitude", "0.3"), ("S2 phase", "100"));
            var port = W.Until(() => ports.m_Children.OfType<PortList>().FirstOrDefault(p => p.Name == "Jetty"));
            W.Context(port, "Edit...");
            W.Fill("Edit Port", ("S2 amplitude", "0.6"));
            Assert.True(W.Wait(() => port.calc.Constants.Any(c => c.Item1 == "S2" && c.Item2.Amplitude_m == 0.6)));
            Assert.StartsWith("S2;0.6;100;", Assert.Single((System.Collections.Generic.List<string>)Field(port, "Dictstringlist")));
        }

        static object Field(object o, string name) => W.Do(() => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o));
    }
}
