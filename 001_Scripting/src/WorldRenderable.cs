/*
 * Plugs the game world into the renderer. Each update refreshes every camera's view before the
 * base update, and frustum queries gather renderables from all nodes in the world's current list.
 * It draws nothing itself and never reports a ray hit.
 */
using CraftStudio.Render;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

internal sealed class WorldRenderable : Renderable
{
    private GameWorld _gameWorld;

    public WorldRenderable(GameWorld inGameWorld) : base(inGameWorld.GetRenderer())
    {
        _gameWorld = inGameWorld;
    }

    public GameWorld GetWorld()
    {
        return _gameWorld;
    }

    public override bool RayHitTest(Ray in_ray, out float outDistance, out Vector3 outPosition)
    {
        outDistance = float.MaxValue;
        outPosition = Vector3.Zero;

        return false;
    }

    public override void Update(float dt)
    {
        foreach (CameraComponent camera in GetWorld().GetCameraComponents())
        {
            camera.UpdateView();
        }

        base.Update(dt);
    }

    public override List<IRenderable> GetRenderablesInFrustum(Matrix in_frustum)
    {
        List<IRenderable> renderables = new List<IRenderable>();
        // GetObjects is the list rebuilt early in each GameWorld.Update, so nodes created later
        // that frame are gathered only after the next rebuild.
        foreach (GameObject node in GetWorld().GetObjects())
        {
            renderables.AddRange(node.GetRenderables(in_frustum));
        }
        return renderables;
    }

    public override void Draw()
    {
    }
}
