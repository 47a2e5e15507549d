/*
 * Builds outgoing Reach Alpha 5 Mini messages for one device. Set messages (velocity, position)
 * carry a 4-byte float payload. Request messages carry a one-byte payload, whose value differs per
 * requested quantity, and a footer naming the packet type. Each footer gets the payload's own
 * Length as its length field and true as its last argument, unlike the false used when the state
 * handler builds footers from received frames. Callers serialise the result with
 * Reach5MiniMessage.ToByteArray.
 */
namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information
{
    internal class Reach5MiniMessageGenerator
    {
        public Reach5MiniMessage CreateVelocityMessage(Reach5MiniFooter.DEVICE_ID device, float velocity)
        {
            // The float is the target value, and its 4 bytes travel in the machine's byte order;
            // the position message below is built the same way.
            var payload = new Reach5MiniTranslatePayload(velocity);
            return new Reach5MiniMessage(new Reach5MiniFooter(Reach5MiniFooter.PACKET_ID.VELOCITY, device, payload.Length, true), payload);
        }

        public Reach5MiniMessage CreatePositionMessage(Reach5MiniFooter.DEVICE_ID device, float angle)
        {
            var payload = new Reach5MiniTranslatePayload(angle);
            return new Reach5MiniMessage(new Reach5MiniFooter(Reach5MiniFooter.PACKET_ID.POSITION, device, payload.Length, true), payload);
        }

        public Reach5MiniMessage CreateRequestPositionMessage(Reach5MiniFooter.DEVICE_ID device)
        {
            // Request payloads are a single byte, so the footer length here is 1.
            var payload = new Reach5MiniRequestPayload((byte) 3);
            return new Reach5MiniMessage(new Reach5MiniFooter(Reach5MiniFooter.PACKET_ID.POSITION, device, payload.Length, true), payload);
        }

        public Reach5MiniMessage CreateRequestVelocityMessage(Reach5MiniFooter.DEVICE_ID device)
        {
            var payload = new Reach5MiniRequestPayload((byte) 2);
            return new Reach5MiniMessage(new Reach5MiniFooter(Reach5MiniFooter.PACKET_ID.VELOCITY, device, payload.Length, true), payload);
        }

        public Reach5MiniMessage CreateRequestVoltageMessage(Reach5MiniFooter.DEVICE_ID device)
        {
            var payload = new Reach5MiniRequestPayload((byte) 102);
            return new Reach5MiniMessage(new Reach5MiniFooter(Reach5MiniFooter.PACKET_ID.VOLTAGE, device, payload.Length, true), payload);
        }

        public Reach5MiniMessage CreateRequestTemperatureMessage(Reach5MiniFooter.DEVICE_ID device)
        {
            var payload = new Reach5MiniRequestPayload((byte) 101);
            return new Reach5MiniMessage(new Reach5MiniFooter(Reach5MiniFooter.PACKET_ID.TEMPERATURE, device, payload.Length, true), payload);
        }

        public Reach5MiniMessage CreateRequestCurrentMessage(Reach5MiniFooter.DEVICE_ID device)
        {
            var payload = new Reach5MiniRequestPayload((byte) 5);
            return new Reach5MiniMessage(new Reach5MiniFooter(Reach5MiniFooter.PACKET_ID.CURRENT, device, payload.Length, true), payload);
        }
    }
}
