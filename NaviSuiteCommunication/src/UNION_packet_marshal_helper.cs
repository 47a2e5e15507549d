/*
 * Overlays a packet structure and a 640-byte raw array at the same address, so a packet can be
 * read as bytes and bytes can be written as a packet. Both getters return a fresh 640-byte copy;
 * the setters differ in how they write.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace NaviSuiteCommunication
{
    /* ------------------------------------------------------------------- */
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public unsafe struct UNION_packet_marshal_helper
    {
        [FieldOffset(0)]
        public HK2_PACKET                            packet;

        [FieldOffset(0)]
        public fixed byte                            marshalled[640];

        public byte[]                          bytes
        {
            get
            {
                fixed (byte *ptr = marshalled) {
                    return MarshalUtils.BufferToArray(ptr, 640);
                }

            }

            set
            {
                // Marshals the array into packet through PtrToStructure, so field marshalling
                // rules apply, and value must hold at least the packet's marshalled size.
                MarshalUtils.BytesToStruct(value, ref packet);
            }
        }


        public byte[]                          bytes_copy
        {
            get
            {
                fixed (byte *ptr = marshalled) {
                    return MarshalUtils.BufferToArray(ptr, 640);
                }
            }

            set
            {
                fixed (byte *ptr = marshalled) {
                    // Copies raw bytes straight into the overlay, no more than 640 and no more
                    // than value's length; any bytes past that keep their old contents.
                    MarshalUtils.ArrayToBuffer(value, ptr, 640);
                }

            }
        }

    }

}
