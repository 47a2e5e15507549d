/*
 * Turns raw response bytes from the vehicle into messages by two independent paths. TryParse
 * appends bytes to a static queue, slides past bytes until a 0xF0 0x0F header appears, waits until
 * header, payload and checksum are all queued, then decodes a thruster or LED response chosen by
 * the device-type byte. TryGetFullMessageBlock instead scans arrays: GetMessageBlock finds the
 * sync pair and cuts a block sized from its length byte, and HandleMessageBlock keeps an
 * unfinished tail in the static receiveBuffer to prepend to the next call's data. Both paths keep
 * their state in static fields, so every caller shares one stream.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    static class MSSParser
    {
        /// <summary>
        /// Holds bytes left over between TryParse calls until a whole message has arrived.
        /// </summary>
        private static readonly ConcurrentQueue<byte> buffer = new ConcurrentQueue<byte>();
        private const int MSSChecksumSize = 4;
        /// <summary>
        /// Tail carried from the last TryGetFullMessageBlock call, starting at an unfinished sync;
        /// null when nothing is carried.
        /// </summary>
        private static byte[] receiveBuffer;

        public static bool TryParse(byte[] incomingData, out IMSSPackage mssPackage)
        {
            mssPackage = null;

            try
            {
                buffer.EnqueueRange(incomingData);
                // Needs strictly more bytes than a header so the header can be read; the header
                // bytes are removed explicitly further down with DequeueRange.
                while (buffer.Count > Marshal.SizeOf(typeof(MSSResponseHeader)))
                {
                    MSSResponseHeader header = Utility.Convert.ByteArrayToStructure<MSSResponseHeader>(buffer);

                    // On a sync mismatch only one byte is dropped, so the parser resynchronizes
                    // one byte at a time.
                    if ((header.Sync1 != 0xf0) || (header.Sync2 != 0x0f))
                    {
                        buffer.TryDequeue(out _);
                        continue;
                    }

                    // A header announcing no payload is discarded whole and scanning continues.
                    if (header.Length <= 0)
                    {
                        buffer.DequeueRange(Marshal.SizeOf(typeof(MSSResponseHeader)));
                        continue;
                    }


                    // Returns false while the message is incomplete, leaving the queued bytes for
                    // the next call; with Length 10 it waits for header size + 10 + 4 bytes.
                    if (buffer.Count < Marshal.SizeOf(typeof(MSSResponseHeader)) + header.Length + MSSChecksumSize)
                    {
                        return false;
                    }


                    //Dequeue header
                    buffer.DequeueRange(Marshal.SizeOf(typeof(MSSResponseHeader)));

                    // The first payload byte is the device type and is counted inside Length,
                    // which is why the default case skips Length - 1.
                    if (!buffer.TryDequeue(out byte deviceType))
                    {
                        return false;
                    }

                    DeviceType dType = (DeviceType)deviceType;
                    IMSSHeader mssHeader = new MSSHeader(header.NetworkId, header.Flags, header.CSRAddress, header.Length);

                    bool messageParsed = false;

                    // For known devices the amount removed is the response struct size, not
                    // header.Length.
                    switch (dType)
                    {
                        case DeviceType.Thruster:
                            {
                                MSSThrusterResponse p = Utility.Convert.ByteArrayToStructure<MSSThrusterResponse>(buffer);
                                mssPackage = new MSSPackage(mssHeader, new MSSResponseThrusterStandard(p));

                                //Dequeue payload
                                buffer.DequeueRange(Marshal.SizeOf(typeof(MSSThrusterResponse)));

                                messageParsed = true;
                                break;
                            }
                        case DeviceType.LED:
                            {
                                MSSLEDResponse p = Utility.Convert.ByteArrayToStructure<MSSLEDResponse>(buffer);
                                mssPackage = new MSSPackage(mssHeader, new MSSResponseLEDStandard(p));

                                //Dequeue payload
                                buffer.DequeueRange(Marshal.SizeOf(typeof(MSSLEDResponse)));

                                messageParsed = true;
                                break;
                            }
                        default:
                            {
                                // Unknown device types are skipped by discarding the rest of the
                                // payload, and the result is false.
                                buffer.DequeueRange((int)header.Length - 1);

                                messageParsed = false;
                                break;
                            }
                    }

                    //Dequeue checksum
                    buffer.DequeueRange(MSSChecksumSize);

                    // At most one message is handled per call; any further complete messages stay
                    // queued.
                    return messageParsed;
                }

                return false;
            }
            catch (Exception)
            {
                // Any exception yields false; bytes not yet dequeued remain in the queue.
                return false;
            }
        }

        public static bool TryGetFullMessageBlock(byte[] incomingData, out byte[] fullMessageBlock)
        {
            if (receiveBuffer == null)
            {
                return HandleMessageBlock(incomingData, out fullMessageBlock);
            }

            // The carried tail goes first so a message split across two reads is rejoined in
            // order.
            byte[] messageBytes = new byte[receiveBuffer.Length + incomingData.Length];
            Buffer.BlockCopy(receiveBuffer, 0, messageBytes, 0, receiveBuffer.Length);
            Buffer.BlockCopy(incomingData, 0, messageBytes, receiveBuffer.Length, incomingData.Length);

            return HandleMessageBlock(messageBytes, out fullMessageBlock);
        }

        //MSS Firmware does not work with Queues of incoming data.  Had to force the data into the correct format
        public static bool TryGetFullMessageBlock(byte[] incomingData, ConcurrentQueue<byte[]> incomingMessageQueue)
        {
            return false;
        }

        /// <summary>
        /// Stops at the first step that fails, so the flags on the returned block show how far
        /// matching got.
        /// </summary>
        public static MSSMessageBlock GetMessageBlock(int startIndex, byte[] buffer)
        {
            MSSMessageBlock messageBlock = new MSSMessageBlock();

            if (!FirstSyncLocated(startIndex, buffer, ref messageBlock))
            {
                return messageBlock;
            }

            if (!SecondSyncLocated(buffer, ref messageBlock))
            {
                return messageBlock;
            }

            FullMessageBlockLocated(buffer, ref messageBlock);

            return messageBlock;
        }

        /// <summary>
        /// Repeats GetMessageBlock until no full block remains; only the last full block found is
        /// returned, earlier ones in the same buffer are overwritten.
        /// </summary>
        private static bool HandleMessageBlock(byte[] buffer, out byte[] fullMessageBlock)
        {
            bool keepChecking = true;
            bool packageFound = false;

            int lastIndex = 0;

            fullMessageBlock = null;

            while (keepChecking)
            {
                MSSMessageBlock messageBlock = GetMessageBlock(lastIndex, buffer);

                //Full block exists
                if (messageBlock.FullBlockLocated)
                {
                    // The block starts right after the second sync, so this index is the first
                    // byte after the block.
                    lastIndex = messageBlock.IndexOfSecondSyncInBlock + 1 + messageBlock.Block.Length;
                    fullMessageBlock = messageBlock.Block;
                    packageFound = true;
                }
                //Partial block exists that is not finished
                else if (messageBlock.FirstSyncLocated)
                {
                    //Something went wrong and the second sync byte is wrong
                    int receiveBufferStartIndex = messageBlock.IndexOfFirstSyncInBlock;
                    // If the byte after 0xF0 was present but not 0x0F, the saved tail starts one
                    // byte later so that 0xF0 is not matched again; otherwise the tail keeps the
                    // 0xF0.
                    if (messageBlock.SecondSyncChecked)
                    {
                        receiveBufferStartIndex += messageBlock.SecondSyncLocated ? 0 : 1;
                    }
                    int receiveBufferLength = buffer.Length - receiveBufferStartIndex;
                    receiveBuffer = new byte[receiveBufferLength];
                    Buffer.BlockCopy(buffer, receiveBufferStartIndex, receiveBuffer, 0, receiveBufferLength);

                    keepChecking = false;
                }
                //No first sync exists and no data to save
                else
                {
                    // Without another 0xF0 the remaining bytes are dropped, even when a full block
                    // was found earlier in this buffer.
                    receiveBuffer = null;
                    keepChecking = false;
                }
            }
            return packageFound;
        }

        /// <summary>
        /// Linear scan from startIndex; only the first 0xF0 is recorded.
        /// </summary>
        private static bool FirstSyncLocated(int startIndex, byte[] buffer, ref MSSMessageBlock messageBlock)
        {
            for (int i = startIndex; i < buffer.Length; i++)
            {
                if (buffer[i] == 0xF0)
                {
                    messageBlock.FirstSyncLocated = true;
                    messageBlock.IndexOfFirstSyncInBlock = i;
                    return true;
                }
            }
            return false;
        }

        private static bool SecondSyncLocated(byte[] buffer, ref MSSMessageBlock messageBlock) 
        {
            //Message doesn't have enough to hold the second sync yet
            if (buffer.Length <= messageBlock.IndexOfFirstSyncInBlock + 1)
            {
                // SecondSyncChecked stays false here, telling HandleMessageBlock to keep the 0xF0
                // for the next call.
                return false;
            }

            messageBlock.SecondSyncChecked = true;

            if (buffer[messageBlock.IndexOfFirstSyncInBlock + 1] == 0x0F)
            {
                messageBlock.SecondSyncLocated = true;
                messageBlock.IndexOfSecondSyncInBlock = messageBlock.IndexOfFirstSyncInBlock + 1;
                return true;
            }
            return false;
        }

        //The position of 0xF0 and 0x0F are found.  Stop and package the message or recycle the buffer if the message is not full yet.
        private static bool FullMessageBlockLocated(byte[] buffer, ref MSSMessageBlock messageBlock)
        {
            // The block begins after the sync pair and excludes both sync bytes.
            int lastIndex = messageBlock.IndexOfSecondSyncInBlock + 1;

            //Position of length is in the message, but not populated yet
            if (buffer.Length <= lastIndex + 3)
            {
                return false;
            }

            // The length byte sits four bytes into the block; a length byte of 0x0A gives a
            // 22-byte block.
            int fullMessageBlockLength = buffer[lastIndex + 3] + 12;

            //No full message block exists
            if (buffer.Length - lastIndex < fullMessageBlockLength)
            {
                return false;
            }

            byte[] fullMessageBlock = new byte[fullMessageBlockLength];
            Buffer.BlockCopy(buffer, lastIndex, fullMessageBlock, 0, fullMessageBlockLength);

            messageBlock.FullBlockLocated = true;
            messageBlock.Block = fullMessageBlock;
            return true;
        }
    }
}
