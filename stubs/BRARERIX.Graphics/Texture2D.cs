// Stand-in for the BRARERIX.Graphics GPU renderer library, which is not available.
// Only the type exists: it appears in the GPUFilter interface, and nothing implements or
// calls GPU filters.

namespace BRARERIX.Graphics
{
    /// <summary>
    /// GPU texture that GPU filters read and write (type only).
    /// </summary>
    public class Texture2D
    {
    }
}
