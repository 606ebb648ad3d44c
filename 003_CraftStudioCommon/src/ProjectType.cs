/*
 * Two project kinds with int values: Game is 0 and Movie 1.
 */
namespace CraftStudioCommon
{
    public enum ProjectType
    {
        Game,
        Movie
    }
}
