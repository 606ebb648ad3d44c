namespace CraftStudio.Render
{
    /// <summary>
    /// Objects implementing this draw themselves with no arguments.
    /// </summary>
    public interface IRenderable
    {
        void Draw();

        /// <summary>
        /// Below 1, the renderer draws this after everything opaque, so that what lies behind it
        /// shows through.
        /// </summary>
        float Opacity { get; }
    }
}
