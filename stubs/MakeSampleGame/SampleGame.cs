// Stands in for the editor's export (not to be had): builds a small game with 003's own asset
// classes and writes it as a cooked game folder, <out>/Game/Game.ck with the asset files beside it.
// Usage: MakeSampleGame OUTDIR [script.lua ...]   (no script: sample/sample.lua and the visual script)
// A script line "-- property NAME boolean|number|string DEFAULT [SCENEVALUE]" declares a script property.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public static class SampleGame
{
    /// <summary>Tile (quad, block type) of the tile set: a colour per quad inside a dark frame, so each face of a shape shows.</summary>
    public static readonly uint[] QuadColours = { 0x60A040FF, 0xC04040FF, 0x4060C0FF, 0xE0C040FF, 0x40C0C0FF, 0xC040C0FF, 0xE08040FF, 0x8080E0FF, 0xA0E080FF, 0xE0A0A0FF, 0x80E0E0FF, 0xFFFFFFFF, 0x808080FF, 0x804020FF, 0x204080FF, 0x408020FF };
    public const ushort SceneId = 0, ModelId = 1, AnimationId = 2, TileSetId = 3, MapId = 4, DocumentId = 5, SoundId = 6, FontId = 7, FirstScriptId = 8;

    public static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: MakeSampleGame OUTDIR [script.lua ...]"); return 1; }
        Write(args[0], args.Skip(1));
        return 0;
    }

    public static void Write(string outDir, IEnumerable<string> luaFiles) => Save(Build(luaFiles), outDir);

    /// <summary>The sample game in memory: one asset of each kind the runtime plays, a startup scene using them.</summary>
    public static GamePackage Build(IEnumerable<string> luaFiles, bool visualScript = false)
    {
        var files = luaFiles.ToList();
        if (files.Count == 0) files.Add(Path.Combine(AppContext.BaseDirectory, "sample", "sample.lua"));
        var package = new GamePackage("Sample Game", SceneId, Project.CurrentScriptAPIVersion);
        package.Controls["Horizontal"] = new GameControl(0, "Horizontal") { Type = GameControl.ControlType.Axis, Source = GameControl.ControlSource.Keyboard, PositiveKey = Keys.Right, NegativeKey = Keys.Left, AxisSensitivity = 2, AxisGravity = 4 };
        package.Controls["Jump"] = new GameControl(1, "Jump") { Type = GameControl.ControlType.Button, Source = GameControl.ControlSource.Keyboard, PositiveKey = Keys.Space };

        var model = new Model(ModelId, false) { Texture = new Texture(Png(64, 32, 0xC08040FF)) };
        var body = new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Body");
        model.NodeTree.AddNode(body);
        model.NodeTree.AddNode(new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), body.NodeId, "Lid") { Position = new Vector3(0, 0.625f, 0), Size = new IntVector3(16, 4, 16) });
        model.Animations.Add(AnimationId);
        var animation = new ModelAnimation(AnimationId) { Duration = 30 };
        var lid = new ModelNodeAnimation();
        lid.SetPositionKeyFrame(0, Vector3.Zero);
        lid.SetPositionKeyFrame(15, new Vector3(0, 0.25f, 0));
        lid.SetOrientationKeyFrame(15, Quaternion.CreateFromAxisAngle(Vector3.Right, 0.5f));
        animation.NodeAnimationByNodeNames["Lid"] = lid;

        var tileSet = new TileSet(TileSetId, false) { Texture = new Texture(Png(256, 256, (x, y) => x % 16 == 0 || y % 16 == 0 || x % 16 == 15 || y % 16 == 15 ? 0x202020FF : QuadColours[x / 16])) };
        BlockShape[] otherShapes = { BlockShape.Slope, BlockShape.Stairs, BlockShape.Pane, BlockShape.HorizontalSlab, BlockShape.Post, BlockShape.InvertedSlope, BlockShape.VerticalSlab, BlockShape.InvertedStairs, BlockShape.StairsCorner, BlockShape.SlopeCorner, BlockShape.PaneCorner };
        for (int i = 0; i < tileSet.BlockTypes.Length; i++)
        {
            var shape = i > 0 && i <= otherShapes.Length ? otherShapes[i - 1] : BlockShape.Cube;
            int quads = BlockLayout.QuadsPerShape[shape];
            tileSet.BlockTypes[i] = new BlockType(shape, BlockUVUnwrapMode.Custom, Enumerable.Range(0, quads).Select(q => new Point(q * tileSet.TileSize, i % 16 * tileSet.TileSize)).ToArray(), new BlockUVQuadTransform[quads]);
        }
        var map = new Map(MapId, true, TileSetId);
        map.SetBlockCuboidAt(Map.InitialBlockPosition + new IntVector3(-8, -1, -13), Map.InitialBlockPosition + new IntVector3(8, -1, 4), 0, BlockOrientation.North);
        map.SetBlockAt(Map.InitialBlockPosition, 255, BlockOrientation.North); // the new map's first block: the crate stands there
        // Each block type (its shape) in each orientation: two groups of six rows, a block per orientation in a row.
        for (int i = 0; i <= otherShapes.Length; i++)
            for (int o = 0; o < 4; o++)
                map.SetBlockAt(Map.InitialBlockPosition + new IntVector3(i / 6 * 8 - 7 + o * 2, 0, -2 - i % 6 * 2), (byte)i, (BlockOrientation)o);

        var scene = new Scene(SceneId);
        var camera = AddNode(scene, "Camera", new Vector3(0, 3, 10));
        camera.Transform.Orientation = Quaternion.CreateFromAxisAngle(Vector3.Right, -0.3f);
        camera.AddComponent(GameObjectComponentType.Camera);
        ((ModelRenderer)AddNode(scene, "Crate", new Vector3(0, 0.5f, 0)).AddComponent(GameObjectComponentType.ModelRenderer)).ModelId = ModelId;
        ((MapRenderer)AddNode(scene, "Ground", new Vector3(0, 0.5f, 0)).AddComponent(GameObjectComponentType.MapRenderer)).MapId = MapId;
        var groundBody = (Physics)scene.NodeTree.NodesById.Values.Single(n => n.Name == "Ground").AddComponent(GameObjectComponentType.Physics);
        groundBody.BodyType = Physics.RigidBodyType.Static; groundBody.ColliderType = Physics.PhysicsColliderType.Map; groundBody.MapId = MapId;
        var behaviors = AddNode(scene, "Behaviors", Vector3.Zero);
        var text = (TextRenderer)AddNode(scene, "Text", new Vector3(0, 2.5f, 0)).AddComponent(GameObjectComponentType.TextRenderer);
        text.FontId = FontId;
        text.Text = "Hello";

        Add(package, scene, "Scenes/Main");
        Add(package, model, "Models/Crate");
        Add(package, animation, "Models/Crate Open");
        Add(package, tileSet, "TileSets/Blocks");
        Add(package, map, "Maps/Ground");
        Add(package, new Document(DocumentId, true) { Content = "Sample Game: a crate on a floor, and a script per Lua file." }, "Documents/Readme");
        Add(package, SampleFont(), "Fonts/Boxes");
        var sound = new Sound(SoundId, true);
        sound.ReplaceRawData(Wav(440, 0.25));
        Add(package, sound, "Sounds/Beep");
        ushort scriptId = FirstScriptId;
        foreach (var file in files)
        {
            var script = new Script(scriptId, true, false) { Content = File.ReadAllText(file) };
            Add(package, script, "Scripts/" + Path.GetFileNameWithoutExtension(file));
            var behavior = (ScriptedBehavior)behaviors.AddComponent(GameObjectComponentType.ScriptedBehavior);
            behavior.ScriptId = scriptId++;
            // A line "-- property NAME boolean|number|string DEFAULT [SCENEVALUE]" declares a script property; the
            // scene's behaviour sets SCENEVALUE when it is given.
            foreach (Match m in Regex.Matches(script.Content, @"^--[ \t]*property[ \t]+(\w+)[ \t]+(boolean|number|string)[ \t]+(\S+)(?:[ \t]+(\S+))?", RegexOptions.Multiline))
            {
                var property = script.CreateScriptProperty();
                property.PropertyName = m.Groups[1].Value;
                property.PropertyType = Enum.Parse<ScriptProperty.ScriptPropertyType>(m.Groups[2].Value, true);
                SetValue(property.DefaultValue, m.Groups[3].Value);
                if (m.Groups[4].Success) SetValue(behavior.ScriptPropertyValuesById[property.Id] = new ScriptPropertyValue(), m.Groups[4].Value);
            }
        }
        if (visualScript || !luaFiles.Any())
        {
            Add(package, SampleVisualScript.Build(scriptId), "Scripts/Visual");
            ((ScriptedBehavior)behaviors.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = scriptId;
        }
        return package;
    }

    /// <summary>
    /// Characters 32-126 in 16 px cells, 16 a row: each glyph a white box with a dark centre, 12 px wide
    /// with a pixel of spacing on each side; the space an empty half cell.
    /// </summary>
    static Font SampleFont()
    {
        var font = new Font(FontId) { BaseCharacterWidth = 16, BaseCharacterHeight = 16 };
        font.Texture = new Texture(Png(256, 96, (x, y) => x / 16 + y / 16 * 16 == 0 ? 0u
            : x % 16 >= 2 && x % 16 < 14 && y % 16 >= 2 && y % 16 < 14 && (x % 16 < 4 || x % 16 >= 12 || y % 16 < 4 || y % 16 >= 12) ? 0xFFFFFFFF : 0x00000000));
        font.CharacterRanges.Add(new CharacterRange { StartCharacter = 32, EndCharacter = 126,
            CharacterInfos = Enumerable.Range(32, 95).Select(c => c == 32 ? new CharacterInfo { EndOffset = 8 } : new CharacterInfo { StartOffset = 1, EndOffset = 15 }).ToArray() });
        return font;
    }

    static void SetValue(ScriptPropertyValue value, string text)
    {
        value.StringValue = text;
        bool.TryParse(text, out value.BooleanValue);
        double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value.NumberValue);
    }

    public static SceneNode AddNode(Scene scene, string name, Vector3 position)
    {
        var node = new SceneNode(scene.NodeTree, scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, name, true);
        node.Transform.Position = position;
        scene.NodeTree.AddNode(node);
        return node;
    }

    public static void Add(GamePackage package, Asset asset, string name)
    {
        package.Assets[asset.Id] = asset;
        package.AssetFQNames[asset.Id] = name;
    }

    /// <summary>Writes the package index and every asset file (maps with their chunk file) under outDir/Game.</summary>
    public static void Save(GamePackage package, string outDir)
    {
        string gameDir = Path.Combine(outDir, "Game");
        if (Directory.Exists(gameDir)) Directory.Delete(gameDir, true);
        Directory.CreateDirectory(gameDir);
        foreach (var asset in package.Assets.Values)
        {
            string path = Path.Combine(gameDir, GamePackage.AssetDirectoryName, GamePackage.GetPathForAsset(asset.Id, Asset.AssetTypeMap[asset.GetType()]));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            asset.SaveToFile(path);
            (asset as Map)?.SaveChunksToFile(path + Map.MapChunkFileExtension);
        }
        package.SaveToFile(Path.Combine(gameDir, "Game.ck"));
    }

    /// <summary>A w×h PNG of one RGBA colour (0xRRGGBBAA).</summary>
    public static byte[] Png(int w, int h, uint rgba) => Png(w, h, (x, y) => rgba);

    /// <summary>A w×h PNG whose pixel (x, y) has the colour pixel(x, y) (0xRRGGBBAA).</summary>
    public static byte[] Png(int w, int h, Func<int, int, uint> pixel)
    {
        var raw = new byte[h * (1 + w * 4)];
        for (int i = 0; i < raw.Length; i++)
            raw[i] = (i % (1 + w * 4)) == 0 ? (byte)0 : (byte)(pixel((i % (1 + w * 4) - 1) / 4, i / (1 + w * 4)) >> (24 - 8 * ((i % (1 + w * 4) - 1) % 4)));
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        Chunk(png, "IHDR", BigEndian(w).Concat(BigEndian(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (byte b in typed)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        png.Write(BigEndian(data.Length));
        png.Write(typed);
        png.Write(BigEndian((int)~crc));
    }

    static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

    /// <summary>A mono 16-bit 22050 Hz PCM WAV of a sine tone.</summary>
    public static byte[] Wav(double frequency, double seconds)
    {
        const int rate = 22050;
        int samples = (int)(rate * seconds);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data".ToCharArray()); w.Write(samples * 2);
        for (int i = 0; i < samples; i++) w.Write((short)(Math.Sin(2 * Math.PI * frequency * i / rate) * 8000));
        return ms.ToArray();
    }
}
