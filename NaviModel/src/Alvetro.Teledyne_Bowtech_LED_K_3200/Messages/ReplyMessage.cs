namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages
{
    /// <summary>
    /// A received frame as the protocol parsed it.
    /// </summary>
    public class ReplyMessage : IReplyMessage
    {
        public byte Address { get; }
        public EMessageType Command { get; }
        public byte[] Data { get; }

        public ReplyMessage(byte address, EMessageType command, byte[] data)
        {
            Address = address;
            Command = command;
            Data = data;
        }
    }
}
