/*
 * Runs a timed image sequence by raising ImageSnapped with a generated file name at a fixed
 * interval, leaving the capture itself to the handler. Init must supply settings before Start,
 * which arms a one-shot timer that signals _snapEvent and re-arms itself, and starts a thread that
 * waits on that event and calls Snap. The run ends on the frame limit, when an optional run-time
 * timer cancels the wait, or when Stop is called. The thread's finally block always calls Stop,
 * which raises Stopped. _isRunning, _frameCount and _countdownStart are shared between the caller,
 * the timer callbacks and that thread.
 */
using System;
using System.Threading;

using ImageSource;

namespace ICCapture.Net

{
    public class ImageSequenceSnapEventArgs : EventArgs
    {
        public string Filename { get; set; }
    }

    public class ImageSequenceProcess
    {
        public int FrameCount { get { return _frameCount; } }
        public long StartTime { get; private set; }

        /// <summary>
        /// Set by the interval timer and waited on by SnapThread; it also serves as the lock that
        /// orders timer re-arming against Stop.
        /// </summary>
        ManualResetEventSlim _snapEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Replaced on each Start, because a stopped run leaves its token cancelled.
        /// </summary>
        CancellationTokenSource _timeoutCancel = new CancellationTokenSource();
        volatile bool _runtimeElapsed = false;

        private VideoCaptureDevice _device;
        SequenceSettings _settings;
        System.Threading.Timer _timer;
        System.Threading.Timer _runtimeTimer;

        public event EventHandler<ImageSequenceSnapEventArgs> ImageSnapped;
        public event EventHandler Stopped;

        protected void OnImageSnapped(string filename)
        {
            if (this.ImageSnapped != null)
            {
                this.ImageSnapped(this, new ImageSequenceSnapEventArgs() { Filename = filename });
            }
        }

        public void Init(SequenceSettings settings, VideoCaptureDevice device)
        {
            _device = device;
            _settings = settings;
        }

        /// <summary>
        /// Interval between images; 1 minute 30 seconds gives 60000 + 30000 = 90000 ms, and 0 makes
        /// SnapThread snap without waiting.
        /// </summary>
        public int SnapMillisecs
        {
            get
            {
                return MinutesToMillisecs(_settings.IntervallMinutes) + SecondsToMillisecs(_settings.IntervallSeconds);
            }
        }

        public SequenceSettings Settings
        {
            get
            {
                return _settings;
            }
        }

        /// <summary>
        /// Raises ImageSnapped with the current name before the frame count is increased, so the
        /// first file gets frame number 0. It then restarts the countdown used by TimeToNextImage.
        /// </summary>
        public void Snap()
        {
            this.OnImageSnapped(Filename);

            _frameCount++;
            Interlocked.Exchange(ref _countdownStart, this.Millisecs);

            // The test is equality, so the run ends only on the snap that makes the count exactly
            // equal to the limit. Cancelling wakes SnapThread if it is waiting, which also covers
            // snaps taken outside its loop.
            if (_isRunning && _settings.EndAfterFramesEnabled && _settings.EndAfterFrames == _frameCount)
            {
                _timeoutCancel.Cancel();
            }
        }



        volatile int _frameCount = 0;
        /// <summary>
        /// Read and written with Interlocked, since a long is not updated atomically on every
        /// platform.
        /// </summary>
        long _countdownStart = 0;

        public int TimeToNextImage
        {
            get
            {
                if (!_isRunning)
                {
                    return 0;
                }

                // Interval minus the time since the last snap or start. A 5000 ms interval with
                // 1200 ms elapsed gives 3800, and the value turns negative if a snap is late.
                return (int)(SnapMillisecs - (Millisecs - Interlocked.Read(ref _countdownStart)));
            }
        }

        volatile bool _isRunning = false;

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }

