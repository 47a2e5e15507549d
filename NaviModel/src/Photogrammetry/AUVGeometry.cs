/*
 * Simulates ground-truth readings for a vehicle fitted with four LEDs and one USBL point, and
 * draws those sensors in OpenGL. The constructor stores each sensor by name with its fixed offset
 * in the vehicle frame. Measure looks up a sensor by that name and passes it the true vehicle
 * pose. DrawGL draws each sensor inside the vehicle pose frame.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using System.Collections.Generic;
using Alvetro.Common.MGeometry.KalmanFilter;

namespace NaviModel.Photogrammetry
{
    class AUVGeometry
    {
        /// <summary>
        /// The four LEDs form a square at ±0.1 in x and y with zero z in the vehicle frame.
        /// </summary>
        EMatrix led1_auv = new EMatrix(3, 1) { 0.1, 0.1, 0 };
        EMatrix led2_auv = new EMatrix(3, 1) { 0.1, -0.1, 0 };
        EMatrix led3_auv = new EMatrix(3, 1) { -0.1, 0.1, 0 };
        EMatrix led4_auv = new EMatrix(3, 1) { -0.1, -0.1, 0 };
        /// <summary>
        /// The USBL point sits one unit along negative z from the vehicle origin.
        /// </summary>
        EMatrix usbl_auv = new EMatrix(3, 1) { 0, 0, -1 };

        /// <summary>
        /// Keys are "led1" to "led4" and "usbl"; Measure with any other name throws
        /// KeyNotFoundException from the dictionary indexer.
        /// </summary>
        Dictionary<string, GtSensor> sensors = new Dictionary<string, GtSensor>();

        public AUVGeometry(EMatrix H_camera_world, Camera camera)
        {
            // All four LEDs share the same camera pose and camera, so they differ only in their
            // offsets.
            sensors["led1"] = new LEDGT(led1_auv, H_camera_world, camera);
            sensors["led2"] = new LEDGT(led2_auv, H_camera_world, camera);
            sensors["led3"] = new LEDGT(led3_auv, H_camera_world, camera);
            sensors["led4"] = new LEDGT(led4_auv, H_camera_world, camera);
            sensors["usbl"] = new USBLGT(usbl_auv);
        }

        public EMatrix Measure(EMatrix gtH_auv_world, string name)
        {
            return sensors[name].Measure(gtH_auv_world);
        }

        public void DrawGL(CaltaTec.GLParameters Glp, EMatrix H_auv_world, bool estimated)
        {
            H_auv_world.block(3, 1)[0, 3] = H_auv_world.block(3, 1)[0, 3] / 100;
            Glp.drawInHFrame(H_auv_world, () =>
            {
                EVector3D zeroPoint = new EVector3D(0, 0, 0);
                foreach (var item in sensors)
                {
                    var p = item.Value.pos_auv;
                    // Offsets are scaled by 100 for drawing, so an offset of 0.1 becomes a 10-unit
                    // line from the frame origin.
                    EVector3D point = new EVector3D(p * 100);
                    eGl.BeginLineLoop();
                    eGl.glVertex(zeroPoint);
                    eGl.glVertex(point);
                    eGl.End();

                    // The transform comes from SE3.exp of a six-vector whose first three entries
                    // are zero and whose last three are the offset p, and is then inverted; the
                    // sphere and name label are drawn inside that frame.
                    Glp.drawInHFrame(SE3.invH(SE3.exp(new EMatrix(6, 1) { 0, 0, 0, p[0, 0], p[1, 0], p[2, 0] })), () => {
                        Glp.DrawSphere(10);
                        Glp.DrawStringPost(item.Key, 1, 2);
                    });
                }
            });
        }
    }
}
