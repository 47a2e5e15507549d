/*
 * Builds thruster layouts for two vehicle families as lists of actuators, each thruster placed by
 * a fore/starboard/heave position in metres and a roll/pitch/yaw attitude in degrees. The BlueROV
 * frame keeps a FrameType, serializes it, and on Initialize rebuilds its actuator list from one of
 * two fixed layouts; it can also take a thruster list built elsewhere, falling back to the Heavy
 * layout when that list is null. The Defender frame adds seven thrusters carrying node, motor and
 * group ids on Initialize, and callers can look one up by motor id.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;
using Alvetro.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information
{
    class BlueROVActuatorFrame : BaseActuatorFrame, IFrameSelector
    {
        /// <summary>
        /// Starts as None, and InitializeFrame(FrameType) acts only on Standard or Heavy, so
        /// Initialize on a fresh parameterless instance builds nothing.
        /// </summary>
        public FrameType Type = FrameType.None;

        /// <summary>
        /// Only records the type and passes the fixed name to the base; no actuators exist until
        /// Initialize runs.
        /// </summary>
        public BlueROVActuatorFrame(FrameType type) : base("Default BlueROV")
        {
            Type = type;
        }

        /// <summary>
        /// Leaves Type at None, so a frame made this way has a layout only after Type is changed
        /// through Serialize or an InitializeFrame overload.
        /// </summary>
        public BlueROVActuatorFrame() { }

        /// <summary>
        /// Standard gives six thrusters and Heavy gives eight, named by the type's friendly name;
        /// any other value returns without touching Name, Type or Actuators.
        /// </summary>
        public void InitializeFrame(FrameType type)
        {
            if (type == FrameType.Standard)
            {
                InitializeFrame(type, type.FriendlyName(), GetStandardFrame());
            }
            else if (type == FrameType.Heavy)
            {
                InitializeFrame(type, type.FriendlyName(), GetHeavyFrame());
            }
        }

        /// <summary>
        /// Sets Name and Type and then replaces Actuators with an empty list before adding, so
        /// calling it again swaps the layout instead of appending to it.
        /// </summary>
        public void InitializeFrame(FrameType type, string frameName, List<BaseActuator> baseActuators)
        {
            Name = frameName;
            Type = type;
            Actuators = new List<BaseActuator>();
            foreach (BaseActuator thruster in baseActuators)
            {
                AddActuator(thruster);
            }
        }

        /// <summary>
        /// Unlike the overload above, this neither clears Actuators nor sets Name or Type; the
        /// given thrusters are appended to whatever list already exists. A null list is logged and
        /// replaced by the full Heavy layout.
        /// </summary>
        public void InitializeCustomFrame(List<BaseThruster>baseThrusters)
        {
            if (ROV.DebugMode)
                GlobalSingleton.LogError("[Debug_TFrame]\tLoading custom frame.");

            if (baseThrusters == null)
            {
                GlobalSingleton.LogError("[BRCTF]\tCustom frame not loaded correctly.");
                InitializeFrame(FrameType.Heavy, FrameType.Heavy.FriendlyName(), GetHeavyFrame());
                return;
            }
            
            foreach (BaseThruster thruster in baseThrusters)
            {
                AddActuator(thruster);
            }
        }

        /// <summary>
        /// Channels 1 to 4 sit at ±0.156 m fore and ±0.1105 m starboard, yawed -45, 45, -135 and
        /// 135 degrees; channels 5 and 6 sit at zero fore, pitched 90 degrees. The front pair spins
        /// counter-clockwise, the aft pair clockwise, and the two depth thrusters one of each.
        /// </summary>
        public static List<BaseActuator> GetStandardFrame()
        {
            return new List<BaseActuator>()
            {
                CreateThruster(1, SpinDirection.CounterClockwise, 0.156, 0.1105, 0, 0, 0, -45),  // FrontStarboard                
                CreateThruster(2, SpinDirection.CounterClockwise, 0.156, -0.1105, 0, 0, 0, 45),  // FrontPort
                CreateThruster(3, SpinDirection.Clockwise, -0.156, 0.1105, 0, 0, 0, -135),  // AftStarboard
                CreateThruster(4, SpinDirection.Clockwise, -0.156, -0.1105, 0, 0, 0, 135),  // AftPort
                CreateThruster(5, SpinDirection.CounterClockwise, 0, 0.1105, 0, 0, 90, 0),  // DepthStarboard
                CreateThruster(6, SpinDirection.Clockwise, 0, -0.1105, 0, 0, 90, 0)  // DepthPort
            };
        }

        /// <summary>
        /// Same four horizontal thrusters as Standard but at ±0.111 m starboard, plus four pitched
        /// 90 degrees at ±0.12 m fore and ±0.21805 m starboard; diagonal pairs share a spin
        /// direction (bow starboard with stern port counter-clockwise, bow port with stern
        /// starboard clockwise).
        /// </summary>
        public static List<BaseActuator> GetHeavyFrame()
        {
            return new List<BaseActuator>()
            {
                CreateThruster(1, SpinDirection.CounterClockwise, 0.156, 0.111, 0, 0, 0, -45),  // FrontStarboard                
                CreateThruster(2, SpinDirection.CounterClockwise, 0.156, -0.111, 0, 0, 0, 45),  // FrontPort
                CreateThruster(3, SpinDirection.Clockwise, -0.156, 0.111, 0, 0, 0, -135),  // AftStarboard
                CreateThruster(4, SpinDirection.Clockwise, -0.156, -0.111, 0, 0, 0, 135),  // AftPort
                CreateThruster(5, SpinDirection.CounterClockwise, 0.12, 0.21805, 0, 0, 90, 0),  // BowStarboard
                CreateThruster(6, SpinDirection.Clockwise, 0.12, -0.21805, 0, 0, 90, 0),  // BowPort
                CreateThruster(7, SpinDirection.Clockwise, -0.12, 0.21805, 0, 0, 90, 0),  // SternStarboard
                CreateThruster(8, SpinDirection.CounterClockwise, -0.12, -0.21805, 0, 0, 90, 0)  // SternPort
            };
        }

        /// <summary>
        /// Same argument order as CreateThruster but yields a T200, with wiring not flipped.
        /// </summary>
        private static BaseThruster CreateT200Thruster(int channel, SpinDirection spinDirection, double fore, double starboard,
            double heave_NED, double roll_deg, double pitch_deg, double yaw_deg)
        {
            return new Thruster_Information.T200(channel, spinDirection,
                new InstrumentPosition(fore, starboard, heave_NED),
                new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg),
                incorrectWiring: false);
        }

        /// <summary>
        /// Both fixed layouts go through here, so every thruster they create is a BlueROVThruster
        /// with incorrectWiring false.
        /// </summary>
        private static BaseThruster CreateThruster(int channel, SpinDirection spinDirection, double fore, double starboard,
            double heave_NED, double roll_deg, double pitch_deg, double yaw_deg)
        {
            return new BlueROVThruster(channel, spinDirection,
                new InstrumentPosition(fore, starboard, heave_NED),
                new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg),
                incorrectWiring: false);
        }

        /// <summary>
        /// Rebuilds from the stored Type, so Type must be Standard or Heavy beforehand or nothing
        /// changes.
        /// </summary>
        public override void Initialize()
        {
            InitializeFrame(Type);
        }

        /// <summary>
        /// Base fields are serialized first, then Type under the key "Type" with None as its
        /// default.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeEnum(ref Type, "Type", FrameType.None);
        }

        /// <summary>
        /// Same as InitializeFrame(newFrame): a value other than Standard or Heavy is not stored.
        /// </summary>
        public void Initialize(FrameType newFrame)
        {
            InitializeFrame(newFrame);
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through an IFrameSelector reference.
        /// </summary>
        FrameType IFrameSelector.Current() { return Type; }
    }

    class DefenderActuatorFrame : BaseActuatorFrame
    {
        /// <summary>
        /// Only the name is set here; thrusters come from Initialize.
        /// </summary>
        public DefenderActuatorFrame(string name) : base(name) { }

        public DefenderActuatorFrame() { }

        private DefenderThruster CreateThruster(int nodeId, byte motorId, byte groupId, bool reverseRotationEnabled, SpinDirection spinDirection, double fore, double starboard,
            double heave_NED, double roll_deg, double pitch_deg, double yaw_deg)
        {
            return new DefenderThruster(nodeId, motorId, groupId, reverseRotationEnabled, spinDirection,
                new InstrumentPosition(fore, starboard, heave_NED),
                new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg));
        }

        /// <summary>
        /// Same argument layout as CreateThruster but yields a VRDefenderThruster.
        /// </summary>
        private VRDefenderThruster CreateVRThruster(int nodeId, byte motorId, byte groupId, bool reverseRotationEnabled, SpinDirection spinDirection, double fore, double starboard,
            double heave_NED, double roll_deg, double pitch_deg, double yaw_deg)
        {
            return new VRDefenderThruster(nodeId, motorId, groupId, reverseRotationEnabled, spinDirection,
                new InstrumentPosition(fore, starboard, heave_NED),
                new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg));
        }

        /// <summary>
        /// Linear scan that returns the first thruster whose MotorId matches, or null; the foreach
        /// casts every actuator to DefenderThruster, so an actuator of another type throws
        /// InvalidCastException when reached.
        /// </summary>
        public DefenderThruster GetThrusterWithMotorId(byte motorId)
        {
            foreach (DefenderThruster thruster in Actuators)
            {
                if (motorId == thruster.MotorId) { return thruster; }
            }
            return null;
        }

        /// <summary>
        /// Appends seven thrusters, all in group 129, to the existing list without clearing it
        /// first.
        /// </summary>
        public override void Initialize()
        {
            AddActuator(CreateThruster(nodeId: 5, motorId: 0, groupId: 129, reverseRotationEnabled: false, spinDirection: SpinDirection.CounterClockwise, fore: 0.054, starboard: -0.33175, heave_NED: 0.045, roll_deg: 0, pitch_deg: 0, yaw_deg: -150));  // HorizontalRear
            AddActuator(CreateThruster(nodeId: 6, motorId: 1, groupId: 129, reverseRotationEnabled: true, spinDirection: SpinDirection.Clockwise, fore: 0.054, starboard: 0.33175, heave_NED: 0.045, roll_deg: 0, pitch_deg: 0, yaw_deg: 150));  // HorizontalFront
            AddActuator(CreateThruster(nodeId: 7, motorId: 2, groupId: 129, reverseRotationEnabled: false, spinDirection: SpinDirection.CounterClockwise, fore: -0.285, starboard: 0.25775, heave_NED: 0.045, roll_deg: 0, pitch_deg: 0, yaw_deg: -150));  // LateralStern
            AddActuator(CreateThruster(nodeId: 8, motorId: 3, groupId: 129, reverseRotationEnabled: true, spinDirection: SpinDirection.Clockwise, fore: -0.285, starboard: -0.25775, heave_NED: 0.045, roll_deg: 0, pitch_deg: 0, yaw_deg: 150));  // LateralBow
            // The scanning pair takes motor ids 6 and 4 and the depth thruster takes 5, so motor
            // ids do not follow insertion order; use GetThrusterWithMotorId rather than list
            // position.
            AddActuator(CreateThruster(nodeId: 9, motorId: 6, groupId: 129, reverseRotationEnabled: true, spinDirection: SpinDirection.CounterClockwise, fore: 0.226, starboard: -0.127, heave_NED: 0.008, roll_deg: 0, pitch_deg: -90, yaw_deg: 0));  // ScanningRight
            AddActuator(CreateThruster(nodeId: 10, motorId: 4, groupId: 129, reverseRotationEnabled: false, spinDirection: SpinDirection.Clockwise, fore: 0.226, starboard: 0.127, heave_NED: 0.008, roll_deg: 0, pitch_deg: -90, yaw_deg: 0));  // ScanningLeft
            // Pitched +90 degrees while the scanning pair is pitched -90, and placed at zero
            // starboard on the stern side.
            AddActuator(CreateThruster(nodeId: 20, motorId: 5, groupId: 129, reverseRotationEnabled: true, spinDirection: SpinDirection.Clockwise, fore: -0.266, starboard: 0, heave_NED: -0.051, roll_deg: 0, pitch_deg: 90, yaw_deg: 0));  // DepthThruster
        }
    }
}
