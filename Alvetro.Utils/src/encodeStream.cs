using System;
using System.IO;

namespace Alvetro.Utils {
    /// <summary>
    /// Base of the filter streams (ASCII85, LZW, RC4, PDF flate): each wraps the stream it reads
    /// from or writes to in <see cref="output"/> and overrides the direction it works in.
    /// </summary>
    public abstract class encodeStream : Stream {
        protected Stream output;

        protected encodeStream(Stream str) {
            output = str;
        }

        public override bool CanRead { get { return output != null && output.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return output != null && output.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override void Flush() {
            output?.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }
    }
}
