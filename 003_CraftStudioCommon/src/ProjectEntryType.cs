/*
 * Byte codes for project entry kinds, fixed explicitly from Model 0 to Font 9.
 */
namespace CraftStudioCommon
{
    public enum ProjectEntryType : byte
    {
        Model = 0,
		Map = 1,
		Scene = 2,
		TileSet = 3,
        Document = 4,
        Sprite = 5,
        ModelAnimation = 6,
        Script = 7,
        Sound = 8,
        Font = 9
    };
}
