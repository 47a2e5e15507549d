/*
 * Reads a message header from a MessageInterpreter, taking its three fields in a fixed order:
 * type, then size, then id.
 */
namespace NaviModel
{
        public class MessageHeader : IReadable
        {
            public int type;
            public uint size;
            public ushort id;
            public void read(MessageInterpreter c)
            {
                c.getInt(ref type);
                c.getUInt(ref size);
                c.getUShort(ref id);
            }
        }
}
