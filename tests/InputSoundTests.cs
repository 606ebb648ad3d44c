/*
 * Runs the sample game with scripts that record what they see in Lua globals. Input is fed by
 * writing InputMgr fields from an Inject component after the devices have been sampled, so each
 * value reaches the next update. Other tests size the window, play sounds, and drive
 * ControlManager directly, one 0.1-second step at a time. The last test measures sound through the
 * wave file that the audio backend writes, whose path comes from the file named by ALSOFT_CONF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CraftStudioCommon;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using NLua;
using Xunit;
using XnaButton = Microsoft.Xna.Framework.Input.ButtonState;

/// <summary>Controls, mouse, typed text and the window reach scripts; sound assets play from scripts.</summary>
public class InputSoundTests
{
    /// <summary>
    /// Reaches the non-public static SetSize field of the SDL window class inside the framework's
    /// assembly.
    /// </summary>
    const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    // The scripts count their updates in n.
    static long N(GameHost host) => Convert.ToInt64(host.World.GetScriptApi().Lua["n"] ?? 0L);

    /// <summary>Added at the first draw: after update n, once the stand-in has sampled the devices, sets what update n + 1 reads.</summary>
    sealed class Inject(GameHost host, Action<GameHost, long> set) : GameComponent(host)
    {
        /// <summary>
        /// Passes the script's current update count, so set can choose its input by update number.
        /// </summary>
        public override void Update(GameTime gameTime) => set((GameHost)Game, N((GameHost)Game));
    }

    /// <summary>
    /// Added only at frame 0, so a single Inject runs for the whole game.
    /// </summary>
    static Action<GameHost, int> Injecting(Action<GameHost, long> set) => (host, frame) => { if (frame == 0) host.Components.Add(new Inject(host, set)); };

    /// <summary>
    /// Only the right button varies; the other buttons stay released and the scroll wheel stays at
    /// 0.
    /// </summary>
    static MouseState Mouse(int x, int y, XnaButton right = XnaButton.Released) => new MouseState(x, y, 0, XnaButton.Released, XnaButton.Released, right, XnaButton.Released, XnaButton.Released);

    [Fact]
    public void PackageControlsReachScripts()
    {
        var log = new List<string>();
        GameRunner.Run(GameRunner.WriteGame(@"
            function asset:Update()
                n = (n or 0) + 1
                log = log or {}
                -- + 0 turns the axis's -0 at rest into 0
                log[n] = string.format('%.4f %s %s %s', TX.GetAxis(TX.Axes.Horizontal) + 0, TX.IsButtonDown('Jump'), TX.WasButtonJustPressed('Jump'), TX.WasButtonJustReleased('Jump'))
            end"), 30, host =>
        {
            var lua = host.World.GetScriptApi().Lua;
            // The script API exposes axis names as strings and keys as Keys values.
            Assert.Equal("Horizontal", lua["TX.Axes.Horizontal"]);
            Assert.Equal(Keys.Space, lua["TX.Key.Space"]);
            var table = (LuaTable)lua["log"];
            // LuaTable indices start at 1, so log[0] holds update 1.
            for (int i = 1; i <= table.Keys.Count; i++) log.Add((string)table[i]);
        }, Injecting((host, n) => host.InputMgr.KeyboardState = n >= 3 && n < 18 ? new KeyboardState(Keys.Right, Keys.Space) : new KeyboardState()));

        // Updates 4 to 18 see Right and Space: the axis rises by sensitivity 2 a second, then falls by gravity 4 to 0.
        Assert.Equal(new[] { "0.0000 false false false", "0.0333 true true false", "0.0667 true false false" }, log.Skip(2).Take(3));
        // Each update takes 1/60 s here. Rising at 2 × 1/60 = 0.0333 takes 15 updates to reach
        // 0.5, and falling at 4 × 1/60 = 0.0667 from 0.5 reaches 0 at update 26, which log[25]
        // holds.
        Assert.Equal(new[] { "0.5000 true false false", "0.4333 false false true", "0.3667 false false false" }, log.Skip(17).Take(3));
        Assert.Equal("0.0000 false false false", log[25]);
        // Only update 4 sees Jump just pressed.
        Assert.Single(log, l => l.EndsWith("true false"));
    }

    [Fact]
    public void MouseAndTypedTextReachScripts()
    {
        // Keyed by update count and recorded after each update: whether the mouse is captured and
        // whether the cursor shows.
        var mouse = new Dictionary<long, (bool captured, bool visible)>();
        GameRunner.Run(GameRunner.WriteGame(@"
            function asset:Awake()
                typed = ''
                TX.OnTextEntered(function (c) typed = typed .. c .. '|' end)
            end
            function asset:Update()
                local p, d = TX.GetMousePosition(), TX.GetMouseDelta()
                if d.x ~= 0 and not moved then moved = p.x .. ',' .. p.y .. ' by ' .. d.x .. ',' .. d.y end
                n = (n or 0) + 1
                if n == 6 then TX.LockMouse() end
                if n == 7 then TX.SetMouseVisible(true) end
                if n == 8 then TX.UnlockMouse() TX.SetMouseVisible(false) end
            end"), 10, host =>
        {
            // A previous position of 100,90 and a current one of 120,80 give a delta of 20,-10 at
            // update 4, the first update with any movement.
            Assert.Equal("120,80 by 20,-10", host.World.GetScriptApi().Lua["moved"]);
            Assert.Equal("h|é|!|", host.World.GetScriptApi().Lua["typed"]);
        }, Injecting((host, n) =>
        {
            if (n == 3)
            {
                (host.InputMgr.PreviousMouseState, host.InputMgr.MouseState) = (Mouse(100, 90), Mouse(120, 80));
                // AddRange of the string adds each character on its own, so the callback runs once
                // per character.
                host.InputMgr.EnteredText.AddRange("hé!");
            }
            mouse[n] = (host.InputMgr.IsMouseCaptured, host.IsMouseVisible);
        }));
        // Locked at update 6, SetMouseVisible ignored while locked, unlocked and hidden at update 8.
        Assert.Equal(new[] { (false, true), (true, false), (true, false), (false, false) }, new[] { mouse[5], mouse[6], mouse[7], mouse[8] });
    }

    [Fact]
    public void ScriptsAndUsersSizeTheWindowAndItsBackBuffer()
    {
        Rectangle client = default, backBuffer = default;
        GameRunner.Run(GameRunner.WriteGame(@"
            function asset:Update()
                n = (n or 0) + 1
                local s = TX.GetSize()
                if n == 1 then before = s.x .. 'x' .. s.y TX.SetSize(900, 600) end
                if n == 3 then after = s.x .. 'x' .. s.y end
                if n == 40 then TX.SetResizable(false) TX.SetFullScreen(true) end
            end"), 42, host =>
        {
            Assert.Equal("800x480", host.World.GetScriptApi().Lua["before"]);
            // SetSize at update 1 is seen as 900x600 by update 3.
            Assert.Equal("900x600", host.World.GetScriptApi().Lua["after"]);
            Assert.False(host.Window.AllowUserResizing);
            Assert.True(host.Graphics.IsFullScreen);
        }, (host, frame) =>
        {
            // A user's resize below the minimum: the window and its back buffer stay 640x480.
            if (frame == 4) ((Delegate)typeof(Game).Assembly.GetType("Sdl+Window").GetField("SetSize", Static).GetValue(null)).DynamicInvoke(host.Window.Handle, 400, 300);
            // Sampled at frame 20, sixteen frames after the resize request.
            if (frame == 20) (client, backBuffer) = (host.Window.ClientBounds, host.GraphicsDevice.PresentationParameters.Bounds);
        });
        Assert.Equal(new Point(640, 480), client.Size);
        Assert.Equal(new Point(640, 480), backBuffer.Size);
    }

    [Fact]
    public void SoundAssetsAndInstancesPlayFromScripts()
    {
        // SoundEffect.MasterVolume is process-wide, so the finally sets it back to 1 for later
        // tests.
        try
        {
            // The script's name function turns a SoundState value back into its key, so the states
            // read as words.
            GameRunner.Run(GameRunner.WriteGame(@"
                local function name(state) for k, v in pairs(SoundState) do if v == state then return k end end end
                function asset:Awake()
                    local sound = TX.FindAsset('Sounds/Beep', 'Sound')
                    sound:Play(0.5, 0, -1)
                    local i = sound:CreateInstance()
                    i:SetVolume(0.5) i:SetPitch(-0.5) i:SetPan(0.25) i:SetLoop(true)
                    settings = i:GetVolume() .. ' ' .. i:GetPitch() .. ' ' .. i:GetPan() .. ' ' .. tostring(i:GetLoop())
                    states = name(i:GetState())
                    for _, f in ipairs({ 'Play', 'Pause', 'Resume', 'Stop' }) do i[f](i) states = states .. ' ' .. name(i:GetState()) end
                    TX.SetMasterVolume(0.25) master = TX.GetMasterVolume()
                end"), 2, host =>
            {
                var lua = host.World.GetScriptApi().Lua;
                Assert.Equal("0.5 -0.5 0.25 true", lua["settings"]);
                // A new instance is Stopped; Play, Pause, Resume and Stop then take it through
                // Playing, Paused, Playing and Stopped.
                Assert.Equal("Stopped Playing Paused Playing Stopped", lua["states"]);
                Assert.Equal(0.25, Convert.ToDouble(lua["master"]));
            });
        }
        finally { SoundEffect.MasterVolume = 1; }
    }

    // Rules: the axis follows sensitivity, gravity and snap; buttons have one-update edges; each source is read.
    static ControlManager Controls(GameHost host, params GameControl[] controls)
    {
        // Replaces the package's controls before building a ControlManager on the world, which
        // takes its controls from the package.
        host.GamePackage.Controls.Clear();
        foreach (var control in controls) host.GamePackage.Controls[control.Name] = control;
        return new ControlManager(host.World);
    }

    static float Step(ControlManager controls, GameHost host, params Keys[] keys)
    {
        host.InputMgr.KeyboardState = new KeyboardState(keys);
        // One update of 0.1 s with only the given keys held.
        controls.UpdateControls(0.1f);
        return (float)Math.Round(controls.GetAxisStates()["A"].AxisValue, 4);
    }

    [Fact]
    public void AxesFollowSensitivityGravityAndSnapAndButtonsHaveOneUpdateEdges()
    {
        GameRunner.Run(GameRunner.WriteGame(), 1, host =>
        {
            var axis = new GameControl(0, "A") { PositiveKey = Keys.Right, NegativeKey = Keys.Left, AxisSensitivity = 3, AxisGravity = 2 };
            var c = Controls(host, axis, new GameControl(1, "Key") { Type = GameControl.ControlType.Button, PositiveKey = Keys.Space });
            Keys[] right = { Keys.Right }, left = { Keys.Left }, both = { Keys.Left, Keys.Right }, none = { }, space = { Keys.Space };
            float[] Steps(params Keys[][] frames) => frames.Select(keys => Step(c, host, keys)).ToArray();
            // Sensitivity 3 × 0.1 s adds 0.3 per step, clamped at 1; on release, gravity 2 × 0.1 s
            // takes 0.2 away, so 1 becomes 0.8.
            Assert.Equal(new[] { 0.3f, 0.6f, 0.9f, 1f, 0.8f }, Steps(right, right, right, right, none));
            // Snap: reversing starts from 0; gravity stops at 0; both keys held cancel out.
            Assert.Equal(new[] { -0.3f, -0.1f, 0f, 0f, 0f }, Steps(left, none, none, both, both));
            axis.AxisSnap = false;
            // Without snap, Left only takes 0.3 off the 0.6.
            Assert.Equal(new[] { 0.3f, 0.6f, 0.3f }, Steps(right, right, left));

            var key = c.GetButtonStates()["Key"];
            string Edges(Keys[] keys) { Step(c, host, keys); return $"{key.IsDown} {key.IsPressed} {key.IsReleased}"; }
            // While held, the button is down every step but pressed only on the first; after
            // release it reads released only on the first step.
            Assert.Equal(new[] { "True True False", "True False False", "False False True", "False False False" }, new[] { Edges(space), Edges(space), Edges(none), Edges(none) });
        });
    }

    [Fact]
    public void MouseButtonsAndPadsAreReadAsTheControlsSay()
    {
        GameRunner.Run(GameRunner.WriteGame(), 1, host =>
        {
            var c = Controls(host,
                new GameControl(1, "Mouse") { Type = GameControl.ControlType.Button, Source = GameControl.ControlSource.MouseButton, PositiveButtonIndex = (byte)GameControl.MouseButtonsEnum.Right },
                new GameControl(2, "Pad") { Type = GameControl.ControlType.Button, Source = GameControl.ControlSource.JoystickButton, JoystickIndex = 1, PositiveButtonIndex = 12 },
                new GameControl(3, "A") { Source = GameControl.ControlSource.JoystickAxis, JoystickAxisIndex = 5 });
            // The right mouse button, pad 1's A button (bit 12) and pad 0's right trigger (axis 5, read as it is).
            host.InputMgr.MouseState = Mouse(0, 0, XnaButton.Pressed);
            host.InputMgr.GamePadStates[1] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.A), new GamePadDPad());
            host.InputMgr.GamePadStates[0] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(0, 0.75f), new GamePadButtons(), new GamePadDPad());
            // No keys are held, so the axis reads pad 0's right trigger value of 0.75, taken
            // without sensitivity.
            Assert.Equal(0.75f, Step(c, host));
            Assert.True(c.GetButtonStates()["Mouse"].IsPressed && c.GetButtonStates()["Pad"].IsPressed);
            // A pad axis cannot drive a button.
            var padAxisButton = new GameControl(0, "B") { Type = GameControl.ControlType.Button, Source = GameControl.ControlSource.JoystickAxis };
            Assert.Throws<NotSupportedException>(() => Controls(host, padAxisButton).UpdateControls(0.1f));
        });
    }

    [Fact]
    public void TheWaveWriterHoldsSoundWhilePlayingAndSilenceAfterStopAndAtMasterVolumeZero()
    {
        // Reads the file= line of the OpenAL Soft config named by ALSOFT_CONF to find where the
        // wave writer writes.
        string wav = File.ReadLines(Environment.GetEnvironmentVariable("ALSOFT_CONF")).Select(l => l.Split('=')).Single(p => p[0].Trim() == "file")[1].Trim();
        // The wave file's length after each draw, keyed by the script's update count; later frames
        // within the same update overwrite the entry.
        var lengthAt = new SortedDictionary<long, long>();
        try
        {
            GameRunner.Run(GameRunner.WriteGame(@"
                function asset:Update()
                    n = (n or 0) + 1
                    if n == 1 then i = TX.FindAsset('Sounds/Beep', 'Sound'):CreateInstance() i:SetLoop(true) i:Play() end
                    if n == 40 then i:Stop() end
                    if n == 70 then TX.SetMasterVolume(0) i:Play() end
                end"), 100, null, (host, frame) => lengthAt[N(host)] = new FileInfo(wav).Length);
        }
        finally { SoundEffect.MasterVolume = 1; }

        // The writer writes 32-bit float samples in real time: the bytes written between two updates are what played.
        double Rms(long from, long to)
        {
            // The first entry at or after each update count is used, and & ~7 rounds both offsets
            // down to a multiple of 8 so the reads start on a sample boundary.
            long a = lengthAt.First(e => e.Key >= from).Value & ~7, b = lengthAt.First(e => e.Key >= to).Value & ~7;
            var bytes = new byte[b - a];
            // FileShare.ReadWrite lets the file be opened while the audio writer still holds it.
            using (var file = new FileStream(wav, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { file.Position = a; file.ReadExactly(bytes); }
            var samples = Enumerable.Range(0, bytes.Length / 4).Select(k => (double)BitConverter.ToSingle(bytes, k * 4)).ToList();
            // Max(1, ...) keeps an empty span from dividing by zero.
            return Math.Sqrt(samples.Sum(s => s * s) / Math.Max(1, samples.Count));
        }
        // Updates 10 to 35 fall while the looping sound plays, 48 to 65 after the Stop at 40, and
        // 78 to 95 after the Play at 70 under master volume 0.
        Assert.True(Rms(10, 35) > 0.05);
        Assert.True(Rms(48, 65) < 0.001);
        Assert.True(Rms(78, 95) < 0.001);
    }
}
