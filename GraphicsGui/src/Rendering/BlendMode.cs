namespace Rendering
{
    /// <summary> How a draw combines with what is already drawn. </summary>
    public enum BlendMode
    {
        /// <summary> Draws over the target, weighted by alpha. </summary>
        Normal,
        /// <summary> Adds the drawn colour, weighted by alpha, to the target. </summary>
        Additive
    }
}
