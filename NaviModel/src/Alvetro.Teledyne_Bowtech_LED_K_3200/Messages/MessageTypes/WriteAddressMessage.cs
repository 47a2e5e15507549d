namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages.MessageTypes
{
    /// <summary>
    /// Gives the light at address a new address.
    /// </summary>
    public class WriteAddressMessage : RequestMessage
    {
        public WriteAddressMessage(byte address, byte newAddress) : base(address, EMessageType.WriteAddress, newAddress)
        {
        }
    }
}
