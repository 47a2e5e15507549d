/*
 * Compresses bytes written to it with LZW and writes variable-width codes to the wrapped stream in
 * the form LZWDecoder reads. Write extends currentWord one byte at a time while it matches a known
 * string. On the first miss, it stores the word as a new code, emits the code of the longest match
 * and restarts from the last byte. The code book is bucketed by string length, searched linearly,
 * and cleared with code 256 once it passes 3838 entries. Close must be called to emit the pending
 * code, the end code 257 and the last partial byte.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Alvetro.Utils {
    
    public class LZWEncoder : encodeStream {
        private class codeContainer {
            public int codeNr = -1;
            public int cl;
            public byte[] code = new byte[4096];
        }

        private int bufferWoff;

        private byte[] bufferWrite = new byte[11000];

        private int bufferByteOffset;

        private codeContainer currentWord = new codeContainer();
        private int currentCode;
        private int lastCode;
        private int nCodes;

        private int writtenBytes;

        /// <summary>
        /// Indexed by string length; each list holds the entries of that length.
        /// </summary>
        private List<codeContainer>[] codes = new List<codeContainer>[4096];
        private bool isClosed;

        public override long Length {
            get {
                return 0 + writtenBytes + bufferWoff;
            }
        }
        public override long Position {
            get {
                return writtenBytes;
            }
            set {
                throw new NotImplementedException();
            }
        }

        public LZWEncoder(Stream outputStream)
            : base(outputStream) {
            // A leading clear code is what LZWDecoder's constructor checks for.
            emitCode(256);
        }

        public override void Close() {
            if (isClosed) return;
            // Each nCodes++ here mirrors the increment addCode makes before every emit in Write,
            // which keeps the code width in step with the decoder's count.
            nCodes++;
            emitCode(lastCode);
            nCodes++;
            emitCode(257);

            if (bufferByteOffset != 0) {
                bufferWoff++;
                bufferByteOffset = 0;
            }
            output.Write(bufferWrite, 0, bufferWoff);
            writtenBytes += bufferWoff;
            bufferWoff = 0;

            isClosed = true;
        }

        private void emitCode(int code) {
            int outputSize = 9;
            if (nCodes >= 255)
                outputSize = 10;
            if (nCodes >= 767)
                outputSize = 11;
            if (nCodes >= 1791)
                outputSize = 12;
            // Bits already in the partial byte are taken back and placed above the new code, then
            // whole bytes go out. For example, 3 pending bits plus a 9-bit code give 12 bits: one
            // full byte goes out and 4 bits are left over.
            if (bufferByteOffset > 0) {
                int bits = (bufferWrite[bufferWoff] >> (8 - bufferByteOffset));
                code |= (bits << outputSize);
                outputSize += bufferByteOffset;
            }
            while (outputSize >= 8) {
                bufferWrite[bufferWoff++] = (byte)((code >> (outputSize - 8)) & 0xFF);
                outputSize -= 8;
            }
            if (outputSize > 0)
                bufferWrite[bufferWoff] = (byte)(code << (8 - outputSize));
            bufferByteOffset = outputSize;
            // Past 10000 bytes, the full bytes are written and the partial byte is moved to index
            // 0 so its bits are kept.
            if (bufferWoff > 10000) {
                output.Write(bufferWrite, 0, bufferWoff);
                bufferWrite[0] = bufferWrite[bufferWoff];
                writtenBytes += bufferWoff;
                bufferWoff = 0;
            }
        }

        private void addCode(codeContainer cc) {
            if (codes[cc.cl] == null)
                codes[cc.cl] = new List<codeContainer>();
            cc.codeNr = nCodes++;
            codes[cc.cl].Add(cc);
        }

        private void clearCodes() {
            codes = new List<codeContainer>[4096];
            nCodes = 0;
        }

        private int findCode(codeContainer cc) {
            if (codes[cc.cl] != null)
                foreach (codeContainer cont in codes[cc.cl]) {
                    int i;
                    for (i = 0; i < cont.cl; i++) {
                        if (cc.code[i] != cont.code[i])
                            break;
                    }
                    if (i == cont.cl)
                        return cont.codeNr + 258;
                }
            return -1;
        }

        public override void Write(byte[] buffer, int offset, int count) {
            while (count > 0) {
                currentWord.code[currentWord.cl++] = buffer[offset];
                offset++;
                count--;

                currentCode = -1;
                if (currentWord.cl == 1)
                    currentCode = currentWord.code[0];
                else
                    currentCode = findCode(currentWord);

                if (currentCode >= 0) {
                    lastCode = currentCode;
                } else {
                    addCode(currentWord);
                    emitCode(lastCode);


                    if (nCodes > 3838) {
                        nCodes++;
                        emitCode(256);
                        clearCodes();
                    }

                    // A new object is needed because addCode keeps the old one in the code book.
                    currentWord = new codeContainer();
                    currentWord.cl = 1;
                    currentWord.code[0] = buffer[offset - 1];
                    lastCode = buffer[offset - 1];
                }
            }

        }

    }
}
