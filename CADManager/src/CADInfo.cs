/*
 * Keeps what is read from one drawing as a tree: layers own entities, and each entity owns its
 * line strips, points, texts and meshes. Point, Text and Mesh have protobuf-net contracts so they
 * can be written and read back. Fields that protobuf-net cannot take as they are (Color, jagged
 * arrays, lists of arrays) go through private proxy members. Before-serialization hooks fill these
 * proxies, and after-deserialization hooks read them back into the real fields.
 */
using System.Collections.Generic;
using System.Drawing;
using ProtoBuf;

namespace CADManager
{
    /// <summary>
    /// What CADLoader reads from one drawing: its layers with their entities (line strips, points,
    /// texts, meshes), the z range of the geometry and the errors met on the way.
    /// </summary>
    public partial class CADInfo
    {
        public string filePath;
        public double angle_increment;
        public double LTSCALE = 1.0;
        /// <summary>
        /// Both bounds start at the extremes so the first z seen replaces them. With no geometry,
        /// zMin stays above zMax, so check zMin &lt;= zMax before using the range.
        /// </summary>
        public double zMin = double.MaxValue;
        public double zMax = double.MinValue;
        /// <summary>
        /// Layer keeps Object equality, so the set tells layers apart by reference: two Layer
        /// objects with the same name are both kept.
        /// </summary>
        public HashSet<Layer> layers = new HashSet<Layer>();
        public List<string> errors = new List<string>();

        public class Layer
        {
            public string name;
            public bool isDisabled;
            /// <summary>r, g, b, a as 0-255 values.</summary>
            public float[] color;
            public List<Entity> entities = new List<Entity>();

            public Layer(string name, bool isDisabled, float[] color)
            {
                this.name = name;
                this.isDisabled = isDisabled;
                this.color = color;
            }
        }

        public class Entity
        {
            /// <summary>The entity's handle in the drawing.</summary>
            public string name;
            public string type;
            /// <summary>
            /// Color.Empty marks an entity without its own color. It is distinct from every
            /// explicit color, including transparent black.
            /// </summary>
            public Color color = Color.Empty;
            public bool cameFromHatch;
            public List<LineStrip> lineStrips = new List<LineStrip>();
            public List<Point> points = new List<Point>();
            public List<Text> texts = new List<Text>();
            public List<Mesh> meshes = new List<Mesh>();

            public Entity(string name, string type)
            {
                this.name = name;
                this.type = type;
            }
        }

        public class LineStrip
        {
            public List<double[]> points;
            public Color color;
            public double thickness;
            public bool dashed;
            public bool wipeOutLine;

            public LineStrip(List<double[]> points, Color color, double thickness, bool dashed)
            {
                this.points = points;
                this.color = color;
                this.thickness = thickness;
                this.dashed = dashed;
            }
        }

        /// <summary>
        /// With SkipConstructor, deserializing never runs the constructor, so every field comes
        /// from the stream or stays at its type default.
        /// </summary>
        [ProtoContract(SkipConstructor = true)]
        public class Point
        {
            [ProtoMember(1, IsPacked = true)] public double[] position;
            [ProtoMember(2)] public double thickness;
            public Color color;
            /// <summary>
            /// Color is not in the contract, so it travels as a 32-bit ARGB int. The round trip
            /// keeps only the value: Color.Red comes back as an unnamed color that no longer equals
            /// Color.Red, and Color.Empty (ToArgb 0) comes back as transparent black rather than
            /// Empty.
            /// </summary>
            [ProtoMember(3)] private int colorArgb { get => color.ToArgb(); set => color = Color.FromArgb(value); }

            public Point(double[] position, double thickness, Color color)
            {
                this.position = position;
                this.thickness = thickness;
                this.color = color;
            }
        }

        [ProtoContract(SkipConstructor = true)]
        public class Text
        {
            [ProtoMember(1, IsPacked = true)] public double[] position;
            [ProtoMember(2, IsPacked = true)] public double[] alignmentPoint;
            /// <summary>
            /// This field has no ProtoMember of its own; tag 3 carries it through
            /// boundingBoxCorners.
            /// </summary>
            public double[][] boundingBox;
            [ProtoMember(4)] public double height;
            [ProtoMember(5)] public double thickness;
            [ProtoMember(6)] public double rotation_rad;
            [ProtoMember(7)] public string textContent;
            public Color color;
            [ProtoMember(8)] private int colorArgb { get => color.ToArgb(); set => color = Color.FromArgb(value); }
            public List<Letter> allLetters;

