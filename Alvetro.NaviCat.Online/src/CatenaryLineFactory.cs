/*
 * Holds the base serializable catenary data and the "1.0" and "Test1" object families, with
 * FactoryProvider choosing one family by version string. A caller builds a FactoryProvider with a
 * version, takes its factory, creates a package with a segment and items, and passes it to that
 * factory's serializer to write BSON into, or read it from, a MemoryStream. The base serializer
 * keeps JSON.NET type names so subclass instances survive a round trip, and it refuses any type
 * name that does not resolve in this assembly.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace Alvetro.NaviCat.Online
{
    /// <summary>
    /// Object to serialize/deserialize Catenary lines.
    /// </summary>
    [Serializable]
    public class CatenaryPackage
    {
        public string Name = string.Empty;
        public string GUID = string.Empty;
        public CatenaryPackageTypes packageType;
        /// <summary>
        /// Stamped with local time when the object is constructed, not when it is serialized.
        /// </summary>
        public DateTime UpdateTime = DateTime.Now;
        public int NoSegments;
        public CatenaryLineSegment lineSegment = null;
        public System.Collections.Generic.List<CatenaryLineItem> itemList = new System.Collections.Generic.List<CatenaryLineItem>();
    }

    /// <summary>
    /// Catenary line is formed as a string of many points (positions), which are defined here.
    /// In manual mode 2 end points are given and N intermediate points are calculated.
    /// </summary>
    [Serializable]
    public class CatenaryLineSegment
    {
        /// <summary>
        /// Sets the size of positionArray_enzcm when each segment is constructed, so changing it
        /// later affects only segments created afterwards.
        /// </summary>
        public static int MaxPositions = 1000;

        public int segmentIndex;
        public int positionStartIdx;
        public int positionEndIdx;
        public int positionTotalIdx;
        public double Diameter_m;
        public string Name = string.Empty;
        public System.Drawing.Color Color = System.Drawing.Color.Empty;
        /// <summary>
        /// Holds MaxPositions points as consecutive triples, 3000 ints by default, so point k sits
        /// at k*3, k*3+1 and k*3+2. The test factory fills each triple as x, y, z metre values
        /// times 100 cast to int, e.g. 10.0 becomes 1000.
        /// </summary>
        public int[] positionArray_enzcm = new int[CatenaryLineSegment.MaxPositions * 3];
        public string positionFunction = string.Empty;
    }

    [Serializable]
    public enum CatenaryItemTypes
    {
        Anchor,
        Buoy,
        Fairlead,
        Join,
        TUG,
        None,
        // A drawn 3D item, and the cable parameter item whose pennant line can be drawn.
        Model,
        CableParameters,
    }
    /// <summary>
    /// Items which are part of catenary line. Position and size are defined in meters.
    /// </summary>
    [Serializable]
    public class CatenaryLineItem
    {
        public string Name = string.Empty;
        public CatenaryItemTypes type = CatenaryItemTypes.None;

        public double[] position_m = new double[3];
        public double[] size_m = new double[3];
        public System.Drawing.Color Color = System.Drawing.Color.Empty;
        /// <summary>
        /// Starts as NaN rather than 0 until a heading is set; the three arrays start zeroed.
        /// </summary>
        public double gyro_deg = double.NaN;
        public double[] drawOffset_m = new double[3];
    }

    [Serializable]
    public enum CatenaryPackageTypes
    {
        LineSegment,
        LineClear,
        LineClearAll
    }

    /// <summary>
    /// The "1.0" factory produces plain base-class objects. It has no calc parameters, so
    /// CreateCatenaryLineCalcParametres returns null and callers must check for it.
    /// </summary>
    public class CatenaryFactoryBasic : ICatenaryFactory
    {
        public static string Ver = "1.0";

        public string Version { get { return CatenaryFactoryBasic.Ver; } }

        public CatenaryPackage CreatePackage(string guid, string label)
        {
            var package = this.CreatePackage();
            package.GUID = guid;
            package.Name = label;
            return package;
        }

        public CatenaryPackage CreatePackage()
        {
            return new CatenaryPackage();
        }
        public CatenaryLineCalcParametres CreateCatenaryLineCalcParametres()
        {
            return null;
        }

        public ICatenaryPackageSerializer CreateSerializer()
        {
            return new CatenaryPackageSerializer();
        }

        public CatenaryLineSegment CreateCatenaryLineSegment()
        {
            return new CatenaryLineSegment();
        }

        public CatenaryLineItem CreateCatenaryLineItem()
        {
            return new CatenaryLineItem();
        }
    }

    /// <summary>
    /// The "Test1" factory returns a prefilled package with one item and a fully populated segment.
    /// All of these are Test subclasses that carry a CreationTime.
    /// </summary>
    public class CatenaryFactoryBasicTest : ICatenaryFactory
    {
        public static string Ver = "Test1";

        public string Version { get { return CatenaryFactoryBasicTest.Ver; } }

        public CatenaryPackage CreatePackage(string guid, string label)
        {
            // CreatePackage() first fills in a dummy GUID and Name, and these two assignments then
            // overwrite them with the caller's values.
            var package = this.CreatePackage();
            package.Name = label;
            package.GUID = guid;
            return package;
        }

        public CatenaryPackage CreatePackage()
        {
            var package = new CatenaryPackageTest();
            // dummy data
            package.GUID = "15AF8549-AF0F-438E-9CFA-FDBE2CA44A30";
            package.Name = "Debug Line";
            package.packageType = CatenaryPackageTypes.LineSegment;
            package.NoSegments = 1;

            // The item is placed at (80, 80, 15) m with a 5.5 m size; its type stays None.
            var item = new CatenaryLineItemTest();
            item.Name = "Debug Anchor Item 1";
            item.size_m = new double[]{5.5, 5.5, 5.5};
            item.position_m = new double[]{80.0, 80.0, 15.0};

            var line = new CatenaryLineSegmentTest();
            line.Color = System.Drawing.Color.ForestGreen;
            line.Name = "Debug Line Segment 1";
            line.Diameter_m = 0.1;
            line.positionStartIdx = 0;
            line.positionEndIdx = CatenaryLineSegment.MaxPositions;
            line.positionTotalIdx = CatenaryLineSegment.MaxPositions;
            // The first three points are written by hand: (1,1,0), (10,10,10) and (20,20,15) m,
            // stored as 100, 1000 and 2000 style values.
            line.positionArray_enzcm[0] = (int)(100.0 * 1.0); // x
            line.positionArray_enzcm[1] = (int)(100.0 * 1.0); // y
            line.positionArray_enzcm[2] = (int)(100.0 * 0.0);  // z
            line.positionArray_enzcm[3] = (int)(100.0 * 10.0);
            line.positionArray_enzcm[4] = (int)(100.0 * 10.0);
            line.positionArray_enzcm[5] = (int)(100.0 * 10.0);
            line.positionArray_enzcm[6] = (int)(100.0 * 20.0);
            line.positionArray_enzcm[7] = (int)(100.0 * 20.0);
            line.positionArray_enzcm[8] = (int)(100.0 * 15.0);
            // i is the array length, 3000, and j walks the x slot of each remaining point from 9.
            // Values follow j, not the point number: j = 9 gives x = y = 100*(40+9) = 4900 and z =
            // 100*(15+4.5) = 1950, while the last point, j = 2997, gives x = y = 303700 and z =
            // 151350.
            for( int i = CatenaryLineSegment.MaxPositions * 3, j=9; j < i; j += 3 )
            {
                line.positionArray_enzcm[j] = (int)(100.0 * (40.0 + j * 1.0));
                line.positionArray_enzcm[j+1] = (int)(100.0 * (40.0 + j * 1.0));
                line.positionArray_enzcm[j+2] = (int)(100.0 * (15.0 + j * 0.5));
            }

            package.itemList.Add(item);
            package.lineSegment = line;

            return package;
        }

        public CatenaryLineCalcParametres CreateCatenaryLineCalcParametres()
        {
            return null;
        }

        public ICatenaryPackageSerializer CreateSerializer()
        {
            return new CatenaryPackageSerializerTest();
        }

        public CatenaryLineSegment CreateCatenaryLineSegment()
        {
            return new CatenaryLineSegmentTest();
        }

        public CatenaryLineItem CreateCatenaryLineItem()
        {
            return new CatenaryLineItemTest();
        }
    }

    /// <summary>
    /// Holds one factory chosen by version string, and setting Version replaces it. The getter
    /// reports the factory's own Ver, so an unmatched request reads back as "1.0".
    /// </summary>
    public class FactoryProvider
    {
        public string Version
        {
            get { return m_Factory == null ? string.Empty : m_Factory.Version; }
            set
            {
                m_Factory = CreateFactory(value);
            }
        }

        public  FactoryProvider(string versionNumber)
        {
            m_Factory = CreateFactory(versionNumber);
        }

        public  ICatenaryFactory GetFactory()
        {
            return m_Factory;
        }

        /// <summary>
        /// Compares ver ordinally, so the match is case-sensitive, against each factory's Ver.
        /// Null, empty or unmatched input, e.g. "2.1" or "test1", falls through to the basic
        /// factory.
        /// </summary>
        private ICatenaryFactory CreateFactory(string ver)
        {
            if (string.Compare(ver, CatenaryFactoryBasic.Ver, StringComparison.Ordinal) == 0)
            {
                return new CatenaryFactoryBasic();
            }

            if (string.Compare(ver, CatenaryFactoryV2.Ver, StringComparison.Ordinal) == 0)
            {
                return new CatenaryFactoryV2();
            }

            if (string.Compare(ver, CatenaryFactoryBasicTest.Ver, StringComparison.Ordinal) == 0)
            {
                return new CatenaryFactoryBasicTest();
            }

           return new CatenaryFactoryBasic();
        }
        private  ICatenaryFactory m_Factory;
    }

    public class CatenaryPackageSerializer : ICatenaryPackageSerializer
    {
        /// <summary>
        /// Returns null when the stream holds no token. Otherwise the checked token is bound as
        /// CatenaryPackage, and its $type names let derived items and segments come back as their
        /// subclasses.
        /// </summary>
        public CatenaryPackage Deserialize(ref MemoryStream memStream)
        {
            var serializer = new JsonSerializer();
            serializer.TypeNameHandling = TypeNameHandling.Auto;
            var reader = new BsonDataReader(memStream);
            var token = ReadPackageToken(reader);
            return token == null ? null : serializer.Deserialize<CatenaryPackage>(token.CreateReader());
        }

        private static JToken ReadPackageToken(JsonReader reader)
        {
            // A fresh reader is at None, and one Read moves it to the first token; false at that
            // point means the stream is empty from its current position.
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            var token = JToken.ReadFrom(reader);
            var container = token as JContainer;
            if (container == null)
            {
                return token;
            }
            var assembly = typeof(CatenaryPackage).Assembly;
            // Scans every nested property, so a $type deep inside itemList is checked as well as
            // the root. The value must read "TypeName, AssemblyName[, ...]": the text between the
            // first and second comma must equal this assembly's simple name, and the text before
            // the first comma must resolve in that assembly. A non-string value, a missing comma
            // or an unknown type throws before anything is bound.
            foreach (var property in container.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type")
                {
                    continue;
                }
                var name = property.Value.Type == JTokenType.String ? (string)property.Value : string.Empty;
                int comma = name.IndexOf(',');
                if (comma < 0
                    || string.Compare(name.Substring(comma + 1).Split(',')[0].Trim(), assembly.GetName().Name, StringComparison.Ordinal) != 0
                    || assembly.GetType(name.Substring(0, comma).Trim()) == null)
                {
                    throw new JsonSerializationException("Type specified in JSON '" + name + "' is not supported.");
                }
            }
            return token;
        }

        public void Serialize(ref MemoryStream memStream, ref CatenaryPackage pck)
        {
            var pckt = (CatenaryPackage)pck;

            var serializer = new JsonSerializer();
            // With Auto, $type is written only where the runtime type differs from the declared
            // one, e.g. a CatenaryLineItemV2 inside List<CatenaryLineItem>.
            serializer.TypeNameHandling = TypeNameHandling.Auto;
            var writer = new BsonDataWriter(memStream);
            serializer.Serialize(writer, pckt);
        }
    }

    public class CatenaryPackageSerializerTest : ICatenaryPackageSerializer
    {
        /// <summary>
        /// This serializer writes no type names, so the root is read as CatenaryPackageTest while
        /// list items and the segment come back as their declared base types.
        /// </summary>
        public CatenaryPackage Deserialize(ref MemoryStream memStream)
        {
            var serializer = new JsonSerializer();
            var reader = new BsonDataReader(memStream);
            return serializer.Deserialize<CatenaryPackageTest>(reader);
        }

        public void Serialize(ref MemoryStream memStream, ref CatenaryPackage pck)
        {
            // Throws InvalidCastException unless pck is a CatenaryPackageTest, such as one made by
            // the test factory.
            var pckt = (CatenaryPackageTest)pck;

            var serializer = new JsonSerializer();
            var writer = new BsonDataWriter(memStream);
            serializer.Serialize(writer, pckt);
        }
    }

    [Serializable]
    public class CatenaryPackageTest : CatenaryPackage
    {
        public DateTime CreationTime = DateTime.Now;
    }

    [Serializable]
    public class CatenaryLineSegmentTest : CatenaryLineSegment
    {
        public DateTime CreationTime = DateTime.Now;
    }

    [Serializable]
    public class CatenaryLineItemTest : CatenaryLineItem
    {
        public DateTime CreationTime = DateTime.Now;
    }
}
