using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    /// <summary>The XY/Z rows beyond AutoControl's text rows in the project's unit, called as 019 calls them.</summary>
    [Collection("WinForms")]
    public class ProjectUnitRowsTests
    {
        private const double usft = 3937.0 / 1200; // US survey feet per metre (the scheme's XY unit)
        private const double ft = 1 / 0.3048; // international feet per metre (its Z unit)

        // As CatenaryTool.cs:47 and NMRunline.cs:1226 call them.
        private class Catenary : AutoForm.Host
        {
            public double hc = 10, DCC_m = 100;

            public void ExposeGui(AutoControl.Handler v)
            {
                v.SliderWithXYUnit("Chute height", ref hc, 0, 20, 1, false);
                v.DoubleButtonXYUnit("DCC", ref DCC_m, "GetPosition", i => { }, modifyBeforeSend: true);
            }
        }

        // As the pipe digitizing, sample and point-size grids of 019 list them (member in cm, in m, a slider in m).
        private class Pipe : dynamicGridContent.IPropertyHost
        {
            public double m_dDiameter_cm = 50, sampleDepth_m = 2, pointsize_m = 0.1;

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.currentClientObject = this;
                dgc.addDoubleWithXYUnit("Pipe Diameter", "m_dDiameter_cm", 0.01, "Diameter of new pipes created");
                dgc.addDoubleWithZUnit("Sample height", "sampleDepth_m", 1, "Height of each sample element");
                dgc.addSliderWithXYUnit("Point size", "pointsize_m", 0.01, 1, "", false);
            }
        }

        private static double Num(Control c) => double.Parse(c.Text, CultureInfo.InvariantCulture);

        [Fact]
        public void GridRowsSlidersButtonRowsAndAskedNumbersShowUsFeetAndReadBackMetres()
        {
            GlobalUnitScheme.SetUSFT();
            try
            {
                // Grid rows: shown in feet, typed feet written back in the member's own unit.
                var pipe = new Pipe();
                var dgc = new dynamicGridContent(pipe);
                PropertyDescriptorCollection p = dgc.GetProperties();
                Assert.Equal(new[] { "Pipe Diameter [usft]", "Sample height [ft]", "Point size [usft]" }, p.Cast<PropertyDescriptor>().Select(x => x.DisplayName));
                Assert.Equal(0.5 * usft, (double)p[0].GetValue(dgc), 9);
                Assert.Equal(2 * ft, (double)p[1].GetValue(dgc), 9);
                Assert.Equal(0.1 * usft, (double)p[2].GetValue(dgc), 9);
                p[0].SetValue(dgc, 3.0);
                p[1].SetValue(dgc, 10.0);
                p[2].SetValue(dgc, 2.0);
                Assert.Equal(300 / usft, pipe.m_dDiameter_cm, 9);
                Assert.Equal(3.048, pipe.sampleDepth_m, 9);
                Assert.Equal(2 / usft, pipe.pointsize_m, 9);
                // The slider's bounds stay in metres: 10 usft is past its 1 m.
                p[2].SetValue(dgc, 10.0);
                Assert.Equal(1, pipe.pointsize_m, 9);

                // A slider row and a number row with a button.
                var cat = new Catenary();
                using (var f = new AutoForm(cat, "Catenary"))
                {
                    f.Show();
                    var rows = AutoFormTests.Rows(f);
                    Assert.Equal("Chute height [usft] (32.81)", rows[0].label);
                    Assert.Equal("DCC [usft]", rows[1].label);
                    Assert.Equal(100 * usft, Num(rows[1].editor), 9);
                    ((TrackBar)rows[0].editor).Value = 250; // a quarter of 0..65.6 usft
                    rows[1].editor.Text = "32.8083333333";
                    Assert.Equal(5, cat.hc, 9);
                    Assert.Equal(10, cat.DCC_m, 6);
                }

                // Asked numbers (ETrack/PolylineCollectionParameters: "Record distance{XY;1}|Max allowed gap{XY;10}", read as metres).
                string[] labels = null;
                double shown = 0;
                EventHandler idle = null;
                idle = (s, e) =>
                {
                    var f = Application.OpenForms.OfType<AutoForm>().FirstOrDefault(x => x.Visible);
                    if (f == null)
                        return;
                    Application.Idle -= idle;
                    var rows = AutoFormTests.Rows(f);
                    labels = rows.Select(r => r.label).ToArray();
                    shown = Num(rows[1].editor);
                    rows[2].editor.Text = "65.6166666667";
                    f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                };
                Application.Idle += idle;
                var v = AutoForm.GetDoublesFromUser("Pipe Record Interpolation", "Save as Pipetracker", "Record distance{XY;1}|Max allowed gap{XY;10}", false);
                Assert.Equal(new[] { "Pipe Record Interpolation", "Record distance [usft]", "Max allowed gap [usft]" }, labels);
                Assert.Equal(usft, shown, 9);
                Assert.Equal(1, v[0], 9);
                Assert.Equal(20, v[1], 6);
            }
            finally
            {
                GlobalUnitScheme.SetMetric();
            }
        }
    }
}
