namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages.MessageTypes
{
    /// <summary>
    /// The answer to WriteAddress: its one data byte is the address the light now has.
    /// </summary>
    public class ReplyWriteAddressMessage
    {
        public int NewAddress { get; }

        public ReplyWriteAddressMessage(IReplyMessage reply)
        {
            NewAddress = reply.Data[0];
        }
    }
}
