/*
 * Holds one camera's mounting offset, orientation, lens intrinsics and display flags, and turns
 * them into Map View drawings and world-space view rays. Angles of view and pixel focal lengths
 * describe the same optics, so changing one side recomputes the other through updateWithAOV or
 * updateWithFocal. GetDynamicGrid exposes the fields for editing and wires those recomputations to
 * the edits, and Serialize persists them. SpatialRayOfImageCoordinates builds a ray from a track
 * record and the mounting values, and DrawCursor casts that ray against the survey.
 */
using System;
using NaviModel.Photogrammetry;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using CaltaTec;
using PhotogrammetryUtils;

namespace NaviModel
{
    public class CameraParameters : dynamicGridContent.IPropertyHost
    {
        /// <summary>
        /// Mounting offset in meters from the reference point: X to the right, Y forward, Z down,
        /// per the grid descriptions; the drawing and ray code multiply each by 100 before use.
        /// </summary>
        public double posx_m;
        public double posy_m;
        public double posz_m;
        /// <summary>
        /// Camera rotation relative to the mounting frame, applied in the order heading, pitch,
        /// roll in SpatialRayOfImageCoordinates.
        /// </summary>
        public double heading;
        public double pitch;
        public double roll;
        public NMReference<ETrack> trackRef = new NMReference<ETrack>();

        public double aovv
        {
            get { return _aovv; }
            // Storing the angle and then calling updateWithAOV keeps the focal lengths consistent
            // with it; for example, setting 90 with resolution_y 1080 gives focal_length_y 540.
            set
            {
                _aovv = value;
                updateWithAOV();
            }
        }

        public double aovh
        {
            get { return _aovh; }
            set
            {
                _aovh = value;
                updateWithAOV();
            }
        }

        /// <summary>
        /// Backing fields let updateWithFocal and Serialize write the angles without running the
        /// setters, so focal lengths are not recomputed from the angles in those paths.
        /// </summary>
        private double _aovv = 37.7;
        private double _aovh = 54.4;

        /// <summary>
        /// View distance in meters; DrawFrustum scales it by 100 to place the far rectangle.
        /// </summary>
        public double view_depth = 5;

        public int resolution_x;
        public int resolution_y;

        public double focal_length_x;
        public double focal_length_y;

        public double dist_k1;
        public double dist_k2;
        public double dist_k3;
        public double dist_p1;
        public double dist_p2;

        public bool display_arm;
        public bool display_frustum;
        public bool display_trace;
        public bool calibrated;

        /// <summary>
        /// Each entry's second argument matches the name of the field or property it edits. The aov
        /// sliders go through the property setters, resolution edits recompute focal lengths from
        /// the current angles, and focal edits recompute the angles.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Camera Mounting (relative position)");
            dgc.addSliderWithXYUnit("Right (X)", "posx_m", -10, 10,
                "Distance from reference point (CRP). Positive and negative values are accepted. " +
                "Negative values to the left of the CRP, positive value to the right.");
            dgc.addSliderWithXYUnit("Forward (Y)", "posy_m", -10, 10,
                "Distance from reference point (CRP). Positive and negative values are accepted. " +
                "Negative values behind the CRP, positive values in front.");
            dgc.addSliderWithXYUnit("Down (Z)", "posz_m", -10, 10,
                "Distance from reference point (CRP). Positive and negative values are accepted. " +
                "Negative values above the CRP, potitive values below.");
            dgc.addSlider("Heading", "heading", "deg", 1, -180, 180,
                "Heading relative to mounting frame. Rotations are applied in order; heading, pitch, roll. " +
                "No rotation corresponds to cameras looking straight ahead along the mounting Y-axis.");
            dgc.addSlider("Pitch", "pitch", "deg", 1, -180, 180,
                "Pitch relative to mounting frame. Positive is up. Rotations are applied in order; heading, pitch, roll. " +
                "No rotation corresponds to cameras looking straight ahead along the mounting Y-axis.");
            dgc.addSlider("Roll", "roll", "deg", 1, -90, 90,
                "Roll relative to mounting frame. Positive is clockwise. Rotations are applied in order; heading, pitch, roll. " +
                "No rotation corresponds to cameras looking straight ahead along the mounting Y-axis.");

