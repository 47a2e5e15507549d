/*
 * Mutable record of progress while finding a message block in incoming bytes. It holds the block
 * itself, flags for the first sync, the second sync, the second sync check and the complete block,
 * and the two sync positions.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSMessageBlock
    {
        public byte[]? Block { get; set; }

        public bool FirstSyncLocated { get; set; }

        public bool SecondSyncLocated { get; set; }
        public bool SecondSyncChecked { get; set; }

        public bool FullBlockLocated { get; set; }

        public int IndexOfFirstSyncInBlock { get; set; }

        public int IndexOfSecondSyncInBlock { get; set; }

        
    }
}
