/*
 * Declares an internal class with no members, so it holds no state.
 */
namespace BrisaFen.Rendering.Nature
{
    internal class DetailLayerPool
    {
    }
}
