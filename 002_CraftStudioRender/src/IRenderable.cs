namespace CraftStudio.Render
{
    /// <summary>
    /// Objects implementing this draw themselves with no arguments.
    /// </summary>
    public interface IRenderable
    {
        void Draw();
    }
}
