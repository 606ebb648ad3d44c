/*
 * Shows a map asset on its game object and exposes the component to Lua as mapRenderer. The
 * constructor looks the map up in the game package, builds a map renderer on the world renderer,
 * and copies the tileset, its texture and the opacity onto it. Draw wraps the renderer's own draw
 * with the object's world matrix pushed on and popped off the world renderer.
 */
using System;
using System.Collections.Generic;

using NLua;

using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;

using CraftStudio.Render.Map;

sealed partial class MapComponent : ScriptComponent, CraftStudio.Render.IRenderable
{
    private CraftStudio.Render.Map.MapRenderer MapRenderer;

    /// <summary>
    /// Initializes a new instance of the <see cref="MapComponent"/> class.
    /// </summary>
    public MapComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.MapRenderer mapRendererComponent)
        : base(gameObject)
    {
        // Initialize
        this.gameObject.GetLuaObject()["mapRenderer"] = this.luaTable;
        
        // Load
        CraftStudioCommon.ProjectData.Map map;
        // If the map does not exist, we initialize an empty renderer.
        if (!this.gameObject.GetWorld().GetHost().GamePackage.TryGetAsset<CraftStudioCommon.ProjectData.Map>(mapRendererComponent.MapId, out map))
        {
            // A missing map is not an error: the renderer gets no map and no tileset, so Draw
            // returns early every frame.
            this.MapRenderer = new CraftStudio.Render.Map.MapRenderer(this.gameObject.GetWorld().GetRenderer(), null);
        }
        else
        {
            // Get the tileset
            TileSet tileSet;
            if (!this.gameObject.GetWorld().GetHost().GamePackage.TryGetAsset<TileSet>(map.TileSetId, out tileSet))
            {
                // A map with no tileset in the package stops construction, unlike a map that is
                // missing altogether.
                throw new ContentException("Unable to find the tileset. Id = " + map.TileSetId);
            }

            // Apply the component values.
            this.MapRenderer = new CraftStudio.Render.Map.MapRenderer(this.gameObject.GetWorld().GetRenderer(), map);

            this.MapRenderer.TileSet = tileSet;
            // The texture comes from the world's texture cache, keyed by the tileset id, so maps
            // sharing a tileset share a texture.
            this.MapRenderer.TileSetTexture = this.gameObject.GetWorld().Textures.GetTexture(this.MapRenderer.TileSet.Id, this.MapRenderer.TileSet.Texture.RawData);
            this.MapRenderer.Opacity = mapRendererComponent.Opacity;
        }
        // Set on both paths, so even the empty renderer holds a callback bound to GetCenterChunks.
        this.MapRenderer.GetCameraCenterChunks = new Func<List<IntVector3>>(GetCenterChunks);
    }

    public float Opacity { get { return this.MapRenderer.Opacity; } }

    #region Methods
    /// <summary>
    /// Draws this component.
    /// </summary>
    public void Draw()
    {
        if (this.MapRenderer == null)
        {
            return;
        }
        // Without a tileset (none found, or none set yet) nothing is drawn.
        if (this.MapRenderer.TileSet == null)
        {
            return;
        }
        
        // Push and pop must pair; without the pop, later draws would inherit this object's matrix.
        this.gameObject.GetWorld().GetRenderer().PushWorldMatrix(this.gameObject.GetPrimaryComponent().GetWorldMatrix());
        this.MapRenderer.Draw();
        this.gameObject.GetWorld().GetRenderer().PopWorldMatrix();
    }

    public override void Update(float deltaTime)
    {
    }
    #endregion
}
