using System;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using CraftStudio.Render.Map;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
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
    /// disposed; onDraw sees each drawn frame. Every game runs on the same thread, as in one program: SDL, GL and
    /// MonoGame's UI-thread work must not move between the threads the tests run on.
    /// </summary>
    public static void Run(string dir, int frames, Action<GameHost> check = null, Action<GameHost, int> onDraw = null)
    {
        Exception error = null;
        using var done = new ManualResetEventSlim();
        gameThreadWork.Add(() =>
        {
            try { RunHere(dir, frames, check, onDraw); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        });
        done.Wait();
        if (error != null) ExceptionDispatchInfo.Throw(error);
    }

    static readonly BlockingCollection<Action> gameThreadWork = StartGameThread();

    static BlockingCollection<Action> StartGameThread()
    {
        var work = new BlockingCollection<Action>();
        new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        return work;
    }

    static void RunHere(string dir, int frames, Action<GameHost> check, Action<GameHost, int> onDraw)
    {
        string cwd = Directory.GetCurrentDirectory();
        // MonoGame closes the sound device when a game is disposed and opens it only once per process.
        typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController").GetMethod("EnsureInitialized", Static).Invoke(null, null);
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

    const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// MonoGame runs the work that other threads hand to the UI thread, and deletes the GL contexts of disposed
    /// devices, in its next loop: that would be the next test's game. The map builds its chunks on worker threads
    /// that hold a lock while they wait for the UI thread: run their work until none is left, then delete contexts.
    /// </summary>
    internal static void FlushGraphicsWork()
    {
        var run = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", Static);
        for (int idle = 0, tries = 0; idle < 3 && tries < 1000; tries++)
        {
            run.Invoke(null, null);
            bool free = ThreadPool.PendingWorkItemCount == 0 && Monitor.TryEnter(typeof(RenderedMapChunk));
            if (free) Monitor.Exit(typeof(RenderedMapChunk));
            idle = free ? idle + 1 : 0;
            Thread.Sleep(5);
        }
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
