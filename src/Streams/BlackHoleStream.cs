using System.IO;

namespace Alvotor.Utilities.Streams
{
    /// <summary>
    /// Acts as the void. Writing to this stream serves no purpose other than to consume CPU cycles.
    /// </summary>
    public class BlackHoleStream : Stream
    {
        /// <summary>
        /// Claims every capability so that any API wanting a readable, seekable or writable stream
        /// accepts it. Length and Position always stay 0.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
            // Do nothing...
        }

        public override long Length
        {
            get { return 0; }
        }

        public override long Position
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Returning 0 means end of stream, so readers stop at once.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return 0; // Nothing was read
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0; // Return the position within the stream
        }

        public override void SetLength(long value)
        {
            // Do nothing...
        }

        /// <summary>
        /// Bytes are dropped without looking at the arguments.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Do nothing...
        }
    }
}
