using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsA2
{
    // A6: ASCII import with a template, in the main window behind the licence check.
    public class ImportJobs
    {
        static double[] Box(GeneralPolyline line) => MainWindow.W.Do(() =>
        {
            var b = line.GetBoundingBox();
            return new[] { b.xmin, b.xmax, b.ymin, b.ymax, b.zmin, b.zmax }.Select(v => v / 100).ToArray();
        });

        // A dropped file of columns no loader knows goes down DM.doDrop's chain to the ASCII import form, whose licence
        // feature (AsciiImporter) the table does not grant. Behind the check, the form as OpenAsciiImportForm opens it
        // (the file, the program's importables): "Polyline" picked, its columns set in the grid, "Save Template..."
        // stores the template for files of the test's extension, Import makes a polyline of the file's points; a second
        // such file then imports with the saved template as its drop does behind the same feature (importAutomatic).
        [Fact]
        public void A6_AFileOfUnknownColumnsImportsThroughTheImportForm()
        {
            var w = MainWindow.Instance;
            // The template folder is the machine's: the template and its extension are this run's own.
            string name = "Route" + Guid.NewGuid().ToString("N").Substring(0, 6), ext = "q" + name.Substring(5);
            string dir = MainWindow.Dir(), fn = Path.Combine(dir, "Route." + ext), second = Path.Combine(dir, "Other." + ext);
            File.WriteAllText(fn, "name;east;north;depth\nP1;1000.0;2000.0;12.5\nP2;1003.0;2004.0;13.5\nP3;1003.0;2010.0;14.5\n");
            File.WriteAllText(second, "name;east;north;depth\nQ1;1100.0;2100.0;2.5\nQ2;1106.0;2108.0;3.5\n");
            string tpl = Path.Combine(AsciiImportForm.GetTemplateFolder(), "Polyline." + name + ".txt");

            w.Answer();
            w.Drop(fn);
            Assert.Contains("\nAsciiImporter\n", w.Message("Missing Program Feature"));
            Assert.Empty(w.Do(() => MainWindow.DM.getSelectables<GeneralPolyline>()));

            w.Form.BeginInvoke(new Action(() =>
            {
                var form = new AsciiImportForm();
                form.OpenPath(new List<string> { fn });
                form.SetImportables((List<Alvetro.Utils.EImportableBuilder>)MainWindow.Call(MainWindow.DM, "getImportables"));
                form.ShowDialog(w.Form);
            }));
            var f = w.Dialog<AsciiImportForm>();
            w.Do(() =>
            {
                f.ImportableList.SelectedItem = "Polyline";
                var template = MainWindow.All(f).OfType<PropertyGrid>().Single().SelectedObject;
                foreach (var (row, value) in new[] { ("Easting", "2"), ("Northing", "3"), ("Depth", "4"), ("FileExtension", ext) })
                    TypeDescriptor.GetProperties(template)[row].SetValue(template, value);
            });
            w.Form.BeginInvoke(new Action(() => MainWindow.Click(f, "Save Template...")));
            w.Fill("Save Template", ("Template name", name));
            try
            {
                Assert.True(w.Wait(() => File.Exists(tpl)));
                w.Do(() => MainWindow.Click(f, "Import"));
                Assert.Equal(DialogResult.OK, w.Do(() => f.DialogResult));
                var line = (GeneralPolyline)w.Do(() => f.importedObjects.Single());
                Assert.Equal(new[] { 1000.0, 1003, 2000, 2010, 12.5, 14.5 }, Box(line));
                Assert.Equal(1100, w.Do(() => line.Length2D_cm), 6);

                Assert.Equal(tpl.Replace('\\', '/'), ((string)AsciiImportForm.GetFileAssociations()[ext]).Replace('\\', '/'));
                Assert.True(w.Do(() => MainWindow.DM.LoadAsciiFile(second, tpl)));
                var other = w.Do(() => MainWindow.DM.getSelectables<GeneralPolyline>().Single());
                Assert.Equal(new[] { 1100.0, 1106, 2100, 2108, 2.5, 3.5 }, Box(other));
            }
            finally
            {
                File.Delete(tpl);
            }
        }
    }
}
