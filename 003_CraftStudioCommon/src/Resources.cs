namespace CraftStudioCommon
{
    /// <summary>
    /// Texts shown to the user: the names of the default controls of a new project.
    /// </summary>
    internal static class Resources
    {
        internal const string DefaultControl_LeftRightMove = "Move Left/Right";
        internal const string DefaultControl_ForwardBackMove = "Move Forward/Back";
        internal const string DefaultControl_LeftClickInteract = "Interact";
    }
}