            dgc.addReference("Track", trackRef, "Associated track");

            dgc.addCategory("Camera Parameters");
            dgc.addSlider("Horizontal Field of View", "aovh", "deg", 1, 10, 170, description: "Horizontal Field of View. Angle between left- and right-most parts of view.");
            dgc.addSlider("Vertical Field of View", "aovv", "deg", 1, 10, 170,
                description: "Vertical Field of View. Spanning angle between top and bottom.");
            var iaa = dgc.addInt("Horizontal Resolution", "resolution_x", "px", 1, description: "Horizontal number of pixels");
            // A new resolution keeps the angles of view fixed and rescales the focal lengths to
            // match.
            iaa.onChanged += () =>
            {
                updateWithAOV();
            };
            var ia = dgc.addInt("Vertical Resolution", "resolution_y", "px", 1, description: "Vertical number of pixels");
            ia.onChanged += () =>
            {
                updateWithAOV();
            };
            var ida = dgc.addDouble("Horizontal focal length", "focal_length_x", "px/m", 1, description: "Conversion ratio from px to meter given unit distance from point center of camera");
            // A new focal length keeps the resolution fixed and derives new angles of view from
            // it.
            ida.onChanged += () =>
            {
                updateWithFocal();
            };
            var idaa = dgc.addDouble("Vertical focal length", "focal_length_y", "px/m", 1, description: "Conversion ratio from px to meter given unit distance from point center of camera");
            idaa.onChanged += () =>
            {
                updateWithFocal();
            };

            dgc.addDoubleWithZUnit("Maximum visibility ", "view_depth", 1, description: "maximum distance visible by the camera type in the water");

            dgc.addSlider("Radial distortion parameter, K1", "dist_k1", "", 1, -1, 1);
            dgc.addSlider("Radial distortion parameter, K2", "dist_k2", "", 1, -1, 1);
            dgc.addSlider("Tangential distortion parameter, P1", "dist_p1", "", 1, -1, 1);
            dgc.addSlider("Radial distortion parameter, K3", "dist_k3", "", 1, -1, 1);
            dgc.addSlider("Tangential distortion parameter, P2", "dist_p2", "", 1, -1, 1);


            dgc.addCategory("Camera Visualisation");
            dgc.addBool("Display frustum in Map View", "display_frustum", description: "Whether to visually display frustum of this camera in Map View. Calculated from current track position, Camera Mounting and Field of View properties.");
            dgc.addBool("Display mounting offset in Map View", "display_arm", description: "Whether to visually display relative location of this camera in Map View. Calculated from current track position and Camera Mounting properties.");
            dgc.addBool("Display cursor in Map View", "display_trace", description: "Whether to reproject mouse cursor positions within Camera View into Map View. Calculated from current mouse cursor position, track position and Camera Mounting properties.");

            // The debug category is only shown when photogrammetry is available, but its fields
            // are serialized either way.
            if (PhotogrammetryHandler.IsPhotogrammetryAvailable())
            {
                dgc.addCategory("[DEBUG] Photogrammetry Parameters");
                dgc.addBool("Camera Calibrated", "calibrated",
                    description:
                        "Camera internal parameters are known from external process, if set to false camera parameters will be re calibrated if possible");
                dgc.addBool("Orientation  known", "orientation_known",
                    description:
                        "Camera orientation offset to the track is known, if set to false it will be determined automatically from images if possible");
                dgc.addInt("Camera Noise", "camera_noise", "px", 1, description: " error in px on camera ");
                dgc.addFile("Text mask", "text_mask_path", null, null, description: "Text mask");
                dgc.addInt("Track delay steps", "track_delay", "steps", 1,
                    description: "Number of steps used for primary map initialization");
                dgc.addDouble("Orientation noise", "orientation_std_rad", "rad", 1,
                    description: "Variance in position of the track in RPY");
                dgc.addDoubleWithXYUnit("Position noise", "position_std_m", 1,
                    description: "Variance in position of the track in XYZ ");
            }
        }

        /// <summary>
        /// One ref-based call per field. Several keys differ from field names ("posx",
        /// "orientation_noise", "AngleOfViewV"), so keep the keys when renaming fields. The angles
        /// are written through their backing fields, so loading does not trigger updateWithAOV.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref posx_m, "posx");
            ser.SerializeDouble(ref posy_m, "posy");
            ser.SerializeDouble(ref posz_m, "posz");

