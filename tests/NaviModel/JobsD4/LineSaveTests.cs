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

        // AutoCAD (saveAsAutocad: createAutoCadDrawing(pcp).save) writes one 3D POLYLINE of VERTEX entities (10/20/30).
        // The DXF's own load (behind LoadCADFiles) reads through the Teigha stand-in, which reads no drawing, so the DXF's
        // text is read.
        [Fact]
        public void DxfWriterWritesTheVertices()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Cad line", Input);
            var pcp = w.Do(() => line.getPolylines());
            string dxf = Path.Combine(MainWindow.Dir(), "Line.dxf");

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
        }

        /// <summary>
        /// What saveAsShape does behind its LineExportShp check for a host that writes no shapefile itself (a line): it asks
        /// Grid or Geographic, takes each line's points in the project's units (grid) or as longitude/latitude, and puts
        /// points, open lines and closed polygons each in a shapefile of their own, named .points/.polylines/.polygons when
        /// more than one kind is there; each is saved with the project's geodesy.
        /// </summary>
        static void SaveAsShape(PolylineCollectionParameters pcp, string fn)
        {
            Type pc = typeof(PolylineCollectionParameters);
            Assert.True(DBSurvey.Helper.TryGetSimpleGeodesy(true, out var geodesy));
            bool geographic = Alvetro.Utils.EMessageBox.Show("Export coordinate system", "Shape export", "Grid (E,N)|Geographic (Lon,Lat)|Cancel") == 1;
            var files = new[] { "points", "polylines", "polygons" }.ToDictionary(k => k, k => new Alvetro.Utils.ShapeFile());
            foreach (var pcl in (IEnumerable<object>)pc.GetMethod("getLines", Any).Invoke(pcp, null))
            {
                var points = (List<EVector3D>)pcl.GetType().GetMethod("getPoints", Any).Invoke(pcl, null);
                points = geographic ? points.Select(p => geodesy.EN2LonLat_deg(p)).ToList()
                    : Geometry.scale(points, Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale(), Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale(), Alvetro.Utils.GlobalUnitScheme.GetZUnitScale());
                string kind = (bool)pc.GetMethod("isPoint", Any).Invoke(null, new object[] { points }) ? "points" : (bool)pc.GetMethod("isPolygon", Any).Invoke(null, new object[] { points }) ? "polygons" : "polylines";
                pc.GetMethod(kind == "points" ? "addPoint" : kind == "polygons" ? "addPolygon" : "addPolyline", Any).Invoke(null, new[] { points, files[kind], pcl });
            }
            var used = files.Where(f => f.Value.m_vItems.Count > 0).ToList();
            foreach (var f in used)
                f.Value.save(used.Count > 1 ? Alvetro.Utils.EUtil.removeExtension(fn) + "." + f.Key + ".shp" : fn, geodesy);
        }

        // A shapefile's box (x, y from its header; z for the Z types).
        static double[] Box(string shp)
        {
            var b = File.ReadAllBytes(shp);
            return Enumerable.Range(0, 6).Select(i => Math.Round(BitConverter.ToDouble(b, 36 + 8 * i), 6)).ToArray();
        }

        // ESRI Shape behind its check: a line's collection with a single point, an open line and a closed square goes into three
        // files in US survey feet (grid), each read back by a drop ("ESRI Shape"); Geographic writes the open line alone as
        // longitude and latitude.
        [Fact]
        public void ShapeSaveSplitsPointsLinesAndPolygonsInTheProjectsUnits()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Shape line", Input);
            var pcp = w.Do(() => line.getPolylines());
            EVector3D At(double e, double n, double z) => new EVector3D(Steps.E0 + e, Steps.N0 + n, z);
            MainWindow.Call(pcp, "addLine", null, new List<EVector3D> { At(50, 20, -5) }, "Mark");
            MainWindow.Call(pcp, "addLine", null, new List<EVector3D> { At(10, 10, -3), At(30, 10, -3), At(30, 30, -4), At(10, 10, -3) }, "Area");
            string dir = MainWindow.Dir(), fn = Path.Combine(dir, "Shapes.shp");

            w.Command("setusfeet");
            w.Answer("Grid");
            try
            {
                w.Do(() => SaveAsShape(pcp, fn));
            }
            finally
            {
                w.Command("setmetric");
            }
            const double ft = 3.2808333333;
            double[] Feet(double e0, double n0, double e1, double n1, double z0, double z1) =>
                new[] { (Steps.E0 + e0) * ft, (Steps.N0 + n0) * ft, (Steps.E0 + e1) * ft, (Steps.N0 + n1) * ft, z0 * ft, z1 * ft }.Select(v => Math.Round(v, 6)).ToArray();
            Assert.Equal(Feet(50, 20, 50, 20, -5, -5), Box(Path.Combine(dir, "Shapes.points.shp")), new Close());
            Assert.Equal(Feet(0, 0, 300, 50, -12, -9), Box(Path.Combine(dir, "Shapes.polylines.shp")), new Close());
            Assert.Equal(Feet(10, 10, 30, 30, -4, -3), Box(Path.Combine(dir, "Shapes.polygons.shp")), new Close());
            Assert.False(File.Exists(fn));
            w.Answer("ESRI Shape");
            w.Drop(Path.Combine(dir, "Shapes.polygons.shp"));
            var area = w.Until(() => MainWindow.DM.getSelectables<NMShapeFile>().FirstOrDefault());
            Assert.Equal(4, w.Do(() => area.getPolylines().vv_m.Single().Count));

            var open = w.Do(() => Steps.Line("Geo line", Input).getPolylines());
            string geo = Path.Combine(dir, "Geo.shp");
            w.Answer("Geographic");
            w.Do(() => SaveAsShape(open, geo));
            var ll = Input.Select(p => w.Do(() => MainWindow.DM.GetGeodesy().EN2LonLat_deg(new EVector3D(Steps.E0 + p.e, Steps.N0 + p.n, p.z)))).ToList();
            Assert.Equal(new[] { ll.Min(p => p.x), ll.Min(p => p.y), ll.Max(p => p.x), ll.Max(p => p.y) }.Select(v => Math.Round(v, 6)), Box(geo).Take(4));
        }

        class Close : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-3;
            public int GetHashCode(double d) => 0;
        }

        // Wavefront OBJ (saveAsOBJ, one line, original diameter): SaveOBJIndividualMeshes rounds the line's corners
        // (1 m arcs) and puts a 1 m ring of 16 points round each point of it, ExportOBJ writes them in centimetres as
        // (x, -z, -y), joined ring to ring by triangles: the first and last rings sit round the first and last vertices.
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
            // The faces close the tube: two triangles join each ring's segment to the next ring's (1-based vertex numbers).
            var faces = File.ReadAllLines(fn).Where(s => s.StartsWith("f ")).Select(s => s.Substring(2).Trim()).ToList();
            Assert.Equal(Enumerable.Range(0, rings.Count - 1).SelectMany(k => Enumerable.Range(0, 16).SelectMany(j =>
            {
                int a = 16 * k + j + 1, an = 16 * k + (j + 1) % 16 + 1;
                return new[] { $"{a} {a + 16} {an}", $"{a + 16} {an + 16} {an}" };
            })), faces);
            foreach (var (r, p) in new[] { (rings.First(), Input.First()), (rings.Last(), Input.Last()) })
            {
                Assert.Equal(p.e, r.Average(q => q.x), 3);
                Assert.Equal(p.n, r.Average(q => q.y), 3);
                Assert.Equal(p.z, r.Average(q => q.z), 3);
            }
        }

        // OBJ keeping the original diameter of a polyline (.pol, its "Diameter" in metres): rings of half of it.
        [Fact]
        public void ObjWriterTakesAPolylinesDiameter()
        {
            var w = MainWindow.Instance;
            var fn = JobsD.Jobs.File("Tube.pol", $"{Steps.E0} {Steps.N0} -10\n{Steps.E0 + 100} {Steps.N0} -10\n");
            var ring = w.Do(() =>
            {
                var p = new GeneralPolyline { linediameter_m = 0.5 };
                p.LoadNow(fn);
                var pcp = p.getPolylines();
                var args = new object[] { new List<PolylineCollectionParameters> { pcp }, 0.0, (ushort)16, true, false, new CaltaTec.E3DModelExport(), 0, new List<EVector3D>() };
                typeof(PolylineCollectionParameters).GetMethod("SaveOBJIndividualMeshes", Any).Invoke(pcp, args);
                return ((CaltaTec.E3DModelExport)args[5]).allVertices[0].Take(16).Select(v => new EVector3D(v[0], v[1], v[2])).ToList();
            });
            var c = new EVector3D(ring.Average(q => q.x), ring.Average(q => q.y), ring.Average(q => q.z));
            Assert.All(ring, q => Assert.Equal(0.25, q.Distance(c), 3));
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
