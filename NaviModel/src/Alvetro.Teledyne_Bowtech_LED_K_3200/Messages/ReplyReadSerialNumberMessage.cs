using System.Text;

namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages
{
    /// <summary>
    /// The answer to hi: the light's serial number as ASCII text.
    /// </summary>
    public class ReplyReadSerialNumberMessage
    {
        public string SerialNumber { get; }

        public ReplyReadSerialNumberMessage(IReplyMessage reply)
        {
            SerialNumber = Encoding.ASCII.GetString(reply.Data);
        }
    }
}
