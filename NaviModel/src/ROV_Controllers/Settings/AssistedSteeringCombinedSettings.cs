/*
 * Builds the operator panel for an ROV's assisted steering and sends the operator's choices to an
 * IControllerManager. ExposeGui draws the sections in a fixed order: sensor initialisation,
 * joystick frame and reverse mode, trims, optional flap use, auto-hold rows with step and
 * responsiveness controls, and the turn counter. It ends with DirtyChecks, which reads the values
 * the widgets have just written by ref and sends an add, remove or update call only where
 * DirtyCheck reports a change. Each auto-hold axis has a nested ASData that draws its row and
 * sends its own nudges and lock changes. References and lock flags live in the shared
 * ROVModeState, while on flags are held in ASData and read back by the dirty checks.
 */
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

using static Alvetro.Common.MGeometry.SE3;

using NaviModel.ROV_Controllers.Settings;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;

using System;
using System.Collections.Generic;
using System.Linq;
using static NaviModel.ROV_Protocols.Controllers.Complex_Controllers.StationKeepingController;

namespace NaviModel.ROV_Controllers.Settings
{
    class AssistedSteeringCombinedSettings : Host
    {
        private IControllerManager controllerManager;
        /// <summary>
        /// Index 0 means reverse X-Y off and index 1 means on; SetupJoystickModes relies on this
        /// order.
        /// </summary>
        private readonly List<string> reverseChoices = new List<string> { "Disabled", "Enabled" };
        /// <summary>
        /// Index 0 selects horizon mode and index 1 selects body mode, matching the checks in
        /// SetupJoystickModes.
        /// </summary>
        private readonly List<string> frameChoices = new List<string> { "Horizon", "Body" };

        /// <summary>
        /// The three trims are refilled from the trim controller at the start of every SetupTrims
        /// call, so they hold a value only for the length of one GUI pass.
        /// </summary>
        private double surgeTrim;
        private double heaveTrim;
        private double swayTrim;

        /// <summary>
        /// Reset from the panel's Turn counter section.
        /// </summary>
        private readonly TurnCounterComputator turnCounter;
        /// <summary>
        /// Runs when the operator presses the Initialize depth sensor button.
        /// </summary>
        private readonly Action InitializeDepthSensor;
        private readonly Action InitializePosition;

        /// <summary>
        /// Responsiveness gains are shown on sliders from 0.5 to 1.5. Pitch starts at 0.8 and roll
        /// at 0.6. When an axis is switched on, ChangeControlState overwrites the gain with the
        /// controller's own alpha.
        /// </summary>
        private double alpha_depth = 1;
        private double alpha_yaw = 1;
        private double alpha_roll = 0.6;
        private double alpha_pitch = 0.8;
        private double alpha_dist = 1;

        /// <summary>
        /// Limits in degrees, sent with the 'M' command in DirtyChecks. Nothing in this panel edits
        /// them.
        /// </summary>
        private double maxReferencePitch = 45.0;
        private double maxReferenceRoll = 45.0;

        private double northingStepSize = 0.1;
        private  double eastingStepSize = 0.1;

        /// <summary>
        /// Distances applied per + or - press on the station keeping step rows; the sign comes from
        /// the pressed button.
        /// </summary>
        private double surgeStepSize = 0.1;
        private double swayStepSize = 0.1;

        /// <summary>
        /// When false, every flap actuator on the frame is marked broken by DirtyCheckFlaps. The
        /// flag is set back to true whenever the actuator frame is replaced.
        /// </summary>
        private bool useFlaps = true;

        /// <summary>
        /// Derived from frameOptions and reverseOptions on each pass; JoystickDirtyChecks sends
        /// them on when they change.
        /// </summary>
        private bool horizonMode;
        private bool reverseMode;
        private int reverseOptions;
        private int frameOptions;
        /// <summary>
        /// Shows or hides the responsiveness sliders; it does not change any gain itself.
        /// </summary>
        private bool changeGains;

