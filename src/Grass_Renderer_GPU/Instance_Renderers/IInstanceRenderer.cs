namespace BrisaFen.Rendering
{
    public interface IInstanceRenderer
    {
        /// <summary>
        /// Marks the renderer's buffers as changed.
        /// </summary>
        void SetDirty();

        /// <summary>
        /// The frame number is unsigned, so it is never negative.
        /// </summary>
        void SetFrame(uint frame);
    }
}
