using System.IO;
using System.Linq;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsA2
{
    // A6: ASCII import with a template, in the main window behind the licence check.
    public class ImportJobs
    {
        // A dropped file of columns no loader knows goes down DM.doDrop's chain to the ASCII import form, whose licence
        // feature (AsciiImporter) the table does not grant; the file association's template (importAutomatic, behind
        // the same feature) then imports it as the program does after the check: a polyline of the file's points.
        [Fact]
        public void A6_AFileOfUnknownColumnsImportsWithItsTemplate()
        {
            var w = MainWindow.Instance;
            string fn = Path.Combine(MainWindow.Dir(), "Route.q7");
            File.WriteAllText(fn, "name;east;north;depth\nP1;1000.0;2000.0;12.5\nP2;1003.0;2004.0;13.5\nP3;1003.0;2010.0;14.5\n");
            // The template as the form's "Save Template..." stores it: "<object>.<name>.txt", columns 2, 3, 4, for .q7 files.
            string tpl = Path.Combine(Directory.CreateDirectory(AsciiImportForm.GetTemplateFolder()).FullName, "Polyline.Route.txt");
            new Alvetro.Common.ESerializer.ESerializer(tpl, true).Save(new GeneralPolyline.ImportTemplate { Easting = "2", Northing = "3", Depth = "4", FileExtension = "q7" }, "ImportTemplate");

            w.Answer();
            w.Drop(fn);
            Assert.Contains("\nAsciiImporter\n", w.Message("Missing Program Feature"));
            Assert.Empty(w.Do(() => MainWindow.DM.getSelectables<GeneralPolyline>()));

            Assert.Equal(tpl, ((string)AsciiImportForm.GetFileAssociations()["q7"]).Replace('\\', '/'));
            Assert.True(w.Do(() => MainWindow.DM.LoadAsciiFile(fn, tpl)));
            var line = w.Do(() => MainWindow.DM.getSelectables<GeneralPolyline>().Single());
            var box = w.Do(() => line.GetBoundingBox());
            Assert.Equal(new[] { 1000.0, 1003, 2000, 2010, 12.5, 14.5 }, new[] { box.xmin, box.xmax, box.ymin, box.ymax, box.zmin, box.zmax }.Select(v => v / 100));
            Assert.Equal(1100, w.Do(() => line.Length2D_cm), 6);
            File.Delete(tpl);
        }
    }
}