        /// <summary>
        /// One ASData per auto-hold axis, each bound to its BasicControllerType. All of them share
        /// the same status, mode state and controller manager.
        /// </summary>
        private readonly ASData asHeading;
        private readonly ASData asRoll;
        private readonly ASData asPitch;
        private readonly ASData asDepth;
        private readonly ASData asAltitude;
        private readonly ASData asKeepDistance;

        ROVModeState modeState;

        BaseROVFrame rovFrame;

        /// <summary>
        /// Without a frame, rovFrame stays null, so ExposeGui leaves out the flap section and no
        /// frame events are subscribed.
        /// </summary>
        public AssistedSteeringCombinedSettings(ROVStatus status, ROVModeState modeState, IControllerManager controllerManager , Action InitializeDepthSensor, Action InitializePosition, TurnCounterComputator turnCounter)
        {
            this.modeState = modeState;
            this.controllerManager = controllerManager;
            this.InitializeDepthSensor = InitializeDepthSensor;
            this.InitializePosition = InitializePosition;
            this.turnCounter = turnCounter;

            asHeading = new ASData(BasicControllerType.Yaw, status, modeState, controllerManager);
            asPitch = new ASData(BasicControllerType.Pitch,status, modeState, controllerManager);
            asRoll  = new ASData(BasicControllerType.Roll,status, modeState, controllerManager);
            asDepth = new ASData(BasicControllerType.Depth,status, modeState, controllerManager);
            asAltitude = new ASData(BasicControllerType.Altitude,status, modeState, controllerManager);
            asKeepDistance = new ASData(BasicControllerType.KeepDistance,status, modeState, controllerManager);
        }


        /// <summary>
        /// Chains to the base constructor first, so all ASData rows exist before the frame's events
        /// are wired.
        /// </summary>
        public AssistedSteeringCombinedSettings(ROVStatus status, ROVModeState modeState, IControllerManager controllerManager , Action InitializeDepthSensor, Action InitializePosition, TurnCounterComputator turnCounter, BaseROVFrame rovFrame) : this(status, modeState, controllerManager, InitializeDepthSensor, InitializePosition, turnCounter)
        {
            this.rovFrame = rovFrame;
            SubscribeROVFrameEvents(rovFrame);
        }

        /// <summary>
        /// Removing each handler before adding it keeps exactly one subscription per event, even
        /// when this runs again after every frame change.
        /// </summary>
        private void SubscribeROVFrameEvents(BaseROVFrame rovFrame)
        {
           if(rovFrame == null)
                return;

            rovFrame.OnChangingActuatorFrame -= RovFrame_OnChangingThrusterFrame;
            rovFrame.OnActuatorFrameChanged -= RovFrame_OnThrusterFrameChanged;
            rovFrame.OnChangingActuatorFrame += RovFrame_OnChangingThrusterFrame;
            rovFrame.OnActuatorFrameChanged += RovFrame_OnThrusterFrameChanged;
        }

        private void UnsubscribeROVFrameEvents(BaseROVFrame rovFrame)
        {
           
        }

        private void RovFrame_OnChangingThrusterFrame(object sender, EventArgs e)
        {
            UnsubscribeROVFrameEvents(rovFrame);
        }

        /// <summary>
        /// Resubscribes to the frame held in the field and resets useFlaps to true, so the flap
        /// setting starts enabled for the new actuator frame.
        /// </summary>
        private void RovFrame_OnThrusterFrameChanged(object sender, EventArgs e)
        {
            SubscribeROVFrameEvents(rovFrame);
            useFlaps = true;
        }

        /// <summary>
        /// Drawn only when rovFrame is not null. The checkbox writes useFlaps by ref, and the
        /// change is applied straight away.
        /// </summary>
        private void SetupFlapsUse(Handler handler)
        {

            handler.LabelHeader("Use Flaps");
            handler.Check2("Use Flaps ", ref useFlaps, false, true);
            DirtyCheckFlaps();
        }

