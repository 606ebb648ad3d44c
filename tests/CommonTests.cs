/*
 * Checks the data library's own save and load paths. A sample package holding every asset and
 * component kind is saved and loaded back, and each asset is serialized, read and serialized again
 * to the same bytes. Newer format versions, the wrong asset kind and a map missing its chunk file
 * must be refused with specific exceptions. FullPackage adds a visual script, a font and the
 * remaining component kinds to SampleGame's build, while NewDir and Bytes give each step a fresh
 * folder and an in-memory writer.
 */
using System;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>The data library's package jobs: cooked packages and asset files, written and read by its own code.</summary>
public class CommonTests
{
    /// <summary>
    /// Ids for the visual script and the font that FullPackage adds to the sample game.
    /// </summary>
    const ushort VisualScriptId = 20, FontId = 21;

    static string NewDir()
    {
        // A GUID in the name keeps the folder of every call distinct.
        string dir = Path.Combine(Path.GetTempPath(), "common-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    internal static byte[] Bytes(Action<BinaryWriter> write)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        write(writer);
        // Flushed before ToArray so that bytes still buffered in the writer are included.
        writer.Flush();
        return stream.ToArray();
    }

    /// <summary>The sample game plus what it leaves out: a visual script, a font and the other component kinds.</summary>
    static GamePackage FullPackage(string dir)
    {
        string lua = Path.Combine(dir, "mover.lua");
        File.WriteAllText(lua, "function Behavior:Update() end");
        var package = SampleGame.Build(new[] { lua });
        SampleGame.Add(package, new Script(VisualScriptId, true, true), "Scripts/Visual");
        var font = new Font(FontId) { Texture = new Texture(SampleGame.Png(16, 8, 0xFFFFFFFF)), BaseCharacterWidth = 8, BaseCharacterHeight = 8 };
        // One CharacterInfo for each character in the range 65 to 66, both ends included.
        font.CharacterRanges.Add(new CharacterRange { StartCharacter = 65, EndCharacter = 66, CharacterInfos = new[] { new CharacterInfo { EndOffset = 6 }, new CharacterInfo { StartOffset = 1 } } });
        SampleGame.Add(package, font, "Fonts/Small");
        var node = SampleGame.AddNode((Scene)package.Assets[SampleGame.SceneId], "Extras", Vector3.Zero);
        ((Physics)node.AddComponent(GameObjectComponentType.Physics)).ModelId = SampleGame.ModelId;
        ((TextRenderer)node.AddComponent(GameObjectComponentType.TextRenderer)).FontId = FontId;
        // With Physics, TextRenderer and NetworkSync added, the scene holds every kind in
        // Component.ComponentTypeMap, which the load test compares against.
        node.AddComponent(GameObjectComponentType.NetworkSync);
        return package;
    }

    [Fact]
    public void LoadsACookedGamePackage()
    {
        string dir = NewDir();
        var written = FullPackage(dir);
        SampleGame.Save(written, dir);

        // SampleGame.Save writes the package index as Game/Game.ck under the folder.
        var package = GamePackage.LoadFromFile(Path.Combine(dir, "Game", "Game.ck"));

        Assert.Equal("Sample Game", package.Title);
        Assert.Equal(SampleGame.SceneId, package.StartupSceneId);
        Assert.Equal(Project.CurrentScriptAPIVersion, package.ScriptAPIVersion);
        Assert.Equal(Keys.Left, package.Controls["Horizontal"].NegativeKey);
        Assert.Equal(GameControl.ControlType.Button, package.Controls["Jump"].Type);
        Assert.Equal(written.AssetFQNames, package.AssetFQNames);
        // Every asset must come back under the same id and as the same class.
        foreach (var asset in written.Assets.Values)
            Assert.IsType(asset.GetType(), package.Assets[asset.Id]);
        Assert.Equal(new[] { SampleGame.AnimationId }, ((Model)package.Assets[SampleGame.ModelId]).Animations);
        Assert.Equal(1, ((Map)package.Assets[SampleGame.MapId]).GetBlockIDAt(Map.InitialBlockPosition + new IntVector3(-7, 0, -4)));
        var kinds = ((Scene)package.Assets[SampleGame.SceneId]).NodeTree.NodesById.Values.SelectMany(n => n.AllComponents).Select(c => c.GetType()).Distinct();
        // Both sides are sorted by name, so the order in which the loader meets components does
        // not matter.
        Assert.Equal(Component.ComponentTypeMap.Values.OrderBy(t => t.Name), kinds.OrderBy(t => t.Name));
    }

    [Fact]
    public void RefusesANewerPackageFormat()
    {
        string file = Path.Combine(NewDir(), "Game.ck");
        // A file of a single byte, one above the current format version, must be refused on that
        // byte alone.
        File.WriteAllBytes(file, new byte[] { GamePackage.CurrentFormatVersion + 1 });

        var e = Assert.Throws<NotSupportedException>(() => GamePackage.LoadFromFile(file));
        Assert.Contains("package format version is not supported", e.Message);
    }

    [Fact]
    public void SavesThePackageIndexAndLoadsItBack()
    {
        string dir = NewDir();
        SampleGame.Save(FullPackage(dir), dir);
        string index = Path.Combine(dir, "Game", "Game.ck");
        byte[] saved = File.ReadAllBytes(index);

        var package = GamePackage.LoadFromFile(index);
        // Deleting the file first makes SaveToFile write a fresh one, so equal bytes show that
        // loading and then saving changes nothing.
        File.Delete(index);
        package.SaveToFile(index);

        Assert.Equal(saved, File.ReadAllBytes(index));
        Assert.Equal(package.AssetFQNames, GamePackage.LoadFromFile(index).AssetFQNames);
    }

    [Fact]
    public void EveryAssetKindIsReadBackEqual()
    {
        foreach (var asset in FullPackage(NewDir()).Assets.Values)
        {
            byte[] bytes = Bytes(asset.Serialize);
            var read = Asset.Deserialize(asset.Id, bytes);
            Assert.IsType(asset.GetType(), read);
            // Serializing what was read gives the same bytes again, so no field is lost or changed
            // on the way.
            Assert.Equal(bytes, Bytes(read.Serialize));
            if (asset is Map map)
            {
                // Map chunks are serialized apart from the map asset, so they get a round trip of
                // their own.
                byte[] chunks = Bytes(map.Chunks.Serialize);
                var readChunks = new MapChunks();
                readChunks.Deserialize(new BinaryReader(new MemoryStream(chunks)));
                Assert.Equal(chunks, Bytes(readChunks.Serialize));
            }
        }
    }

    [Fact]
    public void AssetFilesOfANewerVersionOrAnotherKindOrWithoutChunksAreRefused()
    {
        byte[] document = Bytes(new Document(1, true).Serialize);
        // Byte 1 is read as the document's format version, and a version one above the current one
        // must be refused.
        document[1] = Document.CurrentFormatVersion + 1;
        Assert.Throws<NotSupportedException>(() => Asset.Deserialize(1, document));
        // The same bytes read as a Scene must fail, because the stored asset kind does not match.
        Assert.Throws<InvalidDataException>(() => Asset.Deserialize(1, ProjectEntryType.Scene, new BinaryReader(new MemoryStream(document))));

        string mapFile = Path.Combine(NewDir(), "4.lidmap");
        new Map(4, true, 3).SaveToFile(mapFile);
        // SaveToFile here writes only the map file, so loading fails when it looks for the map's
        // chunks.
        Assert.Throws<FileNotFoundException>(() => Asset.LoadFromFile(4, ProjectEntryType.Map, mapFile));
    }
}
