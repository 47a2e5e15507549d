// Stands for SharpKml.Base / SharpKml.Dom, the KML object model: the elements the parts build
// (Kml, Document, Folder, Placemark, ExtendedData/Data, Point, LineString, Polygon) and how each is
// written as OGC KML 2.2 XML.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace SharpKml.Base
{
    /// <summary>A position: latitude and longitude in degrees, altitude in metres.</summary>
    public class Vector
    {
        public Vector(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        /// <summary>
        /// Only the three-argument constructor exists here, and Altitude is a plain double that is
        /// always written into the tuple. SharpKml also has a latitude, longitude constructor, and
        /// its Altitude is nullable and is left out of the tuple when null.
        /// </summary>
        public double Altitude { get; }

        /// <summary>KML coordinate tuple: longitude,latitude,altitude.</summary>
        internal string ToKml()
        {
            return string.Join(",", Longitude.ToString("R", CultureInfo.InvariantCulture),
                Latitude.ToString("R", CultureInfo.InvariantCulture), Altitude.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}

namespace SharpKml.Dom
{
    using SharpKml.Base;

    public abstract class Element
    {
        internal const string Namespace = "http://www.opengis.net/kml/2.2";

        /// <summary>
        /// SharpKml writes elements through its Serializer class. These internal Write methods
        /// belong to the stub alone.
        /// </summary>
        internal abstract void Write(XmlWriter w);

        /// <summary>This element and every element below it.</summary>
        internal virtual IEnumerable<Element> Flatten()
        {
            yield return this;
        }

        internal static void WriteText(XmlWriter w, string name, string value)
        {
            if (value != null)
                w.WriteElementString(name, Namespace, value);
        }
    }

    /// <summary>An element that may carry an id attribute.</summary>
    public abstract class KmlObject : Element
    {
        public string Id { get; set; }

        internal void WriteStart(XmlWriter w, string name)
        {
            w.WriteStartElement(name, Namespace);
            if (Id != null)
                w.WriteAttributeString("id", Id);
        }
    }

    public abstract class Feature : KmlObject
    {
        public string Name { get; set; }
        public ExtendedData ExtendedData { get; set; }

        internal void WriteFeatureFields(XmlWriter w)
        {
            WriteText(w, "name", Name);
            ExtendedData?.Write(w);
        }
    }

    public abstract class Container : Feature
    {
        readonly List<Feature> features = new List<Feature>();

        /// <summary>
        /// Any feature is added as is, even one that is already in this or another container.
        /// SharpKml gives each element a single parent and throws InvalidOperationException when a
        /// feature that already has one is added.
        /// </summary>
        public void AddFeature(Feature feature)
        {
            features.Add(feature);
        }

        internal void WriteContainer(XmlWriter w, string name)
        {
            WriteStart(w, name);
            WriteFeatureFields(w);
            foreach (Feature f in features)
                f.Write(w);
            w.WriteEndElement();
        }

        internal override IEnumerable<Element> Flatten()
        {
            yield return this;
            foreach (Feature f in features)
                foreach (Element e in f.Flatten())
                    yield return e;
        }
    }

    public class Document : Container
    {
        internal override void Write(XmlWriter w) { WriteContainer(w, "Document"); }
    }

    public class Folder : Container
    {
        internal override void Write(XmlWriter w) { WriteContainer(w, "Folder"); }
    }

    public class Placemark : Feature
    {
        public Geometry Geometry { get; set; }

        internal override void Write(XmlWriter w)
        {
            WriteStart(w, "Placemark");
            WriteFeatureFields(w);
            Geometry?.Write(w);
            w.WriteEndElement();
        }
    }

    public class ExtendedData : Element
    {
        readonly List<Data> data = new List<Data>();

        public void AddData(Data item)
        {
            data.Add(item);
        }

        internal override void Write(XmlWriter w)
        {
            w.WriteStartElement("ExtendedData", Namespace);
            foreach (Data d in data)
                d.Write(w);
            w.WriteEndElement();
        }
    }

    /// <summary>One untyped name/value pair of a feature's ExtendedData.</summary>
    public class Data : Element
    {
        public string DisplayName { get; set; }
        public string Value { get; set; }

        internal override void Write(XmlWriter w)
        {
            w.WriteStartElement("Data", Namespace);
            WriteText(w, "displayName", DisplayName);
            WriteText(w, "value", Value ?? "");
            w.WriteEndElement();
        }
    }

    public abstract class Geometry : KmlObject
    {
    }

    public class CoordinateCollection : Element, ICollection<Vector>
    {
        readonly List<Vector> points = new List<Vector>();

        public int Count => points.Count;
        public bool IsReadOnly => false;
        public void Add(Vector item) { points.Add(item); }
        public void Clear() { points.Clear(); }
        public bool Contains(Vector item) { return points.Contains(item); }
        public void CopyTo(Vector[] array, int arrayIndex) { points.CopyTo(array, arrayIndex); }
        public bool Remove(Vector item) { return points.Remove(item); }
        public IEnumerator<Vector> GetEnumerator() { return points.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return points.GetEnumerator(); }

        internal override void Write(XmlWriter w)
        {
            var tuples = new List<string>();
            foreach (Vector v in points)
                tuples.Add(v.ToKml());
            WriteText(w, "coordinates", string.Join(" ", tuples));
        }
    }

    public class Point : Geometry
    {
        public Vector Coordinate { get; set; }

        internal override void Write(XmlWriter w)
        {
            WriteStart(w, "Point");
            if (Coordinate != null)
                WriteText(w, "coordinates", Coordinate.ToKml());
            w.WriteEndElement();
        }
    }

    public class LineString : Geometry
    {
        public CoordinateCollection Coordinates { get; set; }

        internal override void Write(XmlWriter w)
        {
            WriteStart(w, "LineString");
            Coordinates?.Write(w);
            w.WriteEndElement();
        }
    }

    public class LinearRing : Geometry
    {
        public CoordinateCollection Coordinates { get; set; }

        internal override void Write(XmlWriter w)
        {
            WriteStart(w, "LinearRing");
            Coordinates?.Write(w);
            w.WriteEndElement();
        }
    }

    public class OuterBoundary : Element
    {
        public LinearRing LinearRing { get; set; }

        internal override void Write(XmlWriter w)
        {
            w.WriteStartElement("outerBoundaryIs", Namespace);
            LinearRing?.Write(w);
            w.WriteEndElement();
        }
    }

    public class Polygon : Geometry
    {
        public OuterBoundary OuterBoundary { get; set; }

        internal override void Write(XmlWriter w)
        {
            WriteStart(w, "Polygon");
            OuterBoundary?.Write(w);
            w.WriteEndElement();
        }
    }

    /// <summary>The root kml element.</summary>
    public class Kml : Element
    {
        public Feature Feature { get; set; }

        internal override void Write(XmlWriter w)
        {
            w.WriteStartElement("kml", Namespace);
            Feature?.Write(w);
            w.WriteEndElement();
        }

        internal override IEnumerable<Element> Flatten()
        {
            yield return this;
            if (Feature != null)
                foreach (Element e in Feature.Flatten())
                    yield return e;
        }
    }
}
