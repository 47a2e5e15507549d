using System.Collections.Generic;
using System.Drawing;

namespace CADManager
{
    /// <summary>
    /// What CADLoader reads from one drawing: its layers with their entities (line strips, points,
    /// texts, meshes), the z range of the geometry and the errors met on the way.
    /// </summary>
    public class CADInfo
    {
        public string filePath;
        public double angle_increment;
        public double LTSCALE = 1.0;
        public double zMin = double.MaxValue;
        public double zMax = double.MinValue;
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

        public class Point
        {
            public double[] position;
            public double thickness;
            public Color color;

            public Point(double[] position, double thickness, Color color)
            {
                this.position = position;
                this.thickness = thickness;
                this.color = color;
            }
        }

        public class Text
        {
            public double[] position;
            public double[] alignmentPoint;
            public double[][] boundingBox;
            public double height;
            public double thickness;
            public double rotation_rad;
            public string textContent;
            public Color color;
            public List<Letter> allLetters;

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

        public class Mesh
        {
            public class Material
            {
                public float[] ambient;
                public float[] diffusse;
                public float[] specular;
                public float shininess;
            }

            public bool wipeOutMesh;
            public double xmin = double.MaxValue, ymin = double.MaxValue, zmin = double.MaxValue;
            public double xmax = double.MinValue, ymax = double.MinValue, zmax = double.MinValue;
            public List<double[]> points = new List<double[]>();
            public List<int[]> facesIdxs = new List<int[]>();
            public List<float[]> normals = new List<float[]>();
            public List<float[]> uvIndxs = new List<float[]>();
            public int amountOfVertices;
            public Material material = new Material();
        }
    }
}
