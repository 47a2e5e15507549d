/*
 * Builds MAVLink messages addressed to BlueROV.GlobalTargetSystem and GlobalTargetComponent,
 * serializes each one with MavlinkUtil.StructureToByteArray, and hands the bytes and message ID to
 * the injected transport. Every method only sends and never waits for or reads a reply. Parameter
 * writes go through SetParam, which pads each name with GetParameterId. InitializeFrameConfig uses
 * SetParam to write all servo function parameters first and then the button function parameters.
 */
using System;
using System.Text;

namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components
{
    public class MavLinkSender
    {
        /// <summary>
        /// The declaration order sets the values, Disarm 0 and Arm 1, and ArmDisarm sends that
        /// integer as param1, so reordering the members would swap arming and disarming.
        /// </summary>
        public enum MotorState
        {
            Disarm,
            Arm,
        }

        /// <summary>
        /// Every send method uses this transport; the constructor stores it without a null check,
        /// so a null transport fails only at the first send.
        /// </summary>
        private readonly MavLinkTransport transport;
        public MavLinkSender(MavLinkTransport transport) {
            this.transport = transport;
        }

        /// <summary>
        /// Sends sixteen PARAM_SET messages, SERVO1_FUNCTION through SERVO16_FUNCTION paired in
        /// order with 51 through 66, and then the button settings. The result is always true
        /// because nothing here checks a reply.
        /// </summary>
        public bool InitializeFrameConfig()
        {
            SetServoFunction(1, 51);
            SetServoFunction(2, 52);
            SetServoFunction(3, 53);
            SetServoFunction(4, 54);

            SetServoFunction(5, 55);
            SetServoFunction(6, 56);
            SetServoFunction(7, 57);
            SetServoFunction(8, 58);

            SetServoFunction(9, 59);
            SetServoFunction(10, 60);

            SetServoFunction(11, 61);

            SetServoFunction(12, 62);
            SetServoFunction(13, 63);

            SetServoFunction(14, 64);
            SetServoFunction(15, 65);
            SetServoFunction(16, 66);

            InitializeButtonFunctions();

            return true;
        }

        /// <summary>
        /// Writes BTNn_FUNCTION for buttons 1 to 5, 7 and 9 to 14; buttons 6 and 8 get no message,
        /// so they keep whatever value the vehicle already holds.
        /// </summary>
        private void InitializeButtonFunctions() {
            SetButtonFunction(1, 66);
            SetButtonFunction(2, 67);


            SetButtonFunction(3, 84);
            SetButtonFunction(4, 85);

            SetButtonFunction(5, 21);

            SetButtonFunction(7, 4);

            SetButtonFunction(9, 23);
            SetButtonFunction(10, 22);

            SetButtonFunction(11, 61);
            SetButtonFunction(12, 62);
            SetButtonFunction(13, 33);
            SetButtonFunction(14, 32);
        }

        /// <summary>
        /// Creating the 16 byte parameter string that the BlueROV expects
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private Byte[] GetParameterId(string name) {
            // The name is padded with NUL characters to 16: "BTN1_FUNCTION" has 13 characters and
            // gets three NULs, while "SERVO10_FUNCTION" is already 16 long and gets none.
            string paramId = "";
            // For a name longer than 16 characters this count is negative, the loop never runs,
            // and the returned array is longer than 16 bytes.
            int missingBytes = 16 - name.Length; 
            for (int i = 0; i < missingBytes; i++) {
                paramId = paramId + '\u0000';
            }
            // ASCII encoding writes one byte per character and turns any non-ASCII character into
            // '?'.
            return System.Text.Encoding.ASCII.GetBytes(name + paramId);
        }

        public void ArmDisarm(MotorState motorState)
        {
            MAVLink.mavlink_command_long_t setMessage = new MAVLink.mavlink_command_long_t();
            setMessage.target_system = BlueROV.GlobalTargetSystem;
            setMessage.target_component = BlueROV.GlobalTargetComponent;
            setMessage.command = (ushort)MAVLink.MAV_CMD.COMPONENT_ARM_DISARM;
            setMessage.confirmation = 0;
            setMessage.param1 = (int)motorState;
            setMessage.param2 = 0;
            setMessage.param3 = 0;
            setMessage.param4 = 0;
            setMessage.param5 = 0;
            setMessage.param6 = 0;
            setMessage.param7 = 0;
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, MavlinkUtil.StructureToByteArray(setMessage));
        }

        public void RequestParameterList()
        {
            // Only the target fields are set; the replies have to be read from the transport
            // somewhere outside this class.
            MAVLink.mavlink_param_request_list_t mavlinkParamRequestList = new MAVLink.mavlink_param_request_list_t();
            mavlinkParamRequestList.target_system = BlueROV.GlobalTargetSystem;
            mavlinkParamRequestList.target_component = BlueROV.GlobalTargetComponent;
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_LIST, MavlinkUtil.StructureToByteArray(mavlinkParamRequestList));
        }

        public void ReadParam(string paramName)
        {
            MAVLink.mavlink_param_request_read_t mavlinkParamRequestRead = new MAVLink.mavlink_param_request_read_t();
            mavlinkParamRequestRead.target_system = BlueROV.GlobalTargetSystem;
            mavlinkParamRequestRead.target_component = BlueROV.GlobalTargetComponent;
            mavlinkParamRequestRead.param_id = GetParameterId(paramName);
            mavlinkParamRequestRead.param_index = -1; // Param id will be used instead.
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_READ, MavlinkUtil.StructureToByteArray(mavlinkParamRequestRead));
        }

        public void RequestDataStream(byte streamId, UInt16 messageRate)
        {
            MAVLink.mavlink_request_data_stream_t mavlinkRequestDataStream = new MAVLink.mavlink_request_data_stream_t();
            mavlinkRequestDataStream.target_system = BlueROV.GlobalTargetSystem;
            mavlinkRequestDataStream.target_component = BlueROV.GlobalTargetComponent;
            mavlinkRequestDataStream.req_stream_id = streamId;
            // UInt16 and ushort are the same type, so the cast changes nothing, and a rate of 0 is
            // passed on as it is.
            mavlinkRequestDataStream.req_message_rate = (ushort)messageRate; // Hz
            mavlinkRequestDataStream.start_stop = 1; // start 
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.REQUEST_DATA_STREAM, MavlinkUtil.StructureToByteArray(mavlinkRequestDataStream));
        }

        public void RebootVehicle()
        {
            // Of the command parameters only param1 is set; param2 to param7 keep the zero default
            // of a newly created message.
            MAVLink.mavlink_command_long_t param_COMMAND_LONG = new MAVLink.mavlink_command_long_t();
            param_COMMAND_LONG.target_system = BlueROV.GlobalTargetSystem;
            param_COMMAND_LONG.target_component = BlueROV.GlobalTargetComponent;
            param_COMMAND_LONG.confirmation = 0;
            param_COMMAND_LONG.command = (ushort)MAVLink.MAV_CMD.PREFLIGHT_REBOOT_SHUTDOWN;
            param_COMMAND_LONG.param1 = 1; // reboot autopilot
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, MavlinkUtil.StructureToByteArray(param_COMMAND_LONG));
        }

        public void SetManualMode()
        {
            MAVLink.mavlink_command_long_t setMessage = new MAVLink.mavlink_command_long_t();
            setMessage.target_system = BlueROV.GlobalTargetSystem;
            setMessage.target_component = BlueROV.GlobalTargetComponent;
            setMessage.command = (ushort)MAVLink.MAV_CMD.DO_SET_MODE;
            setMessage.confirmation = 0;
            // Custom-mode flag 1 in param1 and custom mode 19 in param2; 19 is the same value that
            // MavLinkState's heartbeat sends as custom_mode.
            setMessage.param1 = 1;
            setMessage.param2 = 19;
            setMessage.param3 = 0;
            setMessage.param4 = 0;
            setMessage.param5 = 0;
            setMessage.param6 = 0;
            setMessage.param7 = 0;
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, MavlinkUtil.StructureToByteArray(setMessage));
        }

        private void SetButtonFunction(int buttonNumber, float value)
        {
            // The value travels as a float in param_value, and param_type INT8 tells the receiver
            // its type; whole numbers such as 67 are exact as 67.0f.
            SetParam(
                "BTN" + buttonNumber + "_FUNCTION",
                value,
                MAVLink.MAV_PARAM_TYPE.INT8
            );
        }

        private void SetServoFunction(int servoNumber, float value)
        {
            SetParam(
                "SERVO" + servoNumber + "_FUNCTION",
                value,
                MAVLink.MAV_PARAM_TYPE.INT8
            );
        }

        public void SetParam(string paramName, float value, MAVLink.MAV_PARAM_TYPE type)
        {
            // The log line is written before the send, so it appears even if the send then fails.
            if (ROV.DebugMode) {
                GlobalSingleton.LogMessage("[Debug_SP]\t" + "Setting param: " + paramName + ":" + value);
            }

            MAVLink.mavlink_param_set_t mavlinkParamSet = new MAVLink.mavlink_param_set_t();
            mavlinkParamSet.target_system = BlueROV.GlobalTargetSystem;
            mavlinkParamSet.target_component = BlueROV.GlobalTargetComponent;
            mavlinkParamSet.param_id = GetParameterId(paramName);
            mavlinkParamSet.param_value = value;
            mavlinkParamSet.param_type = (byte)type;
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.PARAM_SET, MavlinkUtil.StructureToByteArray(mavlinkParamSet));
        }


        /// <summary>
        /// Unlike the other methods, this one does not fill target_system or target_component, so
        /// the caller has to set them in rcOverride.
        /// </summary>
        public void SendRCOverride(MAVLink.mavlink_rc_channels_override_t rcOverride)
        {
            transport.SendMessage(MAVLink.MAVLINK_MSG_ID.RC_CHANNELS_OVERRIDE, MavlinkUtil.StructureToByteArray(rcOverride));
        }


    }
}