        /// <summary>
        /// Passing false for resetFrameCount continues numbering from the previous run.
        /// </summary>
        public void Start(bool resetFrameCount = true)
        {
            if (this.IsRunning)
                return;

            if (resetFrameCount)
            {
                _frameCount = 0;
            }

            _timeoutCancel = new CancellationTokenSource();

            // Clears a signal left over from the previous run, so the first image is not taken at
            // once.
            _snapEvent.Reset();

            Interlocked.Exchange(ref _countdownStart, this.Millisecs);

            _isRunning = true;
            _runtimeElapsed = false;

            if (_settings.EndAfterIntervallEnabled)
            {
                // Fires once after Runtime ms, cancels the wait 30 ms later, and flags the thread
                // to stop after its current snap.
                Timer timer = new Timer((o) => { _timeoutCancel.CancelAfter(30); _runtimeElapsed = true; });
                _runtimeTimer = timer;
                timer.Change(Runtime, -1);
            }

            Thread snapThread = new Thread(SnapThread);
            snapThread.Start();
            
            // Re-armed from its own callback with the current interval instead of running
            // periodically, so each signal comes one interval after the previous one.
            _timer = new System.Threading.Timer((o) =>
            {
                _snapEvent.Set();
                // Stop may have disposed and cleared the timer meanwhile; it does so under the same lock.
                lock (_snapEvent)
                    if (_timer != null) _timer.Change(SnapMillisecs, -1);
                return;
            });

            if (SnapMillisecs > 0)
            {
                _timer.Change(SnapMillisecs, -1);
            }

            StartTime = Millisecs;
        }
        
        private void SnapThread()
        {
            try
            {

                while (_isRunning)
                {
                    if (SnapMillisecs > 0)
                    {
                        // Throws OperationCanceledException when the token is cancelled, which
                        // ends the loop through the catch below.
                        _snapEvent.Wait(_timeoutCancel.Token);
                        _snapEvent.Reset();
                    }

                    this.Snap();

                    if (_runtimeElapsed)
                    {
                        break;
                    }

                    if (_settings.EndAfterFramesEnabled && _settings.EndAfterFrames == _frameCount)
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // nothing to do here
            }
            finally
            {
                // Stop runs on this thread whenever the loop ends, so Stopped may be raised off
                // the UI thread.
                this.Stop();
            }
        }

        public void Stop()
        {
            try
            {
                // Shares the lock with the timer callback, so the callback cannot re-arm the timer
                // after it is disposed.
                lock (_snapEvent)
                if (_timer != null)
                {
                    _timer.Change(-1, -1);
                    _timer.Dispose();
                    _timer = null;
                }

                // The run-time timer is disposed too, so a run stopped early can't end the next run early.
                if (_runtimeTimer != null)
                    _runtimeTimer.Dispose();
                // Wakes SnapThread if it is waiting; its finally block then calls Stop again,
                // which finds the timer already cleared.
                _timeoutCancel.Cancel();
                _isRunning = false;
            }
            catch
            {

            }
            finally
            {
                // Raised even if the cleanup above threw.
                if(this.Stopped != null)
                {
                    this.Stopped(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Builds TargetDir, then the prefix, then "_" plus the Update result of each enabled
        /// attribute fed the current frame count, then the extension for the image format.
        /// </summary>
        public string Filename
        {
            get
            {
                string filename = _settings.FilenamePrefix;

                foreach (var attr in _settings.Attributes)
                {
                    if(attr.Enabled)
                    {
                        filename += "_" + attr.Update(_frameCount.ToString());
                    }
                }

                return System.IO.Path.Combine(_settings.TargetDir, filename + ImageUtil.ExtensionFromImageFormat(_settings.ImageFormat));
            }
        }

        public long Millisecs
        {
            get
            {
                // Milliseconds of local wall-clock time.
                return System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// Length of the whole run in ms, used by the run-time timer.
        /// </summary>
        private long Runtime
        {
            get
            {
                return MinutesToMillisecs(_settings.EndAfterMinutes) + SecondsToMillisecs(_settings.EndAfterSeconds);
            }
        }

        /// <summary>
        /// For example, 2 minutes gives 120000.
        /// </summary>
        private int MinutesToMillisecs(int minutes)
        {
            return minutes * 60 * 1000;
        }

        private int SecondsToMillisecs(int seconds)
        {
            return seconds * 1000;
        }
    }
}
