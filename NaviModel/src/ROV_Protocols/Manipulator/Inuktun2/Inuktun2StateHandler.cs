/*
 * Buffers incoming Inuktun2 bytes in a circular buffer and extracts packets in three steps. It
 * drops bytes up to a 0xAA start byte, reads the header once eight bytes are present, then reads
 * the payload and two checksum bytes once the header's Length is present. A packet whose checksum
 * matches is decoded by interface and subcomponent into temperature, humidity, voltage or current
 * fields of the shared ROVStatus. Nothing is removed from the buffer while waiting for more bytes,
 * so a partial packet stays in place for the next call.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2 {

    using Alvetro.Common.MGeometry;
    using NaviModel.ROV_Protocols.Manipulator.Inuktun2.HeaderInformation;
    using NaviModel.ROV_Protocols.ROV_Information;
    using System;
    using System.Linq;

    internal class Inuktun2StateHandler {
        private readonly CircularBufferAdvanced<byte> buffer;
        private readonly ROVStatus status;
        private Inuktun2Header header;

        /// <summary>
        /// Header Length counts the whole packet: start byte, seven header bytes, payload and
        /// checksum.
        /// </summary>
        private const byte FULL_HEADER_SIZE = 8;
        private const byte CHECKSUM_SIZE = 2;
        private const byte SYNC_BYTE = 0xAA;
        /// <summary>
        /// These are the header bytes after the start byte, as read by
        /// Inuktun2Header.FromByteArray.
        /// </summary>
        private const byte HEADER_SIZE = 7;

        public Inuktun2StateHandler(ROVStatus status, int bufferSize) {
            this.status = status;
            this.buffer = new CircularBufferAdvanced<byte>(bufferSize);
        }

        public Inuktun2PackageParser.PARSE_STATE HandleState(Inuktun2PackageParser.PARSE_STATE state) {
            switch (state) {
                case Inuktun2PackageParser.PARSE_STATE.UNSYNCED:
                    return HandleUnsynced();
                case Inuktun2PackageParser.PARSE_STATE.HEADER:
                    return HandleHeader();
                case Inuktun2PackageParser.PARSE_STATE.PAYLOAD:
                    return HandlePayload();
                default:
                    // COMPLETE and ERROR land here, so a parse resumed after ERROR starts again by
                    // looking for the start byte.
                    return Inuktun2PackageParser.PARSE_STATE.UNSYNCED;
            }
        }

        private Inuktun2PackageParser.PARSE_STATE HandleUnsynced() {
            if (LocateSyncByte()) {
                return Inuktun2PackageParser.PARSE_STATE.HEADER;
            }
            return Inuktun2PackageParser.PARSE_STATE.ERROR;
        }

        private Inuktun2PackageParser.PARSE_STATE HandleHeader() {
            if (this.buffer.ElementsInBuffer() >= Inuktun2StateHandler.FULL_HEADER_SIZE) {
                // Starting at offset 1 skips the start byte.
                this.header = Inuktun2Header.FromByteArray(this.buffer.Slice(1, Inuktun2StateHandler.HEADER_SIZE));
                // A Length below 10 cannot hold header and checksum, so only the start byte is
                // dropped and the search for the next 0xAA goes on.
                if (this.header.Length < Inuktun2StateHandler.FULL_HEADER_SIZE + Inuktun2StateHandler.CHECKSUM_SIZE) {
                    this.buffer.PopFront();
                    return Inuktun2PackageParser.PARSE_STATE.UNSYNCED;
                }
                return Inuktun2PackageParser.PARSE_STATE.PAYLOAD;
            }
            return Inuktun2PackageParser.PARSE_STATE.ERROR;
        }

        private Inuktun2PackageParser.PARSE_STATE HandlePayload() {
            // Waits until the whole packet, as counted by Length, is buffered.
            if (this.buffer.ElementsInBuffer() >= this.header.Length) {
                // Example: Length 14 gives a payload of 14 - 8 - 2 = 4 bytes at offset 8 and the
                // checksum at offsets 12 and 13.
                int payloadLen = this.header.Length - Inuktun2StateHandler.FULL_HEADER_SIZE - Inuktun2StateHandler.CHECKSUM_SIZE;
                byte[] payload = this.buffer.Slice(Inuktun2StateHandler.FULL_HEADER_SIZE, payloadLen);
                byte[] checksum = this.buffer.Slice(Inuktun2StateHandler.FULL_HEADER_SIZE + payloadLen, Inuktun2StateHandler.CHECKSUM_SIZE);
                Inuktun2PackageParser.PARSE_STATE resultState;

                byte[] calculatedChecksum = Utility.Inuktun2CRC(this.header, payload);
                if (calculatedChecksum.SequenceEqual(checksum)) 
                {
                    this.ProcessPayload(this.header, payload);
                    resultState = Inuktun2PackageParser.PARSE_STATE.COMPLETE;
                }
                else {
                    // A bad checksum still discards the whole packet below, not just the start
                    // byte.
                    resultState = Inuktun2PackageParser.PARSE_STATE.UNSYNCED;
                }
                this.buffer.PopFrontMultiple((int)this.header.Length);
                return resultState;
            }

            return Inuktun2PackageParser.PARSE_STATE.ERROR;
        }

        /// <summary>
        /// Pops bytes until 0xAA is at the front; an emptied buffer returns false, which
        /// HandleUnsynced turns into ERROR.
        /// </summary>
        private bool LocateSyncByte() {
            while (!buffer.IsEmpty) {
                if (buffer.Front() == Inuktun2StateHandler.SYNC_BYTE) {
                    return true;
                }
                buffer.PopFront();
            }
            return false;
        }

        private void ProcessPayload(Inuktun2Header header, byte[] payload) {
            // This is to discard messages where 'interpolatorInformation.cpp' tries to read out of bounds.
            if(payload.Length % 4 != 0) { return; }

            // Interfaces other than the two known ones are ignored.
            switch ((Inuktun2Header.INTERFACE)header.Interface) {
                
                case Inuktun2Header.INTERFACE.ENVIRONMENTAL_PARAMETER:
                    ProcessEnvironmentalParameterPayload(header, payload);
                    break;
                case Inuktun2Header.INTERFACE.AMPLITUDE_CONTROL:
                    ProcessAmplitudeControlPayload(header, payload);
                    break;
            }
        }

        private void ProcessEnvironmentalParameterPayload(Inuktun2Header header, byte[] payload) {
            // Needs 12 bytes: three big-endian floats at offsets 0, 4 and 8. Subcomponents other
            // than gripper (0) and wrist (1) are ignored.
            if (payload.Length < 12) { return; }
            switch ((Inuktun2Header.SUBCOMPONENT)header.Subcomponent) {
                case Inuktun2Header.SUBCOMPONENT.GRIPPER:
                    try
                    {
                        this.status.GripperTemperature = GetCorrectEndianFloat(payload, 0);
                        this.status.GripperHumidity = GetCorrectEndianFloat(payload, 4);
                        this.status.GripperVoltage = GetCorrectEndianFloat(payload, 8);
                    }
                    catch (Exception) { }
                    break;

                case Inuktun2Header.SUBCOMPONENT.WRIST:
                    try
                    {
                        this.status.WristTemperature = GetCorrectEndianFloat(payload, 0);
                        this.status.WristHumidity = GetCorrectEndianFloat(payload, 4);
                        this.status.WristVoltage = GetCorrectEndianFloat(payload, 8);
                    }
                    catch (Exception) { }
                    break;
            }
        }

        private void ProcessAmplitudeControlPayload(Inuktun2Header header, byte[] payload) {
            // Only the first four bytes, one float, are read as the current.
            if (payload.Length < 4) { return; }
            switch ((Inuktun2Header.SUBCOMPONENT)header.Subcomponent) {
                case Inuktun2Header.SUBCOMPONENT.GRIPPER:
                    try
                    {
                        this.status.GripperCurrent = GetCorrectEndianFloat(payload, 0);
                    }
                    catch (Exception) { }
                    break;

                case Inuktun2Header.SUBCOMPONENT.WRIST:
                    try
                    {
                        this.status.WristCurrent = GetCorrectEndianFloat(payload, 0);
                    }
                    catch (Exception) { }
                    break;
            }
        }

        /// <summary>
        /// Gets the correct endian 'float' from a byte array. Uses startIndex in accordance to BitConverter.ToSingle().
        /// </summary>
        internal static float GetCorrectEndianFloat(byte[] data, int startIndex) {
            // On a little-endian host the four bytes are copied and reversed, so the data is read
            // as big-endian; for example, 3F 80 00 00 gives 1.0.
            if (BitConverter.IsLittleEndian)
            {
                byte[] temp = new byte[4];
                Buffer.BlockCopy(data, startIndex, temp, 0, 4);
                Array.Reverse(temp);
                
                return BitConverter.ToSingle(temp, 0);
            }
            return BitConverter.ToSingle(data, startIndex);
        }

        /// <summary>
        /// Only appends; bytes are parsed on the following HandleState calls.
        /// </summary>
        public void PopulateBuffer(byte[] data) {
            buffer.PushBackMultiple(data);
        }
    }
}
