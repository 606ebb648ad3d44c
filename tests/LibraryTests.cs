/*
 * Checks library code that runs outside the game loop. It covers saving and loading projects,
 * entries, members, scenes and scripts, including older formats and a newer format being refused,
 * as well as server settings files and member permissions. It also covers the map chunk stream,
 * live-edit messages sent to components, and the geometry of the render primitives. Most tests
 * build data in memory, write it through a BinaryWriter or a NetOutgoingMessage, read it back and
 * compare. Bytes and Reader turn a writer callback into a byte array, or into a reader that starts
 * at its first byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftStudio.Render.Primitives;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Serialization;
using CraftStudioMasterCommon;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Xunit;
using Role = CraftStudioCommon.ProjectMember.MemberRole;

/// <summary>Library jobs only an editor or a server calls, and the render primitives.</summary>
public class LibraryTests
{
    /// <summary>
    /// Hands the callback to CommonTests.Bytes, so both test classes turn a writer callback into
    /// bytes the same way.
    /// </summary>
    static byte[] Bytes(Action<BinaryWriter> write) => CommonTests.Bytes(write);

    /// <summary>
    /// Each call wraps a fresh MemoryStream, so the reader starts at position 0 and repeated
    /// Deserialize calls on one reader take the written records in order.
    /// </summary>
    static BinaryReader Reader(Action<BinaryWriter> write) { return new BinaryReader(new MemoryStream(Bytes(write))); }

    [Fact]
    public void ProjectRoundTripsMetadataControlsAndEntries()
    {
        // The project starts with the game controls the constructor gives it. Their ids matter for
        // the control counter checked after loading.
        var project = new Project(Guid.NewGuid(), true) { Name = "Quest", Description = "A test", StartupSceneId = 1, DefaultMemberRole = Role.Spectator };
        // Ids come from the project's own counter, so the folder, scene and trashed entry get
        // consecutive ids and the loaded counter must carry on after them.
        var folder = new ProjectFolderEntry(project.GetNextEntryId(), ProjectEntry.InvalidEntryId, "Levels", ProjectEntryType.Scene, false);
        var scene = new ProjectAssetEntry(project.GetNextEntryId(), folder.Id, "First", ProjectEntryType.Scene, true);
        // The first revision id handed out is 0, which is the key read back after loading.
        scene.Revisions[scene.GetNextRevisionID()] = "Before boss";
        var trashed = new ProjectAssetEntry(project.GetNextEntryId(), ProjectEntry.InvalidEntryId, "Old", ProjectEntryType.Script, false) { IsTrashed = true };
        folder.Children.Add(scene);
        project.RootEntriesByType[ProjectEntryType.Scene].Add(folder);
        project.TrashedAssetEntries.Add(trashed);
        // The id map is filled by hand. The loaded project is expected to rebuild the same map,
        // and the trashed entry is looked up through it.
        foreach (var entry in new ProjectEntry[] { folder, scene, trashed })
            project.EntriesById[entry.Id] = entry;
        // Reversing the controls makes their saved order differ from id order, so the last
        // assertion can only pass if loading keeps the order as saved.
        project.GameControls.Reverse();

        byte[] saved = Bytes(project.Serialize);
        var loaded = Project.Deserialize(project.GUID, new BinaryReader(new MemoryStream(saved)));

        // Saving the loaded project again must give the very same bytes, which shows that nothing
        // was dropped, added or reordered on the way through.
        Assert.Equal(saved, Bytes(loaded.Serialize));
        var loadedFolder = (ProjectFolderEntry)Assert.Single(loaded.RootEntriesByType[ProjectEntryType.Scene]);
        Assert.Equal("Before boss", ((ProjectAssetEntry)Assert.Single(loadedFolder.Children)).Revisions[0]);
        // The trashed list and the id map must hold the same instance after loading, not two equal
        // copies.
        Assert.Same(loaded.EntriesById[trashed.Id], Assert.Single(loaded.TrashedAssetEntries));
        // The loaded counters are expected to continue after the saved entries and controls rather
        // than restart. Both are expected to return 3 here.
        Assert.Equal((3, 3), (loaded.GetNextEntryId(), loaded.GetNextControlId()));
        Assert.Equal(project.GameControls.Select(c => c.Id), loaded.GameControls.Select(c => c.Id));
    }

    [Fact]
    public void EntriesAndMembersLoadOnTheirOwn()
    {
        // The fifth argument is the locked flag, which the tuple assertion below reads back as
        // IsLocked.
        var folder = new ProjectFolderEntry(4, ProjectEntry.InvalidEntryId, "Models", ProjectEntryType.Model, true);
        folder.Children.Add(new ProjectAssetEntry(5, 4, "Hero", ProjectEntryType.Model, false));
        // The true argument writes the folder followed by its child. The two Deserialize calls on
        // one reader therefore get the folder first and the asset second.
        var entries = Reader(w => folder.Serialize(w, true));
        var loadedFolder = Assert.IsType<ProjectFolderEntry>(ProjectEntry.Deserialize(entries, Project.CurrentFormatVersion));
        var asset = Assert.IsType<ProjectAssetEntry>(ProjectEntry.Deserialize(entries, Project.CurrentFormatVersion));
        Assert.Equal((4, true, 5, 4, "Hero"), ((int)loadedFolder.Id, loadedFolder.IsLocked, (int)asset.Id, (int)asset.ParentId, asset.Name));

        var members = new[] { new ProjectMember(0, "ann", UserAccountType.Member, Role.Administrator), new ProjectMember(7, "bob", UserAccountType.Guest, Role.Spectator) };
        var project = new Project(Guid.NewGuid(), false);
        // The members block is laid out as the format version, a ushort count of 2, then each
        // member written without the flag that Serialize takes as its second argument.
        project.DeserializeMembers(Reader(w => { w.Write(ProjectMember.CurrentFormatVersion); w.Write((ushort)2); foreach (var m in members) m.Serialize(w, false); }));
        Assert.Equal((UserAccountType.Guest, Role.Spectator), (project.MembersByName["bob"].AccountType, project.MembersById[7].Role));
        // The next member id follows the highest loaded id (7 gives 8), not the member count of 2.
        Assert.Equal(8, project.GetNextMemberId());
    }

    [Fact]
    public void OlderFormatsAreReadAndNewerOnesRefused()
    {
        // Format 1: no startup scene, API version, policy, description or controls; entries pack folder and kind in one byte.
        var old = Project.Deserialize(Guid.NewGuid(), Reader(w => { w.Write((byte)1); w.Write((byte)0); w.Write("Old");
            // The last byte is 128 + 2. The high bit makes the entry a folder, and the kind in the
            // low bits puts it in the Scene root list, as the assertion below shows.
            w.Write((ushort)1); w.Write((ushort)1); w.Write((ushort)0); w.Write(ProjectEntry.InvalidEntryId); w.Write("Scenes"); w.Write((byte)(128 + 2)); }));
        // Fields that format 1 lacks take defaults: no startup scene (ushort.MaxValue), script API
        // version 0, and three game controls.
        Assert.Equal((ushort.MaxValue, 0, 3), (old.StartupSceneId, (int)old.ScriptAPIVersion, old.GameControls.Count));
        Assert.IsType<ProjectFolderEntry>(Assert.Single(old.RootEntriesByType[ProjectEntryType.Scene]));

        // Scene format 3 saves component ids but no id counter: a component added after loading takes a free id.
        var scene = (Scene)Asset.Deserialize(1, Bytes(w => { w.Write((byte)ProjectEntryType.Scene); w.Write((ushort)3); w.Write((ushort)1); w.Write((ushort)1);
            w.Write((ushort)0); w.Write(ushort.MaxValue); w.Write("Old"); w.Write((byte)1); w.Write((ushort)0); w.Write((byte)GameObjectComponentType.Transform);
            w.Write(Vector3.Zero); w.Write(Vector3.One); w.Write(Vector3.Zero); }));
        var node = scene.NodeTree.NodesById[0];
        node.AddComponent(GameObjectComponentType.ModelRenderer);
        // Component id 0 must still belong to the loaded transform, so the model renderer added
        // after loading did not take that id.
        Assert.True(node.TryGetComponentById(0, out var transform) && transform == node.Transform);

        // Script format 3 has no visual flag: its scripts are node graphs, and an arithmetic operator node becomes BigFourOp.
        var script = (Script)Asset.Deserialize(2, Bytes(w => { w.Write((byte)ProjectEntryType.Script); w.Write((ushort)3); w.Write(1u); w.Write(1u);
            w.Write(0u); w.Write(uint.MaxValue); w.Write(uint.MaxValue); w.Write(uint.MaxValue); w.Write(byte.MaxValue); w.Write(Point.Zero);
            w.Write("ScriptNodeTypeBinaryOperatorAdd"); w.Write(uint.MaxValue); w.Write(uint.MaxValue); w.Write((ushort)0); w.Write((ushort)0); }));
        // Without a visual flag in the data, the loaded script is treated as visual.
        Assert.True(script.IsVisual);
        Assert.Equal((ScriptNodeType.BigFourOp, "+"), (script.NodesById[0].Data.NodeType, (string)script.NodesById[0].Data.HoleValues[0]));

        // A format version one above the current one is refused with NotSupportedException rather
        // than read.
        Assert.Throws<NotSupportedException>(() => Project.Deserialize(Guid.NewGuid(), Reader(w => w.Write((byte)(Project.CurrentFormatVersion + 1)))));

        string path = Path.GetTempFileName();
        // The file starts with a settings version one above the current one. ReadFromFile keeps
        // every default (no administrators, the standard network port, authentication on) instead
        // of throwing or taking the newer values.
        File.WriteAllBytes(path, Bytes(w => { w.Write((ushort)(ServerSettings.CurrentFormatVersion + 1)); w.Write("admin"); w.Write((ushort)1); w.Write(true); }));
        var settings = new ServerSettings();
        settings.ReadFromFile(path);
        Assert.Equal((string.Empty, (ushort)Network.Port, false), (settings.ServerAdministrators, settings.Port, settings.DisableClientAuthentication));
    }

    [Fact]
    public void SceneNodeTakesAMirroredGlobalMatrix()
    {
        var node = SampleGame.AddNode(new Scene(1), "Mirror", Vector3.Zero);
        // The negative Y scale mirrors the matrix. SetupFromGlobalMatrix must carry that
        // reflection through for the rebuilt global matrix to match every element to four decimal
        // places.
        var global = Matrix.CreateScale(2, -1, 1) * Matrix.CreateRotationY(0.5f) * Matrix.CreateTranslation(1, 2, 3);
        node.SetupFromGlobalMatrix(global);
        var placed = node.ComputeGlobalMatrix();
        for (int i = 0; i < 16; i++)
            Assert.Equal(global[i], placed[i], 4);
    }

    [Fact]
    public void MemberRolesGrantTheirPermissions()
    {
        // Walks every defined role, so a role added later must fit one of the three permission
        // tiers checked below.
        foreach (Role role in Enum.GetValues(typeof(Role)))
        {
            var member = new ProjectMember(0, "m", UserAccountType.Member, role);
            bool staff = role == Role.Moderator || role == Role.Administrator;
            // Members, moderators and administrators may edit assets and game controls. Spectators
            // may not.
            Assert.Equal(staff || role == Role.Member, member.CanEditAssets && member.CanEditGameControls);
            // Managing members, deleting assets, handling locked assets, moderator chat and the
            // whiteboard belong to moderators and administrators only.
            Assert.Equal(staff, member.CanManageMembers && member.CanDeleteAssets && member.CanManageLockedAssets && member.CanAccessModeratorChat && member.CanEditProjectWhiteboard);
            Assert.Equal(role == Role.Administrator, member.CanEditProjectMetadata);
        }
    }

    [Fact]
    public void FeaturedProjectsPointAtTheConfiguredMasterServer()
    {
        // The variable is set just before the list is read and cleared right after, so the
        // addresses take the configured host and later tests see no override.
        Environment.SetEnvironmentVariable("MASTER_SERVER_HOST", "master.test");
        var featured = ProjectListEntry.FeaturedProjects;
        Environment.SetEnvironmentVariable("MASTER_SERVER_HOST", null);
        Assert.All(featured, p => Assert.Equal(("master.test", Network.Port, ProjectType.Game), (p.Address.Hostname, p.Address.Port, p.CachedType)));
        // Every featured project must have its own project GUID.
        Assert.Equal(featured.Count, featured.Select(p => p.Address.ProjectGUID).Distinct().Count());
    }

    [Fact]
    public void ServerSettingsRoundTripThroughAFile()
    {
        // A fresh GUID file name keeps runs from reading each other's settings.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".settings");
        new ServerSettings { ServerAdministrators = "ann,bob", Port = 5000, DisableClientAuthentication = true }.WriteToFile(path);
        var settings = new ServerSettings();
        settings.ReadFromFile(path);
        Assert.Equal(("ann,bob", (ushort)5000, true), (settings.ServerAdministrators, settings.Port, settings.DisableClientAuthentication));
    }

    [Fact]
    public void MapStreamSendsNearestChunksFirstAndEachOnce()
    {
        MapChunk near = new MapChunk(true), far = new MapChunk(true), chunk;
        // There are two chunks, one at the origin and one nine chunks away along X, out of reach
        // of the queue set up below.
        var stream = new MapStream(new MapChunks { [new IntVector3(0)] = near, [new IntVector3(9, 0, 0)] = far });
        var center = new IntVector3(1, 0, 0);
        // A centre of (1, 0, 0) with a radius of 1 covers a 3 × 3 × 3 block of 27 chunk positions.
        // That block includes the origin but not (9, 0, 0). True means positions were queued.
        Assert.True(stream.SetupChunkQueue(center, new IntVector3(1)));
        var sent = new List<(IntVector3 At, MapChunk Chunk)>();
        while (!stream.IsChunkQueueEmpty)
            sent.Add((stream.GetChunkFromQueue(out chunk), chunk));
        var distances = sent.Select(s => (s.At - center).ToVector3().Length()).ToList();
        Assert.Equal(27, sent.Count);
        // Distances from the centre must never decrease: the centre itself comes first at 0, then
        // its 6 face neighbours at 1, and so on.
        Assert.Equal(distances.OrderBy(d => d), distances);
        // The centre comes first, and only the origin position carries a chunk. The other 26
        // positions go out empty.
        Assert.Equal((center, near), (sent[0].At, sent.Single(s => s.Chunk != null).Chunk));

        // Setting up the same area again queues nothing and returns false, because every position
        // there has already been sent once.
        Assert.False(stream.SetupChunkQueue(center, new IntVector3(1)));
        // AddAllChunksToQueue adds only the chunks not yet sent, which leaves just the far chunk.
        Assert.True(stream.AddAllChunksToQueue() && stream.ChunkQueueSize == 1);
        Assert.Equal((new IntVector3(9, 0, 0), far), (stream.GetChunkFromQueue(out chunk), chunk));
    }

    [Fact]
    public void RandomStringsUseLettersAndDigits()
    {
        string a = RandomStringGenerator.GenerateString(40);
        // Passing the string as the message shows the failing value when a character is not an
        // ASCII letter or digit.
        Assert.True(a.Length == 40 && a.All(char.IsAsciiLetterOrDigit), a);
        // Two draws of 40 characters are expected to differ.
        Assert.NotEqual(a, RandomStringGenerator.GenerateString(40));
    }

    static NetOutgoingMessage Message(params object[] values)
    {
        var message = new NetOutgoingMessage();
        // The dynamic value makes the Write overload be chosen from each value's runtime type. A
        // byte, ushort, float, bool or string is then written at its own width, matching what
        // ApplyMessage reads.
        foreach (dynamic value in values)
            message.Write(value);
        return message;
    }

    [Fact]
    public void ComponentsApplyLiveEditMessages()
    {
        var camera = new Camera();
        // The requested width of 2 comes back as 1 while the height of 0.5 is kept, so the
        // viewport size is kept within 0 to 1.
        camera.ApplyMessage(Message((byte)Camera.MessageType.SetRenderViewportSize, 2f, 0.5f));
        Assert.Equal(new Vector2(1, 0.5f), camera.RenderViewportSize);

        var map = new MapRenderer();
        map.ApplyMessage(Message((byte)MapRenderer.MessageType.SetMapId, (ushort)4));
        var model = new ModelRenderer();
        model.ApplyMessage(Message((byte)ModelRenderer.MessageType.SetOpacity, 0.5f));
        var text = new TextRenderer();
        text.ApplyMessage(Message((byte)TextRenderer.MessageType.SetText, "Hello"));
        Assert.Equal((4, 0.5f, "Hello"), ((int)map.MapId, model.Opacity, text.Text));

        var physics = new Physics();
        // The payload is the axis byte followed by the flag. Axis Y is checked at index 1 of
        // FreezeRotation.
        physics.ApplyMessage(Message((byte)Physics.MessageType.SetFreezeRotation, (byte)Physics.Axis.Y, true));
        Assert.True(physics.FreezeRotation[1]);

        var behavior = new ScriptedBehavior();
        // The payload is a ushort property id (3), the property type, then a value of that type.
        // The value is stored under that id.
        behavior.ApplyMessage(Message((byte)ScriptedBehavior.MessageType.AddScriptPropertyReference, (ushort)3, (byte)ScriptProperty.ScriptPropertyType.String, "b"));
        Assert.Equal("b", behavior.ScriptPropertyValuesById[3].StringValue);

        // Both cases must be rejected with GameObjectComponentInvalidMessageException: a revision
        // id sent to a map renderer, and a mass message that carries no value.
        Assert.Throws<GameObjectComponentInvalidMessageException>(() => map.ApplyMessage(Message((byte)MapRenderer.MessageType.SetRevisionId, (ushort)1)));
        Assert.Throws<GameObjectComponentInvalidMessageException>(() => physics.ApplyMessage(Message((byte)Physics.MessageType.SetMass)));
    }

    /// <summary>
    /// Checks the vertex and index counts, with a null index array counted as 0. It also checks
    /// that every index points at an existing vertex and that the vertices' bounding box matches
    /// min and max within 1e-4.
    /// </summary>
    static void Shape(Primitive p, int vertices, int indices, Vector3 min, Vector3 max)
    {
        Assert.Equal((vertices, indices), (p.Vertices.Length, p.Indices?.Length ?? 0));
        Assert.All(p.Indices ?? new short[0], i => Assert.InRange((int)i, 0, vertices - 1));
        var box = BoundingBox.CreateFromPoints(p.Vertices.Select(v => v.Position));
        Assert.True(Vector3.Distance(min, box.Min) < 1e-4f && Vector3.Distance(max, box.Max) < 1e-4f, $"{box.Min} {box.Max}");
    }

    [Fact]
    public void PrimitivesBuildTheirVerticesAndIndices()
    {
        // For four segments of radius 0.5, the vertices sit at 45 degrees between the axes, so
        // each reaches 0.5 / √2 ≈ 0.354 on X and on Z.
        float corner = 0.5f / MathF.Sqrt(2);
        var quad = new Quad(new Vector2(2, 1));
        // A 2 × 1 quad is centred on the origin with 4 vertices and 6 indices for two triangles.
        Shape(quad, 4, 6, new Vector3(-1, -0.5f, 0), new Vector3(1, 0.5f, 0));
        // The line indices trace the outline as four edges: 0-1, 1-2, 2-3, 3-0.
        Assert.Equal(new short[] { 0, 1, 1, 2, 2, 3, 3, 0 }, quad.LineIndices);
        // A grid with no index array and size 10 spans -5 to 5 on X and Z, flat at Y = 0.
        Shape(new Grid(10, 4), 20, 0, new Vector3(-5, 0, -5), new Vector3(5, 0, 5));
        var disc = new Disc(0.5f, 0.25f, 4);
        // The disc has 4 outer and 4 inner vertices and 24 indices, which makes 8 triangles. The
        // inner ring's radius is 0.25, as the next assertion checks.
        Shape(disc, 8, 24, new Vector3(-corner, 0, -corner), new Vector3(corner, 0, corner));
        Assert.Equal(0.25f, disc.Vertices[1].Position.Length(), 4);
        // A height of 2 is centred on the origin, which gives Y from -1 to 1.
        Shape(new Cylinder(0.5f, 2, 4), 8, 24, new Vector3(-corner, -1, -corner), new Vector3(corner, 1, corner));
        var pyramid = new Pyramid(0.5f, 2);
        Shape(pyramid, 6, 24, new Vector3(-corner, -1, -corner), new Vector3(corner, 1, corner));
        // The pyramid is closed: its base and its sides all wind the same way seen from outside.
        Assert.All(pyramid.Indices.Chunk(3).Select(t => t.Select(i => pyramid.Vertices[i].Position).ToArray()),
            t => Assert.True(Vector3.Dot(Vector3.Cross(t[1] - t[0], t[2] - t[0]), t[0] + t[1] + t[2]) > 0));
        var sphere = new Sphere(4, 2);
        // A sphere built as Sphere(4, 2) has radius 2: 25 vertices, 96 indices, and every vertex
        // exactly 2 from the centre.
        Shape(sphere, 25, 96, new Vector3(-2), new Vector3(2));
        Assert.All(sphere.Vertices, v => Assert.Equal(2, v.Position.Length(), 4));
    }
}
