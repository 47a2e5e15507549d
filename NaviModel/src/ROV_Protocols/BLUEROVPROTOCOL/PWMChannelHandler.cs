/*
 * Builds an RC channels override message by writing PWM values into its channel fields, found
 * through reflection. The constructor maps each field named chanN_raw to slot N-1 and fills every
 * slot with IgnoreChannelPWM. Frame updates adjust each thruster and flap, either stopping it or
 * applying its trim, then write its value to its channel. Lights write their value only while
 * InUse and otherwise write IgnoreChannelPWM. RcOverride is a struct, so each write replaces the
 * whole property.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;
using System.Globalization;
using System.Linq;
using static MAVLink;

namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL
{
    internal class PWMChannelHandler
    {
        private const ushort IgnoreChannelPWM = 65535;
        private readonly System.Reflection.FieldInfo[] channels;
        public mavlink_rc_channels_override_t RcOverride { get; private set; } = new mavlink_rc_channels_override_t
        {
            target_system = 1,
            target_component = 0
        };

        public PWMChannelHandler()
        {
            var channelFields = RcOverride.GetType().GetFields().Where((field) => field.Name.Contains("chan")).ToArray();
            channels = new System.Reflection.FieldInfo[channelFields.Length];
            foreach (var channelField in channelFields)
            {
                // For example, "chan3_raw" splits into "", "3", "" and lands in slot 2. Channel
                // numbers must run from 1 to the field count, or the indexing throws.
                int channel = int.Parse(channelField.Name.Split(new string[] { "chan", "_raw" }, System.StringSplitOptions.None)[1], CultureInfo.InvariantCulture);
                channels[channel - 1] = channelField;
            }
            IgnoreAllChannels();
        }

        public void SetChannelPWM(BaseActuatorFrame thrusterFrame, bool zeroOutPWM = false)
        {

            if (thrusterFrame == null)
            {
                return;
            }
            // Each thruster is stopped when zeroOutPWM is set. Otherwise Trim minus GetZeroValue()
            // is passed to AddSpin before its value is written.
            foreach (BaseThruster thruster in thrusterFrame.Actuators.Where((a) => a.GetActuatorType() == ActuatorType.Thruster))
            {
                if (thruster != null)
                {
                    if (zeroOutPWM)
                    {
                        thruster.Stop();
                    }
                    else
                    {
                        thruster.AddSpin(thruster.Trim - thruster.GetZeroValue());
                    }
                    SetChannelPWM((BaseInstrument)thruster);
                }
            }

            foreach (BaseFlap flap in thrusterFrame.Actuators.Where((a) => a.GetActuatorType() == ActuatorType.Flap))
            {
                if (flap != null)
                {
                    if (zeroOutPWM)
                    {
                        flap.Stop();
                    }
                    else
                    {
                        flap.AddSpin(flap.Trim - flap.GetZeroValue());
                    }
                    SetChannelPWM((BaseInstrument)flap);
                }
            }
        }

        public void SetChannelPWM(BaseInstrument instrument)
        {
            if (instrument == null)
            {
                return;
            }
            // The instrument's Value is cast to ushort and written to its zero-based channel.
            SetPWM(instrument.ZeroBasedIndex, (ushort)instrument.Value);
        }

        public void SetLightPWM(BlueROVLightInstrument lightInstrument)
        {
            if (lightInstrument == null)
            {
                return;
            }
            if (lightInstrument.InUse)
            {
                SetChannelPWM(lightInstrument);
            }
            else
            {
                SetPWM(lightInstrument.ZeroBasedIndex, IgnoreChannelPWM);
            }
        }

        private void IgnoreAllChannels()
        {
            for (int i = 0; i < channels.Length; i++)
            {
                SetPWM(i, IgnoreChannelPWM);
            }
        }

        /// <summary>
        /// Debug logging happens before the negative-index check, and the log label shows the
        /// channel 1-based. A channel at or beyond the field count throws IndexOutOfRangeException.
        /// </summary>
        private void SetPWM(int channel, ushort pwm)
        {
            if (ROV.DebugMode)
            {
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, pwm, $"Channel {channel + 1} PWM", "Controller output");
            }
            if (channel < 0)
            {
                return;
            }
            // FieldInfo.SetValue changes a boxed copy of the struct. Unboxing that copy back into
            // RcOverride is what keeps the change; without that step the write would be lost.
            var rc = RcOverride as object;
            channels[channel].SetValue(rc, pwm);
            RcOverride = (mavlink_rc_channels_override_t)rc;
        }
    }
}
