/*
 * Shows an ROV frame in the 3D view as named waypoints: "CO" at the drawing origin, "COM" and
 * "COB", and "T<n>" for each thruster carrying a T200 model, while DrawGL traces flap outlines.
 * Update with { "showframe", bool } turns the drawing on or off, and nothing is drawn unless the
 * frame is displayable. Events from the frame, its centres and its thrusters keep the drawing
 * current. When the actuator frame is swapped, the old drawing and thruster subscriptions are
 * dropped, then the new thrusters are subscribed and the frame is redrawn. Drawing zooms the
 * camera to the " ROV " vessel, and deleting moves that vessel back to the camera the user had.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;
using NaviModel.Vehicles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information
{
    internal class ROVFrameInspectionManager : IDisposable, IUpdateable
    {
        #region Test
        /// <summary>
        /// The install folder is joined with a fixed subfolder; a model file name is this path, a
        /// model name and the extension.
        /// </summary>
        string ThrusterModelPath = Alvetro.Utils.EUtil.GetInstallFolder() + "\\3D Models\\BlueROV2";
        string ThrusterModelExtension = ".3DS";
        string CWModelPath = "T200-CW";
        string CCWModelPath = "T200-CCW";
        NM3DObject CWModel;
        NM3DObject CCWModel;
        #endregion

        #region Constructors
        public ROVFrameInspectionManager(BaseROVFrame rovFrame)
        {
            #region Test
            // These two models are what DeleteFrame removes from the 3D model manager;
            // DrawThruster loads a fresh model for each thruster waypoint.
            CWModel = Utility.GetModel(ThrusterModelPath, CWModelPath, ThrusterModelExtension);
            CCWModel = Utility.GetModel(ThrusterModelPath, CCWModelPath, ThrusterModelExtension);
            #endregion

            // The frame must be non-null and have an actuator frame, because its actuator count is
            // read before anything else.
            UpdateROVFrame(rovFrame);
            // Subscribes only after the field is set, because the handlers read this.rovFrame.
            SubscribeROVFrameEvents(this.rovFrame);
            // The drawing origin is a transform at position zero; thruster positions are offset
            // from it, and flap transforms are composed with it.
            FrameDrawingOrigin_world_co = new TF();
            FrameDrawingOrigin_world_co.pos = new EMatrix(3, 1) { 0, 0, 0 };
            // glp may be absent, in which case no user camera is remembered.
            rememberUserCamera = GlobalSingleton.glp?.Camera;

            #region Test - this should be defined in the frame
            // The flap outline is 13 homogeneous points (x, y, z, 1) in the flap's own frame,
            // drawn in order as one line strip. It spans y from -0.02 to 0.02 and x from 0 to
            // -0.02. The edge at x = 0 is 0.004 thick (z = ±0.002) and tapers to z = 0 at x =
            // -0.02. Some points repeat so the strip closes each face.
            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                -0.02,
                -0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                0.02,
                -0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                -0.02,
                0.02,
                0,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                -0.02,
                -0.02,
                0,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                -0.02,
                -0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                -0.02,
                0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                -0.02,
                -0.02,
                0,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                -0.02,
                0.02,
                0,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                0.02,
                0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                0.02,
                -0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                0.02,
                0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                -0.02,
                0.002,
                1
            });

            flapVerticesHomogeneus.Add(new EMatrix(4, 1)
            {
                0,
                -0.02,
                -0.002,
                1
            });

            // The midpoint of the outline's x span, -0.01, on its centre line.
            flapCenterHomogeneus = new EMatrix(4, 1)
            {
                -0.01,
                0,
                0,
                1
            };
            #endregion
        }
        #endregion

        #region ROV Frame
        private void UpdateROVFrame(BaseROVFrame rovFrame)
        {
            var totalThrusters = rovFrame.ActuatorFrame.Actuators.Count;
            this.rovFrame = rovFrame;
        }
        /// <summary>
        /// Redraws the whole frame by deleting and drawing again. It is also used for spin
        /// direction changes and, with null arguments, after an actuator frame swap.
        /// </summary>
        private void RovFrame_OnChanged(object sender, EventArgs e)
        {
            if (showFrame && rovFrame.IsDisplayable)
            {
                DeleteFrame();
                DrawFrame();
            }
        }
        #endregion

        #region Center of Mass
        /// <summary>
        /// Moves only the "COM" waypoint to the new centre rather than redrawing everything.
        /// </summary>
        private void COM_OnChanded(object sender, EventArgs e)
        {
            if (showFrame && rovFrame.IsDisplayable)
            {
                Utility.CreateOrUpdateTargetWaypoint("COM",
                    rovFrame.CenterOfMass.Fore,
                    rovFrame.CenterOfMass.Starboard,
                    rovFrame.CenterOfMass.Down,
                    new List<Ellipse>());
            }
        }
        #endregion

        #region Center of Buoyancy
        private void COB_OnChanded(object sender, EventArgs e)
        {
            if (showFrame && rovFrame.IsDisplayable)
            {
                Utility.CreateOrUpdateTargetWaypoint("COB",
                    rovFrame.CenterOfBuoyancy.Fore,
                    rovFrame.CenterOfBuoyancy.Starboard,
                    rovFrame.CenterOfBuoyancy.Down,
                    new List<Ellipse>());
            }
        }
        #endregion

        #region Thrusters
        private void Thruster_OnBroken(object sender, EventArgs e)
        {
            if (showFrame && rovFrame.IsDisplayable)
            {
                // The name uses the position among all actuators plus one, the same rule DrawFrame
                // uses, so it matches that thruster's waypoint.
                var i = rovFrame.ActuatorFrame.Actuators.IndexOf((BaseActuator)((BaseThruster)sender)) + 1;
                string thrusterName = "T" + i.ToString();
            }
        }
        #endregion

        #region Draw Frame and Thrusters
        /// <summary>
        /// Order matters: "CO" is created first so the lookup below finds it, and isDrawn is set
        /// only once every waypoint exists.
        /// </summary>
        private void DrawFrame()
        {
            Utility.CreateOrUpdateTargetWaypoint("CO",
                    0,
                    0,
                    0,
                    new List<Ellipse>());

            var originWp = GlobalSingleton.DataModel.getSelectables<Waypoint>().Where(wp => wp.Name == "CO").FirstOrDefault();

            foreach (var thruster in rovFrame.ActuatorFrame.Actuators.Where(a => a.GetActuatorType() == ActuatorType.Thruster))
            {
                // Numbering counts every actuator, not just thrusters, so actuators [flap,
                // thruster, thruster] give T2 and T3. DeleteFrame uses the same rule to find these
                // names again.
                var i = rovFrame.ActuatorFrame.Actuators.IndexOf((BaseActuator)thruster) + 1;
                string thrusterName = "T" + i.ToString();

                DrawThruster((BaseThruster)thruster, thrusterName);
            }

            Utility.CreateOrUpdateTargetWaypoint("COM",
                    rovFrame.CenterOfMass.Fore,
                    rovFrame.CenterOfMass.Starboard,
                    rovFrame.CenterOfMass.Down,
                    new List<Ellipse>());

            Utility.CreateOrUpdateTargetWaypoint("COB",
                    rovFrame.CenterOfBuoyancy.Fore,
                    rovFrame.CenterOfBuoyancy.Starboard,
                    rovFrame.CenterOfBuoyancy.Down,
                    new List<Ellipse>());


            // Set camera
            rememberUserCamera = GlobalSingleton.glp?.Camera;
            var toFrameCamera = GlobalSingleton.glp?.Camera;
            // Expects a vessel named " ROV " with the surrounding spaces; if none exists the
            // zoom is skipped.
            var rovVessel = GlobalSingleton.DataModel.getSelectables<Vessel>().Where(wp => wp.Name == " ROV ").FirstOrDefault();
            if (rovVessel != null)
            {
                // The camera zooms to the vessel's bounding box only when that vessel exists.
                toFrameCamera.ZoomTo(rovVessel.GetBoundingBox());
            }
            // Relies on the "CO" waypoint created at the top of this method.
            originWp.doMoveTo(toFrameCamera);
            isDrawn = true;
        }

        private void DrawThruster(BaseThruster thruster, string thrusterName)
        {
            // The thruster's offset is added to the origin position without rotating it. With the
            // origin at zero and a thruster at (0.2, -0.1, 0), the waypoint goes to fore 0.2,
            // starboard -0.1, down 0.
            var ThrusterPos_world = FrameDrawingOrigin_world_co.pos + thruster.Geometry.H_co_instrument.pos;

            var posx = ThrusterPos_world[0, 0];
            var posy = ThrusterPos_world[1, 0];
            var posz = ThrusterPos_world[2, 0];

            Utility.CreateOrUpdateTargetWaypoint(thrusterName,
                    posx,
                    posy,
                    posz,
                    new List<Ellipse>());

            var thrusterWp = GlobalSingleton.DataModel.getSelectables<Waypoint>().Where(wp => wp.Name == thrusterName).FirstOrDefault();

            // Any failure while loading the model or rotating the waypoint is swallowed. The
            // remaining thrusters and the COM and COB waypoints are still drawn.
            try
            {
                // Counter-clockwise thrusters get the CCW model; every other spin direction gets
                // the CW model.
                if (thruster.SpinDirection == SpinDirection.CounterClockwise)
                {
                    thrusterWp.m_Object = Utility.GetModel(ThrusterModelPath, CCWModelPath, ThrusterModelExtension);
                }
                else
                {
                    thrusterWp.m_Object = Utility.GetModel(ThrusterModelPath, CWModelPath, ThrusterModelExtension);
                }
                RotateThruster(thruster, thrusterWp);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the thruster's rotation into yaw, pitch and roll. These are applied as roll about
        /// Z, then pitch about X, then yaw about Y; rotations do not commute, so changing this
        /// order changes the final attitude.
        /// </summary>
        private void RotateThruster(BaseThruster thruster, Waypoint thrusterWp)
        {
            double yaw = 0, pitch = 0, roll = 0;
            Utility.Convert.SO3ToEuler(thruster.Geometry.H_co_instrument.rot, out yaw, out pitch, out roll);

            thrusterWp.Rotate(roll, NaviModel.Manipulator.Axis.Z);
            thrusterWp.Rotate(pitch, NaviModel.Manipulator.Axis.X);
            thrusterWp.Rotate(yaw, NaviModel.Manipulator.Axis.Y);
        }

        #region Delete ROV Frame and Thrusters
        private void DeleteThruster(BaseThruster thruster, string thrusterName)
        {
            Utility.RemoveTargetWaypoint(thrusterName);
        }

        /// <summary>
        /// Thruster waypoint names come from the current actuator list. It must therefore run
        /// before that list is replaced, as RovFrame_OnChangingThrusterFrame does.
        /// </summary>
        private void DeleteFrame()
        {
            Utility.RemoveTargetWaypoint("CO");
            Utility.RemoveTargetWaypoint("COM");
            Utility.RemoveTargetWaypoint("COB");
            GlobalSingleton.DataModel.get3DModelManager().RemoveChild(CWModel);
            GlobalSingleton.DataModel.get3DModelManager().RemoveChild(CCWModel);

            foreach (var thruster in rovFrame.ActuatorFrame.Actuators.Where(a => a.GetActuatorType() == ActuatorType.Thruster))
            {
                var i = rovFrame.ActuatorFrame.Actuators.IndexOf((BaseActuator)thruster) + 1;
                string thrusterName = "T" + i.ToString();

                DeleteThruster((BaseThruster)thruster, thrusterName);
            }


            // DrawFrame matches the vessel by its Name, while this lookup matches by EModel.Name
            // against " ROV ". The camera is restored only when such a vessel is found.
            var vessels = GlobalSingleton.DataModel.GetManager<VehicleManager>().getChildren<Vessel>();
            if (vessels.Any())
            {
                var rovVessel = vessels.Where(vessel => vessel.EModel.Name == " ROV ").FirstOrDefault();
                if (rovVessel != null)
                {
                    rovVessel.doMoveTo(rememberUserCamera);
                }
            }
            // Cleared last, so DrawGL stops drawing flaps once the waypoints are gone.
            isDrawn = false;
        }
        #endregion
        #endregion

        #region Subscribe/Unsubscribe methods
        #region Subscribe/Unsubscribe thruster frame event subscribtions
        /// <summary>
        /// Subscribes to actuator frame swaps, to moves of the two centres and, through
        /// SubscribeThrusterFrameEvents, to each thruster.
        /// </summary>
        private void SubscribeROVFrameEvents(BaseROVFrame rovFrame)
        {
            if (rovFrame == null) return;

            rovFrame.OnChangingActuatorFrame += RovFrame_OnChangingThrusterFrame;
            rovFrame.OnActuatorFrameChanged += RovFrame_OnThrusterFrameChanged;

            rovFrame.CenterOfMass.OnChanged += COM_OnChanded;
            rovFrame.CenterOfBuoyancy.OnChanged += COB_OnChanded;

            // Thruster and actuator events
            SubscribeThrusterFrameEvents(rovFrame.ActuatorFrame);
        }

        /// <summary>
        /// Runs before the actuator frame is replaced. The drawing is removed while the old
        /// actuators still give the right waypoint names, and the old thrusters are unsubscribed so
        /// their events stop reaching this manager.
        /// </summary>
        private void RovFrame_OnChangingThrusterFrame(object sender, EventArgs e)
        {
            if (isDrawn)
            {
                DeleteFrame();
            }
            UnsubscribeThrusterFrameEvents(rovFrame.ActuatorFrame);
        }

        /// <summary>
        /// Subscribes the new thrusters first. The redraw that follows happens only if the frame is
        /// shown and displayable.
        /// </summary>
        private void RovFrame_OnThrusterFrameChanged(object sender, EventArgs e)
        {
            SubscribeThrusterFrameEvents(rovFrame.ActuatorFrame);
            RovFrame_OnChanged(null, null);
        }

        /// <summary>
        /// Only thruster actuators are subscribed, so changes to flaps do not trigger redraws.
        /// </summary>
        private void SubscribeThrusterFrameEvents(BaseActuatorFrame thrusterFrame)
        {
            if (thrusterFrame == null) return;

            foreach (var thruster in thrusterFrame.Actuators.Where(actuator => actuator.GetActuatorType() == ActuatorType.Thruster))
            {
                ((BaseThruster)thruster).OnIsBrokenChanged += Thruster_OnBroken;
                ((BaseThruster)thruster).OnSpinDirectionChanged += RovFrame_OnChanged;
            }
        }

        private void UnsubscribeROVFrameEvents(BaseROVFrame rovFrame)
        {
            if (rovFrame == null) return;

            rovFrame.OnChangingActuatorFrame -= RovFrame_OnChangingThrusterFrame;
            rovFrame.OnActuatorFrameChanged -= RovFrame_OnThrusterFrameChanged;

            rovFrame.CenterOfMass.OnChanged -= COM_OnChanded;
            rovFrame.CenterOfBuoyancy.OnChanged -= COB_OnChanded;

            UnsubscribeThrusterFrameEvents(rovFrame.ActuatorFrame);
        }

        private void UnsubscribeThrusterFrameEvents(BaseActuatorFrame thrusterFrame)
        {
            if (thrusterFrame == null) return;

            foreach (var thruster in thrusterFrame.Actuators.Where(actuator => actuator.GetActuatorType() == ActuatorType.Thruster))
            {
                ((BaseThruster)thruster).OnIsBrokenChanged -= Thruster_OnBroken;
                ((BaseThruster)thruster).OnSpinDirectionChanged -= RovFrame_OnChanged;
            }
        }
        #endregion
        #endregion

        #region Implementation of IUpdateable

        /// <summary>
        /// Removes every event subscription but leaves any drawn waypoints in place.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeROVFrameEvents(rovFrame);
        }

        /// <summary>
        /// Accepts only an object array whose first item is "showframe" and whose second is a bool;
        /// anything else is ignored, and the result is always null. For a frame that is not
        /// displayable, the flag is still stored, but nothing is drawn or deleted.
        /// </summary>
        public object Update(object update)
        {
            if (update is object[] parameters)
            {
                if (parameters[0] is string key && key == "showframe")
                {
                    showFrame = (bool)parameters[1];
                    if (rovFrame.IsDisplayable)
                    {
                        if (showFrame)
                        {
                            DrawFrame();
                        }
                        else
                        {
                            DeleteFrame();
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region Draw flaps
        /// <summary>
        /// Draws each flap's outline (flapVerticesHomogeneus, in the flap's own frame) at its place
        /// on the frame while the frame is shown. Frame coordinates are fore, starboard, down in
        /// metres; the view is east, north, up in centimetres about the camera target.
        /// </summary>
        public void DrawGL(CaltaTec.GLParameters glp)
        {
            if (!isDrawn || rovFrame == null) return;

            Alvetro.Common.MGeometry.EVector3D tr = glp.Camera.TargetENZ_cm;
            // Saves the current colour and line state so the cyan, 2-pixel lines do not carry over
            // to later drawing.
            CaltaTec.eGl.PushAttributes(CaltaTec.eGl.AttributeMask.CurrentBit, CaltaTec.eGl.AttributeMask.LineBit);
            CaltaTec.eGl.glColor(0.0, 1.0, 1.0);
            CaltaTec.eGl.LineWidth(2.0f);
            foreach (var flap in rovFrame.ActuatorFrame.Actuators.Where(a => a.GetActuatorType() == ActuatorType.Flap))
            {
                // Composes the drawing origin with the flap's mounting transform, so the outline's
                // points map straight from the flap's frame to the world.
                EMatrix H_world_flap = (EMatrix)FrameDrawingOrigin_world_co * (EMatrix)flap.Geometry.H_co_instrument;
                CaltaTec.eGl.BeginLineStrip();
                foreach (EMatrix vertex in flapVerticesHomogeneus)
                {
                    EMatrix p = H_world_flap * vertex;
                    // Maps fore, starboard, down in metres to east, north, up in centimetres. A
                    // point at fore 0.1, starboard 0.05, down 0.02 becomes (5, 10, -2) before the
                    // camera target is subtracted.
                    CaltaTec.eGl.glVertex(new Alvetro.Common.MGeometry.EVector3D(p[1, 0] * 100, p[0, 0] * 100, -p[2, 0] * 100) - tr);
                }
                CaltaTec.eGl.End();
            }
            CaltaTec.eGl.PopAttributes();
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Set only through Update; the event handlers redraw only while it is true.
        /// </summary>
        private bool showFrame;
        private const double FrameDrawingCONorthing = 0; // growing "up" on the screen in the Textures coordinate system, aka y axis 
        private const double FrameDrawingCOEasting = 0; // growing "right" on the screen in the Textures coordinate system, aka x axis 
        private const double FrameDrawingCODown = 0; // Positive value in Alvetro is where the ground is, so negative number means above water -> increasing "in" on the screen in the Textures coordinate system, aka z axis
        private BaseROVFrame rovFrame = null;
        #endregion

        #region Methods to add to model - do not use yet
        private TF FrameDrawingOrigin_world_co;
        private EMatrix flapCenterHomogeneus;
        private List<EMatrix> flapVerticesHomogeneus = new List<EMatrix>();
        private EMatrix positionBase_world = new EMatrix(3, 1);
        private EMatrix positionTip_world = new EMatrix(3, 1);
        /// <summary>
        /// The camera as it was before the frame was drawn; DeleteFrame moves the " ROV " vessel
        /// back to it.
        /// </summary>
        private CaltaTec.ECamera rememberUserCamera;
        /// <summary>
        /// True between DrawFrame and DeleteFrame; it decides whether DrawGL draws and whether a
        /// frame swap must delete first.
        /// </summary>
        private bool isDrawn = false;
        #endregion
    }
}
