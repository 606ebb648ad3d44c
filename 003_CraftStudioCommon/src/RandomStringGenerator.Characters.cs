namespace CraftStudioCommon
{
  public static partial class RandomStringGenerator
  {
    /// <summary>
    /// The 62 characters GenerateString picks from.
    /// </summary>
    private const string AvailableCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
  }
}
