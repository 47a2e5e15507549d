/*
 * Round-trips a byte array through LZWEncoder and LZWDecoder in memory and reports whether the
 * bytes come back unchanged. pack and unpack each work in a fixed 1,000,000-byte array, so packed
 * or unpacked data larger than that cannot be held. When the round trip differs, storeSignal saves
 * the input to a file named from a hash of its bytes.
 */
using System;
using System.IO;

namespace Alvetro.Utils {
    public class CompressionTest {
        public static bool testlzw(byte[] signal, Action<string> message) {
            try {
                byte[] packet = pack(signal);
                byte[] output = unpack(packet);
                if (!isSame(signal, output)) {
                    storeSignal(signal);
                    return false;
                }
                string info = EUtil.FormatFileSize(signal.Length) + " successfully packed to " + EUtil.FormatFileSize(packet.Length) +
                    " (" + 100 * packet.Length / signal.Length + " % of original size)";
                return true;
            } catch (Exception) {}
            return false;
        }

        public static string storeSignal(byte[] signal) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in signal)
                sb.Append(b);
            // Equal signals give the same text to hash, and an existing file with the resulting
            // name is returned without being written again.
            int nr = EUtil.GetHashCode32(sb.ToString());
            
            String fn = @"c:\temp\lzwerror." + nr + ".lzw";

            if (File.Exists(fn))
                return fn;

            FileStream fs = new FileStream(fn, FileMode.CreateNew);
            fs.Write(signal, 0, signal.Length);
            fs.Close();
            return fn;
        }

        private static bool isSame(byte[] signal, byte[] output) {
            if (output == null) return false;
                if (signal.Length != output.Length) {
                    return false;
                }
                for (int i = 0; i < signal.Length; i++) {
                    if (signal[i] != output[i])
                        return false;
                }
            return true;
        }

        static public byte[] pack(byte[] input) {
            byte[] packet = new byte[ 1000 * 1000];
            LZWEncoder oc = new LZWEncoder(new MemoryStream(packet)); 
            oc.Write(input, 0, input.Length);
            oc.Close();
            
            // After Close, oc.Length counts every encoded byte, so that is how much of packet is
            // kept.
            byte[] copy = new byte[oc.Length];
            Array.Copy(packet, copy, oc.Length);
            return copy;
        }

        static private byte[] unpack(byte[] packet) {
            byte[] output =  new byte[ 1000 * 1000];
            LZWDecoder oc = new LZWDecoder(new MemoryStream(packet));
            // One Read is enough because the decoder's Read keeps refilling until count is met or
            // the data ends.
            int length = oc.Read(output, 0, output.Length);
            oc.Close();
            byte[] copy = new byte[length];
            Array.Copy(output, copy, length);
            return copy;
        }
    }
}
