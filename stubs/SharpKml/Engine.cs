// Stands for SharpKml.Engine: KmlFile (a KML document built from an element tree) and KmzFile (the
// zip archive holding it as doc.kml).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using SharpKml.Dom;

namespace SharpKml.Engine
{
    public class KmlFile
    {
        readonly Element root;

        KmlFile(Element root)
        {
            this.root = root;
        }

        /// <summary>A file for the tree; without duplicates allowed, two objects with one id are refused.</summary>
        public static KmlFile Create(Element root, bool duplicates)
        {
            if (!duplicates)
            {
                var ids = new HashSet<string>();
                foreach (Element e in root.Flatten())
                    if (e is KmlObject o && o.Id != null && !ids.Add(o.Id))
                        throw new InvalidOperationException("Duplicate id: " + o.Id);
            }
            return new KmlFile(root);
        }

        public void Save(Stream stream)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartDocument();
                root.Write(w);
                w.WriteEndDocument();
            }
        }
    }

    public class KmzFile : IDisposable
    {
        readonly KmlFile kml;

        KmzFile(KmlFile kml)
        {
            this.kml = kml;
        }

        public static KmzFile Create(KmlFile kml)
        {
            return new KmzFile(kml);
        }

        /// <summary>Writes the archive (doc.kml inside) to the stream.</summary>
        public void Save(Stream stream)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (Stream entry = zip.CreateEntry("doc.kml").Open())
                kml.Save(entry);
        }

        public void Dispose()
        {
        }
    }
}
