/*
 * Float payload for set messages, serialised with BitConverter into 4 bytes, which matches its
 * fixed Length.
 */
using System;

namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information
{
    internal class Reach5MiniTranslatePayload : IReach5MiniPayload
    {
        private float payload;

        public byte Length { get { return 4; } }

        public Reach5MiniTranslatePayload(float payload)
        {
            this.payload = payload;
        }

        public Reach5MiniTranslatePayload() : this(0f)
        {
        }

        public object Get()
        {
            return this.payload;
        }

        public void Set(object newPayload)
        {
            // Only a boxed float is accepted; a double such as 1.5, or an int, is silently
            // ignored.
            if (newPayload is float value)
            {
                this.payload = value;
            }
        }

        public byte[] ToByteArray()
        {
            return BitConverter.GetBytes(this.payload);
        }
    }
}
