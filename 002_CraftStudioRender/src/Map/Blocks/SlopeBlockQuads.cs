namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Quad slots of the slope block, in the order of the shape's UV offsets in the tile set.
    /// </summary>
    public enum SlopeBlockQuads
    {
        Front,
        Right,
        Slope,
        Left,
        Bottom
    }
}
