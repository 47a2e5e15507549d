using System.IO;
using System.Linq;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsE
{
    // D29: a waypoint's "Attach 3D Model" lists the install folder's "3D Models" files (.3ds .fbx .obj; .ply models
    // are attached where NM3DModelDisplay lists them); a click loads the model into the project's model manager
    // (its SQLite databases in the project) and attaches it, a second one in its place.
    public class ModelTests
    {
        [Fact]
        public void ObjModelsAttachToAWaypointWithTheirPointsAndFaces()
        {
            string dir = Directory.CreateDirectory(DataModel.get3DModelsDir()).FullName;
            File.WriteAllText(Path.Combine(dir, "cube.obj"), "o Cube\nv 0 0 0\nv 2 0 0\nv 2 3 0\nv 0 3 0\nv 0 0 4\nv 2 0 4\nv 2 3 4\nv 0 3 4\n" +
                "f 1 2 3\nf 1 3 4\nf 5 6 7\nf 5 7 8\nf 1 2 6\nf 1 6 5\nf 2 3 7\nf 2 7 6\nf 3 4 8\nf 3 8 7\nf 4 1 5\nf 4 5 8\n");
            File.WriteAllText(Path.Combine(dir, "pyramid.obj"), "v 0 0 0\nv 6 0 0\nv 6 6 0\nv 0 6 0\nv 3 3 5\nf 1 2 3\nf 1 3 4\nf 1 2 5\nf 2 3 5\nf 3 4 5\nf 4 1 5\n");
            W.Answer();
            var wp = W.NewWaypoint("Mast");
            foreach (var (file, points, faces) in new[] { ("cube.obj", 8, 36), ("pyramid.obj", 5, 18) })
            {
                W.Context(wp, "Attach 3D Model", file);
                var model = W.Until(() => wp.m_Object?.GetLabel() == Path.GetFileNameWithoutExtension(file) ? wp.m_Object : null);
                Assert.True(W.Do(() => model.DatabasesAndInfoReady()), string.Join(" / ", W.Recent));
                var nodes = W.Do(() => model.modelHandler.Structure.allNodes.ToList());
                Assert.Equal(points, nodes.Sum(n => n.Points));
                Assert.Equal(faces, nodes.Sum(n => n.FaceIndices));
                Assert.Contains(model, W.Do(() => DM.get3DModelManager(false).getSelectables<NM3DObject>()));
            }
        }

        [Fact]
        public void ObjMaterialsSharingATextureFileBothKeepIt()
        {
            // Two materials of the .mtl name the same texture: it is copied beside the model's databases for both.
            string dir = Directory.CreateDirectory(DataModel.get3DModelsDir()).FullName;
            using (var bmp = new System.Drawing.Bitmap(2, 2))
                bmp.Save(Path.Combine(dir, "paint.png"), System.Drawing.Imaging.ImageFormat.Png);
            File.WriteAllText(Path.Combine(dir, "hull.mtl"), "newmtl Red\nKd 1 0 0\nmap_Kd paint.png\nnewmtl Blue\nKd 0 0 1\nmap_Kd paint.png\n");
            File.WriteAllText(Path.Combine(dir, "hull.obj"), "mtllib hull.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nusemtl Red\nf 1 2 3\nusemtl Blue\nf 1 3 4\n");
            W.Answer();
            var wp = W.NewWaypoint("Hull");
            W.Context(wp, "Attach 3D Model", "hull.obj");
            var model = W.Until(() => wp.m_Object?.GetLabel() == "hull" ? wp.m_Object : null);
            Assert.True(W.Do(() => model.DatabasesAndInfoReady()), string.Join(" / ", W.Recent));
            var textures = W.Do(() => model.modelHandler.Structure.allMaterials.Select(m => m.TexPath).ToList());
            Assert.Equal(2, textures.Count);
            Assert.All(textures, t => Assert.EndsWith("paint.png", t));
        }
    }
}
