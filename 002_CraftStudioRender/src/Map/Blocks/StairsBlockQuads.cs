namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Quad slots of the stairs block, in the order of the shape's UV offsets in the tile set (the
    /// inverted stairs block uses the same slots by number).
    /// </summary>
    public enum StairsBlockQuads
    {
        Front,
        Step0,
        Step1,
        Step1Vert,
        Step2,
        Step2Hor,
        Bottom,
        Right,
        Left,
        Back
    }
}
