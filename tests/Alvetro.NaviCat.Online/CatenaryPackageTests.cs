/*
 * Tests versioned catenary packages. FactoryProvider chooses a factory by version string. The
 * factory creates packages, segments, items and a serializer that writes and reads BSON through
 * Json.NET. The tests cover a V2 round-trip and the refusal of foreign types. They also cover
 * empty input, fallback for an unknown version, and conversion from V2 to a basic package.
 */
using System.IO;
using Alvetro.NaviCat.Online;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.NaviCatOnlinePart
{
    public class CatenaryPackageTests
    {
        /// <summary>
        /// Writing leaves the stream at its end, so Position is reset to 0 before reading, or
        /// Deserialize would find nothing.
        /// </summary>
        private static CatenaryPackage RoundTrip(ICatenaryFactory factory, CatenaryPackage pck)
        {
            var ser = factory.CreateSerializer();
            var mem = new MemoryStream();
            ser.Serialize(ref mem, ref pck);
            mem.Position = 0;
            return ser.Deserialize(ref mem);
        }

        [Fact]
        public void V2Package_SerialisedAndReadBack_KeepsTypesAndValues()
        {
            var factory = new FactoryProvider("2.0").GetFactory();
            var pck = factory.CreatePackage("guid-1", "Mooring 1");
            // These casts work only because the 2.0 factory creates V2 types; the round-trip then
            // checks that the same concrete types come back.
            var seg = (CatenaryLineSegmentV2)factory.CreateCatenaryLineSegment();
            seg.BreakLoadTon = 250; seg.positionArray_enzcm[5] = 1500; seg.Color = System.Drawing.Color.Red;
            pck.lineSegment = seg;
            var item = (CatenaryLineItemV2)factory.CreateCatenaryLineItem();
            item.type = CatenaryItemTypes.Anchor; item.WeightInWaterTon = 12.5;
            pck.itemList.Add(item);
            ((CatenaryPackageV2)pck).CalcParametres = new CatenaryLineCalcParametres { TensionAtFairleadTon = 80 };

            var back = (CatenaryPackageV2)RoundTrip(factory, pck);

            Assert.Equal("Mooring 1", back.Name);
            Assert.Equal(80, back.CalcParametres.TensionAtFairleadTon);
            var backSeg = Assert.IsType<CatenaryLineSegmentV2>(back.lineSegment);
            Assert.Equal(250, backSeg.BreakLoadTon);
            Assert.Equal(1500, backSeg.positionArray_enzcm[5]);
            // Color equality also compares how a colour was named, so only the ARGB values are
            // compared.
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), backSeg.Color.ToArgb());
            var backItem = Assert.IsType<CatenaryLineItemV2>(Assert.Single(back.itemList));
            Assert.Equal(12.5, backItem.WeightInWaterTon);
        }

        [Fact]
        public void Deserialize_TypeOutsideAssembly_IsRefused()
        {
            // The "$type" names a framework type outside the package's own types, and
            // deserializing it must throw JsonSerializationException.
            var doc = new JObject { ["Name"] = "x", ["lineSegment"] = new JObject { ["$type"] = "System.IO.FileInfo, mscorlib" } };
            var mem = new MemoryStream();
            // CloseOutput false keeps the MemoryStream open after the writer is disposed, so it
            // can be rewound and read.
            using (var w = new BsonDataWriter(mem) { CloseOutput = false }) doc.WriteTo(w);
            mem.Position = 0;

            var ser = new CatenaryFactoryBasic().CreateSerializer();
            Assert.Throws<JsonSerializationException>(() => ser.Deserialize(ref mem));
        }

        [Fact]
        public void Deserialize_EmptyStream_ReturnsNull()
        {
            var mem = new MemoryStream();
            // An empty stream gives null instead of an exception.
            Assert.Null(new CatenaryPackageSerializerV2().Deserialize(ref mem));
        }

        [Fact]
        public void UnknownVersion_FallsBackToBasicFactory()
        {
            // The unknown version "9.9" makes the provider report "1.0". Its basic factory has no
            // calc parameters and returns null.
            var provider = new FactoryProvider("9.9");
            Assert.Equal("1.0", provider.Version);
            Assert.Null(provider.GetFactory().CreateCatenaryLineCalcParametres());
        }

        [Fact]
        public void ToCatenaryPackage_KeepsOnlyDowngradableParts()
        {
            var v2 = new CatenaryPackageV2 { Name = "L", lineSegment = new CatenaryLineSegment() };
            v2.itemList.Add(new CatenaryLineItemV2 { Name = "buoy" });
            v2.itemList.Add(new CatenaryLineItem { Name = "plain" });

            // Only V2 parts survive the conversion: the V2 item is kept, while the plain item and
            // the non-V2 segment are dropped.
            var basic = v2.ToCatenaryPackage();

            Assert.Equal("buoy", Assert.Single(basic.itemList).Name);
            Assert.Null(basic.lineSegment);
        }
    }
}
