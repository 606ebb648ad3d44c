/*
 * Builds visual script graphs with the Script editing calls and the Statement and Piece helpers,
 * then checks them three ways: as a binary round trip, as the Lua text SerializeToLua writes, and
 * by running them as a ScriptedBehavior on the sample game's Behaviors object and reading the Lua
 * globals they set. EveryNodeType makes one node of each type. It takes fixed hole values from
 * Literal and sample game expressions from Expression, whose asset holes look up their paths in
 * Assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework;
using NLua;
using Xunit;
using static CraftStudioCommon.ProjectData.ScriptNodeType;
using static SampleVisualScript;
using H = CraftStudioCommon.ProjectData.ScriptNodeHoleType;

/// <summary>Visual scripts: node graphs built with the editing calls, saved, loaded and run as Lua in the game.</summary>
public class VisualScriptTests
{
    [Fact]
    public void SavedAndLoadedScriptKeepsNodesAndValues()
    {
        var script = EveryNodeType();
        var property = script.CreateScriptProperty();
        script.SetScriptPropertyType(property.Id, ScriptProperty.ScriptPropertyType.String);
        script.SetScriptPropertyDefaultValue(property.Id, false, 0, "kept");
        var stream = new MemoryStream();
        script.Serialize(new BinaryWriter(stream));
        // Rewinds so Deserialize reads from the first written byte rather than from the end.
        stream.Position = 0;
        var copy = Script.Deserialize(script.Id, new BinaryReader(stream), false);

        // Each node becomes its id, type, up, down and child links and the hole it plugs into, so
        // a lost or rewired link fails the comparison; the string property checks that defaults
        // survive too.
        Func<Script, IEnumerable<object>> links = s => s.NodesById.Values.Select(n => (object)(n.NodeId, n.Data.NodeType, n.UpNodeId, n.DownNodeId, n.ChildNodeId, n.UpNodeHoleIndex));
        Assert.Equal(links(script), links(copy));
        Assert.Equal(script.SerializeToLua(5), copy.SerializeToLua(5));
        Assert.Equal("kept", copy.ScriptPropertiesById[property.Id].DefaultValue.StringValue);
    }

    [Fact]
    public void SampleVisualScriptRunsAndPrintsLikeItsTextTwin()
    {
        // Writes the sources as Script0.lua, Script1.lua and so on in a new temp folder, builds
        // them as visual or text scripts by the flag, runs five frames and returns printed.
        string Play(bool visualScript, params string[] sources)
        {
            string dir = Directory.CreateTempSubdirectory("visual").FullName;
            var files = sources.Select((source, i) => Path.Combine(dir, "Script" + i + ".lua")).ToList();
            for (int i = 0; i < files.Count; i++) File.WriteAllText(files[i], sources[i]);
            SampleGame.Save(SampleGame.Build(files, visualScript), dir);
            string printed = null;
            GameRunner.Run(dir, 5, host => printed = (string)host.World.GetScriptApi().Lua["printed"]);
            return printed;
        }
        // Replaces print with one that turns each argument into a string, joins them with spaces,
        // adds a newline and appends the line to the global printed.
        const string recorder = "printed = '' function print(...) local t = table.pack(...) for i = 1, t.n do t[i] = tostring(t[i]) end printed = printed .. table.concat(t, ' ') .. '\\n' end";
        // Only the text run also gets sample/visual.lua, so equal strings show that the two builds
        // print the same lines.
        string visual = Play(true, recorder), text = Play(false, recorder, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample", "visual.lua")));
        Assert.Equal("Visual awake on Behaviors\nVisual loop 1\nVisual loop 2\n(1.5, 0, 0)\n", visual);
        Assert.Equal(text, visual);
    }

    [Fact]
    public void EditingCallsBuildAndReshapeGraphs()
    {
        // A new script holds its Awake event node first, and the statements below hang from it.
        var script = new Script(0, true);
        var awake = script.NodesById.Values.First();
        var a = Statement(script, awake, true, Print, Hole());
        Piece(script, a, 0, StringValue, "a");
        var b = Statement(script, awake, true, Print, Hole());
        Piece(script, b, 0, StringValue, "b");
        // Attaching with true puts a statement first under the event, so b, attached second,
        // prints before a.
        Assert.Contains("asset:Awake()\n    print(\"b\")\n    print(\"a\")\nend", script.SerializeToLua(5));

        // Duplicating the string from b to b copies b with its plugged piece, and the copy then
        // goes after a.
        var copy = script.DuplicateNodeString(Point.Zero, b.NodeId, b.NodeId);
        script.AttachNode(copy.NodeId, a.NodeId, false);
        var piece = script.NodesById[((ScriptNodeHolePluggable)copy.Data.HoleValues[0]).NodeId];
        script.DetachNodePiece(piece.NodeId);
        Piece(script, copy, 0, GetValue, "1 + 1");
        // Deleting the string from b to a removes both and joins the copy straight to Awake,
        // leaving only print(1 + 1).
        script.DeleteNodeString(b.NodeId, a.NodeId);
        Assert.Contains("asset:Awake()\n    print(1 + 1)\nend", script.SerializeToLua(5));
        Assert.DoesNotContain(b.NodeId, script.NodesById.Keys);

        // Attaching the copy again, detaching a piece that is already loose and detaching a
        // statement as a piece each throw.
        Assert.Throws<InvalidOperationException>(() => script.AttachNode(copy.NodeId, awake.NodeId, true));
        Assert.Throws<InvalidOperationException>(() => script.DetachNodePiece(piece.NodeId));
        Assert.Throws<InvalidOperationException>(() => script.DetachNodePiece(copy.NodeId));
    }

    [Fact]
    public void EveryNodeTypeRunsInTheGame()
    {
        var script = EveryNodeType();
        // A SetValue of true goes after the node above SoundPlay and after the node above Exit, so
        // reached and finished are set just before them; finished being true shows that Awake ran
        // down to Exit.
        foreach (var (name, before) in new[] { ("reached", SoundPlay), ("finished", Exit) })
            Piece(script, Statement(script, script.NodesById[script.NodesById.Values.Single(n => n.Data.NodeType == before).UpNodeId], false, SetValue, name, Hole()), 1, BooleanValue, true);
        // Compiling the Lua in a separate NLua state makes a syntax error fail here, apart from
        // the game run.
        new Lua().LoadString(script.SerializeToLua(5), "every");
        RunInSampleGame(script, lua =>
        {
            Assert.Equal(true, lua["reached"]);
            Assert.Equal(true, lua["finished"]);
        });
    }

    [Fact]
    public void NodeFamiliesComputeInTheGame()
    {
        var script = new Script(200, true);
        ScriptNode awake = script.NodesById.Values.First(), last = awake;
        // Then attaches after the last statement (as Awake's child the first time) and moves last
        // on; Set puts a node of the given type into hole 1 of a new SetValue.
        ScriptNode Then(ScriptNodeType type, params object[] holes) => last = Statement(script, last, last == awake, type, holes);
        ScriptNode Set(string name, ScriptNodeType type, params object[] holes) => Piece(script, Then(SetValue, name, Hole()), 1, type, holes);

        // Expected values: atan2(1, 1) = π/4, round(2.5) = 3, and the distance from the origin to
        // (3, 4, 0) is √(9 + 16) = 5.
        Set("angle", MathAtan2, new ScriptNodeHoleNumber { RawValue = 1 }, new ScriptNodeHoleNumber { RawValue = 1 });
        Set("rounded", MathRoundFloorCeil, "round", new ScriptNodeHoleNumber { RawValue = 2.5 });
        Set("distance", Vector3Distance, new ScriptNodeHoleVector3(), new ScriptNodeHoleVector3 { RawValue = new Vector3(3, 4, 0) });
        var hit = Set("hit", RayIntersects, Hole(), false, "IntersectsPlane", Hole());
        Piece(script, hit, 0, GetValue, "Ray:New(Vector3:New(0, 0, 0), Vector3:New(0, 0, -1))");
        Piece(script, hit, 3, GetValue, "Plane:New(Vector3:New(0, 0, 1), 5)");
        // The ForEach holds true, "k", "v" and the table. Its body below is added with Statement,
        // not Then, so last stays on the ForEach and the If chain follows the loop; the check
        // expects the body to run three times over the two-level table.
        Piece(script, Then(ForEach, true, "k", "v", Hole()), 3, GetValue, "{ a = { b = 1, c = 2 } }");
        Piece(script, Statement(script, last, true, SetValue, "count", Hole()), 1, GetValue, "(count or 0) + 1");
        // With distance 5, "distance < 5" fails and "distance == 5" holds, so branch ends as
        // "elseif"; branch bodies go in through Statement, so last moves only along If, ElseIf and
        // Else.
        foreach (var (type, test, branch) in new[] { (If, "distance < 5", "if"), (ElseIf, "distance == 5", "elseif"), (Else, null, "else") })
        {
            Then(type, test == null ? new object[0] : new object[] { new ScriptNodeHoleBoolean() });
            if (test != null) Piece(script, last, 0, GetValue, test);
            Piece(script, Statement(script, last, true, SetValue, "branch", Hole()), 1, StringValue, branch);
        }
        // After the object's own transform looks at (10, 0, 0), its yaw is checked to read −90
        // degrees.
        Piece(script, Then(TransformLookAt, Hole(), new ScriptNodeHoleVector3 { RawValue = new Vector3(10, 0, 0) }), 0, GetValue, "self.gameObject.transform");
        Set("yaw", GetValue, "self.gameObject.transform:GetEulerAngles().y");
        // A message event is the function of its name, and its body reads the data under the name "message".
        Piece(script, Then(GameObjectSendMessage, Hole(), "OnHit", Hole()), 0, GetValue, "self.gameObject");
        Piece(script, last, 2, GetValue, "{ n = 7 }");
        // The OnHit event node is created alone, attached to nothing; sending { n = 7 } to OnHit
        // sets received to 7.
        var message = script.CreateNode(Point.Zero, new ScriptNodeData(Event, new() { ScriptNodeEventType.Message, "OnHit" }));
        Piece(script, Statement(script, message, true, SetValue, "received", Hole()), 1, GetValue, "message.n");

        RunInSampleGame(script, lua =>
        {
            Assert.Equal(Math.PI / 4, (double)lua["angle"], 6);
            Assert.Equal(new object[] { 3.0, 5.0, true, 3.0, "elseif", 7.0 }, new[] { "rounded", "distance", "hit", "count", "branch", "received" }.Select(name => lua[name]));
            Assert.Equal(-90, (double)lua["yaw"], 3);
        });
    }

    /// <summary>Runs the sample game for two frames with the visual script on its Behaviors object, then checks its Lua state.</summary>
    static void RunInSampleGame(Script script, Action<Lua> check)
    {
        // The empty Lua file is the only script source, so the visual script is what adds
        // behaviour.
        string dir = Directory.CreateTempSubdirectory("visual").FullName, empty = Path.Combine(dir, "Empty.lua");
        File.WriteAllText(empty, "");
        var package = SampleGame.Build(new[] { empty });
        // The scene's id is one above the highest asset id, so it clashes with none; its path
        // Scenes/Empty is the one Assets gives scene holes.
        SampleGame.Add(package, new Scene((ushort)(package.Assets.Keys.Max() + 1)), "Scenes/Empty");
        SampleGame.Add(package, script, "Scripts/Visual");
        var behaviors = ((Scene)package.Assets[SampleGame.SceneId]).NodeTree.NodesById.Values.Single(n => n.Name == "Behaviors");
        ((ScriptedBehavior)behaviors.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = script.Id;
        SampleGame.Save(package, dir);
        GameRunner.Run(dir, 2, host => check(host.World.GetScriptApi().Lua));
    }

    /// <summary>
    /// Every node type in the Awake event of a new visual script: each statement after the one before (If, ElseIf, Else
    /// in that order, Exit last), each piece as the value of a local variable; a pluggable hole that holds no literal
    /// gets a GetValue node of a sample game expression.
    /// </summary>
    static Script EveryNodeType()
    {
        var script = new Script(200, true);
        ScriptNode awake = script.NodesById.Values.First(), last = awake;
        // Else and Exit are taken out of enum order and put back by hand: Else goes straight after
        // ElseIf, and Exit goes last so no statement follows it.
        var types = Enum.GetValues<ScriptNodeType>().Where(t => t != Undefined && t != Else && t != Exit).SelectMany(t => t == ElseIf ? new[] { ElseIf, Else } : new[] { t }).Append(Exit);
        foreach (var type in types)
        {
            var holes = ScriptNodeData.sNodeTypeInfos[type].HoleTypes;
            var node = script.CreateNode(Point.Zero, new ScriptNodeData(type, holes.Select((hole, i) => Literal(type, i, hole)).ToList()));
            // Only a hole whose value is exactly ScriptNodeHolePluggable gets a GetValue
            // expression; values that Literal typed keep their literal.
            for (int i = 0; i < holes.Count; i++)
                if (node.Data.HoleValues[i].GetType() == typeof(ScriptNodeHolePluggable))
                    Piece(script, node, (byte)i, GetValue, Expression(type, i, holes[i]));
            // Event nodes stay as unattached roots.
            if (type == Event)
                continue;
            // A node that cannot be a statement becomes hole 1 of a local x, which is attached in
            // its place.
            if (!node.Data.NodeTypeInfo.CanBeUsedAsStatement)
            {
                var local = script.CreateNode(Point.Zero, new ScriptNodeData(DefineLocalVariable, new() { "x", Hole() }));
                script.AttachNodePiece(node.NodeId, local.NodeId, 1);
                node = local;
            }
            // The first node becomes Awake's child, since last is still awake; each later node
            // follows the one before.
            script.AttachNode(node.NodeId, last.NodeId, last == awake);
            last = node;
        }
        return script;
    }

    static ScriptNodeHolePluggable Hole() => new();

    /// <summary>
    /// Picks a fixed value per hole type. Event holes become Message events, string holes get an
    /// option word per node type such as "and" for BooleanOp, and typed holes get 1, true, (1, 2,
    /// 3), an identity rotation or East. A FindAsset string hole gets 'Sounds/Beep' at index 0 and
    /// 'Sound' after. While alone gets false, so its body never runs within Awake; any other hole
    /// stays open for Expression.
    /// </summary>
    static object Literal(ScriptNodeType type, int i, H hole) => hole switch
    {
        H.EventType => ScriptNodeEventType.Message,
        H.StringValue or H.CameraProjectionModeValue => type switch
        {
            For => "i", ForEach => "k", BooleanOp => "and", Compare => "<", BigFourOp => "+", DefineLocalVariable or SetValue or GetValue => "x",
            MathRoundFloorCeil => "round", MathCosSinTan => "cos", MathDegreesRadians => "deg", Vector3Interpolation => "Slerp",
            RayIntersects => "IntersectsPlane", TransformMove => "Oriented", CameraProjectionMode => "Orthographic", Event => "OnHit", _ => "Message",
        },
        H.NumberValue => 1.0,
        H.BooleanValue => true,
        H.MapBlockOrientationValue => BlockOrientation.East,
        H.Number => new ScriptNodeHoleNumber { RawValue = 1 },
        H.Boolean => new ScriptNodeHoleBoolean { RawValue = type != While },
        H.Vector3 => new ScriptNodeHoleVector3 { RawValue = new Vector3(1, 2, 3) },
        H.Quaternion => new ScriptNodeHoleQuaternion { RawValue = Quaternion.Identity },
        H.MapBlockOrientation => new ScriptNodeHoleMapBlockOrientation { RawValue = BlockOrientation.East },
        H.CameraProjectionMode => new ScriptNodeHoleCameraProjectionMode { RawValue = "Perspective" },
        H.String => new ScriptNodeHoleString { RawValue = type switch
        {
            FindAsset => i == 0 ? "Sounds/Beep" : "Sound", InputGetAxisValue => "Horizontal", InputIsButtonDown or InputWasButtonJustPressed or InputWasButtonJustReleased => "Jump",
            GameObjectGetComponent => "ModelRenderer", GameObjectCreateComponent => "TextRenderer", ModelRendererGetBlockTransform => "Lid", _ => "Crate",
        } },
        _ => Hole(),
    };

    /// <summary>
    /// An asset hole becomes TX.FindAsset(path, hole name); for example, a Sound hole becomes
    /// TX.FindAsset('Sounds/Beep', 'Sound'). Expression checks Destroy first, so Destroy always
    /// gets a new 'Doomed' object instead of a named sample object. A GameObject hole takes Crate
    /// at index 0 and Behaviors otherwise, and holes of no listed kind fall back per node type, or
    /// to "1".
    /// </summary>
    static readonly Dictionary<H, string> Assets = new() { [H.Model] = "Models/Crate", [H.ModelAnimation] = "Models/Crate Open", [H.Map] = "Maps/Ground",
        [H.TileSet] = "TileSets/Blocks", [H.Scene] = "Scenes/Empty", [H.Script] = "Scripts/Empty", [H.Sound] = "Sounds/Beep" };

    /// <summary>A Lua expression of the sample game for each pluggable hole that takes a node.</summary>
    static string Expression(ScriptNodeType type, int i, H hole) => hole switch
    {
        _ when type == Destroy => "TX.CreateGameObject('Doomed')",
        H.GameObject => i == 0 ? "TX.FindGameObject('Crate')" : "TX.FindGameObject('Behaviors')",
        H.TransformComponent => "TX.FindGameObject('Crate').transform",
        H.RendererComponent or H.ModelRendererComponent => "TX.FindGameObject('Crate').modelRenderer",
        H.MapRendererComponent => "TX.FindGameObject('Ground').mapRenderer",
        H.CameraComponent => "TX.FindGameObject('Camera').camera",
        H.PhysicsComponent => "TX.FindGameObject('Crate'):CreateComponent('Physics')",
        H.SoundInstance => "TX.FindAsset('Sounds/Beep', 'Sound'):CreateInstance()",
        H.Ray => "Ray:New(Vector3:New(0, 0, 0), Vector3:New(0, 0, -1))",
        _ when Assets.ContainsKey(hole) => $"TX.FindAsset('{Assets[hole]}', '{hole}')",
        _ => type switch
        {
            ForEach => "{ a = { b = 1 } }", RayIntersects => "Plane:New(Vector3:New(0, 0, 1), 5)", CameraCreateRay => "Vector2:New(10, 10)",
            GameObjectSendMessage => "{ n = 1 }", _ => "1",
        },
    };
}
