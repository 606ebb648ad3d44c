/*
 * Runs sample games through GameRunner and checks the text renderer by what it leaves in the back
 * buffer or in Lua globals. The scene and script tests change a renderer between frames and
 * measure the grey pixels. The ray tests go through Lua. The last test drives a TextRenderer over
 * a font of solid-coloured cells to pin down glyph lookup, widths and alignment. Tests that change
 * assets write a game, rebuild it with GamePackageOf, edit the scene and save it before running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CraftStudio.Render.Font;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

/// <summary>Bitmap fonts and text renderers: drawn from a scene or a script, driven from Lua, hit by rays.</summary>
public class TextTests
{
    /// <summary>
    /// Single on both lookups throws, failing the test, when the name or its text component is
    /// missing or repeated.
    /// </summary>
    static TextComponent TextOf(GameHost host, string name) =>
        (TextComponent)host.World.GetObjects().Single(o => o.Name == name).GetComponentsByType(typeof(TextComponent)).Single();

    /// <summary>The back buffer's pixels that pass the test, as (x, y, colour).</summary>
    static List<(int X, int Y, Color C)> Pixels(GameHost host, Func<Color, bool> test)
    {
        var pp = host.GraphicsDevice.PresentationParameters;
        var pixels = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
        host.GraphicsDevice.GetBackBufferData(pixels);
        // Rows are stored one after another, so index i is x = i % width, y = i / width; in an
        // 800-wide buffer, index 1605 is (5, 2).
        return pixels.Select((c, i) => (i % pp.BackBufferWidth, i / pp.BackBufferWidth, c)).Where(p => test(p.c)).ToList();
    }

    /// <summary>
    /// Only untinted pixels brighter than 40 count as text.
    /// </summary>
    static bool Grey(Color c) => c.R == c.G && c.G == c.B && c.R > 40;

    [Fact]
    public void SceneTextDrawsWithItsFontAlignmentAndOpacity()
    {
        var seen = new List<(int Min, int Max, int Brightest)>();
        int centre = 0;
        // Each frame records before it changes the renderer, so seen[k] shows frame k − 1's
        // change: 0 is the scene default, 1 is Left, 2 is Right, and 3 is Right at half opacity.
        GameRunner.Run(GameRunner.WriteGame("function asset:Update() end"), 4, null, (host, frame) =>
        {
            centre = host.GraphicsDevice.PresentationParameters.BackBufferWidth / 2;
            var lit = Pixels(host, Grey);
            seen.Add((lit.Min(p => p.X), lit.Max(p => p.X), lit.Max(p => p.C.R)));
            var text = TextOf(host, "Text").GetTextRenderer();
            if (frame == 0) text.Alignment = TextAlignment.Left;
            if (frame == 1) text.Alignment = TextAlignment.Right;
            if (frame == 2) text.Opacity = 0.5f;
        });
        // Left must start and Right must end within a few pixels of the centre that the default
        // text straddles, and Left keeps the width to within a pixel.
        Assert.True(seen[0].Min < centre && seen[0].Max > centre);
        Assert.InRange(seen[1].Min, centre - 1, centre + 8);
        Assert.InRange(seen[2].Max, centre - 8, centre + 1);
        Assert.InRange(seen[1].Max - seen[1].Min, seen[0].Max - seen[0].Min - 1, seen[0].Max - seen[0].Min + 1);
        Assert.Equal(255, seen[2].Brightest);
        // Half opacity brings 255 down to about 127.5.
        Assert.InRange(seen[3].Brightest, 120, 135);
    }

    [Fact]
    public void ScriptCreatesATextRendererAndDrivesIt()
    {
        int below = 0;
        // With no font yet, the first field reads "nil 0.0".
        string dir = GameRunner.WriteGame(@"
            function asset:Start()
                local o = TX.CreateGameObject('Made')
                o.transform:SetPosition(Vector3:New(0, -1, 0))
                local t = o:CreateComponent('TextRenderer')
                local font = TX.FindAsset('Fonts/Boxes', 'Font')
                local before = tostring(t:GetFont()) .. ' ' .. t:GetLargestTextWidth()
                t:SetFont(font)
                t:SetText('Hi')
                local short = t:GetLargestTextWidth()
                t:SetText('Hi there')
                t:SetAlignment(Alignment.Right)
                t:SetOpacity(0.75)
                result = table.concat({ before, tostring(t:GetFont() == font and o.textRenderer == t), t:GetText(),
                    tostring(t:GetAlignment() == Alignment.Right), t:GetOpacity(), short, t:GetLargestTextWidth(), t:GetLargestTextWidth('Hi') }, ',')
            end");
        object result = null;
        // From the sizes stated below, 'Hi' is 2 × 14 = 28 px = 1.75 units and 'Hi there' is 7 ×
        // 14 + 8 = 106 px = 6.625 units; GetLargestTextWidth('Hi') measures its argument, so it
        // stays 1.75 after SetText.
        GameRunner.Run(dir, 3, host =>
        {
            result = host.World.GetScriptApi().Lua["result"];
            Assert.True(TextOf(host, "Made").IsInView(Matrix.Identity));
        }, (host, frame) => below = Pixels(host, Grey).Count(p => p.Y > host.GraphicsDevice.PresentationParameters.BackBufferHeight / 2));
        // 14 px a glyph, 8 px the space, 16 px a unit.
        Assert.Equal("nil 0.0,true,Hi there,true,0.75,1.75,6.625,1.75", result);
        // The object sits at y = −1, so its text lands below the middle; below keeps only the last
        // frame's count.
        Assert.True(below > 0);
    }

    [Fact]
    public void ARayThroughTheTextHitsItAndOneBesideMisses()
    {
        // "Hello" centred at (0, 2.5, 0) spans x -2.19..2.19; the rays run down -z from z = 10.
        object result = GameRunner.RunScripts(4, "result", @"
            function asset:Update()
                local t = TX.FindGameObject('Text').textRenderer
                local hit, normal = Ray:New(Vector3:New(1, 2.5, 10), Vector3:New(0, 0, -1)):IntersectsTextRenderer(t)
                local miss = TX.RayIntersectsTextRenderer(Ray:New(Vector3:New(3, 2.5, 10), Vector3:New(0, 0, -1)), t)
                result = tostring(hit) .. ' ' .. tostring(normal) .. ' ' .. tostring(miss)
            end");
        // "Hello" is 5 × 14 = 70 px = 4.375 units, so it reaches 2.1875 each side: x = 1 hits and
        // x = 3 misses, giving nil. The hit lies 10 units from z = 10, and the normal points back
        // along +z.
        Assert.Equal("10.0 (0, 0, 1) nil", result);
    }

    [Fact]
    public void TextWithoutAFontOrWithoutTextDrawsNothing()
    {
        string dir = GameRunner.WriteGame(@"
            function asset:Update()
                local t = TX.FindGameObject('NoFont').textRenderer
                result = t:GetLargestTextWidth() .. ' ' .. t:GetLargestTextWidth('abc') .. ' ' .. tostring(t:GetFont()) .. ' ' ..
                    tostring(Ray:New(Vector3:New(0, 0, 10), Vector3:New(0, 0, -1)):IntersectsTextRenderer(t))
            end");
        var package = GamePackageOf(dir, out var scene);
        // The new object has text but no font, and the scene's own Text is emptied, so neither
        // should draw.
        var noFont = (CraftStudioCommon.ProjectData.Components.TextRenderer)SampleGame.AddNode(scene, "NoFont", Vector3.Zero).AddComponent(CraftStudioCommon.ProjectData.Components.GameObjectComponentType.TextRenderer);
        noFont.Text = "No font";
        ((CraftStudioCommon.ProjectData.Components.TextRenderer)scene.NodeTree.NodesById.Values.Single(n => n.Name == "Text").AllComponents.Single(c => c is CraftStudioCommon.ProjectData.Components.TextRenderer)).Text = "";
        SampleGame.Save(package, dir);
        // Starting at −1 makes the zero check fail if no frame callback ran.
        int lit = -1;
        object result = null;
        GameRunner.Run(dir, 3, host => result = host.World.GetScriptApi().Lua["result"], (host, frame) => lit = Pixels(host, Grey).Count);
        Assert.Equal(0, lit);
        Assert.Equal("0.0 0.0 nil nil", result);
    }

    static CraftStudioCommon.Runtime.GamePackage GamePackageOf(string dir, out Scene scene)
    {
        // Builds from every Lua file in the folder and returns the sample scene for editing.
        var package = SampleGame.Build(System.IO.Directory.GetFiles(dir, "*.lua"));
        scene = (Scene)package.Assets[SampleGame.SceneId];
        return package;
    }

    /// <summary>
    /// Glyph cells count on through the ranges in order; a character in no range falls back to 127, and to
    /// nothing where the font lacks 127. A glyph is EndOffset (0: the cell width) − StartOffset wide. Left puts
    /// the text at 0..w, Center at −w/2..w/2, Right at −w..0.
    /// </summary>
    [Fact]
    public void GlyphLookupWidthsAndAlignmentOffsets()
    {
        // Cells of 8×8, one colour each: A B | a b c | DEL.
        uint[] colours = { 0xFF0000FF, 0x00FF00FF, 0x0000FFFF, 0xFFFF00FF, 0xFF00FFFF, 0x00FFFFFF };
        var font = new Font(40) { BaseCharacterWidth = 8, BaseCharacterHeight = 8, Texture = new CraftStudioCommon.ProjectData.Texture(SampleGame.Png(48, 8, (x, y) => colours[x / 8])) };
        // 'A' ends at 6, so it is 6 px wide; 'B' has EndOffset 0, so it uses the 8-px cell width
        // minus its start of 1, giving 7 px, and "AB" is 13 px.
        font.CharacterRanges.Add(Range(65, new CharacterInfo { EndOffset = 6 }, new CharacterInfo { StartOffset = 1 }));
        font.CharacterRanges.Add(Range(97, new CharacterInfo(), new CharacterInfo(), new CharacterInfo()));
        font.CharacterRanges.Add(Range(127, new CharacterInfo()));
        string dir = GameRunner.WriteGame("function asset:Update() end");
        var package = GamePackageOf(dir, out var scene);
        SampleGame.Add(package, font, "Fonts/Colours");
        var text = (CraftStudioCommon.ProjectData.Components.TextRenderer)scene.NodeTree.NodesById.Values.Single(n => n.Name == "Text").AllComponents.Single(c => c is CraftStudioCommon.ProjectData.Components.TextRenderer);
        text.FontId = 40;
        text.Text = "b?";
        SampleGame.Save(package, dir);
        var drawn = new HashSet<Color>();
        GameRunner.Run(dir, 2, host =>
        {
            var texture = new Texture2D(host.GraphicsDevice, 48, 8);
            // Without the third range there is no 127 glyph, so '?' takes no room.
            var withoutDel = font.CharacterRanges.Take(2).ToList();
            var renderer = new TextRenderer(host.World.GetRenderer(), "AB", texture, 8, 8, withoutDel);
            Assert.Equal(6 + 7, renderer.GetTextWidth());
            // 'A' is 6, 'b' is 8 (a full cell with zero offsets) and '?' is 0, giving 14.
            Assert.Equal(6 + 8, renderer.GetTextWidth("Ab?"));

            // "AB" is 13 px wide: rays at ±0.6 units (9.6 px) from the object's origin.
            Func<float, bool> hits = x => renderer.RayHitTest(new Ray(new Vector3(x, 0, 1), -Vector3.UnitZ), out _, out _);
            // The rays sit 9.6 px from the origin: Left spans 0..13 px, so +0.6 hits and −0.6
            // misses.
            renderer.Alignment = TextAlignment.Left;
            Assert.Equal((true, false), (hits(0.6f), hits(-0.6f)));
            // Right spans −13..0 px, the mirror image.
            renderer.Alignment = TextAlignment.Right;
            Assert.Equal((false, true), (hits(0.6f), hits(-0.6f)));
            // Center spans −6.5..6.5 px: both ±9.6 px miss, while 0.3 units = 4.8 px hits.
            renderer.Alignment = TextAlignment.Center;
            Assert.Equal((false, false, true), (hits(0.6f), hits(-0.6f), hits(0.3f)));
        }, (host, frame) => drawn.UnionWith(Pixels(host, c => true).Select(p => p.C)));
        // 'b' is the fourth cell (yellow) and '?' falls back to DEL (cyan); no cell of another range is drawn.
        Assert.Contains(new Color(255, 255, 0), drawn);
        Assert.Contains(new Color(0, 255, 255), drawn);
        // Green is 'B' and blue is 'a', neither of which "b?" uses.
        Assert.DoesNotContain(new Color(0, 255, 0), drawn);
        Assert.DoesNotContain(new Color(0, 0, 255), drawn);
    }

    /// <summary>
    /// Range(97, three infos) covers 97..99.
    /// </summary>
    static CharacterRange Range(int start, params CharacterInfo[] infos) =>
        new CharacterRange { StartCharacter = start, EndCharacter = start + infos.Length - 1, CharacterInfos = infos };
}