            ser.SerializeDouble(ref heading, "heading");
            ser.SerializeDouble(ref pitch, "pitch");
            ser.SerializeDouble(ref roll, "roll");

            ser.SerializeBool(ref calibrated, "calibrated");
            ser.SerializeBool(ref orientation_known, "orientation_known");

            ser.SerializeDouble(ref focal_length_x, "focal_length_x");
            ser.SerializeDouble(ref focal_length_y, "focal_length_y");
            ser.SerializeInt(ref resolution_x, "resolution_x");
            ser.SerializeInt(ref resolution_y, "resolution_y");

            ser.SerializeDouble(ref dist_k1, "dist_k1");
            ser.SerializeDouble(ref dist_k2, "dist_k2");
            ser.SerializeDouble(ref dist_k3, "dist_k3");

            ser.SerializeDouble(ref dist_p1, "dist_p1");
            ser.SerializeDouble(ref dist_p2, "dist_p2");
            ser.SerializeInt(ref track_delay, "track_delay");
            ser.SerializeInt(ref camera_noise, "camera_noise");
            ser.SerializeString(ref text_mask_path, "text_mask_path");
            ser.SerializeDouble(ref orientation_std_rad, "orientation_noise");
            ser.SerializeDouble(ref position_std_m, "position_noise");

            ser.SerializeBool(ref display_arm, "display_arm");
            ser.SerializeBool(ref display_frustum, "display_frustum");
            ser.SerializeBool(ref display_trace, "display_trace");

            // These two calls pass an extra argument after the key that the other calls do not.
            ser.SerializeDouble(ref _aovv, "AngleOfViewV", 37.8);
            ser.SerializeDouble(ref _aovh, "AngleOfViewH", 54.4);

