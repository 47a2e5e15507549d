/*
 * Drives one Bowtech LED light that shares a BowtechProtocol, and its port, with other lights and
 * is told apart from them by its address. Level changes are clamped to 0–100 and sent at once as a
 * write-level message, unless the light is disabled. An address change takes two steps:
 * ChangeAddress sends the request and records the wanted address, and the protocol's reply event
 * commits it. The constructor subscribes to that event and Dispose unsubscribes, so each light
 * should be disposed when it is dropped.
 */
using Alvetro.Teledyne_Bowtech_LED_K_3200.Messages;
using Alvetro.Teledyne_Bowtech_LED_K_3200.Messages.MessageTypes;
using Alvetro.Teledyne_Bowtech_LED_K_3200.Protocol;
using System;

namespace NaviModel.ROV_Protocols.Lights
{
    internal class BowTechLight : ILight, IDisposable, IEquatable<BowTechLight>
    {
        public string Port
        {
            get { return this.protocol.Port; }
        }
        public bool LightEnabled { get; private set; }
        public int LightLevel { get; private set; }
        public int Address { get; private set; }

        private readonly BowtechProtocol protocol;

        /// <summary>
        /// Address requested by ChangeAddress and not yet confirmed by a reply; null when no change
        /// is outstanding.
        /// </summary>
        private int? pendingAddress;

        /// <summary>
        /// Step in percent used by Increment and Decrement; e.g. at 95, incrementing asks for 105,
        /// which AdjustLightLevel clamps to 100, and at 5, decrementing asks for -5, which becomes
        /// 0.
        /// </summary>
        private const int IncrementStep = 10;
        
        public BowTechLight(BowTechLightSetting bowTechLight)
        {
            LightEnabled = true;
            Address = bowTechLight.Address;

            this.protocol = bowTechLight.BowtechProtocol;

            this.protocol.OnMessageReceived += Protocol_OnMessageReceived;
        }

        public void ChangeAddress(int newAddress)
        {
            if (newAddress == Address)
            {
                return;
            }

            // Address keeps its old value until the matching reply arrives, so level messages sent
            // in the meantime still go to the old address.
            this.pendingAddress = newAddress;
            var msg = new WriteAddressMessage((byte) this.Address, (byte) newAddress);
            this.protocol.Send(msg);
        }

        private void Protocol_OnMessageReceived(IReplyMessage replyMessage)
        {
            // The command is matched to EMessageType by its string form; replies whose string
            // doesn't parse are ignored.
            if (!Enum.TryParse(replyMessage.Command.ToString(), out EMessageType command))
            {
                return;
            }

            if (command == EMessageType.ReplyWriteAddress)
            {
                var message = new ReplyWriteAddressMessage(replyMessage);
                // Every light on the same protocol receives this reply, so a light only updates its
                // address when it asked for that address itself.
                if (this.pendingAddress.HasValue && this.pendingAddress.Value == message.NewAddress)
                {
                    this.Address = message.NewAddress;
                    this.pendingAddress = null;
                }
            }
        }

        private void CreateAndSendMessage()
        {
            // While disabled, LightLevel still changes but nothing is sent, and Enable does not
            // resend the stored level.
            if (!LightEnabled)
            {
                return;
            }
            
            var message = new WriteLightLevelMessage((byte) Address, (byte) LightLevel);
            
            this.protocol.Send(message);
        }

        public bool Equals(BowTechLight other)
        {
            if (other == null)
            {
                return false;
            }

            // Two lights are equal when they have the same address on the same port.
            if (other.Address != this.Address)
            {
                return false;
            }

            if (other.protocol.Port != this.protocol.Port)
            {
                return false;
            }

            return true;
        }

        public void AdjustLightLevel(int lightLevel)
        {
            LightLevel = Utility.Clamp(lightLevel, 0, 100);

            CreateAndSendMessage();
        }

        public void DecrementLightLevel()
        {
            var newLightLevel = LightLevel - IncrementStep;
            AdjustLightLevel(newLightLevel);
        }

        public void IncrementLightLevel()
        {
            var newLightLevel = LightLevel + IncrementStep;
            AdjustLightLevel(newLightLevel);
        }

        public void TurnOff()
        {
            LightLevel = 0;

            CreateAndSendMessage();
        }

        public void TurnOn()
        {
            LightLevel = 100;

            CreateAndSendMessage();
        }

        public void Disable()
        {
            // Turn off before clearing the flag, because CreateAndSendMessage sends nothing once
            // LightEnabled is false; in the other order the off message would never go out.
            TurnOff();

            LightEnabled = false;
        }

        public void Enable()
        {
            LightEnabled = true;
        }

        public void Dispose()
        {
            // Detaches from the shared protocol so it stops calling this light's reply handler.
            protocol.OnMessageReceived -= Protocol_OnMessageReceived;
        }
    }
}
