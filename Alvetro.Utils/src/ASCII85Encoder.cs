/*
 * Encodes bytes written to it as base-85 text and passes the text to the wrapped stream. Write
 * packs input into 4-byte big-endian blocks kept in currentBlock and blockBytes. It turns each
 * full block into five characters through createBuffer, or into a single 'z' when all four bytes
 * are zero. The text is written out before Write returns, and a partial block carries over to the
 * next call. Close encodes any 1 to 3 leftover bytes and appends "~>", so it has to follow the
 * last Write.
 */
using System;
using System.IO;

namespace Alvetro.Utils {
    public class ASCII85Encoder : encodeStream {
        private byte[] outputBuffer = new byte[65536];

        long bytesWritten;
        bool isClosed;

        uint currentBlock;
        int blockBytes;

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }

        public override void Flush() {
            throw new NotImplementedException();
        }
        public override long Length {
            get { return bytesWritten; }
        }
        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotImplementedException();
        }
        public override void SetLength(long value) {
            throw new NotImplementedException();
        }
        public override long Position {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public ASCII85Encoder(Stream outputStream)
            : base(outputStream) {
        }

        public override int Read(byte[] buffer, int offset, int count) {
            throw new NotImplementedException();
        }

        public override void Close() {
            if (isClosed) return;
            
            // Starts at 0 because Write always empties outputBuffer before it returns.
            int bufferIndex = 0;
            if (blockBytes != 0) {
                // A partial block is padded with zero bytes at the low end, and only blockBytes +
                // 1 of its five digits are kept; for one leftover byte 0x41 the block becomes
                // 0x41000000 and the first two characters are written.
                currentBlock <<= (4 - blockBytes) * 8;
                createBuffer(bufferIndex);
                bufferIndex += blockBytes + 1;
            }
            outputBuffer[bufferIndex++] = (byte)'~';
            outputBuffer[bufferIndex++] = (byte)'>';

            output.Write(outputBuffer, 0, bufferIndex);
            bytesWritten += bufferIndex;
            isClosed = true;
        }

        /// <summary>
        /// Writes the block as five base-85 digits, most significant first at outputBuffer[i], each
        /// offset by 33 so digit 0 is '!'; block value 1 gives four '!' followed by a double quote.
        /// currentBlock is divided down in the process.
        /// </summary>
        private void createBuffer(int i) {
            outputBuffer[i + 4] = (byte)(33 + currentBlock % 85);
            currentBlock /= 85;
            outputBuffer[i + 3] = (byte)(33 + currentBlock % 85);
            currentBlock /= 85;
            outputBuffer[i + 2] = (byte)(33 + currentBlock % 85);
            currentBlock /= 85;
            outputBuffer[i + 1] = (byte)(33 + currentBlock % 85);
            currentBlock /= 85;
            outputBuffer[i] = (byte)(33 + currentBlock % 85);
        }

        public override void Write(byte[] buffer, int offset, int count) {
            int bufferIndex = 0;
            while (count > 0) {
                currentBlock <<= 8;
                currentBlock |= buffer[offset++];
                count--;
                blockBytes++;
                if (blockBytes == 4) {
                    if (currentBlock == 0) {
                        outputBuffer[bufferIndex++] = (byte)'z';
                    } else {
                        createBuffer(bufferIndex);
                        bufferIndex += 5;
                    }
                    currentBlock = 0;
                    blockBytes = 0;
                    // Each block adds at most five bytes, so flushing once past 60000 keeps the
                    // buffer inside its 65536 bytes.
                    if (bufferIndex > 60000) {
                        output.Write(outputBuffer, 0, bufferIndex);
                        bytesWritten += bufferIndex;
                        bufferIndex = 0;
                    }
                }
            }
            if (bufferIndex > 0) {
                output.Write(outputBuffer, 0, bufferIndex);
                bytesWritten += bufferIndex;
            }
        }
    }
}
