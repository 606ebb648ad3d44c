/*
 * Entry point that parses a debug switch and a projectdir value into the static settings,
 * defaulting to CookedGame without debug, then runs a GameHost with them and disposes it on exit.
 */
using System;

internal static class Program
{
    public static string ProjectPath = @"CookedGame";
    public static bool IsDebug = false;

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        var options = new Mono.Options.OptionSet()
        {
            { "debug", v => IsDebug = v != null },
            { "projectdir=", dir => ProjectPath = dir }
        };

        options.Parse(args);

        using (var game = new GameHost(ProjectPath, IsDebug))
            game.Run();
    }
}
