// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// One run of live video: a background thread that makes a frame of the current format at
    /// the control's frame rate, converts it to the sink's type and passes it through the sink's
    /// frame filters. The filter chain is negotiated when the session is made, so a filter that
    /// refuses the type makes LiveStart throw.
    /// </summary>
    internal sealed class LiveSession
    {
        readonly ICImagingControl _owner;
        readonly SimulatedCamera _camera;
        readonly FrameHandlerSink _sink;
        readonly PatternGenerator _generator;
        readonly FrameRing _deviceFrames;
        readonly FrameRing _sinkFrames;
        readonly List<KeyValuePair<FrameFilterImpl, FrameRing>> _stages = new List<KeyValuePair<FrameFilterImpl, FrameRing>>();
        readonly Dictionary<uint, byte[]> _noSampleInfo = new Dictionary<uint, byte[]>();
        volatile bool _stop;
        Thread _thread;
        bool _errorReported;

        public LiveSession(ICImagingControl owner, SimulatedCamera camera, FormatDescription format, BaseSink sink)
        {
            _owner = owner;
            _camera = camera;
            _sink = sink as FrameHandlerSink;
            _generator = new PatternGenerator(camera.Description, format);

            var deviceType = new FrameType(format.Pixel.Subtype, format.Width, format.Height);
            int count = _sink != null ? _sink.BufferCount : 4;
            _deviceFrames = new FrameRing(deviceType, count);
            if (_sink == null)
                return;

            var type = deviceType;
            if (!_sink.FrameType.IsAny && _sink.FrameType.Subtype != deviceType.Subtype)
            {
                type = new FrameType(_sink.FrameType.Subtype, format.Width, format.Height);
                _sinkFrames = new FrameRing(type, count);
            }

            try
            {
                foreach (var filter in _sink.FrameFilters)
                {
                    var impl = filter.Impl;
                    var inputs = new ArrayList();
                    impl.GetSupportedInputTypes(inputs);
                    var inType = type;
                    if (!inputs.OfType<FrameType>().Any(t => t.IsAny || t.Subtype == inType.Subtype))
                        throw new InvalidOperationException("A frame filter does not take " + inType.FourCC + " frames.");
                    var outputs = new ArrayList();
                    if (!impl.GetTransformOutputTypes(inType, outputs) || outputs.Count == 0 || !(outputs[0] is FrameType))
                        throw new InvalidOperationException("A frame filter makes nothing of " + inType.FourCC + " frames.");
                    var outType = (FrameType)outputs[0];
                    if (outType.IsAny)
                        outType = inType;
                    else if (outType.Width == 0 || outType.Height == 0)
                        outType = new FrameType(outType.Subtype, inType.Width, inType.Height);
                    impl.NotifyStart(inType, outType);
                    _stages.Add(new KeyValuePair<FrameFilterImpl, FrameRing>(impl, new FrameRing(outType, count)));
                    type = outType;
                }
            }
            catch
            {
                foreach (var stage in _stages)
                    stage.Key.NotifyStop();
                RetireBuffers();
                throw;
            }
        }

        public void Start()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "BRARERIX.Imaging live video" };
            _thread.Start();
        }

        /// <summary>
        /// Ends the thread (waiting at most 2 s, so that a handler blocked on the caller's thread
        /// can't hang it) and tells the filters.
        /// </summary>
        public void Stop()
        {
            _stop = true;
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join(2000);
            foreach (var stage in _stages)
            {
                try
                {
                    stage.Key.NotifyStop();
                }
                catch (Exception ex)
                {
                    Report(ex);
                }
            }
            RetireBuffers();
        }

        void RetireBuffers()
        {
            _deviceFrames.Retire();
            if (_sinkFrames != null)
                _sinkFrames.Retire();
            foreach (var stage in _stages)
                stage.Value.Retire();
        }

        void Run()
        {
            var clock = Stopwatch.StartNew();
            double due = 0;
            long frameNumber = 0;
            while (!_stop)
            {
                double now = clock.Elapsed.TotalMilliseconds;
                if (now < due)
                {
                    Thread.Sleep((int)Math.Max(1, Math.Min(50, due - now)));
                    continue;
                }
                double period = 1000.0 / Math.Max(0.01, _owner.CurrentFrameRate);
                due = Math.Max(due + period, now);

                var controls = _camera.ReadImageControls();
                if (_owner.LivePause || _sink == null)
                    continue;
                try
                {
                    Deliver(frameNumber++, controls);
                }
                catch (Exception ex)
                {
                    Report(ex);
                }
            }
        }

        void Deliver(long frameNumber, ImageControls controls)
        {
            var device = _deviceFrames.Next();
            _generator.Render(device, frameNumber, controls);
            var info = _camera.Description.SampleInfoValues;
            if (info.Length > 0)
            {
                uint value = info[frameNumber % info.Length];
                device.SampleInfo = new Dictionary<uint, byte[]> { { _camera.Description.SampleInfoKey, BitConverter.GetBytes(value) } };
            }
            else
            {
                device.SampleInfo = _noSampleInfo;
            }

            MemoryFrame current = device;
            if (_sinkFrames != null)
            {
                var converted = _sinkFrames.Next();
                PixelCodec.Convert(device, converted);
                converted.SampleInfo = device.SampleInfo;
                current = converted;
            }

            foreach (var stage in _stages)
            {
                if (_stop)
                    return;
                var dest = stage.Value.Next();
                dest.SampleInfo = current.SampleInfo;
                if (!stage.Key.Transform(current, dest))
                    return;
                current = dest;
            }
        }

        // A failing frame (mostly a filter) would otherwise end the process from this thread; say it once.
        void Report(Exception ex)
        {
            if (_errorReported)
                return;
            _errorReported = true;
            Console.Error.WriteLine("BRARERIX.Imaging stand-in: live video frame failed: " + ex);
        }
    }
}
