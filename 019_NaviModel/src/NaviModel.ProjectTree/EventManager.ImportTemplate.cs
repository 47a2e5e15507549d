using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Utils;
using NaviModel.Event;
using System.ComponentModel;
using System.IO;

namespace NaviModel.ProjectTree
{
    public partial class EventManager
    {
        /// <summary>
        /// Import template of an ASCII event file ("Event Collection" templates): one point event a
        /// line, with its event type path ("Type/SubType"), name, easting, northing and depth columns;
        /// a column of comments is kept as the event's Comments value. The columns are the program's own.
        /// </summary>
        public class ImportTemplate : EImportTemplate
        {
            public string m_sType = "";
            public string m_sName = "";
            public string m_sE = "";
            public string m_sN = "";
            public string m_sD = "";
            public string m_sComment = "";
            public bool m_bGeographical = false;

            public ImportTemplate() : base((UnitScheme)null)
            {
            }

            [Category("\tColumns"), Description("Column of the event type path (Type/SubType). Empty puts all events in the type \"Imported\".")]
            public string Type { get { return m_sType; } set { m_sType = value; } }
            [Category("\tColumns"), Description("Column of the event name. Empty names the events after their type.")]
            public string Name { get { return m_sName; } set { m_sName = value; } }
            [Category("\tColumns"), Description("Column where easting (in meters) can be found.")]
            public string Easting { get { return m_sE; } set { m_sE = value; } }
            [Category("\tColumns"), Description("Column where northing (in meters) can be found.")]
            public string Northing { get { return m_sN; } set { m_sN = value; } }
            [Category("\tColumns"), Description("Column where depth (in meters) can be found. Empty puts 0.")]
            public string Depth { get { return m_sD; } set { m_sD = value; } }
            [Category("\tColumns"), Description("Column of a comment, kept as the event's Comments value.")]
            public string Comment { get { return m_sComment; } set { m_sComment = value; } }
            [Category("\tGeodesy"), DisplayName("Lat/Long"), Description("If the easting and northings are geographical coordinates in degrees.")]
            public bool Geographical { get { return m_bGeographical; } set { m_bGeographical = value; } }

            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sType, "TypeColumn");
                ser.SerializeString(ref m_sName, "NameColumn");
                ser.SerializeString(ref m_sE, "EastingColumn");
                ser.SerializeString(ref m_sN, "NorthingColumn");
                ser.SerializeString(ref m_sD, "DepthColumn");
                ser.SerializeString(ref m_sComment, "CommentColumn");
                ser.SerializeBool(ref m_bGeographical, "Geographical");
            }

            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sType, "Type");
                cl.Add(m_sName, "Name");
                cl.Add(m_sE, "E");
                cl.Add(m_sN, "N");
                cl.Add(m_sD, "Depth");
                cl.Add(m_sComment, "Comment");
            }
        }

        /// <summary>
        /// Reads the events of an ASCII file through an event import template into a new collection
        /// (named after the file) under this manager; lines without a position are skipped.
        /// </summary>
        public EventCollection LoadEventCollectionFromTemplate(EImportTemplate it, string sFile)
        {
            var temp = (ImportTemplate)it;
            var ec = AddEventCollection(Path.GetFileNameWithoutExtension(sFile));

            StreamReader file = EFile.readTextFile(sFile);
            if (file == null) return ec;

            SimpleGeodesy geo = temp.m_bGeographical ? GlobalSingleton.DataModel.GetGeodesy() : null;
            string line;
            while ((line = file.ReadLine()) != null)
            {
                string[] ar = temp.SplitLine(line);
                if (!temp.ParseEN(ar, temp.m_sE, temp.m_sN, out double e, out double n, geo))
                    continue;
                temp.ParseDouble(ar, temp.m_sD, out double z, 0);
                temp.ParseString(ar, temp.m_sType, out string typePath, "Imported");
                var et = ec.CreateEventTypePath(typePath, false);
                temp.ParseString(ar, temp.m_sName, out string name, et.EModel.Name);
                var ev = new PointEvent(name, new EVector3D(e, n, z));
                if (temp.ParseString(ar, temp.m_sComment, out string comment, "") && comment.Length > 0)
                    ev.AddStaticValue(EventLibraryInfomation.StaticPropertyCommentsName, comment);
                et.AddEvent(ev, false, true);
            }
            file.Close();
            return ec;
        }
    }
}