        private void DirtyCheckFlaps()
        {
            // Runs only when DirtyCheck reports a change for the Use_Flaps key. Each actuator
            // whose type is Flap is marked broken when flaps are unchecked and unbroken when they
            // are checked.
            if (DirtyCheck.begin(this, "Use_Flaps").add(useFlaps).isDirty())
            {
                foreach (BaseActuator ba in rovFrame.ActuatorFrame.Actuators.Where((BaseActuator a) => a.GetActuatorType() == ActuatorType.Flap))
                    ((BaseFlap)(object)ba).IsBroken = !useFlaps;
            }
        }

        /// <summary>
        /// Order matters. Every widget below writes its value by ref during this call, and
        /// DirtyChecks runs last so those new values reach the controllers within the same pass.
        /// </summary>
        public void ExposeGui(Handler handler)
		{
            InitializeSensors(handler);
            AddSpacing(3, handler);
            SetupJoystickModes(handler);
            AddSpacing(3, handler);
            SetupTrims(handler);
            AddSpacing(1, handler);
            
            if(rovFrame != null)
                SetupFlapsUse(handler);
            
            AddSpacing(1, handler);
            SetupAssistedSteering(handler);
            AddSpacing(3, handler);
            ExposeTurnCounter(handler);
            DirtyChecks();
		}

        private void InitializeSensors(Handler handler)
        {
            handler.Button("Initialize depth sensor", InitializeDepthSensor);
            handler.Button("Initialize position", InitializePosition);
        }

        /// <summary>
        /// Values outside 0 and 1 leave horizonMode and reverseMode unchanged, because each flag is
        /// set only by an exact match.
        /// </summary>
        private void SetupJoystickModes(Handler handler)
        {
            handler.LabelHeader("Joystick");
            handler.Radio("Reference frame", ref frameOptions, frameChoices);

            if (frameOptions == 0)
                horizonMode = true;

            if (frameOptions == 1)
                horizonMode = false;

            handler.Radio("Reverse X-Y mode", ref reverseOptions, reverseChoices);

            if (reverseOptions == 0)
                reverseMode = false;

            if (reverseOptions == 1)
                reverseMode = true;
        }

        private void SetupTrims(Handler handler)
        {
            handler.LabelHeader("Trims");

            // Slots 3, 4 and 5 of the wrench returned for "gettrims" hold surge, sway and heave
            // trim. The other slots are written back untouched.
            Wrench trims = (Wrench)controllerManager.UpdateTrimController("gettrims");
            surgeTrim = trims[3, 0];
            swayTrim = trims[4, 0];
            heaveTrim = trims[5, 0];

            // Each slider runs from -100 to 100 and edits the local copy, which is then written
            // into the same wrench slots.
            handler.Slider("Fore/Aft", ref surgeTrim, -100, 100);
            handler.Slider("Stbd/Port ", ref swayTrim, -100, 100);
            handler.Slider("Up/Down", ref heaveTrim, -100, 100);

            trims[3, 0] = surgeTrim;
            trims[4, 0] = swayTrim;
            trims[5, 0] = heaveTrim;

            // The wrench is sent back with "updatetrims" on every pass, whether or not a slider
            // moved.
            controllerManager.UpdateTrimController(new object[] { "updatetrims", trims });
            // The only button is at index 0, which OnResetTrims treats as a reset.
            handler.Buttons("Functions", new[] { "Reset trims" }, OnResetTrims);
        }

