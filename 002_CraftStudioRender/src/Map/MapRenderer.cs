using CraftStudioCommon;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Map
{
    /// <summary>
    /// Draws the chunks of one map with its tile set's texture.
    /// </summary>
    public class MapRenderer : BaseMapRenderer
    {
        CraftStudioCommon.ProjectData.Map mMap;

        /// <summary>
        /// The map may be null; nothing is drawn until there is a map, a tile set and its texture.
        /// </summary>
        public MapRenderer(Renderer _renderer, CraftStudioCommon.ProjectData.Map _map)
            : base(_renderer)
        {
            mMap                            = _map;
        }

        public CraftStudioCommon.ProjectData.Map Map
        {
            get
            {
                return mMap;
            }

            set
            {
                // The built meshes belong to the old map.
                mMap                        = value;
                ClearAllRenderedChunks();
            }
        }

        public Texture2D            TileSetTexture { get; set; }

        public override void Draw()
        {
            if (Map == null || TileSet == null || TileSetTexture == null || Opacity <= 0)
                return;

            Renderer.SetTexture(TileSetTexture);
            Renderer.SetColor(ColorModulation, Opacity);
            RenderChunks(Map.Chunks, new Vector2(TileSetTexture.Width, TileSetTexture.Height));
        }

        /// <summary>
        /// Picks a block of this map with a ray given in the map's space.
        /// </summary>
        public bool                 RayIntersects(Ray _ray, ref IntVector3 _vHitBlockPosition, ref IntVector3 _vAdjacentBlockPosition, ref float _fClosestIntersection, ref Vector3 _vNormal)
        {
            if (Map == null)
                return false;

            return RayIntersects(_ray, Map.Chunks, out _vHitBlockPosition, out _vAdjacentBlockPosition, out _fClosestIntersection, out _vNormal);
        }
    }
}
