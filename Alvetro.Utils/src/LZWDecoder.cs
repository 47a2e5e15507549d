/*
 * Reads LZW-compressed data from the wrapped stream and returns the decompressed bytes through
 * Read. Codes are read most significant bit first, starting 9 bits wide and widening to 12 as the
 * code book grows. Code 256 clears the book, 257 ends the data, and codes from 258 up index
 * code-book entries. The constructor requires the first code to be 256. updateBuffer decodes
 * roughly 1000 bytes at a time into resBuffer, and Read copies from there.
 */
using System;
using System.IO;


namespace Alvetro.Utils {
    
    public class LZWDecoder : encodeStream {
        private class codeBookEntry {
            public int codeLen;
            public byte[] code = new byte[4096];
        }

        private int bitOff;

        private int bits = 9;
        private byte[] buffer = new byte[1024];
        private int bufferSize = 1024;
        /// <summary>
        /// byteOff equal to bufferSize marks the chunk as used up, so the first getBit call reads
        /// from the stream.
        /// </summary>
        private int byteOff = 1024;
        
        private codeBookEntry[] codes = new codeBookEntry[4096];
        private int nCodes;
        private int prevCode = -1;

        private int resBufferSize;
        private int bufferIndex;

        public override long Length {
            get {
                throw new NotImplementedException();
            }
        }
        public override long Position {
            get {
                return 0;
            }
            set {
                throw new NotImplementedException();
            }
        }

        #region "Code-Stream"
        public LZWDecoder(Stream inputStream)
            : base(inputStream) {
            int code = 0;
            for (int i = 0; i < 9; i++) {
                code <<= 1;
                code |= getBit();
            }
            if (code != 256)
                throw new Exception("Not LZW data");

            for (int i = 0; i < codes.Length; i++)
                codes[i] = new codeBookEntry();
        }

        /// <summary>
        /// Takes the bits of each byte from the highest down. The end of the wrapped stream throws,
        /// and getCode turns that into -1.
        /// </summary>
        private int getBit() {
            if (byteOff >= bufferSize) {
                bufferSize = output.Read(buffer, 0, buffer.Length);
                if (bufferSize == 0)
                    throw new Exception();
                byteOff = 0;
            }
            int c = buffer[byteOff] >> (7 - bitOff) & 0x1;

            bitOff++;
            if (bitOff == 8) {
                bitOff = 0;
                byteOff ++;
            }
            return c;
        }

        private int getCode() {
            try {
                int val = 0;
                for (int i = 0; i < bits; i++) {
                    val <<= 1;
                    val |= getBit();
                }
                return val;
            } catch (Exception) {
                return -1;
            }
        }
        #endregion

        #region "LZW"
        /// <summary>
        /// Code 258 is entry 0, so getEntry(260) returns codes[2].
        /// </summary>
        private codeBookEntry getEntry(int code) {
            return codes[code - 258];
        }

        /// <summary>
        /// Builds the next entry as baseCode's string plus newChar. A single-byte base gives a
        /// two-byte string; otherwise the base entry's bytes are copied and newChar is appended,
        /// with the array doubled until ten bytes stay spare.
        /// </summary>
        private void addCode(int baseCode, byte newChar) {
            if (baseCode < 256) {
                codes[nCodes].codeLen = 2;
                codes[nCodes].code[0] = (byte)baseCode;
                codes[nCodes].code[1] = newChar;
            } else {
                baseCode -= 258;
                while (codes[nCodes].code.Length - 10 < codes[baseCode].codeLen) {
                    codes[nCodes].code = new byte[codes[nCodes].code.Length * 2];
                }
                Array.Copy(codes[baseCode].code, codes[nCodes].code, codes[baseCode].codeLen);
                codes[nCodes].code[codes[baseCode].codeLen] = newChar;
                codes[nCodes].codeLen = codes[baseCode].codeLen + 1;
            }
            nCodes++;
            // Widths switch at 253, 765 and 1789 entries. These must stay in step with the
            // thresholds in LZWEncoder.emitCode, or every later code is read with the wrong width.
            if (nCodes == 253)
                bits = 10;
            if (nCodes == 765)
                bits = 11;
            if (nCodes == 1789)
                bits = 12;
        }

        private void emitCode(codeBookEntry code) {
            if (resBuffer.Length - resBufferSize - 10 < code.codeLen) {
                byte[] restBuffer = new byte[resBuffer.Length * 2];
                Array.Copy(resBuffer, restBuffer, resBuffer.Length);
                resBuffer = restBuffer;
            }
            Array.Copy(code.code, 0, resBuffer, resBufferSize, code.codeLen);
            resBufferSize += code.codeLen;
        }

        private byte[] resBuffer = new byte[1024];
        private void updateBuffer() {
            bufferIndex = 0;
            resBufferSize = 0;
            // Stops after at least 1000 bytes, at the end code, or when the stream runs out. A
            // clear code resets the width and the book and makes the next code a plain byte.
            while (resBufferSize < 1000) {
                if (prevCode == -1) {
                    prevCode = getCode();
                    if (prevCode < 0)
                        return;
                    resBuffer[resBufferSize++] = (byte)prevCode;
                }
                int res = getCode();
                byte b;
                if (res == 256) {
                    bits = 9;
                    nCodes = 0;
                    prevCode = -1;
                    continue;
                }
                if (res < 0) {
                    return;
                }
                if (res == 257) {
                    return;
                }
                if (res < 256) {
                    b = (byte)res;
                    resBuffer[resBufferSize++] = b;
                } else if (res == (nCodes + 258)) {
                    if (prevCode < 256) {
                        b = (byte)prevCode;
                        resBuffer[resBufferSize++] = b;
                    } else {
                        codeBookEntry ce = getEntry(prevCode);
                        emitCode(ce);
                        b = ce.code[0];
                    }
                    resBuffer[resBufferSize++] = b;
                } else {
                    codeBookEntry ce = getEntry(res);
                    emitCode(ce);
                    b = ce.code[0];
                }
                // Each decoded code adds one entry: the previous string plus the first byte of the
                // current one.
                addCode(prevCode, b);

                prevCode = res;
            }
        }

        /// <summary>
        /// Returns fewer than count bytes only when updateBuffer produces nothing more, which marks
        /// the end of the data.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) {
            int ret = 0;
            while (count > 0) {
                if (bufferIndex == resBufferSize) {
                    updateBuffer();
                    if (bufferIndex == resBufferSize)
                        return ret;
                }
                int l = resBufferSize - bufferIndex;
                if (count < l)
                    l = count;
                Array.Copy(resBuffer, bufferIndex, buffer, offset, l);
                count -= l;
                bufferIndex += l;
                ret += l;
                offset += l;
            }
            return ret;
        }
        #endregion
    }
}