        private void SetupAssistedSteering(Handler handler)
        {
            handler.LabelHeader("Auto hold");
            // Each row is disabled while its axis is locked in modeState. The setAtt callback lets
            // the matching ASData add the live value, the +/- nudges, the on toggle and the lock
            // button to the row.
            handler.Double("Heading", ref modeState.HeadingReference, "deg", enabled: !modeState.HeadingAssistLocked, setAtt: row => asHeading.Attributes(row));
            handler.Double("Pitch", ref modeState.PitchReference, "deg", enabled: !modeState.PitchAssistLocked, setAtt: row => asPitch.Attributes(row));
            handler.Double("Roll", ref modeState.RollReference, "deg", enabled: !modeState.RollAssistLocked, setAtt: row => asRoll.Attributes(row));
            handler.JekDoubleXY("Depth", ref modeState.DepthReference, enabled: !modeState.DepthAssistLocked, setAtt: row => asDepth.Attributes(row));
            handler.JekDoubleXY("Altitude", ref modeState.AltitudeReference, enabled: !modeState.AltitudeAssistLocked, setAtt: row => asAltitude.Attributes(row));
            handler.JekDoubleXY("Keep distance", ref modeState.KeepDistanceReference, enabled: !modeState.KeepDistanceLocked, setAtt: row => asKeepDistance.Attributes(row));
            // The button toggles station keeping: OnStationKeeping removes the complex controller
            // if it is on, or adds one if it is off.
            handler.Button("Station keeping", OnStationKeeping);

            ((RowQ)handler.JekRow("Step Fore/Aft")).Double(ref surgeStepSize, modeState.StationKeepingOn).button("+", onSurgeStepClick, null, 0, modeState.StationKeepingOn).button("-", onSurgeStepClick, null, 0, modeState.StationKeepingOn);
            ((RowQ)handler.JekRow("Step Stbd/Port")).Double(ref swayStepSize, modeState.StationKeepingOn).button("+", onSwayStepClick, null, 0, modeState.StationKeepingOn).button("-", onSwayStepClick, null, 0, modeState.StationKeepingOn);

            // Only the sliders for axes that are currently on are shown. Keep distance is gated by
            // modeState.KeepDistanceOn rather than by its ASData. Altitude has no gain slider.
            handler.Check2("Responsiveness", ref changeGains, true, true);
           
            if (changeGains)
            {
                handler.LabelHeader("←   Conservative  ｜  Aggressive   → ");
                handler.Label("  ");

                if (asDepth.On)
                    handler.Slider("Depth Resp", ref alpha_depth, 0.5, 1.5);

                if (asHeading.On)
                    handler.Slider("Heading Resp", ref alpha_yaw, 0.5, 1.5);

                if (asRoll.On)
                    handler.Slider("Roll Resp", ref alpha_roll, 0.5, 1.5);

                if (asPitch.On)
                    handler.Slider("Pitch Resp", ref alpha_pitch, 0.5, 1.5);

                if (modeState.KeepDistanceOn)
                    handler.Slider("Distance Resp", ref alpha_dist, 0.5, 1.5);
            }

            // Removes every auto-hold controller from the manager. Flags held here are not reset.
            handler.Button("Reset auto hold", controllerManager.RemoveAll);
        }

        private void ExposeTurnCounter(Handler handler)
        {
            handler.LabelHeader("Turn counter");
            handler.Button("Reset turn counter", turnCounter.Reset);
        }

        /// <summary>
        /// Before starting station keeping, the trims are zeroed and the joystick controller is
        /// reset by calling OnResetTrims with the reset index.
        /// </summary>
        private void OnStationKeeping()
        {
            if(modeState.StationKeepingOn)
            {
                controllerManager.RemoveComplexController();
                return;
            }

            OnResetTrims(0);//this will reset its self
            controllerManager.AddComplexController<NaviModel.ROV_Protocols.Controllers.Complex_Controllers.StationKeepingController>();
        }

