using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// One window at a time: GameHost changes the process's current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the real GameHost on a cooked game written to a temporary folder, for a number of frames.</summary>
static class GameRunner
{
    /// <summary>Writes the sample game with one scripted behaviour per Lua source; returns its folder.</summary>
    public static string WriteGame(params string[] luaSources)
    {
        string dir = Directory.CreateTempSubdirectory("game").FullName;
        var files = luaSources.Select((source, i) => Path.Combine(dir, "Script" + i + ".lua")).ToList();
        for (int i = 0; i < files.Count; i++) File.WriteAllText(files[i], luaSources[i]);
        SampleGame.Write(dir, files);
        return dir;
    }

    /// <summary>
    /// Runs the game in the folder for the given number of frames, then hands the host to check before it is
    /// disposed; onDraw sees each drawn frame.
    /// </summary>
    public static void Run(string dir, int frames, Action<GameHost> check = null, Action<GameHost, int> onDraw = null)
    {
        string cwd = Directory.GetCurrentDirectory();
        var host = new GameHost(dir, false);
        host.Components.Add(new FrameHook(host, frames, onDraw));
        try
        {
            host.Run();
            check?.Invoke(host);
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
            FlushGraphicsWork();
            host.Dispose();
            FlushGraphicsWork();
        }
    }

    /// <summary>Runs the sample game with the given scripts and returns the Lua global of that name.</summary>
    public static object RunScripts(int frames, string global, params string[] luaSources)
    {
        object value = null;
        Run(WriteGame(luaSources), frames, host => value = host.World.GetScriptApi().Lua[global]);
        return value;
    }

    /// <summary>
    /// MonoGame runs the work that other threads hand to the UI thread (the map's chunk buffers), and deletes
    /// the GL contexts of disposed devices, in its next loop: that would be the next test's game. Do both now.
    /// </summary>
    static void FlushGraphicsWork()
    {
        const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", Static).Invoke(null, null);
        typeof(GraphicsDevice).GetMethod("DisposeContexts", Static).Invoke(null, null);
    }

    sealed class FrameHook : DrawableGameComponent
    {
        readonly int frames;
        readonly Action<GameHost, int> onDraw;
        int frame;

        public FrameHook(GameHost host, int frames, Action<GameHost, int> onDraw) : base(host)
        {
            this.frames = frames;
            this.onDraw = onDraw;
            DrawOrder = int.MaxValue;
        }

        public override void Draw(GameTime gameTime)
        {
            onDraw?.Invoke((GameHost)Game, frame);
            if (++frame >= frames) Game.Exit();
        }
    }
}
