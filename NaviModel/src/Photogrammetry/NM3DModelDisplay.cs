using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using SelroNor;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// A 3D model (from the 3D models folder) attached to a moving frame, such as the live camera
    /// pose, drawn in that frame with an optional camera frustum; its owner offers the attach menu.
    /// </summary>
    public class NM3DModelDisplay
    {
        private readonly ENMSelectable owner;
        private NM3DObject model;

        /// <summary>Length in centimetres of the frustum drawn along the camera's viewing axis.</summary>
        public double frustumLength_cm = 30;

        public NM3DModelDisplay(ENMSelectable owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Draws the model and the frustum in the frame whose pose H_frame_world maps world points
        /// (metres) into the frame.
        /// </summary>
        public void draw3DModelInHFrame(GLParameters glp, SE3.TF H_frame_world, bool drawFrustum)
        {
            var H_world_frame = SE3.invH(H_frame_world);
            var origin_cm = ToWorld_cm(H_world_frame, 0, 0, 0);
            if (model != null && model.IsValid())
            {
                eGl.PushMatrix();
                eGl.glTranslate(origin_cm - glp.Camera.TargetENZ_cm);
                // Column-major rotation of the frame in the world.
                eGl.MultiplyMatrix(new double[] {
                    H_world_frame[0, 0], H_world_frame[1, 0], H_world_frame[2, 0], 0,
                    H_world_frame[0, 1], H_world_frame[1, 1], H_world_frame[2, 1], 0,
                    H_world_frame[0, 2], H_world_frame[1, 2], H_world_frame[2, 2], 0,
                    0, 0, 0, 1 });
                model.Render3DModel(glp);
                eGl.PopMatrix();
            }
            if (drawFrustum)
            {
                double d = frustumLength_cm * 0.01, h = d * 0.5;
                var corners = new[] { ToWorld_cm(H_world_frame, -h, -h, d), ToWorld_cm(H_world_frame, h, -h, d), ToWorld_cm(H_world_frame, h, h, d), ToWorld_cm(H_world_frame, -h, h, d) };
                for (int i = 0; i < 4; i++)
                {
                    glp.DrawLine(origin_cm, corners[i], Color.Yellow, 1);
                    glp.DrawLine(corners[i], corners[(i + 1) % 4], Color.Yellow, 1);
                }
            }
        }

        private static EVector3D ToWorld_cm(EMatrix H_world_frame, double x, double y, double z)
        {
            var p = H_world_frame * new EMatrix(4, 1) { x, y, z, 1 };
            return new EVector3D(p[0, 0], p[1, 0], p[2, 0]) * 100;
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addStringReadOnly("3D model", model == null ? "<NONE>" : Path.GetFileName(model.m_sFile));
        }

        /// <summary>Adds "Attach 3D Model" with the readable files of the 3D models folder (and "&lt;NONE&gt;").</summary>
        public void addAttachMenu(ToolStripItemCollection items)
        {
            var menu = (ToolStripMenuItem)items.Add("Attach 3D Model");
            var none = (ToolStripMenuItem)menu.DropDownItems.Add("<NONE>");
            none.Click += (s, e) => Attach(null);
            menu.DropDownItems.Add(new ToolStripSeparator());
            foreach (var fn in Directory.GetFiles(DataModel.get3DModelsDir()).Where(NM3DObject.CanReadFile))
            {
                var item = (ToolStripMenuItem)menu.DropDownItems.Add(Path.GetFileName(fn));
                item.Click += (s, e) => Attach(fn);
            }
        }

        private void Attach(string fn)
        {
            model = fn == null ? null : NM3DObject.Load3DModelInfo(fn, null, NM3DObject.ImportOptions.Target);
            owner.Refresh(owner);
        }
    }
}
