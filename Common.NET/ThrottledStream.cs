using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Common.NET
{
    /// <summary>
    /// A write-through stream that keeps its writes at or below a rate in bytes per second;
    /// 0 means no limit.
    /// </summary>
    public class ThrottledStream : Stream
    {
        private readonly Stream m_base;
        private readonly long m_bytesPerSecond;
        /// <summary>
        /// The clock starts at construction, and the rate is averaged over the stream's whole life,
        /// so idle time allows a later burst.
        /// </summary>
        private readonly Stopwatch m_watch = Stopwatch.StartNew();
        private long m_written;

        /// <summary>
        /// Disposing this stream leaves the base stream open.
        /// </summary>
        public ThrottledStream(Stream baseStream, long bytesPerSecond)
        {
            m_base = baseStream;
            m_bytesPerSecond = bytesPerSecond;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The bytes are passed on first; the delay follows.
            m_base.Write(buffer, offset, count);
            m_written += count;
            if (m_bytesPerSecond <= 0)
                return;
            // Due is the time the bytes written so far should take, minus the time elapsed. For
            // 5000 bytes at 10000 B/s that is 500 ms; after 100 ms elapsed, it sleeps 400 ms.
            long due = m_written * 1000 / m_bytesPerSecond - m_watch.ElapsedMilliseconds;
            if (due > 0)
                Thread.Sleep((int)Math.Min(due, int.MaxValue));
        }

        public override void Flush() { m_base.Flush(); }

        public override bool CanRead { get { return false; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return m_base.CanWrite; } }

        public override long Length { get { return m_base.Length; } }

        public override long Position
        {
            get { return m_base.Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
