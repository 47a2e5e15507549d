/*
 * One-byte payload used for request messages; Length is fixed at 1, and ToByteArray returns that
 * single byte.
 */
namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information
{
    internal class Reach5MiniRequestPayload : IReach5MiniPayload
    {
        private byte payload;

        public byte Length { get { return 1; } }

        public Reach5MiniRequestPayload(byte payload)
        {
            this.payload = payload;
        }

        public Reach5MiniRequestPayload() : this((byte) 0)
        {
        }

        public object Get()
        {
            return this.payload;
        }

        public void Set(object newPayload)
        {
            // Values that aren't a boxed byte are ignored, so passing an int literal such as 3
            // leaves the payload unchanged.
            if (newPayload is byte value)
            {
                this.payload = value;
            }
        }

        public byte[] ToByteArray()
        {
            return new byte[] { this.payload };
        }
    }
}