        /// <summary>
        /// The on/off and reference checks run before the gain checks. If an axis is switched on in
        /// this pass, its alpha has already been read from the controller by the time its Alpha
        /// check runs.
        /// </summary>
        private void DirtyChecks()
        {
            JoystickDirtyChecks();
            ControlDirtyChecks();

            // Gains are sent as an object array of 'A', 0.0 and the gain. For example, moving the
            // Depth Resp slider to 1.2 sends { 'A', 0.0, 1.2 } to the depth controller.
            if (DirtyCheck.begin(this, "Alpha_Depth").add(alpha_depth).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Depth, new object[] { 'A', 0.0, alpha_depth });
        
            if (DirtyCheck.begin(this, "Alpha_Pitch").add(alpha_pitch).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Pitch, new object[] { 'A', 0.0, alpha_pitch });
        
            if (DirtyCheck.begin(this, "Alpha_Roll").add(alpha_roll).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Roll, new object[] { 'A', 0.0, alpha_roll });
        
            if (DirtyCheck.begin(this, "Alpha_Yaw").add(alpha_yaw).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Yaw, new object[] { 'A', 0.0, alpha_yaw });
        
            if (DirtyCheck.begin(this, "Alpha_Dist").add(alpha_dist).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.KeepDistance, new object[] { 'A', 0.0, alpha_dist });
        
            // Angle limits use the same layout with 'M'. With the defaults, the roll controller
            // receives { 'M', 0.0, 45.0 } whenever this check reports a change.
            if (DirtyCheck.begin(this, "MaxRollAngle").add(maxReferenceRoll).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Roll, new object[] { 'M', 0.0, maxReferenceRoll });

            if (DirtyCheck.begin(this, "MaxPitchAngle").add(maxReferencePitch).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Pitch, new object[] { 'M', 0.0, maxReferencePitch });
        }

        private void JoystickDirtyChecks()
        {
            // A change of reference frame goes to both the joystick controller, under the key "1",
            // and the trim controller, as "orientation", so that both use the same frame.
            if (DirtyCheck.begin(this, "Horizon Mode").add(horizonMode).isDirty())
            {
                controllerManager.UpdateJoystickController(new object[] { "1", horizonMode });
                controllerManager.UpdateTrimController(new object[] { "orientation", horizonMode });
            }

            // Reverse X-Y mode goes only to the joystick controller, under the key "2".
            if (DirtyCheck.begin(this, "Reverse XY Mode").add(reverseMode).isDirty())
                controllerManager.UpdateJoystickController(new object[] { "2", reverseMode });
        }

        /// <summary>
        /// For each axis, the on/off check comes before the reference check. A controller added in
        /// this pass then receives any changed reference in the same pass.
        /// </summary>
        private void ControlDirtyChecks()
        {
            if (DirtyCheck.begin(this, "YawControlled").add(asHeading.On).isDirty())
                ChangeControlState(asHeading.On, BasicControllerType.Yaw);

            if(DirtyCheck.begin(this, "YawReference").add(modeState.HeadingReference).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Yaw, modeState.HeadingReference);
                
            if (DirtyCheck.begin(this, "PitchControlled").add(asPitch.On).isDirty())
                ChangeControlState(asPitch.On, BasicControllerType.Pitch);

            if (DirtyCheck.begin(this, "PitchReference").add(modeState.PitchReference).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Pitch, modeState.PitchReference);

            if (DirtyCheck.begin(this, "RollControlled").add(asRoll.On).isDirty())
                ChangeControlState(asRoll.On, BasicControllerType.Roll);
         
            if (DirtyCheck.begin(this, "RollReference").add(modeState.RollReference).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Roll, modeState.RollReference);

            if (DirtyCheck.begin(this, "DepthControlled").add(asDepth.On).isDirty())
                ChangeControlState(asDepth.On, BasicControllerType.Depth);

            if (DirtyCheck.begin(this, "DepthReference").add(modeState.DepthReference).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Depth, modeState.DepthReference);

            if (DirtyCheck.begin(this, "AltitudeControlled").add(asAltitude.On).isDirty())
                ChangeControlState(asAltitude.On, BasicControllerType.Altitude);

            if (DirtyCheck.begin(this, "AltitudeReference").add(modeState.AltitudeReference).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.Altitude, modeState.AltitudeReference);

            if (DirtyCheck.begin(this, "KeepDistanceControlled").add(asKeepDistance.On).isDirty())
                ChangeControlState(asKeepDistance.On, BasicControllerType.KeepDistance);

            if (DirtyCheck.begin(this, "KDReference").add(modeState.KeepDistanceReference).isDirty())
                controllerManager.UpdateBasicController(BasicControllerType.KeepDistance, modeState.KeepDistanceReference);
            
        }

