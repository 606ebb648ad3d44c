namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Horizontal placement of a text around its object; stored as a byte.
    /// </summary>
    public enum TextAlignment : byte
    {
        Left,
        Center,
        Right
    }
}
