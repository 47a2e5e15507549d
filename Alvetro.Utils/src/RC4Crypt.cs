using System;
using System.Text;
using System.IO;


namespace Alvetro.Utils {
    public class RC4Crypt : encodeStream {
        private byte[] S;
        private int J;
        private int I;

        public override bool CanRead { get { return true; } }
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

        public RC4Crypt(string key, Stream str)
            : base(str) {
            RC4_init(Encoding.ASCII.GetBytes(key));
        }
        public RC4Crypt(byte[] key, Stream str)
            : base(str) {
            RC4_init(key);
        }

        private void RC4_init(byte[] key) {
            S = new byte[256];
            for (int i = 0; i < 256; i++)
                S[i] = (byte)i;

            int j = 0;
            for (int i = 0; i < 256; i++) {
                // Key scheduling cycles through the key bytes, so an empty key throws at the
                // modulo; a string key is turned into ASCII bytes first.
                j = ((j + S[i] + key[i % key.Length]) & 0xFF);

                //swap
                byte temp = S[i];
                S[i] = S[j];
                S[j] = temp;
            }

            I = J = 0;
        }

        public static void Encrypt(byte[] data, byte[] key) { //Assumes data and key have already been prepared for use
            // Uses a fresh keystream and no stream, and changes data in place.
            RC4Crypt rc4 = new RC4Crypt(key, null);
            rc4.Encrypt(data, 0, data.Length);
        }

        private void Encrypt(byte[] buffer, int offset, int count) {
            int i;
            for (i = offset; i < offset + count; i++) {
                I = ((I + 1) & 0xFF);
                J = ((J + S[I]) & 0xFF);

                //swap
                byte temp = S[I];
                S[I] = S[J];
                S[J] = temp;

                int t = ((S[I] + S[J]) & 0xFF);

                buffer[i] ^= S[t];
            }
        }

        public override int Read(byte[] buffer, int offset, int count) {
            int nbRead = output.Read(buffer, offset, count);
            Encrypt(buffer, offset, nbRead);
            return nbRead;
        }

        public override void Write(byte[] buffer, int offset, int count) {
            byte[] temp = new byte[count];
            Array.Copy(buffer, offset, temp, 0, count);

            Encrypt(temp, 0, count);
            output.Write(temp, 0, count);
        }
    }
}
