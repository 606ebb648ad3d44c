using System.Collections.Generic;

using Microsoft.Xna.Framework;

using CraftStudioCommon;
using CraftStudioCommon.ProjectData;

sealed partial class MapComponent
{
    #region Methods
    public CraftStudio.Render.Map.MapRenderer GetMapRenderer()
    {
        return this.MapRenderer;
    }

    public CraftStudioCommon.ProjectData.Map GetMap()
    {
        return this.MapRenderer.Map;
    }

    public void SetMap(CraftStudioCommon.ProjectData.Map map)
    {
        this.MapRenderer.Map = map;
    }

    public TileSet GetTileSet()
    {
        return this.MapRenderer.TileSet;
    }

    /// <summary>
    /// The old tileset's texture is released before the new one is taken, so the cache counts
    /// stay balanced.
    /// </summary>
    public void SetTileSet(TileSet tileSet)
    {
        if (this.MapRenderer.TileSet != null)
        {
            this.gameObject.GetWorld().Textures.ReleaseTexture(this.MapRenderer.TileSet.Id);
        }

        this.MapRenderer.TileSet = tileSet;
        this.MapRenderer.TileSetTexture = (tileSet != null) ? this.gameObject.GetWorld().Textures.GetTexture(tileSet.Id, tileSet.Texture.RawData) : null;
    }

    /// <summary>
    /// Gives, for each camera, the chunk its position falls in. The position is brought into the
    /// map's own space first, so a moved, turned or scaled map builds the chunks near the cameras.
    /// </summary>
    private List<IntVector3> GetCenterChunks()
    {
        List<IntVector3> centerChunks = new List<IntVector3>();

        Matrix worldToMap = Matrix.Invert(this.gameObject.GetPrimaryComponent().GetWorldMatrix());
        foreach (CraftStudio.Render.Camera.Camera camera in this.gameObject.GetWorld().GetRenderer().Cameras)
        {
            centerChunks.Add(this.MapRenderer.GetProximityCubeCenterChunk(Vector3.Transform(camera.Position, worldToMap)));
        }

        return centerChunks;
    }

    public override void OnRelease()
    {
        if (this.MapRenderer.TileSet != null)
        {
            this.gameObject.GetWorld().Textures.ReleaseTexture(this.MapRenderer.TileSet.Id);
        }
        base.OnRelease();
    }
    #endregion
}
