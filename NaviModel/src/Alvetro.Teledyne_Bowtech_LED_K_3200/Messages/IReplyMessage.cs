namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages
{
    /// <summary>
    /// A frame received from a light: the light's address, the command and its data bytes.
    /// </summary>
    public interface IReplyMessage
    {
        byte Address { get; }
        EMessageType Command { get; }
        byte[] Data { get; }
    }
}
