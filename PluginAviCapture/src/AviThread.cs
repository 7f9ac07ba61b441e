using AviWriter;
using PluginInterface;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using Util;

namespace PluginAviCapture
{
    /// <summary>
    /// Encodes frames on a background thread so the live view callback only copies pixels and
    /// queues the bitmap.
    /// </summary>
    internal class AviThread
    {
        private static class NativeMethods
        {
            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            public static unsafe extern void *MemCpy(void* dest, void *src, int count);

            [DllImport("NativeFilterImpl.dll", EntryPoint = "fillBuffer", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe void fillBuffer(byte* pSrc, byte* pDest, int width, int height, int srcStride, int dstStride);
        }

        private ManualResetEventSlim _waitHandle = new ManualResetEventSlim();
        private volatile bool _running;
        private ConcurrentQueue<Bitmap> _images = new ConcurrentQueue<Bitmap>();
        /// <summary>
        /// Bitmaps that were already written are kept here and reused as copy targets, so steady
        /// recording does not allocate a new bitmap per frame.
        /// </summary>
        private ConcurrentStack<Bitmap> _imageStack = new ConcurrentStack<Bitmap>();
        private AviFile _aviFile;
        private Thread _thread;

        public void AddFrame(Bitmap img)
        {
            Bitmap targetImg = null;

            // A recycled bitmap is filled in place; a new one is allocated only when none is free.
            if (!_imageStack.TryPop(out targetImg))
            {
                // With no free bitmap and more than 10 frames waiting, the frame is dropped rather
                // than letting memory grow while the writer falls behind.
                if (_images.Count > 10)
                    return;

                targetImg = new Bitmap(img);
            }
            else
            {
                // The recycled bitmap keeps its first size and format, so this assumes every
                // incoming frame matches them.
                FillBuffer(img, targetImg);
            }

            _images.Enqueue(targetImg);
            // Wakes the writer; several frames may queue per wake, and each wake writes all of
            // them.
            _waitHandle.Set();
        }

        public void Start(AviFile aviFile)
        {
            _aviFile = aviFile;
            // Clears any signal left over from an earlier run before the worker starts waiting.
            _waitHandle.Reset();
            _running = true;

            _thread = new Thread(ThreadFunc);
            _thread.Name = "RenderThread";
            _thread.Start();
        }

        public void Stop()
        {
            // Clearing the flag before the Set lets the worker wake, see it is false and leave the
            // loop so Join can return.
            _running = false;
            _waitHandle.Set();

            // Waits for the worker to write the frames still queued before the caller disposes
            // the AVI file.
            _thread.Join();

            // dispose all images
            Bitmap item = null;
            // Only bitmaps already written are disposed here; frames still queued when the loop
            // ends are not taken from this stack.
            while (_imageStack.TryPop(out item))
            {
                item.Dispose();
            }
        }

        public void ThreadFunc()
        {
            try
            {
                while (_running)
                {
                    // Wait then Reset: a Set that lands between the two is cleared, but its frame
                    // is still written, since each wake empties the queue.
                    _waitHandle.Wait();
                    _waitHandle.Reset();

                    while (TrySaveFrame()) { }
                }
            }
            catch (Exception e)
            {
                Log.WriteException(e);
            }
            finally
            {
                // Runs on the worker thread as it exits, after the loop or after a logged
                // exception.
                Bitmap item = null;
                while (_images.TryDequeue(out item))
                {
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true when a frame was written, false when the queue was empty.
        /// </summary>
        private bool TrySaveFrame()
        {
            BRARERIX.Helper.InStackProfiler.StartSection("AviThread::TrySaveFrame");

            Bitmap item = null;
            bool result = false;
            // if we have something to write to the avi file, continue
            if (_images.TryDequeue(out item))
            {
                // A failing overlay plugin is logged and the frame is still written without the
                // remaining overlays.
                try
                {
                    // render overlays produced by plugins
                    foreach (var plugin in PluginManager.EnabledPlugins)
                    {
                        if (plugin.HasOverlay)
                            plugin.RenderOverlay(item);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException(e);
                }
                _aviFile.AddFrame(item);

                // add it to the image stack so it can be filled without need the reallocate the memory
                _imageStack.Push(item);
                result = true;
            }

            BRARERIX.Helper.InStackProfiler.EndSection();

            return result;
        }

        /// <summary>
        /// Copies pixels from src into dst's existing buffer; both are locked with a rectangle of
        /// dst's size, so src must be at least that large.
        /// </summary>
        private unsafe void FillBuffer(Bitmap src, Bitmap dst)
        {
            // lock images and let the native code copy the pixel data
            int width = dst.Width;
            int height = dst.Height;

            var bufferSrc = src.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, src.PixelFormat);
            var bufferDest = dst.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, dst.PixelFormat);

            byte* pSrc = (byte*)bufferSrc.Scan0.ToPointer();
            byte* pDest = (byte*)bufferDest.Scan0.ToPointer();

            // Strides are passed separately because the source and destination rows may be padded
            // differently.
            NativeMethods.fillBuffer(pSrc, pDest, width, height, bufferSrc.Stride, bufferDest.Stride);

            dst.UnlockBits(bufferDest);
            src.UnlockBits(bufferSrc);
        }
    }
}
