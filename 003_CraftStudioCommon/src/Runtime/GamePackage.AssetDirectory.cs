namespace CraftStudioCommon.Runtime
{
  public partial class GamePackage
  {
    /// <summary>
    /// Folder beside the package file that holds the asset files, one sub-folder per asset type.
    /// </summary>
    public const string AssetDirectoryName = "Assets";
  }
}
