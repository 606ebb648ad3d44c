namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Quad slots of the slope corner block, in the order of the shape's UV offsets in the tile
    /// set.
    /// </summary>
    public enum SlopeCornerBlockQuads
    {
        Front,
        Right,
        Slope,
        BottomCorner,
        CornerFace
    }
}