        /// <summary>
        /// Adds the given number of blank labels as vertical space. Zero or a negative amount adds
        /// none.
        /// </summary>
        private void AddSpacing(int amount,Handler handler)
        {
            for (int i = 0; i < amount; i++)
                handler.Label("   ");
        }

        /// <summary>
        /// Acts only on index 0. It resets the joystick controller and sends six zeros as the trim
        /// wrench, which clears all trims.
        /// </summary>
        private void OnResetTrims(int buttonIndex)
		{
			if (buttonIndex == (int)JOYSTICK_FUNCTIONS.RESET)
            {
                controllerManager.ResetJoystickController();
                Wrench trims = new Wrench {0,0,0,0,0,0};
                controllerManager.UpdateTrimController(new object[] { "updatetrims", trims });
            }
		}

        /// <summary>
        /// Turning an axis on adds its controller and then reads that controller's "alpha" back
        /// into the matching gain, so the slider shows the controller's value. Altitude has no
        /// case, so only the controller is added. Turning an axis off removes the controller.
        /// </summary>
        private void ChangeControlState(bool turnOn, BasicControllerType controllerType)
        {
            if(turnOn)
            {
                controllerManager.AddBasicController(controllerType);
                switch(controllerType)
                {
                    case BasicControllerType.Yaw:
                        alpha_yaw = (double)controllerManager.UpdateBasicController(controllerType, "alpha");
                        break;
                    case BasicControllerType.Pitch:
                        alpha_pitch = (double)controllerManager.UpdateBasicController(controllerType, "alpha");
                        break;
                    case BasicControllerType.Roll:
                        alpha_roll = (double)controllerManager.UpdateBasicController(controllerType, "alpha");
                        break;
                    case BasicControllerType.Depth:
                        alpha_depth = (double)controllerManager.UpdateBasicController(controllerType, "alpha");
                        break;
                    case BasicControllerType.KeepDistance:
                        alpha_dist = (double)controllerManager.UpdateBasicController(controllerType, "alpha");
                        break;
                }
            }   
            else
                controllerManager.RemoveBasicController(controllerType);
        }

        private void onNorthingStepClick(string str)
        {
            double sign;
            if (str == "+")
                sign = 1;
            else
                sign = -1;

            controllerManager.UpdateComplexController("incrementposition", northingStepSize*sign, StationKeepingNudge.Northing);
        }
        private void onEastingStepClick(string str)
        {
            double sign;
            if (str == "+")
                sign = 1;
            else
                sign = -1;

            controllerManager.UpdateComplexController("incrementposition",eastingStepSize*sign, StationKeepingNudge.Easting);
        }

        /// <summary>
        /// Both the + and - buttons on the Fore/Aft step row call this method. For example, with
        /// surgeStepSize 0.1, pressing "-" sends -0.1 as a Surge position increment to the complex
        /// controller.
        /// </summary>
        private void onSurgeStepClick(string str)
        {
            double sign;
            if (str == "+")
                sign = 1;
            else
                sign = -1;

            controllerManager.UpdateComplexController("incrementposition", surgeStepSize*sign, StationKeepingNudge.Surge);
        }
        /// <summary>
        /// Does the same for the Stbd/Port row, using swayStepSize and the Sway nudge.
        /// </summary>
        private void onSwayStepClick(string str)
        {
            double sign;
            if (str == "+")
                sign = 1;
            else
                sign = -1;

            controllerManager.UpdateComplexController("incrementposition",swayStepSize*sign, StationKeepingNudge.Sway);
        }


        private enum LOCK_STATE
        {
            HEADING,
            PITCH,
            ROLL,
            HOLD_DEPTH,
            ALTITUDE,
		}

		private enum JOYSTICK_FUNCTIONS
		{
			RESET,
		}

