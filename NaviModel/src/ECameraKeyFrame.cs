/*
 * A camera-path key frame that holds a camera position and target in centimetres, the frames to
 * pause there, and the frames to fly there. Construction copies the live camera when one exists.
 * Selecting the node, or the "Set Camera" menu command, pushes the stored position and target back
 * to the camera. Heading and pitch are edited through the hh and pp properties: these turn the
 * live camera and copy its new position back into the key frame.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;

namespace NaviModel
{
    public class ECameraKeyFrame : ENMSelectable
    {
        #region ENMselectable interface
        public static string s_GetTypeName()
        {
            return "CameraKeyFrame";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        #endregion

        public EVector3D target = new EVector3D();
        public EVector3D position = new EVector3D();
        public double pauseFrames = 20;
        /// <summary>
        /// Any value other than -1 is the flight time in frames, for example 1000 flies here over
        /// 1000 ticks.
        /// </summary>
        public int travelToTime_frames = -1;  // -1 will use travel time defined in camera path. 1000 will fly to this point in 1000 ticks

        public ECameraKeyFrame()
            : base()
        {
            EModel.Name = "Keyframe";
            // With no camera available, position and target keep their zero defaults until
            // Serialize fills them.
            ECamera cam = GlobalSingleton.glp?.Camera;
            if(cam != null)
            {
                target.set(cam.TargetENZ_cm);
                position.set(cam.PositionENZ_cm);
                heading = cam.ZAngle_deg;
                pitch = cam.XAngle_deg;
            }
        }

        #region ENMselectable override

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Set Camera");
        }

        /// <summary>
        /// The base handler uses up its own entries first. A remaining index of 0 means "Set
        /// Camera" was chosen. The index is decremented either way, so a base result of 3 passes 2
        /// on to later handlers, and 0 passes on -1.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if(nIndex-- == 0) // Set camera
            {
                onSetCamera();
            }
            return nIndex;
        }
        #endregion

        public void onSetCamera()
        {
            GlobalSingleton.glp.Camera.SetupCamera(target, position);
        }

        /// <summary>
        /// Heading and pitch are not saved; they are read from the camera on construction and on
        /// selection. A file with no PauseTime entry loads 5, while a new key frame starts at 20.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref position.x, "positionx", 0);
            ser.SerializeDouble(ref position.y, "positiony", -1000);
            ser.SerializeDouble(ref position.z, "positionz", -1000);
            ser.SerializeDouble(ref target.x, "targetx", 0);
            ser.SerializeDouble(ref target.y, "targety", 0);
            ser.SerializeDouble(ref target.z, "targetz", 0);
            ser.SerializeDouble(ref pauseFrames, "PauseTime", 5);
            ser.SerializeInt(ref travelToTime_frames, "TravelToTime", -1);
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addInt("\"Travel to\"-time", "travelToTime_frames", "frames", 1, "Number of frames to fly to this location. -1 will use the default travel time defined in camera path.");
            dgc.addDouble("Pause Time", "pauseFrames", "frames", 1, "Frames to wait at this point, before moving to next camera key point");
            // "hh" and "pp" bind to the private properties below, which drive the live camera.
            dgc.addDouble("Heading", "hh", "", 1, "");
            dgc.addDouble("Pitch", "pp", "", 1, "");
        }

        /// <summary>
        /// Deselection does nothing. Selection first moves the camera, then reads the resulting
        /// angles back into heading and pitch.
        /// </summary>
        public override void SetSelected(bool bSelected)
        {
            if (bSelected)
            {
                onSetCamera();
                heading = GlobalSingleton.glp.Camera.ZAngle_deg;
                pitch = GlobalSingleton.glp.Camera.XAngle_deg;
            }
        }
        double heading;
        double pitch;

        /// <summary>
        /// Setting the heading turns the camera and replaces position with the camera's
        /// PositionENZ_cm. Unlike pp, it calls no UpdatePosition first.
        /// </summary>
        double hh { get { return heading; }
            set
            {
                heading = value;
                GlobalSingleton.glp.Camera.ZAngle_deg = heading;
                position = GlobalSingleton.glp.Camera.PositionENZ_cm;
            }
        }
        double pp
        {
            get { return pitch; }
            set
            {
                pitch = value;
                GlobalSingleton.glp.Camera.XAngle_deg = pitch;
                GlobalSingleton.glp.Camera.UpdatePosition(); 
                position = GlobalSingleton.glp.Camera.PositionENZ_cm;
            }
        }
    }
}
