/*
 * Writes small survey files in several formats (ASCII xyz, multibeam kmall datagrams, ASCII and
 * BAG grids, an hgt tile) into a per-test temporary folder. Each is imported into an in-memory
 * model database and the stored points are read back. Import runs DBSurveyImporter, waits for its
 * completion callback and collects the points per file name. The geodesy is EPSG 32632, UTM zone
 * 32 north, whose central meridian is 9 degrees east. Some tests change global hacks switches,
 * which stay changed unless reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.DBIO;
using Alvetro.MGeodesy;
using Xunit;

namespace Tests.DBIO
{
    /// <summary>
    /// Survey files written here in their formats, imported into a model database through DBSurveyImporter
    /// (SurveyReaderFactory picks the reader) and read back.
    /// </summary>
    public class SurveyImportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dbio_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every test projects through this UTM zone 32 north geodesy.
        /// </summary>
        private readonly SimpleGeodesy geo = SimpleGeodesy.FromEPSG(32632);

        /// <summary>
        /// Runs once before the first test, and sets the variable only when it is absent.
        /// </summary>
        static SurveyImportTests()
        {
            // The command queue sizes itself from the variable Windows sets.
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
        }

        public SurveyImportTests()
        {
            // xUnit makes a new instance per test, so each test gets its own folder. Dispose
            // deletes it and ignores an IOException from a file still held open.
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private class AlertCatcher : EAlertCenter.IAlertObserver
        {
            /// <summary>
            /// Alerts may arrive from import threads, so adding an alert and the test's copying of
            /// the list both lock it.
            /// </summary>
            public readonly List<EAlertCenter.AlertData> alerts = new List<EAlertCenter.AlertData>();
            public void OnNewAlertData(EAlertCenter.AlertData data) { lock (alerts) alerts.Add(data); }
        }

        /// <summary>Imports the files and returns the points stored per file name, plus the log.</summary>
        private Dictionary<string, List<DatabaseRecord>> Import(List<string> log, params string[] files)
        {
            var db = new MemDB("test", 100);
            var importer = new DBSurveyImporter(db, geo, new ImportOptions(false));
            var done = new ManualResetEventSlim();
            // The first onImported call releases the wait. Log lines are prefixed "E " for errors
            // and "I " otherwise.
            importer.onImported = i => done.Set();
            importer.onLogMessage = (m, err) => { lock (log) log.Add((err ? "E " : "I ") + m); };
            importer.AddFiles(files.ToList());
            // When no file was accepted there are no import ids and no callback will come, so the
            // wait is skipped. Otherwise it waits up to 60 seconds.
            if (importer.importIds.Count > 0)
                Assert.True(done.Wait(60000), "import did not finish");
            // Keyed by bare file name; iteratePoints yields chunks, which are flattened into one
            // list.
            return files.ToDictionary(f => Path.GetFileName(f),
                f => db.pointDB.iteratePoints(new[] { db.getFileID(Path.GetFileName(f), false) }, null).SelectMany(c => c).ToList());
        }

        [Fact]
        public void AsciiXyzFileIsImportedAndReadBack()
        {
            string fn = Path.Combine(dir, "line1.xyz");
            // Each line holds easting, northing and height. The trailing R on the third line marks
            // that point deleted.
            File.WriteAllText(fn, "500000.50 6200000.25 12.50\n500001.50 6200000.25 13.00\n500002.50 6200001.25 13.75 R\n");

            var pts = Import(new List<string>(), fn)["line1.xyz"].OrderBy(p => p.X).ToList();

            Assert.Equal(3, pts.Count);
            Assert.Equal(new[] { 500000.50, 500001.50, 500002.50 }, pts.Select(p => Math.Round(p.X, 2)));
            Assert.Equal(new[] { 6200000.25, 6200000.25, 6200001.25 }, pts.Select(p => Math.Round(p.Y, 2)));
            Assert.Equal(new[] { 12.50, 13.00, 13.75 }, pts.Select(p => Math.Round(p.Z, 2)));
            Assert.Equal(new[] { false, false, true }, pts.Select(p => p.deleted));
        }

        /// <summary>One Kongsberg #MRZ datagram: the ping at lon/lat on the zone's central meridian, heading north.</summary>
        private static byte[] Mrz(double lon, double lat, float txDepth, (float z, byte detectionType)[] beams)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            w.Write((ushort)1); w.Write((ushort)1);                       // partition
            w.Write((ushort)12); w.Write((ushort)7); w.Write(new byte[] { 1, 0, 1, 0, 0, 0, 1, 0 }); // common body
            // ping info up to the sector count
            w.Write((ushort)152); w.Write((ushort)0); w.Write(1f); w.Write(new byte[6]); w.Write((ushort)0);
            for (int i = 0; i < 11; i++) w.Write(0f);
            w.Write((short)0); w.Write((short)0); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)0); w.Write(0u);
            for (int i = 0; i < 3; i++) w.Write(0f);
            w.Write((ushort)0); w.Write((ushort)0); w.Write(0f);
            w.Write((ushort)0); w.Write((ushort)48);                      // no tx sectors
            w.Write(0f); w.Write(1500f); w.Write(txDepth); w.Write(0f); w.Write(0f); w.Write(0f); // heading 0, ...
            w.Write(new byte[4]); w.Write(lat); w.Write(lon); w.Write(0f); w.Write(0f); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)0);
            // rx info
            w.Write((ushort)32); w.Write((ushort)beams.Length); w.Write((ushort)beams.Length); w.Write((ushort)120);
            w.Write(0f); w.Write(0f); w.Write(0f); w.Write(0f);
            w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0);
            // Each beam gets its index, its detection type and its z, with zero offsets from the
            // reference point, so every beam sits at the ping position.
            for (int b = 0; b < beams.Length; b++)
            {
                w.Write((ushort)b); w.Write((byte)0); w.Write(beams[b].detectionType); w.Write((byte)1); // amplitude detection
                w.Write(new byte[5]); w.Write((ushort)0);
                for (int i = 0; i < 6; i++) w.Write(0f);
                w.Write((ushort)0); w.Write((ushort)0);
                for (int i = 0; i < 14; i++) w.Write(0f);
                w.Write(beams[b].z); w.Write(0f); w.Write(0f); w.Write(0f); // z, y, x re reference point, incidence
                w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0); // no seabed image samples
            }
            w.Write(0);
            w.Flush();

            var dgm = new MemoryStream();
            var d = new BinaryWriter(dgm);
            // The size covers the 20-byte header, the body and the 4-byte trailer. The header
            // holds the size, the four-character type, two single bytes, a 2-byte field and two
            // 4-byte time fields, and the size is repeated at the end.
            int size = 20 + (int)body.Length + 4;
            d.Write(size); d.Write(Encoding.ASCII.GetBytes("#MRZ")); d.Write((byte)0); d.Write((byte)0); d.Write((short)2040);
            d.Write(1700000000); d.Write(0);
            d.Write(body.ToArray());
            d.Write(size);
            return dgm.ToArray();
        }

        [Fact]
        public void KmallPingIsImportedAndReadBack()
        {
            string fn = Path.Combine(dir, "0001_line.kmall");
            // Beams at z 20, 21 and 22 with transmitter depth 1.5 are stored at depths 21.5, 22.5
            // and 23.5. Beam 3 has detection type 2.
            File.WriteAllBytes(fn, Mrz(9.0, 56.0, 1.5f, new[] { (20f, (byte)0), (21f, (byte)0), (22f, (byte)2) }));
            // The ping's longitude and latitude projected to easting and northing; all three beams
            // must land there.
            var reference = geo.LonLat2EN_m(new EVector2D(9.0, 56.0));

            var pts = Import(new List<string>(), fn)["0001_line.kmall"].OrderBy(p => p.Z).ToList();

            Assert.Equal(3, pts.Count);
            Assert.Equal(new[] { 21.5, 22.5, 23.5 }, pts.Select(p => Math.Round(p.Z, 2)));
            Assert.All(pts, p => Assert.Equal(reference.x, p.X, 1));
            Assert.All(pts, p => Assert.Equal(reference.y, p.Y, 1));
            // A beam whose detection is marked rejected (type 2) is stored as deleted.
            Assert.Equal(new[] { false, false, true }, pts.Select(p => p.deleted));
        }

        [Fact]
        public void AsciiGridIsImportedThroughTheRasterReader()
        {
            string fn = Path.Combine(dir, "grid.asc");
            // A 3 by 2 grid of 10-unit cells with lower-left corner (500000, 6200000) and one
            // no-data cell. The factory picks the raster reader for it.
            File.WriteAllText(fn, "ncols 3\nnrows 2\nxllcorner 500000\nyllcorner 6200000\ncellsize 10\nNODATA_value -9999\n1 2 3\n4 -9999 6\n");
            Assert.IsType<SurveyReaderRaster>(SurveyReaderFactory.CreateSurveyReader(new MemDB("f", 100), fn, 1, geo, new ImportOptions(false), null, Alvetro.Common.Utils.SourceTransform.defaultTransform()));

            // Suppresses the CRS mismatch dialog during import. It is never reset here, so it
            // stays set for later tests.
            hacks.no_crs_mismatch_dialog = true;
            var log = new List<string>();
            var pts = Import(log, fn)["grid.asc"].OrderBy(p => p.Z).ToList();

            Assert.Contains(log, m => m.StartsWith("I Raster") && m.Contains("imported successfully"));
            // The no-data cell is dropped, leaving five points. Sorted by z, the northern row (1,
            // 2, 3) comes first at y 6200015, then 4 and 6 at 6200005, all at cell centres.
            Assert.Equal(new[] { 1.0, 2, 3, 4, 6 }, pts.Select(p => Math.Round(p.Z, 2)));
            // Cell centres; the first grid row is the northern one.
            Assert.Equal(new[] { 500005.0, 500015, 500025, 500005, 500025 }, pts.Select(p => Math.Round(p.X, 2)));
            Assert.Equal(new[] { 6200015.0, 6200015, 6200015, 6200005, 6200005 }, pts.Select(p => Math.Round(p.Y, 2)));
        }

        [Fact]
        public void BagGridIsImportedThroughTheBagReader()
        {
            string fn = Path.Combine(dir, "survey.bag");
            // GDAL builds a 2 by 2 float grid in memory with 10-unit pixels, top-left corner
            // (500000, 6200020) and CRS 32632, with the last cell as no-data. The BAG driver then
            // copies it to the file.
            OSGeo.GDAL.Gdal.AllRegister();
            using (var mem = OSGeo.GDAL.Gdal.GetDriverByName("MEM").Create("", 2, 2, 1, OSGeo.GDAL.DataType.GDT_Float32, null))
            {
                mem.SetGeoTransform(new double[] { 500000, 10, 0, 6200020, 0, -10 });
                mem.SetProjection(new Alvetro.GDAL.Raster.RasterCRS(32632).GetWKT());
                var band = mem.GetRasterBand(1);
                band.SetNoDataValue(1000000);
                band.WriteRaster(0, 0, 2, 2, new float[] { -21, -22, -23, 1000000 }, 2, 2, 0, 0);
                // The copied dataset is disposed at once, so the file is closed before the import
                // opens it.
                OSGeo.GDAL.Gdal.GetDriverByName("BAG").CreateCopy(fn, mem, 0, new[] { "VAR_DATE=2024-01-01", "VAR_DATETIME=2024-01-01T00:00:00" }, null, null).Dispose();
            }
            Assert.IsType<SurveyReaderRasterBag>(SurveyReaderFactory.CreateSurveyReader(new MemDB("f", 100), fn, 1, geo, new ImportOptions(false), null, Alvetro.Common.Utils.SourceTransform.defaultTransform()));

            hacks.no_crs_mismatch_dialog = true;
            var pts = Import(new List<string>(), fn)["survey.bag"].OrderByDescending(p => p.Z).ToList();

            // In descending z order, the no-data cell is skipped: -21 is at the top-left centre
            // (500005, 6200015), -22 at the top-right, and -23 at the bottom-left (500005,
            // 6200005).
            Assert.Equal(new[] { -21.0, -22, -23 }, pts.Select(p => Math.Round(p.Z, 2)));
            Assert.Equal(new[] { 500005.0, 500015, 500005 }, pts.Select(p => Math.Round(p.X, 2)));
            Assert.Equal(new[] { 6200015.0, 6200015, 6200005 }, pts.Select(p => Math.Round(p.Y, 2)));
        }

        [Fact]
        public void UnknownFileIsReportedAsReadErrorAndMissingFileSkipped()
        {
            var catcher = new AlertCatcher();
            // The catcher is registered on the shared alert centre and unregistered in finally, so
            // later tests never feed it.
            EAlertCenter.Instance().Register(catcher);
            try
            {
                string unknown = Path.Combine(dir, "survey.all");
                // Eight bytes that no reader can parse, under a recognised survey extension.
                File.WriteAllBytes(unknown, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                string missing = Path.Combine(dir, "missing.xyz");
                // A missing file gets no reader. The import skips it silently, so the single alert
                // expected below is for survey.all.
                Assert.Null(SurveyReaderFactory.CreateSurveyReader(new MemDB("f", 100), missing, 1, geo, new ImportOptions(false), null, null));

                var pts = Import(new List<string>(), unknown, missing);

                Assert.All(pts.Values, p => Assert.Empty(p));
                List<EAlertCenter.AlertData> alerts;
                lock (catcher.alerts) alerts = catcher.alerts.ToList();
                var alert = Assert.Single(alerts);
                Assert.Equal("E83282", alert.IdStr);
                Assert.Equal(AlertAbout.AlertType.Error, alert.AlertPriority);
                Assert.StartsWith("Error reading file", alert.Message);
                Assert.Contains("survey.all", alert.Message);
            }
            finally
            {
                EAlertCenter.Instance().Unregister(catcher);
            }
        }

        [Fact]
        public void TruncatedKmallKeepsThePingsBeforeTheCut()
        {
            string fn = Path.Combine(dir, "cut.kmall");
            byte[] first = Mrz(9.0, 56.0, 0f, new[] { (20f, (byte)0), (21f, (byte)0) });
            byte[] second = Mrz(9.0, 56.0, 0f, new[] { (30f, (byte)0), (31f, (byte)0) });
            // Two pings of two beams each at transmitter depth 0. The file holds the whole first
            // datagram and half of the second, so only 20 and 21 are stored.
            File.WriteAllBytes(fn, first.Concat(second.Take(second.Length / 2)).ToArray());

            var pts = Import(new List<string>(), fn)["cut.kmall"];

            Assert.Equal(new[] { 20.0, 21.0 }, pts.Select(p => Math.Round(p.Z, 2)).OrderBy(z => z));
        }

        [Fact]
        public void XyzFileIsImportedWithTheBackscatterToDbSwitchOn()
        {
            string fn = Path.Combine(dir, "line2.xyz");
            File.WriteAllText(fn, "500000.50 6200000.25 12.50\n500001.50 6200000.25 13.00\n");
            // Global switch, reset in finally so the other tests run with it off.
            hacks.convert_backscatter_to_db = true;
            try
            {
                // An ASCII file has no backscatter, so there is nothing to convert.
                Assert.Equal(2, Import(new List<string>(), fn)["line2.xyz"].Count);
            }
            finally
            {
                hacks.convert_backscatter_to_db = false;
            }
        }

        /// <summary>Keeps the first row a reader delivers and stops the read there.</summary>
        private class FirstRowCatcher : BaseFileImporter
        {
            /// <summary>
            /// The first row's coordinates, in centimetres as the reader passes them.
            /// </summary>
            public double[] x, y;
            public FirstRowCatcher(string fn, SimpleGeodesy geo) : base(fn, geo) { }
            public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
            {
                x = x_cm.Take(nbeams).ToArray();
                y = y_cm.Take(nbeams).ToArray();
                // Sets abort so the reader stops after this row.
                abort = true;
            }
            /// <summary>
            /// Laser and side-scan rows are ignored.
            /// </summary>
            public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg) { }
            public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg) { }
        }

        [Fact]
        public void OneArcSecondHgtTileSpansOneDegree()
        {
            string fn = Path.Combine(dir, "N56E009.hgt");
            using (var f = File.Create(fn))
                f.SetLength(3601L * 3601 * 2);
            var reader = new FirstRowCatcher(fn, geo);

            reader.Execute();

            // The first row is the tile's north edge, 57 degrees north, from 9 to 10 degrees east.
            Assert.Equal(3601, reader.x.Length);
            var west = geo.WGS84LonLat2EN_m(new EVector2D(9, 57));
            var east = geo.WGS84LonLat2EN_m(new EVector2D(10, 57));
            // The reader's centimetres are divided by 100 and compared with the projected metres
            // to one decimal.
            Assert.Equal(west.x, reader.x[0] / 100, 1);
            Assert.Equal(west.y, reader.y[0] / 100, 1);
            Assert.Equal(east.x, reader.x[3600] / 100, 1);
            Assert.Equal(east.y, reader.y[3600] / 100, 1);
        }

        [Fact]
        public void WaterColumnBeamsAfterPhaseEntriesAreReadInStep()
        {
            // Runs the same layout with phase entries of 1 and then 2 bytes per sample. Reading
            // the wrong phase width would misalign the second beam and leave bytes unread.
            foreach (byte phaseFlag in new byte[] { 1, 2 })
            {
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                // rx info: 2 beams
                w.Write((ushort)16); w.Write((ushort)2); w.Write((byte)16); w.Write(phaseFlag); w.Write((byte)0); w.Write((sbyte)0); w.Write(0f); w.Write(1500f);
                for (int b = 0; b < 2; b++)
                {
                    // The beams point at -30 and +30 degrees, and each has 3 samples.
                    w.Write(-30f + 60f * b); w.Write((ushort)0); w.Write((ushort)3); w.Write((ushort)0); w.Write((ushort)3); w.Write(3f);
                    w.Write(new byte[] { 1, 2, 3 });              // 3 amplitudes
                    w.Write(new byte[3 * phaseFlag]);             // 3 phase entries of 1 or 2 bytes
                }
                var bg = new BitGrabber(ms.ToArray(), false);

                // RxData reads the beams that follow the info block. Beam 1's amplitudes must be
                // 1, 2, 3 and the grabber must sit at its end, showing that both beams' phase
                // bytes were consumed in step.
                var rx = new Alvetro.DBIO.Kmall.RxData(bg, new Alvetro.DBIO.Kmall.EMdgmMWCrxInfo_def(bg));

                Assert.Equal(new[] { -30f, 30f }, rx.beams.Select(b => b.beamPointAngReVertical_deg));
                Assert.Equal(new sbyte[] { 1, 2, 3 }, rx.beams[1].sampleAmplitude05dB_p);
                Assert.True(bg.atEnd());
            }
        }
    }
}
