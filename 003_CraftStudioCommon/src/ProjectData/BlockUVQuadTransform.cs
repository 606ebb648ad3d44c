namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Values are bit flags and can be combined; 3 is skipped, so Rotate270 is 4, not 3.
    /// </summary>
    public enum BlockUVQuadTransform : byte
    {
        /// <summary>
        /// No transform
        /// </summary>
        None = 0,

        /// <summary>
        /// Rotate 90° to the right
        /// </summary>
        Rotate90 = 1,

        /// <summary>
        /// Rotate 180°
        /// </summary>
        Rotate180 = 2,

        /// <summary>
        /// Rotate 270° (or 90° to the left)
        /// </summary>
        Rotate270 = 4,

        /// <summary>
        /// A mirror can be OR-ed with a rotation, for example 1 | 8 = 9.
        /// </summary>
        MirrorHorizontal = 8,

        MirrorVertical = 16
    };
}