        /// <summary>
        /// Holds the state for one auto-hold row. On and locked are refreshed from modeState every
        /// time the row is drawn. The toggle then writes On, and ControlDirtyChecks reads it to add
        /// or remove the controller.
        /// </summary>
        private class ASData
        {
            public bool On;

            private IControllerManager controllerManager;
            private ROVStatus status;
            private ROVModeState modeState;

            private BasicControllerType type;

            /// <summary>
            /// Flipped by the lock button. UpdateLock copies it into modeState, which is where the
            /// outer rows read their enabled flag.
            /// </summary>
            private bool locked;

            public ASData(BasicControllerType type, ROVStatus status, ROVModeState modeState, IControllerManager controllerManager)
            {
                this.type = type;
                this.status = status;
                this.modeState = modeState;
                this.controllerManager = controllerManager;
            }

            /// <summary>
            /// On and locked are read before the widgets are built, so the toggle starts from the
            /// current modeState. It is enabled only while the axis is unlocked.
            /// </summary>
            public void Attributes(Row hh)
            {
                On = GetOnState();
                locked = GetLockedState();

                ((RowQ)hh).label(SetupLabel, 5);
                ((RowQ)hh).button(" - ", OnClick, SetupButton);
                ((RowQ)hh).button(" + ", OnClick, SetupButton);
                ((RowQ)hh).toggle(ref On, !locked);
                ((RowQ)hh).button(" L ", OnClick, SetupButton);
            }

            /// <summary>
            /// Maps this row's controller type to its on flag in modeState. An unlisted type reads
            /// as off.
            /// </summary>
            private bool GetOnState()
            {
                switch (type)
                {
                    case BasicControllerType.Yaw: return modeState.HeadingAssistOn;
                    case BasicControllerType.Pitch: return modeState.PitchAssistOn;
                    case BasicControllerType.Roll: return modeState.RollAssistOn;
                    case BasicControllerType.Depth: return modeState.DepthAssistOn;
                    case BasicControllerType.Altitude: return modeState.AltitudeAssistOn;
                    case BasicControllerType.KeepDistance: return modeState.KeepDistanceOn;
                    default: return false;
                }
            }

            /// <summary>
            /// Maps this row's controller type to its lock flag in modeState. An unlisted type
            /// reads as unlocked.
            /// </summary>
            private bool GetLockedState()
            {
                switch (type)
                {
                    case BasicControllerType.Yaw: return modeState.HeadingAssistLocked;
                    case BasicControllerType.Pitch: return modeState.PitchAssistLocked;
                    case BasicControllerType.Roll: return modeState.RollAssistLocked;
                    case BasicControllerType.Depth: return modeState.DepthAssistLocked;
                    case BasicControllerType.Altitude: return modeState.AltitudeAssistLocked;
                    case BasicControllerType.KeepDistance: return modeState.KeepDistanceLocked;
                    default: return false;
                }
            }

            /// <summary>
            /// Only label index 2 is filled, with the live measured value for this axis to one
            /// decimal. For example, a depth of 12.345 shows as "12.3".
            /// </summary>
            private void SetupLabel(LabelSettings c, int index)
            {
                if (index == 2)
                {
                    switch (type)
                    {
                        case BasicControllerType.Yaw: { var a = AttitudeHandler.GetAttitudeSource(); c.text = a.Heading.ToString("F1"); break; }
                        case BasicControllerType.Pitch: { var a = AttitudeHandler.GetAttitudeSource(); c.text = a.Pitch.ToString("F1"); break; }
                        case BasicControllerType.Roll: { var a = AttitudeHandler.GetAttitudeSource(); c.text = a.Roll.ToString("F1"); break; }
                        case BasicControllerType.Depth: { var hs = HeaveHandler.GetHeaveSource(); c.text = hs.Depth.ToString("F1"); break; }
                        case BasicControllerType.Altitude: { var hs = HeaveHandler.GetHeaveSource(); c.text = hs.Altitude.ToString("F1"); break; }
                        case BasicControllerType.KeepDistance: { var hs = DistanceHandler.GetDistanceSource(); c.text = hs.Distance.ToString("F1"); break; }
                    }
                }
            }

