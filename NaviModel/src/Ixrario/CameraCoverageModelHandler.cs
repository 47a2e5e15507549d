/*
 * Draws an optional attached vehicle model at a track pose and lets the user edit its offset and
 * orientation. The model is chosen through the context menu, where OnModelClick hands the model3D
 * field by ref to CCModelHelper. Drawing chains homogeneous transforms from the track pose, the
 * camera parameters, a fixed body-to-model rotation, these offsets and the camera target. The
 * offset fields are exposed to a dynamic grid by their member names.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using SelroNor;
using NaviModel.ProjectTree;
using System.Windows.Forms;

namespace NaviModel.Ixrario
{
    public class CameraCoverageModelHandler
    {
        /// <summary>
        /// Stays null until a model is attached, and drawing and the grid section are skipped while
        /// it is null.
        /// </summary>
        private NM3DObject model3D;

        private CameraParameters cameraParameters;

        //ROV configuration
        public float posx_m;
        public float posy_m;
        public float posz_m;
        public float heading;
        public float pitch;
        public float roll;


        public CameraCoverageModelHandler(CameraParameters cameraParameters)
        {
            this.cameraParameters = cameraParameters;

        }


        /// <summary>
        /// Nothing is drawn unless a model is attached and H_world_track is non-null.
        /// </summary>
        public void DrawModelAtTrack(TF H_world_track, CaltaTec.GLParameters Glp)
        {
            if (model3D != null && H_world_track != null)
            {
                    // Puts the camera target, converted from centimetres to metres by dividing by
                    // 100, into an otherwise default transform that is multiplied on last.
                    TF TargetInMeters = new TF();
                    ((EMatrix)TargetInMeters).block(3, 1)[0, 3] = ((EMatrix)(new EMatrix(Glp.Camera.TargetENZ_cm, false) / 100));
                    // The camera-parameter pose and the vehicle offsets below are inverted before
                    // chaining. Matrix products do not commute, so the order in the chain must be
                    // kept.
                    TF dynamic2cameraTransform = invH(TF.H_waypoint_world(cameraParameters.roll, cameraParameters.pitch, cameraParameters.heading, cameraParameters.posx_m, cameraParameters.posy_m, cameraParameters.posz_m));
                    // A fixed -90 pitch between the body frame and the model frame, inverted again
                    // in the chain below.
                    TF body2modelTransform = TF.H_waypoint_world(0, -90, 0, 0, 0, 0);
                    TF rov2dynamicTransform = invH(TF.H_waypoint_world(roll, pitch, heading, posx_m, posy_m, posz_m));
                    EMatrix bodyToWorld = (EMatrix)invH((EMatrix)H_world_track * (EMatrix)dynamic2cameraTransform * (EMatrix)invH(body2modelTransform) *
                        (EMatrix)rov2dynamicTransform) * (EMatrix)TargetInMeters;
                    // The model is rendered through a callback inside the frame given by
                    // bodyToWorld.
                    Glp.drawInHFrame(bodyToWorld, () =>
                    {
                        model3D.Render3DModel(Glp);
                    });              
        }
    }

        /// <summary>
        /// The strings "posx_m" through "roll" must match the public field names, and
        /// SetClientObject and RestoreClientObject bracket the field additions.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            if (model3D != null)
            {
                
                Perio.DynamicClientObject.SetClientObject(dgc, this);
                dgc.addCategory("ROV Model Offsets");
                dgc.addDoubleWithXYUnit("Right (X)", "posx_m", 1, "Distance from reference point (CRP). Positive and negative values are accepted. Negative values to the left " +
                                            "of the CRP, positive value to the right.");
                dgc.addDoubleWithXYUnit("Forward (Y)", "posy_m", 1, "Distance from reference point (CRP). Positive and negative values are accepted. Negative values behind the" +
                                            " CRP, positive values in front.");
                dgc.addDoubleWithZUnit("Down (Z)", "posz_m", 1, "Distance from reference point (CRP). Positive and negative values are accepted. Negative values above the CRP," +
                                            " positive values below.");
                dgc.addDouble("Heading", "heading", "deg", 1.0, "");
                dgc.addDouble("Pitch", "pitch", "deg", 1.0, "");
                dgc.addDouble("Roll", "roll", "deg", 1.0, "");
                Perio.DynamicClientObject.RestoreClientObject(dgc);
              
            }
        }

        public void GetContextMenuItems(ToolStripItemCollection items)
        {
            // The attach menu is offered only when the 3D models directory exists.
            if (System.IO.Directory.Exists(NaviModel.DataModel.get3DModelsDir()))
            {
                CCModelHelper.modelAttachMenu(items, OnModelClick);
            }
        }

        /// <summary>
        /// Passing model3D by ref lets the helper replace or clear this handler's model directly.
        /// </summary>
        void OnModelClick(object sender, System.EventArgs e)
        {
            CCModelHelper.TryAttach3DObject(sender, ref model3D);
        }

    }
}
