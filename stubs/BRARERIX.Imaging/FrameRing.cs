// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Threading;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Frame buffers of one type, used in turn. When live video stops the buffers are freed only
    /// a few seconds later, because frames handed out without a copy may still be read.
    /// </summary>
    internal sealed class FrameRing
    {
        const int RetireMilliseconds = 5000;
        static readonly HashSet<Timer> Retiring = new HashSet<Timer>();

        readonly MemoryFrame[] _frames;
        int _next;

        public FrameRing(FrameType type, int count)
        {
            Type = type;
            _frames = new MemoryFrame[Math.Max(1, count)];
            for (int i = 0; i < _frames.Length; i++)
                _frames[i] = new MemoryFrame(type);
        }

        public FrameType Type { get; private set; }

        public MemoryFrame Next()
        {
            var frame = _frames[_next];
            _next = (_next + 1) % _frames.Length;
            return frame;
        }

        /// <summary>Frees the buffers a little later.</summary>
        public void Retire()
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                foreach (var frame in _frames)
                    frame.Dispose();
                lock (Retiring)
                    Retiring.Remove(timer);
                timer.Dispose();
            });
            lock (Retiring)
                Retiring.Add(timer);
            timer.Change(RetireMilliseconds, Timeout.Infinite);
        }
    }
}
