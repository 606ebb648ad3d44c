namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Values count from 0 in order, so reordering changes stored data.
    /// </summary>
    public enum BlockUVUnwrapMode : byte
    {
        /// <summary>
        /// The texel is black
        /// </summary>
        Collapsed,

        /// <summary>
        /// The whole texture is drawn in the texel
        /// The texture is resized automatically if needed
        /// </summary>
        Full,

        /// <summary>
        /// You define the position and scale of the texture
        /// Can make the texel black also
        /// </summary>
        Custom
    };
}
