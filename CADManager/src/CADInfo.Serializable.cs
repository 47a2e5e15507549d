using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ProtoBuf;

namespace CADManager
{
    /// <summary>
    /// The stored form of a drawing (the program's ".drw2" files, written with protobuf-net by
    /// DrawingUtilities.SaveProtobuf): a folder of polyline collections, each with its polylines,
    /// texts, points and meshes. No file shows the original layout, so the field numbers here are
    /// the program's own. Colours are stored as ARGB values and nested arrays as lists of arrays.
    /// </summary>
    public partial class CADInfo
    {
        [ProtoContract]
        public class FolderSerializableInfo
        {
            [ProtoMember(1)] public string selectedUnit { get; set; }
            [ProtoMember(2)] public List<SerializableInfo> allSerInfo { get; set; }

            public FolderSerializableInfo() { }

            public FolderSerializableInfo(List<SerializableInfo> allSerInfo, string selectedUnit)
            {
                this.selectedUnit = selectedUnit;
                this.allSerInfo = allSerInfo;
            }
        }

        [ProtoContract]
        public class SerializableInfo
        {
            public Color color { get; set; }
            [ProtoMember(1)] private int colorArgb { get => color.ToArgb(); set => color = Color.FromArgb(value); }
            [ProtoMember(2)] public float lineThickness { get; set; }
            [ProtoMember(3)] public string polyName { get; set; }
            [ProtoMember(4)] public string selectedUnit { get; set; }
            [ProtoMember(5)] public List<PolylineMock> allPolylines { get; set; }
            [ProtoMember(6)] public List<Text> allTexts { get; set; }
            [ProtoMember(7)] public List<Point> allPoints { get; set; }
            [ProtoMember(8)] public List<Mesh> allMeshes { get; set; }

            public SerializableInfo() { }

            public SerializableInfo(List<PolylineMock> allPolylines, string polyName, string selectedUnit, Color color, float lineThickness)
            {
                this.allPolylines = allPolylines;
                this.polyName = polyName;
                this.selectedUnit = selectedUnit;
                this.color = color;
                this.lineThickness = lineThickness;
            }
        }

        [ProtoContract]
        public class PolylineMock
        {
            [ProtoMember(1)] public string name { get; set; }
            public List<double[]> all3DPoints_cm { get; set; }
            public Color color { get; set; }
            [ProtoMember(3)] private int colorArgb { get => color.ToArgb(); set => color = Color.FromArgb(value); }
            [ProtoMember(4)] public float Thickness { get; set; }
            [ProtoMember(5)] public bool Dashed { get; set; }

            [ProtoMember(2)] private List<ProtoArray<double>> points;
            [ProtoBeforeSerialization] private void BeforeSerialization() => points = ProtoArray<double>.Wrap(all3DPoints_cm);
            [ProtoAfterDeserialization] private void AfterDeserialization() => all3DPoints_cm = ProtoArray<double>.Unwrap(points) ?? new List<double[]>();

            public PolylineMock() { }
        }

        /// <summary>One array of a nested array or list of arrays, as protobuf-net stores it.</summary>
        [ProtoContract]
        public class ProtoArray<T>
        {
            [ProtoMember(1, IsPacked = true)] public T[] values;

            public static List<ProtoArray<T>> Wrap(IEnumerable<T[]> arrays) => arrays?.Select(a => new ProtoArray<T> { values = a ?? new T[0] }).ToList();

            public static List<T[]> Unwrap(List<ProtoArray<T>> arrays) => arrays?.Select(a => a.values ?? new T[0]).ToList();
        }
    }
}
