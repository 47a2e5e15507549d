namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages.MessageTypes
{
    /// <summary>
    /// Sets the light at address to level percent (0..100).
    /// </summary>
    public class WriteLightLevelMessage : RequestMessage
    {
        public WriteLightLevelMessage(byte address, byte level) : base(address, EMessageType.WriteLightLevel, level)
        {
        }
    }
}
