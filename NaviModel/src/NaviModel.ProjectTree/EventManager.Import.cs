/*
 * Imports point events from a delimited text file through a template of column settings.
 * ImportTemplate holds the chosen columns and the lat/long flag, stores them with the template and
 * reports them for column mapping. ImportableBuilder lets the import framework create that
 * template and reach the data model's event manager. LoadEventCollectionFromTemplate reads the
 * file line by line into one new collection, and LoadFromTemplate runs it and then refreshes the
 * manager once.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using NaviModel.Event;
using System.ComponentModel;
using System.IO;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// ASCII import of events: each line is one point event at its easting, northing and depth, under the
    /// event type the type column names (a path such as "Type/SubType", made when missing; the collection
    /// itself when the column is not set), named by the name column (else by its type).
    /// </summary>
    public partial class EventManager : Importable
    {
        public class ImportTemplate : EImportTemplate
        {
            /// <summary>
            /// Column fields start empty; the parse calls in the read loop pass their own defaults
            /// for depth, type and name.
            /// </summary>
            public string m_sE = "";
            public string m_sN = "";
            public string m_sD = "";
            public string m_sType = "";
            public string m_sName = "";
            public bool m_bGeographical = false;

            public ImportTemplate() : base((UnitScheme)null)
            {
            }

            [Category("\tColumns"), Description("Column where easting (in meters) can be found.")]
            public string Easting { get { return m_sE; } set { m_sE = value; } }
            [Category("\tColumns"), Description("Column where northing (in meters) can be found.")]
            public string Northing { get { return m_sN; } set { m_sN = value; } }
            [Category("\tColumns"), Description("Column where depth (in meters) can be found. Leave empty for 0.")]
            public string Depth { get { return m_sD; } set { m_sD = value; } }
            [Category("\tColumns"), DisplayName("Event type"), Description("Column holding the event type (Type/SubType). Leave empty to put the events directly in the collection.")]
            public string EventTypePath { get { return m_sType; } set { m_sType = value; } }
            [Category("\tColumns"), Description("Column holding the event's name. Leave empty to name events by their type.")]
            public string EventName { get { return m_sName; } set { m_sName = value; } }
            [Category("\tGeodesy"), DisplayName("Lat/Long"), Description("If the easting and northings are in fact geographical coordinates in degrees.")]
            public bool Geographical { get { return m_bGeographical; } set { m_bGeographical = value; } }

            /// <summary>
            /// The base template's settings are written first, and each key string identifies its
            /// value in the stored template, so renaming a key stops older saved values from being
            /// matched to it.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sE, "EastingColumn");
                ser.SerializeString(ref m_sN, "NorthingColumn");
                ser.SerializeString(ref m_sD, "DepthColumn");
                ser.SerializeString(ref m_sType, "TypeColumn");
                ser.SerializeString(ref m_sName, "NameColumn");
                ser.SerializeBool(ref m_bGeographical, "Geographical");
            }

            /// <summary>
            /// Each configured column is registered under a short label used when the file's
            /// columns are mapped.
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sE, "E");
                cl.Add(m_sN, "N");
                cl.Add(m_sD, "Depth");
                cl.Add(m_sType, "Type");
                cl.Add(m_sName, "Name");
            }
        }

        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName() { return "Event Collection"; }
            public override EImportTemplate CreateImportableTemplate() { return new ImportTemplate(); }
            /// <summary>
            /// No new object is made here: imports go into the data model's existing event manager.
            /// </summary>
            public override Importable CreateImportableInstance() { return GlobalSingleton.DataModel.GetEventManager(true); }
        }

        /// <summary>Reads the file's events into a new collection (named after the file) in this manager.</summary>
        public EventCollection LoadEventCollectionFromTemplate(EImportTemplate it, string sFile)
        {
            // The cast throws InvalidCastException if a template of another kind is passed in.
            var temp = (ImportTemplate)it;
            StreamReader file = EFile.readTextFile(sFile);
            // If the file cannot be opened, the method returns null before any collection is
            // created.
            if (file == null) return null;

            // The collection is added before any line is read, so a file with no usable lines
            // still leaves an empty collection; for example, "survey1.txt" gives a collection
            // named "survey1".
            var ec = AddNewEventCollection(Path.GetFileNameWithoutExtension(sFile));
            // The data model's geodesy is fetched only when the template says the coordinates are
            // lat/long; otherwise ParseEN gets null.
            SimpleGeodesy geo = temp.m_bGeographical ? GlobalSingleton.DataModel.GetGeodesy() : null;
            string line;
            while ((line = file.ReadLine()) != null)
            {
                string[] ar = temp.SplitLine(line);
                // A line that ParseEN rejects is skipped completely, so no event type and no event
                // is created for it.
                if (!temp.ParseEN(ar, temp.m_sE, temp.m_sN, out double e, out double n, geo))
                    continue;
                temp.ParseDouble(ar, temp.m_sD, out double z, 0);
                temp.ParseString(ar, temp.m_sType, out string typePath, "");
                // An empty type path puts the event straight into the collection. Otherwise
                // CreateEventTypePath resolves a path such as "Type/SubType" to the matching event
                // type under the collection.
                EventType et = typePath.Length == 0 ? ec : ec.CreateEventTypePath(typePath, false);
                // The fallback name is read after the type is resolved, so with no name column an
                // event is named after its own type, or after the collection when there is no type
                // path.
                temp.ParseString(ar, temp.m_sName, out string name, et.GetName());
                et.AddEvent(new PointEvent(name, new EVector3D(e, n, z)), true, true);
            }
            file.Close();
            return ec;
        }

        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            // The returned collection is discarded, and Refresh runs once after the whole file has
            // been read rather than once per event.
            LoadEventCollectionFromTemplate(it, sFile);
            Refresh(this);
        }

        public string GetFolderTypeName()
        {
            return null;
        }
    }
}
