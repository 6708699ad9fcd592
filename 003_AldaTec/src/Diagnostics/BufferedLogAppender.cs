namespace AldaTec.Diagnostics
{
    using System;
    using System.Threading;

    /// <summary>
    /// Represents a wrapper on an underlying log appender with an extra buffering functionality that improves the performance of the server logging significantly.
    /// </summary>
    public sealed class BufferedLogAppender : ILogAppender, IDisposable
    {
        #region Private Fields

        private readonly ILogAppender _wrappee;

        private readonly Timer _flushTimer;

        private readonly LogEntry[] _buffer;

        private int _readPosition;

        private int _writePosition;

        private bool _disposed;

        #endregion

        /// <summary>
        /// Constructor that takes a wrappee (an underlying appender) and applies the defaults for the buffered appender.
        /// </summary>
        /// <param name="wrappee">Appender that wraps and buffers writings through the logging framework.</param>
        public BufferedLogAppender(ILogAppender wrappee)
            : this(wrappee, 100, 10000)
        {
        }

        /// <summary>
        /// Constructor that takes a wrappee (an underlying appender) and applies the defaults for the buffered appender.
        /// </summary>
        /// <param name="wrappee">Appender that wraps and buffers writings through the logging framework.</param>
        /// <param name="bufferSize">Size of the logging buffer, e.g. number of log entries.</param>
        /// <param name="flushInterval">Size in milliseconds of the logging storage buffer flushing interval.</param>
        public BufferedLogAppender(ILogAppender wrappee, int bufferSize, int flushInterval)
        {
            _wrappee = wrappee;
            // Circular buffer. read == write means empty, so at most bufferSize - 1 entries are
            // pending at once.
            _buffer = new LogEntry[bufferSize];
            _readPosition = 0;
            _writePosition = 0;

            var timerCallback = new TimerCallback(Flush);
            // The first callback comes after one interval and then repeats every interval on a
            // thread-pool thread. The defaults are 100 entries and 10000 ms.
            _flushTimer = new Timer(timerCallback, null, flushInterval, flushInterval);
        }

        /// <summary>
        /// Flushes remaining entries when Dispose was never called.
        /// </summary>
        ~BufferedLogAppender()
        {
            if (!_disposed)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Size of the back log, e.g. number of log entries that can be buffered from recording before the buffer
        /// will be flushed.
        /// </summary>
        public int BufferSize
        {
            get { return _buffer.Length; }
        }

        /// <summary>
        /// Name of the appender.
        /// </summary>
        public string Name
        {
            get { return _wrappee.Name; }
        }

        /// <summary>
        /// Gets or sets the lowest logging level for which this appender will append messages.
        /// </summary>
        public LogLevel MinLevel
        {
            get { return _wrappee.MinLevel; }
            set { _wrappee.MinLevel = value; }
        }

        /// <summary>
        /// Gets or sets the highest logging level for which this appender will append messages.
        /// </summary>
        public LogLevel MaxLevel
        {
            get { return _wrappee.MaxLevel; }
            set { _wrappee.MaxLevel = value; }
        }

        /// <summary>
        /// Appends a log entry to the underlying wrappee appender.
        /// </summary>
        /// <param name="entry">Log entry to append.</param>
        public void Append(LogEntry entry)
        {
            bool full;
            // Flush is called after this lock is released, because Flush takes _wrappee before
            // this. Calling it inside would invert the lock order used by Dispose and the timer.
            lock (this)
            {
                _buffer[_writePosition++] = entry;
                if (_writePosition == _buffer.Length)
                {
                    _writePosition = 0;
                }

                // If writing has caught up with reading, the read position moves one slot ahead
                // and the oldest entry is discarded.
                if (_writePosition == _readPosition)
                {
                    _readPosition = _writePosition + 1;
                    if (_readPosition == _buffer.Length)
                    {
                        _readPosition = 0;
                    }
                }

                // True when one more write would meet the read position. With size 100, a flush
                // starts once 99 entries are pending.
                full = (_writePosition + 1) % _buffer.Length == _readPosition;
            }

            if (full)
            {
                Flush(null);
            }
        }

        /// <summary>
        /// Appends a unit of work that represents a collection of log messages into the underlying wrappee appender.
        /// </summary>
        /// <param name="entries">Log entries to append.</param>
        public void Append(LogEntryList entries)
        {
            // Entries are buffered one by one, so a long list can trigger several flushes.
            var count = entries.Count;
            for (var i = 0; i < count; i++)
            {
                Append(entries[i]);
            }
        }

        /// <summary>
        /// Disposes the underlying resources.
        /// </summary>
        public void Dispose()
        {
            // Locks are taken in the same order as Flush and Drain: _wrappee first, then this.
            lock (_wrappee)
            lock (this)
            {
                // The timer is disposed only once. Flush still runs on every call, and does
                // nothing when the buffer is empty.
                if (!_disposed && _flushTimer != null)
                {
                    // _flushTimer is a managed resource and will be cleaned by GC, but we can't wait...
                    _flushTimer.Dispose();
                }

                // Force the last flush...
                Flush(null);

                _disposed = true;
            }
        }

        /// <summary>
        /// Signature matches TimerCallback; state is unused. Holding _wrappee keeps timer-driven
        /// and size-driven batches from interleaving in the wrappee.
        /// </summary>
        private void Flush(object state)
        {
            lock (_wrappee)
            {
                // IsEmpty and Drain lock separately, and Drain reads up to the current write
                // position, so entries added in between go into the same batch.
                if (!IsEmpty())
                {
                    // Empty buffer should not be passed to the underlying writer.
                    _wrappee.Append(Drain());
                }
            }
        }

        private LogEntryList Drain()
        {
            var result = new LogEntryList();

            lock (this)
            {
                // Drain the buffer into a temporary log entry array...
                while (_readPosition != _writePosition)
                {
                    result.Add(_buffer[_readPosition]);
                    // Drained slots are cleared so the buffer keeps no references to entries
                    // already handed on.
                    _buffer[_readPosition++] = null;
                    if (_readPosition == _buffer.Length)
                    {
                        _readPosition = 0;
                    }
                }

                return result;
            }
        }

        private bool IsEmpty()
        {
            lock (this)
            {
                return _readPosition == _writePosition;
            }
        }
    }
}
