/*
 * Runs the cooked sample game with a one-line script and checks the window title, the startup
 * scene's objects and components, the camera, script updates, and that the back buffer holds a
 * non-black pixel. A directory without a package, or a package without its startup scene, must
 * fail with the error shown.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

/// <summary>The runtime opens a cooked game and runs its startup scene in a window.</summary>
public class RuntimeTests
{
    [Fact]
    public void StartupSceneRunsAndDraws()
    {
        Color[] pixels = null;
        GameRunner.Run(GameRunner.WriteGame("function asset:Update() frames = (frames or 0) + 1 end"), 5, host =>
        {
            Assert.Equal("Sample Game", host.Window.Title);
            var objects = host.World.GetSceneTree().NodesById.Values;
            Assert.Equal(new[] { "Behaviors", "Camera", "Crate", "Ground", "Text" }, objects.Select(o => o.Name).OrderBy(n => n));
            Assert.Single(objects.Single(o => o.Name == "Crate").GetComponentsByType(typeof(ModelComponent)));
            Assert.Single(objects.Single(o => o.Name == "Ground").GetComponentsByType(typeof(MapComponent)));
            Assert.Single(host.World.GetRenderer().Cameras);
            Assert.True(Convert.ToInt32(host.World.GetScriptApi().Lua["frames"]) >= 4);
            Assert.Contains(pixels, p => p != Color.Black);
        }, (game, frame) =>
        {
            var pp = game.GraphicsDevice.PresentationParameters;
            // The buffer is allocated from the presentation size each frame, so the check sees the
            // last frame's copy.
            pixels = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
            game.GraphicsDevice.GetBackBufferData(pixels);
        });
    }

    [Fact]
    public void MissingPackageOrStartupSceneEndsWithTheCodesError()
    {
        Assert.ThrowsAny<IOException>(() => GameRunner.Run(Directory.CreateTempSubdirectory("empty").FullName, 1));

        string dir = Directory.CreateTempSubdirectory("noscene").FullName;
        var package = SampleGame.Build(new[] { Path.Combine(AppContext.BaseDirectory, "sample", "sample.lua") });
        package.Assets.Remove(SampleGame.SceneId);
        package.AssetFQNames.Remove(SampleGame.SceneId);
        // The scene's asset and its name entry were both removed, so the saved package has no
        // startup scene.
        SampleGame.Save(package, dir);
        Assert.Contains("Can't find the scene", Assert.Throws<ContentException>(() => GameRunner.Run(dir, 1)).Message);
    }
}