            /// <summary>
            /// The - and + buttons are enabled only while the row is unlocked. The lock button
            /// shows an image instead of text, chosen by the lock state.
            /// </summary>
            private void SetupButton(string text, ButtonSettings c)
            {
                if (text == "-")
                {
                    c.enabled = !locked;
                }
                else if (text == "+")
                {
                    c.enabled = !locked;
                }
                else if (text == "L")
                {
                    c.text = "";
                    c.image = locked ? "Lock_on" : "Lock_off";
                }
            }

            /// <summary>
            /// Minus and plus nudge the target. The lock button flips the local lock and sends it
            /// on at once.
            /// </summary>
            private void OnClick(string text)
            {
                if (text == "-") UpdateTarget('-');
                if (text == "+") UpdateTarget('+');

                if (text == "L")
                {
                    locked = !locked;
                    UpdateLock();
                }
            }

            /// <summary>
            /// Sends a sign and a step to the axis controller: 1 for heading, pitch and roll, 0.25
            /// for depth and altitude, and 0.1 for keep distance. A depth nudge is also sent to the
            /// complex controller under "depthcontroller".
            /// </summary>
            private void UpdateTarget(char sign)
            {
                switch (type)
                {
                    case BasicControllerType.Yaw: controllerManager.UpdateBasicController(BasicControllerType.Yaw, new object[] { sign, 1d }); break;
                    case BasicControllerType.Pitch: controllerManager.UpdateBasicController(BasicControllerType.Pitch, new object[] { sign, 1d }); break;
                    case BasicControllerType.Roll: controllerManager.UpdateBasicController(BasicControllerType.Roll, new object[] { sign, 1d }); break;
                    case BasicControllerType.Depth: 
                    controllerManager.UpdateBasicController(BasicControllerType.Depth, new object[] { sign, 0.25}); 
                    controllerManager.UpdateComplexController(new object[] {"depthcontroller", sign, 0.25});
                    break;
                    case BasicControllerType.Altitude: controllerManager.UpdateBasicController(BasicControllerType.Altitude, new object[] { sign, 0.25 }); break;
                    case BasicControllerType.KeepDistance: controllerManager.UpdateBasicController(BasicControllerType.KeepDistance, new object[] { sign, 0.1 }); break;
                }
            }

            /// <summary>
            /// Sends the new lock state to the axis controller and writes it into modeState. This
            /// keeps the next Attributes refresh and the row's enabled flag in
            /// SetupAssistedSteering consistent with the button.
            /// </summary>
            private void UpdateLock()
            {
                switch (type)
                {
                    case BasicControllerType.Yaw:
                        controllerManager.UpdateBasicController(BasicControllerType.Yaw, locked);
                        modeState.HeadingAssistLocked = locked;
                        break;
                    case BasicControllerType.Pitch:
                        controllerManager.UpdateBasicController(BasicControllerType.Pitch, locked);
                        modeState.PitchAssistLocked = locked;
                        break;
                    case BasicControllerType.Roll:
                        controllerManager.UpdateBasicController(BasicControllerType.Roll, locked);
                        modeState.RollAssistLocked = locked;
                        break;
                    case BasicControllerType.Depth:
                        controllerManager.UpdateBasicController(BasicControllerType.Depth, locked);
                        modeState.DepthAssistLocked = locked;
                        break;
                    case BasicControllerType.Altitude:
                        controllerManager.UpdateBasicController(BasicControllerType.Altitude, locked);
                        modeState.AltitudeAssistLocked = locked;
                        break;
                    case BasicControllerType.KeepDistance:
                        controllerManager.UpdateBasicController(BasicControllerType.KeepDistance, locked);
                        modeState.KeepDistanceLocked = locked;
                        break;
                }
            }
        }
    }
}
