/*
 * Covers the Alvetro.Utils calls listed above. These are GuiLinker form binding, speed, distance
 * and direction units, rectangle splitting, file moves, and TiffWriter tile and scan-line output.
 * They also include LiveDataHandler listener removal and replacement inside
 * SortedRecordCollection. Each test builds its input by hand and checks numbers traced from it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Xunit;

namespace Tests.AlvetroUtils
{
    // Jobs the program (NaviModel) hands to Alvetro.Utils: unit conversions, widget layout, file moves, form binding.
    public class ProgramCallsTests
    {
        /// <summary>
        /// A GuiObject whose SerializeControls binds the azimuth field to the text box; GuiLinker
        /// calls it for both copy directions.
        /// </summary>
        private class AzimuthForm : GuiObject
        {
            public double azimuth_deg = 30;
            public readonly TextBox text = new TextBox();
            public void SerializeControls(GuiLinker g) => g.Double(ref azimuth_deg, "deg", 1, text, true);
        }

        [Fact]
        public void FormReadsTypedNumberAndPointsAtBadInput()
        {
            var f = new AzimuthForm();
            // The box is filled from the field first, so the later text edits replace a value
            // GuiLinker wrote itself.
            GuiLinker.copyToControls(f);
            f.text.Text = "45";
            // A null return means every bound control parsed.
            Assert.Null(GuiLinker.copyToVariables(f));
            Assert.Equal(45.0, f.azimuth_deg, 9);
            f.text.Text = "east";
            // Text that is not a number makes copyToVariables return the offending control and
            // leaves the field at its last good value, 45.
            Assert.Same(f.text, GuiLinker.copyToVariables(f));
            Assert.Equal(45.0, f.azimuth_deg, 9);
        }

        [Fact]
        public void SpeedAndDistanceConversions()
        {
            // 1 m/s is 1.943844 kn and 1852 m is one nautical mile. The US survey foot is
            // 1200/3937 m, so 1200 m is 3937 ft. Mod keeps the result non-negative: -90 becomes
            // 270, where C# % would give -90.
            Assert.Equal(1.0, EUtil.mps2knots(EUtil.knots2mps(1.0)), 12);
            Assert.Equal(1.943844, 1.0.mps2knots(), 6);
            Assert.Equal(1.0, EUtil.m2nauticalmile(1852), 12);
            Assert.Equal(3937.0, EUtil.m2usft(1200), 9);
            Assert.Equal(270.0, (-90.0).Mod(360), 12);
        }

        [Fact]
        public void DirectionInRadiansIsShownAsRadians()
        {
            var scheme = new UnitScheme();
            // Directions are shown in radians, so the calls below convert between degrees and the
            // display unit.
            scheme.set(UnitScheme.LengthUnits.Meter, UnitScheme.LengthUnits.Meter, UnitScheme.LengthUnits.KP, UnitScheme.AreaUnits.SquareMeter,
                UnitScheme.VolumeUnits.CubicMeter, UnitScheme.DirectionUnits.Radians, UnitScheme.TravelTimeUnits.Seconds, UnitScheme.SpeedUnits.Knots);
            // 180 degrees is displayed as π.
            Assert.Equal(System.Math.PI, scheme.GetDirectionValue(180), 9);
            // GetDirectionValueInDeg converts a display value back to degrees, so π/2 gives 90.
            Assert.Equal(90.0, scheme.GetDirectionValueInDeg(System.Math.PI / 2), 9);
        }

        [Fact]
        public void RowsShareWhatIsLeft()
        {
            // The rectangle starts at top 10 with height 100. Two gaps of 10 and the fixed 20
            // leave 60, which the two -1 rows share at 30 each. Rows start at tops 10, 40 (10 + 20
            // + 10) and 80 (40 + 30 + 10).
            var rows = new ERectangle(0, 10, 100, 100).SplitVertical(new double[] { 20, -1, -1 }, 10);
            Assert.Equal(new[] { 10.0, 40.0, 80.0 }, new[] { rows[0].Top, rows[1].Top, rows[2].Top });
            Assert.Equal(30.0, rows[2].Height, 9);
            Assert.Equal(100.0, rows[2].Width, 9);
        }

        [Fact]
        public void MoveReplacesTargetOnlyWhenAsked()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
            File.WriteAllText(a, "new"); File.WriteAllText(b, "old");
            // Without overwrite the move returns false and b keeps its old text; with overwrite it
            // replaces b.
            Assert.False(EFile.Move(a, b, false));
            Assert.Equal("old", File.ReadAllText(b));
            Assert.True(EFile.Move(a, b, true));
            Assert.Equal("new", File.ReadAllText(b));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DeflateTiffTileIsAZlibStreamOfTheRgbaSamples()
        {
            // A single 2 × 2 tile of ARGB pixels compressed with Deflate.
            var o = new TiffWriter.TiffOptions(2, 2) { storageType = TiffWriter.StorageTypes.TILES, TileWidth = 2, TileHeight = 2,
                pixelFormat = TiffWriter.PixelFormats.ARGB, CompressionType = TiffWriter.CompressionTypes.Deflate };
            byte[] z = new TiffWriter(o, new MemoryStream()).compressTile(new[] { 0x01020304, 0x01020304, 0x01020304, 0x01020304 });
            // The first two bytes are the zlib stream header.
            Assert.Equal(new byte[] { 0x78, 0x9C }, new[] { z[0], z[1] });
            // The last four bytes are the zlib Adler-32 trailer over the uncompressed samples.
            Assert.Equal(new byte[] { 0x01, 0x68, 0x00, 0x29 }, new[] { z[z.Length - 4], z[z.Length - 3], z[z.Length - 2], z[z.Length - 1] });
            var back = new MemoryStream();
            // Skipping the 2-byte header and the 4-byte trailer leaves the raw deflate data that
            // DeflateStream reads.
            using (var d = new System.IO.Compression.DeflateStream(new MemoryStream(z, 2, z.Length - 6), System.IO.Compression.CompressionMode.Decompress))
                d.CopyTo(back);
            // Each ARGB value 0x01020304 comes out as bytes 02 03 04 01, which is red, green and
            // blue followed by alpha.
            Assert.Equal(new byte[] { 2, 3, 4, 1, 2, 3, 4, 1, 2, 3, 4, 1, 2, 3, 4, 1 }, back.ToArray());
        }

        // command_shadedrelief writes its image through TiffWriter: directory entries must come in ascending tag order.
        [Fact]
        public void ScanLineTiffHoldsWholeRowsAndSortedTags()
        {
            var ms = new MemoryStream();
            var o = new TiffWriter.TiffOptions(1, 3) { storageType = TiffWriter.StorageTypes.ScanLine, pixelFormat = TiffWriter.PixelFormats.RGB };
            var tw = new TiffWriter(o, ms);
            tw.addImageData(0, new[] { 0x010203, 0x040506, 0x070809 });
            // Done finishes the file and its directory, so the bytes are read only after it.
            tw.Done();
            var b = ms.ToArray();
            // In the TIFF layout the directory offset sits at byte 4, and the directory opens with
            // a 2-byte entry count. Each entry is 12 bytes with the tag in its first two.
            int ifd = System.BitConverter.ToInt32(b, 4), n = System.BitConverter.ToUInt16(b, ifd);
            var tags = new int[n];
            for (int i = 0; i < n; i++)
                tags[i] = System.BitConverter.ToUInt16(b, ifd + 2 + 12 * i);
            Assert.Equal(tags.OrderBy(t => t), tags);
            int strip = System.Array.IndexOf(tags, 279);
            // Tag 279 holds the strip byte counts. Its value, 8 bytes into the entry, must be 3
            // pixels × 3 RGB bytes = 9.
            Assert.Equal(9, System.BitConverter.ToInt32(b, ifd + 2 + 12 * strip + 8));
        }

        /// <summary>
        /// A provider that always reports itself alive with valid data.
        /// </summary>
        private class Provider : ILiveDataProvider
        {
            public string GetTypeName() => "Test";
            public string GetLabel() => "P";
            public bool IsAlive() => true;
            public bool IsValidData() => true;
        }

        // LiveDataProviderNode stops a rate-limited subscription with the same callback it started it with.
        [Fact]
        public void RateLimitedListenerStopsWithItsOwnCallback()
        {
            var h = new LiveDataHandler(new DefaultNowProvider());
            var p = new Provider();
            int calls = 0;
            System.Action<double, System.DateTime> a = (v, t) => calls++;
            // The 1 ms interval makes this a rate-limited subscription.
            h.StartListening(System.TimeSpan.FromMilliseconds(1), p, "Depth", a);
            h.AddData(p, 1.0, "Depth", "Nav");
            h.StopListening(p, "Depth", a);
            // Waiting past the 1 ms interval means a listener still registered would be called for
            // the second value, so the count of 1 shows the stop took effect.
            System.Threading.Thread.Sleep(20);
            h.AddData(p, 2.0, "Depth", "Nav");
            Assert.Equal(1, calls);
        }

        [Fact]
        public void ListenerMayStopItselfWhileTheOthersAreCalled()
        {
            var h = new LiveDataHandler(new DefaultNowProvider());
            var p = new Provider();
            int calls = 0;
            System.Action<double, System.DateTime> once = null;
            // The listener removes itself while AddData is calling the listeners. The first
            // AddData calls both listeners (2 calls), and the second calls only the other one (3
            // calls).
            once = (v, t) => { calls++; h.StopListening(p, "Depth", once); };
            h.StartListening(p, "Depth", once);
            h.StartListening<double>(p, "Depth", (v, t) => calls++);
            h.AddData(p, 1.0, "Depth", "Nav");
            h.AddData(p, 2.0, "Depth", "Nav");
            Assert.Equal(3, calls);
        }

        // A record with the time of one already held replaces it, also when the ring has wrapped past its end.
        [Fact]
        public void RecordWithAHeldTimeReplacesItInAWrappedRing()
        {
            var records = new SortedRecordCollection<int>();
            var t0 = new System.DateTime(2024, 1, 1);
            for (int i = 0; i < 32; i++)
                records.Add(new Record<int>(t0.AddSeconds(i), i));
            // Seconds 0 to 9 are removed, leaving 22 records, 10 to 31.
            records.RemoveOlderThan(t0.AddSeconds(10));
            records.Add(new Record<int>(t0.AddSeconds(32), 32));
            // Time 29 is already held, so its data 29 is replaced by 99 in place rather than a
            // second record being added.
            records.Add(new Record<int>(t0.AddSeconds(29), 99));
            // Range(10, 19) gives 10..28, followed by the replaced 29, then 30, 31 and the newly
            // added 32.
            var expected = Enumerable.Range(10, 19).Concat(new[] { 99, 30, 31, 32 });
            Assert.Equal(expected, records.Select(r => r.Data));
        }
    }
}