            ser.SerializeReference(trackRef, "Track");
        }

        /// <summary>
        /// Photogrammetry settings edited in the debug grid category and serialized with the rest.
        /// </summary>
        public int track_delay = 3;
        public int camera_noise = 3;
        public string text_mask_path = "none";

        /// <summary>
        /// Draws an axis-aligned path from the mounting origin along X, then Y, then Z to the
        /// camera, in units 100 times the offsets.
        /// </summary>
        public void DrawMountingArm(GLParameters Glp)
        {
            if (display_arm)
            {
                eGl.BeginLineStrip();
                eGl.glVertex(0, 0, 0);
                // Each leg changes only one coordinate, so the three offsets show as separate
                // segments.
                eGl.glVertex(posx_m * 100, 0, 0);
                eGl.glVertex(posx_m * 100, posy_m * 100, 0);
                eGl.glVertex(posx_m * 100, posy_m * 100, posz_m * 100);
                eGl.End();
            }
        }

        /// <summary>
        /// Draws the view pyramid in the camera frame built from the mounting offset and rotation,
        /// with its far rectangle view_depth in front along +Z.
        /// </summary>
        public void DrawFrustum(GLParameters Glp)
        {
            if (display_frustum)
            {
                var hframe = SE3.TF.H_waypoint_world(roll, pitch, heading,
                    posx_m, posy_m, posz_m);
                Glp.drawInHFrame(hframe, () =>
                {
                    var depth = this.view_depth * 100;
                    // The half-width is depth times the tangent of half the angle; with view_depth
                    // 5 and aovh 90, depth is 500, tan 45° is 1, so wid is 500.
                    var wid = depth * Math.Tan(Math.PI * aovh / 2 / 180);
                    var hei = depth * Math.Tan(Math.PI * aovv / 2 / 180);

                    var LT = new EVector3D(-wid, -hei, depth);
                    var LB = new EVector3D(-wid, hei, depth);
                    var RB = new EVector3D(wid, hei, depth);
                    var RT = new EVector3D(wid, -hei, depth);

                    // Draws the camera's own axes at the frustum apex before the outline.
                    Glp.DrawCoordinateSystem(true, 1 * 100);

                    // The line loop closes the far rectangle, and the four lines after it join the
                    // apex to each corner.
                    eGl.BeginLineLoop();
                    eGl.glVertex(LT);
                    eGl.glVertex(LB);
                    eGl.glVertex(RB);
                    eGl.glVertex(RT);
                    eGl.End();
                    eGl.BeginLines();
                    eGl.glVertex(0, 0, 0);
                    eGl.glVertex(LT);
                    eGl.glVertex(0, 0, 0);
                    eGl.glVertex(LB);
                    eGl.glVertex(0, 0, 0);
                    eGl.glVertex(RB);
                    eGl.glVertex(0, 0, 0);
                    eGl.glVertex(RT);
                    eGl.End();
                });
            }
        }

        /// <summary>
        /// Draws the view ray under the mouse and, when the survey reports a hit, a sphere at that
        /// point; it returns early when tracing is off, no coordinates are given, or the ray cannot
        /// be built.
        /// </summary>
        public void DrawCursor(GLParameters Glp, TrackRecord trackrecord, EVector2D mouse_hover_coordinates = null)
        {
            if (!display_trace)
            {
                return;
            }

            if (mouse_hover_coordinates == null)
            {
                return;
            }

            var ray = SpatialRayOfImageCoordinates(trackrecord, mouse_hover_coordinates);
            var source = ray.source;
            var direction = ray.direction;
            // SpatialRayOfImageCoordinates returns a null pair for a missing or zero track record
            // or for coordinates outside [-1,1], so the null check catches those cases.
            if (direction is null || direction.isZero())
            {
                return;
            }

            //We are drawing these coordinates in the world frame, so we need to translate source coordinates to denormalised cartesian coordinates to GL frame
            var targetENZ = Glp.Camera.TargetENZ_cm;

            eGl.PushMatrix();
            eGl.glTranslate(source.x - targetENZ.x, source.y - targetENZ.y, source.z - targetENZ.z);
            eGl.BeginLines();
            eGl.glVertex(0, 0, 0);
            // The direction is scaled by 1000 to make the ray visible past the camera.
            eGl.glVertex(direction * 1000);
            eGl.End();
            eGl.PopMatrix();

            // With no survey, a survey that is not a DBSurvey, or no hit, intersect is null and
            // only the ray is drawn.
            var intersect = (GlobalSingleton.DataModel.GetSurvey() as DBSurvey)?.getRayIntersection(source, direction);
            if (intersect is null)
            {
                return;
            }

            eGl.PushMatrix();
            eGl.glTranslate(intersect.x - targetENZ.x, intersect.y - targetENZ.y, intersect.z - targetENZ.z);
            // The sphere size is obtained from the camera at the intersection point rather than
            // given as a fixed world size.
            var logsize = Glp.Camera.LogicSize_cm(10, intersect);
            Glp.DrawSphere(logsize);
            eGl.PopMatrix();
        }

        /// <summary>
        /// Builds a ray for a point in the image, given in normalized coordinates from -1 to 1 on
        /// each axis; a null point means the image center.
        /// </summary>
        public (EVector3D source, EVector3D direction) SpatialRayOfImageCoordinates(
            TrackRecord trackRecord,
            EVector2D imageCoordinates = null)
        {
            if (trackRecord is null || trackRecord.isZero())
            {
                return (source: null, direction: null);
            }

            var xmin = -1.0;
            var xmax = 1.0;
            var ymin = -1.0;
            var ymax = 1.0;

            if (imageCoordinates is null)
            {
                // With bounds -1 and 1 this gives (0, 0), the center of the image.
                imageCoordinates = new EVector2D((xmax + xmin) / 2, (ymax + ymin) / 2);
            }
            else
            {
                // A coordinate outside [-1,1] yields a null pair instead of a ray beyond the field
                // of view.
                if (xmin > imageCoordinates.x || imageCoordinates.x > xmax
                                              || ymin > imageCoordinates.y || imageCoordinates.y > ymax)
                {
                    return (source: null, direction: null);
                }
            }

            //Move to track position | ORDER IMPORTANT -- Rotate, then position
            var trackSystem = new ECoordSystem3D();
            // The track's own pose comes first, so the mounting offset that follows is expressed
            // in the rotated track frame.
            trackSystem.Translate(trackRecord.x, trackRecord.y, trackRecord.z);
            trackSystem.RotateZ(trackRecord.m_heading);
            trackSystem.RotateX(trackRecord.m_pitch);
            trackSystem.RotateY(trackRecord.m_roll);

            //Respect camera mounting offset | ORDER IMPORTANT -- First position, then rotate
            trackSystem.Translate(posx_m * 100, posy_m * 100, posz_m * 100);
            // The ray source is the mounted camera position, taken before the camera rotations so
            // they turn the direction without moving the origin.
            var source = trackSystem.P;

            //Respect camera rotation offset | ORDER IMPORTANT -- Heading, Pitch, Roll
            {
                trackSystem.RotateZ(heading);
                trackSystem.RotateX(pitch);
                trackSystem.RotateY(roll);
            }

            //Respect camera view angles; image coordinates span [-1,1] on each axis, [0,0] == center of image
            {
                // The offset angle is the coordinate times half the angle of view; with x = 1 and
                // aovh 54.4, the rotation is -27.2, the right-hand edge of the view.
                trackSystem.RotateY(-imageCoordinates.x * aovh / (xmax - xmin));
                // With y = -1 and aovv 37.7, the rotation about X is 18.85.
                trackSystem.RotateX(-imageCoordinates.y * aovv / (ymax - ymin));
            }

            //Move forward by 1cm: no system allows NOT translating coordinates, so we translate in camera axis; :)
            trackSystem.Translate(0, 0, 1);

            //Direction is the difference between x_1 and x_2 coordinates
            var direction = trackSystem.P - source;
            // The direction is the step of one unit along the rotated Z axis, measured from the
            // source.
            return (source: source, direction: direction);
        }

        /// <summary>
        /// Angle of view from pixel focal length: aov = 2·atan(resolution / (2·f)) in degrees. For
        /// example, resolution_x 1920 and focal_length_x 960 give atan(1) = 45° and aovh 90.
        /// </summary>
        public void updateWithFocal()
        {
            // If either focal length is zero, both angles keep their previous values.
            if (focal_length_y == 0 || focal_length_x == 0)
            {
                //avoid NaN
                return;
            }

            // Writing the backing fields avoids the setters, which would call updateWithAOV and
            // recompute the focal lengths.
            _aovv = 2 * Math.Atan2(resolution_y, 2 * focal_length_y) / Math.PI * 180;
            _aovh = 2 * Math.Atan2(resolution_x, 2 * focal_length_x) / Math.PI * 180;
        }

        /// <summary>
        /// Focal length from angle of view: f = resolution / (2·tan(aov/2)). This is the inverse of
        /// updateWithFocal; for example, aovh 90 and resolution_x 1920 give 960.
        /// </summary>
        public void updateWithAOV()
        {
            // A zero angle would make the tangent zero and the division unbounded, so both focal
            // lengths are left as they were when either angle is zero.
            if (aovv == 0 || aovh == 0)
            {
                //avoid inf
                return;
            }

            focal_length_y = resolution_y / (Math.Tan(aovv / 2 / 180 * Math.PI) * 2);
            focal_length_x = resolution_x / (Math.Tan(aovh / 2 / 180 * Math.PI) * 2);
        }

        /// <summary>
        /// Track noise defaults, edited in the debug grid and saved under the keys "position_noise"
        /// and "orientation_noise".
        /// </summary>
        public double position_std_m = 0.03;
        public double orientation_std_rad = 0.3;
        public bool orientation_known = true;
        /// <summary>
        /// AliceVision gives one pixel focal length, so both axes get it and the angles are
        /// recomputed from it. The distortion array is read as k1, k2, k3, p1, p2 and must hold at
        /// least five entries, otherwise an index exception is thrown.
        /// </summary>
        public static CameraParameters fromAliceVision(Intrinsics input)
        {
            var ret = new CameraParameters();
            ret.resolution_x = input.width;
            ret.resolution_y = input.height;
            ret.focal_length_x = input.pxFocalLength;
            ret.focal_length_y = input.pxFocalLength;
            ret.dist_k1 = input.distortionParams[0];
            ret.dist_k2 = input.distortionParams[1];
            ret.dist_k3 = input.distortionParams[2];
            ret.dist_p1 = input.distortionParams[3];
            ret.dist_p2 = input.distortionParams[4];
            // The angles are derived from the focal length here; all other fields keep their
            // constructor defaults.
            ret.updateWithFocal();
            return ret;
        }
    }
}
