using System;
using System.IO;
using SqlScripDBLogic.Beta;

namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents a stream which writes its content in parts of at most the given size.
    /// A part is only ended between two writes, so that no written record is cut.
    /// </summary>
    public class SeparateStream : Stream
    {
        private Func<int, Stream> _openPart;
        private readonly long _partSize;
        private long _partLength;
        private long _length;
        private int _partIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SeparateStream"/> class.
        /// </summary>
        /// <param name="openPart">Opens the stream of the part with the given index.</param>
        /// <param name="partSize">The greatest size of a part in bytes.</param>
        /// <param name="view">The view which the scripting is started from.</param>
        public SeparateStream(Func<int, Stream> openPart, long partSize, IScripterView view)
        {
            _openPart = openPart;
            _partSize = partSize;
            View = view;
        }

        /// <summary>
        /// Occurs when a part is opened.
        /// </summary>
        public event EventHandler<SeparateStreamEventArgs> PartStarted;

        /// <summary>
        /// Occurs before a part is closed.
        /// </summary>
        public event EventHandler<SeparateStreamEventArgs> PartEnded;

        /// <summary>
        /// Gets the stream of the current part.
        /// </summary>
        public Stream BaseStream { get; private set; }

        /// <summary>
        /// Gets the view which the scripting is started from.
        /// </summary>
        public IScripterView View { get; private set; }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return _openPart != null; }
        }

        public override long Length
        {
            get { return _length; }
        }

        public override long Position
        {
            get { return _length; }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (BaseStream == null || (_partLength > 0 && _partLength + count > _partSize))
            {
                NextPart();
            }
            BaseStream.Write(buffer, offset, count);
            _partLength += count;
            _length += count;
        }

        public override void Flush()
        {
            if (BaseStream != null)
                BaseStream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && CanWrite)
            {
                if (BaseStream == null)
                    NextPart();
                EndPart();
                _openPart = null;
            }
            base.Dispose(disposing);
        }

        private void NextPart()
        {
            EndPart();
            BaseStream = _openPart(++_partIndex);
            _partLength = 0;
            if (PartStarted != null)
                PartStarted(this, new SeparateStreamEventArgs(_partIndex));
        }

        private void EndPart()
        {
            if (BaseStream == null)
                return;
            if (PartEnded != null)
                PartEnded(this, new SeparateStreamEventArgs(_partIndex));
            BaseStream.Flush();
            BaseStream.Dispose();
            BaseStream = null;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
