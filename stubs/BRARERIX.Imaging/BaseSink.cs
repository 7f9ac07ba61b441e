// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>Where the live frames go (ICImagingControl.Sink).</summary>
    public abstract class BaseSink : IDisposable
    {
        internal bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
