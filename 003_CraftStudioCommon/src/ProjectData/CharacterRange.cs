namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// A run of consecutive characters of a font, StartCharacter to EndCharacter inclusive, with
    /// one CharacterInfo each. The glyph cells of the ranges follow each other in the texture.
    /// </summary>
    public struct CharacterRange
    {
        public int StartCharacter;
        public int EndCharacter;
        public CharacterInfo[] CharacterInfos;
    }

    /// <summary>
    /// Horizontal extent of a glyph inside its cell, in texels; an EndOffset of 0 means the glyph
    /// runs to the right edge of the cell.
    /// </summary>
    public class CharacterInfo
    {
        public int StartOffset;
        public int EndOffset;
    }
}
