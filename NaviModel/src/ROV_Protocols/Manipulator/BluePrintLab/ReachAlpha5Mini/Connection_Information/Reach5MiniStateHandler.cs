/*
 * Decodes Reach Alpha 5 Mini frames from a circular byte buffer and writes their values into
 * ROVStatus. A frame ends at a 0x00 terminator. UNSYNCED finds the terminator, SYNCED COBS-decodes
 * the bytes up to it and checks the trailing CRC8, FOOTER reads and validates the packet, device
 * and length bytes, and PAYLOAD stores the value. Fields set by one state (distanceToTerminator,
 * decodedPackage, packageLength, footer) are read by the next, so the states must run in that
 * order, as the parser drives them.
 */
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.ROV_Information;
using Alvetro.Utils.Codecs;
using NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information;
using System;

namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Connection_Information
{
    internal class Reach5MiniStateHandler
    {
        private const byte TERMINATOR_BYTE = 0x00;
        /// <summary>
        /// Holds received bytes across Parse calls, so a frame split over several serial reads is
        /// decoded once its terminator arrives.
        /// </summary>
        private readonly CircularBufferAdvanced<byte> buffer;
        private readonly ROVStatus status;

        private Reach5MiniFooter footer;
        private byte[] decodedPackage;
        private int packageLength;
        /// <summary>
        /// Count of bytes from the buffer front through the terminator, inclusive; for a, b, c,
        /// 0x00 it is 4.
        /// </summary>
        private int distanceToTerminator;

        public Reach5MiniStateHandler(ROVStatus status, int bufferSize)
        {
            this.status = status;
            this.buffer = new CircularBufferAdvanced<byte>(bufferSize);
        }

        public Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE HandleState(Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE state)
        {
            switch (state)
            {
                case Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.UNSYNCED:
                    return this.HandleUnsynced();
                case Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.SYNCED:
                    return this.HandleSynced();
                case Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.FOOTER:
                    return this.HandleFooter();
                case Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.PAYLOAD:
                    return this.HandlePayload();
                default:
                    // COMPLETE and ERROR land here, but the parser resets them to UNSYNCED before
                    // calling again.
                    return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.ERROR;
            }
        }

        private Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE HandleUnsynced()
        {
            if (this.TerminationByteLocated())
            {
                return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.SYNCED;
            }
            return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.ERROR;
        }

        private Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE HandleSynced()
        {
            // The slice includes the terminator byte itself, since distanceToTerminator counts it.
            byte[] bufferSlice = this.buffer.Slice(this.distanceToTerminator);
            this.decodedPackage = COBS.Decode(bufferSlice);

            if (this.decodedPackage == null || this.decodedPackage.Length < 4)
            {
                // Invalid frames are still popped, so the next search starts after this terminator
                // instead of finding it again.
                this.buffer.PopFrontMultiple(this.distanceToTerminator);
                return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.ERROR;
            }

            this.packageLength = this.decodedPackage.Length;

            // The decoded layout ends with the packet, device and length bytes, then a CRC8 over
            // every earlier byte.
            byte crc = this.decodedPackage[this.packageLength - 1];
            bool valid = (Utility.ComputeCRC8(Utility.SubArray(this.decodedPackage, 0, this.packageLength - 1)) == crc);

            // The frame is consumed whether or not the CRC matches; a bad frame is dropped, not
            // retried.
            this.buffer.PopFrontMultiple(this.distanceToTerminator);

            if (!valid)
            {
                return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.ERROR;
            }

            return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.FOOTER;
        }

        private Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE HandleFooter()
        {
            byte payloadLength = this.decodedPackage[this.packageLength - 2];
            byte device = this.decodedPackage[this.packageLength - 3];
            byte packet = this.decodedPackage[this.packageLength - 4];

            // The length byte counts the whole decoded package (payload plus the 4 footer and CRC
            // bytes), so it may be neither below 4 nor above the decoded length.
            if (payloadLength < Reach5MiniFooter.FOOTER_LENGTH || payloadLength > this.packageLength)
            {
                return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.ERROR;
            }

            if (!Reach5MiniFooter.LegalPacket(packet))
            {
                return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.ERROR;
            }

            if (!Reach5MiniFooter.LegalDevice(device))
            {
                return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.ERROR;
            }

            this.footer = new Reach5MiniFooter((Reach5MiniFooter.PACKET_ID) packet, (Reach5MiniFooter.DEVICE_ID) device, payloadLength, false);
            return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.PAYLOAD;
        }

        private Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE HandlePayload()
        {
            // Copies the first PayloadLength bytes of the decoded package.
            var payload = Utility.SubArray(this.decodedPackage, 0, this.footer.PayloadLength);
            this.ProcessPayload(payload);
            return Reach5MiniPackageParser.REACH_5_MINI_PARSE_STATE.COMPLETE;
        }

        /// <summary>
        /// Scans forward with the buffer's cursor to find the distance to the first 0x00. Front
        /// reads the byte at the cursor, and MoveFront advances it and returns false at the end. It
        /// then moves the cursor back by the same count, so the buffer is unchanged unless an empty
        /// frame is popped. Returns false when no terminator is buffered yet, which leaves partial
        /// data for the next call.
        /// </summary>
        private bool TerminationByteLocated()
        {
            if (this.buffer.IsEmpty)
            {
                return false;
            }

            this.distanceToTerminator = 0;
            while (true)
            {
                if (this.buffer.Front() == TERMINATOR_BYTE)
                {
                    // Reset iterator
                    this.buffer.MoveBack(this.distanceToTerminator);

                    this.distanceToTerminator++;
                    // A terminator at the very front (distance 1) is an empty frame. It returns
                    // false and is popped, so the parser can move past it.
                    if (this.distanceToTerminator >= 2)
                    {
                        return true;
                    }
                    // After the lone terminator is popped, the handler reports ERROR, so the
                    // current Parse call ends and any frames behind it wait for the next data.
                    this.buffer.PopFrontMultiple(this.distanceToTerminator);
                    return false;
                }
                if (!this.buffer.MoveFront())
                {
                    break;
                }
                this.distanceToTerminator++;
            }

            // Reset iterator
            this.buffer.MoveBack(this.distanceToTerminator);
            return false;
        }

        private void ProcessPayload(byte[] payload)
        {
            if (payload.Length < 4)
            {
                return;
            }

            // The first four bytes are read as a float in the machine's byte order; shorter
            // payloads were skipped above.
            float value = BitConverter.ToSingle(payload, 0);

            // Each packet type writes to its own per-device collection in the shared status,
            // indexed by the footer's device ID, so a later frame for the same device and type
            // overwrites the earlier value; other packet IDs store nothing.
            switch (this.footer.PacketID)
            {
                case Reach5MiniFooter.PACKET_ID.CURRENT:
                    this.status.DeviceCurrents[this.footer.DeviceID] = value;
                    break;
                case Reach5MiniFooter.PACKET_ID.POSITION:
                    this.status.DevicePositions[this.footer.DeviceID] = value;
                    break;
                case Reach5MiniFooter.PACKET_ID.TEMPERATURE:
                    this.status.DeviceTemperatures[this.footer.DeviceID] = value;
                    break;
                case Reach5MiniFooter.PACKET_ID.VELOCITY:
                    this.status.DeviceVelocities[this.footer.DeviceID] = value;
                    break;
                case Reach5MiniFooter.PACKET_ID.VOLTAGE:
                    this.status.DeviceVoltages[this.footer.DeviceID] = value;
                    break;
            }
        }

        public void PopulateBuffer(byte[] data)
        {
            // Only appends; the buffer's capacity comes from the parser's bufferSize, which is 200
            // by default.
            this.buffer.PushBackMultiple(data);
        }
    }
}
