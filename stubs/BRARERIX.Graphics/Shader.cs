// Stand-in for the BRARERIX.Graphics GPU renderer library, which is not available.
// Only the type exists: it appears in the GPUFilter interface, and nothing implements or
// calls GPU filters.

namespace BRARERIX.Graphics
{
    /// <summary>
    /// GPU shader program of a GPU filter (type only).
    /// </summary>
    public class Shader
    {
    }
}
