/*
 * Defines a contract with one parameterless Draw method returning nothing.
 */
namespace CraftStudio.Render
{
    public interface IRenderable
    {
        void Draw();
    }
}
