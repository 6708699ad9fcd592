/*
 * Collects log entries in a fixed ring buffer under a lock on this instance and hands them as one
 * LogEntryList to the wrapped appender, either when a timer fires or when the buffer is one slot
 * short of its length. GetEntries drains the ring from bufferStart to bufferEnd, and equal indexes
 * mean empty. The wrapped appender is called after that lock is released, except from Dispose,
 * which holds it throughout. Name and levels pass straight through; entries are buffered without
 * any level check.
 */
using System;
using System.Threading;

namespace AldaTec.Diagnostics
{
    /// <summary>
    /// Thread-friendly LogAppender decorator that buffers log entries and then
    /// flushes them to the wrapped appender at a specified interval.
    /// </summary>
    public sealed class BufferedLogAppender : ILogAppender, IDisposable
    {
        private readonly ILogAppender wrappee;
        private readonly Timer logTimer;
        private readonly LogEntry[] buffer;
        private int bufferStart;
        private int bufferEnd;
        private bool _disposed;

        /// <summary>
        /// Defaults: 100 slots and a flush every 10000 milliseconds.
        /// </summary>
        public BufferedLogAppender(ILogAppender wrappee) : this(wrappee, 100, 10000)
        {
        }

        public BufferedLogAppender(ILogAppender wrappee, int bufferSize, int flushInterval)
        {
            this.wrappee = wrappee;
            this.buffer = new LogEntry[bufferSize];
            this.bufferStart = 0;
            this.bufferEnd = 0;

            TimerCallback tcb = new TimerCallback(this.PersistOnTimer);
            // The interval is both the first delay and the period, in milliseconds; the callback
            // runs on a thread-pool thread.
            this.logTimer = new Timer(tcb, null, flushInterval, flushInterval);
        }

        /// <summary>
        /// Runs the same stop-and-flush as Dispose when Dispose was not called.
        /// </summary>
        ~BufferedLogAppender()
        {
            if (!_disposed)
                Dispose();
        }


        /// <summary>
        /// Length of the ring; Append flushes once BufferSize minus one entries are held, so 99
        /// with the default.
        /// </summary>
        public int BufferSize
        {
            get
            {
                return this.buffer.Length;
            }
        }


        public string Name
        {
            get
            {
                return this.wrappee.Name;
            }
        }


        public LogLevel MinLevel
        {
            get
            {
                return this.wrappee.MinLevel;
            }

            set
            {
                this.wrappee.MinLevel = value;
            }
        }


        public LogLevel MaxLevel
        {
            get
            {
                return this.wrappee.MaxLevel;
            }

            set
            {
                this.wrappee.MaxLevel = value;
            }
        }


        public void Append(LogEntry entry)
        {
            bool full;
            lock (this)
            {
                // With bufferSize 3, appending A and B leaves end at 2, one before start: the
                // buffer is full and is flushed before C comes.
                this.buffer[this.bufferEnd++] = entry;

                if (bufferEnd == this.buffer.Length)
                {
                    this.bufferEnd = 0;
                }

                // If the buffer overflowed, drop the oldest entry.
                if (this.bufferEnd == this.bufferStart)
                {
                    this.bufferStart = this.bufferEnd + 1;

                    if (this.bufferStart == this.buffer.Length)
                    {
                        this.bufferStart = 0;
                    }
                }

                // Computed inside the lock but acted on outside it; the flush takes the lock again
                // in GetEntries.
                full = (this.bufferEnd + 1) % this.buffer.Length == this.bufferStart;
            }

            if (full)
            {
                PersistOnTimer(null);
            }
        }

        /// <summary>
        /// Each entry goes through the single-entry Append, so a long list can cause several
        /// flushes along the way.
        /// </summary>
        public void Append(LogEntryList entries)
        {
            int len = entries.Count;

            for (int i = 0; i < len; i++)
            {
                Append(entries[i]);
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                // Disposing stops the timer and then forces a last flush, so entries still
                // buffered are passed to the wrapped appender.
                if (!_disposed && logTimer != null)
                {
                    logTimer.Dispose();
                }
                PersistOnTimer(null);
                _disposed = true;
            }
        }


        private void PersistOnTimer(object state)
        {
            // Skipped when empty, so idle timer ticks do not call the wrapped appender.
            if (!IsEmpty())
            {
                LogEntryList entries = GetEntries();
                this.wrappee.Append(entries);
            }
        }

        private LogEntryList GetEntries()
        {
            LogEntryList entries = new LogEntryList();

            lock (this)
            {
                while (this.bufferStart != this.bufferEnd)
                {
                    entries.Add(this.buffer[this.bufferStart]);
                    // Clearing the slot drops the buffer's reference to the entry once it is
                    // handed on.
                    this.buffer[this.bufferStart++] = null;

                    if (this.bufferStart == this.buffer.Length)
                    {
                        this.bufferStart = 0;
                    }
                }
            }

            return entries;
        }

        private bool IsEmpty()
        {
            bool isEmpty;

            lock (this)
            {
                isEmpty = (this.bufferStart == this.bufferEnd);
            }

            return isEmpty;
        }
    }
}
