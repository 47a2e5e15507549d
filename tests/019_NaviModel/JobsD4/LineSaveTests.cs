using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Runline;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD4
{
    // D27 "Export" of a line as .dxf .shp .obj .rln .rlx: each item's writer needs a LineExport* (or ExportWavefrontOBJ)
    // feature that the licence table's stand-in does not grant, so the tests do what the program does after the check,
    // with its own writers, and read the files back.
    public class LineSaveTests
    {
        static readonly (double e, double n, double z)[] Input = { (0, 0, -10), (100, 50, -12), (200, 0, -11), (300, 40, -9) };
        static readonly CultureInfo C = CultureInfo.InvariantCulture;
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        static void AssertInput(IEnumerable<(double e, double n, double z)> read, int digits = 3)
        {
            var r = read.ToList();
            Assert.Equal(Input.Length, r.Count);
            for (int i = 0; i < Input.Length; i++)
            {
                Assert.Equal(Input[i].e, r[i].e, digits);
                Assert.Equal(Input[i].n, r[i].n, digits);
                Assert.Equal(Input[i].z, r[i].z, digits);
            }
        }

        // AutoCAD (saveAsAutocad: createAutoCadDrawing(pcp).save) writes one 3D POLYLINE of VERTEX entities (10/20/30);
        // ESRI Shape (saveAsShape, grid: addPolyline into a ShapeFile, save) is read back by a drop, answered
        // "ESRI Shape" (NMShapeFile). The DXF's own load (behind LoadCADFiles) reads through the Teigha stand-in, which
        // reads no drawing, so the DXF's text is read.
        [Fact]
        public void DxfAndShapeWritersWriteTheVertices()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Cad line", Input);
            var pcp = w.Do(() => line.getPolylines());
            string dir = MainWindow.Dir(), dxf = Path.Combine(dir, "Line.dxf"), shp = Path.Combine(dir, "Line.shp");

            var drawing = (NaviModel.AutoCad.AutoCadDrawing)MainWindow.Call(typeof(PolylineCollectionParameters), "createAutoCadDrawing", pcp);
            w.Do(() => drawing.save(dxf, null, false));
            var t = File.ReadAllLines(dxf).Select(s => s.Trim()).ToList();
            var v = new List<(double, double, double)>();
            for (int i = 0; i + 1 < t.Count; i += 2)
                if (t[i] == "0" && t[i + 1] == "VERTEX")
                {
                    var g = new Dictionary<string, double>();
                    for (int j = i + 2; j + 1 < t.Count && t[j] != "0"; j += 2) if (t[j].Length == 2 && t[j][1] == '0') g[t[j]] = double.Parse(t[j + 1], C);
                    v.Add((g["10"] - Steps.E0, g["20"] - Steps.N0, g["30"]));
                }
            AssertInput(v);
            Assert.Contains("Cad line", t);

            var sf = new Alvetro.Utils.ShapeFile();
            MainWindow.Call(typeof(PolylineCollectionParameters), "addPolyline", pcp.vv_m[0], sf, pcp.GetLineWithoutRemovingIt(0));
            w.Do(() => sf.save(shp, MainWindow.DM.GetGeodesy()));
            w.Answer("ESRI Shape");
            w.Drop(shp);
            var loaded = w.Until(() => MainWindow.DM.getSelectables<NMShapeFile>().FirstOrDefault());
            Assert.Contains(w.Recent, m => m.StartsWith("What to create?: Line.shp"));
            AssertInput(w.Do(() => loaded.getPolylines().vv_m.Single().Select(p => (p.x - Steps.E0, p.y - Steps.N0, p.z)).ToList()));
        }

        // Wavefront OBJ (saveAsOBJ, one line, original diameter): SaveOBJIndividualMeshes rounds the line's corners
        // (1 m arcs) and puts a 1 m ring of 16 points round each point of it, ExportOBJ writes them in centimetres as
        // (x, -z, -y): the first and last rings sit round the first and last vertices.
        [Fact]
        public void ObjWriterPutsRingsAlongTheLine()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Tube line", Input);
            var pcp = w.Do(() => line.getPolylines());
            string fn = Path.Combine(MainWindow.Dir(), "Line.obj");
            w.Do(() =>
            {
                var args = new object[] { new List<PolylineCollectionParameters> { pcp }, 0.0, (ushort)16, true, false, new CaltaTec.E3DModelExport(), 0, new List<EVector3D>() };
                typeof(PolylineCollectionParameters).GetMethod("SaveOBJIndividualMeshes", Any).Invoke(pcp, args);
                var g = (CaltaTec.E3DModelExport)args[5];
                Geometry.Scale(g.allVertices, 100);
                CaltaTec.E3DModelExport.ExportOBJ(g.allNames, g.allVertices, g.allFaces, fn, g.allColors);
            });
            var v = File.ReadAllLines(fn).Where(s => s.StartsWith("v ")).Select(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(x => double.Parse(x, C) / 100).ToArray())
                .Select(p => new EVector3D(p[0] - Steps.E0, -p[2] - Steps.N0, -p[1])).ToList();
            Assert.Equal(0, v.Count % 16);
            var rings = Enumerable.Range(0, v.Count / 16).Select(i => v.Skip(16 * i).Take(16).ToList()).ToList();
            Assert.True(rings.Count > Input.Length);
            foreach (var r in rings)
                Assert.All(r, p => Assert.Equal(1.0, (p - new EVector3D(r.Average(q => q.x), r.Average(q => q.y), r.Average(q => q.z))).Length, 3));
            foreach (var (r, p) in new[] { (rings.First(), Input.First()), (rings.Last(), Input.Last()) })
            {
                Assert.Equal(p.e, r.Average(q => q.x), 3);
                Assert.Equal(p.n, r.Average(q => q.y), 3);
                Assert.Equal(p.z, r.Average(q => q.z), 3);
            }
        }

        // Runline (*.rln / *.rlx) (save_files: saveAsRunlineRln / saveAsRunlineRlx per line) write the vertices with KP =
        // distance along the line in km; read back as a drop's "Load Runline" option loads them behind LoadRunline.
        [Fact]
        public void RunlineWritersWriteTheVerticesWithTheirKp()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Route 4", Input);
            var pcl = w.Do(() => line.getPolylines().GetLineWithoutRemovingIt(0));
            string dir = MainWindow.Dir(), rln = Path.Combine(dir, "Route4.rln"), rlx = Path.Combine(dir, "Route4.rlx");
            w.Do(() => { PolylineCollectionParameters.saveAsRunlineRln(pcl, rln); PolylineCollectionParameters.saveAsRunlineRlx(pcl, rlx); });

            var kp = new List<double> { 0 };
            for (int i = 1; i < Input.Length; i++)
                kp.Add(kp[i - 1] + Math.Sqrt(Math.Pow(Input[i].e - Input[i - 1].e, 2) + Math.Pow(Input[i].n - Input[i - 1].n, 2)) / 1000);
            var option = typeof(NaviModel.ProjectTree.RunlineManager).GetNestedType("RunlineOption", BindingFlags.NonPublic);
            foreach (var fn in new[] { rln, rlx })
            {
                var loaded = w.Do(() =>
                {
                    var before = MainWindow.DM.getSelectables<NMRunlineContainer>();
                    ((DropGeneration2_jek.DropOption)Activator.CreateInstance(option, new List<string> { fn })).executeOption();
                    return MainWindow.DM.getSelectables<NMRunlineContainer>().Except(before).Single().getSelectables<NMRunline>().Single();
                });
                var p = w.Do(() => loaded.getPoints().Select(q => (q.x - Steps.E0, q.y - Steps.N0, q.KP)).ToList());
                Assert.Equal(Input.Length, p.Count);
                for (int i = 0; i < Input.Length; i++)
                {
                    Assert.Equal(Input[i].e, p[i].Item1, 3);
                    Assert.Equal(Input[i].n, p[i].Item2, 3);
                    Assert.Equal(kp[i], p[i].Item3, 5);
                }
            }
            Assert.Equal("\"Route 4\"", File.ReadLines(rln).First());
        }
    }
}
