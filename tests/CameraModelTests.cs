/*
 * Runs the sample game for a few frames through GameRunner and checks what its scripts and
 * renderer did: the Lua globals the scripts set, the renderer's cameras and viewports, pixels read
 * back from the back buffer, and rays against model renderers. Game writes a one-script game to a
 * fresh temporary folder and lets a test change the package before it is saved; WriteGame is used
 * when no change is needed. A check callback runs after the frames, and a second callback runs on
 * each drawn frame to sample pixels or poses. A few tests build ModelAnimationPlayback, ModelBlock
 * or the render Camera directly, with no running game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftStudio.Render.Model;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Runtime;
using Microsoft.Xna.Framework;
using Xunit;

/// <summary>Cameras and model renderers driven from scripts: projection, viewports, rays, models, animations.</summary>
public class CameraModelTests
{
    /// <summary>The sample game with one script, its package changed by edit before it is written.</summary>
    static string Game(string lua, Action<GamePackage> edit)
    {
        // Each call gets its own temporary folder, so the script file and the saved game of one
        // test never collide with another's.
        string dir = Directory.CreateTempSubdirectory("game").FullName, file = Path.Combine(dir, "Script.lua");
        File.WriteAllText(file, lua);
        var package = SampleGame.Build(new[] { file });
        // The edit must run before Save, since the runner loads the game from what is written to
        // dir.
        edit(package);
        SampleGame.Save(package, dir);
        return dir;
    }

    /// <summary>
    /// Single throws unless exactly one node in the package's scene carries the name.
    /// </summary>
    static SceneNode Node(GamePackage package, string name) =>
        ((Scene)package.Assets[SampleGame.SceneId]).NodeTree.NodesById.Values.Single(n => n.Name == name);

    /// <summary>
    /// Looks in the running world's scene tree, not in the package, so it sees the live Crate and
    /// its first ModelComponent.
    /// </summary>
    static ModelComponent Crate(GameHost host) =>
        (ModelComponent)host.World.GetSceneTree().NodesById.Values.Single(o => o.Name == "Crate").GetComponentsByType(typeof(ModelComponent))[0];

    /// <summary>The Lua globals of those names, numbers as doubles rounded to 3 places.</summary>
    static object[] Globals(GameHost host, params string[] names) =>
        names.Select(n => host.World.GetScriptApi().Lua[n]).Select(v => v is double || v is long ? Math.Round(Convert.ToDouble(v), 3) : v).ToArray();

    [Fact]
    public void SceneCameraStartsFromItsDataAndGivesARayAtOnce()
    {
        string dir = Game(@"function asset:Start()
  local cam = TX.FindGameObject('Camera').camera
  ortho = cam:GetProjectionMode() == ProjectionMode.Orthographic
  fov, scale = cam:GetFOV(), cam:GetOrthographicScale()
  vx, vw = cam:GetRenderViewportPosition().x, cam:GetRenderViewportSize().x
  dz = cam:CreateRay(Vector2:New(600, 240)).direction.z
end", package =>
        {
            // The camera's data is set to orthographic, FOV 60, scale 7 and the right half of the
            // window, so the script and the renderer must both start from these values and not
            // from defaults.
            var camera = Node(package, "Camera").AllComponents.OfType<Camera>().Single();
            (camera.ProjectionMode, camera.FOV, camera.OrthographicScale) = (Camera.CameraProjectionMode.Orthographic, 60, 7);
            (camera.RenderViewportPosition, camera.RenderViewportSize) = (new Vector2(0.5f, 0), new Vector2(0.5f, 1));
        });
        GameRunner.Run(dir, 2, host =>
        {
            var render = host.World.GetRenderer().Cameras.Single();
            Assert.Equal(CraftStudio.Render.Camera.ProjectionMode.Orthographic, render.ProjectionMode);
            // The data holds the FOV in degrees, the render camera in radians.
            Assert.Equal(MathHelper.ToRadians(60), render.FOV, 5);
            // Position x 0.5 and size 0.5 by 1 of the 800 by 480 window give x 400, width 400 and
            // the full height of 480.
            Assert.Equal(new Rectangle(400, 0, 400, 480), render.Viewport.Bounds);
            // The ray at x 600 goes through the middle of the right-half viewport; its direction z
            // of -0.955 matches -cos 0.3, the forward direction of the scene camera pitched down
            // 0.3, which an orthographic ray keeps wherever it starts.
            Assert.Equal(new object[] { true, 60.0, 7.0, 0.5, 0.5, -0.955 }, Globals(host, "ortho", "fov", "scale", "vx", "vw", "dz"));
        });
    }

    [Fact]
    public void ScriptsSetTheProjectionAndTwoCamerasShareTheWindow()
    {
        // Filled by the draw callback on every frame, so after the run it holds the last frame's
        // back buffer.
        Color[] pixels = null;
        GameRunner.Run(GameRunner.WriteGame(@"function asset:Start()
  local cam = TX.FindGameObject('Camera').camera
  cam:SetRenderViewportSize(0.5, 1)
  local side = TX.CreateGameObject('Side')
  side.transform:SetPosition(Vector3:New(0, 0.5, 6))
  local c = side:CreateComponent('Camera')
  c:SetRenderViewportPosition(0.5, 0.25)
  c:SetRenderViewportSize(0.5, 0.5)
  c:SetProjectionMode(ProjectionMode.Orthographic)
  c:SetOrthographicScale(3)
  c:SetFOV(30)
  fov, scale, ortho = c:GetFOV(), c:GetOrthographicScale(), c:GetProjectionMode() == ProjectionMode.Orthographic
  dz = c:CreateRay(Vector2:New(400, 240)).direction.z
end"), 3, host =>
        {
            var cameras = host.World.GetRenderer().Cameras;
            // The side camera's position 0.5, 0.25 and size 0.5, 0.5 give x 400, y 0.25 × 480 =
            // 120, width 400 and height 240; the scene camera keeps the left half.
            Assert.Equal(new[] { new Rectangle(0, 0, 400, 480), new Rectangle(400, 120, 400, 240) }, cameras.Select(c => c.Viewport.Bounds));
            Assert.Equal(CraftStudio.Render.Camera.ProjectionMode.Orthographic, cameras[1].ProjectionMode);
            // The side camera's orientation is never set, and its orthographic ray points straight
            // along -z.
            Assert.Equal(new object[] { 30.0, 3.0, true, -1.0 }, Globals(host, "fov", "scale", "ortho", "dz"));
            // The crate is drawn in both viewports; above the side one nothing is drawn.
            Assert.Contains(pixels.Skip(200 * 800).Take(400), p => p != Color.Black);
            // Row 240, column 600 is the centre of the side viewport (400 + 200, 120 + 120); row
            // 100 lies above that viewport's top at 120, in the right half that the scene camera
            // no longer covers.
            Assert.NotEqual(Color.Black, pixels[240 * 800 + 600]);
            Assert.Equal(Color.Black, pixels[100 * 800 + 600]);
        }, (game, frame) =>
        {
            // Sized to the whole 800 by 480 back buffer, row after row, so pixel (x, y) sits at y
            // × 800 + x.
            pixels = new Color[800 * 480];
            game.GraphicsDevice.GetBackBufferData(pixels);
        });
    }

    [Fact]
    public void RayThroughTheScreenCentreHitsTheModelAndOneBesideItMisses()
    {
        // IntersectsModelRenderer gives the distance and the hit face's normal, or nil on a miss;
        // x 550 is 150 pixels right of the centre and misses the crate.
        GameRunner.Run(GameRunner.WriteGame(@"function asset:Update()
  local cam, crate = TX.FindGameObject('Camera').camera, TX.FindGameObject('Crate').modelRenderer
  distance, normal = cam:CreateRay(Vector2:New(400, 240)):IntersectsModelRenderer(crate)
  normal = tostring(normal)
  missed = cam:CreateRay(Vector2:New(550, 240)):IntersectsModelRenderer(crate) == nil
end"), 2, host =>
        {
            // From the near plane of the camera at (0, 3, 10), pitched down 0.3, to the crate's front at z = 0.5.
            Assert.Equal(new object[] { Math.Round((9.90447 - 0.5) / Math.Cos(0.3), 3), "(0, 0, 1)", true }, Globals(host, "distance", "normal", "missed"));
        });
    }

    [Fact]
    public void ScriptsSwitchTheModelSetItsOpacityAndFindABlock()
    {
        GameRunner.Run(GameRunner.WriteGame(@"function asset:Start()
  local crate = TX.FindGameObject('Crate').modelRenderer
  same = crate:GetModel() == TX.FindAsset('Models/Crate')
  crate:SetOpacity(0.5); opacity = crate:GetOpacity()
  lid = tostring(crate:GetBlockTransform('Lid').position)
  local other = TX.CreateGameObject('Other'):CreateComponent('ModelRenderer')
  before = other:GetModel()
  other:SetModel(TX.FindAsset('Models/Crate'))
  after = other:GetModel() == TX.FindAsset('Models/Crate')
  crate:SetModel(nil)
  cleared = crate:GetModel() == nil
end"), 2, host =>
        {
            // before is nil because a fresh ModelRenderer has no model, and clearing the crate's
            // model also drops its render node tree.
            Assert.Equal(new object[] { true, 0.5, "(0, 1.125, 0)", null, true, true }, Globals(host, "same", "opacity", "lid", "before", "after", "cleared"));
            Assert.Null(Crate(host).Renderer.ModelNodeTree);
            // Only the other renderer still holds the model's texture.
            host.World.Textures.ReleaseTexture(SampleGame.ModelId);
            // A second release finds no entry left, so the first release dropped the last
            // reference and the crate's SetModel(nil) had already given back its own.
            Assert.Throws<KeyNotFoundException>(() => host.World.Textures.ReleaseTexture(SampleGame.ModelId));
        });
    }

    [Fact]
    public void AnimationPlaysOnceAndTheDrawnPoseFollowsItsKeyFramesFrameByFrame()
    {
        string dir = Game(@"function asset:Start()
  local crate = TX.FindGameObject('Crate').modelRenderer
  crate:SetAnimation(TX.FindAsset('Models/Crate Open'))
  same = crate:GetAnimation() == TX.FindAsset('Models/Crate Open')
  duration = crate:GetAnimationDuration()
  crate:StopAnimationPlayback()
  crate:SetAnimationTime(0.4)
  crate:StartAnimationPlayback(false)
  self.crate = crate
end
function asset:Update()
  time, playing = self.crate:GetAnimationTime(), self.crate:IsAnimationPlaying()
end", package =>
        {
            // The lid rises linearly to key frame 15, then goes back down towards key frame 0.
            var lid = ((ModelAnimation)package.Assets[SampleGame.AnimationId]).NodeAnimationByNodeNames["Lid"];
            // Linear keys make the lid's height a straight line between key frames, and clearing
            // the orientation keys leaves only the rise and fall that the per-frame check
            // computes.
            foreach (var key in lid.PositionKeyFrames.Values) key.InterpolationMode = InterpolationMode.Linear;
            lid.OrientationKeyFrames.Clear();
        });
        // One entry per drawn frame: the playback time and the height of the lid's top, measured
        // by a downward ray.
        var poses = new List<(float time, float lidTop)>();
        GameRunner.Run(dir, 50, host =>
        {
            // The script rewinds to 0.4 and plays once, so after 50 frames the time rests at the
            // 1.0 duration and playback has stopped.
            Assert.Equal(new object[] { true, 1.0, 1.0, false }, Globals(host, "same", "duration", "time", "playing"));
            // More than five distinct times shows that poses were sampled while the animation ran,
            // not only after it stopped.
            Assert.True(poses.Select(p => p.time).Distinct().Count() > 5);
            foreach (var (time, lidTop) in poses)
            {
                // At 30 frames a second, time 0.4 is frame 12, so delta is 0.25 × 12 / 15 = 0.2
                // and the top is at 0.95; time 0.8 is frame 24, so delta is 0.25 × 6 / 15 = 0.1
                // and the top is at 0.85.
                float frame = time * 30, delta = 0.25f * (frame < 15 ? frame / 15 : (30 - frame) / 15);
                Assert.Equal(0.75f + delta, lidTop, 3);
            }
        }, (game, frame) =>
        {
            // A ray from y 5 straight down hits the lid's top, so 5 minus its distance is the
            // top's height.
            Crate(game).Renderer.RayHitTest(new Ray(new Vector3(0, 5, 0), -Vector3.UnitY), out float distance, out _);
            poses.Add((Crate(game).GetAnimationTime(), 5 - distance));
        });
    }

    [Fact]
    public void ASeeThroughModelShowsWhatIsDrawnAfterItBehindIt()
    {
        // The crate comes before the ground in the scene, whose floor lies behind it on screen. Once the map's chunks
        // are built (their pending work is finished first), the crate is drawn opaque, then hidden, then at half opacity.
        var seen = new List<Vector3>();
        GameRunner.Run(GameRunner.WriteGame("function asset:Update() end"), 40, null, (game, frame) =>
        {
            // Pending graphics work is flushed one frame ahead, so the chunks are built by frame
            // 37, the first one sampled.
            if (frame == 36) GameRunner.FlushGraphicsWork();
            if (frame < 37) return;
            var pixels = new Color[800 * 480];
            game.GraphicsDevice.GetBackBufferData(pixels);
            seen.Add(pixels[220 * 800 + 400].ToVector3());
            // The opacity set here shows in the next frame's capture: frame 37 is sampled with the
            // crate opaque, 38 with it hidden and 39 at half opacity, giving seen[0], seen[1] and
            // seen[2].
            Crate(game).Renderer.Opacity = frame == 37 ? 0 : 0.5f;
        });
        // With the crate hidden, the floor behind it must still show; otherwise the blend check
        // would compare against black.
        Assert.NotEqual(Vector3.Zero, seen[1]);
        // Half opacity must land midway between the crate alone and the floor alone, within 0.02.
        Assert.True(Vector3.Distance((seen[0] + seen[1]) / 2, seen[2]) < 0.02f, string.Join(" ", seen));
    }

    [Fact]
    public void ATimeOnAKeyFrameShowsThatKeyFrame()
    {
        var tree = new NodeTree<ModelNode>(0);
        var node = new ModelNode(tree, tree.GenerateNextNodeId(), ushort.MaxValue, "N");
        var nodeAnimation = new ModelNodeAnimation();
        nodeAnimation.SetPositionKeyFrame(0, Vector3.Zero);
        nodeAnimation.SetPositionKeyFrame(15, Vector3.One);
        var animation = new ModelAnimation(1) { Duration = 30 };
        animation.NodeAnimationByNodeNames["N"] = nodeAnimation;
        // Key frames hold their value up to the next one (constant interpolation).
        var playback = new ModelAnimationPlayback(animation) { Time = 0.5f };
        // Time 0.5 is frame 15 of the 30, exactly on the second key, so the pose must take that
        // key's value and not still hold key 0's.
        playback.GetNodePose(node, out var position, out _, out _, out _, out _);
        Assert.Equal(Vector3.One, position);
    }

    [Fact]
    public void DestroyedCameraAndModelLeaveTheRendererAndReleaseTheTexture()
    {
        GameRunner.Run(GameRunner.WriteGame(@"function asset:Update()
  if TX.FindGameObject('Crate') then
    TX.Destroy(TX.FindGameObject('Camera').camera)
    TX.Destroy(TX.FindGameObject('Crate'))
  end
end"), 3, host =>
        {
            Assert.Empty(host.World.GetRenderer().Cameras);
            Assert.Empty(host.World.GetCameraComponents());
            Assert.Throws<KeyNotFoundException>(() => host.World.Textures.ReleaseTexture(SampleGame.ModelId));
        });
    }

    [Fact]
    public void RayMeetsTheModelAsItIsPlacedTurnedAndScaled()
    {
        // Scaled 2 and turned 90 degrees about x, the lid (on top in the model) faces +z: 2 wide, its face at z 1.5.
        GameRunner.Run(GameRunner.WriteGame(@"function asset:Start()
  local crate = TX.FindGameObject('Crate')
  crate.transform:SetPosition(Vector3:New(3, 1, 0))
  crate.transform:SetOrientation(Quaternion:FromAxisAngle(Vector3:New(1, 0, 0), 90))
  crate.transform:SetLocalScale(Vector3:New(2, 2, 2))
  local back = Vector3:New(0, 0, -1)
  lid = Ray:New(Vector3:New(3, 1, 10), back):IntersectsModelRenderer(crate.modelRenderer)
  edge = Ray:New(Vector3:New(3.9, 1, 10), back):IntersectsModelRenderer(crate.modelRenderer)
  missed = Ray:New(Vector3:New(4.1, 1, 10), back):IntersectsModelRenderer(crate.modelRenderer) == nil
end"), 1, host =>
        {
            Assert.Equal(new object[] { 8.5, 8.5, true }, Globals(host, "lid", "edge", "missed"));
        });
    }

    [Fact]
    public void PlaybackLoopsOrStopsAtTheEndAndKeyFramesWrapAround()
    {
        var tree = new NodeTree<ModelNode>(0);
        var node = new ModelNode(tree, tree.GenerateNextNodeId(), ushort.MaxValue, "N");
        var nodeAnimation = new ModelNodeAnimation();
        nodeAnimation.SetPositionKeyFrame(10, new Vector3(0, 1, 0));
        nodeAnimation.SetPositionKeyFrame(20, new Vector3(0, 3, 0));
        foreach (var key in nodeAnimation.PositionKeyFrames.Values) key.InterpolationMode = InterpolationMode.Linear;
        var animation = new ModelAnimation(1) { Duration = 30 };
        animation.NodeAnimationByNodeNames["N"] = nodeAnimation;
        // Loop keeps its default here, and the wrap-around below shows that the default loops.
        var playback = new ModelAnimationPlayback(animation) { IsPlaying = true };
        Func<float> y = () => { playback.GetNodePose(node, out var p, out _, out _, out _, out _); return p.Y; };

        playback.Update(0.5f);
        // Time 0.5 is frame 15, halfway between key 10 (y 1) and key 20 (y 3), so y is 2.
        Assert.Equal(2, y(), 3);
        // Past the end a looping playback starts over: frame 3 lies 13 of the 20 frames from key 20 round to key 10.
        playback.Update(0.6f);
        // Time 1.1 passes the end at 1 and wraps to 0.1.
        Assert.Equal(0.1f, playback.Time, 3);
        // Frame 3 is 13 / 20 = 0.65 of the way from y 3 back to y 1, which gives 3 − 2 × 0.65 =
        // 1.7.
        Assert.Equal(3 - 2 * 0.65f, y(), 3);
        animation.HoldLastKeyframe = true;
        playback.Time = 25 / 30f;
        // With HoldLastKeyframe set, frame 25, past the last key, keeps y 3 instead of blending
        // back towards key 10.
        Assert.Equal(3, y(), 3);

        playback.Loop = false;
        playback.Update(1);
        // Without looping, an update past the end clamps Time to 1 and stops the playback.
        Assert.Equal((1f, false), (playback.Time, playback.IsPlaying));
        playback.Update(1);
        // Once playback has stopped at the end, further updates leave Time at 1.
        Assert.Equal(1f, playback.Time);
    }

    [Fact]
    public void ATaperedModelBoxKeepsItsEightCorners()
    {
        // Tapered either way along X or Y, each end face still meets the side faces' tapered corners.
        foreach (var distort in new[] { new Vector2(0.5f, 0), new Vector2(-0.5f, 0), new Vector2(0, 0.5f), new Vector2(0, -0.5f) })
        {
            var block = new ModelBlock();
            block.Setup(new IntVector3(16, 8, 4), distort, Vector2.One, new Point[6], new BlockUVQuadTransform[6], BlockUVUnwrapMode.Custom);
            // Eight distinct positions means the faces share their corners; any mismatch would add
            // extra positions.
            Assert.Equal(8, block.Vertices.Select(v => v.Position).Distinct().Count());
        }
    }

    [Fact]
    public void ClipPlanesSetAfterTheProjectionWasReadReachIt()
    {
        var camera = new CraftStudio.Render.Camera.Camera { Viewport = new Microsoft.Xna.Framework.Graphics.Viewport(0, 0, 800, 400) };
        // The defaults read here are a quarter-pi FOV, an aspect of 800 / 400 = 2, a near plane of
        // 0.1 and a far plane of 1000.
        Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 2, 0.1f, 1000), camera.ProjectionMatrix);
        camera.NearPlane = 1;
        // Setting a plane after the matrix was read must rebuild the matrix, so a matrix cached
        // from the first read would fail here.
        Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 2, 1, 1000), camera.ProjectionMatrix);
        camera.FarPlane = 50;
        Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 2, 1, 50), camera.ProjectionMatrix);
    }
}
