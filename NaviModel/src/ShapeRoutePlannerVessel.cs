using System.IO;
using Alvetro.Common.ESerializer;
using OpenTK.Graphics.OpenGL;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// Route planner vessel drawn with the outline of a NaviPac display shape file (*.dis, metres
    /// in the vessel's frame, bow along +y as the simple vessel). Without a readable file nothing
    /// is drawn.
    /// </summary>
    internal class ShapeRoutePlannerVessel : RoutePlannerVessel
    {
        public string shapeFile = "";
        private NaviPacShape _shape;
        private string _loadedFile;

        public override string GetTypeName()
        {
            return "Shape";
        }

        public override void draw()
        {
            // The file is read again only when another file is chosen.
            if (_loadedFile != shapeFile)
            {
                _loadedFile = shapeFile;
                _shape = File.Exists(shapeFile) ? new NaviPacShape(shapeFile) : null;
            }
            if (_shape == null)
                return;
            foreach (var line in _shape.lines)
            {
                GL.Begin(PrimitiveType.LineStrip);
                foreach (var p in line.v)
                    GL.Vertex3(p.x, p.y, 0);
                GL.End();
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref shapeFile, "ShapeFile", "");
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addFile("Shape File", nameof(shapeFile), "*.dis", "Display Line (*.dis)|*.dis", "Outline of the vessel");
        }
    }
}
