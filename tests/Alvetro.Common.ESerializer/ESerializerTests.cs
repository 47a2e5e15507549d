/*
 * Drives the ESerializer through save and load cycles, to files and to memory streams, using small
 * classes that implement ESerializable. Each class has a single Serialize method that passes its
 * fields by ref with a name and a default, and that same method serves both saving and loading. On
 * loading, the Factory turns stored type names back into Item, Sensor or Project objects, so
 * subclasses in lists and options come back as their own type. Further tests cover missing files,
 * a missing folder, version comparisons, SerializeClass on plain classes, and ListConverter's
 * Base64 text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Xunit;

namespace Tests.ESerializer
{
    public class ESerializerTests
    {
        /// <summary>
        /// The GetTypeName result is what the Factory receives on load, so it must match a name the
        /// Factory knows.
        /// </summary>
        class Item : ESerializable
        {
            public Guid Id;
            public string Name = "";
            public double Depth;

            public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
            {
                ser.SerializeGuid(ref Id, "GUID", Guid.Empty);
                ser.SerializeString(ref Name, "Name", "");
                ser.SerializeDouble(ref Depth, "Depth", 0);
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }

            public virtual string GetTypeName() { return "Item"; }
        }

        /// <summary>
        /// The only difference from Item is its type name, which is enough for the Factory to
        /// recreate a Sensor.
        /// </summary>
        class Sensor : Item
        {
            public override string GetTypeName() { return "Sensor"; }
        }

        /// <summary>
        /// Uses one field for each Serialize call kind, so a single round trip covers strings,
        /// numbers, colour, date, vector, lists, points and an option.
        /// </summary>
        class Project : ESerializable
        {
            public string Title = "Untitled";
            public string Note;
            public int Count = 1;
            public bool Active;
            public Color Colour = Color.Black;
            public DateTime Created;
            public EVector3D Origin;
            public List<EVector3D> Route = new List<EVector3D>();
            public List<EVector3D> Outline = new List<EVector3D>();
            public List<Item> Items = new List<Item>();
            public Item Main = new Item();

            public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
            {
                ser.SerializeString(ref Title, "Title", "Untitled");
                ser.SerializeString(ref Note, "Note", "");
                ser.SerializeInt(ref Count, "Count", 1);
                ser.SerializeBool(ref Active, "Active", false);
                ser.SerializeColor(ref Colour, "Colour", Color.Black);
                ser.SerializeDateTime(ref Created, "Created", DateTime.MinValue);
                ser.SerializeVector(ref Origin, "Origin", null);
                ser.SerializeList(ref Route, "Route");
                ser.SerializePoints(ref Outline, "Outline");
                ser.SerializeList(ref Items, "Items");
                ser.SerializeOption(ref Main, "Main");
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }

            public string GetTypeName() { return "Project"; }
        }

        class Factory : IObjectFactory
        {
            public ESerializable CreateSerializable(string sTypeName, string guid = null)
            {
                // Only Item and Sensor take the stored guid; Project is created plainly, and an
                // unknown name gives null.
                Item item = sTypeName == "Item" ? new Item() : sTypeName == "Sensor" ? new Sensor() : null;
                if (item != null && !string.IsNullOrEmpty(guid)) item.Id = new Guid(guid);
                if (sTypeName == "Project") return new Project();
                return item;
            }
        }

        static string TempFile()
        {
            // A fresh GUID per file keeps test runs from sharing or overwriting each other's
            // files.
            return Path.Combine(Path.GetTempPath(), "alv011_" + Guid.NewGuid().ToString("N") + ".xml");
        }

        [Fact]
        public void ProjectSavedToFile_LoadsBackEqual()
        {
            var p = new Project
            {
                Title = "Harbour survey", Note = " ", Count = 42, Active = true, Colour = Color.FromArgb(255, 16, 32, 48),
                Created = new DateTime(2021, 3, 4, 5, 6, 7, 89),
                Origin = new EVector3D(1.5, -2.25, 3),
                Route = new List<EVector3D> { new EVector3D(0, 0, 0), new EVector3D(10, 5, -1) },
                Outline = new List<EVector3D> { new EVector3D(1, 2, 3), new EVector3D(4, 5, 6), new EVector3D(7, 8, 9) },
                Items = { new Item { Id = Guid.NewGuid(), Name = "A", Depth = 12.5 }, new Sensor { Id = Guid.NewGuid(), Name = "S", Depth = -3 } },
                Main = new Sensor { Id = Guid.NewGuid(), Name = "main", Depth = 7 }
            };
            string fn = TempFile();
            try
            {
                Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(fn, p));
                var q = (Project)Alvetro.Common.ESerializer.ESerializer.Load(fn, new Factory());

                Assert.Equal(p.Title, q.Title);
                // A note of a single space must come back as it was, not replaced by the empty
                // default.
                Assert.Equal(" ", q.Note);
                Assert.Equal(42, q.Count);
                Assert.True(q.Active);
                Assert.Equal(p.Colour.ToArgb(), q.Colour.ToArgb());
                // The stored date includes milliseconds, so an exact match shows the full time is
                // written.
                Assert.Equal(p.Created, q.Created);
                Assert.True(q.Origin.equalTo(p.Origin));
                Assert.Equal(2, q.Route.Count);
                Assert.True(q.Route[1].equalTo(p.Route[1]));
                Assert.Equal(3, q.Outline.Count);
                Assert.True(q.Outline[2].equalTo(p.Outline[2]));
                // Items must keep their order and come back as Item then Sensor, because each is
                // stored under its own type name.
                Assert.Equal(new[] { typeof(Item), typeof(Sensor) }, q.Items.Select(i => i.GetType()));
                Assert.Equal(p.Items.Select(i => i.Id + i.Name + i.Depth), q.Items.Select(i => i.Id + i.Name + i.Depth));
                Assert.IsType<Sensor>(q.Main);
                Assert.Equal(p.Main.Id, q.Main.Id);
                Assert.Equal("main", q.Main.Name);
            }
            finally
            {
                // Deleting in finally clears the temporary file even when an assertion fails.
                File.Delete(fn);
            }
        }

        [Fact]
        public void StreamRoundTrip_KeepsVersionForComparisons()
        {
            var ms = new MemoryStream();
            // Saving takes a root name and a version string, and the loader reads that version
            // back for the comparisons below.
            Assert.True(new Alvetro.Common.ESerializer.ESerializer(ms).Save(new Project { Note = null }, "Project", "2.3.0.0"));

            var loader = new Alvetro.Common.ESerializer.ESerializer(new MemoryStream(ms.ToArray()));
            var q = new Project { Note = "x" };
            Assert.True(loader.Load(q, "Project", new Factory()));
            // The loaded null replaces the "x" already on the object, so null round-trips rather
            // than falling back to the default.
            Assert.Null(q.Note);
            Assert.True(loader.LoadingVersionEarlierThan("2.4"));
            Assert.False(loader.LoadingVersionEarlierThan("2.3.9"));
            Assert.True(loader.LoadingVersionNewerThan("1.9"));
            Assert.False(loader.LoadingVersionOlderThan("2.3.5"));
        }

        [Fact]
        public void MissingFile_GivesNullOrDefaults()
        {
            string fn = TempFile();
            // The static Load returns null when the file does not exist.
            Assert.Null(Alvetro.Common.ESerializer.ESerializer.Load(fn, new Factory()));

            var p = new Project { Title = "kept?", Count = 9 };
            // Loading into an existing object still returns true, and each field is reset to the
            // default given in Serialize.
            Assert.True(Alvetro.Common.ESerializer.ESerializer.Load(fn, p, new Factory()));
            Assert.Equal("Untitled", p.Title);
            Assert.Equal(1, p.Count);
        }

        [Fact]
        public void SaveToMissingFolder_ReturnsFalse()
        {
            string fn = Path.Combine(Path.GetTempPath(), "alv011_" + Guid.NewGuid().ToString("N"), "p.xml");
            // The parent folder does not exist, and Save is expected to return false rather than
            // throw.
            Assert.False(Alvetro.Common.ESerializer.ESerializer.Save(fn, new Project()));
        }

        public enum Mode { Off, Survey }

        /// <summary>
        /// Settings implements nothing; SerializeClass is expected to carry its public fields and
        /// the Label property.
        /// </summary>
        public class Settings
        {
            public Mode Mode;
            public double Gain;
            public Point Origin;
            public string Label { get; set; }
        }

        class Holder : ESerializable
        {
            public Settings S = new Settings();

            public void Serialize(Alvetro.Common.ESerializer.ESerializer ser) { ser.SerializeClass(S, "Settings"); }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }

            public string GetTypeName() { return "Holder"; }
        }

        [Fact]
        public void SerializeClass_RoundTripsFieldsAndProperties_UnknownEnumKeepsValue()
        {
            var ms = new MemoryStream();
            var h = new Holder { S = new Settings { Mode = Mode.Survey, Gain = 0.75, Label = "mbes" } };
            new Alvetro.Common.ESerializer.ESerializer(ms).Save(h, "Holder");

            var back = new Holder();
            new Alvetro.Common.ESerializer.ESerializer(new MemoryStream(ms.ToArray())).Load(back, "Holder", new Factory());
            Assert.Equal(Mode.Survey, back.S.Mode);
            Assert.Equal(0.75, back.S.Gain);
            Assert.Equal("mbes", back.S.Label);

            // The text swap puts an enum name that Mode lacks into the saved XML.
            string xml = System.Text.Encoding.UTF8.GetString(ms.ToArray()).Replace(">Survey<", ">Sideways<");
            var other = new Holder { S = new Settings { Mode = Mode.Survey } };
            new Alvetro.Common.ESerializer.ESerializer(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml))).Load(other, "Holder", new Factory());
            // The unknown name leaves the value already on the object in place.
            Assert.Equal(Mode.Survey, other.S.Mode);
        }

        [Fact]
        public void SerializeClass_RoundTripsASerializableMember()
        {
            var ms = new MemoryStream();
            new Alvetro.Common.ESerializer.ESerializer(ms).Save(new Holder { S = new Settings { Origin = new Point(3, -4) } }, "Holder");

            var back = new Holder();
            new Alvetro.Common.ESerializer.ESerializer(new MemoryStream(ms.ToArray())).Load(back, "Holder", new Factory());
            // A negative coordinate must come back as well as a positive one.
            Assert.Equal(new Point(3, -4), back.S.Origin);
        }

        [Fact]
        public void ListConverter_Base64RoundTrip_BadTextGivesNull()
        {
            var list = new List<double> { 1.5, -2, 3e10 };
            Assert.Equal(list, ListConverter.FromBase64String<double>(ListConverter.ToBase64String(list)));
            // Text that is not valid Base64 gives null rather than an exception.
            Assert.Null(ListConverter.FromBase64String<double>("not base64"));
        }
    }
}