            /// <summary>
            /// protobuf-net does not write nested arrays, so each corner is wrapped in a ProtoArray
            /// before writing and unwrapped after reading. If Unwrap gives null, the ?. call leaves
            /// boundingBox null.
            /// </summary>
            [ProtoMember(3)] private List<ProtoArray<double>> boundingBoxCorners;
            [ProtoBeforeSerialization] private void BeforeSerialization() => boundingBoxCorners = ProtoArray<double>.Wrap(boundingBox);
            [ProtoAfterDeserialization] private void AfterDeserialization() => boundingBox = ProtoArray<double>.Unwrap(boundingBoxCorners)?.ToArray();

            public Text(double[] position, double[] alignmentPoint, double[][] boundingBox, double height, double thickness, double rotation_rad, string textContent, Color color)
            {
                this.position = position;
                this.alignmentPoint = alignmentPoint;
                this.boundingBox = boundingBox;
                this.height = height;
                this.thickness = thickness;
                this.rotation_rad = rotation_rad;
                this.textContent = textContent;
                this.color = color;
            }
        }

        public class Letter
        {
            public List<LetterLinestripsEBOinfo> allLinestripsInfo;
        }

        public class LetterLinestripsEBOinfo
        {
            public int startIdxInEBO;
            public int amountOfIndices;
        }

        /// <summary>
        /// There is no SkipConstructor here, so deserializing runs the field initializers first:
        /// the bounds start at the extremes and material is a new Material. The stream then
        /// overwrites whatever it carries.
        /// </summary>
        [ProtoContract]
        public class Mesh
        {
            [ProtoContract]
            public class Material
            {
                [ProtoMember(1, IsPacked = true)] public float[] ambient;
                [ProtoMember(2, IsPacked = true)] public float[] diffusse;
                [ProtoMember(3, IsPacked = true)] public float[] specular;
                [ProtoMember(4)] public float shininess;
            }

            [ProtoMember(1)] public bool wipeOutMesh;
            /// <summary>
            /// The tag numbers are the stored format: the x bounds use 2 and 3, and the y and z
            /// bounds use 10 to 13. Changing any number makes earlier data read into the wrong
            /// field.
            /// </summary>
            [ProtoMember(2)] public double xmin = double.MaxValue;
            [ProtoMember(10)] public double ymin = double.MaxValue;
            [ProtoMember(11)] public double zmin = double.MaxValue;
            [ProtoMember(3)] public double xmax = double.MinValue;
            [ProtoMember(12)] public double ymax = double.MinValue;
            [ProtoMember(13)] public double zmax = double.MinValue;
            public List<double[]> points = new List<double[]>();
            public List<int[]> facesIdxs = new List<int[]>();
            public List<float[]> normals = new List<float[]>();
            public List<float[]> uvIndxs = new List<float[]>();
            [ProtoMember(4)] public int amountOfVertices;
            [ProtoMember(5)] public Material material = new Material();

            /// <summary>
            /// These are proxies for the four lists of arrays. They only hold data between the two
            /// hooks below.
            /// </summary>
            [ProtoMember(6)] private List<ProtoArray<double>> pointsList;
            [ProtoMember(7)] private List<ProtoArray<int>> facesList;
            [ProtoMember(8)] private List<ProtoArray<float>> normalsList;
            [ProtoMember(9)] private List<ProtoArray<float>> uvList;

            [ProtoBeforeSerialization]
            private void BeforeSerialization()
            {
                pointsList = ProtoArray<double>.Wrap(points);
                facesList = ProtoArray<int>.Wrap(facesIdxs);
                normalsList = ProtoArray<float>.Wrap(normals);
                uvList = ProtoArray<float>.Wrap(uvIndxs);
            }

            [ProtoAfterDeserialization]
            private void AfterDeserialization()
            {
                // A list that was empty is read back as nothing, so the proxy can be null. The ??
                // fallback keeps each list non-null, so callers can enumerate it without a check.
                points = ProtoArray<double>.Unwrap(pointsList) ?? new List<double[]>();
                facesIdxs = ProtoArray<int>.Unwrap(facesList) ?? new List<int[]>();
                normals = ProtoArray<float>.Unwrap(normalsList) ?? new List<float[]>();
                uvIndxs = ProtoArray<float>.Unwrap(uvList) ?? new List<float[]>();
            }
        }
    }
}
