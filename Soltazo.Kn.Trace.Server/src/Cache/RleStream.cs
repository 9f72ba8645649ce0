/*
 * Run-length codes a stream of bytes that are 0 or 1: each coded byte holds a run length of 1 to
 * 127 in its low seven bits and the run's value in its top bit. The mode given at construction
 * picks one direction, so an instance only reads (Decompress) or only writes (Compress). Position,
 * length and seeking are not supported.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Soltazo.Kn.Trace.Server.Cache
{
    public class RleStream : Stream
    {
        private CompressionMode mode;
        private Stream targetStream;
        // The part of the last read run that did not fit into the caller's range.
        private int runLength;
        private byte runValue;

        public RleStream(Stream targetStream, CompressionMode mode)
        {
            this.targetStream = targetStream;
            this.mode = mode;
        }

        public override bool CanRead
        {
            get { return mode == CompressionMode.Decompress; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return mode == CompressionMode.Compress; }
        }

        /// <summary>
        /// Nothing is buffered here; Write passes each coded byte straight to the underlying
        /// stream, and that stream is not flushed.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Fills the range from coded bytes and carries any unfinished run into the next call
        /// through runLength and runValue. It returns less than count only when the underlying
        /// stream ends. A coded byte of 131 (128 + 3) yields three 1s, while a coded 0 yields
        /// nothing and the next byte is read.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int start = offset;
            int target = offset + count;

            while (offset < target)
            {
                if (runLength == 0)
                {
                    int b = targetStream.ReadByte();

                    // End of the underlying stream: return what was read.
                    if (b < 0)
                    {
                        break;
                    }

                    runLength = b % 128;
                    runValue = (byte)(b / 128);
                }

                for (; runLength > 0 && offset < target; runLength--)
                {
                    buffer[offset++] = runValue;
                }
            }

            return offset - start;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each run of equal bytes, capped at 127, becomes one byte. For input 1,1,1,0,0 the inner
        /// loop stops at the third 1 with len 3, which plus 128 gives 131, and the two zeros then
        /// give 2.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            int target = offset + count;

            for (int i = offset; i < target; ++i)
            {
                int len = 1;

                for (; i + 1 < target; ++len, ++i)
                {
                    if (buffer[i] != buffer[i + 1] || len >= 127)
                    {
                        break;
                    }
                }

                // The top bit records whether the run's value is 1.
                if (buffer[i] == 1)
                {
                    len += 128;
                }

                targetStream.WriteByte((byte)len);
            }
        }
    }
}
