namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages
{
    /// <summary>
    /// Command bytes of the light link. The values are the program's own (no file shows the
    /// light's command set); they follow the Bowtech command range the Seatronics link uses.
    /// A light answers hi with hi and its serial number, and WriteAddress with ReplyWriteAddress
    /// and its new address; WriteLightLevel has no answer.
    /// </summary>
    public enum EMessageType : byte
    {
        WriteAddress = 0x27,
        WriteLightLevel = 0x28,
        hi = 0x38,
        ReplyWriteAddress = 0xA7,
    }
}
